/*
 * Contract for a J1939 feature tree node: selection, expansion, parent link, cloning and byte
 * serialization.
 */
namespace Ralsanix.Common.SimuResource.J1939
{
	public interface IJ1939FeatureItem
	{
		bool		IsSelected { get; set; }
		bool		IsExpanded { get; set; }
		string		Name { get; set; }

		J1939Feature Parent { get; set; }

		object Clone();
		byte[] GetRecordStructure();
	}
}
