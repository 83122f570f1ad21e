using Ralsanix.Common.SimuResource.CANOpen;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public partial class DeviceDescriptionPage : ICANOpenPage
    {
        public DeviceDescriptionPage(CANOpen canOpen, ICANOpenFeatureItem item)
        {
            InitializeComponent();
            // The page edits a copy; the item changes only when saved.
            Load(item, item.Clone<DeviceDescription>(), item.Name, "MSG_DEVICE_INFO_SAVED");
        }
    }
}
