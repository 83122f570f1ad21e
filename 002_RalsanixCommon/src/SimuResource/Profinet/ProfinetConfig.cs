/*
 * Builds the PROFINET configuration record for a device from two feature items: network
 * identification data and packet mappings of variables. ProfinetConfigFeature keeps both items in
 * FeatureItems through its property setters. FillRecordStructure walks that collection in order,
 * concatenates each item's GetRecordStructure bytes, and wraps them in a header holding a tag, the
 * total length and a CRC32, storing the result in RecordBytes. ProfinetPacketMapping in turn
 * concatenates the records of its packets, and each packet writes a small header followed by its
 * mapped variables. The item-level builders return null on failure, and FillRecordStructure
 * swallows exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Newtonsoft.Json;

namespace Ralsanix.Common.SimuResource.Profinet
{
    public class ProfinetConfigFeature : BaseEntity
    {
        public delegate void DataUI(ProfinetConfigFeature data);

        private bool mIsExpanded;
        private bool mIsSelected;

        private NetworkIdentification mNetworkIdentification;
        private ProfinetPacketMapping mProfinetPacketMapping;

        public event DataUI ShowPage;

        [JsonIgnore]
        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                // A repeated value returns early. ShowPage fires only when selection turns on, and
                // it runs before the notification; the same pattern holds in every class below.
                if (value == mIsSelected)
                    return;

                mIsSelected = value;

                if (value)
                    ShowPage?.Invoke(this);

                NotifyPropertyChange("IsSelected");
            }
        }

        [JsonIgnore]
        public bool IsExpanded
        {
            get { return mIsExpanded; }
            set
            {
                if (value == mIsExpanded)
                    return;

                mIsExpanded = value;
                NotifyPropertyChange("IsExpanded");
            }
        }

        public string Name { get; set; }

        /// <summary>
        /// FeatureItems is not serialized, so it holds only what the NetworkIdentification and
        /// ProfinetPacketMapping setters put in or what is assigned directly. Its order decides the
        /// order of content in RecordBytes.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<IProfinetConfigFeatureItem> FeatureItems { get; set; }

        public NetworkIdentification NetworkIdentification
        {
            get { return mNetworkIdentification; }
            set
            {
                // A reference equal to the current one is ignored, so reassigning the same object
                // leaves FeatureItems untouched.
                if (value == mNetworkIdentification)
                    return;

                // The setter replaces the old value in FeatureItems in place, so assigning twice
                // leaves one entry in the list.
                SimuTools.ReplaceOrAdd(FeatureItems, mNetworkIdentification, value);
                mNetworkIdentification = value;
                NotifyPropertyChange("NetworkIdentification");
            }
        }

        public ProfinetPacketMapping ProfinetPacketMapping
        {
            get { return mProfinetPacketMapping; }
            set
            {
                if (value == mProfinetPacketMapping)
                    return;

                SimuTools.ReplaceOrAdd(FeatureItems, mProfinetPacketMapping, value);
                mProfinetPacketMapping = value;
                NotifyPropertyChange("ProfinetPacketMapping");
            }
        }

        /// <summary>
        /// Holds the last result of FillRecordStructure, which clears and rebuilds it on each call.
        /// </summary>
        public List<byte> RecordBytes = new List<byte>();

        public ProfinetConfigFeature(string name)
        {
            Name = name;
            FeatureItems = new ObservableCollection<IProfinetConfigFeatureItem>();
        }

        /// <summary>
        /// Each item is cloned through its own Clone, which keeps the original Parent reference.
        /// RecordBytes is copied into a new list.
        /// </summary>
        public object Clone()
        {
            var networkIdentification = (NetworkIdentification) NetworkIdentification?.Clone();
            var profinetPacketMapping = (ProfinetPacketMapping) ProfinetPacketMapping?.Clone();

            // FeatureItems is set after the two property setters have already added the items, so
            // the initializer replaces the list with exactly these two. A null item is left
            // out.
            return new ProfinetConfigFeature(Name)
            {
                NetworkIdentification = networkIdentification,
                ProfinetPacketMapping = profinetPacketMapping,
                FeatureItems = new ObservableCollection<IProfinetConfigFeatureItem>(
                    new IProfinetConfigFeatureItem[] {networkIdentification, profinetPacketMapping}
                        .Where(x => x != null)),
                RecordBytes = new List<byte>(RecordBytes)
            };
        }

        /// <summary>
        ///     Fill profinet config structure array
        /// </summary>
        public void FillRecordStructure()
        {
            try
            {
                // Clearing first means that an exception before the final AddRange calls leaves
                // RecordBytes empty instead of holding a stale record.
                RecordBytes.Clear();

                /* Reserved for constant tag value (ign_DataStructTag) */
                var ign_DataStructTag = new byte[2];

                /* Total length of this tag consisting of: ign_DataStructTag, ign_TagLength, ign_CRC32 and ign_ContentBytes */
                var ign_TagLength = new byte[2];

                /* CRC32 computed over the whole tag without the CRC32 field */
                var ign_CRC32 = new byte[4];

                /* All the following content of this config structure */
                byte[] ign_ContentBytes = new byte[0];

                // The header tag 0xC300 is written in host byte order, giving 00 C3 on a
                // little-endian machine.
                ign_DataStructTag = BitConverter.GetBytes((ushort) 0xC300);

                foreach (var item in FeatureItems)
                {
                    // For packet mappings, every packet that has variables goes through
                    // RemoveInvalidMappedVariables before its bytes are taken, so this cleanup
                    // runs on every fill.
                    if (item is ProfinetPacketMapping packetMapping && packetMapping.Packets != null &&
                        packetMapping.Packets.Count > 0)
                        foreach (var packet in packetMapping.Packets)
                            if (packet.ProfinetVars != null && packet.ProfinetVars.Count > 0)
                                SimuTools.RemoveInvalidMappedVariables(packet.ProfinetVars.Cast<MappingVariable>().ToList());

                    // Content grows item by item, in FeatureItems order.
                    ign_ContentBytes = SimuGeneralMethods.CombineByteArrays(ign_ContentBytes, item.GetRecordStructure());
                }

                // The length includes the header: 40 content bytes give 2 + 2 + 4 + 40 = 48.
                ign_TagLength = BitConverter.GetBytes(
                    (ushort) (ign_DataStructTag.Length + ign_TagLength.Length + ign_CRC32.Length +
                              ign_ContentBytes.Length));

                // The CRC is seeded with uint.MaxValue and covers tag, length and content but not
                // the CRC field itself. It must follow the length calculation so that the final
                // length bytes are included.
                ign_CRC32 =
                    BitConverter.GetBytes(SeldelinCrc32.SeldelinComputeCrc(
                        SimuGeneralMethods.CombineByteArrays(ign_DataStructTag, ign_TagLength, ign_ContentBytes),
                        uint.MaxValue));

                // The output order differs from the CRC input order, because the CRC sits between
                // the length and the content.
                RecordBytes.AddRange(ign_DataStructTag);
                RecordBytes.AddRange(ign_TagLength);
                RecordBytes.AddRange(ign_CRC32);
                RecordBytes.AddRange(ign_ContentBytes);
            }
            catch { }
        }
    }

    public class NetworkIdentification : BaseEntity, IProfinetConfigFeatureItem
    {
        public delegate void DataUI(NetworkIdentification data);

        private bool mIsExpanded;
        private bool mIsSelected;

        public event DataUI ShowPage;

        [JsonIgnore]
        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                if (value == mIsSelected)
                    return;

                mIsSelected = value;

                if (value)
                    ShowPage?.Invoke(this);

                NotifyPropertyChange("IsSelected");
            }
        }

        [JsonIgnore]
        public bool IsExpanded
        {
            get { return mIsExpanded; }
            set
            {
                if (value == mIsExpanded)
                    return;

                mIsExpanded = value;
                NotifyPropertyChange("IsExpanded");
            }
        }

        public string Name { get; set; }

        public string VendorName { get; set; }

        public string VendorID { get; set; }

        public string DeviceID { get; set; }

        public string ProductName { get; set; }

        public string OrderCode { get; set; }

        public ushort ApplicationRevision { get; set; }

        public byte FileVersion { get; set; }

        public byte FileRevision { get; set; }

        public string CreatedBy { get; set; }

        public string ModifiedBy { get; set; }

        public string AdditionalInfo { get; set; }

        [JsonIgnore]
        public ProfinetConfigFeature Parent { get; set; }

        public NetworkIdentification(string name, ProfinetConfigFeature parent)
        {
            Name = name;
            Parent = parent;
        }

        /// <summary>
        /// Name and Parent go through the constructor, while selection state and ShowPage
        /// subscribers are not copied.
        /// </summary>
        public object Clone()
        {
            return new NetworkIdentification(Name, Parent)
            {
                VendorName = VendorName,
                VendorID = VendorID,
                DeviceID = DeviceID,
                ProductName = ProductName,
                OrderCode = OrderCode,
                ApplicationRevision = ApplicationRevision,
                FileVersion = FileVersion,
                FileRevision = FileRevision,
                CreatedBy = CreatedBy,
                ModifiedBy = ModifiedBy,
                AdditionalInfo = AdditionalInfo
            };
        }

        /// <summary>
        ///     Get structure to compare cached data, to decide whether to regenerate profinet config or not
        /// </summary>
        public byte[] GetRecordStructure()
        {
            try
            {
                // raw_data in Java

                var recordBytes = new List<byte>();

                // 0x00 used for empty name indicator
                byte empty = 0x00;

                /*
                * Note that the ASCII strings can be a maximum of 31 characters
                * long with a terminating zero.
                */

                const int PNIO_DCP_StringLength = 31;
                // manuf_id in Java
                var VendorID_ = new byte[2];
                // device_id in Java
                var DeviceID_ = new byte[2];
                // vendor_name_len and vendor_name in Java
                var VendorName_ = new byte[PNIO_DCP_StringLength + 1];
                // name_of_str_dev and name_of_station in Java
                var ProductName_ = new byte[PNIO_DCP_StringLength + 1];
                // order_code_len and order_code in Java
                var OrderCode_ = new byte[PNIO_DCP_StringLength + 1];

                // VendorID and DeviceID are parsed as hexadecimal text into two-byte values; for
                // example, "002A" becomes 42, written as 2A 00 on a little-endian machine. Text
                // that does not parse throws, and the method then returns null.
                VendorID_ = BitConverter.GetBytes(Convert.ToUInt16(VendorID, 16));

                DeviceID_ = BitConverter.GetBytes(Convert.ToUInt16(DeviceID, 16));

                // A null or empty string is written as a single 0x00. Otherwise the string is
                // written in the system default encoding plus a terminating zero, so "ABC" gives
                // 41 42 43 00. The 32-byte arrays above are replaced, so the written length
                // follows the text.
                if (string.IsNullOrEmpty(VendorName))
                {
                    VendorName_ = new[] {empty};
                }
                else
                {
                    var VendorNameBytes =
                        System.Text.Encoding.Default.GetBytes(VendorName).ToList();
                    VendorNameBytes.Add(0x00);
                    VendorName_ = VendorNameBytes.ToArray();
                }

                if (string.IsNullOrEmpty(ProductName))
                {
                    ProductName_ = new[] {empty};
                }
                else
                {
                    var ProductNameBytes =
                        System.Text.Encoding.Default.GetBytes(ProductName).ToList();
                    ProductNameBytes.Add(0x00);
                    ProductName_ = ProductNameBytes.ToArray();
                }

                if (string.IsNullOrEmpty(OrderCode))
                {
                    OrderCode_ = new[] {empty};
                }
                else
                {
                    var OrderCodeBytes =
                        System.Text.Encoding.Default.GetBytes(OrderCode).ToList();
                    OrderCodeBytes.Add(0x00);
                    OrderCode_ = OrderCodeBytes.ToArray();
                }

                // Only VendorID, DeviceID and the three strings are written. Name, the revision
                // and version fields, the author fields and AdditionalInfo are not part of the
                // record.
                recordBytes.AddRange(VendorID_);
                recordBytes.AddRange(DeviceID_);
                recordBytes.AddRange(VendorName_);
                recordBytes.AddRange(ProductName_);
                // The padding check sums the same parts. VendorName "AB", ProductName "ABC" and an
                // empty OrderCode give 2+2+3+4+1 = 12, so nothing is added. With ProductName "AB"
                // the sum is 11, and one 0x00 is appended.
                recordBytes.AddRange(OrderCode_);

                // Strings must end on an even byte boundary
                if ((VendorID_.Length + DeviceID_.Length + VendorName_.Length + ProductName_.Length +
                     OrderCode_.Length) % 2 != 0)
                    recordBytes.Add(empty);

                return recordBytes.ToArray();
            }
            catch
            {
            }

            return null;
        }
    }

    public class ProfinetPacketMapping : BaseEntity, IProfinetConfigFeatureItem
    {
        public delegate void DataUI(ProfinetPacketMapping data);

        private bool mIsExpanded;
        private bool mIsSelected;

        public event DataUI ShowPage;

        [JsonIgnore]
        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                if (value == mIsSelected)
                    return;

                mIsSelected = value;

                if (value)
                    ShowPage?.Invoke(this);

                NotifyPropertyChange("IsSelected");
            }
        }

        [JsonIgnore]
        public bool IsExpanded
        {
            get { return mIsExpanded; }
            set
            {
                if (value == mIsExpanded)
                    return;

                mIsExpanded = value;
                NotifyPropertyChange("IsExpanded");
            }
        }

        public string Name { get; set; }

        [JsonIgnore]
        public ProfinetConfigFeature Parent { get; set; }

        public ObservableCollection<IPacket> Packets { get; set; }

        public ProfinetPacketMapping(string name, ProfinetConfigFeature parent)
        {
            Name = name;
            Parent = parent;
            Packets = new ObservableCollection<IPacket>();
        }

        public object Clone()
        {
            // Each packet is cloned through its own Clone, and the new mapping keeps the original
            // Parent.
            var profinetPacketMapping = new ProfinetPacketMapping(Name, Parent);
            foreach (var packet in Packets)
                profinetPacketMapping.Packets.Add(packet.Clone() as IPacket);

            return profinetPacketMapping;
        }

        public void AddPacket(IPacket packet)
        {
            Packets.Add(packet);
        }

        /// <summary>
        ///     Get structure to compare cached data, to decide whether to regenerate profinet config or not
        /// </summary>
        public byte[] GetRecordStructure()
        {
            try
            {
                var recordBytes = new List<byte>();
                // Packet records are joined in collection order. With no packets the result is an
                // empty array. A packet that returns null makes AddRange throw, so the whole
                // result becomes null.
                for (var i = 0; i < Packets.Count; ++i)
                    recordBytes.AddRange(Packets[i].GetRecordStructure());

                return recordBytes.ToArray();
            }
            catch
            {
            }

            return null;
        }
    }

    public class TransmitPacket : BaseEntity, IPacket
    {
        public delegate void DataUI(TransmitPacket data);

        private bool mIsExpanded;
        private bool mIsSelected;

        public event DataUI ShowPage;

        [JsonIgnore]
        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                if (value == mIsSelected)
                    return;

                mIsSelected = value;

                if (value)
                    ShowPage?.Invoke(this);

                NotifyPropertyChange("IsSelected");
            }
        }

        [JsonIgnore]
        public bool IsExpanded
        {
            get { return mIsExpanded; }
            set
            {
                if (value == mIsExpanded)
                    return;

                mIsExpanded = value;
                NotifyPropertyChange("IsExpanded");
            }
        }

        public string Name { get; set; }

        public bool CrcCalculation { get; set; }

        public KeyValuePair<byte, string> PacketLength { get; set; }

        public List<ProfinetVar> ProfinetVars { get; set; }

        [JsonIgnore]
        public ProfinetPacketMapping Parent { get; set; }

        public TransmitPacket(string name, ProfinetPacketMapping parent)
        {
            Name = name;
            Parent = parent;
            ProfinetVars = new List<ProfinetVar>();
        }

        public object Clone()
        {
            var profinetVars = new List<ProfinetVar>();
            if (ProfinetVars.Count() > 0)
                profinetVars = ProfinetVars.Select(profinetVar => (ProfinetVar) profinetVar.Clone()).ToList();

            // PacketLength is a KeyValuePair struct, so it is copied by value, while each variable
            // is cloned separately.
            return new TransmitPacket(Name, Parent)
            {
                CrcCalculation = CrcCalculation,
                PacketLength = PacketLength,
                ProfinetVars = profinetVars
            };
        }

        /// <summary>
        ///     Get structure to compare cached data, to decide whether to regenerate profinet config or not
        /// </summary>
        public byte[] GetRecordStructure()
        {
            try
            {
                var recordBytes = new List<byte>();
                /* reserved for package start tag (PN_MAP_PACKAGE_START_TAG in Java) */
                var ign_MappingTag = new byte[2];
                /* CRC enabled for this package in 0x01 and disabled in 0x00 */
                var ign_CRC_EN = new byte[1];
                /* Package length for number of I/O type (6 Bytes or 16 Bytes) */
                var ign_PackageModeBytes = new byte[1];
                /* Element number of following mapped variables in this packet */
                var ign_OpenRecordElements = new byte[2];
                /* Mapped variables of this packet */
                var ign_ContentBytes = new byte[0];

                // The packet start tag 0x1000 is written in host byte order.
                ign_MappingTag = BitConverter.GetBytes((ushort) 0x1000);

                // Bit 0 becomes the least significant bit, so this byte is 0x01 with CRC on and
                // 0x00 with CRC off.
                var boolArray = new BitArray(8)
                {
                    [0] = CrcCalculation
                };
                boolArray.CopyTo(ign_CRC_EN, 0);

                // Only the key of PacketLength is written; its string part is not.
                ign_PackageModeBytes[0] = PacketLength.Key;

                // Counts the variables with a non-empty name, keeping the low 16 bits of the
                // count.
                ign_OpenRecordElements =
                    BitConverter.GetBytes((ushort) ProfinetVars.Count(x => !string.IsNullOrEmpty(x.Variable)));

                ign_ContentBytes = ProfinetConfigStructure.MapVariables(ProfinetVars);

                // Packet layout is tag (2 bytes), CRC flag (1), length mode (1) and variable count
                // (2), followed by the mapped variable bytes.
                recordBytes.AddRange(ign_MappingTag);
                recordBytes.AddRange(ign_CRC_EN);
                recordBytes.AddRange(ign_PackageModeBytes);
                recordBytes.AddRange(ign_OpenRecordElements);
                recordBytes.AddRange(ign_ContentBytes);

                return recordBytes.ToArray();
            }
            catch
            {
            }

            return null;
        }
    }
}
