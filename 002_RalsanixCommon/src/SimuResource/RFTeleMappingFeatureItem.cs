using System.Collections.Generic;

namespace Ralsanix.Common.SimuResource
{
	/// <summary>
	/// Lower-case member names; their text form is whatever these identifiers spell.
	/// </summary>
	public enum ProgramType
	{
		setup,
		main
	}

	/// <summary>
	/// Tree node for a radio telegram mapping, with selection and expansion state for the view and
	/// a link back to the owning feature.
	/// </summary>
	public interface IRFTeleMappingFeatureItem
	{
		bool			IsSelected { get; set; }
		bool			IsExpanded { get; set; }
		string			Name { get; set; }
		string			TeleFormat { get; set; }
		uint			DataLength { get; set; }
		List<TeleVar>	TeleVars { get; set; }

		RFTeleMappingFeature Parent { get; set; }

		object Clone();
		/// <summary>
		/// Returns the item serialised as bytes for a record.
		/// </summary>
		byte[] GetRecordStructure();
	}

	/// <summary>
	/// Describes one variable placed in a telegram by start position and length.
	/// </summary>
	public interface MappingVariable
	{
		ByteBit StartPosition { get; set; }
		uint Length { get; set; }
		bool Rev { get; set; }
		string DataType { get; set; }
		string Variable { get; set; }
		string Description { get; set; }

		object Clone();
	}

	public enum SimulatorTool
	{
		None,
		J1939,
		RF_TELEGRAM,
		PROFINET,
		CANOPEN,
		ETHERNETIP
	}
}
