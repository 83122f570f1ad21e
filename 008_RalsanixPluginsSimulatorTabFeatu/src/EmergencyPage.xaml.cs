using Ralsanix.Common.SimuResource.CANOpen;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public partial class EmergencyPage : ICANOpenPage
    {
        public EmergencyPage(CANOpen canOpen, ICANOpenFeatureItem item)
        {
            InitializeComponent();
            // Edits go to a copy until the page is saved.
            Load(item, item.Clone<Emergency>(), item.Name, "MSG_EMCY_PAGE_SAVED");
        }
    }
}
