/*
 * Models J1939 parameter groups for a device's transmit and receive lists, along with the signals
 * (SPNs) packed into each group. TransmitPGN and ReceivePGN have the same shape: UI state
 * properties that raise change notifications, a ShowPage event raised on selection, a display
 * label built from resource strings, a deep Clone that copies the SPN list, and
 * GetRecordStructure. GetRecordStructure serialises a group into a byte record, and the variable
 * part of that record comes from J1939Structure.MapVariables. A transmit group reaches its device
 * description through Parent.Parent, which decides whether its label and record carry a source
 * address. Any failure while building a record yields null instead of an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Newtonsoft.Json;

namespace Ralsanix.Common.SimuResource.J1939
{
    public class TransmitPGN : BaseEntity, IPGN
    {
        public delegate void DataUI(TransmitPGN data);

        private bool mIsExpanded;
        private bool mIsSelected;

        public event DataUI ShowPage;

        [JsonIgnore]
        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                // Setting the same value returns early, so neither ShowPage nor a notification
                // fires. ShowPage is raised only on a change to true, and it runs before
                // IsSelected is announced.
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

        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                // Without both the parent list and its owner there is no device description to
                // consult, so the label stays empty until both links are set.
                if (Parent?.Parent == null)
                    return string.Empty;

                var name = $@"{GeneralMethods.mResourceManager.GetString("STR_PGN")} {NumberDecimal} ({NumberHex}) - " +
                           $@"{Name} ({GeneralMethods.mResourceManager.GetString("STR_DA")} = {DestinationAddress})";

                // The source address is appended only for multi-source devices. An example label
                // is "PGN-label 65265 (0xFEF1) - Speed (DA-label = 255) (SA-label = 3)", where the
                // label words come from the resource strings.
                if (Parent.Parent.DeviceDescription.MultiSourceAddress)
                    name += $@" ({GeneralMethods.mResourceManager.GetString("STR_SA")} = {SourceAddress})";

                return name;
            }
        }

        public bool IsStandard { get; set; }

        public uint NumberDecimal { get; set; }

        public string NumberHex { get; set; }

        public byte DestinationAddress { get; set; }

        public byte SourceAddress { get; set; }

        private string mName { get; set; }

        public string Name
        {
            get { return mName; }
            set
            {
                if (value == mName)
                    return;

                mName = value;
                NotifyPropertyChange("Name");
                // Name is the only setter that refreshes DisplayName. After changing the number or
                // the addresses, call UpdateDisplayName so that bound views re-read the label.
                UpdateDisplayName();
            }
        }

        public uint DataLength { get; set; }

        public uint Priority { get; set; }

        public uint CycleTime { get; set; }

        public uint InhibitTime { get; set; }

        public string TransmissionMode { get; set; }

        public bool DualChannelCrossCheck { get; set; }

        public bool EDP { get; set; }

        public bool DP { get; set; }

        public List<SPN> SPNs { get; set; }

        [JsonIgnore]
        public TransmitPGNs Parent { get; set; }

        /// <summary>
        /// Name is set through its setter, so construction already raises the Name and DisplayName
        /// notifications before Parent is assigned.
        /// </summary>
        public TransmitPGN(string name, TransmitPGNs parent)
        {
            Name = name;
            Parent = parent;
        }

        /// <summary>
        /// Requires SPNs to be non-null. Each SPN is cloned, Parent is shared with the original,
        /// and selection, expansion and ShowPage subscribers are not carried over.
        /// </summary>
        public object Clone()
        {
            var newSPNs = new List<SPN>();

            if (SPNs.Count() > 0)
                newSPNs = SPNs.Select(spn => (SPN) spn.Clone()).ToList();

            // Name is passed to the constructor and again in the initializer. The second value
            // matches the first, so the setter returns early.
            return new TransmitPGN(Name, Parent)
            {
                IsStandard = IsStandard,
                NumberDecimal = NumberDecimal,
                NumberHex = NumberHex,
                DestinationAddress = DestinationAddress,
                SourceAddress = SourceAddress,
                Name = Name,
                DataLength = DataLength,
                Priority = Priority,
                CycleTime = CycleTime,
                InhibitTime = InhibitTime,
                TransmissionMode = TransmissionMode,
                DualChannelCrossCheck = DualChannelCrossCheck,
                EDP = EDP,
                DP = DP,
                SPNs = newSPNs
            };
        }

        /// <summary>
        ///     Get structure to compare cached data, to decide whether to regenerate driver or not
        /// </summary>
        public byte[] GetRecordStructure(int index)
        {
            // Any exception, such as a NumberHex shorter than two characters or a null SPNs list,
            // lands in the empty catch, and the method then returns null.
            try
            {
                var recordBytes = new List<byte>();

                //PGN record in MMI library has 1 more byte for multi source address support.
                bool isSACapable = Parent?.Parent?.DeviceDescription?.MultiSourceAddress ?? false;
                // The record id depends on the device. With multi-source support it is 0x1300 plus
                // the index, for example index 2 gives 0x1302, and the extra SA byte comes later.
                // Otherwise it is 0x1100 plus the index.
                ushort pgnValue = (ushort) (isSACapable ? 0x1300 + index : 0x1100 + index);

                // Only the arrays filled in place (sa_, dp, dlc, priority) keep these lengths. The
                // other arrays are replaced by the conversions below, so their lengths come from
                // those calls.
                byte[] num_ = new byte[2];
                byte[] pgn_ = new byte[3];
                byte[] sa_ = new byte[1];
                byte[] dp = new byte[1];
                byte[] dlc = new byte[2];
                byte[] priority = new byte[1];
                byte[] cycleTime = new byte[2];
                byte[] inhibitTime = new byte[2];
                byte[] missed_data_handling_mode = new byte[2];
                byte[] var_size = new byte[0];

                // Ids stay inside their 0x11xx or 0x13xx block only for indexes 0 to 255; index
                // 256 gives 0x1100 + 256 = 0x1200. BitConverter uses host byte order, so 0x1102 is
                // written as 02 11 on a little-endian machine.
                num_ = BitConverter.GetBytes(pgnValue);

                // The first two characters are dropped before conversion and the result is
                // reversed. The byte count therefore follows the hex text, not the three bytes
                // allocated above.
                pgn_ = GeneralMethods.HexStringToByteArray(NumberHex.Substring(2)); //Get PGN hex value, string starting from 2 indices
                Array.Reverse(pgn_); // Reverse the array

                // For single-source devices this byte is zero, but it is also left out of the
                // record below.
                sa_[0] = isSACapable ? SourceAddress : (byte) 0;

                // BitArray.CopyTo packs bit 0 into the least significant bit, so dp is 0x01 when
                // cross-check is off and 0x00 when it is on. EDP and DP do not enter the record.
                var bit_array = new BitArray(8)
                {
                    [0] = !DualChannelCrossCheck
                };
                bit_array.CopyTo(dp, 0);

                // DLC takes two bytes with only the low one set: a DataLength of 8 gives 08 00,
                // and values above 255 keep only their low byte.
                dlc[0] = (byte) DataLength;

                priority[0] = (byte) Priority;

                // The ushort casts keep only the low 16 bits, so a CycleTime of 70000 is written
                // as 4464.
                cycleTime = BitConverter.GetBytes((ushort) CycleTime);

                inhibitTime = BitConverter.GetBytes((ushort) InhibitTime);

                // The missed-data handling mode is written as the constant 1 for every group.
                missed_data_handling_mode = BitConverter.GetBytes((ushort) 1);

                // Only SPNs with a non-empty Variable are counted, and the count is written as two
                // bytes.
                var_size = BitConverter.GetBytes((ushort) SPNs.Count(x => !string.IsNullOrEmpty(x.Variable)));

                var mappedVars = J1939Structure.MapVariables(SPNs);

                // Transmit record order is id, PGN, optional SA, dp, dlc, priority, cycle time,
                // inhibit time, handling mode, variable count, then the mapped variable bytes.
                recordBytes.AddRange(num_);
                recordBytes.AddRange(pgn_);
                if (isSACapable)
                    recordBytes.AddRange(sa_); //Only send record if SA capable
                recordBytes.AddRange(dp);
                recordBytes.AddRange(dlc);
                recordBytes.AddRange(priority);
                recordBytes.AddRange(cycleTime);
                recordBytes.AddRange(inhibitTime);
                recordBytes.AddRange(missed_data_handling_mode);
                recordBytes.AddRange(var_size);

                recordBytes.AddRange(mappedVars);

                return recordBytes.ToArray();
            }
            catch
            {
            }

            return null;
        }

        public void UpdateDisplayName()
        {
            // Only raises the notification; the getter rebuilds the text on the next read.
            NotifyPropertyChange("DisplayName");
        }
    }

    public class ReceivePGN : BaseEntity, IPGN
    {
        public delegate void DataUI(ReceivePGN data);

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

        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                // Unlike the transmit label, this needs no parent and always shows the source
                // address.
                return
                $@"{GeneralMethods.mResourceManager.GetString("STR_PGN")} {NumberDecimal} ({NumberHex}) - {Name} " +
                $@"({GeneralMethods.mResourceManager.GetString("STR_SA")} = {SourceAddress})";
            }
        }

        public bool IsStandard { get; set; }

        public uint NumberDecimal { get; set; }

        public string NumberHex { get; set; }

        public byte SourceAddress { get; set; }

        private string mName { get; set; }

        public string Name
        {
            get { return mName; }
            set
            {
                if (value == mName)
                    return;

                mName = value;
                NotifyPropertyChange("Name");
                UpdateDisplayName();
            }
        }

        public uint DataLength { get; set; }

        public uint Priority { get; set; }

        public uint CycleTime { get; set; }

        public uint InhibitTime { get; set; }

        public uint Timeout { get; set; }

        public bool DualChannelCrossCheck { get; set; }

        public bool EDP { get; set; }

        public bool DP { get; set; }

        public List<SPN> SPNs { get; set; }

        [JsonIgnore]
        public ReceivePGNs Parent { get; set; }

        public ReceivePGN(string name, ReceivePGNs parent)
        {
            Name = name;
            Parent = parent;
        }

        public object Clone()
        {
            // Requires SPNs to be non-null. As in the transmit clone, the SPNs are deep-copied,
            // Parent is shared, and UI state is not copied.
            var newSPNs = new List<SPN>();

            if (SPNs.Count() > 0)
                newSPNs = SPNs.Select(spn => (SPN) spn.Clone()).ToList();

            return new ReceivePGN(Name, Parent)
            {
                IsStandard = IsStandard,
                NumberDecimal = NumberDecimal,
                NumberHex = NumberHex,
                SourceAddress = SourceAddress,
                Name = Name,
                DataLength = DataLength,
                Priority = Priority,
                CycleTime = CycleTime,
                InhibitTime = InhibitTime,
                Timeout = Timeout,
                DualChannelCrossCheck = DualChannelCrossCheck,
                EDP = EDP,
                DP = DP,
                SPNs = newSPNs
            };
        }

        /// <summary>
        ///     Get structure to compare cached data, to decide whether to regenerate driver or not
        /// </summary>
        public byte[] GetRecordStructure(int index)
        {
            try
            {
                var recordBytes = new List<byte>();

                // Receive ids do not depend on the device: index 5 gives 0x1205.
                ushort pgnValue = (ushort) (0x1200 + index);

                byte[] num_ = new byte[2];
                byte[] pgn_ = new byte[3];
                byte[] dp = new byte[1];
                byte[] dlc = new byte[2];
                byte[] sa_ = new byte[1];
                byte[] timeout = new byte[2];
                byte[] missed_data_handling_mode = new byte[2];
                byte[] var_size = new byte[0];

                num_ = BitConverter.GetBytes(pgnValue);

                pgn_ = GeneralMethods.HexStringToByteArray(NumberHex.Substring(2)); //Get PGN hex value, string starting from 2 indices
                Array.Reverse(pgn_); // Reverse the array

                var bit_array = new BitArray(8)
                {
                    [0] = !DualChannelCrossCheck
                };
                bit_array.CopyTo(dp, 0);

                dlc[0] = (byte) DataLength;

                // The source address is always written here, and it is placed after dlc instead of
                // after the PGN.
                sa_[0] = SourceAddress;

                timeout = BitConverter.GetBytes((ushort) Timeout);

                missed_data_handling_mode = BitConverter.GetBytes((ushort) 1);

                var_size = BitConverter.GetBytes((ushort) SPNs.Count(x => !string.IsNullOrEmpty(x.Variable)));

                var mappedVars = J1939Structure.MapVariables(SPNs);

                // Receive record order is id, PGN, dp, dlc, SA, timeout, handling mode, variable
                // count, then mapped variables. Priority, cycle time and inhibit time are not
                // written.
                recordBytes.AddRange(num_);
                recordBytes.AddRange(pgn_);
                recordBytes.AddRange(dp);
                recordBytes.AddRange(dlc);
                recordBytes.AddRange(sa_);
                recordBytes.AddRange(timeout);
                recordBytes.AddRange(missed_data_handling_mode);
                recordBytes.AddRange(var_size);

                recordBytes.AddRange(mappedVars);

                return recordBytes.ToArray();
            }
            catch
            {
            }

            return null;
        }

        public void UpdateDisplayName()
        {
            NotifyPropertyChange("DisplayName");
        }
    }

    public class SPN : BaseEntity, MappingVariable
    {
        /// <summary>
        /// With these defaults a new SPN starts at byte 0 bit 0, has length 1 and has type uint32.
        /// </summary>
        public ByteBit StartPosition { get; set; } = new ByteBit("0.0", false);

        public uint Length { get; set; } = 1;

        public string DataType { get; set; } = VarDataType.uint32.ToString();

        public int Number { get; set; }

        public string Name { get; set; }

        public bool Rev { get; set; }

        public string Variable { get; set; }

        public string Description { get; set; }

        public object Clone()
        {
            // StartPosition is rebuilt from its string form, so the clone gets its own ByteBit
            // instead of sharing one.
            return new SPN
            {
                Number = Number,
                Name = Name,
                StartPosition = new ByteBit(StartPosition.StringValue, false),
                Length = Length,
                Rev = Rev,
                DataType = DataType,
                Variable = Variable,
                Description = Description
            };
        }
    }
}
