/*
 * Shared static helpers and global state for the device tool. The static constructor runs first:
 * it builds the BLE service/characteristic pairs, reads the embedded license list into
 * LicenseFeaturesList and ConfigGeneralMethods.Default_Configurations, and loads the product/model
 * catalogue into ProductModelSet. Most device predicates and the firmware checks read the shared
 * DeviceType (set through SetDeviceType), and ValidateFirmware and IsRadio2_4GHz also read
 * ProductType against ProductModelSet, so both should be set before asking. StartBleDeviceWatcher
 * blocks while it polls foundDevice, which the watcher's Added handler sets when it sees
 * SelectedDeviceId. The rest are stateless converters for hex strings, bytes and bits, plus WPF
 * visual-tree search and dotted version comparison.
 */
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource;
using Ralsanix.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Security.Credentials;

namespace Ralsanix.Common
{
    public static partial class GeneralMethods
    {
        #region Definitions and class variables

        /// <summary>
        /// Progress callback type taking a percentage. AccessDeviceCallback holds one instance, and
        /// it stays null until a caller assigns it.
        /// </summary>
        public delegate void AccessDeviceDelegate(double percentage);

        public const int MS_FILE_LENGTH = 128;
        public const int RADIO_FILE_LENGTH = 220;

        /// <summary>
        /// These three are assigned only in the static constructor. BusyCursorPath is the Images
        /// folder under the application base directory joined with the .ani file name, and
        /// CursorAnimation loads that file.
        /// </summary>
        private static readonly string ImageDirectoryPath;
        private static readonly string ProgressbarFileName;
        private static readonly string BusyCursorPath;

        /// <summary>
        /// Holds the embedded catalogue stream only while LoadProductModelFile runs. Its finally
        /// block closes the stream and sets this back to null, so it is null between calls.
        /// </summary>
        private static Stream streamXML;
        /// <summary>
        /// Every resource lookup in this class goes through this manager: feature names, XML node
        /// names, device name prefixes and messages. A key missing from the resources gives null,
        /// so comparisons against it never match.
        /// </summary>
        public static readonly ResourceManager mResourceManager = new ResourceManager("Ralsanix.Common.Resources.CommonResources", Assembly.GetExecutingAssembly());

        public static string BluetoothKeyPair { get; set; }
        public static BluetoothLEDevice BluetoothLeDevice = null;
        public static DeviceInformations CurrentDeviceInfo;
        public static DeviceInformation SelectedDeviceDetail;
        public static string SelectedDeviceId = string.Empty;
        public static Dictionary<ServiceCharGuid, ServiceChars> DictDeviceServiceChar = new Dictionary<ServiceCharGuid, ServiceChars>();

        public static Dictionary<ProductStruct, List<ModelStruct>> ProductModelSet = new Dictionary<ProductStruct, List<ModelStruct>>();

        public static uint BLERegistry = 0x1;

        /// <summary>
        /// Characteristic GUIDs. The static constructor pairs each one with the service GUID of the
        /// same role below, giving the entries of ServiceCharGuids.
        /// </summary>
        public static Guid charGuidLogger = Guid.Parse("934a67f3-e23b-41af-9180-a116b6163500");
        public static Guid charGuidOTA = Guid.Parse("984227F3-34FC-4045-A5D0-2C581F81A153");
        public static Guid charGuidGET = Guid.Parse("1cdd7da7-8f84-4198-897f-7aad0aefac67");
        public static Guid charGuidConfig = Guid.Parse("497192ff-e990-46d9-8bbf-de336650791c");
        public static Guid charGuidRTC = Guid.Parse("72926c85-8886-45f6-ac89-b822691d8fbe");

        /// <summary>
        /// Service GUIDs matching the characteristic GUIDs above, role by role.
        /// </summary>
        public static Guid serviceGuidLogger = Guid.Parse("88aacc79-bad9-402c-a15f-3d2fbe4f3ca0");
        public static Guid serviceGuidOTA = Guid.Parse("1D14D6EE-FD63-4FA1-BFA4-8F47B42119F0");
        public static Guid serviceGuidGET = Guid.Parse("4eaceec6-6215-4ab0-aa7a-39c316f0328e");
        public static Guid serviceGuidConfig = Guid.Parse("327ac2f9-6884-4004-b9c8-e5460662d897");
        public static Guid serviceGuidRTC = Guid.Parse("f17335c5-76c5-4373-8079-e196b274ab77");

        /// <summary>
        /// Replaced in the static constructor by a list of five named service/characteristic pairs:
        /// logger, OTA, config, GET and RTC, in that order.
        /// </summary>
        public static List<ServiceCharGuid> ServiceCharGuids = new List<ServiceCharGuid>();
        public static ConfigDeviceType DeviceType = ConfigDeviceType.NONE;

        public static PAIR_INIT_STATE PairStatus = PAIR_INIT_STATE.NOT_READY;

        public const string HEX_FORMAT = "0x";

        public static List<string> LicenseFeatures = new List<string>();
        public static Dictionary<string, Dictionary<string, bool>> LicenseFeaturesList = new Dictionary<string, Dictionary<string, bool>>();
        public const string MCU_PUSH_RADIO_VERSION = "1.0.16";

        /// <summary>
        /// True only when LicenseFeatures is non-null and contains the feature name stored under
        /// the resource FEATURE_SELDELIN_PROGRAM_SIZE_EXCEED. The value is computed afresh on every
        /// read.
        /// </summary>
        public static bool IsSeldelinProgramSizeExceedAllow => LicenseFeatures != null && LicenseFeatures.Contains(mResourceManager.GetString("FEATURE_SELDELIN_PROGRAM_SIZE_EXCEED")) ? true : false;

        public static string password;

        public static bool IsFreqBand = false;

        public static string ProductType = "";
        public static string ModelType = "";

        public static double zoomFwUpgrade = 0;
        public static double TotalFrames = 0;
        public static double CurrentFrame = 0;

        /// <summary>
        /// Extra device properties requested from each endpoint the watcher reports. They are
        /// passed to DeviceInformation.CreateWatcher in StartBleDeviceWatcher.
        /// </summary>
        public static string[] requestedProperties = { "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.IsConnected", "System.Devices.Aep.Bluetooth.Le.IsConnectable", "System.Devices.Aep.SignalStrength" };
        /// <summary>
        /// AQS filter handed to CreateWatcher. It restricts the watcher to association endpoints
        /// whose protocol id equals the GUID in the string.
        /// </summary>
        public static string aqsAllBluetoothLEDevices = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";

        /// <summary>
        /// StartBleDeviceWatcher waits SCAN_SLEEP_TIME ms per loop for at most SCAN_WAIT_COUNT
        /// loops. That is 100 × 50 ms, so a scan that finds nothing returns after about 5 seconds.
        /// </summary>
        public const int SCAN_SLEEP_TIME = 50;
        public const int REBOOT_SLEEP_TIME = 5000;
        public const int SCAN_WAIT_COUNT = 100;
        /// <summary>
        /// Cleared at the start of each scan and set by DeviceWatcher_Added. StartBleDeviceWatcher
        /// polls it and returns its final value.
        /// </summary>
        private static bool foundDevice = false;

        public const string END_HEX_FILE = "00000001FF";
        public const int HEX_DATA_LENGTH = 32;

        public const string START_PREFIX_HEX = ":";
        public const string START_HEX_DATA_RECORD = "00";
        public const string START_FRAME_HEX = "2A";

        public static AccessDeviceDelegate AccessDeviceCallback = null;

        public static SeldelinProgram SeldelinProgramData;
        public static bool CancelProcessFlag = false;
        public static List<SeldelinProgram> SeldelinProgramSet;

        public const string SLASH_N = "\n";
        public const string RALSANIXLINK_SIMULATOR = "\\RalsanixLink_Simulator\\";
        public const string XBMCU_MASTER_SLAVE_COMMON = "-9218-";

        /// <summary>
        /// Part-number constants. ValidateFirmware, IsRadio2_4GHz and IsMCURadio2_4GHz compare them
        /// against device part numbers by exact string equality, so case and suffixes such as -01
        /// must match exactly.
        /// </summary>
        public const string EOCU_MS_BL_PARTNO = "3SOF-9321-A001";
        public const string EOCU_M_PARTNO = "3SOF-9321-A101";
        public const string EOCU_S_PARTNO = "3SOF-9321-A201";
        public const string EOCU_R_SUBG_PARTNO = "3SOF-9027-A102";
        public const string EOCU_R_24G_PARTNO = "3SOF-9027-A103";

        public const string SRC_OCU_M_PARTNO = "3SOF-9505-A002";
        public const string SRC_OCU_S_PARTNO = "3SOF-9505-A102";
        public const string SRC_OCU_D_PARTNO = "3SOF-9486-A002";
        public const string SRC_OCU_D_BL_PARTNO = "3SOF-9486-A001";

        public const string XBMCU_M_NEW_PARTNO = "3SOF-9218-A990";
        public const string XBMCU_M_PARTNO = "3SOF-9218-A901";
        public const string XBMCU_S_NEW_PARTNO = "3SOF-9218-A991";
        public const string XBMCU_S_PARTNO = "3SOF-9218-A911";
        public const string XBMCU_R_PARTNO = "3SOF-9218-A921";
        public const string XBMCU_R_NEW_DEMO_PARTNO = "3SOF-9218-A992";
        public const string XBMCU_M_FINAL_PARTNO = "3SOF-9218-A002";
        public const string XBMCU_S_FINAL_PARTNO = "3SOF-9218-A102";
        public const string XBMCU_EIP_M_PARTNO = "3SOF-9218-A004";
        public const string XBMCU_EIP_S_PARTNO = "3SOF-9218-A104";

        public const string CBMCU_M_PARTNO = "3SOF-9345-A002";
        public const string CBMCU_S_PARTNO = "3SOF-9345-A102";
        public const string CBMCU_J1939_M_PARTNO = "3SOF-9345-A012";
        public const string CBMCU_J1939_S_PARTNO = "3SOF-9345-A112";
        public const string CBMCU_BOARD_R_PARTNO = "3SOF-9345-A202";

        public const string OCU_MS_OLD_PARTNO = "3SOF-8999-A101";
        public const string OCU_M_PARTNO = "3SOF-8999-A101-01";
        public const string OCU_S_PARTNO = "3SOF-8999-A101-02";
        public const string OCU_R_PARTNO = "3SOF-9027-A101-01";
        public const string OCU_M_NEW_PARTNO = "3SOF-8999-A002";
        public const string OCU_S_NEW_PARTNO = "3SOF-8999-A102";
        public const string OCU_M_24G_PARTNO = "3SOF-8999-A003";
        public const string OCU_S_24G_PARTNO = "3SOF-8999-A103";

        public const string MCU_MS_OLD_PARTNO = "3SOF-8998-A101";
        public const string MCU_M_PARTNO = "3SOF-8998-A101-01";
        public const string MCU_S_PARTNO = "3SOF-8998-A101-02";
        public const string MCU_M_NEW_PARTNO = "3SOF-8998-A002";
        public const string MCU_S_NEW_PARTNO = "3SOF-8998-A102";
        public const string MCU_M_24G_PARTNO = "3SOF-8998-A003";
        public const string MCU_S_24G_PARTNO = "3SOF-8998-A103";

        public const string OCU_MCU_R_NEW_PARTNO = "3SOF-9027-A901";
        public const string MCU_XBMCU_R_NEW_PARTNO = "3SOF-9027-A003";
        public const string MCU_XBMCU_R_NEW_DEMO_PARTNO = "3SOF-9027-A992";
        public const string MCU_XBMCU_R_PARTNO = "3SOF-9027-A101-02";
        public const string OCU_MCU_XBMCU_R_NEW_PARTNO = "3SOF-9027-A002";
        public const string OCU_MCU_XBMCU_OLD_PARTNO = "3SOF-9027-A101";

        /// <summary>
        /// Built in the static constructor. TypeNameHandling.Auto writes type names only where the
        /// runtime type differs from the declared type, and NamespaceBinder resolves those names
        /// when reading.
        /// </summary>
        public static JsonSerializerSettings JsonSerializerSettings;

        /// <summary>
        /// Active BLE watcher, or null when no scan is running. StopBleDeviceWatcher nulls it, and
        /// DeviceWatcher_Added compares its sender against it.
        /// </summary>
        private static DeviceWatcher DeviceWatcher;

        #endregion	

        /// <summary>
        /// Runs once before first use of the class. Every static field initializer above, including
        /// the GUIDs and the empty collections, has already run by then. An exception here, for
        /// example from a malformed license line, makes every later use of the class fail with a
        /// TypeInitializationException.
        /// </summary>
        static GeneralMethods()
        {
            ImageDirectoryPath = AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar + "Images";
            ProgressbarFileName = "aero_busy.ani";
            BusyCursorPath = Path.Combine(ImageDirectoryPath, ProgressbarFileName);

            // Replaces the empty list from the field initializer. Names come from resources, so a
            // missing key leaves that entry's Name null.
            ServiceCharGuids = new List<ServiceCharGuid>
            {
                new ServiceCharGuid { Name = mResourceManager.GetString("SERVICE_LOGGER"), ServiceGuid = serviceGuidLogger, CharGuid = charGuidLogger },
                new ServiceCharGuid { Name = mResourceManager.GetString("SERVICE_OTA"), ServiceGuid = serviceGuidOTA, CharGuid = charGuidOTA },
                new ServiceCharGuid { Name = mResourceManager.GetString("SERVICE_CONFIG"), ServiceGuid = serviceGuidConfig, CharGuid = charGuidConfig },
                new ServiceCharGuid { Name = mResourceManager.GetString("SERVICE_GET"), ServiceGuid = serviceGuidGET, CharGuid = charGuidGET },
                new ServiceCharGuid { Name = mResourceManager.GetString("SERVICE_RTC"), ServiceGuid = serviceGuidRTC, CharGuid = charGuidRTC }
            };

            SeldelinProgramData = new SeldelinProgram();
            SeldelinProgramSet = new List<SeldelinProgram>();

            ProductType = mResourceManager.GetString("NONE");
            ModelType = mResourceManager.GetString("NONE");

            // Both ProductType and ModelType start as the resource text for NONE, not as empty
            // strings. ValidateFirmware treats only null or empty as "no product".
            JsonSerializerSettings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                SerializationBinder = new NamespaceBinder()
            };

            // Initialize license features
            using (StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("Ralsanix.Common.Resources.license.lst")))
            {
                // Each license line must have the form group:feature:flag. Lines that do not split
                // into exactly three fields are skipped silently.
                while (!reader.EndOfStream)
                {
                    // The line is trimmed before splitting, so surrounding whitespace is removed.
                    // Spaces around the colons are kept as part of the fields.
                    string[] configs = reader.ReadLine().Trim().Split(new char[] { ':' });

                    // Only the exact string "1" counts as enabled. Any other flag text stores
                    // false.
                    if (configs.Length == 3)
                    {
                        Dictionary<string, bool> licenseFeatures = new Dictionary<string, bool>();

                        // Features are grouped per first field. The same feature repeated within
                        // one group makes Dictionary.Add throw, which aborts the static
                        // constructor.
                        if (LicenseFeaturesList.Keys.Contains(configs[0]))
                        {
                            licenseFeatures = LicenseFeaturesList[configs[0]];
                            licenseFeatures.Add(configs[1], configs[2].Equals("1"));
                            LicenseFeaturesList[configs[0]] = licenseFeatures;
                        }
                        else
                        {
                            licenseFeatures.Add(configs[1], configs[2].Equals("1"));
                            LicenseFeaturesList.Add(configs[0], licenseFeatures);
                        }

                        // A feature in the group whose name is the resource LIC_CONFIGURATION and
                        // whose flag is 1 is also appended to
                        // ConfigGeneralMethods.Default_Configurations. It is recorded in
                        // LicenseFeaturesList as well.
                        if (configs[0].Equals(mResourceManager.GetString("LIC_CONFIGURATION")) && configs[2].Equals("1"))
                        {
                            ConfigGeneralMethods.Default_Configurations.Add(configs[1]);
                        }
                    }
                }
            }

            // Initialize product model
            LoadProductModelFile();
        }

        /// <summary>
        /// Reads the ConnectionRetry app setting. A missing or non-integer value gives 10, and any
        /// parsed integer, including 0 or a negative, is returned as is.
        /// </summary>
        public static int GetRetryCount()
        {
            return int.TryParse(ConfigurationManager.AppSettings["ConnectionRetry"], out int repeatConn) ? repeatConn : 10;
        }

        public static void SetDeviceType(ConfigDeviceType devType)
        {
            DeviceType = devType;
        }

        /// <summary>
        /// Turn cursor to Busy   
        /// </summary>
        public static void CursorAnimation(CursorState cursor)
        {
            // Any state other than Busy clears the override. Each Busy call builds a new Cursor
            // from the .ani file, so that file must exist under Images.
            Mouse.OverrideCursor = cursor == CursorState.Busy ? new Cursor(BusyCursorPath) : null;
        }

        /// <summary>
        /// Accepts hex with or without dashes. For example "0A-1B" becomes "0A1B", which gives
        /// {0x0A, 0x1B}.
        /// </summary>
        public static byte[] FromHex(string hex)
        {
            hex = hex.Replace("-", "");
            // Integer division means an odd-length string loses its last digit silently. "ABC"
            // gives just {0xAB}.
            byte[] raw = new byte[hex.Length / 2];
            for (int i = 0; i < raw.Length; i++)
            {
                raw[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return raw;
        }

        /// <summary>
        /// Read an XML file containing products and model definitions
        /// </summary>
        /// <returns></returns>
        public static bool LoadProductModelFile(TextReader tRead = null)
        {
            try
            {
                // The catalogue is cleared before parsing. A failure part-way leaves
                // ProductModelSet empty or partly filled while the method returns false.
                ProductModelSet.Clear();

                XmlDocument xmlMessage = new XmlDocument();

                // With no reader, the embedded ProductModel.xml is parsed. The static constructor
                // uses this path. A reader passed in is closed and disposed in finally, so the
                // caller must not reuse it.
                if (tRead == null)
                {
                    streamXML = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ralsanix.Common.Resources.ProductModel.xml");
                    xmlMessage.Load(streamXML);
                }
                else
                {
                    xmlMessage.Load(tRead);
                }

                // A root element with any other name adds nothing. The method still returns true,
                // leaving the catalogue empty.
                if (xmlMessage.DocumentElement.Name.Equals(mResourceManager.GetString("NODE_PRODUCT_MODEL_HEADER")))
                {
                    string subNodeProduct = mResourceManager.GetString("SUBNODE_PRODUCT");
                    string subNodePreFace = mResourceManager.GetString("SUBNODE_PM_PREFACE");
                    string subNodeName = mResourceManager.GetString("SUBNODE_PM_NAME");
                    string subNodeType = mResourceManager.GetString("SUBNODE_PM_TYPE");
                    string subNodeCode = mResourceManager.GetString("SUBNODE_PM_CODE");

                    foreach (XmlNode product in xmlMessage.DocumentElement.ChildNodes)
                    {
                        // The name attribute is read before the node-name check. Every child of
                        // the root therefore needs attributes containing the name attribute; any
                        // other child throws, and the load returns false.
                        string productName = product.Attributes[subNodeName].InnerText.Trim();

                        if (product.Name.Equals(subNodeProduct) && !string.IsNullOrEmpty(productName))
                        {
                            List<ModelStruct> lstModel = new List<ModelStruct>();

                            // Every child of a product is read as a model with no node-name check.
                            // Each must carry code, name, type and preface attributes, and code
                            // must parse as a ushort (0 to 65535).
                            foreach (XmlNode model in product.ChildNodes)
                            {
                                lstModel.Add(new ModelStruct
                                {
                                    Code = ushort.Parse(model.Attributes[subNodeCode].InnerText.Trim()),
                                    Name = model.Attributes[subNodeName].InnerText.Trim(),
                                    Type = model.Attributes[subNodeType].InnerText.Trim(),
                                    Preface = model.Attributes[subNodePreFace].InnerText.Trim()
                                });
                            }

                            // Products with an empty name are skipped above. A product equal to
                            // one already added makes Add throw, and the method returns false.
                            ProductModelSet.Add
                            (
                                new ProductStruct
                                {
                                    Code = ushort.Parse(product.Attributes[subNodeCode].InnerText.Trim()),
                                    Name = productName
                                },
                                lstModel
                            );
                        }
                    }
                }
                return true;
            }
            catch
            {
                // Any exception during parsing, such as a missing attribute, a bad number or
                // malformed XML, is reported only as false.
                return false;
            }
            finally
            {
                // Both sources are released on every exit path. Only one of them is used per call.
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
        }

        /// <summary>
        /// True only for the current DeviceType being OCU or EOCU. This predicate takes no
        /// parameter.
        /// </summary>
        public static bool IsSubDeviceIncludeOCU()
        {
            return DeviceType == ConfigDeviceType.OCU || DeviceType == ConfigDeviceType.EOCU;
        }

        public static bool IsSubDeviceIncludeMcuJ1939(ConfigDeviceType devType = ConfigDeviceType.NONE)
        {
            // In this predicate and those below, passing NONE (the default) means "use the current
            // DeviceType". So NONE itself can never be tested explicitly.
            devType = devType == ConfigDeviceType.NONE ? DeviceType : devType;
            // Expands to MCU, both XBMCU types, CBMCU_J1939 or PUMPBOSS3_J1939. This is traced
            // through IsSubDeviceMcuJ1939 and IsDeviceCbmcuJ1939.
            return devType == ConfigDeviceType.MCU || IsSubDeviceMcuJ1939(devType);
        }

        public static bool IsSubDeviceIncludeMcuCanopen(ConfigDeviceType devType = ConfigDeviceType.NONE)
        {
            devType = devType == ConfigDeviceType.NONE ? DeviceType : devType;
            // Expands to MCU, both XBMCU types, CBMCU_CANOPEN or PUMPBOSS3_CANOPEN.
            return devType == ConfigDeviceType.MCU || IsSubDeviceMcuCanopen(devType);
        }

        public static bool IsSubDeviceMcuJ1939(ConfigDeviceType devType = ConfigDeviceType.NONE)
        {
            devType = devType == ConfigDeviceType.NONE ? DeviceType : devType;
            return IsDeviceXbmcu(devType) || IsDeviceCbmcuJ1939(devType);
        }

        public static bool IsSubDeviceMcuCanopen(ConfigDeviceType devType = ConfigDeviceType.NONE)
        {
            devType = devType == ConfigDeviceType.NONE ? DeviceType : devType;
            return IsDeviceXbmcu(devType) || IsDeviceCbmcuCanopen(devType);
        }

        public static bool IsDeviceCbmcuJ1939(ConfigDeviceType devType = ConfigDeviceType.NONE)
        {
            devType = devType == ConfigDeviceType.NONE ? DeviceType : devType;
            return devType == ConfigDeviceType.CBMCU_J1939 || devType == ConfigDeviceType.PUMPBOSS3_J1939;
        }

        public static bool IsDeviceCbmcuCanopen(ConfigDeviceType devType = ConfigDeviceType.NONE)
        {
            devType = devType == ConfigDeviceType.NONE ? DeviceType : devType;
            return devType == ConfigDeviceType.CBMCU_CANOPEN || devType == ConfigDeviceType.PUMPBOSS3_CANOPEN;
        }

        public static bool IsDeviceXCbmJ1939()
        {
            // Unlike IsDeviceCbmcuJ1939, this leaves out PUMPBOSS3_J1939. It checks only the
            // current DeviceType.
            return DeviceType == ConfigDeviceType.CBMCU_J1939 || IsDeviceXbmcu(ConfigDeviceType.NONE);
        }

        public static bool IsDeviceXCbmCanopen()
        {
            // Unlike IsDeviceCbmcuCanopen, this leaves out PUMPBOSS3_CANOPEN.
            return DeviceType == ConfigDeviceType.CBMCU_CANOPEN || IsDeviceXbmcu(ConfigDeviceType.NONE);
        }

        public static bool IsDeviceCbmcu()
        {
            // Counts only the two CBMCU types. The PUMPBOSS3 types are reported separately by
            // IsDevicePb3.
            return DeviceType == ConfigDeviceType.CBMCU_J1939 || DeviceType == ConfigDeviceType.CBMCU_CANOPEN;
        }

        public static bool IsDevicePb3()
        {
            return DeviceType == ConfigDeviceType.PUMPBOSS3_J1939 || DeviceType == ConfigDeviceType.PUMPBOSS3_CANOPEN;
        }

        public static bool IsDeviceXbmcu(ConfigDeviceType devType = ConfigDeviceType.NONE)
        {
            devType = devType == ConfigDeviceType.NONE ? DeviceType : devType;
            return devType == ConfigDeviceType.XBMCU_PROFINET || devType == ConfigDeviceType.XBMCU_ETHERNET_IP;
        }

        public static bool IsDeviceSrcOcu(ConfigDeviceType devType = ConfigDeviceType.NONE)
        {
            devType = devType == ConfigDeviceType.NONE ? DeviceType : devType;
            return devType == ConfigDeviceType.SRC_OCU;
        }

        public static void ResetDevice(bool pwdReset)
        {
            // Simulator data and logs are reset on every call. Password and configuration are
            // cleared only when pwdReset is true.
            SimuGeneralMethods.ResetSimuData();
            LogGeneralMethods.ResetLogs();

            if (pwdReset)
            {
                password = string.Empty;
                // The configuration is cleared, then reloaded with an empty file name and false.
                // That order puts it back to whatever LoadConfigFile yields for those arguments.
                ConfigGeneralMethods.ResetConfig("");
                ConfigGeneralMethods.LoadConfigFile(string.Empty, false);
            }
        }

        /// <summary>
        /// To convert a hex string to a byte array
        /// </summary>
        /// <param name="hex"></param>
        public static byte[] HexStringToByteArray(string hex)
        {
            // Unlike FromHex, dashes are not stripped here. An odd length makes the last Substring
            // run past the end and throw.
            int numberChars = hex.Length;

            byte[] bytes = new byte[numberChars / 2];

            for (int i = 0; i < numberChars; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }

            return bytes;
        }

        /// <summary>
        /// To convert a byte array to a hex string
        /// </summary>
        /// <param name="ba"></param>
        public static string ByteArrayToHexString(this byte[] ba)
        {
            // Uppercase with no separators. {0x0A, 0x1B} gives "0A1B", which FromHex and
            // HexStringToByteArray read back unchanged.
            StringBuilder hex = new StringBuilder(ba.Length * 2);

            foreach (byte b in ba)
            {
                hex.AppendFormat("{0:X2}", b);
            }

            return hex.ToString();
        }

        public static string ReverseHex(this string hex)
        {
            var sb = new StringBuilder();
            // Splits into two-character byte pairs and reverses their order. This swaps byte
            // order, so "12345678" becomes "78563412". An odd trailing digit is dropped.
            var splitList = Enumerable.Range(0, hex.Length / 2).Select(i => hex.Substring(i * 2, 2)).ToArray();

            for (int i = splitList.Length - 1; i >= 0; i--)
            {
                sb.Append(splitList[i]);
            }

            return sb.ToString();
        }

        public static byte[] StringToByteArray(string strWrite)
        {
            byte[] byteWrite = new byte[strWrite.Length];

            int i = 0;

            // One output byte per character, with no encoding step. A character that parses as a
            // byte value on its own becomes that value, otherwise it becomes its character code.
            // So "A5" gives {65, 5}.
            foreach (char c in strWrite)
            {
                try
                {
                    byteWrite[i] = Convert.ToByte(c.ToString());
                }
                catch (Exception)
                {
                    // Characters with codes above 255 throw an OverflowException here, and the
                    // method does not catch it.
                    byteWrite[i] = Convert.ToByte(c);
                }

                i++;
            }

            return byteWrite;
        }

        public static string EnumToDescription(this Enum value)
        {
            // Looks up the enum field named by the value and reads its first DescriptionAttribute.
            // A value that names no single field, such as a combination of flags, gives no field
            // to read from.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

            // A member without a Description attribute falls back to its member name.
            if (attributes.Length == 0)
            {
                return value.ToString();
            }

            return attributes[0].Description;
        }

        public static T FindChild<T>(this DependencyObject parent, string childName)
           where T : DependencyObject
        {
            // Confirm parent and childName are valid.
            if (parent == null) return null;

            // Depth-first search, stopping at the first match. Children that are not T are
            // searched recursively. A T child is tested but never descended into, so a T whose
            // name differs is skipped together with its whole subtree.
            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                T childType = child as T;
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                    continue;
                }

                // If the child's name is set for search
                if (!string.IsNullOrEmpty(childName))
                {
                    // With a name given, a T must also be a FrameworkElement with exactly that
                    // Name (case-sensitive). With no name, the first T reached is returned.
                    if (!(child is FrameworkElement frameworkElement) || !frameworkElement.Name.Equals(childName))
                    {
                        continue;
                    }

                    // if the child's name is of the request name
                    foundChild = childType;
                    break;
                }

                // child element found.
                foundChild = childType;
                break;
            }

            return foundChild;
        }

        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject depObj) where T : DependencyObject
        {
            // Lazy pre-order walk: each matching child is yielded before its own descendants.
            // Every subtree is visited, whether or not its root matched. A null start yields
            // nothing.
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        public static bool VersionCheck(string version, string compareVersion)
        {
            // Returns true when version is equal to or newer than compareVersion, comparing major,
            // minor, then patch with an optional trailing letter. "1.0.16" against "1.0.16" gives
            // true. "1.0.15" against "1.0.16" gives false.
            string[] arrVersion = version.Split(new char[] { '.' });
            string[] arrCompareVersion = compareVersion.Split(new char[] { '.' });

            // A part that fails to parse on either side makes the result false at that level.
            // Reaching the minor and patch parts needs at least three dot-separated parts on both
            // sides, otherwise the indexing throws.
            bool parseR1 = int.TryParse(arrVersion[0], out int iR1);
            bool parseR2 = int.TryParse(arrCompareVersion[0], out int iR2);

            if (parseR1 && parseR2 && iR1 > iR2)
            {
                return true;
            }
            else if (parseR1 && parseR2 && iR1 == iR2)
            {
                parseR1 = int.TryParse(arrVersion[1], out int iR1_);
                parseR2 = int.TryParse(arrCompareVersion[1], out int iR2_);

                if (parseR1 && parseR2 && iR1_ > iR2_)
                {
                    return true;
                }
                else if (parseR1 && parseR2 && iR1_ == iR2_)
                {
                    int iR3 = 0;
                    char char3_V = '\0';
                    bool valid3_V = false;

                    // A patch part of two or more characters may end in one letter, which is split
                    // off as a suffix. "16a" becomes 16 and 'a'. A single-character part is parsed
                    // whole, so a lone letter reads as 0.
                    if (arrVersion[2].Length >= 2)
                    {
                        int tempLen = arrVersion[2].Length;

                        char3_V = arrVersion[2][tempLen - 1];

                        if (char.IsLetter(char3_V))
                        {
                            tempLen--;
                            valid3_V = true;
                        }

                        // A failed parse leaves the patch number at 0, and no error is raised.
                        int.TryParse(arrVersion[2].Substring(0, tempLen), out iR3);
                    }
                    else
                    {
                        int.TryParse(arrVersion[2], out iR3);
                    }

                    int iR4 = 0;
                    char char4_Cv = '\0';
                    bool valid4_Cv = false;

                    if (arrCompareVersion[2].Length >= 2)
                    {
                        int tempLen = arrCompareVersion[2].Length;

                        char4_Cv = arrCompareVersion[2][tempLen - 1];

                        if (char.IsLetter(char4_Cv))
                        {
                            tempLen--;
                            valid4_Cv = true;
                        }

                        int.TryParse(arrCompareVersion[2].Substring(0, tempLen), out iR4);
                    }
                    else
                    {
                        int.TryParse(arrCompareVersion[2], out iR4);
                    }

                    // Equal patch numbers pass when compareVersion has no letter. They fail when
                    // only compareVersion has one, and otherwise pass when the letter of version
                    // is at least as high. "1.0.16a" against "1.0.16" gives true, while "1.0.16"
                    // against "1.0.16a" and "1.0.16a" against "1.0.16b" both give false.
                    if (iR3 > iR4 || (iR3 == iR4 &&
                        (!valid4_Cv || (valid3_V && !valid4_Cv) || (valid3_V && valid4_Cv && char3_V >= char4_Cv))))
                    {
                        return true;
                    }
                }
            }

            // Reached when the major or minor part is lower, unparsable, or when the patch
            // comparison fails.
            return false;
        }

        public static bool StartBleDeviceWatcher()
        {
            // Reset first so a device found by an earlier scan cannot end this one early.
            // SelectedDeviceId must already hold the id to look for.
            foundDevice = false;

            try
            {
                // Each call creates a new watcher in the shared field. Handlers are attached
                // before Start so no Added event can be missed.
                DeviceWatcher = DeviceInformation.CreateWatcher(aqsAllBluetoothLEDevices, requestedProperties, DeviceInformationKind.AssociationEndpoint);

                // Register event handlers before starting the watcher.
                DeviceWatcher.Added += DeviceWatcher_Added;
                DeviceWatcher.Removed += DeviceWatcher_Removed;

                // Start the watcher.
                DeviceWatcher.Start();

                int loopCount = 0;

                // Blocks the calling thread. Each pass waits 50 ms on a pool task, and the loop
                // exits once the Added handler sets foundDevice or after 100 passes, about 5
                // seconds.
                while (foundDevice == false)
                {
                    Task.Run(async () => { await Task.Delay(SCAN_SLEEP_TIME); }).Wait();
                    loopCount++;

                    if (loopCount >= SCAN_WAIT_COUNT)
                    {
                        break;
                    }
                }

                // Stop the watcher on exit
                StopBleDeviceWatcher();
            }
            catch
            {

            }

            // Exceptions are swallowed, and then the result is whatever foundDevice holds. If the
            // watcher cannot be created, that is false.
            return foundDevice;
        }

        private static void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation deviceInfo)
        {
            // Protect against race condition if the task runs after the app stopped the deviceWatcher.
            try
            {
                // Events from a watcher that is no longer the current one are ignored. This covers
                // a watcher already stopped and nulled by StopBleDeviceWatcher.
                if (sender == DeviceWatcher)
                {
                    if (!string.IsNullOrEmpty(deviceInfo.Name))
                    {

                        // Three conditions must all hold. The upper-cased name must start with one
                        // of the resource device prefixes, the id must equal SelectedDeviceId
                        // exactly, and the device must report that it can pair.
                        if ((deviceInfo.Name.ToUpper().StartsWith(mResourceManager.GetString("DEVICE_OCU")) ||
                        deviceInfo.Name.ToUpper().StartsWith(mResourceManager.GetString("DEVICE_EOCU")) ||
                        deviceInfo.Name.ToUpper().StartsWith(mResourceManager.GetString("DEVICE_MCU")) ||
                        deviceInfo.Name.ToUpper().StartsWith(mResourceManager.GetString("DEVICE_XBM")) ||
                        deviceInfo.Name.ToUpper().StartsWith(mResourceManager.GetString("DEVICE_CBM")) ||
                        deviceInfo.Name.ToUpper().StartsWith(mResourceManager.GetString("DEVICE_PBS3")) ||
                        deviceInfo.Name.ToUpper().StartsWith(mResourceManager.GetString("DEVICE_SRC"))) &&
                        deviceInfo.Id.Equals(SelectedDeviceId) && deviceInfo.Pairing.CanPair)
                        {
                            // The watcher is stopped before the flag is set, so the polling loop's
                            // later StopBleDeviceWatcher call finds the field null and does
                            // nothing.
                            StopBleDeviceWatcher();
                            foundDevice = true;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        private static void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
        {
        }

        public static void StopBleDeviceWatcher()
        {
            if (DeviceWatcher != null)
            {
                // Handlers are detached first so no event arrives during or after Stop. Stop is
                // called only in the Started or EnumerationCompleted states; other states are left
                // as they are.
                DeviceWatcher.Added -= DeviceWatcher_Added;
                DeviceWatcher.Removed -= DeviceWatcher_Removed;

                if (DeviceWatcher.Status == DeviceWatcherStatus.Started || DeviceWatcher.Status == DeviceWatcherStatus.EnumerationCompleted)
                {
                    DeviceWatcher.Stop();
                }
                // Nulling the field makes repeated calls no-ops. It also makes any late Added
                // event fail the sender check.
                DeviceWatcher = null;
            }
        }

        public static bool GetBit(byte thebyte, int position)
        {
            // Position 0 is the least significant bit. For 0x04, position 2 gives true and
            // position 0 gives false.
            return 1 == ((thebyte >> position) & 1);
        }

        /// <summary>
        /// Get checksum value of a hex string, the checksum is obtained by adding up the bytes in the string. Only keeps the lowest eight bits of the result and subtract 256.
        /// </summary>		
        public static string GetChecksum(string hexString)
        {
            // Adds all bytes and keeps the low eight bits. Convert.FromHexString needs an even
            // number of hex digits, with no separators.
            int sum = Convert.FromHexString(hexString).Aggregate(0, (s, b) =>
            {
                return s + b;
            }) & 0xFF;

            // Two's complement of the low byte. Bytes 01 and 02 sum to 3, and (256 − 3) & 255 =
            // 253, so the result is "FD". A sum of 0 gives "00", not "100".
            sum = (256 - sum) & 255;
            return sum.ToString("X2");
        }

        public static string AddHex(string h1, string h2)
        {
            // With HexNumber, BigInteger.Parse reads a leading digit from 8 to F as a negative
            // two's-complement value. Operands should carry a leading 0 to stay positive.
            BigInteger bigInteger = BigInteger.Parse(h1, NumberStyles.HexNumber);
            BigInteger bigInteger2 = BigInteger.Parse(h2, NumberStyles.HexNumber);

            // "00FF" plus "0001" gives 0x100, formatted as "0100". X4 pads to at least four
            // digits, and longer sums keep all their digits.
            return BigInteger.Add(bigInteger, bigInteger2).ToString("X4");
        }

        /// <summary>
        /// Set bits
        /// </summary>
        public static void SetBits(ref BitArray bits, int start, int length, ulong value)
        {
            for (int i = 0; i < length; i++)
            {
                // Writes the low length bits of value, least significant first, into bits[start]
                // onward. Start 4, length 3 and value 5 (binary 101) set bits 4 and 6 and clear
                // bit 5. The range must lie inside the BitArray.
                bits[start + i] = (value & (1UL << i)) != 0;
            }
        }

        /// <summary>
        /// Retrieve bits
        /// </summary>
        public static uint GetBits(BitArray bits, int start, int length)
        {
            // Inverse of SetBits. Bits from start are read as a little-endian number, so bits 4, 5
            // and 6 = true, false, true give 5.
            uint value = 0;
            for (int i = 0; i < length; i++)
            {
                if (bits[start + i])
                {
                    // Shift counts on uint are masked to five bits, so a length above 32 wraps the
                    // shift and gives mixed results.
                    value |= 1U << i;
                }
            }

            return value;
        }

        /// <summary>
        /// Validate the firmware type of each device before upgrading the firmware
        /// </summary>
        /// <returns></returns>
        public static bool ValidateFirmware(FirmwareType fwType, string partNumber)
        {
            // UNUSED is the "no match" result. Asking for FirmwareType.UNUSED therefore returns
            // true exactly when nothing matched.
            FirmwareType result = FirmwareType.UNUSED;

            try
            {
                bool isProductEmpty = string.IsNullOrEmpty(ProductType);
                int? productType = null;

                // productType stays null when ProductType names no catalogue product. Null then
                // fails both the <= 2 and == 1 tests, but it passes != 1.
                if (ProductModelSet.Keys.Any(p => p.Name.Equals(ProductType)))
                {
                    productType = ProductModelSet.Keys.First(p => p.Name.Equals(ProductType)).Code;
                }

                // Up to three tables are consulted in order. An empty ProductType runs all three.
                // Catalogue code 1 runs the first two, code 0 or 2 runs the first and third, and a
                // higher code or an unknown product runs only the third. A later table overwrites
                // the result only when it matches.
                if (isProductEmpty || productType <= 2)
                {
                    if (DeviceType == ConfigDeviceType.XBMCU_PROFINET)
                    {
                        switch (partNumber)
                        {
                            case XBMCU_M_NEW_PARTNO:
                            case XBMCU_M_PARTNO:
                            case XBMCU_M_FINAL_PARTNO:
                                result = FirmwareType.MASTER;
                                break;
                            case XBMCU_S_NEW_PARTNO:
                            case XBMCU_S_PARTNO:
                            case XBMCU_S_FINAL_PARTNO:
                                result = FirmwareType.SLAVE;
                                break;
                            default:
                                break;
                        }
                    }
                    else if (DeviceType == ConfigDeviceType.XBMCU_ETHERNET_IP)
                    {
                        switch (partNumber)
                        {
                            case XBMCU_EIP_M_PARTNO:
                                result = FirmwareType.MASTER;
                                break;
                            case XBMCU_EIP_S_PARTNO:
                                result = FirmwareType.SLAVE;
                                break;
                            default:
                                break;
                        }
                    }
                    else if (DeviceType == ConfigDeviceType.MCU)
                    {
                        switch (partNumber)
                        {
                            case MCU_MS_OLD_PARTNO:
                                // The old combined part number is accepted as either master or
                                // slave. The result simply mirrors the requested type when that
                                // type is MASTER or SLAVE.
                                result = fwType == FirmwareType.SLAVE ? FirmwareType.SLAVE : fwType == FirmwareType.MASTER ? FirmwareType.MASTER : FirmwareType.UNUSED;
                                break;
                            case MCU_M_NEW_PARTNO:
                            case MCU_M_PARTNO:
                                result = FirmwareType.MASTER;
                                break;
                            case MCU_S_NEW_PARTNO:
                            case MCU_S_PARTNO:
                                result = FirmwareType.SLAVE;
                                break;
                            case MCU_XBMCU_R_PARTNO:
                            case MCU_XBMCU_R_NEW_DEMO_PARTNO:
                            case XBMCU_R_NEW_DEMO_PARTNO:
                            case XBMCU_R_PARTNO:
                            case OCU_MCU_XBMCU_R_NEW_PARTNO:
                            case OCU_MCU_XBMCU_OLD_PARTNO:
                            case OCU_MCU_R_NEW_PARTNO:
                                result = FirmwareType.RADIO;
                                break;
                            default:
                                break;
                        }
                    }
                    else if (DeviceType == ConfigDeviceType.OCU)
                    {
                        switch (partNumber)
                        {
                            case OCU_MS_OLD_PARTNO:
                                result = fwType == FirmwareType.SLAVE ? FirmwareType.SLAVE : fwType == FirmwareType.MASTER ? FirmwareType.MASTER : FirmwareType.UNUSED;
                                break;
                            case OCU_M_NEW_PARTNO:
                            case OCU_M_PARTNO:
                                result = FirmwareType.MASTER;
                                break;
                            case OCU_S_NEW_PARTNO:
                            case OCU_S_PARTNO:
                                result = FirmwareType.SLAVE;
                                break;
                            case OCU_MCU_XBMCU_R_NEW_PARTNO:
                            case OCU_MCU_XBMCU_OLD_PARTNO:
                            case OCU_R_PARTNO:
                                result = FirmwareType.RADIO;
                                break;
                            default:
                                break;
                        }
                    }
                    else if (DeviceType == ConfigDeviceType.SRC_OCU)
                    {
                        string partNo = partNumber;
                        switch (partNo)
                        {
                            case SRC_OCU_M_PARTNO:
                                result = FirmwareType.MASTER;
                                break;
                            case SRC_OCU_S_PARTNO:
                                result = FirmwareType.SLAVE;
                                break;
                            default:
                                // Any other part number of the form 3SOF-9486-A followed by 001 to
                                // 999 counts as display firmware.
                                if (IsSRCOCUDisplayPartNumber(partNo))
                                {
                                    result = FirmwareType.DISPLAY;
                                }
                                break;
                        }
                    }
                }

                // Tables for catalogue code 1 and for an empty ProductType. Here CBMCU and the
                // radio branches accept EOCU_R_SUBG_PARTNO among others.
                if (isProductEmpty || productType == 1)
                {
                    if (IsDeviceCbmcuCanopen())
                    {
                        switch (partNumber)
                        {
                            case CBMCU_M_PARTNO:
                                result = FirmwareType.MASTER;
                                break;
                            case CBMCU_S_PARTNO:
                                result = FirmwareType.SLAVE;
                                break;
                            case OCU_MCU_R_NEW_PARTNO:
                            case EOCU_R_SUBG_PARTNO:
                                result = FirmwareType.RADIO;
                                break;
                            default:
                                break;
                        }
                    }
                    else if (IsDeviceCbmcuJ1939())
                    {
                        switch (partNumber)
                        {
                            case CBMCU_J1939_M_PARTNO:
                                result = FirmwareType.MASTER;
                                break;
                            case CBMCU_J1939_S_PARTNO:
                                result = FirmwareType.SLAVE;
                                break;
                            case OCU_MCU_R_NEW_PARTNO:
                            case EOCU_R_SUBG_PARTNO:
                                result = FirmwareType.RADIO;
                                break;
                            default:
                                break;
                        }
                    }
                    else if (DeviceType == ConfigDeviceType.XBMCU_PROFINET)
                    {
                        switch (partNumber)
                        {
                            case XBMCU_R_PARTNO:
                            case OCU_MCU_R_NEW_PARTNO:
                            case XBMCU_R_NEW_DEMO_PARTNO:
                            case MCU_XBMCU_R_NEW_DEMO_PARTNO:
                            case MCU_XBMCU_R_PARTNO:
                            case OCU_MCU_XBMCU_R_NEW_PARTNO:
                            case OCU_MCU_XBMCU_OLD_PARTNO:
                            case EOCU_R_SUBG_PARTNO:
                                result = FirmwareType.RADIO;
                                break;
                            default:
                                break;
                        }
                    }
                    else if (DeviceType == ConfigDeviceType.SRC_OCU || DeviceType == ConfigDeviceType.XBMCU_ETHERNET_IP)
                    {
                        switch (partNumber)
                        {
                            case EOCU_R_SUBG_PARTNO:
                                result = FirmwareType.RADIO;
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Tables for every non-1 code, an unknown product or an empty ProductType. Here
                // the radio branches accept EOCU_R_24G_PARTNO instead. For example, with an empty
                // ProductType, DeviceType MCU and MCU_M_24G_PARTNO, only this table matches, so
                // MASTER is validated.
                if (isProductEmpty || productType != 1)
                {
                    if (IsDeviceCbmcuCanopen())
                    {
                        switch (partNumber)
                        {
                            case CBMCU_M_PARTNO:
                                result = FirmwareType.MASTER;
                                break;
                            case CBMCU_S_PARTNO:
                                result = FirmwareType.SLAVE;
                                break;
                            case CBMCU_BOARD_R_PARTNO:
                            case EOCU_R_24G_PARTNO:
                                result = FirmwareType.RADIO;
                                break;
                            default:
                                break;
                        }
                    }
                    else if (IsDeviceCbmcuJ1939())
                    {
                        switch (partNumber)
                        {
                            case CBMCU_J1939_M_PARTNO:
                                result = FirmwareType.MASTER;
                                break;
                            case CBMCU_J1939_S_PARTNO:
                                result = FirmwareType.SLAVE;
                                break;
                            case CBMCU_BOARD_R_PARTNO:
                            case EOCU_R_24G_PARTNO:
                                result = FirmwareType.RADIO;
                                break;
                            default:
                                break;
                        }
                    }
                    else if (DeviceType == ConfigDeviceType.XBMCU_PROFINET)
                    {
                        switch (partNumber)
                        {
                            case XBMCU_R_PARTNO:
                            case OCU_MCU_R_NEW_PARTNO:
                            case XBMCU_R_NEW_DEMO_PARTNO:
                            case MCU_XBMCU_R_NEW_DEMO_PARTNO:
                            case MCU_XBMCU_R_NEW_PARTNO:
                            case EOCU_R_24G_PARTNO:
                                result = FirmwareType.RADIO;
                                break;
                            default:
                                break;
                        }
                    }
                    else if (DeviceType == ConfigDeviceType.MCU)
                    {
                        switch (partNumber)
                        {
                            case MCU_M_24G_PARTNO:
                                result = FirmwareType.MASTER;
                                break;
                            case MCU_S_24G_PARTNO:
                                result = FirmwareType.SLAVE;
                                break;
                            case XBMCU_R_PARTNO:
                            case OCU_MCU_R_NEW_PARTNO:
                            case XBMCU_R_NEW_DEMO_PARTNO:
                            case MCU_XBMCU_R_NEW_DEMO_PARTNO:
                            case MCU_XBMCU_R_NEW_PARTNO:
                                result = FirmwareType.RADIO;
                                break;
                            default:
                                break;
                        }
                    }
                    else if (DeviceType == ConfigDeviceType.OCU)
                    {
                        switch (partNumber)
                        {
                            case OCU_M_24G_PARTNO:
                                result = FirmwareType.MASTER;
                                break;
                            case OCU_S_24G_PARTNO:
                                result = FirmwareType.SLAVE;
                                break;
                            case MCU_XBMCU_R_NEW_PARTNO:
                                result = FirmwareType.RADIO;
                                break;
                            default:
                                break;
                        }
                    }
                    else if (DeviceType == ConfigDeviceType.SRC_OCU || DeviceType == ConfigDeviceType.XBMCU_ETHERNET_IP)
                    {
                        switch (partNumber)
                        {
                            case EOCU_R_24G_PARTNO:
                                result = FirmwareType.RADIO;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch
            {

            }

            // Exceptions are swallowed, so the comparison uses whatever result had been set before
            // the failure.
            return result == fwType;
        }

        /// <summary>
        /// Validate the firmware type of each device before upgrading the firmware
        /// </summary>
        /// <returns></returns>
        public static List<string> CheckFirmwareCompatible()
        {
            // Checks master, slave and radio part numbers in that order and adds one formatted
            // warning per failing role, filled with the enum name such as "MASTER". With
            // CurrentDeviceInfo null, the list is empty.
            List<string> listDevMsgs = new List<string>();

            if (CurrentDeviceInfo != null)
            {
                if (!ValidateFirmware(FirmwareType.MASTER, CurrentDeviceInfo.MasterPartNo))
                {
                    listDevMsgs.Add(string.Format(mResourceManager.GetString("WARNMSG_INCOMPATIBLE_FW"), Enum.GetName(typeof(FirmwareType), FirmwareType.MASTER)));
                }

                if (!ValidateFirmware(FirmwareType.SLAVE, CurrentDeviceInfo.SlavePartNo))
                {
                    listDevMsgs.Add(string.Format(mResourceManager.GetString("WARNMSG_INCOMPATIBLE_FW"), Enum.GetName(typeof(FirmwareType), FirmwareType.SLAVE)));
                }

                if (!ValidateFirmware(FirmwareType.RADIO, CurrentDeviceInfo.RadioPartNo))
                {
                    listDevMsgs.Add(string.Format(mResourceManager.GetString("WARNMSG_INCOMPATIBLE_FW"), Enum.GetName(typeof(FirmwareType), FirmwareType.RADIO)));
                }
            }

            return listDevMsgs;
        }

        /// <summary>
        /// Is Radio 2.4GHz?
        /// </summary>
        /// <returns></returns>
        public static bool IsRadio2_4GHz(BootTable radioBl)
        {
            // With a boot table, the answer depends on DeviceType and the radio part number.
            // Device types not handled below, such as EOCU or NONE, give false.
            bool result = false;

            if (radioBl != null)
            {
                // Branches are tested in this order. SRC_OCU is handled by its own branch first,
                // so the final combined branch is reached only for XBMCU_ETHERNET_IP.
                if (DeviceType == ConfigDeviceType.MCU)
                {
                    string partNo = radioBl.PartNo;

                    switch (partNo)
                    {
                        case XBMCU_R_PARTNO:
                        case OCU_MCU_R_NEW_PARTNO:
                        case XBMCU_R_NEW_DEMO_PARTNO:
                        case MCU_XBMCU_R_NEW_DEMO_PARTNO:
                        case MCU_XBMCU_R_NEW_PARTNO:
                            result = true;
                            break;
                        default:
                            break;
                    }
                }
                else if (DeviceType == ConfigDeviceType.OCU)
                {
                    if (radioBl.PartNo == MCU_XBMCU_R_NEW_PARTNO)
                    {
                        result = true;
                    }
                }
                else if (DeviceType == ConfigDeviceType.SRC_OCU)
                {
                    if (radioBl.PartNo == EOCU_R_24G_PARTNO)
                    {
                        result = true;
                    }
                }
                else if (IsDeviceCbmcuCanopen())
                {
                    string partNo = radioBl.PartNo;

                    switch (partNo)
                    {
                        case CBMCU_BOARD_R_PARTNO:
                        case EOCU_R_24G_PARTNO:
                            result = true;
                            break;
                        default:
                            break;
                    }
                }
                else if (IsDeviceCbmcuJ1939())
                {
                    string partNo = radioBl.PartNo;

                    switch (partNo)
                    {
                        case CBMCU_BOARD_R_PARTNO:
                        case EOCU_R_24G_PARTNO:
                            result = true;
                            break;
                        default:
                            break;
                    }
                }
                else if (DeviceType == ConfigDeviceType.XBMCU_PROFINET)
                {
                    string partNo = radioBl.PartNo;

                    switch (partNo)
                    {
                        case XBMCU_R_PARTNO:
                        case OCU_MCU_R_NEW_PARTNO:
                        case XBMCU_R_NEW_DEMO_PARTNO:
                        case MCU_XBMCU_R_NEW_DEMO_PARTNO:
                        case MCU_XBMCU_R_NEW_PARTNO:
                        case EOCU_R_24G_PARTNO:
                            result = true;
                            break;
                        default:
                            break;
                    }
                }
                else if (DeviceType == ConfigDeviceType.SRC_OCU || DeviceType == ConfigDeviceType.XBMCU_ETHERNET_IP)
                {
                    switch (radioBl.PartNo)
                    {
                        case EOCU_R_24G_PARTNO:
                            result = true;
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                // With no boot table, a product whose catalogue code is 2 counts as 2.4 GHz. A
                // ProductType that names no catalogue product gives false.
                if (!string.IsNullOrEmpty(ProductType) && ProductModelSet.Keys.Any(p => p.Name.Equals(ProductType)) && ProductModelSet.Keys.First(p => p.Name.Equals(ProductType)).Code == 2)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Is OCU/MCU Radio 2.4GHz?
        /// </summary>
        /// <returns></returns>
        public static bool IsMCURadio2_4GHz(string radioPartNo)
        {
            // Unlike IsRadio2_4GHz, this checks only a bare part number and only for DeviceType
            // MCU. Every other device type gives false.
            bool result = false;

            if (DeviceType == ConfigDeviceType.MCU)
            {
                switch (radioPartNo)
                {
                    case XBMCU_R_PARTNO:
                    case OCU_MCU_R_NEW_PARTNO:
                    case XBMCU_R_NEW_DEMO_PARTNO:
                    case MCU_XBMCU_R_NEW_DEMO_PARTNO:
                    case MCU_XBMCU_R_NEW_PARTNO:
                        result = true;
                        break;
                    default:
                        break;
                }                
            }
            return result;
        }

        public static bool IsSRCOCUDisplayPartNumber(string partNo)
        {
            // Expects exactly 14 characters. SRC_OCU_D_PARTNO "3SOF-9486-A002" passes, while null,
            // empty, or any longer or shorter value fails.
            if (string.IsNullOrEmpty(partNo) || partNo.Length != 14) return false;

            if (!partNo.StartsWith("3SOF-9486-A")) return false;

            // The three characters after the fixed prefix must parse as an integer. "002" gives 2,
            // and a value such as "0X1" fails.
            if (!int.TryParse(partNo.Substring(11, 3), out int num)) return false;

            // Zero is rejected, so "3SOF-9486-A000" is not a display part number.
            if (num < 1 || num > 999) return false;

            return true;
        }
    }
}
