/*
 * Receive packet for Profinet. It holds a CRC flag, a packet-length choice and its list of
 * Profinet variables, and turns them into a record section. The bytes are a fixed 2-byte order
 * number (4097), one CRC flag byte, one length byte, a 2-byte count and the encoded variables. The
 * selection and expansion state feed the UI, with ShowPage raised on selection. Parent is excluded
 * from JSON and set through the constructor.
 */
using Ralsanix.Common.Infrastructure;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ralsanix.Common.SimuResource.Profinet
{
    public class ReceivePacket : BaseEntity, IPacket
    {
        private bool mIsSelected;
        public delegate void DataUI(ReceivePacket data);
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
        public bool CrcCalculation { get; set; }
        /// <summary>
        /// Only Key reaches the record; Value is not serialized into it.
        /// </summary>
        public KeyValuePair<byte, string> PacketLength { get; set; }
        public List<ProfinetVar> ProfinetVars { get; set; }
        [JsonIgnore]
        public ProfinetPacketMapping Parent { get; set; }
        public ReceivePacket(string name, ProfinetPacketMapping parent)
        {
            this.Name = name;
            this.Parent = parent;
            ProfinetVars = new List<ProfinetVar>();
        }
        /// <summary>
        /// Variables are cloned one by one, so the copy does not share them; Parent is reused as
        /// is.
        /// </summary>
        public object Clone()
        {
            var newProfinetVars = new List<ProfinetVar>();
            if (ProfinetVars.Count() > 0)
            {
                newProfinetVars = ProfinetVars
                    .Select(profinetVar => (ProfinetVar)profinetVar.Clone())
                    .ToList();
            }
            var res = new ReceivePacket(this.Name, this.Parent)
            {
                CrcCalculation = CrcCalculation,
                PacketLength = PacketLength,
                ProfinetVars = newProfinetVars
            };
            return res;
        }
        public byte[] GetRecordStructure()
        {
            // Any exception is caught and null is returned instead of a partial section.
            try
            {
                var packetRecordStructure = new List<byte>();

                byte[] packetOrderNo = new byte[2];
                byte[] packetCrc = new byte[1];
                byte[] packetLength = new byte[1];
                byte[] countOfVars = new byte[2];
                byte[] mappingVars = new byte[0];

                // Written in the machine's byte order as two bytes.
                packetOrderNo = BitConverter.GetBytes((ushort)4097);

                // The flag lands in the least significant bit: the byte is 0x01 with CRC on, 0x00
                // with it off.
                var crc = new BitArray(8);
                crc[0] = CrcCalculation;
                crc.CopyTo(packetCrc, 0);

                // The length byte is the Key of the selected pair.
                packetLength[0] = PacketLength.Key;

                // Counts only variables whose name is set. Example: three variables with one
                // unnamed give 2.
                countOfVars = BitConverter.GetBytes((ushort)ProfinetVars.Count(x => !string.IsNullOrEmpty(x.Variable)));

                // The full ProfinetVars list is passed to the encoder.
                mappingVars = ProfinetConfigStructure.MapVariables(ProfinetVars);

                // Section order: order number, flag, length, count, mapping.
                packetRecordStructure.AddRange(packetOrderNo);
                packetRecordStructure.AddRange(packetCrc);
                packetRecordStructure.AddRange(packetLength);
                packetRecordStructure.AddRange(countOfVars);
                packetRecordStructure.AddRange(mappingVars);

                return packetRecordStructure.ToArray();
            }
            catch { }
            return null;
        }
    }
}
