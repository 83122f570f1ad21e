/*
 * Contract for an EthernetIP packet node: selection and expansion state, a CRC flag, a length
 * given as a byte paired with a label, its variables, cloning and serialization to bytes.
 */
using System.Collections.Generic;

namespace Ralsanix.Common.SimuResource.EthernetIP
{
	public interface IPacket
	{
		bool										IsSelected { get; set; }
		bool										IsExpanded { get; set; }
		string										Name { get; set; }
		bool										CrcCalculation { get; set; }
		KeyValuePair<byte, string>					PacketLength { get; set; }
		List<EthernetIPVar>							EthernetIPVars { get; set; }

		object Clone();
		byte[] GetRecordStructure();
	}
}
