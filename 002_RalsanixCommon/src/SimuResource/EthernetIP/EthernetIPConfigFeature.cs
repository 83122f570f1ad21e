/*
 * Root of an EtherNet/IP configuration tree. It holds a network identification and a packet
 * mapping, lists them in FeatureItems for the UI, and serializes them into one binary record in
 * RecordBytes. Assigning either property also appends the value to FeatureItems, so the list order
 * follows assignment order, and that order fixes the order of sections in the record.
 * FillRecordStructure joins each item's bytes behind a header of ID, total length and CRC. Clone
 * builds a copy with cloned items and its own byte list.
 */
using System.Collections.Generic;
using Ralsanix.Common.Infrastructure;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Ralsanix.Common.SimuResource.EthernetIP
{
    public class EthernetIPConfigFeature : BaseEntity
    {
        public string Name { get; set; }
        [JsonIgnore]
        public ObservableCollection<IEthernetIPConfigFeatureItem> FeatureItems { get; set; }
        public delegate void DataUI(EthernetIPConfigFeature data);
        public event DataUI ShowPage;

        /// <summary>
        /// This field is serialized, unlike FeatureItems, and FillRecordStructure rebuilds it from
        /// scratch.
        /// </summary>
        public List<byte> RecordBytes = new List<byte>();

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
        private bool mIsSelected;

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
        private bool mIsExpanded;

        public NetworkIdentification NetworkIdentification
        {
            get { return mNetworkIdentification; }
            set
            {
                if (value == mNetworkIdentification)
                {
                    return;
                }
                mNetworkIdentification = value;
                // Each new value is appended without removing the previous one from FeatureItems;
                // FeatureItems must exist first, which the constructor ensures.
                FeatureItems.Add(value);
                NotifyPropertyChange("NetworkIdentification");
            }
        }
        private NetworkIdentification mNetworkIdentification;

        public EthernetIPPacketMapping EthernetIPPacketMapping
        {
            get { return mEthernetIPPacketMapping; }
            set
            {
                if (value == mEthernetIPPacketMapping)
                {
                    return;
                }
                mEthernetIPPacketMapping = value;
                FeatureItems.Add(value);
                NotifyPropertyChange("EthernetIPPacketMapping");
            }
        }
        private EthernetIPPacketMapping mEthernetIPPacketMapping;

        public EthernetIPConfigFeature(string name)
        {
            Name = name;
            FeatureItems = new ObservableCollection<IEthernetIPConfigFeatureItem>();
        }
        /// <summary>
        /// Each item is deep-copied through its own Clone, and RecordBytes is copied into a new
        /// list.
        /// </summary>
        public object Clone()
        {
            var netId = (NetworkIdentification)this.NetworkIdentification?.Clone();
            var packetMappingClone = (EthernetIPPacketMapping)this.EthernetIPPacketMapping?.Clone();
            // The setters above already add netId and packetMappingClone, but the FeatureItems
            // initializer runs after them and replaces that list, so each appears once. Null
            // items are left out of the list.
            var res = new EthernetIPConfigFeature(this.Name)
            {
                NetworkIdentification = netId,
                EthernetIPPacketMapping = packetMappingClone,
                FeatureItems = new ObservableCollection<IEthernetIPConfigFeatureItem>(
                    new IEthernetIPConfigFeatureItem[] { netId, packetMappingClone }.Where(i => i != null)),
                RecordBytes = new List<byte>(this.RecordBytes),
            };
            return res;
        }
        public void FillRecordStructure()
        {
            // An exception before the final appends leaves RecordBytes empty, because it was
            // cleared first, and no error is reported.
            try
            {
                RecordBytes.Clear();
                //Fill ID, length and crc
                byte[] packetId = new byte[2];
                byte[] length = new byte[2];
                byte[] crc = new byte[4];
                byte[] features = new byte[0];

                // The fixed ID is written as two bytes in the machine's byte order, which is
                // little-endian on x86 and x64.
                packetId = BitConverter.GetBytes((ushort)50176);

                foreach (IEthernetIPConfigFeatureItem item in FeatureItems)
                {
                    // Validate the mappings for all the feature items
                    if (item is EthernetIPPacketMapping && ((EthernetIPPacketMapping)item).Packets != null && ((EthernetIPPacketMapping)item).Packets.Count > 0)
                    {
                        foreach (IPacket packet in ((EthernetIPPacketMapping)item).Packets)
                        {
                            if (packet.EthernetIPVars != null && packet.EthernetIPVars.Count > 0)
                            {
                                SimuTools.RemoveInvalidMappedVariables(packet.EthernetIPVars.Cast<MappingVariable>().ToList());
                            }
                        }
                    }
                    // Section bytes accumulate in FeatureItems order, so reordering that list
                    // changes the record layout.
                    features = SimuGeneralMethods.CombineByteArrays(features, item.GetRecordStructure());
                }

                // The length covers the whole record, including the 8 header bytes. Example: 40
                // feature bytes give 2+2+4+40 = 48. Only the low 16 bits are kept.
                length = BitConverter.GetBytes((ushort)(packetId.Length + length.Length + crc.Length + features.Length));
                // The CRC is computed over ID, length and features, but not over itself, with
                // uint.MaxValue passed as the second argument.
                crc = BitConverter.GetBytes(SeldelinCrc32.SeldelinComputeCrc(SimuGeneralMethods.CombineByteArrays(new byte[][] { packetId, length, features }), uint.MaxValue));

                // Written layout: ID, length, CRC, features. The CRC sits before the data it
                // covers.
                RecordBytes.AddRange(packetId);
                RecordBytes.AddRange(length);
                RecordBytes.AddRange(crc);
                RecordBytes.AddRange(features);
            }
            catch { }
        }
    }
}
