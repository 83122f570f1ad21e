/*
 * Encodes configuration fields into a hex payload and loads configurations from files. Each field
 * is written as an Id/length header from AppendConfigLength, followed by its value.
 * ClubIdLengthValue writes both header and data for fields whose Length is in bits.
 * ReadTextboxData and ReadComboboxData encode the values of fields whose Length is in bytes, by
 * data type. ClubIdLength builds headers alone and supplies them for group members. Every encoding
 * method adds the bytes it accounts for to a ref length counter passed along by the caller.
 * LoadSingleConfig and LoadMultiConfig reset the view and load a file into FieldList and the
 * config-set combo boxes, then save or select the result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Resources;
using System.Xml;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Win32;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        /// <summary>
        /// Gets assoc indicator code
        /// </summary>
        /// <param name="led"></param>
        /// <returns></returns>
        private string GetLedCode(string led)
        {
            // Reverse lookup in LatchLedOption: returns the key of the first entry whose value
            // equals led, or an empty string when no value matches.
            return LatchLedOption.Values.Any(v => v.Equals(led)) ? LatchLedOption.First(l => l.Value.Equals(led)).Key : string.Empty;
        }

        /// <summary>
        /// Clubs series of Id and data on decending order of hex value
        /// </summary>
        /// <param name="pattern"></param>
        /// <returns></returns>
        private string ClubIdLength(ConfigFieldsItem config, ref string pattern, ref long length)
        {
            // The announced length starts at the field's own Length. For grouped fields other than
            // Id 50, every item in every group adds its Length, so the header covers the parent
            // plus all group members.
            uint totalLength = config.Length;
            if (config.ChildConfig == null && config.GroupConfig != null && config.Id != 50U)
            {
                foreach (var cfg in config.GroupConfig)
                {
                    foreach (var item in cfg.Value)
                    {
                        totalLength = totalLength + item.Length;
                    }
                }
            }
            // The Id goes through its string form into a ushort, so an Id above 65535 throws.
            // id[0] is the byte that AppendConfigLength writes first.
            byte[] configIdLength = BitConverter.GetBytes(ushort.Parse(config.Id.ToString()));
            var len = AppendConfigLength(configIdLength, totalLength, out string hex);

            // pattern is replaced with two hex digits per header byte, X4 or X6. length grows by
            // the header size only, and callers add the data bytes themselves.
            pattern = "X" + (len * 2).ToString();
            length = length + len;
            return hex;
        }

        /// <summary>
        /// Appends the byte[] to hexstring
        /// </summary>
        /// <param name="config"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private string ClubIdLengthValue(ConfigFieldsItem config, ref long length)
        {
            StringBuilder result = new StringBuilder();
            var len = 0U;
            var totalLength = 0U;

            // The MAC-association layout applies when the device is the latest or
            // supportMac_Association is set. Only then do group items add bytes and data.
            var supportMacAssociation = Ralsanix.Common.ConfigGeneralMethods.IsDeviceLatest() || supportMac_Association;

            /*Calculates the length for grouped configs*/
            if (config.ChildConfig == null && config.GroupConfig != null)
            {
                // Length here is in bits and is rounded up to whole bytes. For example, 12 bits
                // gives 12/8 = 1 with remainder 4, so 2 bytes, while 16 bits gives exactly 2.
                var mod = config.Length / 8U;
                totalLength = config.Length % 8U == 0 ? mod : mod + 1;
                len = len + totalLength;

                if (supportMacAssociation)
                {
                    // Adds the parent's rounded byte count once per group item, so the header
                    // covers the parent block plus one equal-width block per item, matching what
                    // AppendHexForGroupConfig writes.
                    CalculateLengthForGroupConfig(config, ref len);
                }
            }
            else
            {
                len = config.Length / 8U;
                len = config.Length % 8U == 0 ? len : len + 1;
            }

            /*Appends the config Id length to respective referenced byte*/
            byte[] configIdLength = BitConverter.GetBytes(ushort.Parse(config.Id.ToString()));

            var configLength = AppendConfigLength(configIdLength, len, out string hex);

            // length counts the 2- or 3-byte header, then the data bytes announced in it.
            length = length + configLength;
            result.Append(hex);

            /*Appends config data to registry*/
            length = length + len;

            // Id 580 writes only its header, yet its data bytes were already counted in length. An
            // empty value is replaced by a 0x-prefixed hex string of len zero bytes.
            if (config.Id != 580U)
            {
                var MAX = config.Value;
                // For Ids in BsacParams, a value whose length differs from 0x plus two digits per
                // byte gets "00" inserted after the prefix. With len 2, "0xAB" becomes "0x00AB".
                var supportBsac = 
                    ConfigGeneralMethods.BsacParams.Exists(c => c.Id == config.Id) 
                    && MAX.Length != ((len * 2) + "0x".Length);

                if (supportBsac)
                {
                    MAX = MAX.Insert(2, "00");
                }

                if (config.ChildConfig == null && config.GroupConfig != null)
                {
                    result.Append(AppendHexForGroupConfig(config, totalLength, supportMacAssociation));
                }
                else
                {
                    // Drops the 0x prefix and pads on the right to two digits per byte before
                    // ReverseHex. For example, "0xAB" at len 2 becomes "AB00".
                    result.Append(MAX.Substring(2).PadRight((int)len * 2, '0').ReverseHex());
                }
            }
            else if(string.IsNullOrEmpty(config.Value))
            {
                config.Value = "0x" + (new byte[len]).ByteArrayToHexString();
            }
            return result.ToString();
        }

        private void CalculateLengthForGroupConfig(ConfigFieldsItem config, ref uint len)
        {
            foreach (var cfg in config.GroupConfig)
            {
                foreach (var item in cfg.Value)
                {
                    // The width comes from the parent's Length, so every item adds the same count
                    // whatever its own Length.
                    var mod = config.Length / 8U;
                    len = len + (config.Length % 8U == 0 ? mod : mod + 1);
                }
            }
        }

        private StringBuilder AppendHexForGroupConfig(ConfigFieldsItem config, uint cfgLen, bool macAssociation_Support)
        {
            StringBuilder result = new StringBuilder();
            // Writes the parent value, then, with MAC association, every group item in
            // GroupConfig's enumeration order. Each is padded to cfgLen bytes so the widths match
            // those counted in CalculateLengthForGroupConfig.
            result.Append(config.Value.Substring(2).PadRight((int)cfgLen * 2, '0').ReverseHex());

            if (macAssociation_Support)
            {
                foreach (var cfg in config.GroupConfig)
                {
                    foreach (var item in cfg.Value)
                    {
                        result.Append(item.Value.Substring(2).PadRight((int)cfgLen * 2, '0').ReverseHex());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Read Textbox and converts to hex data
        /// </summary>
        /// <param name="config"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        private string ReadTextboxData(ConfigFieldsItem config, string pattern, ref long length)
        {
            StringBuilder result = new StringBuilder();
            // Length here is in bytes. It is added before encoding in every case, even when
            // DataType matches no branch and nothing is appended.
            length = length + config.Length;

            if (config.DataType == ConfigDataType.Number)
            {
                // Four-byte numbers parse as int and any other length as short. pattern, such as
                // X4 or X8, sets the digit count, and text that does not parse throws
                // FormatException.
                result.Append(config.Length == 0x04 ? int.Parse(config.Value).ToString(pattern).ReverseHex() : short.Parse(config.Value).ToString(pattern).ReverseHex());
            }
            else if (config.DataType == ConfigDataType.IpAddress)
            {
                // IP addresses are held as an unsigned decimal number, not dotted text.
                result.Append(uint.Parse(config.Value).ToString(pattern).ReverseHex());
            }
            else if (config.DataType == ConfigDataType.HexString)
            {
                // For Id 17 and REM_LEGACY_CODE_ID, a value that is already two digits per byte is
                // taken as unprefixed. All other values lose their first two characters, then are
                // left-padded with zeros, so "0x1F" at Length 2 gives "001F".
                var value = ((config.Id == 17 || config.Id == REM_LEGACY_CODE_ID) && config.Value.Length == (int)(config.Length * 2)) ? config.Value : config.Value.Substring(2);
                result.Append(value.PadLeft((int)config.Length * 2, '0').ReverseHex());
            }
            else if (config.DataType == ConfigDataType.String)
            {
                if (config.Id == CONFIG_NAME_ID)
                {
                    // The name is right-padded with NUL characters to Length characters and
                    // encoded with Encoding.Default before hex conversion.
                    byte[] ByteValue = Encoding.Default.GetBytes(config.Value.PadRight((int)config.Length, '\0'));
                    result.Append(ByteValue.ByteArrayToHexString().ReverseHex());
                }
                else if (config.ChildConfig != null || config.GroupConfig == null)
                {
                    // Colon-separated text loses its colons and is then used as hex directly.
                    result.Append(config.Value.Replace(":", "").ReverseHex());
                }
                else
                {
                    // pattern is this method's own copy, so changes made by ClubIdLength inside
                    // AppendGroupConfigData do not reach the caller.
                    result.Append(AppendGroupConfigData(config, ref pattern, ref length));
                }
            }
            return result.ToString();
        }

        private StringBuilder AppendGroupConfigData(ConfigFieldsItem config, ref string pattern, ref long length)
        {
            StringBuilder result = new StringBuilder();
            result.Append(config.Value.Replace(":", "").ReverseHex());

            foreach (var cfg in config.GroupConfig)
            {
                foreach (var item in cfg.Value)
                {
                    // The header is built from the parent config, not the item, so every item gets
                    // the parent's Id and the combined length from ClubIdLength. length then grows
                    // by that header and by the item's Length.
                    result.Append(ClubIdLength(config, ref pattern, ref length));
                    length = length + item.Length;
                    result.Append(item.Value.Replace(":", "").ReverseHex());
                }
            };

            return result;
        }

        /// <summary>
        /// Read ComboBox and converts to hex data
        /// </summary>
        /// <param name="config"></param>
        /// <param name="confSet"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        private string ReadComboboxData(ConfigFieldsItem config, KeyValuePair<string, List<ConfigFieldsItem>> confSet, string pattern,
            ref long length)
        {
            var editionList = new ObservableCollection<ChannelCommonStruct>();
            var rangeList = new ObservableCollection<ChannelCommonStruct>();

            // Edition and range codes depend on the country, and for range also the edition,
            // stored for this config set in ConfigSetChannel, so both lists are rebuilt for that
            // set first.
            if (config.Id == EDITION_ID || config.Id == RANGE_ID)
            {
                editionList = FillEditionList(ConfigGeneralMethods.ConfigSetChannel[confSet.Key].Country);
                rangeList = FillRangeList(ConfigGeneralMethods.ConfigSetChannel[confSet.Key].Country, ConfigGeneralMethods.ConfigSetChannel[confSet.Key].Edition);
            }
            var hex_val = string.Empty;
            if (config.Id == COUNTRY_ID)
            {
                // First throws InvalidOperationException if the stored country, edition or range
                // has no entry in its list.
                hex_val = CountryList.First(c => c.Value.Equals(ConfigGeneralMethods.ConfigSetChannel[confSet.Key].Country)).Code.ToString(pattern);
            }
            else if (config.Id == EDITION_ID)
            {
                hex_val = editionList.First(c => c.Value.Equals(ConfigGeneralMethods.ConfigSetChannel[confSet.Key].Edition)).Code.ToString(pattern);
            }
            else if (config.Id == RANGE_ID)
            {
                hex_val = rangeList.First(c => c.Value.Equals(ConfigGeneralMethods.ConfigSetChannel[confSet.Key].Range)).Code.ToString(pattern);
            }
            else if (config.Options.Count > 0)
            {                
                var supportSacawa = (ConfigGeneralMethods.SacSwitchParams.Exists(c => c.Id == config.Id));

                // For TEL_TRANSMIT_RATE_ID, Ids in SacSwitchParams and ASSOCIATION_KEY_ID, an
                // empty or 0x00 value is overwritten in config.Value with the option text stored
                // under key "0".
                config.Value = 
                    (config.Id == TEL_TRANSMIT_RATE_ID || 
                    supportSacawa || 
                    config.Id == ASSOCIATION_KEY_ID) && (string.IsNullOrEmpty(config.Value) || config.Value.Equals("0x00", StringComparison.OrdinalIgnoreCase)) ? config.Options["0"] : config.Value;
                // Options map a numeric key string to display text. The key of the first option
                // whose text equals the value is parsed and formatted with pattern, and First
                // throws if no text matches.
                hex_val = int.Parse(config.Options.First(c => c.Value.Equals(config.Value)).Key).ToString(pattern);
            }

            // If no branch matched, hex_val stays empty, yet length still grows by config.Length.
            var result = hex_val.ReverseHex();
            length = length + config.Length;
            return result;
        }

        /// <summary>
        /// Appends the config Length to Config Id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="length"></param>
        /// <param name="hex"></param>
        /// <returns></returns>
        private int AppendConfigLength(byte[] id, uint length, out string hex)
        {
            // Byte 0 is the low Id byte. Byte 1 holds a length nibble in its high four bits and
            // the low four bits of id[1] in its low four bits.
            byte[] byte_arr, len;
            // Lengths above 255 put 0 in the high nibble of the second byte and carry only the
            // low byte of the length in a third byte, which the reader adds to 256
            // (GetConfigIdFromHex). For example length 300 gives a third byte of 0x2C.
            if (length > 255)
            {
                byte_arr = new byte[3];
                byte_arr[0] = id[0];
                byte_arr[1] = Convert.ToByte(Convert.ToString(0, 2).PadLeft(4, '0') + Convert.ToString(id[1], 2).PadLeft(4, '0'), 2);
                len = BitConverter.GetBytes((ushort)length);
                byte_arr[2] = len[0];

            }
            else if (length >= TSP_ID)
            {
                // For lengths from TSP_ID up to 255, the high nibble is 15 and the whole length
                // goes in a third byte.
                byte_arr = new byte[3];
                byte_arr[0] = id[0];
                byte_arr[1] = Convert.ToByte(Convert.ToString(15, 2).PadLeft(4, '0') + Convert.ToString(id[1], 2).PadLeft(4, '0'), 2);
                byte_arr[2] = (byte)length;
            }
            else
            {
                // In the short form the length itself is the high nibble. The length and id[1]
                // must each be at most 15, or the binary string exceeds eight digits and
                // Convert.ToByte throws OverflowException. For example, Id 0x0123 with a length of
                // 5 in this branch gives bytes 0x23, 0x51.
                byte_arr = new byte[2];
                byte_arr[0] = id[0];
                byte_arr[1] = Convert.ToByte(Convert.ToString((byte)length, 2).PadLeft(4, '0') + Convert.ToString(id[1], 2).PadLeft(4, '0'), 2);
            }
            // The header is copied into a four-byte buffer so ToUInt32 can read it. On a
            // little-endian machine 0x23, 0x51 reads as 0x5123, is formatted X4 as "5123" and then
            // passed through ReverseHex. The return value is the header size, 2 or 3.
            id = new byte[4];
            System.Buffer.BlockCopy(byte_arr, 0, id, 0, byte_arr.Length);
            var temp = BitConverter.ToUInt32(id, 0);
            hex = temp.ToString("X" + (byte_arr.Length * 2).ToString()).ReverseHex();
            return byte_arr.Length;
        }

        /// <summary>
        /// Load single config
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="loadSuccess"></param>
        /// <param name="loadDeviceType"></param>
        /// <param name="configDeviceType"></param>
        private void LoadSingleConfig(string fileName, ref bool loadSuccess, ref bool loadDeviceType, ref ConfigDeviceType configDeviceType)
        {
            // When fields are already selected, a Yes/No prompt is shown with the cursor set to
            // normal, and the cursor goes back to busy afterwards.
            if (FieldList.Any(f => f.IsSelected))
            {
                GeneralMethods.CursorAnimation(CursorState.Normal);
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_CLEAR_OR_MERGE_ALL"), MessageBoxButton.YesNo,
                    Ralsanix.Common.Infrastructure.MessageBoxImage.Information);
                GeneralMethods.CursorAnimation(CursorState.Busy);
            }
            // The && chain stops at the first step that returns false: cleaning, reading the file
            // (which fills loadDeviceType and configDeviceType), loading parameters and building
            // tabs. If any step fails, loadSuccess keeps its incoming value.
            if (CleanConfig() && ConfigGeneralMethods.LoadConfigFile(fileName, true, out loadDeviceType, out configDeviceType) && LoadConfigParam(false) && AddTabItems())
            {
                foreach (var fieldItem in FieldList)
                {
                    // Iterative fields are selected when they hold at least one iterative value.
                    // Other fields are selected when they have a value, except SPEED_FEEDBACK_ID,
                    // which this rule leaves unselected.
                    fieldItem.IsSelected = fieldItem.Iteration ?
                    fieldItem.IterativeValue != null && fieldItem.IterativeValue.Count != 0 :
                    fieldItem.Id != SPEED_FEEDBACK_ID && !string.IsNullOrEmpty(fieldItem.Value);

                    // Field 580 is also selected when it is enabled and any child holds more than
                    // one value.
                    if (fieldItem.Id == 580U && fieldItem.IsEnabled && fieldItem.ChildConfig != null && fieldItem.ChildConfig.Any(f => f.Value.Count > 1))
                    {
                        fieldItem.IsSelected = true;
                    }
                    else if (fieldItem.Id == 790U)
                    {
                        // Field 790 is selected when field 800 has a value. First throws if field
                        // 800 is not in FieldList.
                        if (!string.IsNullOrEmpty(FieldList.First(f=> f.Id == 800).Value))
                        {
                            fieldItem.IsSelected = true;
                        }
                    }
                    else if (fieldItem.Id == 780U)
                    {
                        // Field 780 is selected when field 800 or field 790 has a value.
                        if (!string.IsNullOrEmpty(FieldList.First(f => f.Id == 800).Value) || !string.IsNullOrEmpty(FieldList.First(f => f.Id == 790).Value))
                        {
                            fieldItem.IsSelected = true;
                        }
                    }

                    ManageBatteryValues(fieldItem);
                    ManageJoystickValues(fieldItem);
                }

                // loadSuccess comes from restoring the saved config set. On success the save
                // handler runs directly with a null sender and null args.
                loadSuccess = LoadSavedConfigSet(true, true);
                if (loadSuccess)
                {
                    BtnSave_Click(null, null);
                }
            }
        }

        private void LoadMultiConfig(string fileName, ref bool loadSuccess, ref bool loadDeviceType, ref ConfigDeviceType configDeviceType)
        {
            CleanConfigSets();
            // A null document skips all loading and leaves loadSuccess unchanged, after the
            // existing sets have already been cleared.
            XmlDocument uniqueIdSetDoc = ConfigGeneralMethods.ReadConfigSetXML(fileName);
            if (uniqueIdSetDoc != null)
            {
                //Load Config set
                var tempParentValue = string.Empty;
                // Each child element of the root is one config set. Its current, default and
                // parent names go into the three combo boxes before LoadConfigOnScreen loads it.
                foreach (
                    XmlElement configSetNode in
                        uniqueIdSetDoc.DocumentElement.ChildNodes)
                {
                    cmb_ConfigSet.SelectedItem = configSetNode.GetAttribute(mResourceManager.GetString("SUBNODE_CONFIG_CURRENT"));
                    cmb_DefaultConfigSet.SelectedItem = configSetNode.GetAttribute(mResourceManager.GetString("SUBNODE_CONFIG_DEFAULT"));
                    cmb_ParentConfigSet.SelectedItem = configSetNode.GetAttribute(mResourceManager.GetString("SUBNODE_CONFIG_PARENT"));

                    // Remembers the parent of the set that is its own default, for restoring after
                    // the loop.
                    if (cmb_ConfigSet.SelectedItem.ToString().Equals(cmb_DefaultConfigSet.SelectedItem.ToString()))
                    {
                        tempParentValue = cmb_ParentConfigSet.SelectedItem.ToString();
                    }

                    // The version attribute is on the root element but is checked inside the loop,
                    // so it is logged once per set node.
                    if (uniqueIdSetDoc.DocumentElement.HasAttribute(mResourceManager.GetString("NODE_HEADER_VERSION_ATTRIBUTE")))
                    {
                        mConfigurationPlugin.Result(EnumLogLevel.Info,
                            string.Format(mResourceManager.GetString("MSG_CONFIG_VERSION"),
                                uniqueIdSetDoc.DocumentElement.GetAttribute(
                                    mResourceManager.GetString("NODE_HEADER_VERSION_ATTRIBUTE"))),
                            null, true);
                    }

                    LoadConfigOnScreen(configSetNode, ref loadSuccess, ref loadDeviceType, ref configDeviceType);
                    // Loading stops at the first set that fails.
                    if (!loadSuccess)
                    {
                        break;
                    }
                }

                if (loadSuccess)
                {
                    // After the loop the combos hold the last set's names. If that set is its own
                    // default, it is selected through SetSelectedConfig; otherwise the combos are
                    // pointed back at the default set and the remembered parent.
                    if (cmb_ConfigSet.SelectedItem.ToString().Equals(cmb_DefaultConfigSet.SelectedItem.ToString()))
                    {
                        SetSelectedConfig(cmb_ConfigSet.SelectedItem.ToString(),
                            cmb_ConfigSet.SelectedItem.ToString(), true);
                    }
                    else
                    {
                        cmb_ConfigSet.SelectedItem = cmb_DefaultConfigSet.SelectedItem.ToString();
                        // Assigning the default name to current, then current back to default,
                        // leaves both showing the default name.
                        cmb_DefaultConfigSet.SelectedItem = cmb_ConfigSet.SelectedItem.ToString();
                        cmb_ParentConfigSet.SelectedItem = tempParentValue;
                    }
                }
            }
        }
    }
}
