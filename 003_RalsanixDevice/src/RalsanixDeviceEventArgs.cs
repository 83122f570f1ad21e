/*
 * Event data carrying the device a notification concerns, set once in the constructor.
 */
using System;

namespace Ralsanix.Device
{
    public class RalsanixDeviceEventArgs : EventArgs
    {
        public RalsanixDeviceEventArgs(RalsanixDevice ralsanixDevice)
        {
            RalsanixDevice = ralsanixDevice;
        }
        public RalsanixDevice RalsanixDevice { get; }
    }
}
