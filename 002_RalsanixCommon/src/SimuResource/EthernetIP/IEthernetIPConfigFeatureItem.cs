/*
 * Contract for an EthernetIP configuration tree node that can clone itself and serialize to a byte
 * record.
 */
namespace Ralsanix.Common.SimuResource.EthernetIP
{
	public interface IEthernetIPConfigFeatureItem
	{
		bool	IsSelected { get; set; }
		bool	IsExpanded { get; set; }
		string	Name { get; set; }

		EthernetIPConfigFeature Parent { get; set; }

		object Clone();
		byte[] GetRecordStructure();
	}
}
