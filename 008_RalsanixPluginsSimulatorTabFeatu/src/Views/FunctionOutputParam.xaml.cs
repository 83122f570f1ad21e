using System.Linq;
using System.Windows;
using Ralsanix.Common;

namespace Ralsanix.Plugins.SimulatorTabFeature.Views
{
    /// <summary>
    /// Lists the output parameters of a function block instance.
    /// </summary>
    public partial class FunctionOutputParam : Window
    {
        public FunctionOutputParam(VariableItem variableItem)
        {
            InitializeComponent();
            Title = variableItem.Source;
            dgOutputParams.ItemsSource = SimuGeneralMethods.SimuFunctions.FirstOrDefault(f => f.Instance == variableItem.Source)?.OutputParam;
        }
    }
}
