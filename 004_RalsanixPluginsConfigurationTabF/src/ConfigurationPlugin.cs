/*
 * Registers a configuration tab view with the plugin host and gives that view wrappers around
 * device calls. Register stores the host, then builds the view, lists it, hands it to the host and
 * subscribes it to selected-device changes. Each wrapper catches exceptions, reports them through
 * Result and returns a fallback value (false, null or empty). Result logs through PluginHost, so
 * every wrapper depends on Register having run first. The constructor reads the PrintStackTrace
 * app setting, and that value decides how Result writes exception details.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Reflection;
using System.Configuration;

using Ralsanix.PluginLoader;
using Ralsanix.Interfaces;
using Ralsanix.Device;
using Ralsanix.Common;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public class ConfigurationPlugin : IPlugin
    {
        /// <summary>
        /// Filled in InitializeForms with the single view this plugin creates.
        /// </summary>
        public List<ITabItemFeature> TabItemFeatureList { get; }
            = new List<ITabItemFeature>();
        public List<IButtonFeature> ButtonFeatureList { get; }
        private readonly ResourceManager mResourceManager;
        /// <summary>
        /// Read once at construction. When true, Result logs the exception message and stack trace
        /// as text; otherwise it passes the exception object to the host.
        /// </summary>
        private readonly bool isStackTraceLogged;

        public ConfigurationPlugin()
        {
            PluginHost = null;

            this.mResourceManager = new ResourceManager(
                "Ralsanix.Plugins.ConfigurationTabFeature.Resources.ConfigurationResource",
                      Assembly.GetExecutingAssembly());
            // The display name comes from the same resource table the view uses. A missing key
            // leaves Name null.
            this.Name = this.mResourceManager.GetString("CONFIGURATION_FEATURE_NAME");


            // The PrintStackTrace setting must exist and read "true" or "false" in any letter
            // case. A missing key throws a NullReferenceException, and any other text throws a
            // FormatException, so construction fails in either case.
            isStackTraceLogged = bool.Parse(
                ConfigurationManager.AppSettings["PrintStackTrace"].ToString());
        }

        public void Register(IPluginHost pluginHost)
        {
            this.PluginHost = pluginHost;
            // PluginHost must be assigned before the forms are built, because InitializeForms calls
            // into it.
            this.InitializeForms();
        }
        private void InitializeForms()
        {
            ConfigurationView configurationPageView = null;

            configurationPageView = new ConfigurationView(this, mResourceManager);

            this.TabItemFeatureList.Add(configurationPageView);

            // The observer is attached before the direct call so the view follows later device
            // changes. The direct call then loads the view for the device already selected at
            // registration.
            this.PluginHost.AddFeature(configurationPageView);
            this.PluginHost.AttachSelectedDeviceChangedObserver(
                    new SelectedDeviceChangedNotificationHandler(
                                  configurationPageView.SelectedDeviceChanged));
            configurationPageView.SelectedDeviceChanged();
        }

        #region Service Methods

        /// <summary>
        /// Opens the GET service on the device. The cast requires a RalsanixDevice; any other
        /// implementation throws, and the exception is logged as a failure.
        /// </summary>
        internal bool GetDeviceCharsService(IDeviceChars device)
        {
            string strMessage = string.Empty;

            try
            {
                // When the service does not open, the device's message gets the localized
                // load-failure text appended and is logged as an error.
                if (!device.GetService(((RalsanixDevice)device).SerialNumber,
                                GeneralMethods.serviceGuidGET, out strMessage))
                {
                    Result(EnumLogLevel.EnumLogLevelError,
                        strMessage + mResourceManager.GetString(
                            "INFOMSG_LOAD_FAIL"));
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // strMessage may still be empty here if the cast or call threw before the device
                // set it.
                Result(EnumLogLevel.EnumLogLevelError, strMessage, ex);
                return false;
            }
        }
        internal BootTable GetDeviceChar(IDeviceChars device, int deviceId,
                                         int commandId, out string strMessage)
        {
            // An out parameter must be assigned before the catch path returns, so it is cleared
            // first.
            strMessage = string.Empty;
            try
            {
                return device.GetDeviceChar(deviceId, commandId, out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.EnumLogLevelError, string.Empty, ex);
                return null;
            }
        }

        /// <summary>
        /// Follows the same pattern as GetDeviceCharsService but opens the configuration service,
        /// and it has the same RalsanixDevice cast requirement.
        /// </summary>
        internal bool GetConfigService(IConfigurationDevice device)
        {
            string strMessage = string.Empty;

            try
            {
                if (!device.GetService(((RalsanixDevice)device).SerialNumber,
                            GeneralMethods.serviceGuidConfig, out strMessage))
                {
                    Result(EnumLogLevel.EnumLogLevelError,
                        strMessage + mResourceManager.GetString(
                            "INFOMSG_LOAD_FAIL"));
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.EnumLogLevelError, strMessage, ex);
                return false;
            }
        }

        /// <summary>
        /// Passes the raw file bytes through unchanged. An exception is logged and reported as
        /// false, so callers cannot tell it apart from the device refusing.
        /// </summary>
        internal bool SetConfiguration(IConfigurationDevice device,
            int deviceId, int commandId, byte[] fileData, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.SetConfiguration(deviceId, commandId, fileData,
                    out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.EnumLogLevelError, string.Empty, ex);
                return false;
            }
        }

        internal bool SetSeldelinData(IConfigurationDevice device,
            int deviceId, int commandId, byte[] fileData, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.SetSeldelinData(deviceId, commandId, fileData,
                    out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.EnumLogLevelError, string.Empty, ex);
                return false;
            }
        }

        internal bool SetConfigName(IConfigurationDevice device,
            int deviceId, int commandId, byte[] fileData, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.SetConfigName(deviceId, commandId, fileData,
                    out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.EnumLogLevelError, string.Empty, ex);
                return false;
            }
        }

        /// <summary>
        /// Returns string.Empty on an exception, like GetConfiguration.
        /// </summary>
        internal string GetMasterAddressConfiguration
            (IConfigurationDevice device, int deviceId,
             int commandId, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.GetMasterAddressConfiguration
                    (deviceId, commandId, out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.EnumLogLevelError, string.Empty, ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null on an exception, so callers must null-check before iterating.
        /// </summary>
        internal List<string> GetSACAddresses(
            IConfigurationDevice device, int deviceId,
            int commandId, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.GetSACAddresses
                    (deviceId, commandId, out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.EnumLogLevelError, string.Empty, ex);
                return null;
            }
        }

        internal List<string> GetOverrideConfig(
            IConfigurationDevice device, int deviceId,
            int commandId, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.GetOverrideConfig
                    (deviceId, commandId, out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.EnumLogLevelError, string.Empty, ex);
                return null;
            }
        }

        internal string GetConfiguration
            (IConfigurationDevice device, int deviceId,
             int commandId, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.GetConfiguration
                    (deviceId, commandId, out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.EnumLogLevelError, string.Empty, ex);
                return string.Empty;
            }
        }

        internal SeldelinProgram GetSELDELINData(
            IConfigurationDevice device, int deviceId,
            int commandId, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.GetSELDELINData
                    (deviceId, commandId, out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.EnumLogLevelError, string.Empty, ex);
                return null;
            }
        }

        /// <summary>
        /// Unlike the other string getters, this one returns null rather than string.Empty on an
        /// exception.
        /// </summary>
        internal string GetConfigName(
            IConfigurationDevice device, int deviceId,
            int commandId, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.GetConfigName
                    (deviceId, commandId, out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.EnumLogLevelError, string.Empty, ex);
                return null;
            }
        }

        /// <summary>
        /// Opens the RTC service before reading. If the service does not open, nothing is logged
        /// here and the method returns string.Empty, the same value an exception produces.
        /// </summary>
        internal string GetKeyPressRtc(
            IRtc device, int deviceId,
            int commandId, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                if (device.GetService(((RalsanixDevice)device).SerialNumber,
                            GeneralMethods.serviceGuidRTC, out strMessage))
                {
                    return device.GetDeviceRtc
                        (deviceId, commandId, out strMessage);
                }
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.EnumLogLevelError, string.Empty, ex);
            }
            return string.Empty;
        }
        #endregion

        #region Utility

        /// <summary>
        /// For an error that carries an exception, this makes two log calls: first the exception
        /// detail, then the data text. Example: Result(Error, "", ex) with stack tracing on logs
        /// "message\nstack", then an empty entry. Other levels, or errors without an exception,
        /// make only the final call. displayRequired affects only the exception entry, because the
        /// final call always passes true.
        /// </summary>
        internal void Result(EnumLogLevel level, string data,
                             Exception ex = null, bool displayRequired = true)
        {
            if (level == EnumLogLevel.EnumLogLevelError)
            {
                if (ex != null)
                {
                    if (isStackTraceLogged)
                    {
                        this.PluginHost.Log(
                        EnumLogLevel.EnumLogLevelError,
                        ex.Message + "\n" + ex.StackTrace, null, displayRequired);
                    }
                    else
                    {
                        this.PluginHost.Log(
                        EnumLogLevel.EnumLogLevelError,
                        string.Empty, ex, displayRequired);
                    }
                }
            }
            this.PluginHost.Log(level, data, null, true);
        }
        /// <summary>
        /// Stays null from construction until Register assigns it. Result dereferences it, so
        /// logging before Register throws.
        /// </summary>
        public IPluginHost PluginHost { get; set; }
        public string Name { get; set; }
        #endregion
    }
}
