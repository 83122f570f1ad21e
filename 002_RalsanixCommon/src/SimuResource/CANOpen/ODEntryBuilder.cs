/*
 * Builds one object-dictionary entry fluently: Create fixes the index and object type,
 * WithSubEntry calls collect sub-entries, and AddTo writes the finished entry into a caller's
 * dictionary.
 */
using System.Collections.Generic;

namespace Ralsanix.Common.SimuResource.CANOpen
{
	public class ODEntryBuilder
	{
		private readonly ODEntry _entry;
		private readonly Dictionary<byte, ODSubEntry> _subEntries = new Dictionary<byte, ODSubEntry>();

		private ODEntryBuilder(ushort index, ObjectType objectType)
		{
			_entry = new ODEntry { Index = index, ObjectType = objectType };
		}
		public static ODEntryBuilder Create(ushort index, ObjectType objectType)
		{
			return new ODEntryBuilder(index, objectType);
		}

		public ODEntryBuilder WithSubEntry(byte subIndex, DataType dataType, uint value, AccessType access, bool tpdo_Mappable = false, bool rpdo_Mappable = false)
		{
			// Calling this again with the same subIndex replaces the earlier sub-entry.
			_subEntries[subIndex] = new ODSubEntry { SubIndex = subIndex, DataType = dataType,  DefaultValue = value, Access = access, TPDO_Mappable = tpdo_Mappable, RPDO_Mappable = rpdo_Mappable };
			return this;
		}

		public void AddTo(Dictionary<ushort, ODEntry> dictionary)
		{
			// Copying means later WithSubEntry calls leave the stored entry unchanged, but a
			// second AddTo reassigns SubEntries on the same ODEntry object.
			_entry.SubEntries = new Dictionary<byte, ODSubEntry>(_subEntries);
			// Overwrites any entry already stored under this index.
			dictionary[_entry.Index] = _entry;
		}
	}
}
