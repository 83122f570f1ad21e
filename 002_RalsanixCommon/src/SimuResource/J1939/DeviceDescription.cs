/*
 * Holds one J1939 device's identity and addressing settings and turns them into a byte record,
 * which J1939Feature.FillRecordStructure joins with the PGN lists' records. The record holds a
 * 2-byte element type, the device name decoded from the DeviceName hex string, one bit-rate byte,
 * one source-address byte and 16 address-range bytes. Selecting the object raises ShowPage, and
 * selection and expansion state stay out of JSON.
 */
using Ralsanix.Common.Infrastructure;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralsanix.Common.SimuResource.J1939
{
    public class DeviceDescription : BaseEntity, IJ1939FeatureItem
    {
        public delegate void DataUI(DeviceDescription data);
        public event DataUI ShowPage;

        #region Properties
        private bool mIsSelected;
        [JsonIgnore]
        public bool IsSelected
        {
            get
            {
                return mIsSelected;
            }
            set
            {
                // Returning on an unchanged value stops a repeated assignment of true from raising
                // ShowPage again and skips a redundant change notification.
                if (value == mIsSelected) return;
                mIsSelected = value;
                if (value) ShowPage?.Invoke(this);
                NotifyPropertyChange("IsSelected");
            }
        }

        private bool mIsExpanded;
        [JsonIgnore]
        public bool IsExpanded
        {
            get
            {
                return mIsExpanded;
            }

            set
            {
                if (value == mIsExpanded) return;
                mIsExpanded = value;
                NotifyPropertyChange("IsExpanded");
            }
        }

        public string Name { get; set; }
        public KeyValuePair<byte, string> BitRate { get; set; }
        public uint DefaultAddress { get; set; }
        public bool MultiSourceAddress { get; set; }
        public bool ArbitaryAddressCapable { get; set; }
        /// <summary>
        /// A comma-separated list of single addresses or low-high pairs, which GetRecordStructure
        /// parses into at most eight pairs.
        /// </summary>
        public string Range { get; set; }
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
        [JsonIgnore] public J1939Feature Parent { get; set; }
        #endregion

        public DeviceDescription(string name, J1939Feature parent) 
        {
            Name = name;
            Parent = parent;
        }

        /// <summary>
        /// Copies every setting property into a new description and passes Parent through, so the
        /// copy points at the same feature. Event subscribers, IsSelected and IsExpanded are not
        /// carried over.
        /// </summary>
        public object Clone()
        {
            DeviceDescription deviceDescription = new DeviceDescription(Name, Parent)
            {
                BitRate = BitRate,
                DefaultAddress = DefaultAddress,
                MultiSourceAddress = MultiSourceAddress,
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
                AdditionalInfo = AdditionalInfo,
            };
            return deviceDescription;
        }

        public byte[] GetRecordStructure()
        {
            try
            {
                List<byte> recordBytes = new List<byte>();
                byte[] tableElementType = new byte[2];
                byte[] deviceName = new byte[8];
                byte[] bitRate = new byte[1];
                byte[] sourceAddress = new byte[1];
                // Preset to 255 so that slots Range does not fill stay 0xFF; the 16 bytes hold
                // eight two-byte ranges.
                byte[] addressRanges = Enumerable.Repeat((byte)255, 16).ToArray();

                tableElementType = BitConverter.GetBytes((ushort)4096); // 0001 0000 0000 0000
                // The 8-byte buffer above is replaced by the conversion result, so the name field
                // is as long as whatever HexStringToByteArray returns.
                deviceName = GeneralMethods.HexStringToByteArray(DeviceName);

                bitRate[0] = BitRate.Key;
                // The cast keeps only the low 8 bits, so 300 becomes 44.
                sourceAddress[0] = (byte)DefaultAddress;

                if (!string.IsNullOrEmpty(Range))
                {
                    int k = 0;
                    // Each item fills two consecutive slots. "0-253,200-250" puts 0, 253, 200, 250
                    // in slots 0 to 3 and leaves the rest at 255. An item that does not split into
                    // exactly two parts stores its first part twice, so "5" becomes 5, 5.
                    foreach (string item in Range.Split(',')) // 0-253,200-250
                    {
                        string[] items = item.Split('-'); // 200, 250

                        for (int i = 0; i < 2; i++)
                        {
                            // A ninth item runs past slot 15, and a part that is not a number from
                            // 0 to 255 makes Byte.Parse throw; in both cases the catch turns the
                            // whole record into null.
                            addressRanges[k] = Byte.Parse(items.Length == 2 ? items[i] : items[0]);
                            k++;
                        }
                    }
                }

                recordBytes.AddRange(tableElementType);
                recordBytes.AddRange(deviceName);
                recordBytes.AddRange(bitRate);
                recordBytes.AddRange(sourceAddress);
                recordBytes.AddRange(addressRanges);

                return recordBytes.ToArray();
            }
            catch { }
            return null;
        }
    }
}
