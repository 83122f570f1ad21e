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
            // The running program's live output values are named "<instance>.<parameter>".
            dgOutputParams.ItemsSource = SimuGeneralMethods.SimuPrograms[1].FunctionOutParams?.Where(p => p.Name.StartsWith(variableItem.Source + ".")).ToList();
        }
    }
}
