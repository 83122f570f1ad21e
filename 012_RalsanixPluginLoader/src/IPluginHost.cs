using System;
using Ralsanix.Device;

namespace Ralsanix.PluginLoader
{
    public delegate void SelectedDeviceChangedNotificationHandler();

    /// <summary>
    /// The main window as the plug-ins see it.
    /// </summary>
    public interface IPluginHost
    {
        void AddFeature(ITabItemFeature feature);

        void AttachSelectedDeviceChangedObserver(SelectedDeviceChangedNotificationHandler handler);

        /// <summary>
        /// The selected device, or null when none is selected.
        /// </summary>
        RalsanixDevice GiveSelectedDevice();

        void Log(EnumLogLevel level, string data, Exception ex, bool displayRequired);
    }
}
