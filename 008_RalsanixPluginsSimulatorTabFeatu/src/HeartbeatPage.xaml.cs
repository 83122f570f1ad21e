using Ralsanix.Common.SimuResource.CANOpen;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public partial class HeartbeatPage : ICANOpenPage
    {
        public HeartbeatPage(CANOpen canOpen, ICANOpenFeatureItem item)
        {
            InitializeComponent();
            // Edits touch only the clone until SaveData writes them back.
            Load(item, item.Clone<Heartbeat>(), item.Name, "MSG_COMM_SERVICES_SAVED");
        }
    }
}
