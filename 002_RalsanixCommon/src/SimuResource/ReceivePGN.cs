/*
 * Describes one received PGN as a selectable tree item under a ReceivePGNs group, holding its
 * number, timing, length, source address and SPN list. Selecting it raises ShowPage, and changes
 * to selection, expansion and DisplayName go through NotifyPropertyChange. Clone produces a copy
 * with its own SPN objects, attached to the same Parent group.
 */
using Ralsanix.Common.Infrastructure;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Ralsanix.Common.SimuResource
{
    public class ReceivePGN : BaseEntity, IPGN
    {
        public delegate void DataUI(ReceivePGN data);
        public event DataUI ShowPage;

        private bool mIsSelected;
        private bool mIsExpanded;
        private string mDisplayName;

        /// <summary>
        /// An unchanged value returns early. ShowPage fires only when selection turns on and runs
        /// before the notification, so handlers already see IsSelected as true.
        /// </summary>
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

        public bool IsStandard { get; set; }
        public int NumberDecimal { get; set; }
        public string NumberHex { get; set; }

        public decimal SourceAddress { get; set; }

        public string DisplayName
        {
            get { return mDisplayName; }
            set
            {
                if (value == mDisplayName)
                {
                    return;
                }

                mDisplayName = value;
                NotifyPropertyChange("DisplayName");
            }
        }
        public string Name { get; set; }
        public uint DataLength { get; set; }
        public uint Priority { get; set; }
        public uint CycleTime { get; set; }
        public uint InhibitTime { get; set; }
        public uint Timeout { get; set; }
        /// <summary>
        /// Starts true on new items, and Clone copies the current value explicitly.
        /// </summary>
        public bool DisableDualChannelCrossCheck { get; set; } = true;
        public bool EDP { get; set; }
        public bool DP { get; set; }
        public List<SPN> SPNs { get; set; }

        /// <summary>
        /// Left out of JSON so that serialization does not loop back through the group that lists
        /// this PGN.
        /// </summary>
        [JsonIgnore]
        public ReceivePGNs Parent { get; set; }

        public ReceivePGN(string name, ReceivePGNs parent)
        {
            Name = name;
            Parent = parent;
        }

        /// <summary>
        /// Each SPN is copied through SPN.Clone, so edits to the copy's SPNs do not touch the
        /// original's. A null or empty list becomes null in the copy, which means an empty list
        /// does not survive. IsSelected, IsExpanded and ShowPage handlers are not copied.
        /// </summary>
        public object Clone()
        {
            List<SPN> spns = null;
            if (SPNs != null && SPNs.Count() > 0)
            {
                spns = SPNs.Select(spn => (SPN)spn.Clone()).ToList();
            }

            return new ReceivePGN(Name, Parent)
            {
                IsStandard = IsStandard,
                NumberDecimal = NumberDecimal,
                NumberHex = NumberHex,
                SourceAddress = SourceAddress,
                DisplayName = DisplayName,
                Name = Name,
                DataLength = DataLength,
                Priority = Priority,
                CycleTime = CycleTime,
                InhibitTime = InhibitTime,
                Timeout = Timeout,
                DisableDualChannelCrossCheck = DisableDualChannelCrossCheck,
                EDP = EDP,
                DP = DP,
                SPNs = spns
            };
        }
    }
}
