/*
 * Edits the J1939 part of the simulator's field-bus setup in a tree of features, each holding a
 * device description plus transmit and receive PGN lists, and shows an editor page for the
 * selected node in a page container. The window works on cloned copies of
 * SimuGeneralMethods.FieldBus.J1939Features, and the static Save clones them back and can write
 * the project. Every tree node's ShowPage event is wired to ShowPage, which swaps the page and
 * records a save-prompt callback. Tree clicks and window closing use that callback before the
 * selection changes or the window goes away. PGN libraries are encrypted JSON files in a folder
 * next to the application; GetPGNsFromLibrary reads them into a per-library cache, and ExportPGN
 * writes the same format.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Ralsanix.Common.GeneralMethods;
using static Ralsanix.Common.SimuGeneralMethods;
using static Ralsanix.Common.SimuResource.SimuTools;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource;
using Ralsanix.Common.SimuResource.J1939;
using Ralsanix.PluginLoader;
using Newtonsoft.Json;
using MessageBox = System.Windows.MessageBox;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    #region J1939

    public partial class J1939 : Window, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Event raised when a property within an object has been changed. Required for two-way operation of controls which
        /// have their IsEnabled property bound to a field of a view-model.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name. With no subscribers the null-conditional call
        /// does nothing.
        /// </summary>
        public void NotifyPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Fields

        private readonly ResourceManager mResourceManager;
        /// <summary>
        /// Host view of the simulator; WindowClosing sets its SubToolDisabled flag.
        /// </summary>
        private readonly SimulatorView mSimulatorView;
        /// <summary>
        /// Set by ImportPGN to the list the import menu was opened on. GetPGNsFromLibrary reads it
        /// to decide whether the cached transmit or receive list can be reused.
        /// </summary>
        private IJ1939FeatureItem selectedFeatureItem;
        /// <summary>
        /// Receives the log messages: a resource message first, then the exception with an empty
        /// text.
        /// </summary>
        public readonly SimulatorPlugin mSimulatorPlugin;

        //TPGN Source Address min and max values
        public const int TPGN_SOURCE_ADDR_MIN = 1;
        public const int TPGN_SOURCE_ADDR_MAX = 253;

        /// <summary>
        /// Working copy of the features, built from clones of the saved FieldBus list, so edits
        /// made here reach FieldBus only through Save.
        /// </summary>
        private ObservableCollection<J1939Feature> mFeatures;

        /// <summary>
        /// Built by ShowPage for pages that have an editor, and null otherwise.
        /// HandlePageSelectionChange and HandleToolClosing call it to ask about unsaved edits
        /// before the page goes away.
        /// </summary>
        private Func<MessageBoxResult> saveCallback;
        private string mGroupHeader;

        /// <summary>
        /// Static commands shared by every instance of this window; the constructor attaches Ctrl+C
        /// and Ctrl+D gestures to them.
        /// </summary>
        public static RoutedCommand copyPGNCommand = new RoutedCommand();
        public static RoutedCommand removePGNCommand = new RoutedCommand();

        #endregion

        #region Properties

        /// <summary>
        /// Bound through DataContext; assigning the same collection instance again raises no
        /// notification.
        /// </summary>
        public ObservableCollection<J1939Feature> Features
        {
            get { return mFeatures; }
            set
            {
                if (value == mFeatures) return;

                mFeatures = value;
                NotifyPropertyChange("Features");
            }
        }

        /// <summary>
        /// Text shown above the page container, rebuilt by ShowPage from the selected node's path.
        /// </summary>
        public string GroupHeader
        {
            get { return mGroupHeader; }
            set
            {
                if (value == mGroupHeader) return;

                mGroupHeader = value;
                NotifyPropertyChange("GroupHeader");
            }
        }

        /// <summary>
        /// Parsed PGN libraries keyed by file name without extension, with the file's last write
        /// time so an unchanged file is not decrypted and parsed again.
        /// </summary>
        public Dictionary<string, PGNLibraryCache> PGNLibraryCache = new Dictionary<string, PGNLibraryCache>();

        #endregion

        #region Constructor

        /// <summary>
        /// Order matters here: the resource manager must exist before AddRequiredFeatures, because
        /// default features take their names from resources, and Features must be filled before
        /// those features are wired.
        /// </summary>
        public J1939(SimulatorPlugin simuPlugin, SimulatorView simulatorView)
        {
            InitializeComponent();

            mSimulatorPlugin = simuPlugin;
            mSimulatorView = simulatorView;
            // Binding to the window itself lets the XAML reach Features and GroupHeader directly.
            DataContext = this;

            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource",
                Assembly.GetExecutingAssembly());
            // Clones the saved features; AddRequiredFeatures then adds CAN1 and CAN2 if the list
            // is empty, re-links parents and subscribes ShowPage on every node.
            Features = CopyFeatures();
            AddRequiredFeatures();

            GroupHeader = mResourceManager.GetString("HEADER_CONFIGURATION");

            // Called for its side effect of creating the library folder if it is missing; the
            // returned path is discarded.
            GetPGNLibraryPath();

            copyPGNCommand.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control));
            removePGNCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));

            // Closing is routed through WindowClosing so unsaved page edits and unsaved features
            // are handled first.
            Closing += WindowClosing;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Tree nodes raise their ShowPage event with themselves as sender. A DeviceDescription or
        /// any IPGN gets an editor page and a save callback; list and feature nodes only change the
        /// header. A sender of any other type changes nothing.
        /// </summary>
        public void ShowPage(object sender)
        {
            try
            {
                // Null resets the window to the configuration header with no page, as Erase All
                // does.
                if (sender == null)
                {
                    pageContainer.Content = null;
                    saveCallback = null;
                    GroupHeader = mResourceManager.GetString("HEADER_CONFIGURATION");
                }
                else if (sender is DeviceDescription device)
                {
                    // Header is parent and node names joined with dots, e.g. feature "F" and node
                    // "D" give "F.D".
                    GroupHeader = device.Parent.Name + "." + device.Name;
                    var deviceInfo = new DeviceInfo(this, device);
                    pageContainer.Content = deviceInfo;
                    saveCallback = () => PromptSaveChanges(deviceInfo.HasUnsavedChanges, deviceInfo.SaveData);
                }
                else if (sender is TransmitPGNs tPgns)
                {
                    GroupHeader = tPgns.Parent.Name + "." + tPgns.Name;
                    pageContainer.Content = null;
                    saveCallback = null;
                }
                else if (sender is ReceivePGNs rPgns)
                {
                    GroupHeader = rPgns.Parent.Name + "." + rPgns.Name;
                    pageContainer.Content = null;
                    saveCallback = null;
                }
                else if (sender is IPGN pgn)
                {
                    var pgnInfo = new PGNInfo(this, pgn);
                    pageContainer.Content = pgnInfo;
                    // The callback captures this page instance, so a prompt always refers to the
                    // page being left.
                    saveCallback = () => PromptSaveChanges(pgnInfo.HasUnsavedChanges, pgnInfo.SaveData);

                    if (pgn is TransmitPGN tPgn)
                    {
                        // Three-level header: feature, list, then the resource word for PGN and
                        // the decimal number, e.g. "F.L.<PGN word> 61444".
                        GroupHeader = tPgn.Parent.Parent.Name + "." + tPgn.Parent.Name + "." +
                                      string.Format("{0} {1}", GeneralMethods.mResourceManager.GetString("STR_PGN"),
                                          tPgn.NumberDecimal);
                    }
                    else if (pgn is ReceivePGN rPgn)
                    {
                        GroupHeader = rPgn.Parent.Parent.Name + "." + rPgn.Parent.Name + "." +
                                      string.Format("{0} {1}", GeneralMethods.mResourceManager.GetString("STR_PGN"),
                                          rPgn.NumberDecimal);
                    }
                }
                else if (sender is J1939Feature feature)
                {
                    GroupHeader = feature.Name;
                    pageContainer.Content = null;
                    saveCallback = null;
                }
            }
            catch (Exception exception)
            {
                // Page construction failures are logged, and the previous header and callback stay
                // as they were.
                mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_LOAD_PAGE"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, exception);
            }
        }

        /// <summary>
        /// Get the PGN data from the library
        /// </summary>
        /// <param name="library">The desired PGN library</param>
        /// <returns>error message</returns>
        public string GetPGNsFromLibrary(string library)
        {
            // Returns an empty string on success and a resource error text otherwise; callers read
            // the loaded PGNs from PGNLibraryCache[library]. The file is matched by exact name
            // without extension, so any extension is accepted.
            try
            {
                // Verify the file that exists starting with library name (ignoring file format)
                var file = Directory.GetFiles(GetPGNLibraryPath()).FirstOrDefault(f =>
                    Path.GetFileNameWithoutExtension(f).Equals(library));

                if (!string.IsNullOrEmpty(file))
                {
                    // The cache entry is created before the timestamp check, so a first load
                    // compares against the default time of a new PGNLibraryCache.
                    if (!PGNLibraryCache.ContainsKey(library))
                        PGNLibraryCache.Add(library, new PGNLibraryCache());

                    // if library is already cached and is not modified, no need to deserialize library
                    if (Directory.GetLastWriteTime(file).Equals(PGNLibraryCache[library].LibraryLastModifiedTime))
                    {
                        // A cache hit needs an unchanged file and a non-empty list for the
                        // direction of selectedFeatureItem. If that item is neither a TransmitPGNs
                        // nor a ReceivePGNs, the file is always reloaded.
                        if ((selectedFeatureItem is TransmitPGNs &&
                             (PGNLibraryCache[library].LibraryTransmitPGNs != null &&
                              PGNLibraryCache[library].LibraryTransmitPGNs.Count > 0)) ||
                            (selectedFeatureItem is ReceivePGNs &&
                             (PGNLibraryCache[library].LibraryReceivePGNs != null &&
                              PGNLibraryCache[library].LibraryReceivePGNs.Count > 0)))
                        {
                            return string.Empty;
                        }
                    }

                    // The timestamp is stored before parsing. A parse failure still removes the
                    // whole entry in the catch, so no stale time remains.
                    PGNLibraryCache[library].LibraryLastModifiedTime = Directory.GetLastWriteTime(file);

                    // If cache modified, library file is deserialized
                    // Object list of SAE sheet
                    var json = File.ReadAllText(file);
                    // The file text is decrypted with EncoderDecoder and then deserialized as a
                    // flat list of rows, one row per SPN, repeating its PGN's fields.
                    var sae_sheet = JsonConvert.DeserializeObject<List<SAELibraryElement>>(EncoderDecoder.DecryptCipherTextToPlainText(json));

                    // Rows without a PGN or marked with the not-available resource text are
                    // dropped before grouping.
                    sae_sheet = sae_sheet.Where(x => x.PGN != null && !x.PGN.Trim().Equals(mResourceManager.GetString("STR_NOT_AVAILABLE"))).ToList();

                    if (sae_sheet != null && sae_sheet.Count > 0)
                    {
                        // List of PGN Name of SAE list, removing duplicates
                        var pgns = sae_sheet.Where(e => !string.IsNullOrEmpty(e.PGN) && !e.PGN.Trim().Equals(mResourceManager.GetString("STR_NOT_AVAILABLE"))).GroupBy(e => e.PGN).Select(group => group.First()).ToList();

                        // Clear library
                        PGNLibraryCache[library].LibraryTransmitPGNs.Clear();
                        PGNLibraryCache[library].LibraryReceivePGNs.Clear();
                        // The version comes only from the first grouped row, and only when that
                        // row is standard and has a version.
                        PGNLibraryCache[library].Version = (pgns[0].IsStandard && !string.IsNullOrEmpty(pgns[0].Version)) ? pgns[0].Version : string.Empty;

                        if (pgns != null && pgns.Count() > 0)
                        {
                            foreach (var pgn in pgns)
                            {
                                // Create new SPN objects for each PGN
                                var spns = new List<SPN>();
                                // All rows that share this PGN number provide its SPNs; rows whose
                                // SPN is missing, not available or not an integer add nothing, so
                                // a PGN can end up with no SPNs.
                                foreach (var sae in sae_sheet.FindAll(x => x.PGN.Equals(pgn.PGN)))
                                {
                                    if (!string.IsNullOrEmpty(sae.SPN) && !sae.SPN.Trim().Equals(mResourceManager.GetString("STR_NOT_AVAILABLE")) && int.TryParse(sae.SPN, out var iPSPN))
                                    {
                                        // Non-standard rows already hold the length in bits and
                                        // are parsed directly. A non-numeric length here throws
                                        // outside the inner try, so the outer catch ends the whole
                                        // load. Standard rows start at 0 and are parsed below.
                                        var length = sae.IsStandard ? 0 : uint.Parse(sae.SPLength);

                                        //If standard, parse the SPN length.  The length times 8 turn the units into bits. 
                                        if (pgn.IsStandard && !string.IsNullOrEmpty(sae.SPLength))
                                        {
                                            // Standard lengths are "count unit" text; the unit is
                                            // trimmed, lower-cased and compared with the byte and
                                            // bit resource words. Example: "2 bytes" gives 2 * 8 =
                                            // 16 bits, "4 bits" gives 4; any other unit leaves 0.
                                            string[] splength = sae.SPLength.Split(new[] { ' ' },
                                                StringSplitOptions.RemoveEmptyEntries);
                                            if (splength.Length >= 2)
                                            {
                                                if (uint.TryParse(splength[0], out uint length1))
                                                {
                                                    string unit = splength[1];

                                                    if (unit.Trim().ToLower()
                                                        .Equals(mResourceManager.GetString("STR_BYTES")) ||
                                                        unit.Trim().ToLower()
                                                        .Equals(mResourceManager.GetString("STR_BYTE")))
                                                    {
                                                        length += length1 * 8;
                                                    }
                                                    else if (unit.Trim().ToLower()
                                                        .Equals(mResourceManager.GetString("STR_BITS"))
                                                        || unit.Trim().ToLower()
                                                        .Equals(mResourceManager.GetString("STR_BIT")))
                                                    {
                                                        length += length1;
                                                    }
                                                }
                                            }
                                        }

                                        // A start-bit text that ByteBit cannot parse throws here,
                                        // and only that SPN is skipped; the rest of the PGN still
                                        // loads.
                                        try
                                        {
                                            spns.Add(new SPN()
                                            {
                                                Number = iPSPN,
                                                Name = sae.SPLabel,
                                                StartPosition = !string.IsNullOrEmpty(sae.SPStartBit)
                                                    ? new ByteBit(sae.SPStartBit, sae.IsStandard)
                                                    : new ByteBit("0.0", false),
                                                Length = length,
                                                Description = sae.SPDescription,
                                            });
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }

                                // Create transmit and receive pgn objects
                                if (uint.TryParse(pgn.PGN, out uint intPGN))
                                {
                                    // A PGN is cached only when its number parses as uint and
                                    // converts to hex; otherwise it is silently left out.
                                    if (UIntExtension.ToHexString(intPGN, out string pgnHex, true))
                                    {
                                        // Cache transmit and receives pgns
                                        CachePGNToLibrary(PGNLibraryCache[library].LibraryTransmitPGNs,
                                            CreateTransmitPGN(pgn.PGLabel.Trim()), intPGN, pgnHex,
                                            pgn.PGDataLength, pgn.DefaultPriority, pgn.IsStandard, spns);

                                        // Both directions are filled from the same row, so each
                                        // PGN appears once in the transmit list and once in the
                                        // receive list, both handed the same spns list.
                                        CachePGNToLibrary(PGNLibraryCache[library].LibraryReceivePGNs,
                                            CreateReceivePGN(pgn.PGLabel.Trim(), null), intPGN, pgnHex,
                                            pgn.PGDataLength, pgn.DefaultPriority, pgn.IsStandard, spns);
                                    }
                                }
                            }

                            // Success even if every PGN was skipped for an unparsable number.
                            return string.Empty;
                        }

                        return mResourceManager.GetString("ERROR_NO_PGN_FOUND");
                    }

                    return mResourceManager.GetString("ERROR_NO_PGN_FOUND");
                }

                // A missing file drops any earlier cache entry for that name, so a stale entry
                // cannot be reused later.
                if (PGNLibraryCache.ContainsKey(library))
                    PGNLibraryCache.Remove(library);

                return string.Format(mResourceManager.GetString("ERROR_LIBRARY_NOT_FOUND"),
                    GetPGNLibraryPath());
            }
            catch
            {
                // Any read, decrypt or parse failure discards the entry, including partly filled
                // lists.
                if (PGNLibraryCache.ContainsKey(library))
                    PGNLibraryCache.Remove(library);

                return mResourceManager.GetString("ERROR_GETTING_PGNS");
            }
        }

        /// <summary>
        /// Builds the folder from the parent of the entry assembly's directory plus the resource
        /// folder text, and creates the folder on every call if it is absent.
        /// </summary>
        public string GetPGNLibraryPath()
        {
            // Plain string concatenation, not Path.Combine, so any separator must come from the
            // resource text. If GetParent returns null, the result is just the resource text.
            var path = Directory.GetParent(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location))?.ToString() +
                       mResourceManager.GetString("FOLDER_SAE_LIBRARY");

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }

        /// <summary>
        /// The defaults set here (8 data bytes, 100 cycle time, 50 inhibit time, priority 6,
        /// periodic mode) stay in place for library PGNs whose length or priority text does not
        /// parse in CachePGNToLibrary.
        /// </summary>
        public TransmitPGN CreateTransmitPGN(string name = null, TransmitPGNs parent = null)
        {
            var tPgn = new TransmitPGN(name, parent)
            {
                Name = name == null ? mResourceManager.GetString("STR_UNNAMED") : name,
                DataLength = 8, // a normal J1939 pid packet is 8 bytes
                CycleTime = 100,
                InhibitTime = 50,
                Priority = 6, // The default priority
                TransmissionMode = mResourceManager.GetString("OPTION_PERIODIC"),
                DualChannelCrossCheck = false,
                SPNs = new List<SPN>()
            };
            // Without this subscription, selecting the PGN in the tree would not open its page.
            tPgn.ShowPage += ShowPage;
            return tPgn;
        }

        /// <summary>
        /// Strips every non-digit before parsing, e.g. "SA 12" gives 12. Text with no digits, or a
        /// value above 255, makes byte.Parse throw.
        /// </summary>
        public byte ExtractAddress(string strAddress)
        {
            return strAddress.Any(c => !char.IsDigit(c))
                ? byte.Parse(new string(strAddress.Where(char.IsDigit).ToArray()))
                : byte.Parse(strAddress);
        }

        /// <summary>
        /// Same defaults as the transmit version, but with a timeout of 0 and no cycle, inhibit or
        /// mode settings.
        /// </summary>
        public ReceivePGN CreateReceivePGN(string name, ReceivePGNs parent)
        {
            var rPgn = new ReceivePGN(name, parent)
            {
                Name = name == null ? mResourceManager.GetString("STR_UNNAMED") : name,
                DataLength = 8, // a normal J1939 pid packet is 8 bytes
                Priority = 6, // The default priority
                Timeout = 0, // this is always 0 for J1939
                DualChannelCrossCheck = false,
                SPNs = new List<SPN>()
            };
            rPgn.ShowPage += ShowPage;
            return rPgn;
        }

        /// <summary>
        /// New features get bit rate entry 4 paired with the 250 kbps option, address 0x80 (128),
        /// and resource defaults for range, manufacturer, device and identity number.
        /// </summary>
        public DeviceDescription CreateDeviceDescription(string name, J1939Feature parent)
        {
            var device = new DeviceDescription(name, parent)
            {
                BitRate = new KeyValuePair<byte, string>(4, mResourceManager.GetString("OPTION_250_KBPS")),
                //CAN 250k
                DefaultAddress = 0x80, //Decimal 128
                ArbitaryAddressCapable = true,
                Range = mResourceManager.GetString("DEFAULT_ARBITARY_RANGE"),
                ManufacturerCode = mResourceManager.GetString("DEVICE_DEFAULT_MANUFACTURER_CODE"),
                Device = mResourceManager.GetString("DEVICE_CBMCU"),
                IdentityNumber = mResourceManager.GetString("MINVALUE_IDENTITY_NUMBER_CBMCU"),
            };
            // The 64-bit NAME is derived right away from the fields just set plus the instance and
            // function fields as DeviceDescription leaves them.
            device.DeviceName = GetDeviceDescriptionDeviceName(device.IdentityNumber, device.ManufacturerCode,
                device.ECUInstance, device.FunctionInstance, device.Function, device.VehicleSystem,
                device.VehicleSysInstance, device.IndustryGroup, device.ArbitaryAddressCapable);

            return device;
        }

        /// <summary>
        /// Packs the J1939 NAME fields into 64 bits and returns them as hex, most significant byte
        /// first. Returns null after logging if the identity or manufacturer text fails to parse.
        /// </summary>
        public string GetDeviceDescriptionDeviceName(string identityNumber, string manufacturerCode, uint ecuInstance,
            uint functionInstance, uint function, uint vehicleSystem, uint vehicleSysInstance, uint industryGroup,
            bool arbitraryAddressCapable)
        {
            try
            {
                // The identity number is read as hex, e.g. "1FFFFF" gives 2097151, and only its
                // low 21 bits are kept below.
                var idNumber = Convert.ToInt32(identityNumber, 16);
                // The manufacturer code keeps only its digits and is masked to 11 bits, so "M123"
                // gives 123, and 2048 wraps to 0.
                var mCode = (manufacturerCode.Any(c => !char.IsDigit(c))
                    ? int.Parse(new string(manufacturerCode.Where(char.IsDigit).ToArray()))
                    : int.Parse(manufacturerCode)) & 0x7FF; // 0-2047
                // Layout by start bit and width: identity 0–20, manufacturer 21–31, ECU instance
                // 32–34, function instance 35–39, function 40–47, vehicle system 49–55, its
                // instance 56–59, industry group 60–62, arbitrary-address flag 63. Bit 48 is never
                // set.
                var nameBits = new BitArray(64);
                SetBits(ref nameBits, 21, 11, (ulong)mCode); // 0-10 (11 Bits)"
                SetBits(ref nameBits, 32, 3, ecuInstance);
                SetBits(ref nameBits, 35, 5, functionInstance);
                SetBits(ref nameBits, 40, 8, function);
                SetBits(ref nameBits, 0, 21, (ulong)idNumber & 0x1FFFFF); // 0-20 (21 bits)"
                SetBits(ref nameBits, 49, 7, vehicleSystem);
                SetBits(ref nameBits, 56, 4, vehicleSysInstance);
                SetBits(ref nameBits, 60, 3, industryGroup);
                SetBits(ref nameBits, 63, 1, (uint)(arbitraryAddressCapable ? 1 : 0));

                byte[] deviceByte = new byte[8];
                // BitArray.CopyTo puts bit 0 in the lowest bit of byte 0, so the bytes come out
                // least significant first.
                nameBits.CopyTo(deviceByte, 0);
                // Reversing makes the hex text start with the top byte; e.g. with only the
                // arbitrary-address flag set, the first byte is 0x80.
                Array.Reverse(deviceByte);

                return GeneralMethods.ByteArrayToHexString(deviceByte);
            }
            catch (Exception exception)
            {
                mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, exception);
            }

            return null;
        }

        /// <summary>
        /// Builds a feature with its device description and empty transmit and receive lists, each
        /// given the feature as parent, and appends it to Features. It does not subscribe ShowPage;
        /// AddRequiredFeatures does that.
        /// </summary>
        public void AddFeature(string name)
        {
            var feature = new J1939Feature(name);

            // Only the feature named with the CAN1 resource is switched on here; any other keeps
            // the J1939Feature default.
            if (name.Equals(mResourceManager.GetString("J1939_FEATURE_CAN1")))
            {
                feature.IsEnabled = true;
            }

            feature.DeviceDescription =
                CreateDeviceDescription(
                    mResourceManager.GetString("STR_DEVICE_DESCRIPTION"),
                    feature);
            feature.TransmitPGNs = new TransmitPGNs(mResourceManager.GetString("STR_TRANSMIT_PGNS"), feature);
            feature.ReceivePGNs = new ReceivePGNs(mResourceManager.GetString("STR_RECEIVE_PGNS"), feature);

            Features.Add(feature);
        }

        /// <summary>
        /// Clones the PGN and subscribes the clone's ShowPage here, so it opens its page once
        /// placed in the tree.
        /// </summary>
        public object ClonePGN(IPGN pgn)
        {
            var clonedPGN = pgn.Clone();

            if (clonedPGN is TransmitPGN tPgn)
                tPgn.ShowPage += ShowPage;
            else if (clonedPGN is ReceivePGN rPgn)
                rPgn.ShowPage += ShowPage;

            return clonedPGN;
        }

        /// <summary>
        /// Gives "window (direction)" using the transmit or receive resource word.
        /// </summary>
        public string GetWindowName(string window, bool isTransmit)
        {
            return string.Format("{0} ({1})", window,
                isTransmit ? mResourceManager.GetString("STR_TRANSMIT") : mResourceManager.GetString("STR_RECEIVE"));
        }

        /// <summary>
        /// True when the PGN number is below 0xF000 (61440), e.g. 59904 gives true and 61444 gives
        /// false.
        /// </summary>
        public bool IsBroadcast(object numberDecimal)
        {
            const int broadCastLimit = 0xF000;

            switch (numberDecimal)
            {
                case uint v:
                    return v < broadCastLimit;
                // Numeric text is accepted too; text that does not parse as int gives false.
                case string s:
                    return int.TryParse(s, out int intNumberDecimal) && intNumberDecimal < broadCastLimit;
            }

            // Any other type, including a signed int, falls through to false.
            return false;
        }
        #endregion

        #region Event Handlers

        #region Window Events

        /// <summary>
        /// Runs on the preview event, before the tree changes selection, so the current page's save
        /// callback can be consulted first.
        /// </summary>
        private void TreeMain_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HandlePageSelectionChange(treeMain, e, saveCallback);
        }

        /// <summary>
        /// The helper receives the saved FieldBus list and the working copy, a save action that
        /// runs the full Save including the project file, and the event cleanup to run on close.
        /// </summary>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            HandleToolClosing(saveCallback, e, SimuGeneralMethods.FieldBus.J1939Features, Features.ToList(), () =>
            {
                Button_Save_Click(null, null);
            }, UnsubscribeFeatureEvents);

            // Set after the helper returns, whatever the helper decided about e.Cancel.
            mSimulatorView.SubToolDisabled = true;
        }

        /// <summary>
        /// Device description nodes get no context menu because the event is marked handled.
        /// </summary>
        private void FeatureItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if ((sender as TextBlock).DataContext is DeviceDescription)
            {
                e.Handled = true;
            }
        }

        #endregion

        #region MenuItem Events

        #region Device Description MenuItem Events

        /// <summary>
        /// Opens the PGN dialog with the menu's data context; the dialog decides how to copy from
        /// it. Same path as the Ctrl+C command.
        /// </summary>
        private void CopyPGN(object sender, RoutedEventArgs e)
        {
            try
            {
                var menuItem = sender as MenuItem;
                var pgnWin = new PGNWindow(this, menuItem.DataContext);
                pgnWin.ShowDialog();
            }
            catch (Exception exception)
            {
                mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_COPY_PGN_WINDOW"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, exception);
            }
        }

        /// <summary>
        /// Removes the PGN from its parent list; a context that is neither PGN type does nothing.
        /// </summary>
        private void RemovePGN(object sender, RoutedEventArgs e)
        {
            try
            {
                var menuItem = sender as MenuItem;

                switch (menuItem.DataContext)
                {
                    case TransmitPGN tPgn:
                        tPgn.Parent.PGNs.Remove(tPgn);
                        break;
                    case ReceivePGN rPgn:
                        rPgn.Parent.PGNs.Remove(rPgn);
                        break;
                }
            }
            catch (Exception exception)
            {
                mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_UNABLE_REMOVE_PGN"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, exception);
            }
        }

        /// <summary>
        /// Same dialog as CopyPGN; here the context is expected to be a PGN list.
        /// </summary>
        private void CreateNewPGN(object sender, RoutedEventArgs e)
        {
            try
            {
                var menuItem = sender as MenuItem;
                var pgnWin = new PGNWindow(this, menuItem.DataContext);
                pgnWin.ShowDialog();
            }
            catch (Exception exception)
            {
                mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_CREATE_PGN_WINDOW"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, exception);
            }
        }

        /// <summary>
        /// Shows at most one import window per direction; the window title tells transmit and
        /// receive apart.
        /// </summary>
        private void ImportPGN(object sender, RoutedEventArgs e)
        {
            try
            {
                var menuItem = sender as MenuItem;
                // Stored in a field because GetPGNsFromLibrary, called later from the import
                // window, reads it for its cache check.
                selectedFeatureItem = menuItem.DataContext as IJ1939FeatureItem;

                var isAlreadyOpened = false;

                var isTransmit = menuItem.DataContext is TransmitPGNs;

                // Only the first open ImportPGN window is looked at, since both branches break.
                foreach (Window window in Application.Current.Windows)
                {
                    if (window is ImportPGN _)
                    {
                        if ((isTransmit &&
                             window.Title.Equals(mResourceManager.GetString("TITLE_IMPORT_TRASMIT_PGN"))) ||
                            (!isTransmit &&
                             window.Title.Equals(mResourceManager.GetString("TITLE_IMPORT_RECEIVE_PGN"))))
                        {
                            isAlreadyOpened = true;

                            if (window.WindowState == WindowState.Minimized)
                                window.WindowState = WindowState.Normal;
                            window.Activate();
                            window.Topmost = true;
                            window.Focus();
                            break;
                        }

                        // An import window for the other direction is closed and a new one is
                        // opened below.
                        window.Close();
                        break;
                    }
                }

                // ShowDialog is modal, so this window waits until the import window closes.
                if (!isAlreadyOpened)
                {
                    var importPgn = new ImportPGN(this, selectedFeatureItem);
                    importPgn.ShowDialog();
                }
            }
            catch (Exception exception)
            {
                mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_IMPORT_PGN_WINDOW"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, exception);
            }
        }

        /// <summary>
        /// Writes the PGNs of the list as an SAE library file (non-standard rows, lengths in bits)
        /// that Import PGN reads back from the library folder.
        /// </summary>
        private void ExportPGN(object sender, RoutedEventArgs e)
        {
            try
            {
                // The context must be a TransmitPGNs or ReceivePGNs; any other object fails the
                // cast, and the catch logs an export error.
                var context = (sender as MenuItem).DataContext;
                var pgns = context is TransmitPGNs tPgns ? tPgns.PGNs : ((ReceivePGNs)context).PGNs;
                var dialog = new System.Windows.Forms.SaveFileDialog
                {
                    InitialDirectory = GetPGNLibraryPath(),
                    Filter = $"{mResourceManager.GetString("ENCRYPTED_FILE")} {mResourceManager.GetString("ENCRYPTED_EXTENSION")}"
                };
                // Cancelling the dialog writes nothing.
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

                // A PGN with no SPNs still gets one row with null SPN fields. On import that row
                // passes the PGN filter but not the SPN check, so the PGN comes back with an empty
                // SPN list.
                var rows = pgns.SelectMany(pgn => (pgn.SPNs.Count > 0 ? pgn.SPNs : new List<SPN> { null }).Select(spn => new SAELibraryElement
                {
                    IsStandard = false,
                    PGN = pgn.NumberDecimal.ToString(),
                    PGLabel = pgn.Name,
                    PGDataLength = pgn.DataLength.ToString(),
                    DefaultPriority = pgn.Priority.ToString(),
                    SPN = spn?.Number.ToString(),
                    SPLabel = spn?.Name,
                    SPDescription = spn?.Description,
                    SPStartBit = spn?.StartPosition.StringValue,
                    SPLength = spn?.Length.ToString()
                })).ToList();
                // The rows are serialized, then encrypted, mirroring the decrypt-then-deserialize
                // order in GetPGNsFromLibrary.
                File.WriteAllText(dialog.FileName, EncoderDecoder.EncryptPlainTextToCipherText(JsonConvert.SerializeObject(rows)));
            }
            catch (Exception exception)
            {
                mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_WHILE_EXPORT_PGN"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, exception);
            }
        }

        /// <summary>
        /// After a Yes, clears only the PGN list the menu was opened on.
        /// </summary>
        private void RemoveAllPGNs(object sender, RoutedEventArgs e)
        {
            try
            {
                var result = RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                    mResourceManager.GetString("MESSAGE_REMOVE_ALL_PGNS"), MessageBoxButton.YesNo,
                    MessageBoxImage.Question, this, false);
                var menuItem = sender as MenuItem;
                if (result == MessageBoxResult.Yes)
                {
                    switch (menuItem.DataContext)
                    {
                        case TransmitPGNs tPgns:
                            tPgns.PGNs.Clear();
                            break;
                        case ReceivePGNs rPgns:
                            rPgns.PGNs.Clear();
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_UNABLE_REMOVE_ALL_PGN"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, exception);
            }
        }

        /// <summary>
        /// After a Yes, clears both PGN lists of the feature; the device description is untouched.
        /// </summary>
        private void Clear_PGN_Lists(object sender, RoutedEventArgs e)
        {
            try
            {
                var result = RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                    mResourceManager.GetString("MESSAGE_CLEAR_PGN_LISTS"), MessageBoxButton.YesNo,
                    MessageBoxImage.Question, this, false);
                var menuItem = sender as MenuItem;
                if (result == MessageBoxResult.Yes)
                {
                    if (menuItem.DataContext is J1939Feature feature)
                    {
                        feature.TransmitPGNs.PGNs.Clear();
                        feature.ReceivePGNs.PGNs.Clear();
                    }
                }
            }
            catch (Exception exception)
            {
                mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_REMOVE_PGN_LISTS"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, exception);
            }
        }

        /// <summary>
        /// Opens the add-configuration dialog modally with this window as owner of the feature
        /// list.
        /// </summary>
        private void AddConfiguration_Click(object sender, RoutedEventArgs e)
        {
            var addConfigurationWindow = new AddConfiguration(this);
            addConfigurationWindow.ShowDialog();
        }

        #region Commands

        /// <summary>
        /// The copy shortcut is enabled only while the selected tree item is a PGN; any exception
        /// disables it.
        /// </summary>
        private void CopyCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                e.CanExecute = treeMain.SelectedItem != null && treeMain.SelectedItem is IPGN;
            }
            catch
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Shares the dialog path of the CopyPGN menu item, but takes the PGN from the tree
        /// selection.
        /// </summary>
        private void CopyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (treeMain.SelectedItem is IPGN pgn)
                {
                    var pgnWin = new PGNWindow(this, pgn);
                    pgnWin.ShowDialog();
                }
            }
            catch (Exception exception)
            {
                mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_COPY_PGN_WINDOW"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, exception);
            }
        }

        /// <summary>
        /// Same rule as the copy command: enabled only for a selected PGN.
        /// </summary>
        private void RemoveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                e.CanExecute = treeMain.SelectedItem != null && treeMain.SelectedItem is IPGN;
            }
            catch
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Removes the selected PGN from its parent list, as the RemovePGN menu item does.
        /// </summary>
        private void RemoveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (treeMain.SelectedItem is IPGN pgn)
                {
                    switch (pgn)
                    {
                        case TransmitPGN tPgn:
                            tPgn.Parent.PGNs.Remove(tPgn);
                            break;
                        case ReceivePGN rPgn:
                            rPgn.Parent.PGNs.Remove(rPgn);
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_UNABLE_REMOVE_PGN"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, exception);
            }
        }

        #endregion

        #endregion;
        #endregion

        #region Button Events

        /// <summary>
        /// Resets only the working copy: Features is emptied, so AddRequiredFeatures recreates the
        /// CAN1 and CAN2 defaults. The saved FieldBus list changes only on a later Save.
        /// </summary>
        private void Button_Erase_All_Click(object sender, RoutedEventArgs e)
        {
            var result = RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                mResourceManager.GetString("MESSAGE_J1939_ERASE_ALL"), MessageBoxButton.YesNo,
                MessageBoxImage.Question, this, false);

            if (result == MessageBoxResult.Yes)
            {
                Features.Clear();
                AddRequiredFeatures();
                // Clears the page and save callback so no page keeps editing a removed node.
                ShowPage(null);
            }
        }

        /// <summary>
        /// Searches the saved FieldBus features, not any window's working copy, for SPNs bound to
        /// the variable name. Each hit carries a readable path, the SPN's index and the SPN list
        /// itself, so a caller can reach that exact entry.
        /// </summary>
        public static List<VariableReference> SearchVarReferences(string varName)
        {
            List<VariableReference> references = new List<VariableReference>();

            // No field bus or no saved features gives an empty list.
            if (SimuGeneralMethods.FieldBus?.J1939Features == null || SimuGeneralMethods.FieldBus.J1939Features?.Count == 0)
                return references;

            var pgnString = GeneralMethods.mResourceManager.GetString("STR_PGN");

            foreach (var j1939Feature in SimuGeneralMethods.FieldBus.J1939Features)
            {
                // transmit spns
                foreach (var tPgn in j1939Feature.TransmitPGNs.PGNs)
                {
                    for (var i = 0; i < tPgn.SPNs.Count; i++)
                    {
                        // Matching uses exact, case-sensitive string equality on the SPN's
                        // Variable.
                        if(tPgn.SPNs[i].Variable.Equals(varName))
                            references.Add(new VariableReference()
                            {
                                Path = string.Join(" -> ", "J1939", j1939Feature.Name, j1939Feature.TransmitPGNs.Name, string.Format("{0} {1}", pgnString, tPgn.NumberDecimal)),
                                Name = varName,
                                Index = i,
                                Location = tPgn.SPNs
                            });
                    }
                }

                // receive spns
                foreach (var rPgn in j1939Feature.ReceivePGNs.PGNs)
                {
                    for (var i = 0; i < rPgn.SPNs.Count; i++)
                    {
                        if (rPgn.SPNs[i].Variable.Equals(varName))
                            references.Add(new VariableReference()
                            {
                                Path = string.Join(" -> ", "J1939", j1939Feature.Name, j1939Feature.ReceivePGNs.Name, string.Format("{0} {1}", pgnString, rPgn.NumberDecimal)),
                                Name = varName,
                                Index = i,
                                Location = rPgn.SPNs
                            });
                    }
                }
            }

            return references;
        }

        /// <summary>
        /// For each enabled feature, builds its record bytes with its index in the list; disabled
        /// features keep whatever record bytes they had. It then stores clones in FieldBus and
        /// optionally writes the project.
        /// </summary>
        public static void Save(List<J1939Feature> features, SimulatorView simuView, SimulatorPlugin simuPlugin,
            ResourceManager resourceManager, bool saveProjectFile)
        {
            try
            {
                for (var i = 0; i < features.Count; i++)
                {
                    if (features[i].IsEnabled)
                    {
                        // The index i is passed on, so the order of the list affects the record
                        // that is built.
                        features[i].FillRecordStructure(i);

                        // An empty record is logged, but saving goes on and the feature is still
                        // stored.
                        if (features[i].RecordBytes == null || features[i].RecordBytes.Count == 0)
                        {
                            simuPlugin.Result(EnumLogLevel.Error,
                                string.Format(resourceManager.GetString("ERROR_FAILED_RECORD_STRUCTURE_J1939"),
                                    features[i].Name), null, true);
                        }
                    }
                }

                // Stores clones, so later edits in an open window do not change the saved state.
                SimuGeneralMethods.FieldBus.J1939Features = features
                    .Select(j1939Feature => (J1939Feature)j1939Feature.Clone()).ToList();

                // Without the project-file flag, only FieldBus is updated.
                if (!saveProjectFile) return;

                if (simuView.CreateSaveProject())
                {
                    simuPlugin.Result(EnumLogLevel.Info, resourceManager.GetString("MSG_J1939_DATA_SAVED"), null, true);
                }
                else
                    simuPlugin.Result(EnumLogLevel.Error,
                        resourceManager.GetString("ERROR_UNABLE_SAVE_J1939"), null, true);
            }
            catch (Exception exception)
            {
                simuPlugin.Result(EnumLogLevel.Error, resourceManager.GetString("ERROR_UNABLE_SAVE_J1939"), null, true);
                simuPlugin.Result(EnumLogLevel.Error, string.Empty, exception);
            }
        }

        /// <summary>
        /// Saves the working copy and writes the project file.
        /// </summary>
        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            Save(Features.ToList(), mSimulatorView, mSimulatorPlugin, mResourceManager, true);
        }

        #endregion

        #endregion

        #region Helper Methods

        /// <summary>
        /// Add a pgn to the desired library
        /// </summary>
        /// <param name="library">the library</param>
        /// <param name="pgn">The pgn to be added to the library</param>
        /// <param name="numberDecimal"></param>
        /// <param name="numberHex"></param>
        /// <param name="dataLength"></param>
        /// <param name="priority"></param>
        /// <param name="isStandard"></param>
        /// <param name="spns"></param>
        private void CachePGNToLibrary(List<IPGN> library, IPGN pgn, uint numberDecimal, string numberHex,
            string dataLength, string priority, bool isStandard, List<SPN> spns)
        {
            pgn.IsStandard = isStandard;
            pgn.NumberDecimal = numberDecimal;
            pgn.NumberHex = numberHex;

            // Length or priority text that does not parse leaves the value set by
            // CreateTransmitPGN or CreateReceivePGN, e.g. an empty priority keeps 6.
            if (uint.TryParse(dataLength, out uint intDataLength))
                pgn.DataLength = intDataLength;

            if (uint.TryParse(priority, out uint intPriority))
                pgn.Priority = intPriority;

            pgn.SPNs = spns;
            library.Add(pgn);
        }

        /// <summary>
        /// Clones each saved feature into a new collection, so that Features and FieldBus do not
        /// hold the same feature objects.
        /// </summary>
        private ObservableCollection<J1939Feature> CopyFeatures()
        {
            var features = new ObservableCollection<J1939Feature>();

            SimuGeneralMethods.FieldBus.J1939Features.ForEach(x =>
            {
                features.Add(x.Clone() as J1939Feature);
            });

            return features;
        }

        /// <summary>
        /// Ensures the CAN1 and CAN2 defaults when there are no features, then wires every node's
        /// ShowPage to this window. UnsubscribeFeatureEvents undoes the same set of subscriptions.
        /// </summary>
        private void AddRequiredFeatures()
        {
            // Captured before defaults are added, so parent re-linking runs only for features that
            // came from CopyFeatures.
            var featuresExist = Features.Count > 0;

            if (!featuresExist)
            {
                AddFeature(mResourceManager.GetString("J1939_FEATURE_CAN1"));
                AddFeature(mResourceManager.GetString("J1939_FEATURE_CAN2"));
            }

            foreach (var feature in Features)
            {
                // Parents of cloned nodes are reassigned so each child points at objects in this
                // working copy, which the header paths in ShowPage rely on.
                if (featuresExist)
                {
                    feature.DeviceDescription.Parent = feature;
                    feature.TransmitPGNs.Parent = feature;
                    feature.ReceivePGNs.Parent = feature;
                }

                // Every node type gets a subscription: feature, device description, both lists and
                // each PGN.
                feature.ShowPage += ShowPage;
                feature.DeviceDescription.ShowPage += ShowPage;
                feature.TransmitPGNs.ShowPage += ShowPage;

                foreach (TransmitPGN tPgn in feature.TransmitPGNs.PGNs)
                {
                    if (featuresExist)
                    {
                        tPgn.Parent = feature.TransmitPGNs;
                    }

                    tPgn.ShowPage += ShowPage;
                }

                feature.ReceivePGNs.ShowPage += ShowPage;

                foreach (ReceivePGN rPgn in feature.ReceivePGNs.PGNs)
                {
                    if (featuresExist)
                    {
                        rPgn.Parent = feature.ReceivePGNs;
                    }

                    rPgn.ShowPage += ShowPage;
                }
            }
        }

        /// <summary>
        /// Removes the handlers AddRequiredFeatures added, node by node; run on close through
        /// HandleToolClosing.
        /// </summary>
        private void UnsubscribeFeatureEvents()
        {
            foreach (var feature in Features)
            {
                feature.ShowPage -= ShowPage;
                feature.DeviceDescription.ShowPage -= ShowPage;
                feature.TransmitPGNs.ShowPage -= ShowPage;

                foreach (TransmitPGN pgn in feature.TransmitPGNs.PGNs)
                    pgn.ShowPage -= ShowPage;

                feature.ReceivePGNs.ShowPage -= ShowPage;

                foreach (ReceivePGN pgn in feature.ReceivePGNs.PGNs)
                    pgn.ShowPage -= ShowPage;
            }
        }

        /// <summary>
        /// Returns the first feature whose name matches exactly, or null if none does.
        /// </summary>
        private J1939Feature GetFeature(string feature)
        {
            return Features.FirstOrDefault(x => x.Name.Equals(feature));
        }

        #endregion
    }

    #endregion
}
