/*
 * Enumerations for configuration: firmware kinds and parts, cursor and pairing states, device
 * models, LCD data types, talkback system variables, UI control kinds and data kinds. Every member
 * has an explicit value, so moving a line never changes a number, but most enums give several
 * names to one value. Such names compare equal, while ToString and Enum.GetName return only one of
 * them. Description attributes attach display text to individual fields, so a lookup by name finds
 * the text only under a name that carries it.
 */
using System.ComponentModel;

namespace Ralsanix.Common.Infrastructure
{
	/// <summary>
	/// UNUSED is 0, so default(FirmwareType) and an unset field read as UNUSED; the four firmware
	/// kinds take 1 through 4.
	/// </summary>
	public enum FirmwareType
	{
		// DO NOT CHANGE ORDER
		UNUSED = 0x0,
		MASTER = 0x1,
		SLAVE = 0x2,
		RADIO = 0x3,
		DISPLAY = 0x4
	}
	/// <summary>
	/// Follows the FirmwareType pattern: 0 marks no part, and the two real parts are 1 and 2.
	/// </summary>
	public enum FirmwarePart
	{
		UNUSED = 0x0,
		APPLICATION = 0x1,
		BOOTLOADER = 0x2
	}

	/// <summary>
	/// There are fifteen names but only two values, 0 (Arrow) and 1 (Busy). Wait, Waiting, WAIT and
	/// Show equal Busy, and every other name equals Arrow. So state == Show and state == Busy are
	/// the same test, and a switch cannot list two aliases as separate cases, because C# rejects
	/// duplicate case labels.
	/// </summary>
	public enum CursorState { Arrow = 0, Busy = 1, Wait = Busy, End = Arrow, Default = Arrow, Waiting = Busy, UnWaiting = Arrow,
		Normal = Arrow, NORMAL = Arrow, Ready = Arrow, RETURN = Arrow, Hide = Arrow, WAIT = Busy, Show = Busy, ARROW = Arrow }
	/// <summary>
	/// NOT_READY is 0, which is what an unset PAIR_INIT_STATE holds; the other states run 1 through
	/// 4 with no gaps.
	/// </summary>
	public enum PAIR_INIT_STATE
	{
		NOT_READY = 0,
		READY	  = 1,
		FAIL	  = 2,
		BONDED_PAIRING = 3,
		STATE_WAIT_FOR_CODE = 4
	}

	/// <summary>
	/// A member may name a value declared further down, as Ocu = OCU and CANopen = CBMCU_CANOPEN
	/// do; C# accepts this as long as no chain of aliases loops back on itself.
	/// </summary>
	public enum ConfigDeviceType
	{
		// Declared in value order, so ToString/Enum.GetName binary-search the names in declaration
		// order: within a value the canonical name stands where that search lands (EnumNameTests).
		[Description("None")] None = NONE, [Description("None")] UNDEFINED = NONE, [Description("None")] Unknown = NONE,
		[Description("None")] Default = NONE, [Description("None")] Set1 = NONE, [Description("None")] SERVER_SIDE = NONE,
		/// <summary>
		/// Eight names share 0 and each carries the text None, so whichever of them a lookup
		/// returns, its Description reads None.
		/// </summary>
		[Description("None")]
		NONE        = 0,
		[Description("None")] Cataltp = NONE,
		[Description("All")]
		ALL = 1,
		/// <summary>
		/// Attributes belong to each field, not to the value: Ocu has no Description even though it
		/// equals OCU, so the text for value 2 is found only under the name OCU.
		/// </summary>
		Ocu = OCU,
		[Description("OCU")]
		OCU = 2,
		[Description("EOCU")]
		EOCU = 3,
		[Description("MCU")]
		MCU = 4,
		/// <summary>
		/// Mcu repeats MCU's text, so both names of value 4 give the same description.
		/// </summary>
		[Description("MCU")] Mcu = MCU,
		[Description("XBMCU Profinet")]
		XBMCU_PROFINET = 5,
		PROFINET = XBMCU_PROFINET,
		CANopen = CBMCU_CANOPEN,
		[Description("CBMCU CANopen")]
		CBMCU_CANOPEN = 6,
		SAE_J1939 = CBMCU_J1939,
		[Description("CBMCU J1939")]
		CBMCU_J1939 = 7,
		[Description("PumpBoss3 CANopen")]
		PUMPBOSS3_CANOPEN = 8,
		[Description("PumpBoss3 J1939")]
		PUMPBOSS3_J1939 = 9,
		[Description("SRC OCU")]
		SRC_OCU = 10,
		[Description("XBMCU Ethernet/IP")]
		XBMCU_ETHERNET_IP = 11,
		Ethernet_IP = XBMCU_ETHERNET_IP,
		/// <summary>
		/// From here on members carry no Description, and values run one by one from 12 to 26.
		/// </summary>
		R20 = 12,
		R20_P25 = 13,
		R20_V2 = 14,
		SP2_5 = 15,
		MAX2 = 16,
		SP2_PT = 17,
		SP4_5 = 18,
		SP6_5 = 19,
		HTLR = 20,
		MTLR = 21,
		RadioIr = 22,
		Mobile = 23,
		Cic = 24,
		Controller = 25,
		Modem = 26,
		/// <summary>
		/// Values jump from 26 to 100. An int from 27 to 99 cast to this type has no name, and its
		/// ToString gives the digits, e.g. (ConfigDeviceType)50 prints 50.
		/// </summary>
		CBMCU = 100,
		CBPC = 101,
		CSMCU = 102,
		ESPMCU = 103,
		ESPOCU = 104,
		MCU_15W = 105,
		OCU_15W = 106,
		MCU1000 = 107,
		OCU_MCU = 108,
		CraneBeamMotor = 109,
		HoistCraneControl = 110,
		HoistCraneControlMcu = 111,
		DEVICE_CX700 = 112,
		DeviceCBMCU = 113,
		DeviceDI = 114,
		DeviceDPB3 = 115,
		DeviceHHMCAT = 116,
		DeviceHHMSAS = 117,
		DeviceJoystick3 = 118,
		DevicePBMCU = 119,
		DeviceSRCUNI = 120,
		DeviceXBMCU = 121,
		DeviceHpa = 122,
		DeviceHs = 123,
		DeviceHs2 = 124,
		DIH4 = 125,
		DIH8 = 126,
		GOCU3 = 127,
		GOCU3LV = 128,
		GOCU3RF = 129,
		GOCU3RFLV = 130,
		GOCUSTANDALONE = 131,
		OCU2 = 132,
		OCU2SINGLEPUSH = 133,
		ErmMcu = 134,
		RowMcu = 135,
		RowTxt = 136,
		RowMotorCAN = 137,
		FlexPilot = 138,
		Industrial = 139,
		/// <summary>
		/// STANDALONE_RELAY and Industrial are both 139; CAN_EXTENDER and Rugged likewise share
		/// 140.
		/// </summary>
		STANDALONE_RELAY = Industrial,
		Rugged = 140,
		CAN_EXTENDER = Rugged,
		UsmPilot = 141,
		Gal3 = 142,
		Orion = 143,
		OSR = 144,
		Handheld = 145,
		TFT1 = 146,
		HandHeldRF = 147,
		OutputHub = 148,
		INITIATOR_E = 149,
		REMOTE_E = 150,
		MICS_HDTXS = 151,
		MINE = 152,
		RECEIVER = 153,
		PCT60 = 154,
		RemotePulser = 155,
		SRC = 156,
		XBMCTL = 157,
		xPlus = 158,
		xTel = 159,
		COOLING_CONTROL_BOARD = 160,
		HEATING_CONTROL_BOARD = 161,
		HEATING_COOLING_CONTROL_BOARD = 162,
		JOYSTICK_CONTROL_BOARD = 163,
		MAIN_CONTROL_BOARD = 164,
		MOVE_CONTROL_BOARD = 165,
		POWER_CONTROL_BOARD = 166,
		RAIL_CONTROL_BOARD = 167,
		SIMULATION_CONTROL_BOARD = 168,
		Pb3 = 169,
		/// <summary>
		/// The last ten values, 170 to 179, sit on one line; 179 is the highest value in this enum.
		/// </summary>
		Enovia = 170, Trio = 171, Quad = 172, RenesasMCU = 173, XBMCU = 174, ICON = 175, CBMCU7 = 176, CBMCU4 = 177, CBMCU3PR0 = 178, CBMCU3PR1 = 179
	}
	/// <summary>
	/// Values are not in declaration order: NONE is 8 and INT32 is 0, so default(ConfigLcdDatatype)
	/// or an unset field reads as INT32, not NONE. The nine members hold distinct values 0 through
	/// 8, with no aliases.
	/// </summary>
	public enum ConfigLcdDatatype
	{
		[Description("None")]
		NONE    = 8,
		[Description("Bool")]
		BOOL    = 1,
		[Description("Enum")]
		ENUM    = 2,
		[Description("Int8")]
		INT8    = 3,
		[Description("UInt8")]
		UINT8   = 4,
		[Description("Int16")]
		INT16   = 5,
		[Description("UInt16")]
		UINT16  = 6,
		[Description("UInt32")]
		UINT32  = 7,
		[Description("Int32")]
		INT32   = 0
	}
	/// <summary>
	/// Talkback data is addressed at four widths, each in its own numeric band: single bits from
	/// 1000, whole bytes from 5000, words from 5500 and double words from 5800.
	/// </summary>
	public enum ConfigSysVar
	{
		[Description("None")]
		NONE = 0,
		/// <summary>
		/// Bit members follow 1000 + byte * 8 + bit for bytes 0 to 11 and bits 0 to 7. So byte 3
		/// bit 5 is 1000 + 24 + 5 = 1029, and the last, byte 11 bit 7, is 1095; the band holds 96
		/// members.
		/// </summary>
		[Description("Talkback BYTE-0 BIT-0")]
		SYS_VAR_TALKBACK_BYTE_0_BIT_0 = 1000,
		[Description("Talkback BYTE-0 BIT-1")]
		SYS_VAR_TALKBACK_BYTE_0_BIT_1 = 1001,
		[Description("Talkback BYTE-0 BIT-2")]
		SYS_VAR_TALKBACK_BYTE_0_BIT_2 = 1002,
		[Description("Talkback BYTE-0 BIT-3")]
		SYS_VAR_TALKBACK_BYTE_0_BIT_3 = 1003,
		[Description("Talkback BYTE-0 BIT-4")]
		SYS_VAR_TALKBACK_BYTE_0_BIT_4 = 1004,
		[Description("Talkback BYTE-0 BIT-5")]
		SYS_VAR_TALKBACK_BYTE_0_BIT_5 = 1005,
		[Description("Talkback BYTE-0 BIT-6")]
		SYS_VAR_TALKBACK_BYTE_0_BIT_6 = 1006,
		[Description("Talkback BYTE-0 BIT-7")]
		SYS_VAR_TALKBACK_BYTE_0_BIT_7 = 1007,
		[Description("Talkback BYTE-1 BIT-0")]
		SYS_VAR_TALKBACK_BYTE_1_BIT_0 = 1008,
		[Description("Talkback BYTE-1 BIT-1")]
		SYS_VAR_TALKBACK_BYTE_1_BIT_1 = 1009,
		[Description("Talkback BYTE-1 BIT-2")]
		SYS_VAR_TALKBACK_BYTE_1_BIT_2 = 1010,
		[Description("Talkback BYTE-1 BIT-3")]
		SYS_VAR_TALKBACK_BYTE_1_BIT_3 = 1011,
		[Description("Talkback BYTE-1 BIT-4")]
		SYS_VAR_TALKBACK_BYTE_1_BIT_4 = 1012,
		[Description("Talkback BYTE-1 BIT-5")]
		SYS_VAR_TALKBACK_BYTE_1_BIT_5 = 1013,
		[Description("Talkback BYTE-1 BIT-6")]
		SYS_VAR_TALKBACK_BYTE_1_BIT_6 = 1014,
		[Description("Talkback BYTE-1 BIT-7")]
		SYS_VAR_TALKBACK_BYTE_1_BIT_7 = 1015,
		[Description("Talkback BYTE-2 BIT-0")]
		SYS_VAR_TALKBACK_BYTE_2_BIT_0 = 1016,
		[Description("Talkback BYTE-2 BIT-1")]
		SYS_VAR_TALKBACK_BYTE_2_BIT_1 = 1017,
		[Description("Talkback BYTE-2 BIT-2")]
		SYS_VAR_TALKBACK_BYTE_2_BIT_2 = 1018,
		[Description("Talkback BYTE-2 BIT-3")]
		SYS_VAR_TALKBACK_BYTE_2_BIT_3 = 1019,
		[Description("Talkback BYTE-2 BIT-4")]
		SYS_VAR_TALKBACK_BYTE_2_BIT_4 = 1020,
		[Description("Talkback BYTE-2 BIT-5")]
		SYS_VAR_TALKBACK_BYTE_2_BIT_5 = 1021,
		[Description("Talkback BYTE-2 BIT-6")]
		SYS_VAR_TALKBACK_BYTE_2_BIT_6 = 1022,
		[Description("Talkback BYTE-2 BIT-7")]
		SYS_VAR_TALKBACK_BYTE_2_BIT_7 = 1023,
		[Description("Talkback BYTE-3 BIT-0")]
		SYS_VAR_TALKBACK_BYTE_3_BIT_0 = 1024,
		[Description("Talkback BYTE-3 BIT-1")]
		SYS_VAR_TALKBACK_BYTE_3_BIT_1 = 1025,
		[Description("Talkback BYTE-3 BIT-2")]
		SYS_VAR_TALKBACK_BYTE_3_BIT_2 = 1026,
		[Description("Talkback BYTE-3 BIT-3")]
		SYS_VAR_TALKBACK_BYTE_3_BIT_3 = 1027,
		[Description("Talkback BYTE-3 BIT-4")]
		SYS_VAR_TALKBACK_BYTE_3_BIT_4 = 1028,
		[Description("Talkback BYTE-3 BIT-5")]
		SYS_VAR_TALKBACK_BYTE_3_BIT_5 = 1029,
		[Description("Talkback BYTE-3 BIT-6")]
		SYS_VAR_TALKBACK_BYTE_3_BIT_6 = 1030,
		[Description("Talkback BYTE-3 BIT-7")]
		SYS_VAR_TALKBACK_BYTE_3_BIT_7 = 1031,
		[Description("Talkback BYTE-4 BIT-0")]
		SYS_VAR_TALKBACK_BYTE_4_BIT_0 = 1032,
		[Description("Talkback BYTE-4 BIT-1")]
		SYS_VAR_TALKBACK_BYTE_4_BIT_1 = 1033,
		[Description("Talkback BYTE-4 BIT-2")]
		SYS_VAR_TALKBACK_BYTE_4_BIT_2 = 1034,
		[Description("Talkback BYTE-4 BIT-3")]
		SYS_VAR_TALKBACK_BYTE_4_BIT_3 = 1035,
		[Description("Talkback BYTE-4 BIT-4")]
		SYS_VAR_TALKBACK_BYTE_4_BIT_4 = 1036,
		[Description("Talkback BYTE-4 BIT-5")]
		SYS_VAR_TALKBACK_BYTE_4_BIT_5 = 1037,
		[Description("Talkback BYTE-4 BIT-6")]
		SYS_VAR_TALKBACK_BYTE_4_BIT_6 = 1038,
		[Description("Talkback BYTE-4 BIT-7")]
		SYS_VAR_TALKBACK_BYTE_4_BIT_7 = 1039,
		[Description("Talkback BYTE-5 BIT-0")]
		SYS_VAR_TALKBACK_BYTE_5_BIT_0 = 1040,
		[Description("Talkback BYTE-5 BIT-1")]
		SYS_VAR_TALKBACK_BYTE_5_BIT_1 = 1041,
		[Description("Talkback BYTE-5 BIT-2")]
		SYS_VAR_TALKBACK_BYTE_5_BIT_2 = 1042,
		[Description("Talkback BYTE-5 BIT-3")]
		SYS_VAR_TALKBACK_BYTE_5_BIT_3 = 1043,
		[Description("Talkback BYTE-5 BIT-4")]
		SYS_VAR_TALKBACK_BYTE_5_BIT_4 = 1044,
		[Description("Talkback BYTE-5 BIT-5")]
		SYS_VAR_TALKBACK_BYTE_5_BIT_5 = 1045,
		[Description("Talkback BYTE-5 BIT-6")]
		SYS_VAR_TALKBACK_BYTE_5_BIT_6 = 1046,
		[Description("Talkback BYTE-5 BIT-7")]
		SYS_VAR_TALKBACK_BYTE_5_BIT_7 = 1047,
		[Description("Talkback BYTE-6 BIT-0")]
		SYS_VAR_TALKBACK_BYTE_6_BIT_0 = 1048,
		[Description("Talkback BYTE-6 BIT-1")]
		SYS_VAR_TALKBACK_BYTE_6_BIT_1 = 1049,
		[Description("Talkback BYTE-6 BIT-2")]
		SYS_VAR_TALKBACK_BYTE_6_BIT_2 = 1050,
		[Description("Talkback BYTE-6 BIT-3")]
		SYS_VAR_TALKBACK_BYTE_6_BIT_3 = 1051,
		[Description("Talkback BYTE-6 BIT-4")]
		SYS_VAR_TALKBACK_BYTE_6_BIT_4 = 1052,
		[Description("Talkback BYTE-6 BIT-5")]
		SYS_VAR_TALKBACK_BYTE_6_BIT_5 = 1053,
		[Description("Talkback BYTE-6 BIT-6")]
		SYS_VAR_TALKBACK_BYTE_6_BIT_6 = 1054,
		[Description("Talkback BYTE-6 BIT-7")]
		SYS_VAR_TALKBACK_BYTE_6_BIT_7 = 1055,
		[Description("Talkback BYTE-7 BIT-0")]
		SYS_VAR_TALKBACK_BYTE_7_BIT_0 = 1056,
		[Description("Talkback BYTE-7 BIT-1")]
		SYS_VAR_TALKBACK_BYTE_7_BIT_1 = 1057,
		[Description("Talkback BYTE-7 BIT-2")]
		SYS_VAR_TALKBACK_BYTE_7_BIT_2 = 1058,
		[Description("Talkback BYTE-7 BIT-3")]
		SYS_VAR_TALKBACK_BYTE_7_BIT_3 = 1059,
		[Description("Talkback BYTE-7 BIT-4")]
		SYS_VAR_TALKBACK_BYTE_7_BIT_4 = 1060,
		[Description("Talkback BYTE-7 BIT-5")]
		SYS_VAR_TALKBACK_BYTE_7_BIT_5 = 1061,
		[Description("Talkback BYTE-7 BIT-6")]
		SYS_VAR_TALKBACK_BYTE_7_BIT_6 = 1062,
		[Description("Talkback BYTE-7 BIT-7")]
		SYS_VAR_TALKBACK_BYTE_7_BIT_7 = 1063,
		[Description("Talkback BYTE-8 BIT-0")]
		SYS_VAR_TALKBACK_BYTE_8_BIT_0 = 1064,
		[Description("Talkback BYTE-8 BIT-1")]
		SYS_VAR_TALKBACK_BYTE_8_BIT_1 = 1065,
		[Description("Talkback BYTE-8 BIT-2")]
		SYS_VAR_TALKBACK_BYTE_8_BIT_2 = 1066,
		[Description("Talkback BYTE-8 BIT-3")]
		SYS_VAR_TALKBACK_BYTE_8_BIT_3 = 1067,
		[Description("Talkback BYTE-8 BIT-4")]
		SYS_VAR_TALKBACK_BYTE_8_BIT_4 = 1068,
		[Description("Talkback BYTE-8 BIT-5")]
		SYS_VAR_TALKBACK_BYTE_8_BIT_5 = 1069,
		[Description("Talkback BYTE-8 BIT-6")]
		SYS_VAR_TALKBACK_BYTE_8_BIT_6 = 1070,
		[Description("Talkback BYTE-8 BIT-7")]
		SYS_VAR_TALKBACK_BYTE_8_BIT_7 = 1071,
		[Description("Talkback BYTE-9 BIT-0")]
		SYS_VAR_TALKBACK_BYTE_9_BIT_0 = 1072,
		[Description("Talkback BYTE-9 BIT-1")]
		SYS_VAR_TALKBACK_BYTE_9_BIT_1 = 1073,
		[Description("Talkback BYTE-9 BIT-2")]
		SYS_VAR_TALKBACK_BYTE_9_BIT_2 = 1074,
		[Description("Talkback BYTE-9 BIT-3")]
		SYS_VAR_TALKBACK_BYTE_9_BIT_3 = 1075,
		[Description("Talkback BYTE-9 BIT-4")]
		SYS_VAR_TALKBACK_BYTE_9_BIT_4 = 1076,
		[Description("Talkback BYTE-9 BIT-5")]
		SYS_VAR_TALKBACK_BYTE_9_BIT_5 = 1077,
		[Description("Talkback BYTE-9 BIT-6")]
		SYS_VAR_TALKBACK_BYTE_9_BIT_6 = 1078,
		[Description("Talkback BYTE-9 BIT-7")]
		SYS_VAR_TALKBACK_BYTE_9_BIT_7 = 1079,
		[Description("Talkback BYTE-10 BIT-0")]
		SYS_VAR_TALKBACK_BYTE_10_BIT_0 = 1080,
		[Description("Talkback BYTE-10 BIT-1")]
		SYS_VAR_TALKBACK_BYTE_10_BIT_1 = 1081,
		[Description("Talkback BYTE-10 BIT-2")]
		SYS_VAR_TALKBACK_BYTE_10_BIT_2 = 1082,
		[Description("Talkback BYTE-10 BIT-3")]
		SYS_VAR_TALKBACK_BYTE_10_BIT_3 = 1083,
		[Description("Talkback BYTE-10 BIT-4")]
		SYS_VAR_TALKBACK_BYTE_10_BIT_4 = 1084,
		[Description("Talkback BYTE-10 BIT-5")]
		SYS_VAR_TALKBACK_BYTE_10_BIT_5 = 1085,
		[Description("Talkback BYTE-10 BIT-6")]
		SYS_VAR_TALKBACK_BYTE_10_BIT_6 = 1086,
		[Description("Talkback BYTE-10 BIT-7")]
		SYS_VAR_TALKBACK_BYTE_10_BIT_7 = 1087,
		[Description("Talkback BYTE-11 BIT-0")]
		SYS_VAR_TALKBACK_BYTE_11_BIT_0 = 1088,
		[Description("Talkback BYTE-11 BIT-1")]
		SYS_VAR_TALKBACK_BYTE_11_BIT_1 = 1089,
		[Description("Talkback BYTE-11 BIT-2")]
		SYS_VAR_TALKBACK_BYTE_11_BIT_2 = 1090,
		[Description("Talkback BYTE-11 BIT-3")]
		SYS_VAR_TALKBACK_BYTE_11_BIT_3 = 1091,
		[Description("Talkback BYTE-11 BIT-4")]
		SYS_VAR_TALKBACK_BYTE_11_BIT_4 = 1092,
		[Description("Talkback BYTE-11 BIT-5")]
		SYS_VAR_TALKBACK_BYTE_11_BIT_5 = 1093,
		[Description("Talkback BYTE-11 BIT-6")]
		SYS_VAR_TALKBACK_BYTE_11_BIT_6 = 1094,
		[Description("Talkback BYTE-11 BIT-7")]
		SYS_VAR_TALKBACK_BYTE_11_BIT_7 = 1095,
		/// <summary>
		/// Byte members are 5000 + byte index for the same twelve bytes, so byte 10 is 5010; unlike
		/// the bit band, these step by one per byte.
		/// </summary>
		[Description("Talkback BYTE-0")]
		SYS_VAR_TALKBACK_BYTE_0 = 5000,
		[Description("Talkback BYTE-1")]
		SYS_VAR_TALKBACK_BYTE_1 = 5001,
		[Description("Talkback BYTE-2")]
		SYS_VAR_TALKBACK_BYTE_2 = 5002,
		[Description("Talkback BYTE-3")]
		SYS_VAR_TALKBACK_BYTE_3 = 5003,
		[Description("Talkback BYTE-4")]
		SYS_VAR_TALKBACK_BYTE_4 = 5004,
		[Description("Talkback BYTE-5")]
		SYS_VAR_TALKBACK_BYTE_5 = 5005,
		[Description("Talkback BYTE-6")]
		SYS_VAR_TALKBACK_BYTE_6 = 5006,
		[Description("Talkback BYTE-7")]
		SYS_VAR_TALKBACK_BYTE_7 = 5007,
		[Description("Talkback BYTE-8")]
		SYS_VAR_TALKBACK_BYTE_8 = 5008,
		[Description("Talkback BYTE-9")]
		SYS_VAR_TALKBACK_BYTE_9 = 5009,
		[Description("Talkback BYTE-10")]
		SYS_VAR_TALKBACK_BYTE_10 = 5010,
		[Description("Talkback BYTE-11")]
		SYS_VAR_TALKBACK_BYTE_11 = 5011,
		/// <summary>
		/// Word members are 5500 + index for indices 0 to 5, six in all.
		/// </summary>
		[Description("Talkback WORD-0")]
		SYS_VAR_TALKBACK_WORD_0 = 5500,
		[Description("Talkback WORD-1")]
		SYS_VAR_TALKBACK_WORD_1 = 5501,
		[Description("Talkback WORD-2")]
		SYS_VAR_TALKBACK_WORD_2 = 5502,
		[Description("Talkback WORD-3")]
		SYS_VAR_TALKBACK_WORD_3 = 5503,
		[Description("Talkback WORD-4")]
		SYS_VAR_TALKBACK_WORD_4 = 5504,
		[Description("Talkback WORD-5")]
		SYS_VAR_TALKBACK_WORD_5 = 5505,
		/// <summary>
		/// Double-word members are 5800 + index for indices 0 to 2; 5802 is the highest value in
		/// this enum.
		/// </summary>
		[Description("Talkback DWORD-0")]
		SYS_VAR_TALKBACK_DWORD_0 = 5800,
		[Description("Talkback DWORD-1")]
		SYS_VAR_TALKBACK_DWORD_1 = 5801,
		[Description("Talkback DWORD-2")]
		SYS_VAR_TALKBACK_DWORD_2 = 5802
	}
	/// <summary>
	/// Twenty distinct values, 0 to 20 without 12, under many spellings. For example, Text, Textbox
	/// and TextBoxReadOnly all equal TEXTBOX (1), so code holding the value 1 cannot tell which of
	/// these names was written.
	/// </summary>
	public enum ConfigControlType
	{
		NONE = 0,
		// In value order; within a value the canonical name stands where ToString/Enum.GetName land (see ConfigDeviceType).
		TextBox = TEXTBOX, Textbox = TEXTBOX, Text = TEXTBOX,
		TEXTBOX = 1,
		TextBoxReadOnly = TEXTBOX, Textbox_LOadCell = TEXTBOX,
		ComboBox = COMBOBOX, Combobox = COMBOBOX,
		COMBOBOX = 2,
		Combo = COMBOBOX, COMBO_BOX = COMBOBOX, ComboBox_WithEvents = COMBOBOX, DropDownList = COMBOBOX,
		TOGGLE = 3,
		Toggle = TOGGLE, ToggleButton = TOGGLE,
		CheckBox = CHECKBOX, Checkbox = CHECKBOX,
		CHECKBOX = 4,
		/// <summary>
		/// Hide and Switch are aliases of CHECKBOX (4), not separate kinds, so comparing against
		/// Hide also matches every check box.
		/// </summary>
		CheckBox_WithEvents = CHECKBOX, Hide = CHECKBOX, Switch = CHECKBOX,
		Textarea = RICHTEXTBOX,
		RICHTEXTBOX = 5,
		TextBoxButton = TEXTBOX_BUTTON,
		TEXTBOX_BUTTON = 6,
		/// <summary>
		/// From MULTI_FIELD on, each name has its own value; 12 is skipped, so IP is 13.
		/// </summary>
		MULTI_FIELD = 7,
		Bitmap = 8,
		Button = 9,
		CheckBoxList = 10,
		CheckedListBox = 11,
		IP = 13,
		Ip_Address = 14,
		ListBox = 15,
		MAC = 16,
		Numeric = 17,
		RadioButton = 18,
		RadioTextBtn = 19,
		Slider = 20
	}
	/// <summary>
	/// Values are in hex; 0x07 and 0x0B have no member, and 0x0F (MAC) is the highest.
	/// </summary>
	public enum ConfigDataType
	{
		NONE = 0x00,
		// In value order; within a value the canonical name stands where ToString/Enum.GetName land (see ConfigDeviceType).
		Bit = BIT, EnumBit = BIT,
		BIT = 0x01,
		/// <summary>
		/// Array and Enum are aliases of BIT (1), not separate kinds, so they compare equal to Bit
		/// and EnumBit.
		/// </summary>
		Array = BIT, Enum = BIT,
		Unsigned = UNSIGNED_NUMERIC, UInt = UNSIGNED_NUMERIC,
		UNSIGNED_NUMERIC = 0x02,
		UnsignedByte = UNSIGNED_NUMERIC, UnsignedShort = UNSIGNED_NUMERIC, Byte = UNSIGNED_NUMERIC,
		SInt = SIGNED_NUMERIC,
		SIGNED_NUMERIC = 0x03,
		Short = SIGNED_NUMERIC,
		Integer = NUMERIC, INTEGER = NUMERIC, INT = NUMERIC,
		NUMERIC = 0x04,
		Int = NUMERIC, Number = NUMERIC, PLAIN_INT = NUMERIC,
		ALPHA_NUMERIC = 0x05,
		/// <summary>
		/// Names such as String, Char and Byte are members reached as ConfigDataType.String;
		/// outside the enum the bare words still mean the System types.
		/// </summary>
		String = ALPHA_NUMERIC, AsciiArray = ALPHA_NUMERIC,
		Char = ALPHA_NUMERIC, Unicode = ALPHA_NUMERIC,
		HEX = 0x06,
		Hex = HEX, HexString = HEX,
		/// <summary>
		/// After HEX each name has its own value; BitProgramField through MAC take 0x08 to 0x0F,
		/// skipping 0x0B.
		/// </summary>
		BitProgramField = 0x08,
		Bool = 0x09,
		Checkbox = 0x0A,
		EnumType = 0x0C,
		Float = 0x0D,
		IpAddress = 0x0E,
		MAC = 0x0F
	}
}
