using System.Collections.Generic;
using Ralsanix.Device;
using Ralsanix.PluginLoader;

namespace Ralsanix.UI.Model
{
    /// <summary>
    /// Wraps a RalsanixDevice. Name, SerialNumber and Address read through to it on every access,
    /// so they show its current values, and a null device fails only when one of them is read.
    /// </summary>
    public class Device
    {
        /// <summary>
        ///     List of features for specific ralsanix device
        /// </summary>
        private readonly List<IFeature> mFeatures;

        /// <summary>
        ///     Ralsanix device property
        /// </summary>
        public RalsanixDevice RalsanixDevice { get; }

        /// <summary>
        ///     Name of ralsanix device
        /// </summary>
        public string Name => RalsanixDevice.Name;

        /// <summary>
        ///     Serial number of ralsanix device
        /// </summary>
        public string SerialNumber => RalsanixDevice.SerialNumber;

        /// <summary>
        ///     Bluetooth address of ralsanix device.
        /// </summary>
        public ulong Address => RalsanixDevice.Address;


        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="ralsanixDevice">Ralsanix device</param>
        public Device(RalsanixDevice ralsanixDevice)
        {
            RalsanixDevice = ralsanixDevice;
            mFeatures = new List<IFeature>();
        }

        /// <summary>
        /// Appends without a duplicate check, so the same feature added twice is kept twice.
        /// </summary>
        public void AddFeature(IFeature feature)
        {
            mFeatures.Add(feature);
        }
    }
}
