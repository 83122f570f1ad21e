using Ralsanix.Common.SimuResource.CANOpen;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public partial class PDOPage : ICANOpenPage
    {
        public PDOPage(CANOpen canOpen, ICANOpenFeatureItem item)
        {
            InitializeComponent();
            // Controls bind to the clone; Save copies it into the item.
            Load(item, item.Clone<PDO>(), item.Name, "MSG_PDO_SAVED");
        }
    }
}
