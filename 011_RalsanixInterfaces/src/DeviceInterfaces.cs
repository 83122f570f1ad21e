using System;
using System.Collections.Generic;

namespace Ralsanix.Interfaces
{
    /// <summary>
    /// Reads and writes the device characteristics (boot table, serial and model numbers).
    /// </summary>
    public interface IDeviceChars
    {
        /// <summary>
        /// Several interfaces declare the same GetService signature, so a class implementing more
        /// than one satisfies them all with a single public method.
        /// </summary>
        bool GetService(string serialNumber, Guid serviceGuid, out string strMessage);
        BootTable GetDeviceChar(int deviceId, int commandId, out string strMessage);
        bool SetDeviceInformation(int deviceId, int commandId, string serialNo, string radioSerial, ushort modelNo, ushort freqBand, out string strMessage);
    }

    /// <summary>
    /// Reads and writes the device configuration, configuration name and SELDELIN program.
    /// </summary>
    public interface IConfigurationDevice
    {
        bool GetService(string serialNumber, Guid serviceGuid, out string strMessage);
        /// <summary>
        /// Configuration, SELDELIN data and configuration name are all written as raw bytes, but
        /// they are read back as strings or objects.
        /// </summary>
        bool SetConfiguration(int deviceId, int commandId, byte[] fileData, out string strMessage);
        bool SetSeldelinData(int deviceId, int commandId, byte[] fileData, out string strMessage);
        bool SetConfigName(int deviceId, int commandId, byte[] fileData, out string strMessage);
        string GetMasterAddressConfiguration(int deviceId, int commandId, out string strMessage);
        string GetConfiguration(int deviceId, int commandId, out string strMessage);
        string GetConfigName(int deviceId, int commandId, out string strMessage);
        List<string> GetSACAddresses(int deviceId, int commandId, out string strMessage);
        List<string> GetOverrideConfig(int deviceId, int commandId, out string strMessage);
        SeldelinProgram GetSELDELINData(int deviceId, int commandId, out string strMessage);
    }

    /// <summary>
    /// Reads the device clock.
    /// </summary>
    public interface IRtc
    {
        bool GetService(string serialNumber, Guid serviceGuid, out string strMessage);
        string GetDeviceRtc(int deviceId, int commandId, out string strMessage);
    }

    /// <summary>
    /// Sends a firmware image to the device.
    /// </summary>
    public interface IFirmwareUpgrade
    {
        bool GetService(string serialNumber, Guid serviceGuid, out string strMessage);
        bool DeviceRebootNotification(int deviceId, int commandId, out string strMessage);
        bool FwUpgrade(int deviceId, int commandId, bool rebootReq, byte[] fileData, out string strMessage);
    }

    /// <summary>
    /// Reads and erases the device logs and statistics.
    /// </summary>
    public interface ILoggerDevice
    {
        bool GetService(string serialNumber, Guid serviceGuid, out string strMessage);
        LoggerData GetLoggerData(int deviceId, int commandId, out string strMessage);
        /// <summary>
        /// The device type is returned through an out parameter next to the counter list.
        /// </summary>
        List<TotalizerData> GetTotalizerData(int deviceId, int commandId, out DeviceType deviceType, out string strMessage);
        bool EraseStats(int deviceId, int commandId, string password, out string strMessage);
        bool VerifyPassword(int deviceId, int commandId, string password, out string strMessage);
        bool EraseLogs(int deviceId, int commandId, string password, out string strMessage);
        /// <summary>
        /// These two take commandId as a byte, where the other members take an int, and count comes
        /// as a string.
        /// </summary>
        List<McuLoggerEntry> GetMcuLogs(int deviceId, byte commandId, string password, string count, out string strMessage);
        List<LoggerEntry> GetStandardIrLogs(int deviceId, byte commandId, string password, string count, out string strMessage);
    }
}
