/*
 * Transmit packet in an EtherNet/IP packet mapping. It stores a CRC flag, a packet-length choice
 * and its mapped variables, and converts them into a record section. The bytes are a fixed 2-byte
 * order number (4096), a flag byte, a length byte, a 2-byte count of named variables and their
 * encoding. ReceivePacket writes the same layout with 4097. UI selection raises ShowPage, and
 * Parent stays out of JSON.
 */
using Ralsanix.Common.Infrastructure;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ralsanix.Common.SimuResource.EthernetIP
{
    public class TransmitPacket : BaseEntity, IPacket
    {
        private bool mIsSelected;
        public delegate void DataUI(TransmitPacket data);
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
        /// The record uses only the Key byte of this pair; the Value text plays no part in
        /// serializing.
        /// </summary>
        public KeyValuePair<byte, string> PacketLength { get; set; }
        public List<EthernetIPVar> EthernetIPVars { get; set; }
        [JsonIgnore]
        public EthernetIPPacketMapping Parent { get; set; }
        public TransmitPacket(string name, EthernetIPPacketMapping parent)
        {
            this.Name = name;
            this.Parent = parent;
            EthernetIPVars = new List<EthernetIPVar>();
        }
        /// <summary>
        /// Each variable is cloned so the copy is independent; the Parent reference is kept. With
        /// no variables the result is a fresh empty list.
        /// </summary>
        public object Clone()
        {
            var newEthernetIPVars = new List<EthernetIPVar>();
            if (EthernetIPVars.Count() > 0)
            {
                newEthernetIPVars = EthernetIPVars
                    .Select(ethernetIPVar => (EthernetIPVar)ethernetIPVar.Clone())
                    .ToList();
            }
            var res = new TransmitPacket(this.Name, this.Parent)
            {
                CrcCalculation = CrcCalculation,
                PacketLength = PacketLength,
                EthernetIPVars = newEthernetIPVars
            };
            return res;
        }
        public byte[] GetRecordStructure()
        {
            // An exception in any step is swallowed and null is returned, which nulls the whole
            // packet mapping section.
            try
            {
                var packetRecordStructure = new List<byte>();

                byte[] packetOrderNo = new byte[2];
                byte[] packetCrc = new byte[1];
                byte[] packetLength = new byte[1];
                byte[] countOfVars = new byte[2];
                byte[] mappingVars = new byte[0];

                // Two bytes in machine byte order.
                packetOrderNo = BitConverter.GetBytes((ushort)4096);

                // Bit 0 holds the flag, and copying the 8 bits into one byte gives 0x01 when
                // CrcCalculation is set and 0x00 otherwise.
                var crc = new BitArray(8);
                crc[0] = CrcCalculation;
                crc.CopyTo(packetCrc, 0);

                packetLength[0] = PacketLength.Key;

                // Only named variables are counted and encoded, keeping count and payload
                // consistent. Example: variables "A", "" and "B" give a count of 2 and two
                // encodings.
                var validVariables = EthernetIPVars.Where(x => !string.IsNullOrEmpty(x.Variable)).ToList();

                // Two-byte count of the filtered variables.
                countOfVars = BitConverter.GetBytes((ushort)validVariables.Count);

                mappingVars = EthernetIPConfigStructure.MapVariables(validVariables);

                // Appended in the fixed order: order number, flag, length, count, mapped
                // variables.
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
