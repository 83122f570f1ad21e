// Stand-in for the radio-control device reached over Bluetooth LE, which cannot be had here.
// It keeps what is written to it in memory and answers reads from that state; the other
// interfaces are declared in the StandInDevice.*.cs files beside this one.
using System;
using System.Collections.Generic;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Device;
using Ralsanix.Interfaces;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;

namespace Ralsanix.DeviceStandIn
{
    public partial class StandInDevice : RalsanixDevice, IDeviceChars
    {
        /// <summary>
        /// Message of every successful call; the plug-ins compare it with their SUCCESS text.
        /// </summary>
        public const string SUCCESS = "Success";

        /// <summary>
        /// The devices the host's scan finds.
        /// </summary>
        public static readonly List<StandInDevice> Devices = new List<StandInDevice>
        {
            new StandInDevice("Ralsanix stand-in 1", "SN00000001", 0xA0B1C2D3E401),
            new StandInDevice("Ralsanix stand-in 2", "SN00000002", 0xA0B1C2D3E402) { ConfigType = ConfigDeviceType.DeviceSRCUNI },
            // The Logger reads MCU-format logs only from a Mobile device.
            new StandInDevice("Ralsanix stand-in 3", "SN00000003", 0xA0B1C2D3E403) { ConfigType = ConfigDeviceType.Mobile }
        };

        /// <summary>
        /// Boot tables by device id (1 master, 2 slave, 3 radio).
        /// </summary>
        internal readonly Dictionary<int, BootTable> BootTables;

        internal readonly DeviceInformations Information;

        internal ushort ModelNo;

        internal ushort FreqBand;

        public StandInDevice(string name, string serialNumber, ulong address)
        {
            Name = name;
            SerialNumber = serialNumber;
            Address = address;
            Status = BluetoothConnectionStatus.Disconnected;
            Id = "StandIn#" + address.ToString("X12");
            Information = new DeviceInformations
            {
                DeviceSerial = serialNumber,
                RadioSerial = "R" + serialNumber,
                MasterPartNo = GeneralMethods.MCU_M_NEW_PARTNO,
                SlavePartNo = GeneralMethods.MCU_S_NEW_PARTNO,
                RadioPartNo = GeneralMethods.MCU_XBMCU_R_NEW_PARTNO,
                RadioVersion = "2.9.0"
            };
            BootTables = new Dictionary<int, BootTable>
            {
                { 1, new BootTable { PartNo = Information.MasterPartNo, AppVersion = "1.0.0" } },
                { 2, new BootTable { PartNo = Information.SlavePartNo, AppVersion = "1.0.0" } },
                { 3, new BootTable { PartNo = Information.RadioPartNo, AppVersion = Information.RadioVersion } }
            };
        }

        /// <summary>
        /// The id a device watcher would report; Connect accepts it as well as the serial number.
        /// </summary>
        public string Id { get; }

        public override string Name { get; set; }

        public override string SerialNumber { get; set; }

        public override ulong Address { get; set; }

        public override BluetoothConnectionStatus Status { get; set; }

        public override List<KeyValuePair<string, string>> GetInformationsEx(out string strMessage)
        {
            strMessage = SUCCESS;
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(nameof(Name), Name),
                new KeyValuePair<string, string>(nameof(Information.DeviceSerial), Information.DeviceSerial),
                new KeyValuePair<string, string>(nameof(Information.RadioSerial), Information.RadioSerial),
                new KeyValuePair<string, string>(nameof(Information.RadioVersion), Information.RadioVersion),
                new KeyValuePair<string, string>(nameof(Information.MasterPartNo), Information.MasterPartNo),
                new KeyValuePair<string, string>(nameof(Information.SlavePartNo), Information.SlavePartNo),
                new KeyValuePair<string, string>(nameof(Information.RadioPartNo), Information.RadioPartNo),
                new KeyValuePair<string, string>(nameof(Status), Status.ToString())
            };
        }

        public override bool PairBle(DeviceInformation selectedScanDevice, bool isPaired, out string strMessage, bool devicePin = false)
        {
            GeneralMethods.PairStatus = PAIR_INIT_STATE.READY;
            strMessage = SUCCESS;
            return true;
        }

        /// <summary>
        /// Connecting makes this the device the plug-ins read (GeneralMethods state).
        /// </summary>
        public override bool Connect(string serialNo, bool pwdReset, out string strMessage)
        {
            if (serialNo != Id && serialNo != SerialNumber)
            {
                strMessage = "Device " + serialNo + " not found";
                return false;
            }
            Status = BluetoothConnectionStatus.Connected;
            GeneralMethods.SelectedDeviceId = Id;
            GeneralMethods.CurrentDeviceInfo = Information;
            // Product and model names of the codes last written through SetDeviceInformation; none
            // (empty) when the codes name no product, so the previous device's names do not stay.
            GeneralMethods.ProductType = string.Empty;
            GeneralMethods.ModelType = string.Empty;
            foreach (KeyValuePair<ProductStruct, List<ModelStruct>> product in GeneralMethods.ProductModelSet)
            {
                if (product.Key.Code == FreqBand)
                {
                    GeneralMethods.ProductType = product.Key.Name;
                    GeneralMethods.ModelType = product.Value.Find(m => m.Code == ModelNo)?.Name ?? string.Empty;
                }
            }
            // The type is the family of the master part number (3SOF-8998-* are the MCU's); Common
            // maps part numbers only under a type already set (ValidateFirmware).
            GeneralMethods.SetDeviceType(ConfigType != ConfigDeviceType.NONE ? ConfigType : Information.MasterPartNo.StartsWith(GeneralMethods.MCU_M_NEW_PARTNO.Remove(9)) ? ConfigDeviceType.MCU : ConfigDeviceType.NONE);
            // Connecting counts as the push-button press GetDeviceRtc reports.
            connectedAt = DateTime.Now;
            strMessage = SUCCESS;
            OnRalsanixDeviceChanged();
            return true;
        }

        public override bool Disconnect(string serialNo, out string strMessage)
        {
            Status = BluetoothConnectionStatus.Disconnected;
            strMessage = SUCCESS;
            OnRalsanixDeviceChanged();
            return true;
        }

        /// <summary>
        /// Every service is offered while the device is connected.
        /// </summary>
        public bool GetService(string serialNumber, Guid serviceGuid, out string strMessage)
        {
            bool result = Status == BluetoothConnectionStatus.Connected && serialNumber == SerialNumber;
            strMessage = result ? SUCCESS : "Device " + serialNumber + " not connected";
            return result;
        }

        public BootTable GetDeviceChar(int deviceId, int commandId, out string strMessage)
        {
            strMessage = BootTables.TryGetValue(deviceId, out BootTable bootTable) ? SUCCESS : "No device " + deviceId;
            return bootTable;
        }

        public bool SetDeviceInformation(int deviceId, int commandId, string serialNo, string radioSerial, ushort modelNo, ushort freqBand, out string strMessage)
        {
            SerialNumber = Information.DeviceSerial = serialNo;
            Information.RadioSerial = radioSerial;
            ModelNo = modelNo;
            FreqBand = freqBand;
            strMessage = SUCCESS;
            OnRalsanixDeviceChanged();
            return true;
        }
    }
}
