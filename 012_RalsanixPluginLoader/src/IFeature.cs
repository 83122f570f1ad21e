using Ralsanix.Device;

namespace Ralsanix.PluginLoader
{
    public interface IFeature
    {
        /// <summary>
        /// The device passed in may be whatever the host currently has selected, possibly null.
        /// </summary>
        bool CanProcess(RalsanixDevice ralsanixDevice);
    }
}
