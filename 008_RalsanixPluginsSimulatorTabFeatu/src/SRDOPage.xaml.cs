using Ralsanix.Common.SimuResource.CANOpen;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public partial class SRDOPage : ICANOpenPage
    {
        public SRDOPage(CANOpen canOpen, ICANOpenFeatureItem item)
        {
            // The named XAML controls exist only after this call, so it comes before Load.
            InitializeComponent();
            Load(item, item.Clone<SRDO>(), item.Name, "MSG_SRDO_SAVED");
        }
    }
}
