/*
 * Holds the device-identity settings of a J1939Feature as one selectable, expandable tree item.
 * Selecting it raises ShowPage so a listener can show its page, and changes to the selection and
 * expansion flags are reported through NotifyPropertyChange. Clone copies the settings into a new
 * item attached to the same Parent.
 */
using Ralsanix.Common.Infrastructure;
using Newtonsoft.Json;

namespace Ralsanix.Common.SimuResource
{
    public class DeviceDescription : BaseEntity, IJ1939FeatureItem
    {
        public delegate void DataUI(DeviceDescription data);
        public event DataUI ShowPage;

        private bool mIsSelected;
        private bool mIsExpanded;

        /// <summary>
        /// Assigning the current value again returns early, so neither ShowPage nor the
        /// notification fires. ShowPage runs only when selection turns on, and it runs before the
        /// change is reported.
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
        public string BitRate { get; set; }
        public string Range { get; set; }
        /// <summary>
        /// These defaults apply to every new item, and Clone copies whatever values the item holds
        /// at that point.
        /// </summary>
        public uint DefaultAddress { get; set; } = 128;
        public bool ArbitaryAddressCapable { get; set; } = true;
        public uint IndustryGroup { get; set; }
        public uint VehicleSysInstance { get; set; }
        public uint VehicleSystem { get; set; }
        public uint Function { get; set; }
        public uint FunctionInstance { get; set; }
        public uint ECUInstance { get; set; }
        public string ManufacturerCode { get; set; }
        public string Device { get; set; }
        public string IdentityNumber { get; set; }
        public string DeviceName { get; set; }
        public string AdditionalInfo { get; set; }

        /// <summary>
        /// Left out of JSON so that serialization does not loop back through the owning feature,
        /// which itself holds this item.
        /// </summary>
        [JsonIgnore]
        public J1939Feature Parent { get; set; }

        public DeviceDescription(string name, J1939Feature parent)
        {
            Name = name;
            Parent = parent;
        }

        /// <summary>
        /// The copy keeps Name, Parent and all settings, but IsSelected and IsExpanded start false
        /// and no ShowPage handlers carry over.
        /// </summary>
        public object Clone()
        {
            return new DeviceDescription(Name, Parent)
            {
                BitRate = BitRate,
                DefaultAddress = DefaultAddress,
                ArbitaryAddressCapable = ArbitaryAddressCapable,
                Range = Range,
                IndustryGroup = IndustryGroup,
                VehicleSysInstance = VehicleSysInstance,
                VehicleSystem = VehicleSystem,
                Function = Function,
                FunctionInstance = FunctionInstance,
                ECUInstance = ECUInstance,
                ManufacturerCode = ManufacturerCode,
                Device = Device,
                IdentityNumber = IdentityNumber,
                DeviceName = DeviceName,
                AdditionalInfo = AdditionalInfo
            };
        }
    }
}
