/*
 * Turns variable data types and node IDs into CANopen object-dictionary values: a hex CAN ID
 * offset by the node ID, a base index chosen by type and direction, and a matching dictionary data
 * type.
 */
using Ralsanix.Interfaces;
using System;

namespace Ralsanix.Common.SimuResource.CANOpen
{
	public static class CANopenStructure
	{
		public static string GetNodeIdBasedCANID(string baseId, uint nodeId)
		{
			// Base-16 conversion accepts an optional 0x prefix and throws on non-hex text; for
			// example, "0x180" with nodeId 5 gives 0x185.
			var startId = Convert.ToUInt32(baseId, 16);
			var tpdoId = startId + nodeId;
			// Formats as uppercase hex with no zero padding, so 0x185 comes back as "0x185".
			return $"0x{tpdoId:X}";
		}

		public static ushort GetAppObjectBaseIndex(VarDataType varDataType, bool isTransmit)
		{
			// Each receive base is its transmit base plus 0x800, for example 0x2000 and 0x2800;
			// types of the same width share a base.
			switch (varDataType)
			{
				case VarDataType.UINT8:
				case VarDataType.BYTE:
					if (isTransmit)
						return 0x2000;
					else
						return 0x2800;

				case VarDataType.UINT16:
				case VarDataType.WORD:
					if (isTransmit)
						return 0x2100;
					else
						return 0x2900;

				case VarDataType.UINT32:
				case VarDataType.DWORD:
					if (isTransmit)
						return 0x2200;
					else
						return 0x2A00;

				case VarDataType.INT8:
					if (isTransmit)
						return 0x2300;
					else
						return 0x2B00;

				case VarDataType.INT16:
					if (isTransmit)
						return 0x2400;
					else
						return 0x2C00;

				case VarDataType.INT32:
					if (isTransmit)
						return 0x2500;
					else
						return 0x2D00;
				// Any type not listed, both signed and unsigned, gets index 0.
				default:
					return 0;
			}
		}

		public static DataType GetDataTypeFromBaseDataType(string datatype)
		{
			// The name must match a VarDataType member exactly, or Enum.Parse throws.
			var vartype = (VarDataType)Enum.Parse(typeof(VarDataType), datatype);
			switch (vartype)
			{
				case VarDataType.UINT8:
				case VarDataType.BYTE:
					return DataType.UNSIGNED8;

				case VarDataType.UINT16:
				case VarDataType.WORD:
					return DataType.UNSIGNED16;

				case VarDataType.UINT32:
				case VarDataType.DWORD:
					return DataType.UNSIGNED32;

				case VarDataType.INT8:
					return DataType.INTEGER8;

				case VarDataType.INT16:
					return DataType.INTEGER16;

				case VarDataType.INT32:
					return DataType.INTEGER32;

				// Unlisted types come back as DataType with value 0.
				default:
					return 0;
			}
		}
	}
}
