/*
 * Describes one transmitted PGN as a selectable tree item under a TransmitPGNs group, holding its
 * number, timing, transmission mode, destination address and SPN list. Selecting it raises
 * ShowPage, and changes to selection, expansion and DisplayName go through NotifyPropertyChange.
 * Clone yields a copy with its own SPN objects, attached to the same Parent group.
 */
using Ralsanix.Common.Infrastructure;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Ralsanix.Common.SimuResource
{
    public class TransmitPGN : BaseEntity, IPGN
    {
        public delegate void DataUI(TransmitPGN data);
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

        public decimal DestinationAddress { get; set; }

        /// <summary>
        /// Assigning the current text again is skipped, and no notification is raised.
        /// </summary>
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
        public string TransmissionMode { get; set; }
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
        public TransmitPGNs Parent { get; set; }

        public TransmitPGN(string name, TransmitPGNs parent)
        {
            Name = name;
            Parent = parent;
        }

        /// <summary>
        /// Each SPN is copied through SPN.Clone, so the copy's SPNs can change without affecting
        /// the original. A null or empty list becomes null. Name is passed to the constructor and
        /// set again by the initializer, while IsSelected, IsExpanded and ShowPage handlers are not
        /// copied.
        /// </summary>
        public object Clone()
        {
            List<SPN> spns = null;
            if (SPNs != null && SPNs.Count() > 0)
            {
                spns = SPNs.Select(spn => (SPN)spn.Clone()).ToList();
            }

            return new TransmitPGN(Name, Parent)
            {
                IsStandard = IsStandard,
                NumberDecimal = NumberDecimal,
                NumberHex = NumberHex,
                DestinationAddress = DestinationAddress,
                DisplayName = DisplayName,
                Name = Name,
                DataLength = DataLength,
                Priority = Priority,
                CycleTime = CycleTime,
                InhibitTime = InhibitTime,
                TransmissionMode = TransmissionMode,
                DisableDualChannelCrossCheck = DisableDualChannelCrossCheck,
                EDP = EDP,
                DP = DP,
                SPNs = spns
            };
        }
    }
}
