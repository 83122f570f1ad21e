/*
 * Shared CANopen definitions: enums for an entry's object kind, data type and access rights, plus
 * the contract for nodes of a CANopen feature tree. Nodes link to a parent, look up a typed
 * ancestor or the root, clone themselves, and raise ShowPage to request their page.
 */
namespace Ralsanix.Common.SimuResource.CANOpen
{
	#region Device Struct Enums
	
	public enum ObjectType
	{
		VAR = 0x7,
		ARRAY = 0x8,
		RECORD = 0x9
	}

	public enum DataType
	{
		INTEGER8 = 0x2,
		INTEGER16 = 0x3,
		INTEGER32 = 0x4,
		UNSIGNED8 = 0x5,
		UNSIGNED16 = 0x6,
		UNSIGNED32 = 0x7,
		VISIBLE_STRING = 0x9,
		BYTE_STRING = 0xA
	}

	/// <summary>
	/// RW combines read and write: RO | WO = 1 | 2 = 3.
	/// </summary>
	public enum AccessType
	{
		CONST	= 0x00,
		RO		= 0x01,
		WO		= 0x02,
		RW		= 0x03, 
	}

	#endregion

	

	/// <summary>
	/// Handlers get the item whose page is wanted; the init and closing hooks take one optionally,
	/// defaulting to null.
	/// </summary>
	public delegate void DataUI(ICANOpenFeatureItem data);
	public interface ICANOpenFeatureItem
	{
		event DataUI ShowPage;
		bool		IsSelected { get; set; }
		bool		IsExpanded { get; set; }
		string		Name { get; set; }

		ICANOpenFeatureItem Parent { get; set; }

		T GetParent<T>() where T : class, ICANOpenFeatureItem;
		T GetRoot<T>() where T : class, ICANOpenFeatureItem;
		T Clone<T>() where T : class, ICANOpenFeatureItem;

		void OnFeatureInitialization(DataUI showPageHandler = null);
		void OnFeatureClosing(DataUI showPageHandler = null);
	}
}
