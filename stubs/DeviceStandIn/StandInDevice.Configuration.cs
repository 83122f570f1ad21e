// Stand-in for the device's configuration service (configuration data, SELDELIN program and
// configuration name over Bluetooth LE): what the Configuration tab writes is kept in memory and
// read back from there.
using System;
using System.Collections.Generic;
using System.Text;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;

namespace Ralsanix.DeviceStandIn
{
    public partial class StandInDevice : IConfigurationDevice
    {
        /// <summary>
        /// Size of the header the tab puts in front of a SELDELIN program.
        /// </summary>
        private const int SELDELIN_HEADER_SIZE = 128;

        private byte[] configData;
        private byte[] seldelinData;
        private byte[] configName;

        /// <summary>
        /// A device type of its own (DeviceSRCUNI: configuration name and SELDELIN program; Mobile:
        /// MCU log records); NONE takes it from the master part number on connecting.
        /// </summary>
        internal ConfigDeviceType ConfigType = ConfigDeviceType.NONE;

        public bool SetConfiguration(int deviceId, int commandId, byte[] fileData, out string strMessage)
        {
            configData = fileData;
            strMessage = SUCCESS;
            return true;
        }

        /// <summary>
        /// The written configuration as upper-case hex, starting with its directory.
        /// </summary>
        public string GetConfiguration(int deviceId, int commandId, out string strMessage)
        {
            strMessage = configData == null ? "No configuration on device" : SUCCESS;
            return configData == null ? string.Empty : Convert.ToHexString(configData);
        }

        public bool SetSeldelinData(int deviceId, int commandId, byte[] fileData, out string strMessage)
        {
            seldelinData = fileData;
            strMessage = SUCCESS;
            return true;
        }

        /// <summary>
        /// The program's file description record follows the header: address (2), version (2),
        /// size (4), CRC (4), then the NUL-terminated name. A device holding no program answers an
        /// empty one, which lets the tab list the programs it can write.
        /// </summary>
        public SeldelinProgram GetSELDELINData(int deviceId, int commandId, out string strMessage)
        {
            if (seldelinData == null)
            {
                strMessage = SUCCESS;
                return new SeldelinProgram { ProgramCrc = string.Empty, ProgName = string.Empty };
            }
            if (seldelinData.Length < SELDELIN_HEADER_SIZE + 12)
            {
                strMessage = "No SELDELIN program on device";
                return null;
            }
            int nameStart = SELDELIN_HEADER_SIZE + 12;
            int nameEnd = Array.IndexOf(seldelinData, (byte)0, nameStart);
            strMessage = SUCCESS;
            return new SeldelinProgram
            {
                ProgId = (ushort)(BitConverter.ToUInt16(seldelinData, SELDELIN_HEADER_SIZE) - 0xA300),
                ProgramCrc = Convert.ToHexString(seldelinData, SELDELIN_HEADER_SIZE + 8, 4),
                ProgName = Encoding.Default.GetString(seldelinData, nameStart, (nameEnd < 0 ? seldelinData.Length : nameEnd) - nameStart)
            };
        }

        public bool SetConfigName(int deviceId, int commandId, byte[] fileData, out string strMessage)
        {
            configName = fileData;
            strMessage = SUCCESS;
            return true;
        }

        public string GetConfigName(int deviceId, int commandId, out string strMessage)
        {
            strMessage = SUCCESS;
            return configName == null ? string.Empty : Encoding.Default.GetString(configName).TrimEnd('\0');
        }

        /// <summary>
        /// The stand-in radio has no master address assigned.
        /// </summary>
        public string GetMasterAddressConfiguration(int deviceId, int commandId, out string strMessage)
        {
            strMessage = SUCCESS;
            return "0000";
        }

        public List<string> GetSACAddresses(int deviceId, int commandId, out string strMessage)
        {
            strMessage = SUCCESS;
            return new List<string>();
        }

        public List<string> GetOverrideConfig(int deviceId, int commandId, out string strMessage)
        {
            strMessage = SUCCESS;
            return new List<string>();
        }
    }
}
