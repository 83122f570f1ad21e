/*
 * Shared RF telegram mapping contracts: a program type, a cloneable feature item with format,
 * length and telegram variables that serializes to bytes, a mapping-variable shape with bit
 * position, length and reversal flag, and the enum of simulator tools.
 */
using System.Collections.Generic;

namespace Ralsanix.Common.SimuResource
{
	/// <summary>
	/// Only 0 and 1 exist; NETWORK, MAIN and Standard all equal main.
	/// </summary>
	public enum ProgramType
	{
		setup = 0,
		main = 1,
		SETUP = setup,
		NETWORK = main,
		MAIN = main,
		Standard = main
	}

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
		byte[] GetRecordStructure();
	}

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

	/// <summary>
	/// Six values, 0 to 5; each longer name aliases one of them, e.g. CANOpen and
	/// CanBus_CANOpenConfig both equal CANOPEN (4).
	/// </summary>
	public enum SimulatorTool
	{
		None = 0,
		J1939 = 1,
		RF_TELEGRAM = 2,
		PROFINET = 3,
		CANOPEN = 4,
		ETHERNETIP = 5,
		RalsanixSimulator = None,
		CanBus_SAE_J1939 = J1939,
		RFTele_Mapping = RF_TELEGRAM,
		ProfinetConfig = PROFINET,
		CanBus_CANOpenConfig = CANOPEN,
		CANOpen = CANOPEN,
		EthernetIPConfig = ETHERNETIP
	}
}
