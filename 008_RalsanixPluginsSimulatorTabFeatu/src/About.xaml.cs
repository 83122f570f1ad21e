using System.Reflection;
using System.Resources;
using System.Windows;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Shows the simulator's name and version.
    /// </summary>
    public partial class About : Window
    {
        public About(ResourceManager resourceManager)
        {
            InitializeComponent();
            Title = resourceManager.GetString("HEADER_ABOUT");
            txtName.Text = resourceManager.GetString("SIMULATOR_FEATURE_NAME");
            // The version shown is the version of this plugin assembly, not of the host
            // application.
            txtVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
