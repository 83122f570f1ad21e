using Ralsanix.Common.SimuResource.CANOpen;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public partial class NMTStartupPage : ICANOpenPage
    {
        public NMTStartupPage(CANOpen canOpen, ICANOpenFeatureItem item)
        {
            InitializeComponent();
            // The item itself stays unchanged until the page is saved.
            Load(item, item.Clone<NMTStartupOptions>(), item.Name, "MSG_NMT_OPTIONS_SAVED");
        }
    }
}
