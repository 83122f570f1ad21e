/*
 * Shared shape of TransmitPGN and ReceivePGN, which lets the PGN collections of TransmitPGNs and
 * ReceivePGNs hold either type and find duplicates by NumberDecimal.
 */
using System.Collections.Generic;

namespace Ralsanix.Common.SimuResource
{
    public interface IPGN
    {
        bool IsSelected { get; set; }
        bool IsStandard { get; set; }
        bool IsExpanded { get; set; }
        int NumberDecimal { get; set; }
        string NumberHex { get; set; }
        string DisplayName { get; set; }
        string Name { get; set; }
        uint DataLength { get; set; }
        uint Priority { get; set; }
        uint CycleTime { get; set; }
        uint InhibitTime { get; set; }
        bool DisableDualChannelCrossCheck { get; set; }
        bool EDP { get; set; }
        bool DP { get; set; }
        List<SPN> SPNs { get; set; }

        /// <summary>
        /// Both implementations here return a copy whose SPNs list is cloned item by item.
        /// </summary>
        object Clone();
    }
}
