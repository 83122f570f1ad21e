using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using log4net;
using log4net.Config;
using log4net.Core;
using Ralsanix.Common;
using Ralsanix.Device;
using Ralsanix.DeviceStandIn;
using Ralsanix.PluginLoader;
using Ralsanix.UI.Resources;

namespace Ralsanix.UI.Controller
{
    /// <summary>
    /// Logs through log4net to the observer's log panel, reports the devices found to the observer
    /// and reads the licence file.
    /// </summary>
    public class RalsanixController
    {
        private static readonly ILog Logger = LogManager.GetLogger(Assembly.GetExecutingAssembly(), "Ralsanix");

        private readonly IRalsanixObserver mObserver;

        public RalsanixController(IRalsanixObserver observer)
        {
            mObserver = observer;
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetExecutingAssembly()), new ResultAppender(observer));
        }

        /// <summary>
        /// Logs one entry; only entries with displayRequired reach the log panel.
        /// </summary>
        public void Log(EnumLogLevel level, string data, Exception ex = null, bool displayRequired = false)
        {
            Level logLevel = level == EnumLogLevel.Error ? Level.Error
                : level == EnumLogLevel.Warn ? Level.Warn
                : level == EnumLogLevel.Debug ? Level.Debug : Level.Info;
            // An entry that carries only an exception shows the exception's message.
            LoggingEvent loggingEvent = new LoggingEvent(GetType(), Logger.Logger.Repository, Logger.Logger.Name, logLevel,
                string.IsNullOrEmpty(data) && ex != null ? ex.Message : data ?? string.Empty, ex);
            loggingEvent.Properties[ResultAppender.DISPLAY_REQUIRED] = displayRequired;
            Logger.Logger.Log(loggingEvent);
        }

        /// <summary>
        /// Lists the devices in reach (the device stand-ins) and follows their changes.
        /// </summary>
        public void ScanDevices()
        {
            foreach (RalsanixDevice device in StandInDevice.Devices)
            {
                device.RalsanixDeviceNotification -= mObserver.DeviceInformationsUpdate;
                device.RalsanixDeviceNotification += mObserver.DeviceInformationsUpdate;
                device.RemoveDeviceNotification -= mObserver.RemoveDeviceUpdation;
                device.RemoveDeviceNotification += mObserver.RemoveDeviceUpdation;
                mObserver.DeviceInformationsUpdate(this, new RalsanixDeviceEventArgs(device));
            }
        }

        /// <summary>
        /// Fills GeneralMethods.LicenseFeatures from the licence file, only when the licence is
        /// registered to a MAC address of this PC and has not expired.
        /// </summary>
        public void ReadLicense()
        {
            GeneralMethods.LicenseFeatures.Clear();
            try
            {
                string licenseFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), RalsanixUI.DIR_RALSANIX, RalsanixUI.LICENSE_FILE);
                if (!File.Exists(licenseFilePath))
                {
                    return;
                }
                string[] lines = File.ReadAllLines(licenseFilePath);
                if (lines.Length < 4 || string.IsNullOrEmpty(lines[3]))
                {
                    Log(EnumLogLevel.Error, RalsanixUI.MSG_LICENSE_INVALID, null, true);
                }
                else if (!GetMacAddresses().Contains(EncoderDecoder.DecryptCipherTextToPlainText(lines[1])))
                {
                    Log(EnumLogLevel.Error, RalsanixUI.MSG_MAC_NOT_REGISTERED, null, true);
                }
                else if (DateTime.Parse(EncoderDecoder.DecryptCipherTextToPlainText(lines[2]), CultureInfo.InvariantCulture).Date < DateTime.Today)
                {
                    Log(EnumLogLevel.Error, RalsanixUI.MSG_LICENSE_EXPIRED, null, true);
                }
                else
                {
                    // The licence information lists the licensed feature names.
                    GeneralMethods.LicenseFeatures.AddRange(EncoderDecoder.DecryptCipherTextToPlainText(lines[3])
                        .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()));
                }
            }
            catch (Exception ex)
            {
                Log(EnumLogLevel.Error, RalsanixUI.MSG_LICENSE_READ_FAIL, ex, true);
            }
        }

        private static List<string> GetMacAddresses()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT MACAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = TRUE"))
            {
                return searcher.Get().Cast<ManagementObject>().Select(m => m["MACAddress"]?.ToString()).ToList();
            }
        }
    }
}
