/*
 * Represents one J1939 feature that owns a device description plus transmit and receive PGN
 * groups, and mirrors them into FeatureItems so a tree can list them as children. Each child
 * setter appends the new value to FeatureItems, which the constructor creates, so those setters
 * need a constructed object. Selection raises ShowPage, and flag changes are reported through
 * NotifyPropertyChange. Clone copies the three children and rebuilds FeatureItems from the copies.
 */
using Ralsanix.Common.Infrastructure;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Ralsanix.Common.SimuResource
{
    public class J1939Feature : BaseEntity
    {
        public delegate void DataUI(J1939Feature data);
        public event DataUI ShowPage;

        private bool mIsSelected;
        private bool mIsExpanded;

        /// <summary>
        /// Reassigning the same value returns early. ShowPage fires only on the change to true, and
        /// it fires before the notification.
        /// </summary>
        public bool IsSelected
        {
            get => mIsSelected;
            set
            {
                if (value == mIsSelected)
                {
                    return;
                }

                mIsSelected = value;

                if (value)
                    ShowPage?.Invoke(this);

                NotifyPropertyChange("IsSelected");
            }
        }

        public bool IsExpanded
        {
            get => mIsExpanded;
            set
            {
                if (value == mIsExpanded)
                {
                    return;
                }

                mIsExpanded = value;
                NotifyPropertyChange("IsExpanded");
            }
        }

        public string Name { get; set; }

        private bool mIsEnabled;
        public bool IsEnabled
        {
            get { return mIsEnabled; }
            set
            {
                if (value == mIsEnabled)
                {
                    return;
                }

                mIsEnabled = value;
                NotifyPropertyChange("IsEnabled");
            }
        }

        /// <summary>
        /// Derived from the three child properties, so it is left out of JSON.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<IJ1939FeatureItem> FeatureItems { get; set; }

        private DeviceDescription mDeviceDescription;
        public DeviceDescription DeviceDescription
        {
            get => mDeviceDescription;
            set
            {
                // Only a new reference gets added. The item held before stays in FeatureItems, and
                // assigning null over a non-null value appends a null entry.
                if (value == mDeviceDescription)
                {
                    return;
                }

                mDeviceDescription = value;

                FeatureItems.Add(value);
                NotifyPropertyChange("DeviceDescription");
            }
        }

        private TransmitPGNs mTransmitPGNs;
        public TransmitPGNs TransmitPGNs
        {
            get => mTransmitPGNs;
            set
            {
                if (value == mTransmitPGNs)
                {
                    return;
                }

                mTransmitPGNs = value;

                FeatureItems.Add(value);
                NotifyPropertyChange("TransmitPGNs");
            }
        }

        private ReceivePGNs mReceivePGNs;
        public ReceivePGNs ReceivePGNs
        {
            get => mReceivePGNs;
            set
            {
                if (value == mReceivePGNs)
                {
                    return;
                }

                mReceivePGNs = value;

                FeatureItems.Add(value);
                NotifyPropertyChange("ReceivePGNs");
            }
        }

        public J1939Feature(string name)
        {
            Name = name;
            FeatureItems = new ObservableCollection<IJ1939FeatureItem>();
        }

        /// <summary>
        /// The initializer runs the three setters first, and each appends to the constructor's
        /// collection. It then replaces FeatureItems with a collection holding exactly the three
        /// copies in that order, nulls included. The child copies keep their original Parent, not
        /// the new feature, and IsEnabled, IsSelected and IsExpanded start false.
        /// </summary>
        public object Clone()
        {
            var deviceDescription = this.DeviceDescription?.Clone() as DeviceDescription;
            var transmitPGNs = this.TransmitPGNs?.Clone() as TransmitPGNs;
            var receivePGNs = this.ReceivePGNs?.Clone() as ReceivePGNs;

            return new J1939Feature(Name)
            {
                DeviceDescription = deviceDescription,
                TransmitPGNs = transmitPGNs,
                ReceivePGNs = receivePGNs,
                FeatureItems = new ObservableCollection<IJ1939FeatureItem>
                {
                    deviceDescription,
                    transmitPGNs,
                    receivePGNs
                }
            };
        }
    }
}
