/*
 * Groups one device description with its transmit and receive PGN lists under a named feature and
 * builds the feature's CRC-protected byte record. Each child setter swaps the old object for the
 * new one in FeatureItems, and FillRecordStructure walks that collection. FeatureItems therefore
 * matches the three properties only while they are assigned through the setters.
 * FillRecordStructure must run before RecordBytes is read, and it rebuilds the record from scratch
 * on each call.
 */
using Ralsanix.Common.Infrastructure;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ralsanix.Common.SimuResource.J1939
{
    public class J1939Feature : BaseEntity
    {
        public delegate void DataUI(J1939Feature data);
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

        private bool mIsEnabled;
        public bool IsEnabled
        {
            get
            {
                return mIsEnabled;
            }
            set
            {
                if (value == mIsEnabled) return;
                mIsEnabled = value;
                NotifyPropertyChange("IsEnabled");
            }
        }
        /// <summary>
        /// Excluded from JSON and created empty by the constructor; its order decides the order of
        /// the child records in RecordBytes.
        /// </summary>
        [JsonIgnore] public ObservableCollection<IJ1939FeatureItem> FeatureItems { get; set; }

        private DeviceDescription mDeviceDescription;
        public DeviceDescription DeviceDescription
        {
            get
            {
                return mDeviceDescription;
            }
            set
            {
                if (value == mDeviceDescription) return;
                // Every assignment that changes the reference replaces the previous item in
                // FeatureItems in place, or appends when there was none.
                SimuTools.ReplaceOrAdd(FeatureItems, mDeviceDescription, value);
                mDeviceDescription = value;
                NotifyPropertyChange("DeviceDescription");
            }
        }
        private TransmitPGNs mTransmitPGNs;
        public TransmitPGNs TransmitPGNs
        {
            get
            {
                return mTransmitPGNs;
            }
            set
            {
                if (value == mTransmitPGNs) return;
                SimuTools.ReplaceOrAdd(FeatureItems, mTransmitPGNs, value);
                mTransmitPGNs = value;
                NotifyPropertyChange("TransmitPGNs");
            }
        }

        private ReceivePGNs mReceivePGNs;
        public ReceivePGNs ReceivePGNs
        {
            get
            {
                return mReceivePGNs;
            }
            set
            {
                if (value == mReceivePGNs) return;
                SimuTools.ReplaceOrAdd(FeatureItems, mReceivePGNs, value);
                mReceivePGNs = value;
                NotifyPropertyChange("ReceivePGNs");
            }
        }

        /// <summary>
        /// Holds the last record built by FillRecordStructure. Each build empties it first, and
        /// Clone copies it into a new list.
        /// </summary>
        public List<byte> RecordBytes = new List<byte>();

        #endregion

        /// <summary>
        /// FeatureItems is created here because the child setters call ReplaceOrAdd on it and would
        /// otherwise pass it null.
        /// </summary>
        public J1939Feature(string name)
        {
            Name = name;
            FeatureItems = new ObservableCollection<IJ1939FeatureItem>();
        }

        /// <summary>
        /// Child items are cloned before the feature is built, so the copy shares no description or
        /// PGN list with the source; the copied PGN lists have the copy as their parent.
        /// </summary>
        public object Clone()
        {
            // The null-conditional calls leave a missing child missing in the copy instead of
            // throwing.
            DeviceDescription deviceDescription = (DeviceDescription)DeviceDescription?.Clone();
            TransmitPGNs transmitPGNs = (TransmitPGNs)TransmitPGNs?.Clone();
            ReceivePGNs receivePGNs = (ReceivePGNs)ReceivePGNs?.Clone();
            // Initializer assignments run in written order. The child setters first add the clones
            // to the constructor's FeatureItems. FeatureItems is then replaced by a new collection
            // ordered description, transmit, receive, with null entries dropped, whatever order
            // the source had.
            J1939Feature feature = new J1939Feature(Name)
            {
                IsEnabled = IsEnabled,
                DeviceDescription = deviceDescription,
                TransmitPGNs = transmitPGNs,
                ReceivePGNs = receivePGNs,
                FeatureItems = new ObservableCollection<IJ1939FeatureItem>(new IJ1939FeatureItem[] { deviceDescription, transmitPGNs, receivePGNs }.Where(i => i != null)),
                RecordBytes = new List<byte>(RecordBytes),
            };
            // Done after construction because the new feature does not yet exist while the lists
            // are cloned. The cloned description is not repointed and keeps the source feature as
            // Parent.
            if (transmitPGNs != null) transmitPGNs.Parent = feature;
            if (receivePGNs != null) receivePGNs.Parent = feature;
            return feature;
        }

        public void FillRecordStructure(int index)
        {
            try
            {
                RecordBytes.Clear();

                // Adds index to 0xC000 and wraps in 16 bits. Index 3 gives 0xC003, written as 03
                // C0 on a little-endian host, and index 16384 wraps to 0.
                ushort wordIndex = (ushort)(49152 + index); // 1100000000000000
                byte[] identifier = new byte[2];
                byte[] crc = new byte[4];
                byte[] tableElementCount = new byte[1];
                byte[] confirmationCount = new byte[1];
                byte[] items = new byte[0];

                identifier = BitConverter.GetBytes(wordIndex);
                // Both counts need TransmitPGNs and ReceivePGNs to be set. If either is null, the
                // exception is swallowed and RecordBytes stays empty, because nothing is appended
                // until after the CRC. A count above 255 keeps only its low byte.
                tableElementCount[0] = (byte)TransmitPGNs.PGNs.Count;
                confirmationCount[0] = (byte)ReceivePGNs.PGNs.Count;
                // Child records are appended in FeatureItems order, not property order. Before a
                // PGN list's record is built, a list of each of its PGNs' SPNs goes through
                // RemoveInvalidMappedVariables.
                foreach (var item in FeatureItems)
                {
                    if (item is TransmitPGNs)
                    {
                        TransmitPGNs transmitPGNs = item as TransmitPGNs;

                        if (transmitPGNs.PGNs != null && transmitPGNs.PGNs.Count > 0)
                        {
                            foreach (TransmitPGN transmitPgn in transmitPGNs.PGNs)
                                if (transmitPgn.SPNs != null && transmitPgn.SPNs.Count > 0)
                                    SimuTools.RemoveInvalidMappedVariables(transmitPgn.SPNs.Cast<MappingVariable>().ToList());
                        }
                    }
                    else if (item is ReceivePGNs)
                    {
                        ReceivePGNs receivePGNs = item as ReceivePGNs;

                        if (receivePGNs.PGNs != null && receivePGNs.PGNs.Count > 0)
                        {
                            foreach (ReceivePGN receivePgn in receivePGNs.PGNs)
                                if (receivePgn.SPNs != null && receivePgn.SPNs.Count > 0)
                                    SimuTools.RemoveInvalidMappedVariables(receivePgn.SPNs.Cast<MappingVariable>().ToList());
                        }
                    }

                    items = SimuGeneralMethods.CombineByteArrays(new[] { items, item.GetRecordStructure() });
                }
                // The CRC covers the identifier, both counts and the child records but not itself,
                // and it is written between the identifier and the counts.
                crc = BitConverter.GetBytes(SeldelinCrc32.SeldelinComputeCrc(SimuGeneralMethods.CombineByteArrays(new[] { identifier, tableElementCount, confirmationCount, items }), uint.MaxValue));
                RecordBytes.AddRange(identifier);
                RecordBytes.AddRange(crc);
                RecordBytes.AddRange(tableElementCount);
                RecordBytes.AddRange(confirmationCount);
                RecordBytes.AddRange(items);
            }
            catch { }
        }
    }
}
