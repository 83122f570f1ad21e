namespace Ralsanix.Plugins.LoggerTabFeature
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Reflection;
    using System.Resources;
    using Ralsanix.Common;
    using Ralsanix.Device;
    using Ralsanix.Interfaces;
    using Ralsanix.PluginLoader;

    /// <summary>
    /// This class defines methods which are to be implemented from IPlugin
    /// Interface.
    /// </summary>
    public class LoggerPlugin : IPlugin
    {
        #region Members
        private readonly ResourceManager mResourceManager;
        private readonly bool isStackTraceLogged;
        #endregion Members

        #region Constructor
        public LoggerPlugin()
        {
            PluginHost = null;
            mResourceManager = new ResourceManager("Ralsanix.Plugins.LoggerTabFeature.Resources.LoggerResource", Assembly.GetExecutingAssembly());
            Name = mResourceManager.GetString("LOGGER_FEATURE_NAME");
            this.isStackTraceLogged = bool.Parse(ConfigurationManager.AppSettings["PrintStackTrace"].ToString());
        }
        #endregion Constructor

        #region Properties
        public IPluginHost PluginHost { get; set; }

        public string Name { get; set; }

        public List<IButtonFeature> ButtonFeatureList { get; }

        public List<ITabItemFeature> TabItemFeatureList { get; } = new List<ITabItemFeature>();
        #endregion Properties

        #region IPlugin methods
        /// <summary>
        /// This method is used to add the feature in the IPluginHost.
        /// It is being called from PluginManager class.
        /// </summary>
        /// <param name="pluginHost">Mainwindow instance</param>
        public void Register(IPluginHost pluginHost)
        {
            // The view's constructor reads the selected device through PluginHost.
            PluginHost = pluginHost;
            InitializeForms();
        }
        #endregion IPlugin methods

        #region Methods
        private void InitializeForms()
        {
            var loggerView = new LoggerView(this, mResourceManager);
            TabItemFeatureList.Add(loggerView);
            PluginHost.AddFeature(loggerView);
            PluginHost.AttachSelectedDeviceChangedObserver(loggerView.SelectedDeviceChanged);
            loggerView.SelectedDeviceChanged();
        }

        internal bool GetLoggerService(ILoggerDevice device)
        {
            string strMessage = string.Empty;
            try
            {
                if (!device.GetService(((RalsanixDevice)device).SerialNumber, GeneralMethods.serviceGuidLogger, out strMessage))
                {
                    Result(EnumLogLevel.Error, strMessage + mResourceManager.GetString("INFOMSG_LOAD_FAIL"));
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.Error, strMessage, ex);
                return false;
            }
        }

        /// <summary>
        /// Memory sizes of the log storage; null without a device or on error.
        /// </summary>
        internal LoggerData GetLoggerData(ILoggerDevice device, int deviceId, int commandId, out string strMessage)
        {
            strMessage = string.Empty;
            if (device == null)
            {
                return null;
            }
            try
            {
                return device.GetLoggerData(deviceId, commandId, out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.Error, string.Empty, ex);
                return null;
            }
        }

        internal List<TotalizerData> GetTotalizerData(ILoggerDevice device, int deviceId, int commandId, out DeviceType deviceType, out string strMessage)
        {
            strMessage = string.Empty;
            deviceType = DeviceType.NONE;
            if (device == null)
            {
                return null;
            }
            try
            {
                return device.GetTotalizerData(deviceId, commandId, out deviceType, out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.Error, string.Empty, ex);
                return null;
            }
        }

        internal bool EraseStats(ILoggerDevice device, int deviceId, int commandId, string password, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.EraseStats(deviceId, commandId, password, out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.Error, string.Empty, ex);
                return false;
            }
        }

        internal bool VerifyPassword(ILoggerDevice device, int deviceId, int commandId, string password, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.VerifyPassword(deviceId, commandId, password, out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.Error, string.Empty, ex);
                return false;
            }
        }

        /// <summary>
        /// On success strMessage is the device's SUCCESS text; empty means failure.
        /// </summary>
        internal List<McuLoggerEntry> GetMcuLogs(ILoggerDevice device, int deviceId, byte commandId, string password, string count, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.GetMcuLogs(deviceId, commandId, password, count, out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.Error, string.Empty, ex);
                strMessage = string.Empty;
                return null;
            }
        }

        internal List<LoggerEntry> GetStandardIrLogs(ILoggerDevice device, int deviceId, byte commandId, string password, string count, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.GetStandardIrLogs(deviceId, commandId, password, count, out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.Error, string.Empty, ex);
                strMessage = string.Empty;
                return null;
            }
        }

        internal bool EraseLogs(ILoggerDevice device, int deviceId, int commandId, string password, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.EraseLogs(deviceId, commandId, password, out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.Error, string.Empty, ex);
                return false;
            }
        }

        internal void Result(EnumLogLevel level, string data, Exception ex = null, bool displayRequired = true)
        {
            if (level == EnumLogLevel.Error && ex != null)
            {
                if (this.isStackTraceLogged)
                {
                    PluginHost.Log(EnumLogLevel.Error, ex.Message + "\n" + ex.StackTrace, null, displayRequired);
                }
                else
                {
                    PluginHost.Log(EnumLogLevel.Error, string.Empty, ex, displayRequired);
                }
            }
            PluginHost.Log(level, data, null, true);
        }
        #endregion Methods
    }
}
