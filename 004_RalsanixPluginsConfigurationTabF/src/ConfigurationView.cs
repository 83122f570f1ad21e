using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ralsanix.PluginLoader;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Ralsanix.Common;
using Ralsanix.Device;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Microsoft.Win32;
using System.Configuration;
using System.Windows.Controls;
using System.Windows.Media;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using System.Resources;
using Binding = System.Windows.Data.Binding;
using UserControl = System.Windows.Controls.UserControl;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <inheritdoc cref="BaseUserControl" />
    /// <inheritdoc cref="ITabItemFeature" />
    /// <summary>
    ///     Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        /// <summary>
        /// Feature name
        /// </summary>
        private readonly string mName;

        /// <summary>
        /// Selected configuration device
        /// </summary>
        private IConfigurationDevice mDevice;

        /// <summary>
        /// Selected device characteristics
        /// </summary>
        private IDeviceChars iDevice;

        /// <summary>
        /// Resource manager for strings
        /// </summary>
        private readonly ResourceManager mResourceManager;

        /// <summary>
        /// Owning plugin
        /// </summary>
        private readonly ConfigurationPlugin mConfigurationPlugin;

        /// <summary>
        /// Byte length in bits
        /// </summary>
        private const uint BYTE_LENGTH = 8;

        /// <summary>
        /// Hex Address value
        /// </summary>
        private const string START_HEX_DATA_ADDRESS = "2000";

        /// <summary>
        /// Set1 hex address value
        /// </summary>
        private const string START_HEX_DATA_ADDRESS_SET1 = "2100";

        /// <summary>
        /// Directory Data size
        /// </summary>
        private const int DIR_DATA_SIZE = 512;

        /// <summary>
        /// config data max size
        /// </summary>
        private const int CONFIG_DATA_MAX_SIZE = 8192;

        /// <summary>
        /// Config set max
        /// </summary>
        private const int CONFIG_SET_MAX = 120;

        /// <summary>
        /// bit byte
        /// </summary>
        private const string BIT_BYTE_FF = "15";

        /// <summary>
        /// row width
        /// </summary>
        private const int ROW_WIDTH = 860;

        /// <summary>
        /// row text marking
        /// </summary>
        private const int ROW_TXT_MARGIN = 10;

        /// <summary>
        /// row combo box width
        /// </summary>
        private const int ROW_CMB_WIDTH = 132;

        /// <summary>
        /// row text box width value
        /// </summary>
        private const int ROW_TXT_WIDTH = 110;

        /// <summary>
        /// row text box label width
        /// </summary>
        private const int ROW_TXT_LBL_WIDTH = 180;

        /// <summary>
        /// check box width
        /// </summary>
        private const int ROW_CHK_WIDTH = 21;

        /// <summary>
        /// OCU No Of Switches
        /// </summary>
        private const int OCU_SWITCH_COUNT = 32;

        private const int OCU_DISPLAY_SWITCH_COUNT = 26;

        /// <summary>
        /// No Of Relay points
        /// </summary>
        private const int MCU_RELAY_COUNT = 24;

        /// <summary>
        /// No Of Display Relay points
        /// </summary>
        private const int MCU_DISPLAY_RELAY_COUNT = 20;

        private const int CBMCU_DISPLAY_RELAY_COUNT = 8;
        private const int XBMCU_DISPLAY_RELAY_COUNT = 6;


        /// <summary>
        /// default sub-address value
        /// </summary>
        private const string DEFAULT_SUB_ADDRESS = "0000";

        /// <summary>
        /// default conifg name
        /// </summary>
        private const string DEFAULT_CONFIG_NAME = "";

        /// <summary>
        /// default mac value
        /// </summary>
        private const string DEFAULT_MAC = "00:00:00:00:00:00";

        /// <summary>
        /// Radio type definitions
        /// 2.4GHz
        /// </summary>
        private const string TWO_POINT_FOUR_GHZ = "2400000000";

        /// <summary>
        /// MCU SubGHz Radio
        /// </summary>
        private const string OCU_MCU_SUBGHZ_RADIO = "A002";

        /// <summary>
        /// MCU 2.4GHz Radio
        /// </summary>
        private const string OCU_MCU_2_4_GHZ_RADIO = "A003";

        /// <summary>
        /// SubGHz Radio
        /// </summary>
        private const string ESP_OCU_SUBGHZ_RADIO = "A102";

        /// <summary>
        /// 2.4GHz Radio
        /// </summary>
        private const string ESP_OCU_2_4_GHZ_RADIO = "A103";

        private const string CBMCU_2_4_GHZ_RADIO = "A202";

        /// <summary>
        /// Auto Mac Ma Value
        /// </summary>
        private const string AUTO_MAC_MA = "0000";

        /// <summary>
        /// bin file filter
        /// </summary>
        private const string BIN_FILE_EXTENSION = "(*.BIN)|*.bin|";

        /// <summary>
        /// encrypted file filter
        /// </summary>
        private const string ENCRYPTED_FILE_EXTENSION = "(*.ENC) | *.enc";

        /// <summary>
        /// delete button image adress
        /// </summary>
        private const string DELETE_BUTTON_PATH = "/Images/delete.png";

        /// <summary>
        /// bool value as string
        /// </summary>
        private const string BOOL_TRUE_VALUE = "true";

        /// <summary>
        /// bool value as string
        /// </summary>
        private const string BOOL_FALSE_VALUE = "false";

        private bool reject = false;
        private bool callBack = false;
        private bool isLoad;
        private bool isBLEPairSupport;
        private Ralsanix.Common.Infrastructure.ProgressBar pgBar;
        private bool flgWrite;
        private string selectedCountry;
        private string selectedEdition;
        private string selectedRange;
        private string selectedLeftCompDtype;
        private string selectedRightCompDtype;
        private string selectedCenterCompDtype;
        private string selectedLeftCompSvar;
        private string selectedRightCompSvar;
        private string selectedCenterCompSvar;
        private bool load;
        private string currentConfigSelected;
        private bool read;
        private bool setDefault;
        private bool loadConfig;
        private static double ZoomConfig;
        private static bool handleProgType;
        private bool isOldStartResync;

        /// <summary>
        /// Stop Switch Version with legacy code
        /// </summary>
        private const string STOP_SWITCH_LEGACY_VERSION = "2.0.4E";

        /// <summary>
        /// OCU High Speed AB x version
        /// </summary>
        private const string OCU_HS_ABX_VERSION = "2.0.3B";

        private const string LATCH_LED_VERSION = "2.1.0";

        /// <summary>
        /// Mac Association With LED version
        /// </summary>
        private const string MAC_ASSOCIATION_VERSION = "2.0.3F";

        private const string OCU_AB_TIME_VERSION = "1.0.18";
        private const string OCU_MULTI_DELATCH_VERSION = "2.7.0";

        /// <summary>
        /// MA address version
        /// </summary>
        private const string MA_ADDRESS_VERSION = "2.0.4";

        private const string SAC_ADDRESS_VERSION = "2.4.0";

        /// <summary>
        /// CBMCU CANOPEN SELDELIN RADIO VERSION
        /// </summary>
        private const string CBMCU_CANOPEN_SELDELIN_RADIO_VERSION = "1.0.5";

        /// <summary>
        /// ocu start auto resync support 
        /// </summary>
        private const string OCU_START_RESYNC_RADIO_VERSION = "2.3.0";

        private const string CBMCU_SSR_SELDELIN_RADIO_VERSION = "1.2.1";

        private const string PB3_SSR_SELDELIN_RADIO_VERSION = "1.1.1";

        /// <summary>
        /// Telemetry ID
        /// </summary>
        private const uint TEL_MAP_ID = 4;

        /// <summary>
        /// Diversity ID
        /// </summary>
        private const uint DIVERSITY_ID = 5;

        /// <summary>
        /// ma mode id
        /// </summary>
        private const uint MA_MODE_ID = 14;

        /// <summary>
        /// TSP ID
        /// </summary>
        private const uint TSP_ID = 15;

        /// <summary>
        /// Safe-D ID
        /// </summary>
        private const uint SAFE_D_ID = 26;

        /// <summary>
        /// Proximity ID
        /// </summary>
        private const uint PROXIMITY_ID = 27;

        /// <summary>
        /// prox stop threshold id
        /// </summary>
        private const uint PROX_STOP_THRESHOLD_ID = 29;

        /// <summary>
        /// B - SAC ID
        /// </summary>
        private const uint BSAC2_ID = 30;

        private const uint SAC9_ID = 37;

        /// <summary>
        /// MAC mode ID
        /// </summary>
        private const uint MAC_MODE_ID = 70;

        /// <summary>
        /// SD Interlock ID
        /// </summary>
        private const uint SD_INTERLOCK_ID = 520;

        /// <summary>
        /// Sequential Interlock ID
        /// </summary>
        private const uint SEQ_INTERLOCK_ID = 525;

        /// <summary>
        /// speed feedback id
        /// </summary>
        private const uint SPEED_FEEDBACK_ID = 526;

        /// <summary>
        /// start resync id
        /// </summary>
        private const uint START_RESYNC_ID = 529;

        /// <summary>
        /// Channel Country ID
        /// </summary>
        private const uint COUNTRY_ID = 545;

        /// <summary>
        /// Channel edition ID
        /// </summary>
        private const uint EDITION_ID = 546;

        /// <summary>
        /// Channel range ID
        /// </summary>
        private const uint RANGE_ID = 547;

        /// <summary>
        /// Channel ID
        /// </summary>
        private const uint CHANNEL_ID = 548;

        /// <summary>
        /// PTX switch id
        /// </summary>
        private const uint PTX_SWITCH_ID = 587;

        /// <summary>
        /// PTX time id
        /// </summary>
        private const uint PTX_TIME_ID = 588;

        /// <summary>
        /// PTX id
        /// </summary>
        private const uint PTX_ID = 589;

        /// <summary>
        /// Stop Switch ID
        /// </summary>
        private const uint STOP_SWITCH_ID = 591;

        /// <summary>
        /// Program type id
        /// </summary>
        private const uint PROGRAM_TYPE_ID = 699;

        /// <summary>
        /// Power ON ID
        /// </summary>
        private const uint POWER_ON_ID = 701;

        /// <summary>
        /// Stop Switch Test ID
        /// </summary>
        private const uint STOP_SWITCH_TEST_ID = 706;

        /// <summary>
        /// REM Legacy code ID
        /// </summary>
        private const uint REM_LEGACY_CODE_ID = 707;

        /// <summary>
        /// Electrical switch selection Id
        /// </summary>
        private const uint ELEC_SW_SELECTION_ID = 713;

        /// <summary>
        /// Startup auto resync ID
        /// </summary>
        private const uint STARTUP_AUTO_RESYNC_ID = 708;

        /// <summary>
        /// Feedback transmit telegram length Id
        /// </summary>
        private const uint FEEDBACK_TEL_LENGTH_ID = 750;

        /// <summary>
        /// Notes Id
        /// </summary>
        private const uint NOTES_ID = 4040;

        private const uint FCFS_RELEASE_SWITCH_ID = 73;
        private const uint FCFS_TIMED_RELEASE_ID = 76;
        private const uint FCFS_RELEASE_TIMEOUT_ID = 77;

        /// <summary>
        /// Broadcast hex address value
        /// </summary>
        private const string BROADCAST_ADDRESS = "FF";

        private const long FCFS_MIN_ON_TIMEOUT = 1;
        private const long FCFS_MIN_OFF_TIMEOUT = 0;
        private const long FCFS_ON_TIMEOUT = 3600;
        private const long FCFS_OFF_TIMEOUT = 65535;

        /// <summary>
        /// start of dir
        /// </summary>
        private const string START_OF_DIR = "A967";

        /// <summary>
        /// Config format version
        /// </summary>
        private const string CONFIG_FORMAT_VERSION = "01";

        /// <summary>
        /// LUP table address
        /// </summary>
        private const string LUP_TBL_ADDRESS = "0000";

        /// <summary>
        /// start of config set
        /// </summary>
        private const string START_OF_CONFIG_SET = "0CB1";

        /// <summary>
        /// empty switch config
        /// </summary>
        private const string EMPTY_SWITCH_CONFIG = "01FF";

        /// <summary>
        /// LCD Config for MCU
        /// </summary>
        private const uint LCD_LEFT_COMP_CONFIG = 1001;

        /// <summary>
        /// LCD config for MCU
        /// </summary>
        private const uint LCD_RIGHT_COMP_CONFIG = 1002;

        /// <summary>
        /// LCD config for MCU
        /// </summary>
        private const uint LCD_CENTER_COMP_CONFIG = 1003;

        /// <summary>
        /// mac mode group id
        /// </summary>
        private const uint MAC_MODE_GROUP_ID = 110;

        /// <summary>
        /// MCU group ID
        /// </summary>
        private const uint MCU_GROUP_ID = 111;

        /// <summary>
        /// Tel Trasmit rate ID
        /// </summary>
        private const uint TEL_TRANSMIT_RATE_ID = 715;

        /// <summary>
        /// config name id
        /// </summary>
        private const uint CONFIG_NAME_ID = 720;

        /// <summary>
        /// power off id
        /// </summary>
        private const uint POWER_OFF_ID = 704;

        private const string UNDERSCORE = "_";
        private const uint ZERO_VALUE = 0;
        // Resource keys, each equal to its own name
        private const string CTRL_VALUE = nameof(CTRL_VALUE), CTRL_BORDER = nameof(CTRL_BORDER), CTRL_SWITCH = nameof(CTRL_SWITCH),
            CTRL_BUTTON = nameof(CTRL_BUTTON), CTRL_CB_KEY = nameof(CTRL_CB_KEY), CTRL_DESCRIPTION = nameof(CTRL_DESCRIPTION),
            CTRL_DIGIT_VALUE = nameof(CTRL_DIGIT_VALUE), CTRL_HEX_VALUE = nameof(CTRL_HEX_VALUE), CTRL_KEY = nameof(CTRL_KEY),
            CTRL_MEASURE = nameof(CTRL_MEASURE), WRAP_INITIAL = nameof(WRAP_INITIAL), TAB_LCD_STATUS = nameof(TAB_LCD_STATUS),
            PARAM_HEX_RANGE = nameof(PARAM_HEX_RANGE), HEADER_ADDRESS_MODE = nameof(HEADER_ADDRESS_MODE);

        /// <summary>
        /// JOY stick config id
        /// </summary>
        private const uint JOYSTICK_ID = 850;

        /// <summary>
        /// Bluetooth Pair Key Id
        /// </summary>
        private const uint BLUETOOTH_PAIR_KEY = 11;

        /// <summary>
        /// Bluetooth Key Pair Length
        /// </summary>
        private const uint BLUETOOTH_PAIR_KEY_LENGTH = 6;

        /// <summary>
        /// Association Mac Key Id
        /// </summary>
        private const uint ASSOCIATION_KEY_ID = 74;

        private int prevPowerOffIndex;
        private bool prevRapidStopState = false;
        private BootTable radioBl;

        private string _loadSaveFileName;
        private bool _allowOperation;
        private bool _allowSaveConfig;
        private bool _allowExporttxtConfig;
        private bool _readAllow;
        private bool _writeAllow;
        private bool _dTypeVisible;
        private bool _mCUVisible;
        private bool _pushBtnChecked;
        private List<ConfigFieldsItem> _fieldList;
        private bool telegramValidationFailed;

        private bool isConfigSet = true;

        public string LoadSaveFileName
        {
            get
            {
                return _loadSaveFileName;
            }

            set
            {
                _loadSaveFileName = value;
                // This setter notifies on every assignment, even when the value is unchanged,
                // unlike the other properties.
                NotifyPropertyChange(nameof(LoadSaveFileName));
            }
        }

        /// <summary>
        /// Enable or Disable Operation
        /// </summary>
        public bool AllowOperation
        {
            get { return _allowOperation; }
            set
            {
                // Returning early when the value is unchanged avoids raising PropertyChanged, and
                // any work bound to it, again.
                if (value == _allowOperation)
                    return;
                _allowOperation = value;
                NotifyPropertyChange(nameof(AllowOperation));
            }
        }

        /// <summary>
        /// Whether saving the config is allowed
        /// </summary>
        public bool AllowSaveConfig
        {
            get { return _allowSaveConfig; }
            set
            {
                if (value == _allowSaveConfig)
                    return;

                _allowSaveConfig = value;
                NotifyPropertyChange(nameof(AllowSaveConfig));
            }
        }

        /// <summary>
        /// Whether exporting the config is allowed
        /// </summary>
        public bool AllowExportConfig
        {
            get { return _allowExporttxtConfig; }
            set
            {
                if (value == _allowExporttxtConfig)
                    return;

                _allowExporttxtConfig = value;
                NotifyPropertyChange(nameof(AllowExportConfig));
            }
        }

        /// <summary>
        /// Whether the host supports read configuration
        /// </summary>
        public bool ReadAllow
        {
            get { return _readAllow; }
            set
            {
                if (value == _readAllow)
                    return;
                _readAllow = value;
                NotifyPropertyChange(nameof(ReadAllow));
            }
        }

        /// <summary>
        /// Whether the host supports write configuration
        /// </summary>
        public bool WriteAllow
        {
            get { return _writeAllow; }
            set
            {
                if (value == _writeAllow)
                    return;
                _writeAllow = value;
                NotifyPropertyChange(nameof(WriteAllow));
            }
        }

        /// <summary>
        /// Whether D-Type Selection control is visible
        /// </summary>
        public bool DTypeVisible
        {
            get { return _dTypeVisible; }
            set
            {
                if (value == _dTypeVisible)
                    return;
                _dTypeVisible = value;
                NotifyPropertyChange(nameof(DTypeVisible));
            }
        }

        /// <summary>
        /// Whether MCU settings are visible
        /// </summary>
        public bool McuVisible
        {
            get { return _mCUVisible; }
            set
            {
                if (value == _mCUVisible)
                    return;
                _mCUVisible = value;
                NotifyPropertyChange(nameof(McuVisible));
            }
        }

        /// <summary>
        /// Is MCU Push Button checked
        /// </summary>
        public bool PushBtnChecked
        {
            get { return _pushBtnChecked; }
            set
            {
                if (value == _pushBtnChecked)
                    return;
                _pushBtnChecked = value;
                NotifyPropertyChange(nameof(PushBtnChecked));
            }
        }

        /// <summary>
        /// Configure screen configuration field list
        /// </summary>
        public List<ConfigFieldsItem> FieldList
        {
            get
            {
                //if Tab is visible, save the configparam
                CheckForWriteAndSave();

                if (mDevice == null)
                    WriteAllow = false;

                return _fieldList;
            }
            set
            {
                if (value == _fieldList)
                    return;
                _fieldList = value;
                NotifyPropertyChange(nameof(FieldList));
            }
        }

        /// <summary>
        /// Configuration set number combo box configuration source
        /// </summary>
        public List<string> ConfigSetList
        {
            get
            {
                var configSetList = new List<string>();
                // If ConfigSetMaxIndex is missing from app settings, ToString throws a
                // NullReferenceException. If the value is not a number, TryParse leaves it at 0
                // and the list is empty.
                int.TryParse(ConfigurationManager.AppSettings["ConfigSetMaxIndex"].ToString(), out var configSetMax);

                // Numbering starts at 1, so the entries shown are "<TEXT_CONFIG_SET>_1" up to the
                // configured maximum.
                for (int index = 1; index <= configSetMax; index++)
                {
                    configSetList.Add(
                        $"{mResourceManager.GetString("TEXT_CONFIG_SET")}_{index}");
                }
                return configSetList;
            }
        }

        /// <summary>
        /// Device Type combo Box datasource
        /// </summary>
        public List<string> DeviceTypeList
        {
            get
            {
                List<string> list = new List<string>();

                foreach (ConfigDeviceType val in Enum.GetValues(typeof(ConfigDeviceType)).Cast<ConfigDeviceType>().Distinct())
                {
                    // None, Default and Pb3 are never offered as choices, so the list positions do
                    // not match the enum values; map by description, not by index.
                    if (val == ConfigDeviceType.None || val == ConfigDeviceType.Default || val == ConfigDeviceType.Pb3)
                    {
                        continue;
                    }
                    list.Add(val.GetDescription());
                }

                return list;
            }
        }

        /// <summary>
        /// System variable list for LCD component types
        /// </summary>
        private ObservableCollection<SystemVariableMap> _systemVariableLeftList = new ObservableCollection<SystemVariableMap>();
        private ObservableCollection<SystemVariableMap> SystemVariableLeftList
        {
            get { return _systemVariableLeftList; }
            set
            {
                if (value == _systemVariableLeftList)
                    return;

                _systemVariableLeftList = value;

                NotifyPropertyChange(nameof(SystemVariableLeftList));
            }
        }

        /// <summary>
        /// LCD Data-Type combo box datasource
        /// </summary>
        private ObservableCollection<LcdDataTypeMap> _lcdDataTypeLeftList = new ObservableCollection<LcdDataTypeMap>();
        private ObservableCollection<LcdDataTypeMap> LcdDataTypeLeftList
        {
            get { return _lcdDataTypeLeftList; }
            set
            {
                if (value == _lcdDataTypeLeftList)
                    return;

                _lcdDataTypeLeftList = value;

                NotifyPropertyChange(nameof(LcdDataTypeLeftList));
            }
        }

        /// <summary>
        /// System variable list for LCD component types
        /// </summary>
        private ObservableCollection<SystemVariableMap> _systemVariableCenterList = new ObservableCollection<SystemVariableMap>();
        private ObservableCollection<SystemVariableMap> SystemVariableCenterList
        {
            get { return _systemVariableCenterList; }
            set
            {
                if (value == _systemVariableCenterList)
                    return;

                _systemVariableCenterList = value;

                NotifyPropertyChange(nameof(SystemVariableCenterList));
            }
        }

        /// <summary>
        /// LCD Data-Type combo box datasource
        /// </summary>
        private ObservableCollection<LcdDataTypeMap> _lcdDataTypeCenterList = new ObservableCollection<LcdDataTypeMap>();
        private ObservableCollection<LcdDataTypeMap> LcdDataTypeCenterList
        {
            get { return _lcdDataTypeCenterList; }
            set
            {
                if (value == _lcdDataTypeCenterList)
                    return;
                _lcdDataTypeCenterList = value;
                NotifyPropertyChange(nameof(LcdDataTypeCenterList));
            }
        }

        /// <summary>
        /// System variable list for LCD component types
        /// </summary>
        private ObservableCollection<SystemVariableMap> _systemVariableRightList = new ObservableCollection<SystemVariableMap>();
        private ObservableCollection<SystemVariableMap> SystemVariableRightList
        {
            get { return _systemVariableRightList; }
            set
            {
                if (value == _systemVariableRightList)
                    return;

                _systemVariableRightList = value;

                NotifyPropertyChange(nameof(SystemVariableRightList));
            }
        }

        /// <summary>
        /// LCD Data-Type combo box datasource
        /// </summary>
        private ObservableCollection<LcdDataTypeMap> _lcdDataTypeRightList = new ObservableCollection<LcdDataTypeMap>();
        private ObservableCollection<LcdDataTypeMap> LcdDataTypeRightList
        {
            get { return _lcdDataTypeRightList; }
            set
            {
                if (value == _lcdDataTypeRightList)
                    return;

                _lcdDataTypeRightList = value;

                NotifyPropertyChange(nameof(LcdDataTypeRightList));
            }
        }

        /// <summary>
        /// Battery option combo box datasource
        /// </summary>
        private ObservableCollection<BatteryOption> _batteryOptionList = new ObservableCollection<BatteryOption>();
        private ObservableCollection<BatteryOption> BatteryOptionList
        {
            get { return _batteryOptionList; }
            set
            {
                if (value == _batteryOptionList)
                    return;

                _batteryOptionList = value;

                NotifyPropertyChange(nameof(BatteryOptionList));
            }
        }

        /// <summary>
        /// Country combo box datasource
        /// </summary>
        private ObservableCollection<ChannelCommonStruct> _countryList = new ObservableCollection<ChannelCommonStruct>();
        private ObservableCollection<ChannelCommonStruct> CountryList
        {
            get { return _countryList; }
            set
            {
                if (value == _countryList)
                    return;

                _countryList = value;

                NotifyPropertyChange(nameof(CountryList));
            }
        }

        /// <summary>
        /// Edition Combo box datasource
        /// </summary>
        private ObservableCollection<ChannelCommonStruct> _editionList = new ObservableCollection<ChannelCommonStruct>();
        public ObservableCollection<ChannelCommonStruct> EditionList
        {
            get { return _editionList; }
            set
            {
                if (value == _editionList)
                    return;

                _editionList = value;

                NotifyPropertyChange(nameof(EditionList));
            }
        }

        /// <summary>
        /// Channel range combo box datasource
        /// </summary>
        private ObservableCollection<ChannelCommonStruct> _rangeList = new ObservableCollection<ChannelCommonStruct>();
        private ObservableCollection<ChannelCommonStruct> RangeList
        {
            get { return _rangeList; }
            set
            {
                if (value == _rangeList)
                    return;

                _rangeList = value;

                NotifyPropertyChange(nameof(RangeList));
            }
        }

        /// <summary>
        /// This matches a slash, a plus sign, a space or a hyphen.
        /// </summary>
        private readonly Regex pattern = new Regex("[/+ -]");
        private Dictionary<string, string> delatchSwitch = new Dictionary<string, string>();
        private bool loadBase = true;
        private bool saveConfigLicense = true;
        private bool exportConfigLicense = true;
        private bool createTree = true;

        /// <summary>
        /// Original Device CRC before saving the config
        /// </summary>
        private string seldelinCrcDevice = string.Empty;
        /// <summary>
        /// SELDELIN Device CRC on screen load
        /// </summary>
        private string seldelinCrc = string.Empty;
        private string frequencyChannelComment = string.Empty;
        private string oldKeyPair = string.Empty;

        public ConfigurationView(ConfigurationPlugin configurationPlugin, ResourceManager resourceManager)
        {
            mResourceManager = resourceManager;
            mName = mResourceManager.GetString("CONFIGURATION_FEATURE_NAME");
            // The tab item is created before InitializeComponent and holds this control as its
            // content; it is selected as soon as it is created.
            TabFeatureItem = new TabItem { Header = mName, Content = this, IsSelected = true };
            mConfigurationPlugin = configurationPlugin;
            InitializeComponent();

            tabConfigParam.SelectionChanged += (s, e) =>
            {
                // re-ensure read-only CONFIG NAME stays disabled
                if (mConfigReadFromDevice)
                {
                    ConfigNameEnabled(false);
                }
            };

            DataContext = this;
            // The selected device is read twice with different casts. Either field can be null
            // when the device does not implement that interface, and only mDevice decides the
            // push-feature setup and whether MCU settings are visible.
            mDevice = mConfigurationPlugin.PluginHost.GiveSelectedDevice() as IConfigurationDevice;
            iDevice = mConfigurationPlugin.PluginHost.GiveSelectedDevice() as IDeviceChars;
            if (mDevice != null)
            {
                PushFeatureEnableDisable();
            }
            else
            {
                McuVisible = false;
            }

            LoadSaveFileName = mResourceManager.GetString("NEW_CONFIG_FILE");
            flgWrite = false;

            // ZoomConfig is static, so a zoom level set in one instance of this view carries over
            // to every later instance in the same process; zero means no zoom has been stored yet,
            // and only then is the screen-size scale used.
            if (ZoomConfig != 0)
            {
                // Reuses the panel's existing ScaleTransform when one is set and creates one only
                // when it is missing, so ZoomConfig is always applied to a ScaleTransform.
                var transform = mainPanel.LayoutTransform as ScaleTransform;
                if (transform == null)
                {
                    transform = new ScaleTransform(1.0, 1.0);
                    mainPanel.LayoutTransform = transform;
                }
                // Clears any running animation on both scale axes first, because an animated value
                // would override the plain ScaleX and ScaleY assignments below.
                if (transform.HasAnimatedProperties)
                {
                    transform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                    transform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                }
                transform.ScaleX = ZoomConfig;
                transform.ScaleY = ZoomConfig;
            }
            else
            {
                int width = (int)System.Windows.SystemParameters.PrimaryScreenWidth;
                int Height = (int)System.Windows.SystemParameters.PrimaryScreenHeight;
                // Scales relative to a 1920x1080 reference, so the panel keeps its proportions on
                // other screens; for example a 1280x720 screen gives 0.667 on both axes, and
                // 2560x1440 gives 1.333. Each axis is scaled separately, so a screen with a
                // different aspect ratio stretches the panel unevenly.
                var transform = new ScaleTransform(width / 1920.0, Height / 1080.0);
                mainPanel.LayoutTransform = transform;
            }
            
            mainPanel.HorizontalAlignment = HorizontalAlignment.Center;
            mainPanel.VerticalAlignment = VerticalAlignment.Center;
        }
        #region Configuration Tab properties

        public TabItem TabFeatureItem { get; }

        public void SelectedDeviceChanged()
        {
            IsEnabled = true;
            if (mDevice == null)
            {
                DTypeVisible = true;
                ReadAllow = false;
                WriteAllow = false;
            }
            else
            {
                DTypeVisible = false;
                ReadAllow = true;
                // Writing needs both permission to operate and flgWrite, which the constructor
                // sets to false, so writing stays off until something sets flgWrite again.
                WriteAllow = AllowOperation && flgWrite;
            }

            // The licence key is built from the save button's displayed content plus the feature
            // name, so changing the button text or its localization changes which licence is
            // checked. The flag is only ever cleared here and never set back to true.
            if (!GeneralMethods.LicenseFeatures.Contains($"{btnSaveConfig.Content} {mResourceManager.GetString("CONFIGURATION_FEATURE_NAME")}"))
            {
                saveConfigLicense = false;
            }
        }

        #endregion

        public bool CanProcess(RalsanixDevice ralsanixDevice)
        {
            return true;
        }

        #region MainPanel Events

        /// <summary>
        /// Handled the zoom in out for config tab
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void MainPanel_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel and keyboard zoom react only while Ctrl is held; if Ctrl is not pressed, the
            // wheel event goes on to normal scrolling.
            if (e.Delta > 0)
            {
                // Making sure ctrl key is pressed while scrolling
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ZoomInOut(true);
                }
            }
            else if (e.Delta < 0)
            {
                // Making sure ctrl key is pressed while scrolling
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ZoomInOut(false);
                }
            }
        }

        /// <summary>
        /// Handled zoom in out for config tab
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void MainPanel_KeyDown(object sender, KeyEventArgs e)
        {
            // Both the main keyboard keys and the numeric keypad plus and minus keys zoom.
            if (e.Key == Key.OemPlus || e.Key == Key.Add)
            {
                // Making sure ctrl key is pressed while the Zoom in key is pressed
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ZoomInOut(true);
                }
            }
            else if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
            {
                // Making sure ctrl key is pressed while the Zoom Out key is pressed
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ZoomInOut(false);
                }
            }
        }

        /// <summary>
        /// Scrolls the file path to its end and enables the config name for new files
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void Txt_FilePath_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Scrolls roughly to the end of the path by assuming about 5 pixels per character, so
            // the file name at the end stays visible; a 40-character path scrolls to offset 200.
            txt_FilePath.ScrollToHorizontalOffset(txt_FilePath.Text.Count() * 5);
            // The config name can be edited only while the file name is still the "new file"
            // placeholder, so a loaded file keeps its stored name.
            ConfigNameEnabled(LoadSaveFileName.Equals(mResourceManager.GetString("NEW_CONFIG_FILE")));
        }

        /// <summary>
        /// Enables or disables the config name text box
        /// </summary>
        private void ConfigNameEnabled(bool enabled)
        {
            try
            {
                // hidden config name in FieldList enumerations
                var cfg = FieldList?.FirstOrDefault(x => x.Id == CONFIG_NAME_ID);
                if (cfg != null)
                {
                    // find the TextBox by its x:Name
                    TextBox txtBx = (TextBox)this.FindName(
                            $"{mResourceManager.GetString("CTRL_VALUE")}{CONFIG_NAME_ID}");
                    if (txtBx != null)
                    {
                        txtBx.IsEnabled = enabled;
                    }
                }
            }
            catch { /* no-op */ }
        }

        /// <summary>
        /// Scrollviewer resize changed
        /// </summary>
        /// <param name="sender">Scrollviewer resize changed event sender</param>
        /// <param name="e">Scrollviewer resize changed event arguments</param>
        private void Scrollviewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                grdConfig.Focus();
                //Zoom-out according to the window size
                if (Ralsanix.Common.ConfigGeneralMethods.initialLoad == null && Application.Current.MainWindow.WindowState == WindowState.Maximized
                    && (scrollviewer.DesiredSize.Height == scrollviewer.ActualHeight || scrollviewer.DesiredSize.Width == scrollviewer.ActualWidth))
                {
                    Ralsanix.Common.ConfigGeneralMethods.SetInitialLoad(true);
                }
                else if (Ralsanix.Common.ConfigGeneralMethods.initialLoad == true)
                {
                    if (scrollviewer.ActualHeight <= scrollviewer.ViewportHeight && scrollviewer.ActualWidth <= scrollviewer.ViewportWidth)
                    {
                        ZoomInOut(false);
                    }
                    else
                    {
                        Ralsanix.Common.ConfigGeneralMethods.SetInitialLoad(false);
                    }
                }
                
                //Zoom-in according to the window size
                scrollviewer.Height = Application.Current.MainWindow.ActualHeight / Application.Current.MainWindow.MaxHeight * scrollviewer.MaxHeight;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shifting the scrollview left or right if shift key is pressed along with mouse wheel
        /// </summary>
        /// <param name="sender">Scrollviewer event sender</param>
        /// <param name="e">Scrollviewer event arguments</param>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // With Shift held, the wheel scrolls sideways: scrolling up moves left, and
                // scrolling down or a zero delta moves right. The event is not marked handled, so
                // vertical scrolling may also happen.
                if (e.Delta > 0)
                {
                    scrollviewer.LineLeft();
                }
                else
                {
                    scrollviewer.LineRight();
                }
            }
        }
        #endregion

        #region Configuration tab events

        /// <summary>
        /// Load the config details on user control load for configuration tab
        /// </summary>
        /// <param name="sender">user control load event sender</param>
        /// <param name="e">user control load event sender</param>
        private void BaseUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            FillLedLatchOption();
            if (loadBase)
            {
                // The flag is cleared before any loading starts, so the full load runs only on the
                // first Loaded event. Later Loaded events, for example when the tab is shown
                // again, only refill the LED latch options and may zoom out.
                loadBase = false;
                // With no device and the Default device type there is nothing to load, so the
                // initial configuration is set, the first device type is chosen and the method
                // returns early. In that case nothing is logged and no automatic zoom-out runs.
                if (mDevice == null && GeneralMethods.DeviceType == ConfigDeviceType.Default)
                {
                    SetInitialConfig();
                    cmb_DeviceType.SelectedIndex = 0;
                    return;
                }

                load = true;
                var logLevel = EnumLogLevel.Information;
                var message = string.Empty;

                if (mDevice != null)
                {
                    // The device is cast to RalsanixDevice for its name and serial number, so any
                    // IConfigurationDevice that is not a RalsanixDevice throws here, before the
                    // try block starts.
                    message = $"{((RalsanixDevice)mDevice).Name} {((RalsanixDevice)mDevice).SerialNumber};";
                }

                message += $"{mResourceManager.GetString("MSG_LOAD_CONFIG")};";

                try
                {
                    GeneralMethods.CursorAnimation(CursorState.Wait);
                    bool Isload = false;
                    // With a device attached and no configuration sets loaded yet, the sets are
                    // reset to the Default type; otherwise the parameters are loaded. Both paths
                    // report success as a bool.
                    if (mDevice != null && ConfigGeneralMethods.ConfigParamSet.Count == 0)
                    {
                        Isload = CleanConfigSets(ConfigDeviceType.Default);
                    }
                    else
                    {
                        Isload = LoadConfigParam(false);
                    }
                    
                    // AddTabItems runs only when the load succeeded, because the &&
                    // short-circuits. The success path saves straight away through BtnSave_Click
                    // with null sender and arguments, so that handler must accept nulls.
                    if (Isload && AddTabItems())
                    {
                        SelectDeviceType(sender);
                        AddNotesToScreen();
                        message += mResourceManager.GetString("SUCCESS");
                        logLevel = EnumLogLevel.Information;
                        BtnSave_Click(null, null);
                    }
                    else
                    {
                        message += mResourceManager.GetString("FAILED");
                        logLevel = EnumLogLevel.Error;
                    }


                }
                catch (Exception ex)
                {
                    message += mResourceManager.GetString("FAILED");
                    logLevel = EnumLogLevel.Error;
                    mConfigurationPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
                }
                finally
                {
                    // The finally block clears the load flag, writes the one summary log entry and
                    // restores the cursor on every path, even after an exception. The exception
                    // itself is logged separately above it.
                    load = false;
                    mConfigurationPlugin.Result(logLevel, message);
                    GeneralMethods.CursorAnimation(CursorState.Normal);
                }
            }
            // This runs on every Loaded event, including the early-return-free repeat loads, so
            // the view zooms out one step each time while the shared initial-load state is true.
            if (Ralsanix.Common.ConfigGeneralMethods.initialLoad == true)
            {
                ZoomInOut(false);
            }
        }
        #endregion
    }
}
