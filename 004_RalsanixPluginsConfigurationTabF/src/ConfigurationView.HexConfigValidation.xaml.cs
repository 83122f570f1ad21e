/*
 * Decodes one configuration set, stored as a hex string, into the shared configuration parameter
 * items, then applies the channel, master-address and BSAC values the caller supplies.
 * ValidateConfigSet checks the start marker, the declared length and a checksum, then walks the
 * payload header by header. It keeps one character index that it passes by ref to every helper,
 * and the matching master item decides how many characters each group uses. Groups it cannot match
 * are kept verbatim in an out list. UpdateDisplayLen reshapes items 580, 590 and 600 for the
 * current device before they are read.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Device;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        #region Method

        /// <summary>
        ///  Validate parameter list before values are assigned
        /// </summary>
        /// <param name="hexData">hex string data to be validated</param>
        /// <param name="maHex">MAC address to be assigned into config set</param>
        /// <param name="sacHex">BSAC address list to be assigned into config set</param>
        /// <param name="overrideConfig">Channel and frequency value and Channel configured MA </param>
        /// <param name="configNo">Configration num to show on error msg </param>
        /// <returns>Return true if validation successful</returns>
        private bool ValidateConfigSet(string hexData, string maHex, List<string> sacHex, List<string> overrideConfig, int configNo, out List<string> unknownConfigs)
        {
            // Slot 0 collects the raw header-plus-data hex of each unmatched group, and slot 1 a
            // comma-separated list of their ids. Both are set before any check, so the out value
            // is assigned even when the method returns false.
            unknownConfigs = new List<string> { string.Empty, string.Empty };

            // Any exception raised while slicing or parsing lands in the catch at the end, which
            // reports configNo and returns false. A Substring past the end of a short string or a
            // bad hex digit are examples.
            try
            {
                // Passed to every digital-output and relay helper below. It is true for OCU
                // devices and whenever supportHoist_A_B_X is set.
                bool isDeviceIncludeOCU = GeneralMethods.DeviceType == ConfigDeviceType.OCU || supportHoist_A_B_X;

                // Level used for the framing errors and for the item 1000 size error. The outer
                // catch always logs at Error.
                EnumLogLevel logLevel = EnumLogLevel.Error;

                //Length of first 2 parts of string
                int length = START_OF_CONFIG_SET.Length + 14;

                // Header after the marker, in hex characters: four length characters, which go
                // through ReverseHex before parsing, then two characters not read here, then eight
                // checksum characters. The payload starts 14 characters after the marker.
                if (hexData.Substring(0, START_OF_CONFIG_SET.Length).Equals(START_OF_CONFIG_SET))
                {
                    //Length of config set data
                    uint hexLength = Convert.ToUInt32(GeneralMethods.ReverseHex(hexData.Substring(START_OF_CONFIG_SET.Length, 4)), 16) * 2;

                    //Check if hex data holds the length of config data
                    if ((hexData.Length - length) >= hexLength)
                    {
                        // The length field counts bytes and is doubled to hex characters, so a
                        // parsed 0x20 takes 64 characters. Anything after those characters is
                        // ignored.
                        string data = hexData.Substring(length, (int)hexLength);

                        //CRC value of config set
                        string configSetCrc = hexData.Substring(START_OF_CONFIG_SET.Length + 6, 8);
                        // The stored eight characters must equal the value computed over the
                        // payload bytes, formatted with "X8" and passed through ReverseHex. The
                        // string comparison is ordinal, so the stored digits must also match in
                        // case.
                        Crc16Ibm crc16Ibm = new Crc16Ibm();

                        //Validation of CRC
                        if (configSetCrc.Equals(GeneralMethods.ReverseHex(crc16Ibm.Crc32C(GeneralMethods.HexStringToByteArray(data)).ToString("X8"))))
                        {
                            // Set when the MA_MODE_ID combobox decodes to the auto-MAC option.
                            // Only then does parameter 17 receive maHex, so that mode must come
                            // before parameter 17 in the payload to have any effect.
                            bool isMechanicalActuator = false;
                            // Three states: false at first, true once parameter 23 decodes to the
                            // TSAC mode text, and null when a page parameter later decodes to that
                            // text too. Only null enables the BSAC assignment after the loop.
                            bool? isTSAC = false;

                            // Read position in data, in hex characters, shared by ref with
                            // GetConfigIdFromHex and every Set… helper. Header reads and value
                            // reads move it forward.
                            uint currentIndex = 0;
                            string hardwareHex, deviceTypeHex;
                            // Filled per group by GetConfigIdFromHex. groupLength is the group's
                            // data size in bytes, and skips use groupLength * 2 characters.
                            // headerLength is the number of characters the header took, which lets
                            // code step back to the header start.
                            uint groupLength, headerLength;

                            // Key into ConfigParamList, the per-device table of parameter ids
                            // checked below.
                            string deviceType = Enum.GetName(typeof(ConfigDeviceType), GeneralMethods.DeviceType);

                            // The loop ends once currentIndex reaches the payload length. Each
                            // pass starts by reading a header at currentIndex.
                            while (currentIndex < data.Length)
                            {
                                //Initialize variables data
                                hardwareHex = deviceTypeHex = string.Empty;
                                // Reset on every pass so sizes from the previous group cannot
                                // carry into the next header read.
                                groupLength = headerLength = 0;

                                // Reads the header at currentIndex, moves currentIndex past it,
                                // and returns the group's parameter id.
                                uint paramId = GetConfigIdFromHex(data, ref hardwareHex, ref deviceTypeHex, ref groupLength, ref headerLength, ref currentIndex);

                                // Find parameter from master list
                                var deviceConfigItem = ConfigGeneralMethods.ConfigParamItems.Find(c => c.Id == paramId);

                                // We are allowing this parameter because in some product it does not avaialble in config set
                                if (GeneralMethods.DeviceType != ConfigDeviceType.CBMCU && !ConfigGeneralMethods.ConfigParamList[deviceType].ContainsKey(paramId))
                                {
                                    // On MCU CANopen or J1939 sub-devices, groups 590 and 600 are
                                    // missing from the device list. Instead of being kept as
                                    // unknown, they are decoded through master item 580.
                                    if (GeneralMethods.IsSubDeviceMcuCanopen() || GeneralMethods.IsSubDeviceMcuJ1939())
                                    {
                                        if (paramId == 590 || paramId == 600)
                                        {
                                            // Item 580 is fetched and given this device's display
                                            // length before either output group is read into it.
                                            deviceConfigItem = ConfigGeneralMethods.ConfigParamItems.Find(c => c.Id == 580);
                                            UpdateDisplayLen(ref deviceConfigItem);

                                            // When 590 is read, the next header is read at once so
                                            // a following 600 is handled with the same item; any
                                            // other id read here has its header stepped back over
                                            // so the next pass reads that group again.
                                            bool recursiveData = false;
                                            if (paramId == 590)
                                            {
                                                // In this case we want to update next parameter if exist in the config set
                                                recursiveData = true;
                                                // Decodes the 590 group into item 580 and moves
                                                // currentIndex past it.
                                                SetDigOutChildParam(data, isDeviceIncludeOCU, hardwareHex, deviceTypeHex, groupLength, paramId, headerLength, false, ref currentIndex, ref deviceConfigItem);
                                            }

                                            // Next parameter id
                                            if (recursiveData && currentIndex < data.Length)
                                            {
                                                // Reads the following header. When it is 600, that
                                                // group is decoded below with the same item 580.
                                                paramId = GetConfigIdFromHex(data, ref hardwareHex, ref deviceTypeHex, ref groupLength, ref headerLength, ref currentIndex);
                                                if (paramId != 600)
                                                {
                                                    // For any other id, stepping back by headerLength
                                                    // puts currentIndex on that header's start, so the
                                                    // next pass reads the group normally.
                                                    currentIndex -= headerLength;
                                                    continue;
                                                }
                                            }

                                            // paramId is still 590 here only when 590 was the last
                                            // group. Continuing then ends the loop.
                                            if (paramId != 600)
                                                continue;

                                            // Decodes the 600 group, whether it came first or
                                            // directly after 590.
                                            SetDigOutChildParam(data, isDeviceIncludeOCU, hardwareHex, deviceTypeHex, groupLength, paramId, headerLength, false, ref currentIndex, ref deviceConfigItem);
                                            continue;
                                        }
                                    }

                                    // 8/6 Analog input config params are missing in master list that received from CBPC
                                    if (GeneralMethods.DeviceType == ConfigDeviceType.CBPC)
                                    {
                                        // On CBPC, group 610 is read through master item 590, with
                                        // null as the flag, rather than being recorded as unknown.
                                        if (paramId == 610)
                                        {
                                            deviceConfigItem = ConfigGeneralMethods.ConfigParamItems.Find(c => c.Id == 590);
                                            SetDigOutChildParam(data, isDeviceIncludeOCU, hardwareHex, deviceTypeHex, groupLength, paramId, headerLength, null, ref currentIndex, ref deviceConfigItem);
                                            continue;
                                        }
                                    }

                                    // Example: unknown ids 42 then 77 build "42, 77". This list is
                                    // used only for the warning after the loop.
                                    unknownConfigs[1] += (string.IsNullOrEmpty(unknownConfigs[1]) ? "" : ", ") + paramId;

                                    // currentIndex sits just past the header, so subtracting
                                    // headerLength recovers the whole group with its header. The
                                    // group is appended unchanged so it can be written back.
                                    unknownConfigs[0] += data.Substring((int)(currentIndex - headerLength), (int)groupLength * 2 + (int)headerLength);
                                    // Skips the group's data without decoding it.
                                    currentIndex += (groupLength * 2);
                                    continue;
                                }

                                //Find config parameter in the parameter list
                                if (deviceConfigItem == null)
                                {
                                    //parameter not found in main parameter
                                    //Looks for it in group

                                    // Linq to find parameter if exist in other controls
                                    var specificConfigGroup = ConfigGeneralMethods.ConfigParamItems.Select(m => m.GroupConfig).ToList();

                                    // Fallback for ids that are not themselves master items. Each
                                    // master item's GroupConfig maps keys to lists of child
                                    // fields, and every group is searched. If the id occurs in
                                    // several groups, the last match is kept, because the loop
                                    // never stops early.
                                    foreach (Dictionary<uint, List<ConfigFieldsItem>> group in specificConfigGroup)
                                    {
                                        if (group != null && group.Count > 0)
                                        {
                                            if (group.Any(g => g.Value.Any(gf => gf.Id == paramId)))
                                            {
                                                var groups = group.First(g => g.Value.Any(gf => gf.Id == paramId));

                                                var groupParam = groups.Value;

                                                deviceConfigItem = groupParam.First(v => v.Id == paramId);
                                            }
                                        }
                                    }

                                    //Occur when new parameter is added in ConfigurationModel.cs, when user is loading old config
                                    //Parameter not found in the list
                                    if (deviceConfigItem == null)
                                    {
                                        // CBMCU devices skip the device-list check above, so this
                                        // is where their unmatched ids are recorded. Other devices
                                        // reach it when an id is in the device list but in neither
                                        // the master list nor any group.
                                        unknownConfigs[1] += (string.IsNullOrEmpty(unknownConfigs[1]) ? "" : ", ") + paramId;

                                        //To save unknown config data, original form
                                        unknownConfigs[0] += data.Substring((int)(currentIndex - headerLength), (int)groupLength * 2 + (int)headerLength);
                                        currentIndex += (groupLength * 2);
                                        continue;
                                    }
                                }

                                // Runs before any item length is used to read data. It only
                                // changes items 580, 590 and 600.
                                UpdateDisplayLen(ref deviceConfigItem);

                                // An iterated item may appear many times in the payload. Each
                                // occurrence appends one value and consumes the item's own width,
                                // not groupLength.
                                if (deviceConfigItem.Iteration)
                                {
                                    //8 bit = 1 byte
                                    //1 bytes = 2 string
                                    uint len = deviceConfigItem.Length / 8;
                                    // Length is in bits. It is rounded up to whole bytes and then
                                    // doubled to characters, so a 12-bit item becomes 2 bytes and
                                    // 4 characters.
                                    len = (deviceConfigItem.Length % 8 == 0 ? len : len + 1) * 2;

                                    // Values accumulate with keys 1, 2, 3 in read order. This
                                    // method creates the dictionary on first use and never clears
                                    // it, so entries from an earlier decode stay and new ones get
                                    // the next key.
                                    if (deviceConfigItem.IterativeValue == null)
                                    {
                                        deviceConfigItem.IterativeValue = new Dictionary<uint, string>();
                                        // SEQ_INTERLOCK_ID keeps its characters in stored order.
                                        // Every other iterated value goes through ReverseHex
                                        // first. Both get a 0x prefix.
                                        deviceConfigItem.IterativeValue.Add((uint)(deviceConfigItem.IterativeValue.Count + 1), (deviceConfigItem.Id == SEQ_INTERLOCK_ID ? "0x" + data.Substring((int)currentIndex, (int)len) : "0x" + GeneralMethods.ReverseHex(data.Substring((int)currentIndex, (int)len))));
                                    }
                                    else
                                    {
                                        deviceConfigItem.IterativeValue.Add((uint)(deviceConfigItem.IterativeValue.Count + 1), (deviceConfigItem.Id == SEQ_INTERLOCK_ID ? "0x" + data.Substring((int)currentIndex, (int)len) : "0x" + GeneralMethods.ReverseHex(data.Substring((int)currentIndex, (int)len))));
                                    }

                                    currentIndex += len;
                                    continue;
                                }

                                // Parameter 4 is skipped by Length * 2 characters, and its item's
                                // Value is left untouched.
                                if (paramId == 4)
                                {
                                    currentIndex += (deviceConfigItem.Length * 2);
                                    continue;
                                }

                                // Group 900 holds the LcdTsacParams fields back to back. The
                                // budget starts at groupLength, and each field found in the master
                                // list reads Length * 2 characters and takes Length off the
                                // budget.
                                if (deviceConfigItem.Id == 900)
                                {
                                    // Example: with groupLength 3 and fields of Length 1 and 2,
                                    // the code reads 2 characters, then 4. The budget goes 3, 2,
                                    // 0, which stops the loop.
                                    uint occurrences = groupLength;
                                    foreach (var lcdItem in ConfigGeneralMethods.LcdTsacParams)
                                    {
                                        if (occurrences == 0)
                                            break;

                                        // Find parameter from Master list
                                        if (ConfigGeneralMethods.ConfigParamItems.Exists(l => l.Id == lcdItem.Id))
                                        {
                                            // Fields missing from the master list are skipped
                                            // without consuming data or budget.
                                            var lcdConfigItem = ConfigGeneralMethods.ConfigParamItems.First(l => l.Id == lcdItem.Id);

                                            // These fields are parsed as written, without
                                            // ReverseHex. The resulting decimal text is then used
                                            // as an option key.
                                            string valConfig = Convert.ToUInt16(data.Substring((int)currentIndex, (int)lcdConfigItem.Length * 2), 16).ToString();

                                            // A matching option key replaces the number with the
                                            // option's value. Otherwise a toggle becomes "True"
                                            // only for 1, and any other field keeps its previous
                                            // Value.
                                            if (lcdConfigItem.Options != null && lcdConfigItem.Options.Count > 0 && lcdConfigItem.Options.Any(c => c.Key.Equals(valConfig)))
                                            {
                                                valConfig = lcdConfigItem.Options.First(c => c.Key.Equals(valConfig)).Value;
                                                lcdConfigItem.Value = valConfig;
                                            }
                                            else if (lcdConfigItem.ControlType == ConfigControlType.ToggleButton)
                                            {
                                                lcdConfigItem.Value = valConfig.Equals("1") ? "True" : "False";
                                            }

                                            currentIndex += (lcdConfigItem.Length * 2);

                                            occurrences -= lcdConfigItem.Length;
                                        }
                                    }
                                    continue;
                                }

                                if (deviceConfigItem.Id == 1000)
                                {
                                    // Group 1000 must be 1 byte (flags only) or 343 bytes (flags
                                    // plus per-item blocks). Any other size rejects the whole set.
                                    if (groupLength == 1 || groupLength == 343)
                                    {
                                        // The first byte is a bit field shared by all status
                                        // items, so only 2 characters are consumed for it.
                                        byte[] singleByteData = new byte[] { Convert.ToByte(data.Substring((int)currentIndex, 2), 16) };
                                        currentIndex += 2;

                                        int add = 0;
                                        BitArray value = new BitArray(singleByteData);
                                        // Item 1000 takes Length bits from offset 0. add then
                                        // tracks the next free bit for the items that follow.
                                        uint mainCompValue = GeneralMethods.GetBits(value, add, (int)deviceConfigItem.Length);
                                        add += (int)deviceConfigItem.Length;

                                        // LcdStatusParams items take their bits in list order.
                                        // Items missing from the master list take no bits and no
                                        // data.
                                        foreach (var lcdItem in ConfigGeneralMethods.LcdStatusParams)
                                        {
                                            // Find parameter from Master list
                                            if (ConfigGeneralMethods.ConfigParamItems.Exists(l => l.Id == lcdItem.Id))
                                            {
                                                var lcdConfigItem = ConfigGeneralMethods.ConfigParamItems.First(l => l.Id == lcdItem.Id);

                                                // Item 1000 is also in LcdStatusParams. It gets the
                                                // value read before the loop and does not move add a
                                                // second time.
                                                if (lcdConfigItem.Id == 1000)
                                                {
                                                    lcdConfigItem.Value = (mainCompValue == 1) ? "True" : "False";
                                                    continue;
                                                }

                                                // Each other item takes the next Length bits, and
                                                // add moves on by that many.
                                                uint valConfig = GeneralMethods.GetBits(value, add, (int)lcdConfigItem.Length);
                                                add += (int)lcdConfigItem.Length;

                                                // Only exactly 1 counts as enabled, so any other
                                                // value in a multi-bit field reads as "False".
                                                lcdConfigItem.Value = (valConfig == 1) ? "True" : "False";

                                                // If value is in int then read group params
                                                if (groupLength > 1)
                                                {
                                                    // Only the 343-byte form carries a block per status
                                                    // item after the flag byte. An enabled item's block
                                                    // is decoded field by field, and a disabled item's
                                                    // block is skipped whole.
                                                    if (valConfig == 1)
                                                    {
                                                        BitArray subValueCheckItem = null;
                                                        int subAdd = 0;

                                                        // The item's child fields are listed under its own
                                                        // id in GroupConfig. They are read in list order
                                                        // from currentIndex.
                                                        foreach (var lcdSubItem in lcdConfigItem.GroupConfig[lcdConfigItem.Id])
                                                        {
                                                            if (lcdSubItem.ControlType == ConfigControlType.Textbox)
                                                            {
                                                                if (lcdSubItem.DataType == ConfigDataType.Unicode)
                                                                {
                                                                    // Text is Length bytes decoded as ASCII, with NUL
                                                                    // characters removed from both ends.
                                                                    lcdSubItem.Value = Encoding.ASCII.GetString(GeneralMethods.HexStringToByteArray(data.Substring((int)currentIndex, (int)lcdSubItem.Length * 2))).Trim(new char[] { '\0' });
                                                                }
                                                                else if (lcdSubItem.DataType == ConfigDataType.UInt)
                                                                {
                                                                    // Unsigned numbers go through ReverseHex before
                                                                    // being parsed as hex.
                                                                    lcdSubItem.Value = Convert.ToUInt32(GeneralMethods.ReverseHex(data.Substring((int)currentIndex, (int)lcdSubItem.Length * 2)), 16).ToString();
                                                                }
                                                                // Textbox children of any other data type are still
                                                                // skipped by their width, with Value unchanged.
                                                                currentIndex += (lcdSubItem.Length * 2);
                                                            }
                                                            else if (lcdSubItem.ControlType == ConfigControlType.ToggleButton)
                                                            {
                                                                // Child id 2 first reads a fresh flag byte. It and
                                                                // every later toggle or EnumBit child take Length
                                                                // bits from that byte, starting at subAdd, so id 2
                                                                // must come before any other child that reads bits.
                                                                if (lcdSubItem.Id == 2)
                                                                {
                                                                    byte[] subSingleByteData = new byte[] { Convert.ToByte(data.Substring((int)currentIndex, 2), 16) };
                                                                    currentIndex += 2;

                                                                    subValueCheckItem = new BitArray(subSingleByteData);
                                                                }

                                                                uint subValConfig = GeneralMethods.GetBits(subValueCheckItem, subAdd, (int)lcdSubItem.Length);
                                                                subAdd += (int)lcdSubItem.Length;

                                                                lcdSubItem.Value = (subValConfig == 1) ? "True" : "False";
                                                            }
                                                            else if(lcdSubItem.ControlType == ConfigControlType.ComboBox_WithEvents)
                                                            {
                                                                if (lcdSubItem.DataType == ConfigDataType.EnumBit)
                                                                {
                                                                        // Takes the next Length bits from the byte read at
                                                                        // child id 2.
                                                                        uint lCompValue = GeneralMethods.GetBits(subValueCheckItem, subAdd, (int)lcdSubItem.Length);
                                                                        subAdd += (int)lcdSubItem.Length;
                                                                        // The bit value's decimal text is looked up as an
                                                                        // option key. Without a match, the raw number is
                                                                        // stored.
                                                                        if (lcdSubItem.Options != null && lcdSubItem.Options.Count > 0 && lcdSubItem.Options.Any(c => c.Key.Equals(lCompValue.ToString())))
                                                                        {
                                                                            lcdSubItem.Value = lcdSubItem.Options.First(c => c.Key.Equals(lCompValue.ToString())).Value;
                                                                        }
                                                                        else
                                                                        {
                                                                            lcdSubItem.Value = lCompValue.ToString();
                                                                        }
                                                                }
                                                                else
                                                                {
                                                                    // Other combo children are handed to SetComboboxData
                                                                    // together with currentIndex by ref.
                                                                    SetComboboxData(lcdSubItem, data, ref currentIndex);
                                                                }
                                                            }
                                                        }
                                                        // Moves to the next status item, not to the outer
                                                        // loop.
                                                        continue;
                                                    }

                                                    // 228 = domain name and out name
                                                    // 115 number * 2 hex 
                                                    currentIndex += 228;
                                                    // In the 343-byte form, a disabled item's block is a
                                                    // fixed 228 characters, that is, 114 bytes.
                                                    continue;
                                                }
                                                // In the 1-byte form there are no blocks, so only
                                                // the flag bits are read.
                                                continue;
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // Rejects the set at the configured error level.
                                        mConfigurationPlugin.Result(logLevel, mResourceManager.GetString("ERRMSG_MISMATCH_CONFIG_DATA_SIZE"));
                                        return false;
                                    }
                                    // The outer loop continues from wherever the status items left
                                    // currentIndex.
                                    continue;
                                }

                                //If parameter is of type text box for reading all text box data type
                                if (deviceConfigItem.ControlType == ConfigControlType.Textbox
                                    || deviceConfigItem.ControlType == ConfigControlType.Textbox_LOadCell
                                    || deviceConfigItem.ControlType == ConfigControlType.Ip_Address
                                    || deviceConfigItem.ControlType == ConfigControlType.TextBoxButton
                                    || deviceConfigItem.ControlType == ConfigControlType.MULTI_FIELD
                                    )
                                {
                                    // MAC address Id 17
                                    SetTextboxData(deviceConfigItem, data, ((deviceConfigItem.Id == 17) && isMechanicalActuator) ? maHex : string.Empty, ref currentIndex);
                                    continue;
                                }

                                // Length * 2 characters are parsed after ReverseHex. Only exactly
                                // 1 gives "True", so "02" in a 1-byte item gives "False".
                                if (deviceConfigItem.ControlType == ConfigControlType.ToggleButton)
                                {
                                    // 1 = true
                                    deviceConfigItem.Value = (Convert.ToUInt32(GeneralMethods.ReverseHex(data.Substring((int)currentIndex, (int)deviceConfigItem.Length * 2)), 16) == 1 ? "True" : "False");
                                    currentIndex += (deviceConfigItem.Length * 2);
                                    continue;
                                }

                                // After SetComboboxData fills Value, three ids also update the
                                // mode flags that the textbox branch and the BSAC step depend on.
                                if (deviceConfigItem.ControlType == ConfigControlType.ComboBox_WithEvents)
                                {
                                    //If parameter is of type combobox for reading all comboBox events type 
                                    SetComboboxData(deviceConfigItem, data, ref currentIndex);

                                    //If parameter is Mechanical actuator
                                    if (deviceConfigItem.Id == MA_MODE_ID)
                                        isMechanicalActuator = deviceConfigItem.Value.Equals(mResourceManager.GetString("OPTION_AUTO_MAC"));
                                    else if (deviceConfigItem.Id == 23)
                                        isTSAC = deviceConfigItem.Value.Equals(mResourceManager.GetString("TSAC_MODE"));
                                    else if (ConfigGeneralMethods.PageParams.Exists(c => c.Id == deviceConfigItem.Id))
                                    {
                                        // A page parameter clears the flag to null only after
                                        // parameter 23 has been read as TSAC. Once the flag is
                                        // null, further page values change nothing.
                                        if (isTSAC == true && deviceConfigItem.Value.Equals(mResourceManager.GetString("TSAC_MODE")))
                                            isTSAC = null;
                                    }

                                    continue;
                                }

                                // Only enum-bit checkboxes are decoded here. Checkboxes of any
                                // other data type reach no reader in this loop.
                                if (deviceConfigItem.ControlType == ConfigControlType.CheckBox_WithEvents && deviceConfigItem.DataType == ConfigDataType.EnumBit)
                                {
                                    if (deviceConfigItem.Id == 580)
                                    {
                                        // Item 580 reads its bits with groupLength, then the same
                                        // shared index goes on to SetDigOutChildParam with flag
                                        // true.
                                        SetCheckboxData(deviceConfigItem, data, ref currentIndex, groupLength);

                                        //Diagnostic param, next parameter
                                        SetDigOutChildParam(data, isDeviceIncludeOCU, hardwareHex, deviceTypeHex, groupLength, paramId, headerLength, true, ref currentIndex, ref deviceConfigItem);
                                        continue;
                                    }

                                    // Every other enum-bit checkbox goes to
                                    // ValidateSwitchRelayConfig, which gets the header details and
                                    // the shared index by ref.
                                    ValidateSwitchRelayConfig(data, isDeviceIncludeOCU, hardwareHex, deviceTypeHex, groupLength, paramId, headerLength, ref currentIndex, ref deviceConfigItem);
                                }
                            }

                            // BSAC values are applied only when isTSAC ended as null and a list
                            // was supplied. Entries are used in order, one per master item listed
                            // in BsacParams. A shorter list throws an index error, which the outer
                            // catch turns into a rejected set.
                            if (!isTSAC.HasValue && sacHex != null)
                            {
                                int sacIndex = 0;
                                foreach (var cfgItem in ConfigGeneralMethods.ConfigParamItems)
                                {
                                    //Parameters present in the Bsac array
                                    if (ConfigGeneralMethods.BsacParams.Exists(c => c.Id == cfgItem.Id))
                                    {
                                        cfgItem.Value = "0x" + sacHex[sacIndex];
                                        sacIndex++;
                                    }
                                }
                            }

                            //Update frequency if param is available
                            if (overrideConfig != null && overrideConfig.Count >= 3)
                            {
                                // overrideConfig is used as: [0] a decimal flag that must be above
                                // 0 for any change, [1] the channel in hex, [2] the master address
                                // in hex without 0x. With fewer than three entries, nothing is
                                // overridden.
                                foreach (var configItem in ConfigGeneralMethods.ConfigParamItems)
                                {
                                    // channel configuration
                                    if (configItem.Id == 2)
                                    {
                                        // Items 721 and 722 hold the allowed channel range, and
                                        // 723 the spacing. If either bound item is missing, the
                                        // channel is left alone.
                                        var channelMin = ConfigGeneralMethods.ConfigParamItems.Find(c => c.Id == 721);
                                        var channelMax = ConfigGeneralMethods.ConfigParamItems.Find(c => c.Id == 722);

                                        if(channelMin != null && channelMax != null)
                                        {
                                            // Any failure here is swallowed without logging and
                                            // leaves the values unchanged. This covers empty or
                                            // non-numeric text and a missing item 723.
                                            try
                                            {
                                                string strMin = channelMin.Value;
                                                string strMax = channelMax.Value;
                                                string strConfigured = Convert.ToUInt32(overrideConfig[1], 16).ToString();

                                                var minCh = uint.Parse(strMin);
                                                var maxCh = uint.Parse(strMax);
                                                var configuredCh = uint.Parse(strConfigured);
                                                var configCh = uint.Parse(configItem.Value);

                                                //Inside parameter range & it is updated param and it is not config set channel plan already
                                                if (uint.Parse(overrideConfig[0]) > 0 && configuredCh >= minCh && configuredCh <= maxCh && configuredCh != configCh)
                                                {
                                                    var frequencySpacing = double.Parse(ConfigGeneralMethods.ConfigParamItems.Find(c => c.Id == 723).Value);
                                                    // Example: min 100 and spacing 2 turn channel 110
                                                    // into the text "5" and channel 111 into "5.5". The
                                                    // text goes to IsDecimalValue, and only when it
                                                    // returns false are parameter 2 and the CHANNEL_ID
                                                    // item updated.
                                                    var frequency = ((configuredCh - minCh) / frequencySpacing).ToString();

                                                    if (IsDecimalValue(frequency))
                                                    {
                                                        mConfigurationPlugin.Result(EnumLogLevel.Warn, string.Format(mResourceManager.GetString("NOT_UPDATING_FREQUENCY_UPDATED"), strConfigured));

                                                    }
                                                    else
                                                    {
                                                        mConfigurationPlugin.Result(EnumLogLevel.Info, string.Format(mResourceManager.GetString("CONFIGURED_FREQUENCY_UPDATED"), configItem.Value, strConfigured));

                                                        configItem.Value = configuredCh.ToString();
                                                        //Set Frequency for CH (548)
                                                        ConfigGeneralMethods.ConfigParamItems.Find(c => c.Id == CHANNEL_ID).Value = frequency.ToString();
                                                    }
                                                }
                                                else if (configuredCh != configCh)
                                                {
                                                    // A differing channel that is out of range, or that
                                                    // comes with flag 0, only produces a warning.
                                                    mConfigurationPlugin.Result(EnumLogLevel.Warn, string.Format(mResourceManager.GetString("NOT_UPDATING_FREQUENCY_UPDATED"), strConfigured));
                                                }
                                            }
                                            catch (Exception) { }

                                        }
                                    }
                                    else if (configItem.Id == 17)
                                    {
                                        // The current address loses its 0x prefix and is compared
                                        // with exact, case-sensitive equality. "0A1B" and "0a1b"
                                        // therefore count as different and cause an update.
                                        string previousMacAddr = configItem.Value.Replace("0x", "");
                                        string configuredMacAddr = overrideConfig[2];

                                        if (uint.Parse(overrideConfig[0]) > 0 && !previousMacAddr.Equals(configuredMacAddr))
                                        {
                                            mConfigurationPlugin.Result(EnumLogLevel.Info, string.Format(mResourceManager.GetString("CONFIGURED_MASTER_ADDRESS_UPDATED"), previousMacAddr, configuredMacAddr));
                                            configItem.Value = "0x" + configuredMacAddr;
                                        }
                                    }
                                }
                            }

                            //Unknown config found with config upload
                            if (!string.IsNullOrEmpty(unknownConfigs[1]))
                            {
                                // Unknown groups do not reject the set. They only produce one
                                // warning listing their ids.
                                mConfigurationPlugin.Result(EnumLogLevel.Warn, string.Format(mResourceManager.GetString("ERRMSG_UNKNOWN_CONFIG_DATA"), unknownConfigs[1]));
                            }

                            return true;
                        }

                        // After a checksum mismatch, control falls through to the final return
                        // false.
                        mConfigurationPlugin.Result(logLevel, mResourceManager.GetString("ERRMSG_INVALID_CONFIG_CRC"));
                    }
                    else
                    {
                        mConfigurationPlugin.Result(logLevel, mResourceManager.GetString("ERRMSG_MISMATCH_CONFIG_DATA_SIZE"));
                    }
                }
                else
                {
                    mConfigurationPlugin.Result(logLevel, mResourceManager.GetString("ERRMSG_MISMATCH_CONFIG_START"));
                }
            }
            catch (Exception e)
            {
                // configNo tells the user which set failed. The second call passes the exception
                // itself for logging.
                mConfigurationPlugin.Result(EnumLogLevel.Error, string.Format(mResourceManager.GetString("ERRMSG_INVALID_CONFIG"), configNo));
                mConfigurationPlugin.Result(EnumLogLevel.Error, string.Empty, e, false);
            }
            return false;
        }

        // The propupose of this if condition to support the old configration set file. 
        private void UpdateDisplayLen(ref ConfigFieldsItem deviceConfigItem)
        {
            // Items 590 and 600 have two rewrite cases. On CBPC, or on an MCU sub-device, a 32-bit
            // item with a wide display length is narrowed: Length becomes 8 on the MCU sub-device
            // and MCU_RELAY_COUNT otherwise. On an OCU-including sub-device, a 24- or 8-bit item
            // with the older display lengths is widened to 32 bits with display length SAFE_D_ID.
            if (deviceConfigItem.Id == 590 || deviceConfigItem.Id == 600)
            {
                // Diagnostic output count in CBPC with new hardware update 
                // index 2 = 24 display len we want to change to safe discharge device limit ==  26
                if ((GeneralMethods.DeviceType == ConfigDeviceType.CBPC &&
                        deviceConfigItem.Length == 32 && deviceConfigItem.DisplayLength == SAFE_D_ID)
                    ||
                    ((GeneralMethods.IsSubDeviceMcuCanopen() || GeneralMethods.IsSubDeviceMcuJ1939()) &&
                        ((deviceConfigItem.Length == 32 && deviceConfigItem.DisplayLength == MCU_DISPLAY_RELAY_COUNT) ||
                        (deviceConfigItem.Length == 32 && deviceConfigItem.DisplayLength == SAFE_D_ID)))
                    )
                {
                    // in CBPC and Mcu 590 and 600 is of 32 bit where we want to limit wisth 24 for Mcu and 26 from CBPC
                    deviceConfigItem.Length = (uint)((GeneralMethods.IsSubDeviceMcuCanopen() || GeneralMethods.IsSubDeviceMcuJ1939()) ? 8 : MCU_RELAY_COUNT);

                    // Old file supported data is change from ocu to 16 and mcu can 8, so we want to limit data to show on plugin to ocu 24 and Mcu 20
                    deviceConfigItem.DisplayLength = (uint)(GeneralMethods.IsDeviceXbmcu() ? 6 : (GeneralMethods.IsDeviceCbmcuCanopen() || GeneralMethods.IsDeviceCbmcuJ1939()) ? 8 : MCU_DISPLAY_RELAY_COUNT);
                }
                else if (GeneralMethods.IsSubDeviceIncludeOCU() &&
                        ((deviceConfigItem.Length == 24 && deviceConfigItem.DisplayLength == MCU_DISPLAY_RELAY_COUNT) ||
                        (deviceConfigItem.Length == 8 && (deviceConfigItem.DisplayLength == 8 || deviceConfigItem.DisplayLength == 6))))
                {
                    // old config set file in CBPC or Hoist data is of 24, which need to cbpc 32 and Safe_d == 26
                    deviceConfigItem.Length = 32;
                    deviceConfigItem.DisplayLength = SAFE_D_ID;
                }
            }
            else if (deviceConfigItem.Id == 580)
            {
                // For item 580, IsDeviceXbmcu gives display length 6, and IsDeviceCbmcuCanopen or
                // IsDeviceCbmcuJ1939 gives 8. Every other device keeps its current display length,
                // and Length is never changed.
                deviceConfigItem.DisplayLength = (uint)(GeneralMethods.IsDeviceXbmcu() ? 6 : (GeneralMethods.IsDeviceCbmcuCanopen() || GeneralMethods.IsDeviceCbmcuJ1939()) ? 8 : deviceConfigItem.DisplayLength);
            }
        }
        #endregion
    }
}
