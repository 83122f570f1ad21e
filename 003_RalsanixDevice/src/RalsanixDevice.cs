/*
 * Abstract base for a Bluetooth device whose subclasses supply the name, serial number, address
 * and connection status, plus information lookup, pairing, connect and disconnect. Each operation
 * returns its result and passes text back through an out message. Two events report changes:
 * subclasses raise the change event through the protected helper, while removal is raised publicly
 * for any device.
 */
using System.Collections.Generic;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;

namespace Ralsanix.Device
{
    public abstract class RalsanixDevice
    {
        public delegate void RalsanixDeviceNotificationHandler(object sender, RalsanixDeviceEventArgs args);

        public event RalsanixDeviceNotificationHandler RalsanixDeviceNotification;

        public abstract string Name{ get; set; }

        public abstract string SerialNumber { get; set; }


        public abstract ulong Address { get; set; }

        public abstract BluetoothConnectionStatus Status { get; set; }
        public abstract List<KeyValuePair<string, string>> GetInformationsEx(out string strMessage);
        public abstract bool PairBle(DeviceInformation selectedScanDevice, bool isPaired, out string strMessage, bool devicePin = false);
        public abstract bool Connect(string serialNo, bool pwdReset, out string strMessage);
        public abstract bool Disconnect(string serialNo, out string strMessage);

        /// <summary>
        /// The device is both sender and payload. An exception from a handler is swallowed, so
        /// later handlers in the invocation list are skipped.
        /// </summary>
        protected void OnRalsanixDeviceChanged()
        {
            if (RalsanixDeviceNotification != null)
            {
                try
                {
                    RalsanixDeviceNotification(this, new RalsanixDeviceEventArgs(this));
                }
                catch
                {
                    // ignore
                }
            }
        }

        public delegate void RemoveDeviceNotificationHandler(object sender,
            RalsanixDeviceEventArgs ralsanixDeviceEventArgs);

        public event RemoveDeviceNotificationHandler RemoveDeviceNotification;

        /// <summary>
        /// The sender is this instance, but the payload is the argument, which may be a different
        /// device.
        /// </summary>
        public void OnDeviceRemoved(RalsanixDevice ralsanixDevice)
        {
            if (RemoveDeviceNotification != null)
            {
                try
                {
                    RemoveDeviceNotification(this, new RalsanixDeviceEventArgs(ralsanixDevice));
                }
                catch
                {
                    // ignore
                }
            }
        }
    }
}
