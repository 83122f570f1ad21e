/*
 * Groups the transmitted PGNs of a J1939Feature as one tree item, with the entries held in the
 * PGNs collection. AddPGN admits a PGN only when no entry shares its NumberDecimal, then expands
 * the group and selects the new entry.
 */
using Ralsanix.Common.Infrastructure;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ralsanix.Common.SimuResource
{
    public class TransmitPGNs : BaseEntity, IJ1939FeatureItem
    {
        public delegate void DataUI(TransmitPGNs data);
        public event DataUI ShowPage;

        private bool mIsSelected;
        private bool mIsExpanded;

        public bool IsSelected
        {
            get => mIsSelected;
            set
            {
                if (value == mIsSelected)
                {
                    return;
                }

                mIsSelected = value;

                if (value)
                    ShowPage?.Invoke(this);

                NotifyPropertyChange("IsSelected");
            }
        }

        public bool IsExpanded
        {
            get => mIsExpanded;
            set
            {
                if (value == mIsExpanded)
                {
                    return;
                }

                mIsExpanded = value;
                NotifyPropertyChange("IsExpanded");
            }
        }

        public string Name { get; set; }

        [JsonIgnore]
        public J1939Feature Parent { get; set; }

        public ObservableCollection<IPGN> PGNs { get; set; }

        public TransmitPGNs(string name, J1939Feature parent)
        {
            Name = name;
            Parent = parent;
            PGNs = new ObservableCollection<IPGN>();
        }

        /// <summary>
        /// Each entry is cloned through IPGN.Clone, so the copy holds new PGN objects. Their Parent
        /// is copied from the originals, not pointed at the new group.
        /// </summary>
        public object Clone()
        {
            TransmitPGNs clone = new TransmitPGNs(Name, Parent);
            foreach (var pgn in PGNs)
            {
                clone.PGNs.Add(pgn.Clone() as IPGN);
            }
            return clone;
        }

        /// <summary>
        /// Example: if an entry numbered 100 is present, adding another 100 returns false and
        /// leaves the group unchanged. On success, selecting the new PGN raises its ShowPage if it
        /// was not selected already. The PGN's Parent is not set here.
        /// </summary>
        public bool AddPGN(TransmitPGN pgn)
        {
            if (!PGNs.Any(x => x.NumberDecimal == pgn.NumberDecimal))
            {
                PGNs.Add(pgn);
                IsExpanded = true;
                pgn.IsSelected = true;
                return true;
            }
            else return false;
        }
    }
}
