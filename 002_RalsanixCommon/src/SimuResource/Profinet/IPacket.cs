/*
 * Declares the contract for a Profinet packet holding variables, with cloning and byte
 * serialization.
 */
using System.Collections.Generic;

namespace Ralsanix.Common.SimuResource.Profinet
{
    public interface IPacket
    {
        bool IsSelected { get; set; }
        bool IsExpanded { get; set; }
        string Name { get; set; }
        bool CrcCalculation { get; set; }
        /// <summary>
        /// Packet length is held as a byte value paired with a text label.
        /// </summary>
        KeyValuePair<byte, string> PacketLength { get; set; }
        List<ProfinetVar> ProfinetVars { get; set; }

        object Clone();
        byte[] GetRecordStructure();
    }
}
