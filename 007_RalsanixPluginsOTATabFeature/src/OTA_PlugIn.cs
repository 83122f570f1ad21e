/*
 * Supplies an OTA tab group header and a plugin that registers one tab view with the host, then
 * wraps the device's firmware upgrade, reboot notification, RTC and boot-table calls so that
 * exceptions are logged and turned into false, null or empty results. When the host calls
 * Register, the plugin stores the host, builds the view, publishes it and subscribes it to
 * selected-device changes. Every wrapper logs through Result, which writes to PluginHost, so
 * Register must run before any of them is called. Both classes read their texts from the same
 * OTAResource resource set.
 */
using System;
using System.Collections.Generic;

using System.Resources;

using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using Ralsanix.Device;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Configuration;

namespace Ralsanix.Plugins.OTATabFeature
{
    public class OtaGroupHeader : IGroupHeader
    {
        private readonly ResourceManager mResourceManager;
        public OtaGroupHeader()
        {
            // ResourceManager.GetString returns null for a missing key, which the getter below
            // treats like an empty string.
            mResourceManager = new System.Resources.ResourceManager("Ralsanix.Plugins.OTATabFeature.Resources.OTAResource", System.Reflection.Assembly.GetExecutingAssembly());
        }

        public string GroupHeaderName
        {
            get
            {
                if (mResourceManager != null)
                {
                    string strLoadFirmware = mResourceManager.GetString("GROUP_BUTTON");
                    // A missing or empty GROUP_BUTTON text falls back to the fixed "OTA Config"
                    // caption.
                    if (!string.IsNullOrEmpty(strLoadFirmware))
                    {
                        return strLoadFirmware;
                    }
                    return "OTA Config";
                }
                else
                {
                    return "OTA Config";
                }

            }
        }
        public BitmapImage ImagePath
        {
            get
            {
                try
                {
                    // FindResource throws when the key is not found, so the catch switches to the
                    // default logo; "as" gives null if the resource is not a BitmapImage.
                    return Application.Current.FindResource("OTAConfig") as System.Windows.Media.Imaging.BitmapImage;
                }
                catch
                {
                    return Application.Current.FindResource("ButtonDefaultLogo") as System.Windows.Media.Imaging.BitmapImage;
                }
            }
        }
    }

    public class OtaPlugin : IPlugin
    {
        private readonly ResourceManager mResourceManager;
        /// <summary>
        /// Chooses how Result writes exceptions: as message plus stack trace text, or as the
        /// exception object.
        /// </summary>
        private readonly bool isStackTraceLogged;
        public OtaPlugin()
        {
            PluginHost = null;
            mResourceManager = new System.Resources.ResourceManager("Ralsanix.Plugins.OTATabFeature.Resources.OTAResource", System.Reflection.Assembly.GetExecutingAssembly());
            // Name is null if OTA_FEATURE_NAME is missing from the resources.
            Name = mResourceManager.GetString("OTA_FEATURE_NAME");
            // bool.Parse accepts only "true" or "false" in any letter case; a missing
            // PrintStackTrace setting makes ToString throw, and any other value throws
            // FormatException, so the plugin cannot be constructed.
            isStackTraceLogged = bool.Parse(ConfigurationManager.AppSettings["PrintStackTrace"].ToString());
        }

        #region IPlugin Implementation

        public IPluginHost PluginHost
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Has no initializer, so it stays null; this plugin supplies only tab features.
        /// </summary>
        public List<IButtonFeature> ButtonFeatureList
        {
            get;
        }


        public List<ITabItemFeature> TabItemFeatureList
        {
            get;
        } = new List<ITabItemFeature>();

        /// <summary>
        /// The host must be stored before InitializeForms, which uses it to add the view and attach
        /// the observer.
        /// </summary>
        public void Register(IPluginHost pluginHost)
        {
            PluginHost = pluginHost;
            InitializeForms();
        }
        #endregion

        #region Support for OTA Plugins Start

        private void InitializeForms()
        {

            OtaView oViews = new OtaView(this, mResourceManager);
            TabItemFeatureList.Add(oViews);

            // The view is added to the host before the observer is attached, so it is already
            // known to the host when change notifications reach it.
            PluginHost.AddFeature(oViews);

            PluginHost.AttachSelectedDeviceChangedObserver(oViews.SelectedDeviceChanged);

            //Call to SelectedDeviceChanged which is now initialized so that any
            //device plugged in before or after the tabs intialisation can reflect changes
            oViews.SelectedDeviceChanged();
        }
        
        #region OTA functonality


        /// <summary>
        /// Each wrapper clears strMessage first so the out value is set even when the device call
        /// throws; on an exception it returns false and logs the error.
        /// </summary>
        internal bool DeviceRebootNotification(IFirmwareUpgrade device, int deviceId, int commandId, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.DeviceRebootNotification(deviceId, commandId, out strMessage);
            }
            catch (Exception exp)
            {
                Result(EnumLogLevel.Error, string.Empty, exp, true);
                return false;
            }
        }

        /// <summary>
        /// The file bytes and reboot flag are passed on unchanged to FwUpgrade.
        /// </summary>
        internal bool UpgradeDevice(IFirmwareUpgrade device, int deviceId, int commandId, bool rebootReq, byte[] fileData, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.FwUpgrade(deviceId, commandId, rebootReq, fileData, out strMessage);
            }
            catch (Exception exp)
            {
                Result(EnumLogLevel.Error, string.Empty, exp, true);
                return false;
            }
        }

        /// <summary>
        /// Returns the RTC text only after the RTC service lookup succeeds; when the lookup fails,
        /// it returns an empty string and strMessage holds the lookup's message.
        /// </summary>
        internal string GetKeyPressRtc(IRtc device, int deviceId, int commandId, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                // The device is cast through object to RalsanixDevice to read its serial number,
                // so any IRtc that is not a RalsanixDevice throws here and ends up logged with an
                // empty string returned.
                if (device.GetService(((RalsanixDevice)device).SerialNumber, Common.GeneralMethods.serviceGuidRTC, out strMessage))
                {
                    return device.GetDeviceRtc(deviceId, commandId, out strMessage);
                }
            }
            catch (Exception exp)
            {
                Result(EnumLogLevel.Error, string.Empty, exp, true);
            }
            return string.Empty;
        }

        /// <summary>
        /// Logs a failed lookup with the device message followed by INFOMSG_LOAD_FAIL and no
        /// exception; the cast makes any IDeviceChars that is not a RalsanixDevice throw and be
        /// logged.
        /// </summary>
        internal bool GetDeviceCharsService(IDeviceChars device)
        {
            string strMessage = string.Empty;
            try
            {
                if (!device.GetService(((RalsanixDevice)device).SerialNumber, Common.GeneralMethods.serviceGuidGET, out strMessage))
                {
                    Result(EnumLogLevel.Error, strMessage + mResourceManager.GetString("INFOMSG_LOAD_FAIL"), null, true);
                    return false;
                }
                return true;
            }
            catch (Exception exp)
            {
                Result(EnumLogLevel.Error, strMessage, exp, true);
                return false;
            }
        }

        /// <summary>
        /// Same as GetDeviceCharsService but looks up the OTA service GUID on an IFirmwareUpgrade
        /// device.
        /// </summary>
        internal bool GetOtaService(IFirmwareUpgrade device)
        {
            string strMessage = string.Empty;
            try
            {
                if (!device.GetService(((RalsanixDevice)device).SerialNumber, Common.GeneralMethods.serviceGuidOTA, out strMessage))
                {
                    Result(EnumLogLevel.Error, strMessage + mResourceManager.GetString("INFOMSG_LOAD_FAIL"), null, true);
                    return false;
                }
                return true;
            }
            catch (Exception exp)
            {
                Result(EnumLogLevel.Error, strMessage, exp, true);
                return false;
            }
        }

        /// <summary>
        /// Returns null when the device call throws, so callers must check the BootTable before
        /// using it.
        /// </summary>
        internal BootTable GetDeviceChar(IDeviceChars device, int deviceId, int commandId, out string strMessage)
        {

            strMessage = string.Empty;
            try
            {
                return device.GetDeviceChar(deviceId, commandId, out strMessage);
            }
            catch (Exception exp)
            {
                Result(EnumLogLevel.Error, string.Empty, exp, true);
                return null;
            }
        }

        /// <summary>
        /// An error with an exception writes two entries: first the exception, then data. For
        /// example, Result(Error, "", exp) with stack traces on logs "message\nstack" and then an
        /// empty entry.
        /// </summary>
        internal void Result(EnumLogLevel level, string data,
                           Exception ex = null, bool displayRequired = true)
        {
            if (level == EnumLogLevel.Error && ex != null)
            {
                if (isStackTraceLogged)
                {
                    PluginHost.Log(EnumLogLevel.Error, ex.Message + "\n" + ex.StackTrace, null, displayRequired);
                }
                else
                {
                    PluginHost.Log(EnumLogLevel.Error, string.Empty, ex, displayRequired);
                }
            }
            // This entry always passes true for display; displayRequired only affects the
            // exception entry above.
            PluginHost.Log(level, data, null, true);
        }



        #endregion
        #endregion
    }
}
