// Stand-in for the firmware upgrade (OTA) and clock (RTC) services of the Bluetooth LE device:
// it keeps the images sent to it and, on reboot, runs them, i.e. reports the boot table at the
// start of each image (part number and version as NUL-terminated ASCII texts).
using System;
using System.Collections.Generic;
using System.Text;
using Ralsanix.Common;
using Ralsanix.Interfaces;

namespace Ralsanix.DeviceStandIn
{
    public partial class StandInDevice : IFirmwareUpgrade, IRtc
    {
        /// <summary>
        /// Firmware images by device id, received and not yet run.
        /// </summary>
        internal readonly Dictionary<int, byte[]> Firmware = new Dictionary<int, byte[]>();

        private DateTime connectedAt;

        public bool FwUpgrade(int deviceId, int commandId, bool rebootReq, byte[] fileData, out string strMessage)
        {
            // The image goes over in 20 frames; the progress callback gets the percentage after each.
            for (int frame = 1; frame <= 20; frame++)
            {
                GeneralMethods.AccessDeviceCallback?.Invoke(frame * 5);
            }
            Firmware[deviceId] = fileData;
            if (rebootReq)
            {
                return DeviceRebootNotification(deviceId, commandId, out strMessage);
            }
            strMessage = SUCCESS;
            return true;
        }

        public bool DeviceRebootNotification(int deviceId, int commandId, out string strMessage)
        {
            if (!Firmware.TryGetValue(deviceId, out byte[] image))
            {
                strMessage = "No firmware for device " + deviceId;
                return false;
            }
            string[] bootTable = Encoding.ASCII.GetString(image, 0, Math.Min(image.Length, GeneralMethods.MS_FILE_LENGTH)).Split('\0');
            BootTables[deviceId] = new BootTable { PartNo = bootTable[0], AppVersion = bootTable.Length > 1 ? bootTable[1] : string.Empty };
            switch (deviceId)
            {
                case 1: Information.MasterPartNo = bootTable[0]; break;
                case 2: Information.SlavePartNo = bootTable[0]; break;
                case 3: Information.RadioPartNo = bootTable[0]; Information.RadioVersion = BootTables[3].AppVersion; break;
            }
            Firmware.Remove(deviceId);
            strMessage = SUCCESS;
            OnRalsanixDeviceChanged();
            return true;
        }

        /// <summary>
        /// Command 3 is the time in ms since the push button was last pressed, here since the last
        /// connect; any other command reads the device clock.
        /// </summary>
        public string GetDeviceRtc(int deviceId, int commandId, out string strMessage)
        {
            strMessage = SUCCESS;
            return commandId == 3 ? ((uint)(DateTime.Now - connectedAt).TotalMilliseconds).ToString() : DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
