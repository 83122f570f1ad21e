/*
 * Declares the contract for a J1939 parameter group as the simulator handles it: selection and
 * expansion flags, identity, length, priority, timing, its SPN list, cloning and conversion to a
 * byte record.
 */
using System.Collections.Generic;

namespace Ralsanix.Common.SimuResource.J1939
{
    public interface IPGN
    {
        bool IsSelected { get; set; }
        bool IsExpanded { get; set; }
        string DisplayName { get; }
        bool IsStandard { get; set; }
        uint NumberDecimal { get; set; }
        string NumberHex { get; set; }
        byte SourceAddress { get; set; }
        string Name { get; set; }
        uint DataLength { get; set; }
        uint Priority { get; set; }
        uint CycleTime { get; set; }
        uint InhibitTime { get; set; }

        bool DualChannelCrossCheck { get; set; }

        bool EDP { get; set; }
        bool DP { get; set; }

        List<SPN> SPNs { get; set; }

        object Clone();
        /// <summary>
        /// The int index is passed in by the caller, and each implementer decides what the index
        /// selects.
        /// </summary>
        byte[] GetRecordStructure(int index);

        /// <summary>
        /// DisplayName has no setter here, so callers working through this interface refresh it by
        /// calling this method.
        /// </summary>
        void UpdateDisplayName();
    }
}
