using Ralsanix.Common.SimuResource.J1939;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Page of a J1939 device description; the NAME is worked out again on save.
    /// </summary>
    public partial class DeviceInfo
    {
        private readonly J1939 mJ1939;

        public DeviceInfo(J1939 j1939, DeviceDescription device)
        {
            InitializeComponent();
            mJ1939 = j1939;
            Load(device, device.Clone(), device.Name, "MSG_DEVICE_INFO_SAVED");
        }

        public override bool SaveData()
        {
            var d = (DeviceDescription)Data;
            // The NAME is rebuilt from the identity fields on every save, so edits to them reach
            // it before the copy is written back.
            d.DeviceName = mJ1939.GetDeviceDescriptionDeviceName(d.IdentityNumber, d.ManufacturerCode, d.ECUInstance, d.FunctionInstance,
                d.Function, d.VehicleSystem, d.VehicleSysInstance, d.IndustryGroup, d.ArbitaryAddressCapable);
            return base.SaveData();
        }
    }
}
