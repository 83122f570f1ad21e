/*
 * Identity section of an EtherNet/IP configuration: vendor, device type, product code, serial
 * number and product name, plus descriptive metadata. GetRecordStructure packs only the vendor,
 * device type, product code, serial number and name into bytes for EthernetIPConfigFeature's
 * record; revisions, authors and additional info are not written. Selection and expansion drive
 * the UI, with ShowPage raised on selection. Parent is not serialized and comes through the
 * constructor.
 */
using Ralsanix.Common.SimuResource.EthernetIP;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ralsanix.Common.SimuResource.EthernetIP
{
    public class NetworkIdentification : Ralsanix.Common.Infrastructure.BaseEntity, IEthernetIPConfigFeatureItem
    {
        private bool mIsSelected;
        public delegate void DataUI(NetworkIdentification data);
        public event DataUI ShowPage;
        [JsonIgnore]
        public bool IsSelected
        {
            get
            {
                return mIsSelected;
            }
            set
            {
                if (value == mIsSelected) return;
                mIsSelected = value;
                if (value)
                {
                    ShowPage?.Invoke(this);
                }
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

        public string SerialNumber { get; set; }
        public string VendorID { get; set; }
        public string DeviceType { get; set; }
        public string ProductName { get; set; }
        public string ProductCode { get; set; }
        public ushort ApplicationRevision { get; set; }
        public byte FileVersion { get; set; }
        public byte FileRevision { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
        public string AdditionalInfo { get; set; }

        [JsonIgnore]
        public EthernetIPConfigFeature Parent { get; set; }

        public NetworkIdentification(string name, EthernetIPConfigFeature parent)
        {
            Name = name;
            Parent = parent;
        }

        public object Clone()
        {
            // An empty or null serial becomes 1234567891 in the copy, so the clone writes that
            // number where the original would write 0.
            var res = new NetworkIdentification(this.Name, this.Parent)
            {
                SerialNumber = string.IsNullOrEmpty(this.SerialNumber) ? "1234567891" : this.SerialNumber,
                VendorID = this.VendorID,
                DeviceType = this.DeviceType,
                ProductName = this.ProductName,
                ProductCode = this.ProductCode,
                ApplicationRevision = this.ApplicationRevision,
                FileVersion = this.FileVersion,
                FileRevision = this.FileRevision,
                CreatedBy = this.CreatedBy,
                ModifiedBy = this.ModifiedBy,
                AdditionalInfo = this.AdditionalInfo,
            };
            return res;
        }

        public byte[] GetRecordStructure()
        {
            // Any parse failure, such as a non-hex ID or a non-numeric serial, is caught and makes
            // the method return null.
            try
            {
                var recordBytes = new List<byte>();

                byte[] vendorId = new byte[2];
                byte[] deviceType = new byte[2];
                byte[] serialNumber = new byte[4];
                byte pad = 00;
                byte[] productName = new byte[32];
                byte[] productCode = new byte[2];

                // These three fields are parsed as hex into 16-bit values. Example: VendorID "1A"
                // gives the bytes 1A 00 in little-endian order. Values above FFFF throw.
                vendorId = BitConverter.GetBytes(Convert.ToUInt16(VendorID, 16));
                deviceType = BitConverter.GetBytes(Convert.ToUInt16(DeviceType, 16));
                productCode = BitConverter.GetBytes(Convert.ToUInt16(ProductCode, 16));

                if (string.IsNullOrEmpty(SerialNumber))
                {
                    // GetBytes of an int literal yields 4 zero bytes, which matches the width of
                    // the non-empty case.
                    serialNumber = BitConverter.GetBytes(0);
                }
                else
                {
                    // The serial is parsed as decimal. Example: "1234567891" is 0x499602D3,
                    // written as D3 02 96 49.
                    serialNumber = BitConverter.GetBytes(Convert.ToUInt32(SerialNumber));
                }

                if (string.IsNullOrEmpty(ProductName))
                {
                    // A new byte array is already zero-filled, so an empty name gives 32 zero
                    // bytes.
                    for (int i = 0; i < productName.Length; i++)
                    {
                        productName[i] = 0;
                    }
                }
                else
                {
                    String Product = ProductName; // Character string 
                    Byte[] allByteArray2 = Encoding.ASCII.GetBytes(Product);
                    // A non-empty name takes its ASCII length plus one terminating zero, with no
                    // padding or truncation to 32. Example: "Pump" gives 5 bytes. Non-ASCII
                    // characters become '?'.
                    productName = new Byte[allByteArray2.Length + 1];
                    Array.Copy(allByteArray2, 0, productName, 0, allByteArray2.Length);
                    productName[allByteArray2.Length] = 0;
                }

                // Write order is vendor, device type, product code, serial, name, which is not the
                // order the arrays are declared in.
                recordBytes.AddRange(vendorId);
                recordBytes.AddRange(deviceType);
                recordBytes.AddRange(productCode);
                recordBytes.AddRange(serialNumber);
                recordBytes.AddRange(productName);

                // Padding interface writing

                var rem = (vendorId.Length + deviceType.Length + productCode.Length + serialNumber.Length + productName.Length) % 2;
                if (rem != 0)
                {
                    recordBytes.Add(pad);
                }
                return recordBytes.ToArray();
            }
            catch { }
            return null;
        }
    }
}
