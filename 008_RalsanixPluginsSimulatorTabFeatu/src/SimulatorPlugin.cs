using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Resources;
using Ralsanix.PluginLoader;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Simulator plugin for Seldelin IDE
    /// </summary>
    public class SimulatorPlugin : IPlugin
    {
        #region Private Properties
        private readonly ResourceManager mResourceManager;
        private readonly bool isStackTraceLogged;
        public List<ITabItemFeature> TabItemFeatureList { get; } = new List<ITabItemFeature>();

        #endregion

        #region Constructor
        /// <summary>
        /// Construction reads the feature name and the stack-trace setting. PluginHost stays null
        /// until Register is called.
        /// </summary>
        public SimulatorPlugin()
        {
            PluginHost = null;
            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", Assembly.GetExecutingAssembly());
            Name = mResourceManager.GetString("SIMULATOR_FEATURE_NAME");
            // The PrintStackTrace app setting must exist and hold a valid boolean text, or
            // construction throws.
            isStackTraceLogged = bool.Parse(ConfigurationManager.AppSettings["PrintStackTrace"].ToString());
        }
        #endregion

        #region IPlugin Interface Implementaion
        public IPluginHost PluginHost { get; set; }
        public string Name { get; set; }
        public List<IButtonFeature> ButtonFeatureList { get; }

        /// <summary>
        /// Register pluginhost object with plugin
        /// </summary>
        /// <param name="pluginHost">Plugin Host object</param>
        public void Register(IPluginHost pluginHost)
        {
            PluginHost = pluginHost;
            // The host must be set before the forms are created, because creating them uses
            // PluginHost.
            InitializeForms();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Intialize and add one form to the tab item of Seldelin IDE
        /// </summary>
        private void InitializeForms()
        {
            SimulatorView simulatorView = new SimulatorView(this, mResourceManager);
            TabItemFeatureList.Add(simulatorView);
            PluginHost.AddFeature(simulatorView);
            // The view is notified on every device change and is also called once directly, so its
            // state matches the device already selected.
            PluginHost.AttachSelectedDeviceChangedObserver(simulatorView.SelectedDeviceChanged);
            simulatorView.SelectedDeviceChanged();
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Method to log required results
        /// </summary>
        /// <param name="level">Log Level</param>
        /// <param name="data">Data to log</param>
        /// <param name="ex">Exception to log</param>
        /// <param name="displayRequired">If display required</param>
        internal void Result(EnumLogLevel level, string data, System.Exception ex = null, bool displayRequired = true)
        {
            // An exception gets its own log entry. When PrintStackTrace is on, the message and
            // stack trace go in as text; otherwise the exception object is passed to the host.
            if (ex != null)
            {
                if (isStackTraceLogged)
                {
                    PluginHost.Log(level, ex.Message + "\n" + ex.StackTrace, null, displayRequired);
                }
                else
                {
                    PluginHost.Log(level, string.Empty, ex, displayRequired);
                }
            }
            if (!string.IsNullOrEmpty(data))
            {
                PluginHost.Log(level, data, null, displayRequired);
            }
        }
        #endregion
    }
}
