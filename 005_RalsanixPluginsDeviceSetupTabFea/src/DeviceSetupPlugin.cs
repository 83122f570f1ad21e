namespace Ralsanix.Plugins.DeviceSetupTabFeature
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Resources;
    using Ralsanix.Device;
    using Ralsanix.Interfaces;
    using Ralsanix.PluginLoader;

    /// <summary>
    /// This class defines methods which are to be implemented from IPlugin
    /// Interface.
    /// </summary>
    public class DeviceSetupPlugin : IPlugin
    {
        #region Members
        private readonly ResourceManager mResourceManager;
        /// <summary>
        /// Read once at construction; decides whether Result logs the raw stack trace text or hands
        /// the exception object to the host.
        /// </summary>
        private readonly bool isStackTraceLogged;
        #endregion Members

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the DeviceSetupPlugin class.
        /// </summary>
        public DeviceSetupPlugin()
        {
            PluginHost = null;
            mResourceManager = new ResourceManager("Ralsanix.Plugins.DeviceSetupTabFeature.Resources.DeviceSetupResource", Assembly.GetExecutingAssembly());
            Name = mResourceManager.GetString("DEVICE_SETUP_FEATURE_NAME");
            // Throws when the PrintStackTrace setting is missing or not a valid boolean, so that
            // setting must be present in the application config.
            this.isStackTraceLogged = bool.Parse(ConfigurationManager.AppSettings["PrintStackTrace"].ToString());
        }

        #endregion Constructor

        #region Properties
        /// <summary>
        /// Gets or sets the main window interface object
        /// </summary>
        public IPluginHost PluginHost { get; set; }

        /// <summary>
        /// Gets or sets the feature name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the list of button features
        /// </summary>
        public List<IButtonFeature> ButtonFeatureList { get; }

        /// <summary>
        /// Gets the list of tab features
        /// </summary>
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
            // PluginHost must be set before InitializeForms, because the view's constructor reads
            // the selected device through it.
            PluginHost = pluginHost;
            InitializeForms();
        }
        #endregion IPlugin methods

        #region Methods
        /// <summary>
        /// Initializes the forms and methods
        /// </summary>
        private void InitializeForms()
        {
            var deviceSetupView = new DeviceSetupView(this, mResourceManager);
            TabItemFeatureList.Add(deviceSetupView);
            PluginHost.AddFeature(deviceSetupView);
            // The view is subscribed first and then called once directly, so its enabled state
            // matches the device already selected at registration.
            PluginHost.AttachSelectedDeviceChangedObserver(deviceSetupView.SelectedDeviceChanged);
            deviceSetupView.SelectedDeviceChanged();
        }

        /// <summary>
        /// Loads the device's GET service. Every read or write on the device goes through this
        /// first, and a false return means that step is skipped.
        /// </summary>
        internal bool GetDeviceCharsService(IDeviceChars device)
        {
            string strMessage = string.Empty;
            try
            {
                // The cast assumes every IDeviceChars passed in is a RalsanixDevice; any other
                // implementation ends in the catch and returns false.
                if (!device.GetService(((RalsanixDevice)device).SerialNumber, Ralsanix.Common.GeneralMethods.serviceGuidGET, out strMessage))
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
        /// Returns null when the call throws, so callers must accept a null BootTable.
        /// </summary>
        internal BootTable GetDeviceChar(IDeviceChars device, int deviceId, int commandId, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.GetDeviceChar(deviceId, commandId, out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.Error, string.Empty, ex);
                return null;
            }
        }

        /// <summary>
        /// Any exception becomes a false return with strMessage left empty; the caller then falls
        /// back to its generic failure text.
        /// </summary>
        internal bool SetModelSerialNumber(IDeviceChars device, int deviceId, int commandId, string serialNo, string radioSerial, ushort modelNo, ushort freqBand, out string strMessage)
        {
            strMessage = string.Empty;
            try
            {
                return device.SetDeviceInformation(deviceId, commandId, serialNo, radioSerial, modelNo, freqBand, out strMessage);
            }
            catch (Exception ex)
            {
                Result(EnumLogLevel.Error, string.Empty, ex);
                return false;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal void Result(EnumLogLevel level, string data, Exception ex = null, bool displayRequired = true)
        {
            // An exception is logged separately from the message, and the message line is always
            // logged after it, so one failure can give two log entries.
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
            // The message is always logged with display on, even when displayRequired is false;
            // that flag only affects the exception entry.
            PluginHost.Log(level, data, null, true);
        }
        #endregion Methods
    }
}
