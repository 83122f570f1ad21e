/*
 * Holds a feature's transmit and receive PGN lists. AddPGN validates each addition and returns an
 * empty string on success or a localized error message. A list builds its record by joining each
 * PGN's record, passing the PGN's list position as index, so reordering PGNs changes the bytes.
 * Clone copies each PGN and points the copies at the new list, while the list keeps the source
 * Parent until J1939Feature.Clone reassigns it.
 */
using Ralsanix.Common.Infrastructure;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ralsanix.Common.SimuResource.J1939
{
    public class TransmitPGNs : BaseEntity, IJ1939FeatureItem
    {
        public delegate void DataUI(TransmitPGNs data);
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
        [JsonIgnore] public J1939Feature Parent { get; set; }
        public ObservableCollection<IPGN> PGNs { get; set; }
        #endregion

        public TransmitPGNs(string name, J1939Feature parent)
        {
            Name = name;
            Parent = parent;
            PGNs = new ObservableCollection<IPGN>();
        }

        public object Clone()
        {
            TransmitPGNs pgns = new TransmitPGNs(Name, Parent);
            foreach (IPGN item in PGNs)
            {
                // Each entry must be a TransmitPGN, or the cast throws out of Clone.
                var pgn = (TransmitPGN)item.Clone();
                pgn.Parent = pgns;
                pgns.PGNs.Add(pgn);
            }

            return pgns;
        }

        /// <summary>
        /// The eight-entry cap is checked first, then duplicates by NumberDecimal. Parent and its
        /// DeviceDescription must be set, because MultiSourceAddress is read from them.
        /// </summary>
        public string AddPGN(TransmitPGN pgn)
        {
            if (PGNs.Count >= 8)
                return GeneralMethods.mResourceManager.GetString("ERROR_PGN_LIMIT");

            var teleMappings = PGNs.Where(x => x.NumberDecimal == pgn.NumberDecimal).ToList();
            // Without MultiSourceAddress, a second PGN with the same number is refused. With it,
            // the same number is allowed from a different source address. If PGN 1000 at address 0
            // exists, adding 1000 at address 5 succeeds only when MultiSourceAddress is true, and
            // adding 1000 at address 0 is refused either way.
            if (!Parent.DeviceDescription.MultiSourceAddress && teleMappings.Count > 0)
                return GeneralMethods.mResourceManager.GetString("ERROR_PGN_EXIST");
            else
            {
                if (Parent.DeviceDescription.MultiSourceAddress && teleMappings.Any(x => x.SourceAddress == pgn.SourceAddress))
                    return string.Format(GeneralMethods.mResourceManager.GetString("ERROR_PGN_EXIST_SOURCE_ADDRESS"), pgn.NumberDecimal);
            }

            PGNs.Add(pgn);
            IsExpanded = true;
            pgn.IsSelected = true;
            return string.Empty;
        }

        /// <summary>
        /// Returns null if any PGN record throws; an empty list gives an empty array.
        /// </summary>
        public byte[] GetRecordStructure()
        {
            try
            {
                List<byte> recordStructure = new List<byte>();
                for (int i = 0; i < PGNs.Count; i++)
                {
                    recordStructure.AddRange(PGNs[i].GetRecordStructure(i));
                }

                return recordStructure.ToArray();
            }
            catch { }
            return null;
        }
    }

    public class ReceivePGNs : BaseEntity, IJ1939FeatureItem
    {
        public delegate void DataUI(ReceivePGNs data);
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
        [JsonIgnore] public J1939Feature Parent { get; set; }
        public ObservableCollection<IPGN> PGNs { get; set; }
        #endregion

        public ReceivePGNs(string name, J1939Feature parent)
        {
            Name = name;
            Parent = parent;
            PGNs = new ObservableCollection<IPGN>();
        }

        public object Clone()
        {
            ReceivePGNs pgns = new ReceivePGNs(Name, Parent);
            foreach (IPGN item in PGNs)
            {
                // Each entry must be a ReceivePGN, or the cast throws out of Clone.
                var pgn = (ReceivePGN)item.Clone();
                pgn.Parent = pgns;
                pgns.PGNs.Add(pgn);
            }

            return pgns;
        }

        /// <summary>
        /// Here the duplicate check comes before the cap, so a duplicate on a full list reports
        /// ERROR_PGN_EXIST. Source address plays no part for receive lists.
        /// </summary>
        public string AddPGN(ReceivePGN pgn)
        {
            if (PGNs.Any(x => x.NumberDecimal == pgn.NumberDecimal))
                return GeneralMethods.mResourceManager.GetString("ERROR_PGN_EXIST");
            if (PGNs.Count >= 8)
                return GeneralMethods.mResourceManager.GetString("ERROR_PGN_LIMIT");

            PGNs.Add(pgn);
            IsExpanded = true;
            pgn.IsSelected = true;
            return string.Empty;
        }

        /// <summary>
        /// Same layout and failure rule as the transmit list's record.
        /// </summary>
        public byte[] GetRecordStructure()
        {
            try
            {
                List<byte> recordStructure = new List<byte>();
                for (int i = 0; i < PGNs.Count; i++)
                {
                    recordStructure.AddRange(PGNs[i].GetRecordStructure(i));
                }

                return recordStructure.ToArray();
            }
            catch { }
            return null;
        }
    }
}
