/*
 * Defines the transmit and receive entries of an RF telegram mapping feature; the two are
 * identical except for the identifier they write. Each holds a data length, a format string and a
 * list of TeleVar, and serializes them into one record. The record is the identifier (2 bytes), a
 * CRC (4), the data length (2), the count of named variables (2), then the variable table from
 * RFTeleMappingStructure.MapVariables. The CRC is computed over every field except itself.
 */
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralsanix.Common.SimuResource
{
    public class TransmitTelegram : BaseEntity, IRFTeleMappingFeatureItem
    {
        public delegate void DataUI(TransmitTelegram data);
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
        /// <summary>
        /// Starts at 4; only its low byte reaches the record.
        /// </summary>
        public uint DataLength { get; set; } = 4;
        public string TeleFormat { get; set; }
        public List<TeleVar> TeleVars { get; set; }
        /// <summary>
        /// Excluded from JSON and passed unchanged to clones.
        /// </summary>
        [JsonIgnore] public RFTeleMappingFeature Parent { get; set; }
        #endregion

        public TransmitTelegram(string name, RFTeleMappingFeature parent)
        {
            Name = name;
            Parent = parent;
            TeleVars = new List<TeleVar>();
        }

        /// <summary>
        /// Each TeleVar is cloned, Parent is passed through, and selection state is not copied.
        /// TeleVars must not be null, because Count() would throw.
        /// </summary>
        public object Clone()
        {
            List<TeleVar> teleVars = new List<TeleVar>();
            if (TeleVars.Count() > 0)
                teleVars = TeleVars.Select(teleVar => (TeleVar)teleVar.Clone()).ToList();
            return new TransmitTelegram(Name, Parent) { TeleFormat = TeleFormat, DataLength = DataLength, TeleVars = teleVars };
        }

        public byte[] GetRecordStructure()
        {
            try
            {
                List<byte> recordBytes = new List<byte>();
                byte[] identifier = new byte[2];
                byte[] crc32 = new byte[4];
                // Two bytes are reserved but only the first is written, so the high byte stays
                // zero.
                byte[] dataLength = new byte[2];
                byte[] variableCount = new byte[2];
                byte[] tableRow = new byte[0];

                // Receive telegrams use 0xC201, so the two records differ only in the identifier's
                // low bit.
                identifier = BitConverter.GetBytes((ushort)(49152 + 512)); // 1100 0010 0000 0000
                // The cast keeps the low 8 bits, so a DataLength of 260 becomes 4.
                dataLength[0] = (byte)DataLength;
                // Counts only TeleVars whose Variable is non-empty, so three entries with one
                // blank name give 2.
                variableCount = BitConverter.GetBytes((ushort)TeleVars.Count(x => !string.IsNullOrEmpty(x.Variable)));
                tableRow = RFTeleMappingStructure.MapVariables(TeleVars);
                // The CRC covers identifier, length, count and table, and is then written between
                // the identifier and the length.
                crc32 = BitConverter.GetBytes(SeldelinCrc32.SeldelinComputeCrc(SimuGeneralMethods.CombineByteArrays(new[] { identifier, dataLength, variableCount, tableRow }), uint.MaxValue));

                recordBytes.AddRange(identifier);
                recordBytes.AddRange(crc32);
                recordBytes.AddRange(dataLength);
                recordBytes.AddRange(variableCount);
                recordBytes.AddRange(tableRow);

                return recordBytes.ToArray();
            }
            catch { }
            // Any exception yields null instead of a partial record.
            return null;
        }
    }

    /// <summary>
    /// Mirrors TransmitTelegram field for field; only the identifier written by GetRecordStructure
    /// differs.
    /// </summary>
    public class ReceiveTelegram : BaseEntity, IRFTeleMappingFeatureItem
    {
        public delegate void DataUI(ReceiveTelegram data);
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
        public uint DataLength { get; set; } = 4;
        public string TeleFormat { get; set; }
        public List<TeleVar> TeleVars { get; set; }
        [JsonIgnore] public RFTeleMappingFeature Parent { get; set; }
        #endregion

        public ReceiveTelegram(string name, RFTeleMappingFeature parent)
        {
            Name = name;
            Parent = parent;
            TeleVars = new List<TeleVar>();
        }

        /// <summary>
        /// Follows the same copy rules as TransmitTelegram.Clone.
        /// </summary>
        public object Clone()
        {
            List<TeleVar> teleVars = new List<TeleVar>();
            if (TeleVars.Count() > 0)
                teleVars = TeleVars.Select(teleVar => (TeleVar)teleVar.Clone()).ToList();
            return new ReceiveTelegram(Name, Parent) { TeleFormat = TeleFormat, DataLength = DataLength, TeleVars = teleVars };
        }

        public byte[] GetRecordStructure()
        {
            try
            {
                List<byte> recordBytes = new List<byte>();
                byte[] identifier = new byte[2];
                byte[] crc32 = new byte[4];
                byte[] dataLength = new byte[2];
                byte[] variableCount = new byte[2];
                byte[] tableRow = new byte[0];

                // One above the transmit identifier 0xC200.
                identifier = BitConverter.GetBytes((ushort)(49152 + 513)); // 1100 0010 0000 0001
                dataLength[0] = (byte)DataLength;
                variableCount = BitConverter.GetBytes((ushort)TeleVars.Count(x => !string.IsNullOrEmpty(x.Variable)));
                tableRow = RFTeleMappingStructure.MapVariables(TeleVars);
                crc32 = BitConverter.GetBytes(SeldelinCrc32.SeldelinComputeCrc(SimuGeneralMethods.CombineByteArrays(new[] { identifier, dataLength, variableCount, tableRow }), uint.MaxValue));

                recordBytes.AddRange(identifier);
                recordBytes.AddRange(crc32);
                recordBytes.AddRange(dataLength);
                recordBytes.AddRange(variableCount);
                recordBytes.AddRange(tableRow);

                return recordBytes.ToArray();
            }
            catch { }
            return null;
        }
    }
}
