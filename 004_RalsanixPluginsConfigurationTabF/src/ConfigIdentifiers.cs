using System.Windows;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Config field ids under the names some pieces use; the values are those of the same fields
    /// in ConfigFields.xml.
    /// </summary>
    public enum ConfigState2011 : uint
    {
        /// <summary>
        /// RfFrequency shares the value 2 with DataIdentifiers.Frequency, and StopSwitch shares 705
        /// with ConfigConstants.MODE_CONFIGURATION.
        /// </summary>
        ChannelOrTxFrequency = 0,
        RfFrequency = 2,
        RfCountry = 545,
        RfChannel = 548,
        StopSwitch = 705
    }

    public enum ConfigurationID : uint
    {
        TxCycle = 15,
        TimeQuanta = 16,
        PriorityDelay = 17,
        FreqHoppingDelay = 528,
        ConfigSignature = 720
    }

    /// <summary>
    /// PrepareConfigHex compares ids such as 590, 592, 600, 602, 610 and 705 as literals, so
    /// changing a value here does not change that code.
    /// </summary>
    public enum ConfigConstants : uint
    {
        CAN_DEVICE_SWITCH = 580,
        GLOBAL_FLAGS = 590,
        CAN_DEVICE_BANK = 592,
        CONTROL_OUTPUT = 600,
        INPUT_PRGM_DEVICE_COUNT = 602,
        INPUT_CAN_DEVICE_COUNT = 610,
        MODE_CONFIGURATION = 705
    }

    public enum DataIdentifiers : uint
    {
        Frequency = 2,
        Power = 9
    }

    public enum ConfigParam : uint
    {
        /// <summary>
        /// PrepareConfigHex writes the children of field 543 as pairs of output entries.
        /// </summary>
        AddressBitsAB = 543
    }

    public enum BsacConfigParam : uint
    {
        GetTmac = 19
    }

    public enum TmacConfigParam : uint
    {
        SpeedFeedbackSruModeControl = 50
    }

    /// <summary>
    /// Device id of the radio, passed to the device calls.
    /// </summary>
    public static class EnumComm
    {
        public const int Sci = 3;
    }

    /// <summary>
    /// Resource keys, each equal to its own name.
    /// </summary>
    public static class ResKey
    {
        /// <summary>
        /// Each key equals its own name through nameof, so renaming a constant also changes the
        /// resource key it looks up.
        /// </summary>
        public const string CTRL_BUTTON = nameof(CTRL_BUTTON);
        public const string CTRL_DESCRIPTION = nameof(CTRL_DESCRIPTION);
        public const string CTRL_HEX_VALUE = nameof(CTRL_HEX_VALUE);
        public const string CTRL_KEY = nameof(CTRL_KEY);
        public const string CTRL_VALUE = nameof(CTRL_VALUE);
        public const string LBL_CHANNEL_RANGE_HEX = nameof(LBL_CHANNEL_RANGE_HEX);
        public const string OPTION_0F_MODE = nameof(OPTION_0F_MODE);
        public const string OPTION_AUTO = nameof(OPTION_AUTO);
        public const string OPTION_BRIDGE_DEVICE_MODE = nameof(OPTION_BRIDGE_DEVICE_MODE);
        public const string OPTION_CONTROLLER_MODE = nameof(OPTION_CONTROLLER_MODE);
        public const string OPTION_FCFS_DELAYED = nameof(OPTION_FCFS_DELAYED);
        public const string OPTION_FCFS_OFF = nameof(OPTION_FCFS_OFF);
        public const string OPTION_LEGACY_MODE = nameof(OPTION_LEGACY_MODE);
        public const string OPTION_MANUAL_ENTRY = nameof(OPTION_MANUAL_ENTRY);
        public const string OPTION_PROXIMITY_STOP = nameof(OPTION_PROXIMITY_STOP);
        public const string OPTION_STANDARD_MODE = nameof(OPTION_STANDARD_MODE);
        public const string OP_MODE_OPTION_STANDARD_IR = nameof(OP_MODE_OPTION_STANDARD_IR);
        public const string TOOLTIP_DEFAULT_FREQUENCY_DESC = nameof(TOOLTIP_DEFAULT_FREQUENCY_DESC);
        public const string TT_PARAM_RANGE = nameof(TT_PARAM_RANGE);
        public const string WRNMSG_TELEGRAM_RANGE_0 = nameof(WRNMSG_TELEGRAM_RANGE_0);
        public const string WRNMSG_TELEGRAM_RANGE_1 = nameof(WRNMSG_TELEGRAM_RANGE_1);
    }

    /// <summary>
    /// A field's Visible is only ever Visible or Collapsed; these names mean the hidden state.
    /// </summary>
    public static class enumFieldVisible
    {
        /// <summary>
        /// Collapsed frees the layout space, unlike Visibility.Hidden. All three classes below map
        /// their name to Collapsed.
        /// </summary>
        public const Visibility Hidden = Visibility.Collapsed;
    }

    public static class EnumControlVisibilityStatus
    {
        public const Visibility Collapsed = Visibility.Collapsed;
    }

    public static class GenericBool
    {
        public const Visibility False = Visibility.Collapsed;
    }
}
