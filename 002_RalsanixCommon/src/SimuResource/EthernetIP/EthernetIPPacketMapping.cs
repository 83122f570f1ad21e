/*
 * Tree node that groups the EtherNet/IP packets of a configuration feature. It tracks UI selection
 * and expansion and raises ShowPage when selected. Its record section is the concatenation of each
 * packet's record bytes in list order, and EthernetIPConfigFeature appends that section to its
 * record. Parent is kept out of JSON and must be supplied through the constructor.
 */
using Ralsanix.Common.SimuResource.EthernetIP;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ralsanix.Common.SimuResource.EthernetIP
{
    public class EthernetIPPacketMapping : Ralsanix.Common.Infrastructure.BaseEntity, IEthernetIPConfigFeatureItem
    {
        public delegate void DataUI(EthernetIPPacketMapping data);
        public event DataUI ShowPage;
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

        [JsonIgnore]
        public EthernetIPConfigFeature Parent { get; set; }
        public ObservableCollection<IPacket> Packets { get; set; }

        public EthernetIPPacketMapping(string name, EthernetIPConfigFeature parent)
        {
            Name = name;
            Parent = parent;
            Packets = new ObservableCollection<IPacket>();
        }

        public object Clone()
        {
            // The copy gets the same Parent reference as the original. Packets are cloned one by
            // one, and a clone that is not an IPacket is added as null.
            var res = new EthernetIPPacketMapping(Name, Parent);
            foreach (var mapping in Packets)
            {
                res.Packets.Add(mapping.Clone() as IPacket);
            }
            return res;
        }
        public void AddPacket(IPacket packet)
        {
            Packets.Add(packet);
        }
        /// <summary>
        /// Returns an empty array when there are no packets. A packet that fails returns null,
        /// AddRange then throws, and the catch turns the whole section into null.
        /// </summary>
        public byte[] GetRecordStructure()
        {
            try
            {
                var recordBytes = new List<byte>();

                // Packets are written in collection order, so their order in the UI list is their
                // order in the record.
                for (int i = 0; i < Packets.Count; i++)
                {
                    recordBytes.AddRange(Packets[i].GetRecordStructure());
                }
                return recordBytes.ToArray();
            }
            catch { }
            return null;
        }
    }
}
