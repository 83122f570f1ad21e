/*
 * Models object dictionary entries, each holding sub-entries keyed by a byte, where every
 * sub-entry carries a data type, access mode, PDO mapping flags, and default and limit values. A
 * sub-entry packs its flags into one attribute byte, and a static helper turns a uint field value
 * into bytes sized by data type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ralsanix.Common.SimuResource.CANOpen
{
    public class ODEntry
    {
        public string Name { get; set; }

        public string Comment { get; set; }

        public ushort Index { get; set; }

        public ObjectType ObjectType { get; set; }

        /// <summary>
        /// Starts empty, so sub-entries can be added without a null check.
        /// </summary>
        public Dictionary<byte, ODSubEntry> SubEntries { get; set; } = new Dictionary<byte, ODSubEntry>();
    }

    public class ODSubEntry
    {
        public string Name { get; set; }

        public string Comment { get; set; }

        public byte SubIndex { get; set; }

        public DataType DataType { get; set; }

        public AccessType Access { get; set; }

        public bool TPDO_Mappable { get; set; }

        public bool RPDO_Mappable { get; set; }

        /// <summary>
        /// Defaults to true, so bit 0x10 of the attribute byte is set unless cleared.
        /// </summary>
        public bool HasDefaultValue { get; set; } = true;

        public bool HasLoLimit { get; set; }

        public bool HasHiLimit { get; set; }

        public bool ExtensionFlag { get; set; }

        public uint DefaultValue { get; set; }

        public string StringValue { get; set; }

        public uint LoLimit { get; set; }

        public uint HiLimit { get; set; }

        public uint MappingIndex { get; set; }

        public byte GetAttributesValue()
        {
            byte attr_value = 0;
            // Only the low two bits of Access are kept, in bits 0–1; with Access 3 and every flag
            // set, the result is 0xFF.
            attr_value |= (byte)((byte)Access & 0x03);
            if (TPDO_Mappable) attr_value |= 0x04;
            if (RPDO_Mappable) attr_value |= 0x08;
            if (HasDefaultValue) attr_value |= 0x10;
            if (HasLoLimit) attr_value |= 0x20;
            if (HasHiLimit) attr_value |= 0x40;
            if (ExtensionFlag) attr_value |= 0x80;
            return attr_value;
        }
        public static byte[] GetFieldBytes(uint fieldValue, DataType dataType)
        {
            return ToBytesByDataType(fieldValue, dataType);
        }

        private static byte[] ToBytesByDataType(uint value, DataType dt)
        {
            switch (dt)
            {
                case DataType.INTEGER8:
                // Keeps only the low byte, so 0x1234 gives {0x34}.
                case DataType.UNSIGNED8: return new[] { (byte)(value & 0xFF) };
                case DataType.INTEGER16:
                // The cast drops the upper 16 bits, and BitConverter uses machine byte order:
                // 0x12345 becomes {0x45, 0x23} on little-endian hosts.
                case DataType.UNSIGNED16: return BitConverter.GetBytes((ushort)value);
                case DataType.INTEGER32:
                case DataType.UNSIGNED32: return BitConverter.GetBytes(value);
                // Any other data type gives null, which callers must handle.
                default: return null;
            }
        }
    }
}
