using System.ComponentModel;

namespace Ralsanix.Common.Infrastructure
{
	/// <summary>
	/// The numeric values are given explicitly, so each member keeps its number even if members are
	/// reordered in the source.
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
	/// Zero is the unset value, matching the UNUSED member of FirmwareType.
	/// </summary>
	public enum FirmwarePart
	{
		UNUSED = 0x0,
		APPLICATION = 0x1,
		BOOTLOADER = 0x2
	}

	public enum CusorState { Arrow, Busy }
	/// <summary>
	/// The explicit values keep each state's number fixed regardless of member order.
	/// </summary>
	public enum PAIR_INIT_STATE
	{
		NOT_READY = 0,
		READY	  = 1,
		FAIL	  = 2
	}

	/// <summary>
	/// The Description texts are the labels shown for each device type. The numbers run 0 to 11
	/// without gaps, and NONE and ALL are not real devices.
	/// </summary>
	public enum ConfigDeviceType
	{
		[Description("None")]
		NONE        = 0,
		[Description("All")]
		ALL = 1,
		[Description("OCU")]
		OCU = 2,
		[Description("EOCU")]
		EOCU = 3,
		[Description("MCU")]
		MCU = 4,
		[Description("XBMCU Profinet")]
		XBMCU_PROFINET = 5,
		[Description("CBMCU CANopen")]
		CBMCU_CANOPEN = 6,
		[Description("CBMCU J1939")]
		CBMCU_J1939 = 7,
		[Description("PumpBoss3 CANopen")]
		PUMPBOSS3_CANOPEN = 8,
		[Description("PumpBoss3 J1939")]
		PUMPBOSS3_J1939 = 9,
		[Description("SRC OCU")]
		SRC_OCU = 10,
		[Description("XBMCU Ethernet/IP")]
		XBMCU_ETHERNET_IP = 11
	}
	/// <summary>
	/// The numbers do not follow the declaration order: INT32 is 0 and NONE is 8. Code or data that
	/// stores these numbers depends on the explicit values, not on member position.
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
	/// Talkback variables are numbered in blocks. Single bits are 1000 + byte * 8 + bit, so byte 2
	/// bit 3 is 1000 + 16 + 3 = 1019, and byte 11 bit 7 is the last, 1095. Whole bytes are 5000 +
	/// byte (0 to 11), words are 5500 + n (0 to 5), and double words are 5800 + n (0 to 2).
	/// </summary>
	public enum ConfigSysVar
	{
		[Description("None")]
		NONE = 0,
		/// <summary>
		/// Bit entries for one byte are eight consecutive numbers starting at 1000 + byte * 8.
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
		/// Byte entries start a new block at 5000, so their numbers cannot collide with the bit
		/// block, which ends at 1095.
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
		/// Six words cover the twelve talkback bytes two at a time.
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
		/// Three double words cover the twelve talkback bytes four at a time.
		/// </summary>
		[Description("Talkback DWORD-0")]
		SYS_VAR_TALKBACK_DWORD_0 = 5800,
		[Description("Talkback DWORD-1")]
		SYS_VAR_TALKBACK_DWORD_1 = 5801,
		[Description("Talkback DWORD-2")]
		SYS_VAR_TALKBACK_DWORD_2 = 5802
	}
	/// <summary>
	/// Only NONE has an explicit value; the others count up from it. Inserting a member shifts the
	/// numbers of every member after it.
	/// </summary>
	public enum ConfigControlType
	{
		NONE = 0,
		TEXTBOX,
		COMBOBOX,
		TOGGLE,
		CHECKBOX,
		RICHTEXTBOX,
		TEXTBOX_BUTTON,
		MULTI_FIELD
	}
	/// <summary>
	/// Zero means no data type. The other kinds have fixed values from 1 to 6.
	/// </summary>
	public enum ConfigDataType
	{
		NONE = 0x00,
		BIT = 0x01,
		UNSIGNED_NUMERIC = 0x02,
		SIGNED_NUMERIC = 0x03,
		NUMERIC = 0x04,
		ALPHA_NUMERIC = 0x05,
		HEX = 0x06
	}
}
