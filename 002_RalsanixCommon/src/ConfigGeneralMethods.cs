/*
 * Reads embedded or saved XML definitions into static tables that describe configuration fields,
 * battery options, bad frequencies and a country, edition and range frequency tree. The static
 * constructor runs the loaders in a fixed order. It fills the parameter-ID lists per device type
 * first, then the LCD enum maps, the battery, bad-frequency and frequency files, and finally the
 * embedded field definitions with isLocal false. Saved-file loads with isLocal true are checked
 * against the current device and take many types, limits, names and missing child entries from the
 * existing ConfigParamItems before replacing it. Each successful field load rebuilds the
 * address-mode, LCD and telegram lists.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;

namespace Ralsanix.Common
{
    /// <summary>
    /// Common config methods class
    /// </summary>
    public static class ConfigGeneralMethods
    {
        #region Private variable

        /// <summary>
        /// Logger named "Ralsanix". Here it records the version attribute of a decrypted saved file
        /// and the comma-separated list of IDs that a saved file holds but the current device's
        /// parameter list lacks.
        /// </summary>
        private static readonly log4net.ILog mLog = log4net.LogManager.GetLogger("Ralsanix");
        /// <summary>
        /// One stream field is shared by every loader for its embedded resource. Each loader's
        /// finally block closes, disposes and nulls it. The loaders therefore expect to run one
        /// after another, never two at once, because one finally block would close the stream
        /// another loader is still reading.
        /// </summary>
        private static Stream streamXML;
        /// <summary>
        /// Holds the last document whose file name carried the config-set extension.
        /// ReadConfigSetXML nulls it, runs LoadConfigFile and returns whatever that call left here,
        /// so a failed or non-config-set load yields null.
        /// </summary>
        private static XmlDocument cfgSetXML;
        #endregion

        #region Variables
        /// <summary>
        /// Supplies every XML node name, root name, option text and tab name used below from the
        /// embedded CommonResources table. GetString looks up the current UI culture, so node names
        /// in the XML must match the resource text exactly. Renaming a node needs the matching
        /// resource changed.
        /// </summary>
        public static readonly System.Resources.ResourceManager mResourceManager = new System.Resources.ResourceManager("Ralsanix.Common.Resources.CommonResources", System.Reflection.Assembly.GetExecutingAssembly());
        /// <summary>
        /// The current ordered list of field definitions. LoadEachConfigXML replaces it on each
        /// successful load, and while parsing it reads this list as the reference for the incoming
        /// item with the same Id. The content of this list at call time therefore changes the
        /// result of the next load.
        /// </summary>
        public static List<ConfigFieldsItem> ConfigParamItems = new List<ConfigFieldsItem>();
        /// <summary>
        /// This list and the other per-tab lists down to LcdStatusParams are cleared and refilled
        /// from ConfigParamItems by FillAddressModeParams or FillTelegramParams after every
        /// successful field load. They hold the objects returned by each item's Clone call.
        /// </summary>
        public static List<ConfigFieldsItem> AddressModeParams = new List<ConfigFieldsItem>();
        public static List<ConfigFieldsItem> TelegramParams = new List<ConfigFieldsItem>();
        public static List<ConfigFieldsItem> SacSwitchParams = new List<ConfigFieldsItem>();
        /// <summary>
        /// Replaced by FillAddressModeParams with page keys "1" to "8" mapped to IDs 800
        /// (PAGE_1_ID) through 807, one apart.
        /// </summary>
        public static Dictionary<string, uint> LcdPageMapParams = new Dictionary<string, uint>();
        /// <summary>
        /// Replaced by FillAddressModeParams with SA_ID and IDs 30 to 44 paired, in order, with IDs
        /// 80 to 95. For example, SA_ID (19) maps to 80 and 44 maps to 95.
        /// </summary>
        public static Dictionary<uint, uint> SacAndSwitchParams = new Dictionary<uint, uint>();
        public static List<ConfigFieldsItem> BsacParams = new List<ConfigFieldsItem>();
        public static List<ConfigFieldsItem> TmacParams = new List<ConfigFieldsItem>();
        public static List<ConfigFieldsItem> PageParams = new List<ConfigFieldsItem>();
        public static List<ConfigFieldsItem> LcdTsacParams = new List<ConfigFieldsItem>();
        public static List<ConfigFieldsItem> LcdStatusParams = new List<ConfigFieldsItem>();
        /// <summary>
        /// Receives OCU_DELAY_ID and MCU_DELAY_ID items from non-local loads. Nothing in this file
        /// clears it, so each later embedded load appends again unless List.Contains already finds
        /// an equal item.
        /// </summary>
        public static List<ConfigFieldsItem> ActualConfigParamItems = new List<ConfigFieldsItem>();
        /// <summary>
        /// Collects items whose ID text did not parse, which therefore got Id 0. The first item
        /// with a given Name is stored, and later items with that Name only overwrite its
        /// DisplayName. During saved loads, delay items read an alternate definition from here when
        /// momentary transmit is on.
        /// </summary>
        public static List<ConfigFieldsItem> DuplicateConfigParamItems = new List<ConfigFieldsItem>();
        /// <summary>
        /// List of svailable bad Frequency
        /// </summary>
        public static List<string> BadFrequencyList = new List<string>();
        /// <summary>
        /// Filled by LoadBatteryOptionFile with one entry per child of the battery root: type text,
        /// integer endpoint and integer step.
        /// </summary>
        public static List<BatteryOption> BatteryOptionSet = new List<BatteryOption>();
        /// <summary>
        /// This list and LcdDataTypes are rebuilt by LoadLcdSysVarDatatype from the ConfigSysVar
        /// and ConfigLcdDatatype enums, one entry per enum value.
        /// </summary>
        public static List<SystemVariableMap> LcdSysVariables = new List<SystemVariableMap>();
        public static List<LcdDataTypeMap> LcdDataTypes = new List<LcdDataTypeMap>();
        /// <summary>
        /// Three-level tree built by LoadFrequencyChannelFile. Country key maps to edition key,
        /// edition key maps to range key, and range key maps to FrequencyChannel. Every key is a
        /// ChannelCommonStruct made from the element's code and value attributes.
        /// </summary>
        public static Dictionary<ChannelCommonStruct, Dictionary<ChannelCommonStruct, Dictionary<ChannelCommonStruct, FrequencyChannel>>> FrequencyChannelSet = new Dictionary<ChannelCommonStruct, Dictionary<ChannelCommonStruct, Dictionary<ChannelCommonStruct, FrequencyChannel>>>();
        public static Dictionary<ProductStruct, List<ModelStruct>> ProductModelSet = new Dictionary<ProductStruct, List<ModelStruct>>();
        /// <summary>
        /// This table and the other string-keyed per-set tables below are indexed by configuration
        /// name. ResetConfig clears them all, or removes a single name from all of them except
        /// ConfigParamSetParent.
        /// </summary>
        public static Dictionary<string, List<string>> UnknownConfigParamSet = new Dictionary<string, List<string>>();
        public static Dictionary<string, List<ConfigFieldsItem>> ConfigParamSet = new Dictionary<string, List<ConfigFieldsItem>>();
        /// <summary>
        /// The uint-keyed tables here end in field lists shaped like an item's ChildConfig and
        /// ExtConfig: config ID, then sequence number, then fields. This file never writes them.
        /// </summary>
        public static Dictionary<uint, Dictionary<uint, string>> ConfigParamIterative = new Dictionary<uint, Dictionary<uint, string>>();
        public static Dictionary<uint, Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>> ConfigParamChildSequence = new Dictionary<uint, Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>>();
        public static Dictionary<uint, Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>> ConfigParamExtSequence = new Dictionary<uint, Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>>();
        public static Dictionary<uint, uint> IterativeCounter = new Dictionary<uint, uint>();
        public static Dictionary<string, Dictionary<uint, Dictionary<uint, string>>> ConfigSetParamIterative = new Dictionary<string, Dictionary<uint, Dictionary<uint, string>>>();
        public static Dictionary<string, Dictionary<uint, Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>>> ConfigSetParamChildSequence = new Dictionary<string, Dictionary<uint, Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>>>();
        public static Dictionary<string, Dictionary<uint, Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>>> ConfigSetParamExtSequence = new Dictionary<string, Dictionary<uint, Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>>>();
        public static Dictionary<string, List<string>> ConfigParamSetParent = new Dictionary<string, List<string>>();
        public static Dictionary<string, ChannelF1> ConfigSetChannel = new Dictionary<string, ChannelF1>();
        /// <summary>
        /// During non-local loads, each distinct trimmed MasterType is added with false. Entries
        /// are never removed here, so tabs accumulate across loads.
        /// </summary>
        public static Dictionary<string, bool> ConfigTabList = new Dictionary<string, bool>();
        #endregion

        #region Constants
        /// <summary>
        /// Field IDs as they appear in the definition XML's ID node. LoadEachConfigXML branches on
        /// these values to keep reference data, rewrite option texts or patch child tables.
        /// Changing one changes which item gets that special handling.
        /// </summary>
        public const uint RSSI_ID = 1;
        public const uint F1_ID = 2;
        public const uint F2_ID = 3;
        public const uint POWER_ID = 9;
        public const uint BLE_POWER_ID = 10;
        public const uint TSP_INTERVAL_ID = 16;
        public const uint MA_ID = 17;
        public const uint ESAC_ID = 18;
        public const uint SA_ID = 19;
        public const uint OCU_DELAY_ID = 20;
        public const uint MCU_DELAY_ID = 21;
        public const uint SAC_ID = 23;
        public const uint TMAC_ID = 50;
        public const uint LCD_OPTION_ID = 780;
        public const uint PAGE_ID = 790;
        public const uint PAGE_1_ID = 800;
        public const uint LCD_TSAC_ID = 900;
        public const uint LCD_STATUS_ID = 1000;
        public const uint MOMENTARY_TX_ID = 527;
        public const uint TSS_ID = 538;
        public const uint HS_ID = 539;
        public const uint A_B_TIME_ID = 543;
        public const uint A_B_TIME_CHILD_ID = 542;
        public const uint DIGITAL_OUT_ID = 580;
        public const uint TELEGRAM_ID = 590;
        public const uint TELEGRAM_FN_SEQ_ID = 610;
        public const uint OCU_LATCHED_ID = 592;
        public const uint LATCHED_RELAY_ID = 600;
        public const uint LATCHED_RELAY_SEQ_ID = 601;
        public const uint LATCHED_RELAY_ESTOP_ID = 602;
        public const uint REM_LEGACY_MODE_ID = 705;
        public const uint CONTROLLER_MODE_ID = 709;
        /// <summary>
        /// These battery IDs carry no _ID suffix but are compared against item IDs just like the
        /// others. LoadEachConfigXML keeps the reference MasterType for all four and the reference
        /// SubType for the endpoint and step.
        /// </summary>
        public const uint BATTERY_LEVEL = 13;
        public const uint BATTERY_ENDPOINT = 25;
        public const uint BATTERY_STEP = 28;
        public const uint BATTERY_TYPE_ID = 2528;
        public const uint COMMAND_RELAY_TIMEOUT_ID = 528;
        public const uint DELINKING_MODE_ID = 544;
        public const uint PTX_TYPE_ID = 586;
        public const uint OPERATION_MODE_ID = 500;
        public const uint SELDELIN_PROGRAM_ID = 700;
        public const uint CONTROLLER_AUTOLINK_DELAY_ID = 710;
        public const uint RAPID_START_ID = 711;
        public const uint RAPID_STOP_ID = 712;
        public const uint RANGE_LOWER_LIMIT_ID = 721;
        public const uint RANGE_UPPER_LIMIT_ID = 722;
        public const uint CHANNEL_SPACING_ID = 723;
        #endregion

        #region Default variables
        public static List<string> Default_Configurations = new List<string>();
        /// <summary>
        /// Device-type name mapped to its parameter IDs and names, built by LoadConfigParamXml. The
        /// key is the enum name of GeneralMethods.DeviceType. A lookup for a device that has no
        /// entry throws inside LoadEachConfigXML and fails the load.
        /// </summary>
        public static Dictionary<string, Dictionary<uint, string>> ConfigParamList = new Dictionary<string, Dictionary<uint, string>>();
        /// <summary>
        /// Child sequence keys 7 and 8 are exempt from the relay-bit check in LoadEachConfigXML
        /// when the device is an XBMCU variant.
        /// </summary>
        public static List<uint> Xbmcu_NonConfig_RelayList = new List<uint> { 7, 8 };
        /// <summary>
        /// ESAC_ID (18) and SA_ID (19) are the sequence keys exempt from the same relay-bit check
        /// when the device is MCU.
        /// </summary>
        public static List<uint> Mcu_NonConfig_RelayList = new List<uint> { ESAC_ID, SA_ID };
        /// <summary>
        /// Tri-state flag. The static constructor resets it to null after the initial loads, and
        /// SetInitialLoad overwrites it. Nothing in this file reads it.
        /// </summary>
        public static bool? initialLoad;
        public static List<SeldelinProgram> SeldelinProgramSet = new List<SeldelinProgram>();
        #endregion

        #region Methods

        /// <summary>
        /// Load all embedded config definitions
        /// </summary>
        static ConfigGeneralMethods()
        {
            // Runs first so ConfigParamList exists before a field load with a selected device
            // filters group sub-fields through it. Each loader catches its own errors and returns
            // false, so one bad resource does not stop the loaders after it.
            LoadConfigParamXml();
            LoadLcdSysVarDatatype();
            LoadBatteryOptionFile(null);
            LoadBadFrequencyFile(null);
            LoadFrequencyChannelFile(null);
            // Field loads with isLocal false skip all device checks. Later saved-file loads with
            // isLocal true then take many types, limits, names and missing child entries from the
            // ConfigParamItems that this call leaves behind.
            LoadConfigFile(string.Empty, false);
            initialLoad = null;
        }

        /// <summary>
        /// Set current password
        /// </summary>
        public static void SetPassword(string pin)
        {
            // Only stores the PIN on GeneralMethods.password. Nothing in this file reads it back.
            GeneralMethods.password = pin;
        }

        /// <summary>
        /// Set initial load
        /// </summary>
        /// <param name="reqLoad">Required load</param>
        public static void SetInitialLoad(bool? reqLoad)
        {
            // Accepts null, true or false. The static constructor itself leaves the flag at null.
            initialLoad = reqLoad;
        }

        /// <summary>
        /// Load LCD config system variable and datatype
        /// </summary>
        public static bool LoadLcdSysVarDatatype()
        {
            try
            {
                // Both lists are cleared, then rebuilt in enum declaration order. Each Id is the
                // enum value converted with Convert.ToUInt16, so a value outside 0 to 65535
                // throws. The catch then returns false with the list partly filled.
                LcdSysVariables.Clear();
                foreach (ConfigSysVar cfgSysVar in Enum.GetValues(typeof(ConfigSysVar)))
                {
                    LcdSysVariables.Add(new SystemVariableMap { Description = cfgSysVar.GetDescription(), Id = Convert.ToUInt16(cfgSysVar) });
                }

                LcdDataTypes.Clear();
                foreach (ConfigLcdDatatype cfgDataType in Enum.GetValues(typeof(ConfigLcdDatatype)))
                {
                    LcdDataTypes.Add(new LcdDataTypeMap { Description = cfgDataType.GetDescription(), Id = Convert.ToUInt16(cfgDataType) });
                }

                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Load battery option file
        /// </summary>
        public static bool LoadBatteryOptionFile(TextReader tRead = null)
        {
            try
            {
                // Cleared before parsing, so a failed parse leaves a partial list rather than the
                // previous entries.
                BatteryOptionSet.Clear();
                XmlDocument xDoc = new XmlDocument();
                // With no reader, the embedded BatteryOptions.xml resource is parsed. A reader
                // passed by the caller is closed and disposed in the finally block, so the caller
                // must not use it again.
                if (tRead == null)
                {
                    streamXML = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Ralsanix.Common.Resources.BatteryOptions.xml");
                    xDoc.Load(streamXML);
                }
                else
                {
                    xDoc.Load(tRead);
                }
                // A root of another name is not treated as an error: the list stays empty and true
                // is returned.
                if (xDoc.DocumentElement.Name.Equals(mResourceManager.GetString("NODE_BATTERY_OPTIONS_HEADER")))
                {
                    string subNodeBttRow = mResourceManager.GetString("SUBNODE_BATTERY");
                    string subNodeBatteryType = mResourceManager.GetString("SUBNODE_BATTERY_TYPE");
                    string subNodeBatteryEndPoint = mResourceManager.GetString("SUBNODE_BATTERY_ENDPOINT");
                    string subNodeBatteryStep = mResourceManager.GetString("SUBNODE_BATTERY_STEP");

                    // Each child node needs the type, endpoint and step attributes. A missing
                    // attribute, or an endpoint or step that is not an integer, throws. The empty
                    // catch swallows it and the method falls through to return false after
                    // cleanup.
                    foreach (XmlNode xNode in xDoc.DocumentElement.ChildNodes)
                    {
                        string batteryType = xNode.Attributes[subNodeBatteryType].InnerText.Trim();
                        int batteryEndPoint = int.Parse(xNode.Attributes[subNodeBatteryEndPoint].InnerText.Trim());
                        int batteryStep = int.Parse(xNode.Attributes[subNodeBatteryStep].InnerText.Trim());

                        BatteryOptionSet.Add(new BatteryOption { BatteryType = batteryType, EndPoint = batteryEndPoint, Step = batteryStep });
                    }
                }
                return true;
            }
            catch { }
            finally
            {
                if (streamXML != null)
                {
                    streamXML.Close();
                    streamXML.Dispose();
                    streamXML = null;
                }
                if (tRead != null)
                {
                    tRead.Close();
                    tRead.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Load Frequency Channel file
        /// </summary>
        public static bool LoadFrequencyChannelFile(TextReader tRead = null)
        {
            try
            {
                // Replaced with a new dictionary rather than cleared, so any code still holding
                // the old reference keeps the old tree.
                FrequencyChannelSet = new Dictionary<ChannelCommonStruct, Dictionary<ChannelCommonStruct, Dictionary<ChannelCommonStruct, FrequencyChannel>>>();
                XmlDocument xDoc = new XmlDocument();
                if (tRead == null)
                {
                    streamXML = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Ralsanix.Common.Resources.FrequencyChannel.xml");
                    xDoc.Load(streamXML);
                }
                else
                {
                    xDoc.Load(tRead);
                }
                if (xDoc.DocumentElement.Name.Equals(mResourceManager.GetString("NODE_FREQUENCY_CHANNEL_HEADER")))
                {
                    string subnodeCountry = mResourceManager.GetString("SUBNODE_COUNTRY");
                    string subNodeChannelValue = mResourceManager.GetString("SUBNODE_CHANNEL_VALUE");
                    string subNodeChannelCode = mResourceManager.GetString("SUBNODE_CHANNEL_CODE");

                    // Each child of the root must carry both the value and code attributes, and
                    // both are read before its name is checked. A code that is not a ushort (0 to
                    // 65535) throws and fails the whole load.
                    foreach (XmlNode xNodeCountry in xDoc.DocumentElement.ChildNodes)
                    {
                        string countryValue = xNodeCountry.Attributes[subNodeChannelValue].InnerText.Trim();
                        ushort countryCode = ushort.Parse(xNodeCountry.Attributes[subNodeChannelCode].InnerText.Trim());
                        // Only elements with the country name and a non-empty value are kept.
                        // Edition and range levels below follow the same rule. Skipped nodes still
                        // had their attributes read above.
                        if (xNodeCountry.Name.Equals(subnodeCountry) && !string.IsNullOrEmpty(countryValue))
                        {
                            string subnodeEdition = mResourceManager.GetString("SUBNODE_EDITION");
                            Dictionary<ChannelCommonStruct, Dictionary<ChannelCommonStruct, FrequencyChannel>> ccSet = new Dictionary<ChannelCommonStruct, Dictionary<ChannelCommonStruct, FrequencyChannel>>();
                            foreach (XmlNode xNodeEdition in xNodeCountry.ChildNodes)
                            {
                                string editionValue = xNodeEdition.Attributes[subNodeChannelValue].InnerText.Trim();
                                ushort editionCode = ushort.Parse(xNodeEdition.Attributes[subNodeChannelCode].InnerText.Trim());
                                if (xNodeEdition.Name.Equals(subnodeEdition) && !string.IsNullOrEmpty(editionValue))
                                {
                                    string subnodeRange = mResourceManager.GetString("SUBNODE_RANGE");
                                    Dictionary<ChannelCommonStruct, FrequencyChannel> ccSet1 = new Dictionary<ChannelCommonStruct, FrequencyChannel>();
                                    foreach (XmlNode xNodeRange in xNodeEdition.ChildNodes)
                                    {
                                        string rangeValue = xNodeRange.Attributes[subNodeChannelValue].InnerText.Trim();
                                        ushort rangeCode = ushort.Parse(xNodeRange.Attributes[subNodeChannelCode].InnerText.Trim());
                                        if (xNodeRange.Name.Equals(subnodeRange) && !string.IsNullOrEmpty(rangeValue))
                                        {
                                            string subnodeStart = mResourceManager.GetString("SUBNODE_FRQ_START");
                                            string subnodeStop = mResourceManager.GetString("SUBNODE_FRQ_STOP");
                                            string subnodeSp = mResourceManager.GetString("SUBNODE_FRQ_SP");
                                            string subNodePower = mResourceManager.GetString("SUBNODE_FRQ_POWER");
                                            string subNodeCycle = mResourceManager.GetString("SUBNODE_FRQ_DUTY_CYCLE");
                                            string subNodeOther = mResourceManager.GetString("SUBNODE_FRQ_OTHER");
                                            string subNodeComment = mResourceManager.GetString("SUBNODE_FRQ_COMMENT");
                                            // Start, stop, spacing, power, duty-cycle and other
                                            // nodes must all exist: a missing one makes
                                            // SelectSingleNode return null and the read throws.
                                            // Only the comment node is optional and becomes empty
                                            // when absent.
                                            FrequencyChannel frequency = new FrequencyChannel
                                            {
                                                StartBand = xNodeRange.SelectSingleNode(subnodeStart).InnerText.Trim(),
                                                StopBand = xNodeRange.SelectSingleNode(subnodeStop).InnerText.Trim(),
                                                ChannelSp = xNodeRange.SelectSingleNode(subnodeSp).InnerText.Trim(),
                                                Power = xNodeRange.SelectSingleNode(subNodePower).InnerText.Trim(),
                                                DutyCycle = xNodeRange.SelectSingleNode(subNodeCycle).InnerText.Trim(),
                                                Other = xNodeRange.SelectSingleNode(subNodeOther).InnerText.Trim(),
                                                Comment = xNodeRange.SelectSingleNode(subNodeComment) != null ? xNodeRange.SelectSingleNode(subNodeComment).InnerText.Trim() : string.Empty,
                                            };
                                            // Dictionary.Add throws when two ranges in one edition
                                            // produce keys that compare equal. That fails the
                                            // whole file with FrequencyChannelSet partly built.
                                            ccSet1.Add(new ChannelCommonStruct { Code = rangeCode, Value = rangeValue }, frequency);
                                        }
                                    }
                                    ccSet.Add(new ChannelCommonStruct { Code = editionCode, Value = editionValue }, ccSet1);
                                }
                            }
                            // A country or edition with no matching children is still added, with
                            // an empty inner dictionary.
                            FrequencyChannelSet.Add(new ChannelCommonStruct { Code = countryCode, Value = countryValue }, ccSet);
                        }
                    }
                }
                return true;
            }
            catch { }
            finally
            {
                if (streamXML != null)
                {
                    streamXML.Close();
                    streamXML.Dispose();
                    streamXML = null;
                }
                if (tRead != null)
                {
                    tRead.Close();
                    tRead.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Load config parameter XML
        /// </summary>
        public static bool LoadConfigParamXml()
        {
            // Builds ConfigParamList from the embedded ConfigParameters.xml: one map of parameter
            // ID to name for each device-type element. LoadEachConfigXML uses these ID sets to
            // drop group sub-fields and to reject unknown IDs in saved files.
            try
            {
                ConfigParamList = new Dictionary<string, Dictionary<uint, string>>();
                XmlDocument xDoc = new XmlDocument();
                streamXML = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Ralsanix.Common.Resources.ConfigParameters.xml");
                xDoc.Load(streamXML);
                if (xDoc.DocumentElement.Name.Equals(mResourceManager.GetString("NODE_CONFIG_PARAMS_HEADER")))
                {
                    string subNodeDeviceType = mResourceManager.GetString("SUBNODE_DEVICE_TYPE");
                    foreach (XmlNode xNode in xDoc.DocumentElement.ChildNodes)
                    {
                        string deviceType = xNode.Attributes[subNodeDeviceType].InnerText.Trim();

                        // Dictionary.Add throws on a repeated device type, or on a repeated ID
                        // within one type. Either case fails the load with ConfigParamList partly
                        // built.
                        ConfigParamList.Add(deviceType, new Dictionary<uint, string>());

                        string subNodeId = mResourceManager.GetString("SUBNODE_ID");
                        string subNodeName = mResourceManager.GetString("SUBNODE_NAME");
                        // Enumerating an XmlNode walks its child nodes, so each child of a
                        // device-type element is read as one parameter. Each one needs a numeric
                        // ID attribute and a name attribute.
                        foreach (XmlNode xNodeParam in xNode)
                        {
                            uint paramId = uint.Parse(xNodeParam.Attributes[subNodeId].InnerText.Trim());
                            string paramName = xNodeParam.Attributes[subNodeName].InnerText.Trim();

                            ConfigParamList[deviceType].Add(paramId, paramName);
                        }
                    }
                }
                return true;
            }
            catch { }
            finally
            {
                if (streamXML != null)
                {
                    streamXML.Close();
                    streamXML.Dispose();
                    streamXML = null;
                }
            }
            return false;
        }

        /// <summary>
        /// Load Bad frequency file
        /// </summary>
        public static bool LoadBadFrequencyFile(TextReader tRead = null)
        {
            try
            {
                // Replaced with a new list before parsing. A failed parse leaves the entries read
                // so far.
                BadFrequencyList = new List<string>();
                XmlDocument xDoc = new XmlDocument();
                if (tRead == null)
                {
                    streamXML = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Ralsanix.Common.Resources.BadFrequency.xml");
                    xDoc.Load(streamXML);
                }
                else
                {
                    xDoc.Load(tRead);
                }
                if (xDoc.DocumentElement.Name.Equals(mResourceManager.GetString("NODE_BAD_FREQUENCY_HEADER")))
                {
                    string subNodeFrequency = mResourceManager.GetString("SUBNODE_FREQUENCY");
                    foreach (XmlNode xNode in xDoc.DocumentElement.ChildNodes)
                    {
                        // Only children with the frequency element name are kept, as their trimmed
                        // inner text. Unlike the other loaders, no attributes are required and
                        // other nodes are skipped quietly.
                        if (xNode.Name.Equals(subNodeFrequency))
                        {
                            BadFrequencyList.Add(xNode.InnerText.Trim());
                        }
                    }
                }
                return true;
            }
            catch { }
            finally
            {
                if (streamXML != null)
                {
                    streamXML.Close();
                    streamXML.Dispose();
                    streamXML = null;
                }
                if (tRead != null)
                {
                    tRead.Close();
                    tRead.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Read config set xml
        /// </summary>
        public static XmlDocument ReadConfigSetXML(string fileName)
        {
            // Cleared so the return is null unless this very call reached the config-set branch of
            // LoadConfigFile.
            cfgSetXML = null;
            LoadConfigFile(fileName, true, out bool isLoadDeviceType, out ConfigDeviceType configDeviceType);
            return cfgSetXML;
        }

        /// <summary>
        /// Load config file
        /// </summary>
        /// <param name="fileName">config parameter file/config set file</param>
        /// <param name="isLocal">loading from local/DB</param>
        public static bool LoadConfigFile(string fileName, bool isLocal = true)
        {
            // Convenience overload that discards the device-mismatch outputs. The static
            // constructor uses it for the embedded load.
            bool isLoadDeviceType;
            ConfigDeviceType configDeviceType;
            return LoadConfigFile(fileName, isLocal, out isLoadDeviceType, out configDeviceType);
        }

        /// <summary>
        /// Load config file
        /// </summary>
        /// <param name="fileName">config parameter file/config set file</param>
        /// <param name="isLocal">loading from local/DB</param>
        public static bool LoadConfigFile(string fileName, bool isLocal, out bool loadDeviceType, out ConfigDeviceType configDeviceType)
        {
            // Defaults mean no device mismatch. Only LoadEachConfigXML changes them, and only when
            // it rejects a saved item that belongs to another device.
            loadDeviceType = false;
            configDeviceType = ConfigDeviceType.NONE;

            // Relative path, so the file is created in the process working directory.
            string tempFile = "temp.xml";
            try
            {
                XmlDocument xDoc = new XmlDocument();
                if (isLocal)
                {
                    // The saved file is decrypted and written as UTF-8 to temp.xml in the working
                    // directory, then loaded from there. The finally block deletes it whether or
                    // not loading succeeds. Two loads at the same time would share that path.
                    File.WriteAllText(tempFile, EncoderDecoder.DecryptCipherTextToPlainText(File.ReadAllText(fileName)), Encoding.UTF8);
                    xDoc.Load(tempFile);
                    // The version attribute on the root is optional and only logged. Files without
                    // it load the same way.
                    if (xDoc.DocumentElement.HasAttribute(mResourceManager.GetString("NODE_HEADER_VERSION_ATTRIBUTE")))
                    {
                        mLog.Info(string.Format(mResourceManager.GetString("MSG_CONFIG_VERSION"),
                            xDoc.DocumentElement.GetAttribute(mResourceManager.GetString("NODE_HEADER_VERSION_ATTRIBUTE"))));
                    }
                }
                else
                {
                    // Non-local loads ignore the name passed in and always parse the embedded
                    // ConfigFields.xml. fileName is overwritten so that the extension test below
                    // checks the resource name.
                    Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                    fileName = "Ralsanix.Common.Resources.ConfigFields.xml";
                    streamXML = asm.GetManifestResourceStream(fileName);
                    xDoc.Load(streamXML);
                }

                // A name whose lower-cased extension equals the config-set extension resource is
                // not parsed into fields. The document is kept in cfgSetXML for ReadConfigSetXML
                // and true is returned.
                if (Path.GetExtension(fileName).ToLower().Equals(mResourceManager.GetString("FILE_CONFIG_SET_EXTENSION")))
                {
                    cfgSetXML = xDoc;
                    return true;
                }

                // Any exception from decryption, file I/O, XML parsing or LoadEachConfigXML is
                // caught and turns into a false return.
                return LoadEachConfigXML(xDoc.DocumentElement, isLocal, out loadDeviceType, out configDeviceType);
            }
            catch { }
            finally
            {
                if (streamXML != null)
                {
                    streamXML.Close();
                    streamXML.Dispose();
                    streamXML = null;
                }
                // The finally block runs for embedded loads too, so every call removes a temp.xml
                // left in the working directory.
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
            return false;
        }

        /// <summary>
        /// Fill given configfield list based on config xml data based on local/db
        /// </summary>
        /// <param name="xElement">config xml data</param>
        /// <param name="isLocal">local/db</param>
        public static bool LoadEachConfigXML(XmlElement xElement, bool isLocal, out bool loadDeviceType, out ConfigDeviceType configDeviceType)
        {
            // Reset here, then set only when a saved item's device type does not fit
            // GeneralMethods.DeviceType.
            loadDeviceType = false;
            configDeviceType = ConfigDeviceType.NONE;

            // Items are gathered here and swapped into ConfigParamItems only at the end. An early
            // false return leaves the list itself unchanged, but reference objects may already
            // have had values blanked by the group and latched-relay steps.
            List<ConfigFieldsItem> configFields = new List<ConfigFieldsItem>();
            // A root without the header name returns false at the end with no state touched.
            if (xElement.Name.Equals(mResourceManager.GetString("NODE_HEADER")))
            {
                string subNodeConfigId = mResourceManager.GetString("SUBNODE_ID");
                string subNodePairKey = mResourceManager.GetString("SUBNODE_SUBCONFIG_PAIRKEY");
                string subNodeDeviceType = mResourceManager.GetString("SUBNODE_DEVICE_TYPE");
                string subNodeIteration = mResourceManager.GetString("SUBNODE_ITERATION");
                string subNodeDisplayGroup = mResourceManager.GetString("SUBNODE_DISPLAY_GROUP");
                string subNodeMasterType = mResourceManager.GetString("SUBNODE_MASTER_TYPE");
                string subNodeSubType = mResourceManager.GetString("SUBNODE_SUB_TYPE");
                string subNodeDataType = mResourceManager.GetString("SUBNODE_DATA_TYPE");
                string subNodeControlType = mResourceManager.GetString("SUBNODE_CONTROL_TYPE");
                string subNodeCheckState = mResourceManager.GetString("SUBNODE_CHECK_STATE");
                string subNodeMaxSelection = mResourceManager.GetString("SUBNODE_MAX_SELECTION");
                string subNodeMeasure = mResourceManager.GetString("SUBNODE_MEASURE");
                string subNodeLength = mResourceManager.GetString("SUBNODE_LENGTH");
                string subNodeDisplayLength = mResourceManager.GetString("SUBNODE_DISPLAY_LENGTH");
                string subNodeMinValue = mResourceManager.GetString("SUBNODE_MIN_VALUE");
                string subNodeMaxValue = mResourceManager.GetString("SUBNODE_MAX_VALUE");
                string subNodeMinLength = mResourceManager.GetString("SUBNODE_MIN_LENGTH");
                string subNodeMaxLength = mResourceManager.GetString("SUBNODE_MAX_LENGTH");
                string subNodeName = mResourceManager.GetString("SUBNODE_NAME");
                string subNodeDescription = mResourceManager.GetString("SUBNODE_DESCRIPTION");
                string subNodeDisplayName = mResourceManager.GetString("SUBNODE_DISPLAYNAME");
                string subNodeOptions = mResourceManager.GetString("SUBNODE_OPTIONS");
                string subNodeOptionKey = mResourceManager.GetString("SUBNODE_OPTIONS_KEY");
                string subNodeOptionValue = mResourceManager.GetString("SUBNODE_OPTIONS_VALUE");
                string subNodeValue = mResourceManager.GetString("SUBNODE_VALUE");
                string subNodeDataId = mResourceManager.GetString("SUBNODE_DATA_ID");
                string subNodeDataValue = mResourceManager.GetString("SUBNODE_DATA_VALUE");
                string subNodeChildConfig = mResourceManager.GetString("SUBNODE_CHILDCONFIG");
                string subNodeExtConfig = mResourceManager.GetString("SUBNODE_EXTCONFIG");
                string subNodeGroupConfig = mResourceManager.GetString("SUBNODE_GROUPCONFIG");
                string subNodeSeqConfig = mResourceManager.GetString("SUBNODE_SUBCHILDCONFIG_SEQUENCE");
                string subNodeSubConfig = mResourceManager.GetString("SUBNODE_SUBCONFIG");

                ConfigFieldsItem csItem;
                // Each child of the root describes one field. Its nodes are read by the resource
                // names fetched above, and a missing required node makes SelectSingleNode return
                // null and the load throw.
                foreach (XmlNode xNode in xElement.ChildNodes)
                {
                    csItem = new ConfigFieldsItem();
                    uint uValue;
                    // Non-numeric ID text gives Id 0, and such items are diverted to
                    // DuplicateConfigParamItems further down.
                    csItem.Id = uint.TryParse(xNode.SelectSingleNode(subNodeConfigId).InnerText.Trim(), out uValue) ? uValue : 0;
                    // Only embedded definitions carry a display group here. Saved items receive
                    // theirs from the reference in the merge step after the loop.
                    if (!isLocal)
                    {
                        csItem.DisplayGroup = xNode.SelectSingleNode(subNodeDisplayGroup).InnerText.Trim();
                    }
                    bool iValue;
                    long nValue;
                    csItem.Iteration = bool.TryParse(xNode.SelectSingleNode(subNodeIteration).InnerText.Trim(), out iValue) ? iValue : false;
                    // Unknown type text maps to NONE, which the device checks below treat
                    // specially.
                    ConfigDeviceType deviceType = GetDeviceType(xNode.SelectSingleNode(subNodeDeviceType).InnerText.Trim());
                    if (isLocal)
                    {
                        // For CBMCU CANopen/J1939 and XBMCU_PROFINET devices, unrecognised type
                        // text is accepted when the current enum name starts with it, ignoring
                        // case. For PROFINET it is also accepted when the text has two
                        // '_'-separated parts and the name starts with the first part. The item
                        // then takes the current device type. Any other mismatch stops the load.
                        if (GeneralMethods.IsDeviceCbmcuCanopen() || GeneralMethods.IsDeviceCbmcuJ1939() || (GeneralMethods.DeviceType == ConfigDeviceType.XBMCU_PROFINET))
                        {
                            if (deviceType.Equals(ConfigDeviceType.NONE))
                            {
                                if (GeneralMethods.DeviceType == ConfigDeviceType.XBMCU_PROFINET &&
                                    xNode.SelectSingleNode(subNodeDeviceType).InnerText.Trim().Split('_').Length == 2 &&
                                    Enum.GetName(typeof(ConfigDeviceType), GeneralMethods.DeviceType).StartsWith(xNode.SelectSingleNode(subNodeDeviceType).InnerText.Trim().Split('_')[0], StringComparison.OrdinalIgnoreCase))
                                {
                                    deviceType = GeneralMethods.DeviceType;
                                }
                                else if (!Enum.GetName(typeof(ConfigDeviceType), GeneralMethods.DeviceType).StartsWith(xNode.SelectSingleNode(subNodeDeviceType).InnerText.Trim(), StringComparison.OrdinalIgnoreCase))
                                {
                                    // deviceType is still NONE here, so the caller learns only
                                    // that the type text was not recognised.
                                    loadDeviceType = true;
                                    configDeviceType = deviceType;
                                    return false;
                                }
                                else
                                {
                                    deviceType = GeneralMethods.DeviceType;
                                }
                            }
                            else if (!deviceType.Equals(GeneralMethods.DeviceType))
                            {
                                loadDeviceType = true;
                                configDeviceType = deviceType;
                                return false;
                            }
                        }
                        else if (!deviceType.Equals(GeneralMethods.DeviceType))
                        {
                            // On other devices the parsed type must equal the current one exactly.
                            // Unknown text (NONE) fails unless the current device is NONE too.
                            loadDeviceType = true;
                            configDeviceType = deviceType;
                            return false;
                        }
                    }
                    // With no device selected, every item is tagged OCU regardless of its XML
                    // type.
                    csItem.DeviceType = GeneralMethods.DeviceType == ConfigDeviceType.NONE ? ConfigDeviceType.OCU : deviceType;
                    // HS, latched relay and the four battery IDs keep the reference's MasterType
                    // when a reference exists. Otherwise a firmware SubType becomes the
                    // MasterType, except for TSP interval, which reads its MasterType node. This
                    // moves firmware items into the firmware group used for ordering at the end.
                    csItem.MasterType = ((csItem.Id == HS_ID || csItem.Id == LATCHED_RELAY_ID || csItem.Id == BATTERY_LEVEL ||
                        csItem.Id == BATTERY_ENDPOINT || csItem.Id == BATTERY_STEP || csItem.Id == BATTERY_TYPE_ID) && ConfigParamItems.Exists(f => f.Id == csItem.Id)) ?
                        ConfigParamItems.First(f => f.Id == csItem.Id).MasterType :
                        (xNode.SelectSingleNode(subNodeSubType).InnerText.Trim().Equals(mResourceManager.GetString("SUB_TYPE_FIRMWARE")) && csItem.Id != TSP_INTERVAL_ID) ?
                        xNode.SelectSingleNode(subNodeSubType).InnerText.Trim() :
                        xNode.SelectSingleNode(subNodeMasterType).InnerText.Trim();
                    // The listed IDs keep the reference SubType. A firmware TSP interval item gets
                    // SUB_TYPE_SUBGHZ instead. Together with the MasterType rule above, item 16
                    // keeps its own MasterType but has its SubType rewritten.
                    csItem.SubType = ((csItem.Id == F1_ID || csItem.Id == POWER_ID || csItem.Id == LATCHED_RELAY_ID ||
                        csItem.Id == DELINKING_MODE_ID || csItem.Id == BATTERY_ENDPOINT || csItem.Id == BATTERY_STEP ||
                        csItem.Id == RAPID_START_ID || csItem.Id == RAPID_STOP_ID) && ConfigParamItems.Exists(f => f.Id == csItem.Id)) ?
                        ConfigParamItems.First(f => f.Id == csItem.Id).SubType :
                        (xNode.SelectSingleNode(subNodeSubType).InnerText.Trim().Equals(mResourceManager.GetString("SUB_TYPE_FIRMWARE")) && csItem.Id == TSP_INTERVAL_ID) ?
                        mResourceManager.GetString("SUB_TYPE_SUBGHZ") :
                        xNode.SelectSingleNode(subNodeSubType).InnerText.Trim();
                    // RSSI, F1, F2, power and BLE power keep the reference data type. All others
                    // are matched through GetDataType, with NONE when the text matches no
                    // resource.
                    csItem.DataType = ((csItem.Id == F1_ID || csItem.Id == F2_ID || csItem.Id == RSSI_ID ||
                        csItem.Id == POWER_ID || csItem.Id == BLE_POWER_ID) && ConfigParamItems.Exists(f => f.Id == csItem.Id)) ?
                        ConfigParamItems.First(f => f.Id == csItem.Id).DataType :
                        GetDataType(xNode.SelectSingleNode(subNodeDataType).InnerText.Trim());
                    csItem.ControlType = GetControlType(xNode.SelectSingleNode(subNodeControlType).InnerText.Trim());

                    #region GroupConfig
                    // groupList is shared across all group elements of this item. After the loop,
                    // GroupConfig holds a single entry keyed by the last group's configId, and
                    // that entry contains every kept sub-field from every group.
                    List<ConfigFieldsItem> groupList = new List<ConfigFieldsItem>();
                    if (xNode.SelectSingleNode(subNodeGroupConfig) != null)
                    {
                        csItem.GroupConfig = null;
                        // i is never incremented, so saved sub-fields always look up their display
                        // group in the reference's first group entry.
                        int i = 0;
                        foreach (XmlNode configGroup in xNode.SelectSingleNode(subNodeGroupConfig).ChildNodes)
                        {
                            uint configId = uint.TryParse(configGroup.Attributes[subNodeConfigId].InnerText.Trim(), out uValue) ? uValue : 0;
                            foreach (XmlNode subChild in configGroup.ChildNodes)
                            {
                                // uValue is reused: the Id initializer below reads it first, and
                                // only then do the Length and DisplayLength TryParse calls
                                // overwrite it, because object-initializer assignments run in
                                // written order.
                                uint.TryParse(subChild.SelectSingleNode(subNodeConfigId).InnerText.Trim(), out uValue);
                                // With a device selected, a sub-field whose ID is missing from
                                // that device's parameter list is dropped. This does not apply
                                // when the item's own Id is already in LcdStatusParams from the
                                // previous fill.
                                if (GeneralMethods.DeviceType != ConfigDeviceType.NONE && !LcdStatusParams.Exists(c => c.Id == csItem.Id) && !ConfigParamList[Enum.GetName(typeof(ConfigDeviceType), GeneralMethods.DeviceType)].ContainsKey(uValue))
                                {
                                    continue;
                                }
                                // Saved sub-fields take their display group from the reference's
                                // first group entry by sub-field ID, or null when there is none.
                                // Embedded sub-fields read their own display-group node.
                                ConfigFieldsItem CSItem = new ConfigFieldsItem
                                {
                                    Id = uValue,
                                    Iteration = bool.TryParse(subChild.SelectSingleNode(subNodeIteration).InnerText.Trim(), out iValue) ? iValue : false,
                                    DeviceType = GetDeviceType(subChild.SelectSingleNode(subNodeDeviceType).InnerText.Trim()),
                                    DisplayGroup = isLocal ? (ConfigParamItems.Exists(c => c.Id == csItem.Id)) ? (ConfigParamItems.Find(f => f.Id == csItem.Id).GroupConfig != null && ConfigParamItems.Find(f => f.Id == csItem.Id).GroupConfig.ElementAt(i).Value.Exists(g => g.Id == uValue)) ?
                                    ConfigParamItems.Find(f => f.Id == csItem.Id).GroupConfig.ElementAt(i).Value.First(g => g.Id == uValue).DisplayGroup : null : null : subChild.SelectSingleNode(subNodeDisplayGroup).InnerText.Trim(),
                                    MasterType = subChild.SelectSingleNode(subNodeMasterType).InnerText.Trim(),
                                    SubType = subChild.SelectSingleNode(subNodeSubType).InnerText.Trim(),
                                    DataType = GetDataType(subChild.SelectSingleNode(subNodeDataType).InnerText.Trim()),
                                    ControlType = GetControlType(subChild.SelectSingleNode(subNodeControlType).InnerText.Trim()),
                                    Measurement = subChild.SelectSingleNode(subNodeMeasure).InnerText.Trim(),
                                    Length = uint.TryParse(subChild.SelectSingleNode(subNodeLength).InnerText.Trim(), out uValue) ? uValue : 0,
                                    DisplayLength = uint.TryParse(subChild.SelectSingleNode(subNodeDisplayLength).InnerText.Trim(), out uValue) ? uValue : 0,
                                    Name = subChild.SelectSingleNode(subNodeName).InnerText.Trim(),
                                    MinValue = long.TryParse(subChild.SelectSingleNode(subNodeMinValue).InnerText.Trim(), out nValue) ? nValue : 0,
                                    MaxValue = long.TryParse(subChild.SelectSingleNode(subNodeMaxValue).InnerText.Trim(), out nValue) ? nValue : 0,
                                    MinLength = long.TryParse(subChild.SelectSingleNode(subNodeMinLength).InnerText.Trim(), out nValue) ? nValue : 0,
                                    MaxLength = long.TryParse(subChild.SelectSingleNode(subNodeMaxLength).InnerText.Trim(), out nValue) ? nValue : 0,
                                    Value = subChild.SelectSingleNode(subNodeValue).InnerText.Trim(),
                                };
                                if (CSItem.ControlType == ConfigControlType.COMBOBOX)
                                {
                                    CSItem.Options = new Dictionary<string, string>();
                                    foreach (XmlNode xOption in subChild.SelectSingleNode(subNodeOptions).ChildNodes)
                                    {
                                        CSItem.Options.Add(xOption.Attributes[subNodeOptionKey].InnerText.Trim(), xOption.Attributes[subNodeOptionValue].InnerText.Trim());
                                    }
                                    // If the PTO text is not among the option texts, it is added
                                    // under key "2". Should key "2" already hold another text, Add
                                    // throws and the load fails.
                                    if (CSItem.Id == PTX_TYPE_ID && !CSItem.Options.ContainsValue(mResourceManager.GetString("PTX_TYPE_PTO")))
                                    {
                                        CSItem.Options.Add("2", mResourceManager.GetString("PTX_TYPE_PTO"));
                                    }
                                }
                                else if (CSItem.ControlType == ConfigControlType.CHECKBOX && CSItem.DataType == ConfigDataType.BIT)
                                {
                                    // The check state and maximum selection become 0 when their
                                    // node text is not an unsigned integer.
                                    uint checkState = uint.TryParse(subChild.SelectSingleNode(subNodeCheckState).InnerText.Trim(), out checkState) ? uint.Parse(subChild.SelectSingleNode(subNodeCheckState).InnerText.Trim()) : 0;
                                    CSItem.CheckState = checkState;
                                    uint maxSelection = uint.TryParse(subChild.SelectSingleNode(subNodeMaxSelection).InnerText.Trim(), out maxSelection) ? uint.Parse(subChild.SelectSingleNode(subNodeMaxSelection).InnerText.Trim()) : 0;
                                    CSItem.MaxSelection = maxSelection;
                                }
                                groupList.Add(CSItem);
                            }
                            if (groupList.Count > 0)
                            {
                                csItem.GroupConfig = new Dictionary<uint, List<ConfigFieldsItem>>
                                {
                                    { configId, groupList }
                                };
                            }
                        }
                    }
                    // When no group sub-field was kept, the item adopts the reference's
                    // GroupConfig object after blanking every value in it. The reference and the
                    // new item then share the same lists.
                    if (groupList.Count == 0 && ConfigParamItems.Exists(c => c.Id == csItem.Id) && ConfigParamItems.First(c => c.Id == csItem.Id).GroupConfig != null)
                    {
                        foreach (KeyValuePair<uint, List<ConfigFieldsItem>> kVPair in ConfigParamItems.First(c => c.Id == csItem.Id).GroupConfig)
                        {
                            foreach (ConfigFieldsItem group in kVPair.Value)
                            {
                                group.Value = string.Empty;
                            }
                        }
                        csItem.GroupConfig = ConfigParamItems.First(c => c.Id == csItem.Id).GroupConfig;
                    }
                    #endregion

                    // Only BIT checkbox items carry child and ext configuration. For them the
                    // child-config node is required, while the ext-config node is optional.
                    if (csItem.ControlType == ConfigControlType.CHECKBOX && csItem.DataType == ConfigDataType.BIT)
                    {
                        uint checkState = uint.TryParse(xNode.SelectSingleNode(subNodeCheckState).InnerText.Trim(), out checkState) ? uint.Parse(xNode.SelectSingleNode(subNodeCheckState).InnerText.Trim()) : 0;
                        csItem.CheckState = checkState;
                        uint maxSelection = uint.TryParse(xNode.SelectSingleNode(subNodeMaxSelection).InnerText.Trim(), out maxSelection) ? uint.Parse(xNode.SelectSingleNode(subNodeMaxSelection).InnerText.Trim()) : 0;
                        csItem.MaxSelection = maxSelection;

                        #region ChildConfig & ExtConfig
                        csItem.ChildConfig = null;
                        csItem.ExtConfig = null;
                        foreach (XmlNode child in xNode.SelectSingleNode(subNodeChildConfig).ChildNodes)
                        {
                            // Each child element's configId and sequence number come from
                            // attributes. Text that is not numeric gives 0, so unnumbered children
                            // all land in sequence 0.
                            uint configId = uint.TryParse(child.Attributes[subNodeConfigId].InnerText.Trim(), out uValue) ? uValue : 0;

                            uint seqType = uint.TryParse(child.Attributes[subNodeSeqConfig].InnerText.Trim(), out uValue) ? uValue : 0;
                            List<ConfigFieldsItem> childList = new List<ConfigFieldsItem>();

                            // Picks a reference item whose leading fields are copied in front of
                            // the saved fields when the child has a known short shape. The shapes
                            // are TELEGRAM with 2 nodes, A/B time with 3 or 5, TSS with 3, and HS
                            // with 5 or 6. Any other combination yields 0 and no prefix.
                            uint selConfig = (csItem.Id == TELEGRAM_ID && ConfigParamItems.Exists(f => f.Id == TELEGRAM_ID) && child.ChildNodes.Count == 2)
                                ? TELEGRAM_ID : (csItem.Id == A_B_TIME_ID && ConfigParamItems.Exists(f => f.Id == A_B_TIME_ID) && (child.ChildNodes.Count == 5 || child.ChildNodes.Count == 3))
                                ? A_B_TIME_ID : (csItem.Id == TSS_ID && ConfigParamItems.Exists(f => f.Id == TSS_ID) && child.ChildNodes.Count == 3)
                                ? TSS_ID : (csItem.Id == HS_ID && ConfigParamItems.Exists(f => f.Id == HS_ID) && (child.ChildNodes.Count == 5 || child.ChildNodes.Count == 6))
                                ? HS_ID : 0;
                            // For HS, the reference's sequence-0 fields at index 0 and 1 are
                            // always copied, and index 2 only when the child has 5 nodes. So 5
                            // saved nodes get 3 prefix fields and 6 saved nodes get 2. The
                            // reference must hold sequence 0 for this configId.
                            if ((selConfig != 0) && csItem.Id == HS_ID && ConfigParamItems.Exists(f => f.Id == HS_ID))
                            {
                                ConfigParamItems.First(f => f.Id == selConfig).ChildConfig[configId].TryGetValue(0, out List<ConfigFieldsItem> fieldList);
                                for (int i = 0, count = 2; i <= count; i++)
                                {
                                    if ((i != count) || (i == count && child.ChildNodes.Count == 5))
                                    {
                                        ConfigFieldsItem itemField = new ConfigFieldsItem
                                        {
                                            PairKey = fieldList[i].PairKey,
                                            Id = configId,
                                            DataType = fieldList[i].DataType,
                                            ControlType = fieldList[i].ControlType,
                                            Length = fieldList[i].Length,
                                            DisplayLength = fieldList[i].DisplayLength,
                                            Name = fieldList[i].Name,
                                            MinValue = fieldList[i].MinValue,
                                            MaxValue = fieldList[i].MaxValue,
                                            MinLength = fieldList[i].MinLength,
                                            MaxLength = fieldList[i].MaxLength,
                                            Value = fieldList[i].Value
                                        };
                                        childList.Add(itemField);
                                    }
                                }
                            }
                            else if ((selConfig != 0) && configId != TELEGRAM_FN_SEQ_ID)
                            {
                                ConfigParamItems.First(f => f.Id == selConfig).ChildConfig[configId].TryGetValue(0, out List<ConfigFieldsItem> fieldList);
                                ConfigFieldsItem itemField = new ConfigFieldsItem
                                {
                                    PairKey = fieldList[0].PairKey,
                                    Id = configId,
                                    DataType = fieldList[0].DataType,
                                    ControlType = fieldList[0].ControlType,
                                    Length = fieldList[0].Length,
                                    DisplayLength = fieldList[0].DisplayLength,
                                    Name = fieldList[0].Name,
                                    MinValue = fieldList[0].MinValue,
                                    MaxValue = fieldList[0].MaxValue,
                                    MinLength = fieldList[0].MinLength,
                                    MaxLength = fieldList[0].MaxLength,
                                    Value = fieldList[0].Value
                                };
                                childList.Add(itemField);
                            }

                            foreach (XmlNode subchild in child.ChildNodes)
                            {
                                string pKey = subchild.Attributes[subNodePairKey].InnerText.Trim();
                                // When a reference item exists, min and max come from the field
                                // with the same name in the first sequence of the reference's
                                // configId entry. That field must exist, or the null result
                                // throws. Without a reference, the node values are used, with 0
                                // for non-numeric text.
                                ConfigFieldsItem CSItem = new ConfigFieldsItem
                                {
                                    PairKey = pKey,
                                    Id = configId,
                                    DataType = GetDataType(subchild.SelectSingleNode(subNodeDataType).InnerText.Trim()),
                                    ControlType = GetControlType(subchild.SelectSingleNode(subNodeControlType).InnerText.Trim()),
                                    Length = uint.TryParse(subchild.SelectSingleNode(subNodeLength).InnerText.Trim(), out uValue) ? uValue : 0,
                                    DisplayLength = uint.TryParse(subchild.SelectSingleNode(subNodeDisplayLength).InnerText.Trim(), out uValue) ? uValue : 0,
                                    Name = subchild.SelectSingleNode(subNodeName).InnerText.Trim(),
                                    MinValue = ConfigParamItems.Count <= 0 || !ConfigParamItems.Exists(f => f.Id == csItem.Id) ?
                                    (long.TryParse(subchild.SelectSingleNode(subNodeMinValue).InnerText.Trim(), out nValue) ? nValue : 0) :
                                    ConfigParamItems.Find(f => f.Id == csItem.Id).ChildConfig[configId].Values.ElementAt(0).Find(c =>
                                    c.Name.Equals(subchild.SelectSingleNode(subNodeName).InnerText.Trim())).MinValue,
                                    MaxValue = ConfigParamItems.Count <= 0 || !ConfigParamItems.Exists(f => f.Id == csItem.Id) ?
                                    (long.TryParse(subchild.SelectSingleNode(subNodeMaxValue).InnerText.Trim(), out nValue) ? nValue : 0) :
                                    ConfigParamItems.Find(f => f.Id == csItem.Id).ChildConfig[configId].Values.ElementAt(0).Find(c =>
                                    c.Name.Equals(subchild.SelectSingleNode(subNodeName).InnerText.Trim())).MaxValue,
                                    MinLength = long.TryParse(subchild.SelectSingleNode(subNodeMinLength).InnerText.Trim(), out nValue) ? nValue : 0,
                                    MaxLength = long.TryParse(subchild.SelectSingleNode(subNodeMaxLength).InnerText.Trim(), out nValue) ? nValue : 0,
                                    Value = subchild.SelectSingleNode(subNodeValue).InnerText.Trim(),
                                };
                                if (CSItem.ControlType == ConfigControlType.COMBOBOX)
                                {
                                    CSItem.Options = new Dictionary<string, string>();
                                    foreach (XmlNode xOption in subchild.SelectSingleNode(subNodeOptions).ChildNodes)
                                    {
                                        CSItem.Options.Add(xOption.Attributes[subNodeOptionKey].InnerText.Trim(), xOption.Attributes[subNodeOptionValue].InnerText.Trim());
                                    }
                                }
                                childList.Add(CSItem);
                            }
                            // With a reference present and a different field count, reference
                            // fields missing by name are appended with their type and limits but
                            // no Value. For example, reference fields A, B, C and saved fields A,
                            // B give A, B, C.
                            if (childList.Count > 0)
                            {
                                if (ConfigParamItems.Count > 0)
                                {
                                    if (childList.Count != ConfigParamItems.First(c => c.Id == csItem.Id).ChildConfig[configId].Values.ElementAt(0).Count)
                                    {
                                        foreach (ConfigFieldsItem chItem in ConfigParamItems.First(c => c.Id == csItem.Id).ChildConfig[configId].Values.ElementAt(0))
                                        {
                                            if (!childList.Exists(c => c.Name.Equals(chItem.Name)))
                                            {
                                                childList.Add(new ConfigFieldsItem
                                                {
                                                    PairKey = chItem.PairKey,
                                                    Id = chItem.Id,
                                                    DataType = chItem.DataType,
                                                    ControlType = chItem.ControlType,
                                                    Length = chItem.Length,
                                                    DisplayLength = chItem.DisplayLength,
                                                    Name = chItem.Name,
                                                    MinValue = chItem.MinValue,
                                                    MaxValue = chItem.MaxValue,
                                                    MinLength = chItem.MinLength,
                                                    MaxLength = chItem.MaxLength
                                                });
                                            }
                                        }
                                    }
                                }
                                if (csItem.ChildConfig == null)
                                {
                                    csItem.ChildConfig = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>();
                                }
                                // A repeated configId adds another sequence under it. A repeated
                                // sequence number for the same configId makes Add throw and fails
                                // the load.
                                if (csItem.ChildConfig.Keys.Contains(configId))
                                {
                                    Dictionary<uint, List<ConfigFieldsItem>> dict = csItem.ChildConfig[configId];
                                    dict.Add(seqType, childList);
                                    csItem.ChildConfig[configId] = dict;
                                }
                                else
                                {
                                    Dictionary<uint, List<ConfigFieldsItem>> dict = new Dictionary<uint, List<ConfigFieldsItem>>
                                    {
                                        { seqType, childList }
                                    };
                                    csItem.ChildConfig.Add(configId, dict);
                                }
                            }
                        }

                        // Latched relay: reference child IDs missing from the saved item are added
                        // from the reference's sequence 0. The values in every reference sequence
                        // are blanked first, and the same list objects are inserted, not copies.
                        if (csItem.Id == LATCHED_RELAY_ID)
                        {
                            if (ConfigParamItems.Any(f => f.Id == LATCHED_RELAY_ID))
                            {
                                if (csItem.ChildConfig == null || csItem.ChildConfig.Count != ConfigParamItems.First(f => f.Id == LATCHED_RELAY_ID).ChildConfig.Count)
                                {
                                    if (csItem.ChildConfig == null)
                                    {
                                        csItem.ChildConfig = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>();
                                    }
                                    foreach (KeyValuePair<uint, Dictionary<uint, List<ConfigFieldsItem>>> item in ConfigParamItems.First(c => c.Id == csItem.Id).ChildConfig)
                                    {
                                        if (!csItem.ChildConfig.ContainsKey(item.Key))
                                        {
                                            foreach (KeyValuePair<uint, List<ConfigFieldsItem>> seqItem in item.Value)
                                            {
                                                foreach (ConfigFieldsItem configItem in seqItem.Value)
                                                {
                                                    configItem.Value = string.Empty;
                                                }
                                                if (seqItem.Key == 0)
                                                {
                                                    Dictionary<uint, List<ConfigFieldsItem>> dict = new Dictionary<uint, List<ConfigFieldsItem>>
                                                    {
                                                        { seqItem.Key, seqItem.Value }
                                                    };
                                                    csItem.ChildConfig.Add(item.Key, dict);
                                                }
                                            }
                                        }
                                    }
                                    // When the LATCHED_RELAY_SEQ_ID and LATCHED_RELAY_ESTOP_ID
                                    // entries differ in sequence count, each sequence key found
                                    // only under the former gets the latter's sequence-0 list
                                    // object. Both IDs and that sequence 0 must exist at this
                                    // point.
                                    if (csItem.ChildConfig[LATCHED_RELAY_SEQ_ID].Values.Count != csItem.ChildConfig[LATCHED_RELAY_ESTOP_ID].Values.Count)
                                    {
                                        foreach (KeyValuePair<uint, List<ConfigFieldsItem>> item in csItem.ChildConfig[LATCHED_RELAY_SEQ_ID])
                                        {
                                            if (!csItem.ChildConfig[LATCHED_RELAY_ESTOP_ID].ContainsKey(item.Key))
                                            {
                                                KeyValuePair<uint, List<ConfigFieldsItem>> kValue = new KeyValuePair<uint, List<ConfigFieldsItem>>(item.Key, csItem.ChildConfig[LATCHED_RELAY_ESTOP_ID][0]);
                                                csItem.ChildConfig[LATCHED_RELAY_ESTOP_ID].Add(kValue.Key, kValue.Value);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (csItem.Id == TELEGRAM_ID)
                        {
                            if (ConfigParamItems.Any(f => f.Id == TELEGRAM_ID))
                            {
                                // Telegram: missing child entries are copied from the reference's
                                // sequence 0. Unlike latched relay, values are kept. A telegram
                                // with no child nodes starts from an empty ChildConfig.
                                if (csItem.ChildConfig == null || ConfigParamItems.First(f => f.Id == TELEGRAM_ID).ChildConfig.Count != csItem.ChildConfig.Count)
                                {
                                    if (csItem.ChildConfig == null)
                                    {
                                        csItem.ChildConfig = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>();
                                    }
                                    foreach (KeyValuePair<uint, Dictionary<uint, List<ConfigFieldsItem>>> item in ConfigParamItems.First(c => c.Id == csItem.Id).ChildConfig)
                                    {
                                        if (!csItem.ChildConfig.ContainsKey(item.Key))
                                        {
                                            foreach (KeyValuePair<uint, List<ConfigFieldsItem>> seqItem in item.Value)
                                            {
                                                // Only sequence 0 is taken, and the list object is
                                                // shared with the reference.
                                                if (seqItem.Key == 0)
                                                {
                                                    Dictionary<uint, List<ConfigFieldsItem>> dict = new Dictionary<uint, List<ConfigFieldsItem>>
                                                    {
                                                        { seqItem.Key, seqItem.Value }
                                                    };
                                                    csItem.ChildConfig.Add(item.Key, dict);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (csItem.Id == DIGITAL_OUT_ID)
                        {
                            // Digital out: reference child IDs missing from the saved item are
                            // added with the reference's whole sequence map, shared and not
                            // blanked. If the telegram function-sequence ID is missing while the
                            // last key is LATCHED_RELAY_ID, that entry is removed, the
                            // function-sequence sequence 0 is added, then the latched entry is
                            // added again.
                            if (ConfigParamItems.Any(f => f.Id == DIGITAL_OUT_ID))
                            {
                                if (csItem.ChildConfig == null || ConfigParamItems.First(f => f.Id == DIGITAL_OUT_ID).ChildConfig.Count != csItem.ChildConfig.Count)
                                {
                                    if (csItem.ChildConfig == null)
                                    {
                                        csItem.ChildConfig = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>();
                                    }
                                    foreach (KeyValuePair<uint, Dictionary<uint, List<ConfigFieldsItem>>> item in ConfigParamItems.First(c => c.Id == csItem.Id).ChildConfig)
                                    {
                                        if (!csItem.ChildConfig.ContainsKey(item.Key))
                                        {
                                            if (item.Key == TELEGRAM_FN_SEQ_ID)
                                            {
                                                if (csItem.ChildConfig.Count > 0 && csItem.ChildConfig.ElementAt(csItem.ChildConfig.Count - 1).Key == LATCHED_RELAY_ID)
                                                {
                                                    KeyValuePair<uint, Dictionary<uint, List<ConfigFieldsItem>>> telFnSeq = csItem.ChildConfig.ElementAt(csItem.ChildConfig.Count - 1);
                                                    csItem.ChildConfig.Remove(LATCHED_RELAY_ID);
                                                    csItem.ChildConfig.Add(item.Key, new Dictionary<uint, List<ConfigFieldsItem>>()
                                                    {
                                                        {item.Value.First(c => c.Key == 0).Key, item.Value.First(c => c.Key == 0).Value }
                                                    });
                                                    csItem.ChildConfig.Add(telFnSeq.Key, telFnSeq.Value);
                                                    continue;
                                                }
                                            }
                                            csItem.ChildConfig.Add(item.Key, item.Value);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                        // Ext config is optional. Each child element becomes one sequence under
                        // its configId, stored with the same rules as the child config above.
                        if (xNode.SelectSingleNode(subNodeExtConfig) != null)
                        {
                            foreach (XmlNode child in xNode.SelectSingleNode(subNodeExtConfig).ChildNodes)
                            {
                                uint configId = uint.TryParse(child.Attributes[subNodeConfigId].InnerText.Trim(), out uValue) ? uValue : 0;

                                uint seqType = uint.TryParse(child.Attributes[subNodeSeqConfig].InnerText.Trim(), out uValue) ? uValue : 0;
                                List<ConfigFieldsItem> childList = new List<ConfigFieldsItem>();
                                foreach (XmlNode subchild in child.ChildNodes)
                                {
                                    string pKey = subchild.Attributes[subNodePairKey].InnerText.Trim();
                                    // For TELEGRAM_ID's OCU_LATCHED_ID block, data type, control
                                    // type and max length come from the reference's first
                                    // sequence, matched by pair key. Min and max come from the
                                    // reference by name whenever it has entries for this configId.
                                    // Options come through FillDropDown, which returns the options
                                    // of a reference item whose Id equals configId, if there is
                                    // one.
                                    ConfigFieldsItem CSItem = new ConfigFieldsItem
                                    {
                                        PairKey = pKey,
                                        Id = configId,
                                        DataType = (ConfigParamItems.Count > 0 && csItem.Id == TELEGRAM_ID && configId == OCU_LATCHED_ID && ConfigParamItems.Find(f => f.Id == TELEGRAM_ID).ExtConfig[OCU_LATCHED_ID].Values.Count > 0) ? ConfigParamItems.Find(f => f.Id == TELEGRAM_ID).ExtConfig[OCU_LATCHED_ID].Values.ElementAt(0).First(p => p.PairKey.Equals(pKey)).DataType : GetDataType(subchild.SelectSingleNode(subNodeDataType).InnerText.Trim()),
                                        ControlType = (ConfigParamItems.Count > 0 && csItem.Id == TELEGRAM_ID && configId == OCU_LATCHED_ID && ConfigParamItems.Find(f => f.Id == TELEGRAM_ID).ExtConfig[OCU_LATCHED_ID].Values.Count > 0) ? ConfigParamItems.Find(f => f.Id == TELEGRAM_ID).ExtConfig[OCU_LATCHED_ID].Values.ElementAt(0).First(p => p.PairKey.Equals(pKey)).ControlType : GetControlType(subchild.SelectSingleNode(subNodeControlType).InnerText.Trim()),
                                        Length = uint.TryParse(subchild.SelectSingleNode(subNodeLength).InnerText.Trim(), out uValue) ? uValue : 0,
                                        DisplayLength = uint.TryParse(subchild.SelectSingleNode(subNodeDisplayLength).InnerText.Trim(), out uValue) ? uValue : 0,
                                        Name = subchild.SelectSingleNode(subNodeName).InnerText.Trim(),
                                        MinValue = ConfigParamItems.Count <= 0 || ConfigParamItems.Find(f => f.Id == csItem.Id).ExtConfig[configId].Values.Count <= 0 ?
                                        (long.TryParse(subchild.SelectSingleNode(subNodeMinValue).InnerText.Trim(), out nValue) ? nValue : 0) :
                                        ConfigParamItems.Find(f => f.Id == csItem.Id).ExtConfig[configId].Values.ElementAt(0).Find(c =>
                                        c.Name.Equals(subchild.SelectSingleNode(subNodeName).InnerText.Trim())).MinValue,
                                        MaxValue = ConfigParamItems.Count <= 0 || ConfigParamItems.Find(f => f.Id == csItem.Id).ExtConfig[configId].Values.Count <= 0 ?
                                        (long.TryParse(subchild.SelectSingleNode(subNodeMaxValue).InnerText.Trim(), out nValue) ? nValue : 0) :
                                        ConfigParamItems.Find(f => f.Id == csItem.Id).ExtConfig[configId].Values.ElementAt(0).Find(c =>
                                        c.Name.Equals(subchild.SelectSingleNode(subNodeName).InnerText.Trim())).MaxValue,
                                        MinLength = long.TryParse(subchild.SelectSingleNode(subNodeMinLength).InnerText.Trim(), out nValue) ? nValue : 0,
                                        MaxLength = (ConfigParamItems.Count > 0 && csItem.Id == TELEGRAM_ID && configId == OCU_LATCHED_ID && ConfigParamItems.Find(f => f.Id == TELEGRAM_ID).ExtConfig[OCU_LATCHED_ID].Values.Count > 0) ?
                                        ConfigParamItems.Find(f => f.Id == TELEGRAM_ID).ExtConfig[OCU_LATCHED_ID].Values.ElementAt(0).First(p => p.PairKey.Equals(pKey)).MaxLength :
                                        (long.TryParse(subchild.SelectSingleNode(subNodeMaxLength).InnerText.Trim(), out nValue) ? nValue : 0),
                                        Value = subchild.SelectSingleNode(subNodeValue).InnerText.Trim(),
                                        Options = (GetControlType(subchild.SelectSingleNode(subNodeControlType).InnerText.Trim()) == ConfigControlType.COMBOBOX) ? FillDropDown(configId, subchild, subNodeOptions, subNodeOptionKey, subNodeOptionValue) : null,
                                    };
                                    childList.Add(CSItem);
                                }
                                if (childList.Count > 0)
                                {
                                    if (csItem.ExtConfig == null)
                                    {
                                        csItem.ExtConfig = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>();
                                    }
                                    if (csItem.ExtConfig.Keys.Contains(configId))
                                    {
                                        Dictionary<uint, List<ConfigFieldsItem>> dict = csItem.ExtConfig[configId];
                                        dict.Add(seqType, childList);
                                        csItem.ExtConfig[configId] = dict;
                                    }
                                    else
                                    {
                                        Dictionary<uint, List<ConfigFieldsItem>> dict = new Dictionary<uint, List<ConfigFieldsItem>>
                                        {
                                            { seqType, childList }
                                        };
                                        csItem.ExtConfig.Add(configId, dict);
                                    }
                                }
                            }
                        }
                        // Telegram ext config: missing reference ext IDs get the reference's first
                        // sequence list as sequence 0. OCU_LATCHED_ID then gains one key per
                        // TELEGRAM_ID child sequence, all pointing at its sequence-0 list. For
                        // example, child keys 0, 1, 2 with ext key 0 add ext keys 1 and 2.
                        if (csItem.Id == TELEGRAM_ID)
                        {
                            if (ConfigParamItems.Any(f => f.Id == TELEGRAM_ID))
                            {
                                if (csItem.ExtConfig == null || ConfigParamItems.First(f => f.Id == TELEGRAM_ID).ExtConfig.Count != csItem.ExtConfig.Count)
                                {
                                    if (csItem.ExtConfig == null)
                                    {
                                        csItem.ExtConfig = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>();
                                    }
                                    foreach (KeyValuePair<uint, Dictionary<uint, List<ConfigFieldsItem>>> item in ConfigParamItems.First(c => c.Id == csItem.Id).ExtConfig)
                                    {
                                        if (!csItem.ExtConfig.ContainsKey(item.Key))
                                        {
                                            KeyValuePair<uint, Dictionary<uint, List<ConfigFieldsItem>>> kValue = new KeyValuePair<uint, Dictionary<uint, List<ConfigFieldsItem>>>(item.Key, new Dictionary<uint, List<ConfigFieldsItem>>() { { 0, item.Value.ElementAt(0).Value } });
                                            csItem.ExtConfig.Add(kValue.Key, kValue.Value);
                                        }
                                    }
                                    if (csItem.ExtConfig[OCU_LATCHED_ID].Count != csItem.ChildConfig[TELEGRAM_ID].Count)
                                    {
                                        foreach (var item in csItem.ChildConfig[TELEGRAM_ID])
                                        {
                                            if (!csItem.ExtConfig[OCU_LATCHED_ID].Keys.Contains(item.Key))
                                            {
                                                Dictionary<uint, List<ConfigFieldsItem>> dict = csItem.ExtConfig[OCU_LATCHED_ID];
                                                dict.Add(item.Key, csItem.ExtConfig[OCU_LATCHED_ID][0]);
                                                csItem.ExtConfig[OCU_LATCHED_ID] = dict;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (csItem.ControlType == ConfigControlType.MULTI_FIELD)
                    {
                        // Multi-field items read their parts from the subconfig node. When the
                        // reference has at least i + 1 parts, the control type, name, max value
                        // and options at position i come from the reference. All parts take the
                        // parent's Measurement and the reference SubType when a reference exists.
                        List<ConfigFieldsItem> subConfig = new List<ConfigFieldsItem>();
                        int i = 0;
                        foreach (XmlNode sub in xNode.SelectSingleNode(subNodeSubConfig).ChildNodes)
                        {
                            ConfigFieldsItem CSItem = new ConfigFieldsItem
                            {
                                Id = csItem.Id,
                                Iteration = csItem.Iteration,
                                MasterType = csItem.MasterType,
                                SubType = ConfigParamItems.Exists(f => f.Id == csItem.Id) ? ConfigParamItems.First(f => f.Id == csItem.Id).SubType : csItem.SubType,
                                DisplayGroup = csItem.DisplayGroup,
                                DeviceType = csItem.DeviceType,
                                DataType = GetDataType(sub.SelectSingleNode(subNodeDataType).InnerText.Trim()),
                                ControlType = (ConfigParamItems.Exists(f => f.Id == csItem.Id) && (ConfigParamItems.First(f => f.Id == csItem.Id).SubConfig != null && (ConfigParamItems.First(f => f.Id == csItem.Id).SubConfig.Count - 1) >= i)) ? ConfigParamItems.First(f => f.Id == csItem.Id).SubConfig.ElementAt(i).ControlType : GetControlType(sub.SelectSingleNode(subNodeControlType).InnerText.Trim()),
                                Length = uint.TryParse(sub.SelectSingleNode(subNodeLength).InnerText.Trim(), out uValue) ? uValue : 0,
                                DisplayLength = uint.TryParse(sub.SelectSingleNode(subNodeDisplayLength).InnerText.Trim(), out uValue) ? uValue : 0,
                                Name = (ConfigParamItems.Exists(f => f.Id == csItem.Id) && (ConfigParamItems.First(f => f.Id == csItem.Id).SubConfig != null && (ConfigParamItems.First(f => f.Id == csItem.Id).SubConfig.Count - 1) >= i)) ? ConfigParamItems.First(f => f.Id == csItem.Id).SubConfig.ElementAt(i).Name : sub.SelectSingleNode(subNodeName).InnerText.Trim(),
                                Measurement = xNode.SelectSingleNode(subNodeMeasure).InnerText.Trim(),
                                MinValue = long.TryParse(sub.SelectSingleNode(subNodeMinValue).InnerText.Trim(), out nValue) ? nValue : 0,
                                MaxValue = (ConfigParamItems.Exists(f => f.Id == csItem.Id) && (ConfigParamItems.First(f => f.Id == csItem.Id).SubConfig != null && (ConfigParamItems.First(f => f.Id == csItem.Id).SubConfig.Count - 1) >= i)) ? ConfigParamItems.First(f => f.Id == csItem.Id).SubConfig.ElementAt(i).MaxValue : (long.TryParse(sub.SelectSingleNode(subNodeMaxValue).InnerText.Trim(), out nValue) ? nValue : 0),
                                MinLength = long.TryParse(sub.SelectSingleNode(subNodeMinLength).InnerText.Trim(), out nValue) ? nValue : 0,
                                MaxLength = long.TryParse(sub.SelectSingleNode(subNodeMaxLength).InnerText.Trim(), out nValue) ? nValue : 0,
                                Value = sub.SelectSingleNode(subNodeValue).InnerText.Trim(),
                            };
                            if (CSItem.ControlType == ConfigControlType.COMBOBOX)
                            {
                                CSItem.Options = (ConfigParamItems.Exists(f => f.Id == csItem.Id) && (ConfigParamItems.First(f => f.Id == csItem.Id).SubConfig != null && (ConfigParamItems.First(f => f.Id == csItem.Id).SubConfig.Count - 1) >= i)) ? ConfigParamItems.First(f => f.Id == csItem.Id).SubConfig.ElementAt(i).Options : FillDropDown(csItem.Id, sub, subNodeOptions, subNodeOptionKey, subNodeOptionValue, false);
                            }
                            // The second sub-field of the SELDELIN program, when set and not "NONE",
                            // becomes the current program with Id 1.
                            if (csItem.Id == SELDELIN_PROGRAM_ID && i == 1 && !string.IsNullOrEmpty(CSItem.Value) && !CSItem.Value.Equals(mResourceManager.GetString("NONE")))
                            {
                                GeneralMethods.SeldelinProgramData = new SeldelinProgram { ProgId = (ushort)1, ProgName = CSItem.Value };
                            }
                            subConfig.Add(CSItem);
                            // Position counter for the reference lookups and the second-part
                            // program test above. It starts at 0 for the first part.
                            i++;
                        }
                        csItem.SubConfig = subConfig;
                    }

                    #region Default value for Device type dependant items
                    // Power, BLE power and MA keep the reference measurement. Power and BLE power
                    // also keep the reference length and display length. All other items read
                    // their nodes, with 0 when the text is not numeric.
                    csItem.Measurement = ((csItem.Id == POWER_ID || csItem.Id == BLE_POWER_ID || csItem.Id == MA_ID) && ConfigParamItems.Exists(f => f.Id == csItem.Id)) ?
                        ConfigParamItems.First(f => f.Id == csItem.Id).Measurement : xNode.SelectSingleNode(subNodeMeasure).InnerText.Trim();
                    csItem.Length = ((csItem.Id == POWER_ID || csItem.Id == BLE_POWER_ID) && ConfigParamItems.Exists(f => f.Id == csItem.Id)) ?
                        ConfigParamItems.First(f => f.Id == csItem.Id).Length : (uint.TryParse(xNode.SelectSingleNode(subNodeLength).InnerText.Trim(), out uValue) ? uValue : 0);
                    csItem.DisplayLength = ((csItem.Id == POWER_ID || csItem.Id == BLE_POWER_ID) && ConfigParamItems.Exists(f => f.Id == csItem.Id)) ?
                        ConfigParamItems.First(f => f.Id == csItem.Id).DisplayLength : (uint.TryParse(xNode.SelectSingleNode(subNodeDisplayLength).InnerText.Trim(), out uValue) ? uValue : 0);
                    // TryParse sets nValue to 0 when parsing fails, so a blank min or max becomes
                    // 0.
                    long.TryParse(xNode.SelectSingleNode(subNodeMinValue).InnerText.Trim(), out nValue);
                    // F1 always gets min and max 0. MCU delay, RSSI, power and BLE power keep the
                    // reference limits when a reference exists. All other items use the parsed
                    // node value.
                    csItem.MinValue = (csItem.Id == F1_ID) ? 0 : ((csItem.Id == MCU_DELAY_ID || csItem.Id == RSSI_ID || csItem.Id == POWER_ID || csItem.Id == BLE_POWER_ID) && ConfigParamItems.Exists(f => f.Id == csItem.Id)) ?
                        ConfigParamItems.First(f => f.Id == csItem.Id).MinValue : nValue;
                    long.TryParse(xNode.SelectSingleNode(subNodeMaxValue).InnerText.Trim(), out nValue);
                    csItem.MaxValue = (csItem.Id == F1_ID) ? 0 : ((csItem.Id == MCU_DELAY_ID || csItem.Id == RSSI_ID || csItem.Id == POWER_ID || csItem.Id == BLE_POWER_ID) && ConfigParamItems.Exists(f => f.Id == csItem.Id)) ?
                        ConfigParamItems.First(f => f.Id == csItem.Id).MaxValue : nValue;
                    csItem.MinLength = long.TryParse(xNode.SelectSingleNode(subNodeMinLength).InnerText.Trim(), out nValue) ? nValue : 0;
                    csItem.MaxLength = long.TryParse(xNode.SelectSingleNode(subNodeMaxLength).InnerText.Trim(), out nValue) ? nValue : 0;
                    // The listed IDs keep the reference name, so a saved file cannot rename them.
                    csItem.Name = ((csItem.Id == CONTROLLER_AUTOLINK_DELAY_ID || csItem.Id == REM_LEGACY_MODE_ID || csItem.Id == RSSI_ID ||
                        csItem.Id == MCU_DELAY_ID || csItem.Id == LATCHED_RELAY_ID || csItem.Id == MA_ID || csItem.Id == SA_ID)
                        && ConfigParamItems.Exists(f => f.Id == csItem.Id)) ? ConfigParamItems.First(f => f.Id == csItem.Id).Name : xNode.SelectSingleNode(subNodeName).InnerText.Trim();
                    // A missing description node falls back to the reference description or empty
                    // text. REM_LEGACY_MODE_ID always keeps the reference description when a
                    // reference exists. Otherwise the node text is used.
                    csItem.Description = xNode.SelectSingleNode(subNodeDescription) == null ? (ConfigParamItems.Exists(x => x.Id == csItem.Id) ? ConfigParamItems.First(x => x.Id == csItem.Id).Description : string.Empty) : (csItem.Id == REM_LEGACY_MODE_ID && ConfigParamItems.Exists(f => f.Id == REM_LEGACY_MODE_ID))
                        ? ConfigParamItems.First(f => f.Id == REM_LEGACY_MODE_ID).Description : xNode.SelectSingleNode(subNodeDescription).InnerText.Trim();
                    #endregion
                    if (csItem.ControlType == ConfigControlType.COMBOBOX)
                    {
                        // FillDropDown returns the reference item's own options dictionary when
                        // one exists. For SAC_ID it may also rewrite the value node that is read
                        // just below.
                        csItem.Options = FillDropDown(csItem.Id, xNode, subNodeOptions, subNodeOptionKey, subNodeOptionValue);
                    }
                    // Iterative items in saved files store data-ID to value pairs from the value
                    // node's children. A repeated data ID makes Add throw, and a non-numeric one
                    // makes uint.Parse throw. Embedded iterative items take the else branch and
                    // keep the plain value text.
                    if (csItem.Iteration && isLocal)
                    {
                        csItem.IterativeValue = new Dictionary<uint, string>();
                        foreach (XmlNode xNode1 in xNode.SelectSingleNode(subNodeValue).ChildNodes)
                        {
                            csItem.IterativeValue.Add(uint.Parse(xNode1.Attributes[subNodeDataId].InnerText.Trim()), xNode1.Attributes[subNodeDataValue].InnerText.Trim());
                        }
                    }
                    else
                    {
                        csItem.Value = xNode.SelectSingleNode(subNodeValue).InnerText.Trim();
                        // Legacy option texts are replaced by the reference's current text under
                        // option key "0" or "1". A matching reference item with those keys must
                        // exist, or First or the indexer throws and the load fails.
                        if (csItem.Id == REM_LEGACY_MODE_ID && csItem.ControlType == ConfigControlType.COMBOBOX && !string.IsNullOrEmpty(csItem.Value))
                        {
                            if (csItem.Value.Equals(mResourceManager.GetString("OP_MODE_OPTION_STANDARD")) || csItem.Value.Equals(mResourceManager.GetString("OP_MODE_OPTION_STANDARD_ONLY")))
                            {
                                csItem.Value = ConfigParamItems.First(f => f.Id == csItem.Id).Options["0"];
                            }
                            else if (csItem.Value.Equals(mResourceManager.GetString("OP_MODE_OPTION_LEGACY")))
                            {
                                csItem.Value = ConfigParamItems.First(f => f.Id == csItem.Id).Options["1"];
                            }
                        }
                        if (csItem.Id == CONTROLLER_MODE_ID && csItem.ControlType == ConfigControlType.COMBOBOX && !string.IsNullOrEmpty(csItem.Value))
                        {
                            if (csItem.Value.Equals(mResourceManager.GetString("OPTION_OLD_CONTROLLER_MODE")))
                            {
                                csItem.Value = ConfigParamItems.First(f => f.Id == csItem.Id).Options["1"];
                            }
                        }
                        if (csItem.Id == OPERATION_MODE_ID && csItem.ControlType == ConfigControlType.COMBOBOX && !string.IsNullOrEmpty(csItem.Value))
                        {
                            if (csItem.Value.Equals(mResourceManager.GetString("OP_MODE_OPTION_STANDARD_ONLY")))
                            {
                                csItem.Value = ConfigParamItems.First(f => f.Id == csItem.Id).Options["0"];
                            }
                        }
                        // The value is a hex string with a two-character prefix, expanded to 4
                        // bits per digit and then reversed so that index 0 is the lowest bit. For
                        // example, "0x05" becomes "00000101", which reversed is "10100000", so
                        // bits for keys 1 and 3 are set.
                        if (!string.IsNullOrEmpty(csItem.Value) && csItem.ChildConfig != null && csItem.ChildConfig.Count > 0)
                        {
                            char[] cValue = string.Join(string.Empty,
                                csItem.Value.Substring(2).Select(
                                    c => Convert.ToString(Convert.ToInt32(c.ToString(), 16), 2).PadLeft(4, '0'))).ToCharArray();
                            Array.Reverse(cValue);
                            // Not applied to digital out or latched relay. On MCU or XBMCU
                            // devices, a non-zero, non-exempt sequence key whose bit is clear
                            // rejects the load. On any device, a set bit with no matching key also
                            // rejects it. With "0x05", key 2 fails the first test and a missing
                            // key 3 fails the second.
                            if (csItem.Id != DIGITAL_OUT_ID && csItem.Id != LATCHED_RELAY_ID)
                            {
                                foreach (var item in csItem.ChildConfig.ElementAt(0).Value)
                                {
                                    if (item.Key != 0 &&
                                        cValue[(int)item.Key - 1] != '1' &&
                                        (GeneralMethods.DeviceType == ConfigDeviceType.MCU && !Mcu_NonConfig_RelayList.Contains(item.Key)
                                        || GeneralMethods.IsDeviceXbmcu() && !Xbmcu_NonConfig_RelayList.Contains(item.Key)))
                                    {
                                        return false;
                                    }
                                }
                                for (uint i = 0; i < cValue.Length; i++)
                                {
                                    // Subtracting 48, the code of '0', turns the character into 0
                                    // or 1.
                                    if (Convert.ToUInt32(cValue[i]) - 48 == 1)
                                    {
                                        if (!csItem.ChildConfig.ElementAt(0).Value.ContainsKey(i + 1))
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // An item counts as selected exactly when its Value text is non-empty.
                    csItem.IsSelected = !string.IsNullOrEmpty(csItem.Value);
                    if (!isLocal)
                    {
                        string tabName = csItem.MasterType.Trim();
                        if (!ConfigTabList.Keys.Contains(tabName))
                        {
                            ConfigTabList.Add(tabName, false);
                        }
                    }
                    // Items whose ID did not parse never reach the result. The first one with a
                    // given name is stored in DuplicateConfigParamItems. Later ones only update
                    // that entry's DisplayName and copy its Measurement onto themselves.
                    if (csItem.Id == 0)
                    {
                        string displayName = xNode.SelectSingleNode(subNodeDisplayName).InnerText.Trim();
                        csItem.DisplayName = xNode.SelectSingleNode(subNodeDisplayName).InnerText.Trim();
                        if (!DuplicateConfigParamItems.Exists(f => f.Name.Equals(csItem.Name)))
                        {
                            DuplicateConfigParamItems.Add(csItem);
                        }
                        else
                        {
                            DuplicateConfigParamItems.First(f => f.Name.Equals(csItem.Name)).DisplayName = csItem.DisplayName;
                            csItem.Measurement = DuplicateConfigParamItems.First(f => f.Name.Equals(csItem.Name)).Measurement;
                        }
                        continue;
                    }
                    if (!isLocal)
                    {
                        if (csItem.Id == OCU_DELAY_ID || csItem.Id == MCU_DELAY_ID)
                        {
                            if (!ActualConfigParamItems.Contains(csItem))
                            {
                                ActualConfigParamItems.Add(csItem);
                            }
                        }
                    }
                    configFields.Add(csItem);
                }
                // Saved files need at least one item for the current device (every item has passed
                // the device check above). Otherwise the load fails and ConfigParamItems is left as
                // it was.
                if (isLocal)
                {
                    if (configFields.Find(c => c.DeviceType == GeneralMethods.DeviceType) == null)
                    {
                        return false;
                    }
                    // Walks backwards so RemoveAt does not shift entries not yet visited. Unknown
                    // IDs are therefore listed in reverse order, for example "12, 7". Any unknown
                    // ID is logged and fails the load.
                    string unknownFieldIds = string.Empty;
                    for (int i = configFields.Count - 1; i >= 0; i--)
                    {
                        if (!ConfigParamList[Enum.GetName(typeof(ConfigDeviceType), GeneralMethods.DeviceType)].ContainsKey(configFields[i].Id))
                        {
                            unknownFieldIds += ((string.IsNullOrEmpty(unknownFieldIds) ? "" : ", ") + (configFields[i].Id).ToString());
                            configFields.RemoveAt(i);
                        }
                    }
                    if (!string.IsNullOrEmpty(unknownFieldIds))
                    {
                        mLog.Error(string.Format(mResourceManager.GetString("ERRMSG_UNKNOWN_CONFIG_DATA"), unknownFieldIds));
                        return false;
                    }
                    // Reference items that the saved file lacks are appended with Value, and
                    // IterativeValue for iterative items, blanked. The reference object itself is
                    // added.
                    foreach (ConfigFieldsItem item in ConfigParamItems)
                    {
                        if (!configFields.Exists(c => c.Id == item.Id))
                        {
                            if (item.Iteration)
                            {
                                item.IterativeValue = null;
                            }
                            item.Value = string.Empty;
                            configFields.Add(item);
                            continue;
                        }

                        // For the two delay IDs, when MOMENTARY_TX_ID's value parses as true and a
                        // duplicate definition has the same name, the saved item takes that
                        // definition's group, display name, types, limits and measurement, and
                        // skips the name and description refresh. bool.Parse throws on text other
                        // than true or false.
                        bool isReferenceRequired = false;
                        if (item.Id == OCU_DELAY_ID || item.Id == MCU_DELAY_ID)
                        {
                            isReferenceRequired = true;
                        }
                        configFields.First(c => c.Id == item.Id).DisplayGroup = item.DisplayGroup;
                        // Command relay timeout always takes its name, master type, sub type and
                        // measurement from the reference.
                        if (item.Id == COMMAND_RELAY_TIMEOUT_ID)
                        {
                            if (ConfigParamItems.Exists(f => f.Id == COMMAND_RELAY_TIMEOUT_ID))
                            {
                                if (configFields.Exists(x => x.Id == COMMAND_RELAY_TIMEOUT_ID))
                                {
                                    configFields.First(c => c.Id == item.Id).Name = ConfigParamItems.First(x => x.Id == COMMAND_RELAY_TIMEOUT_ID).Name;
                                    configFields.First(c => c.Id == item.Id).MasterType = ConfigParamItems.First(x => x.Id == COMMAND_RELAY_TIMEOUT_ID).MasterType;
                                    configFields.First(c => c.Id == item.Id).SubType = ConfigParamItems.First(x => x.Id == COMMAND_RELAY_TIMEOUT_ID).SubType;
                                    configFields.First(c => c.Id == item.Id).Measurement = ConfigParamItems.First(x => x.Id == COMMAND_RELAY_TIMEOUT_ID).Measurement;
                                }
                            }
                        }
                        if (isReferenceRequired && DuplicateConfigParamItems.Exists(c => c.Name.Equals(item.Name)))
                        {
                            if (configFields.Exists(c => c.Id == MOMENTARY_TX_ID))
                            {
                                if (!string.IsNullOrEmpty(configFields.First(c => c.Id == MOMENTARY_TX_ID).Value))
                                {
                                    if (bool.Parse(configFields.First(c => c.Id == MOMENTARY_TX_ID).Value))
                                    {
                                        ConfigFieldsItem duplicateCField = DuplicateConfigParamItems.First(c => c.Name.Equals(item.Name));
                                        duplicateCField.DisplayName = duplicateCField.DisplayName;
                                        configFields.First(c => c.Id == item.Id).DisplayGroup = duplicateCField.DisplayGroup;
                                        configFields.First(c => c.Id == item.Id).DisplayName = duplicateCField.DisplayName;
                                        configFields.First(c => c.Id == item.Id).MasterType = duplicateCField.MasterType;
                                        configFields.First(c => c.Id == item.Id).SubType = duplicateCField.SubType;
                                        configFields.First(c => c.Id == item.Id).MinValue = duplicateCField.MinValue;
                                        configFields.First(c => c.Id == item.Id).MaxValue = duplicateCField.MaxValue;
                                        configFields.First(c => c.Id == item.Id).Measurement = duplicateCField.Measurement;
                                        continue;
                                    }
                                }
                            }
                        }
                        // Name, display group and description always come from the reference, so a
                        // saved file's values for them are discarded.
                        configFields.First(c => c.Id == item.Id).Name = item.Name;
                        configFields.First(c => c.Id == item.Id).DisplayGroup = item.DisplayGroup;
                        configFields.First(c => c.Id == item.Id).Description = item.Description;
                        // MA display length follows the ESAC value: true gives 1 and false gives
                        // 2. An empty ESAC value leaves it as read.
                        if (item.Id == MA_ID)
                        {
                            if (configFields.Exists(c => c.Id == ESAC_ID))
                            {
                                if (!string.IsNullOrEmpty(configFields.First(c => c.Id == ESAC_ID).Value))
                                {
                                    configFields.First(c => c.Id == item.Id).DisplayLength = (uint)(bool.Parse(configFields.First(c => c.Id == ESAC_ID).Value) ? 1 : 2);
                                }
                            }
                        }
                    }
                    // On MCU CANopen/J1939 sub-devices, digital out's TELEGRAM_ID and
                    // LATCHED_RELAY_ID child entries that hold a single sequence are expanded from
                    // the telegram and latched relay items. Both keys must exist in digital out's
                    // ChildConfig once either item is present.
                    if (GeneralMethods.IsSubDeviceMcuCanopen() || GeneralMethods.IsSubDeviceMcuJ1939())
                    {
                        if (configFields.Any(f => f.Id == DIGITAL_OUT_ID))
                        {
                            if (configFields.Any(f => f.Id == TELEGRAM_ID) || configFields.Any(f => f.Id == LATCHED_RELAY_ID))
                            {
                                ConfigFieldsItem digitalOutField = configFields.First(f => f.Id == DIGITAL_OUT_ID);
                                // Each telegram sequence is added to digital out under the same
                                // key, sharing its list. BYTE and BIT field names are renamed in
                                // place to the TEL_ texts, which also changes the telegram item.
                                if (digitalOutField.ChildConfig[TELEGRAM_ID].Count == 1)
                                {
                                    if (configFields.Any(f => f.Id == TELEGRAM_ID))
                                    {
                                        if (configFields.First(f => f.Id == TELEGRAM_ID).ChildConfig[TELEGRAM_ID].Count > 1)
                                        {
                                            foreach (KeyValuePair<uint, List<ConfigFieldsItem>> item in configFields.First(f => f.Id == TELEGRAM_ID).ChildConfig[TELEGRAM_ID])
                                            {
                                                foreach (ConfigFieldsItem inner in item.Value)
                                                {
                                                    inner.Name = inner.Name.Equals(mResourceManager.GetString("BYTE")) ?
                                                        mResourceManager.GetString("TEL_BYTE") : inner.Name.Equals(mResourceManager.GetString("BIT")) ?
                                                        mResourceManager.GetString("TEL_BIT") : inner.Name;
                                                }
                                                digitalOutField.ChildConfig[TELEGRAM_ID].Add(item.Key, item.Value);
                                            }
                                        }
                                    }
                                }
                                // The latched relay value, minus its two-character prefix, goes
                                // through ReverseHex and HexStringToByteArray into a BitArray. For
                                // bit n, counted from 0, sequence n + 1 is added when the bit is
                                // set or telegram has sequence n + 1. It copies the single
                                // template field with value LATCH_OPTION_YES or LATCH_OPTION_NO.
                                if (digitalOutField.ChildConfig[LATCHED_RELAY_ID].Count == 1)
                                {
                                    if (configFields.Any(f => f.Id == LATCHED_RELAY_ID))
                                    {
                                        if (!string.IsNullOrEmpty(configFields.First(f => f.Id == LATCHED_RELAY_ID).Value))
                                        {
                                            ConfigFieldsItem ltrField = configFields.First(f => f.Id == LATCHED_RELAY_ID);
                                            BitArray bitArray = new BitArray(GeneralMethods.HexStringToByteArray(
                                                GeneralMethods.ReverseHex(configFields.First(f => f.Id == LATCHED_RELAY_ID).Value.Substring(2))));
                                            int count = 0;
                                            List<ConfigFieldsItem> lstField = digitalOutField.ChildConfig[LATCHED_RELAY_ID].ElementAt(0).Value;
                                            if (lstField.Count == 1)
                                            {
                                                foreach (var item in bitArray)
                                                {
                                                    if ((bool)item || digitalOutField.ChildConfig[TELEGRAM_ID].ContainsKey((uint)(count + 1)))
                                                    {
                                                        List<ConfigFieldsItem> latchedRelayFields = new List<ConfigFieldsItem>();
                                                        latchedRelayFields.Add(new ConfigFieldsItem
                                                        {
                                                            PairKey = lstField[0].PairKey,
                                                            Id = lstField[0].Id,
                                                            Options = lstField[0].Options,
                                                            DataType = lstField[0].DataType,
                                                            ControlType = lstField[0].ControlType,
                                                            Length = lstField[0].Length,
                                                            DisplayLength = lstField[0].DisplayLength,
                                                            MinValue = lstField[0].MinValue,
                                                            MaxValue = lstField[0].MaxValue,
                                                            MinLength = lstField[0].MinLength,
                                                            MaxLength = lstField[0].MaxLength,
                                                            Name = lstField[0].Name,
                                                            Value = ((bool)item) ? mResourceManager.GetString("LATCH_OPTION_YES") : mResourceManager.GetString("LATCH_OPTION_NO"),
                                                        });
                                                        digitalOutField.ChildConfig[LATCHED_RELAY_ID].Add((uint)(count + 1), latchedRelayFields);
                                                    }
                                                    count++;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Items outside the six special tabs come first, sorted by MasterType, then
                // DisplayGroup, then Id descending. Grouping after sorting only keeps each
                // MasterType together, and the string sort uses the current culture.
                ConfigParamItems = configFields.Where(c => !c.MasterType.Equals(mResourceManager.GetString("TAB_RF_CONTROL")) && !c.MasterType.Equals(mResourceManager.GetString("SUB_TYPE_FIRMWARE")) && !c.MasterType.Equals(mResourceManager.GetString("TAB_LCD")) && !c.MasterType.Equals(mResourceManager.GetString("TAB_LCD_STATUS")) && !c.MasterType.Equals(mResourceManager.GetString("TAB_ADDRESS_MODE")) && !c.MasterType.Equals(mResourceManager.GetString("TAB_MOMENTARY_TX"))).OrderBy(g => g.MasterType).GroupBy(g => g.MasterType).SelectMany(g => g.OrderBy(x => x.MasterType).ThenBy(x => x.DisplayGroup).ThenByDescending(x => x.Id)).ToList();
                List<ConfigFieldsItem> mtCsGrouping = configFields.Where(c => c.MasterType.Equals(mResourceManager.GetString("TAB_MOMENTARY_TX"))).OrderBy(g => g.MasterType).GroupBy(g => g.MasterType).SelectMany(g => g.OrderBy(x => x.MasterType).ThenBy(x => x.DisplayGroup).ThenBy(x => x.Id)).ToList();
                if (mtCsGrouping.Count > 0)
                {
                    // Momentary transmit items are sorted by DisplayGroup, then Id ascending. If
                    // the first one is not MOMENTARY_TX_ID, it is moved to the end of that group.
                    // For example, IDs [530, 527] become [527, 530].
                    if (mtCsGrouping[0].Id != MOMENTARY_TX_ID)
                    {
                        ConfigFieldsItem cField = mtCsGrouping.ElementAt(0);
                        mtCsGrouping.RemoveAt(0);
                        mtCsGrouping.Add(cField);
                    }
                    ConfigParamItems.AddRange(mtCsGrouping);
                }
                // The RF control, address mode, LCD, LCD status and firmware items follow last,
                // sorted by MasterType, DisplayGroup and Id ascending.
                ConfigParamItems.AddRange(configFields.Where(c => c.MasterType.Equals(mResourceManager.GetString("TAB_RF_CONTROL")) || c.MasterType.Equals(mResourceManager.GetString("TAB_ADDRESS_MODE")) || c.MasterType.Equals(mResourceManager.GetString("TAB_LCD")) || c.MasterType.Equals(mResourceManager.GetString("TAB_LCD_STATUS")) || c.MasterType.Equals(mResourceManager.GetString("SUB_TYPE_FIRMWARE"))).OrderBy(g => g.MasterType).GroupBy(g => g.MasterType).SelectMany(g => g.OrderBy(x => x.MasterType).ThenBy(x => x.DisplayGroup).ThenBy(x => x.Id)).ToList());
                // The derived lists are rebuilt from the new ConfigParamItems. An exception here
                // is caught by LoadConfigFile, but ConfigParamItems has already been replaced by
                // then.
                FillAddressModeParams();
                FillTelegramParams();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check device ocu/socu/xbmcu
        /// </summary>
        public static bool IsDeviceLatest()
        {
            // True for the MCU CANopen/J1939 sub-devices, EOCU and SRC_OCU. Every other device
            // type returns false.
            return (GeneralMethods.IsSubDeviceMcuCanopen() || GeneralMethods.IsSubDeviceMcuJ1939() || GeneralMethods.DeviceType == ConfigDeviceType.EOCU || GeneralMethods.DeviceType == ConfigDeviceType.SRC_OCU);
        }

        /// <summary>
        /// Get device type
        /// </summary>
        public static ConfigDeviceType GetDeviceType(string type)
        {
            // Enum.TryParse is case-sensitive and also accepts numeric text, even for values not
            // defined in the enum. Text it cannot parse gives NONE.
            return !Enum.TryParse(type, out ConfigDeviceType rType) ? ConfigDeviceType.NONE : rType;
        }

        /// <summary>
        /// Get data type
        /// </summary>
        public static ConfigDataType GetDataType(string type)
        {
            // Matches by the resource text stored under each enum name. The first match wins, and
            // NONE is returned when nothing matches. Names that differ from another key only in case
            // have no resource entry (the resource compiler drops them), so GetString gives null.
            ConfigDataType dType = ConfigDataType.NONE;
            foreach (string item in Enum.GetNames(typeof(ConfigDataType)))
            {
                // The comparison is ordinal and case-sensitive, against the caller's trimmed text.
                // The resource text comes from the current UI culture.
                if (type.Equals(mResourceManager.GetString(item)))
                {
                    Enum.TryParse(item, out dType);
                    break;
                }
            }
            return dType;
        }

        /// <summary>
        /// Get control type
        /// </summary>
        public static ConfigControlType GetControlType(string type)
        {
            // Same lookup as GetDataType: each enum name's resource text is compared with the
            // input, the first match wins, and NONE is returned when nothing matches.
            ConfigControlType cType = ConfigControlType.NONE;
            foreach (string item in Enum.GetNames(typeof(ConfigControlType)))
            {
                if (type.Equals(mResourceManager.GetString(item)))
                {
                    Enum.TryParse(item, out cType);
                    break;
                }
            }
            return cType;
        }

        /// <summary>
        /// Fill drop down
        /// </summary>
        private static Dictionary<string, string> FillDropDown(uint id, XmlNode config, string fieldOptions, string fieldOptionsKey, string fieldOptionsValue, bool idCheck = true)
        {
            // With idCheck set and a reference item of that Id, the reference's own options
            // dictionary is returned, so edits to it affect both items. Otherwise a new dictionary
            // is built from the option nodes, and a repeated key makes Add throw.
            Dictionary<string, string> dictOption = new Dictionary<string, string>();
            if (idCheck && ConfigParamItems.Exists(f => f.Id == id))
            {
                dictOption = ConfigParamItems.First(f => f.Id == id).Options;
            }
            else
            {
                foreach (XmlNode xOption in config.SelectSingleNode(fieldOptions).ChildNodes)
                {
                    dictOption.Add(xOption.Attributes[fieldOptionsKey].InnerText.Trim(), xOption.Attributes[fieldOptionsValue].InnerText.Trim());
                }
            }
            // For SAC_ID with exactly two option nodes whose first key is "0", the value node in
            // the given XML is overwritten with the first option's text. The main item path reads
            // that node afterwards, so its Value becomes that option.
            if (id == SAC_ID && config.SelectSingleNode(fieldOptions).ChildNodes != null && config.SelectSingleNode(fieldOptions).ChildNodes.Count == 2 &&
                config.SelectSingleNode(fieldOptions).ChildNodes[0].Attributes[fieldOptionsKey].InnerText.Trim().Equals("0"))
            {
                if (dictOption.Count > 0)
                {
                    config.SelectSingleNode(mResourceManager.GetString("SUBNODE_VALUE")).InnerText = dictOption.First().Value;
                }
            }

            return dictOption;
        }

        /// <summary>
        /// Filling digital out parameters
        /// </summary>
        private static void FillTelegramParams()
        {
            // Cleared, then refilled with the Clone result of each telegram, HS, A/B time, TSS and
            // digital out item, in ConfigParamItems order.
            TelegramParams.Clear();
            ConfigParamItems.ForEach(clm =>
            {
                if (clm.Id == TELEGRAM_ID || clm.Id == HS_ID || clm.Id == A_B_TIME_ID || clm.Id == TSS_ID || clm.Id == DIGITAL_OUT_ID)
                {
                    TelegramParams.Add(clm.Clone() as ConfigFieldsItem);
                }
            });
        }

        /// <summary>
        /// Filling address mode parameters
        /// </summary>
        private static void FillAddressModeParams()
        {
            AddressModeParams.Clear();
            SacAndSwitchParams.Clear();
            LcdPageMapParams.Clear();
            SacSwitchParams.Clear();
            BsacParams.Clear();
            TmacParams.Clear();
            PageParams.Clear();
            LcdTsacParams.Clear();
            LcdStatusParams.Clear();
            // Clear above only empties the previous instances; the tables are then replaced with
            // fixed new dictionaries. Code holding the old references sees them empty.
            SacAndSwitchParams = new Dictionary<uint, uint>
            {
                { SA_ID, 80 },
                { 30, 81 },
                { 31, 82 },
                { 32, 83 },
                { 33, 84 },
                { 34, 85 },
                { 35, 86 },
                { 36, 87 },
                { 37, 88 },
                { 38, 89 },
                { 39, 90 },
                { 40, 91 },
                { 41, 92 },
                { 42, 93 },
                { 43, 94 },
                { 44, 95 },
            };
            LcdPageMapParams = new Dictionary<string, uint>
            {
                { "1", PAGE_1_ID },
                { "2", 801 },
                { "3", 802 },
                { "4", 803 },
                { "5", 804 },
                { "6", 805 },
                { "7", 806 },
                { "8", 807 },
            };
            ConfigParamItems.ForEach(clm =>
            {
                if (clm.MasterType.Equals(mResourceManager.GetString("TAB_ADDRESS_MODE")))
                {
                    // Address-mode items that share SA's SubType split by control type.
                    // Non-comboboxes go to BsacParams, capped at 8 on MCU CANopen/J1939
                    // sub-devices, so a ninth is dropped entirely. Comboboxes go to
                    // SacSwitchParams only with no device, an OCU sub-device or SRC_OCU, and
                    // otherwise are dropped. SA_ID must exist once any address-mode item does.
                    if (clm.SubType.Equals(ConfigParamItems.First(c => c.Id == SA_ID).SubType))
                    {
                        if ((clm.ControlType != ConfigControlType.COMBOBOX) &&
                            ((!GeneralMethods.IsSubDeviceIncludeMcuCanopen() && !GeneralMethods.IsSubDeviceIncludeMcuJ1939()) ||
                            ((GeneralMethods.IsSubDeviceIncludeMcuCanopen() || GeneralMethods.IsSubDeviceIncludeMcuJ1939()) && BsacParams.Count < 8)))
                        {
                            BsacParams.Add(clm.Clone() as ConfigFieldsItem);
                            AddressModeParams.Add(clm.Clone() as ConfigFieldsItem);
                        }
                        else if ((clm.ControlType == ConfigControlType.COMBOBOX) && (GeneralMethods.DeviceType == ConfigDeviceType.NONE ||
                            GeneralMethods.IsSubDeviceIncludeOCU() || GeneralMethods.DeviceType == ConfigDeviceType.SRC_OCU))
                        {
                            SacSwitchParams.Add(clm.Clone() as ConfigFieldsItem);
                            AddressModeParams.Add(clm.Clone() as ConfigFieldsItem);
                        }
                    }
                    else if (clm.SubType.Equals(ConfigParamItems.First(c => c.Id == TMAC_ID).SubType))
                    {
                        TmacParams.Add(clm.Clone() as ConfigFieldsItem);
                        AddressModeParams.Add(clm.Clone() as ConfigFieldsItem);
                    }
                    else
                    {
                        AddressModeParams.Add(clm.Clone() as ConfigFieldsItem);
                    }
                }
                if (clm.MasterType.Equals(mResourceManager.GetString("TAB_LCD")))
                {
                    // A single clone is made, so an item that matches both the page and the TSAC
                    // SubType becomes the same object in PageParams and LcdTsacParams.
                    ConfigFieldsItem configFieldItem = clm.Clone() as ConfigFieldsItem;
                    if (clm.SubType.Equals(ConfigParamItems.First(c => c.Id == PAGE_ID).SubType))
                    {
                        PageParams.Add(configFieldItem);
                    }
                    if (clm.SubType.Equals(ConfigParamItems.First(c => c.Id == LCD_TSAC_ID).SubType))
                    {
                        LcdTsacParams.Add(configFieldItem);
                    }
                }
                if (clm.MasterType.Equals(mResourceManager.GetString("TAB_LCD_STATUS")))
                {
                    ConfigFieldsItem configFieldItem = clm.Clone() as ConfigFieldsItem;
                    if (clm.SubType.Equals(ConfigParamItems.First(c => c.Id == LCD_STATUS_ID).SubType))
                    {
                        LcdStatusParams.Add(configFieldItem);
                    }
                }
            });
        }

        /// <summary>
        /// Reset config
        /// </summary>
        public static void ResetConfig(string configName = "")
        {
            // Null or empty clears all seven per-set tables, including ConfigParamSetParent. A
            // name removes its entry from six of them but leaves ConfigParamSetParent untouched. A
            // name that is absent is ignored.
            if (string.IsNullOrEmpty(configName))
            {
                ConfigSetChannel.Clear();
                ConfigSetParamIterative.Clear();
                ConfigSetParamChildSequence.Clear();
                ConfigSetParamExtSequence.Clear();
                ConfigParamSet.Clear();
                ConfigParamSetParent.Clear();
                UnknownConfigParamSet.Clear();
            }
            else
            {
                if (ConfigSetChannel.ContainsKey(configName))
                {
                    ConfigSetChannel.Remove(configName);
                }
                if (ConfigSetParamIterative.ContainsKey(configName))
                {
                    ConfigSetParamIterative.Remove(configName);
                }
                if (ConfigSetParamChildSequence.ContainsKey(configName))
                {
                    ConfigSetParamChildSequence.Remove(configName);
                }
                if (ConfigSetParamExtSequence.ContainsKey(configName))
                {
                    ConfigSetParamExtSequence.Remove(configName);
                }
                if (ConfigParamSet.ContainsKey(configName))
                {
                    ConfigParamSet.Remove(configName);
                }
                if (UnknownConfigParamSet.ContainsKey(configName))
                {
                    UnknownConfigParamSet.Remove(configName);
                }
            }
        }
        #endregion
    }
}
