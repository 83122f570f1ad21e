/*
 * Decodes a device configuration, read as a hex string, into the ConfigFieldsItem entries and then
 * saves the decoded fields as a named configuration set. The Set*Data methods each decode one
 * field starting at dataCounter, a character index into the hex string passed by ref, and move it
 * forward at two hex characters per byte. Each decoder starts where the previous one stopped, so
 * they must be called in the order the fields appear in the data. Group-configured fields also
 * consume the group items after them, with GetParameterId reading the header in front of each
 * item. SaveConfigAfterRead then sets selection flags, fixes battery values, copies the fields and
 * records the copy in the static dictionaries of ConfigGeneralMethods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralsanix.PluginLoader;
using Ralsanix.Interfaces;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        /// <summary>
        /// Decodes a textbox field of Length bytes (Length * 2 hex characters) according to its
        /// DataType. It then skips those bytes, including for String fields whose helper may
        /// already have moved the counter.
        /// </summary>
        private void SetTextboxData(ConfigFieldsItem deviceConfigItem, string configData, string maHex, ref uint dataCounter)
        {
            if (deviceConfigItem.DataType == ConfigDataType.INT)
            {
                // Length 4 parses 8 hex characters as Int32 and any other length parses them as
                // Int16. Base-16 parsing is two's complement, so "FFFFFFFF" gives "-1", while
                // Length 1 with "FF" gives "255".
                deviceConfigItem.Value = deviceConfigItem.Length == 4 ?
                    Convert.ToInt32(GeneralMethods.ReverseHex(configData.Substring((int)dataCounter, (int)(deviceConfigItem.Length * 2))), 16).ToString() :
                    Convert.ToInt16(GeneralMethods.ReverseHex(configData.Substring((int)dataCounter, (int)(deviceConfigItem.Length * 2))), 16).ToString();
            }
            else if (deviceConfigItem.DataType == ConfigDataType.IpAddress)
            {
                // The joystick field keeps its hex characters as read, with no ReverseHex and no
                // conversion. Every other address becomes the unsigned 32-bit decimal text of the
                // slice.
                deviceConfigItem.Value = deviceConfigItem.Id == JOYSTICK_ID ?
                    configData.Substring((int)dataCounter, (int)(deviceConfigItem.Length * 2)) :
                    Convert.ToUInt32(GeneralMethods.ReverseHex(configData.Substring((int)dataCounter, (int)(deviceConfigItem.Length * 2))), 16).ToString();
            }
            else if (deviceConfigItem.DataType == ConfigDataType.Hex)
            {
                // A non-empty maHex replaces what the data holds, but the counter still advances
                // over this field's bytes below.
                deviceConfigItem.Value = "0x" + (string.IsNullOrEmpty(maHex) ?
                    GeneralMethods.ReverseHex(configData.Substring((int)dataCounter, (int)(deviceConfigItem.Length * 2))) : maHex);
            }
            else if (deviceConfigItem.DataType == ConfigDataType.String)
            {
                SetAlphaNumericData(deviceConfigItem, configData, ref dataCounter);
            }

            dataCounter += deviceConfigItem.Length * 2;
        }

        /// <summary>
        /// Decodes a String field. A field with group items but no child items is read as
        /// colon-separated pairs, and its group items are read after it. Otherwise the field is
        /// read either as text or as colon-separated pairs, depending on its Id. This method leaves
        /// dataCounter at the start of the last value it read, and SetTextboxData then skips that
        /// value.
        /// </summary>
        private void SetAlphaNumericData(ConfigFieldsItem deviceConfigItem, string configData, ref uint dataCounter)
        {
            if (deviceConfigItem.ChildConfig == null && deviceConfigItem.GroupConfig != null)
            {
                // A colon is added after every two hex characters, and the first 17 characters are
                // kept. For example, "001122334455" becomes "00:11:22:33:44:55:" and then
                // "00:11:22:33:44:55". A Length below 6 leaves fewer than 17 characters, and
                // Substring throws.
                deviceConfigItem.Value = Regex.Replace(GeneralMethods.ReverseHex(configData.Substring((int)dataCounter, (int)(deviceConfigItem.Length * 2))), "(.{2})", "$1:");
                deviceConfigItem.Value = deviceConfigItem.Value.Substring(0, 17);

                foreach (KeyValuePair<uint, List<ConfigFieldsItem>> Config in deviceConfigItem.GroupConfig)
                {
                    foreach (ConfigFieldsItem groupItem in Config.Value)
                    {
                        // Each group item first skips the value read just before it, using this
                        // item's length. It then reads the parameter header and its own value, and
                        // leaves the counter at the start of that value.
                        dataCounter += groupItem.Length * 2;

                        uint parmValue = GetParameterId(configData, ref dataCounter);

                        // A header whose id differs from the field's Id ends only the inner loop.
                        // The counter stays past that header, and the outer loop continues with
                        // the next group entry.
                        if (deviceConfigItem.Id != parmValue)
                            break;

                        groupItem.Value = Regex.Replace(GeneralMethods.ReverseHex(configData.Substring((int)dataCounter, (int)(groupItem.Length * 2))), "(.{2})", "$1:");
                        groupItem.Value = groupItem.Value.Substring(0, 17);
                    }
                }
            }
            else
            {
                if (deviceConfigItem.Id == CONFIG_NAME_ID)
                {
                    // The configuration name is turned back into bytes and decoded with
                    // Encoding.Default, and trailing NUL padding is trimmed.
                    byte[] toHex = GeneralMethods.HexStringToByteArray(GeneralMethods.ReverseHex(configData.Substring((int)dataCounter, (int)(deviceConfigItem.Length * 2))));
                    deviceConfigItem.Value = Encoding.Default.GetString(toHex).TrimEnd('\0');
                }
                else
                {
                    deviceConfigItem.Value = Regex.Replace(GeneralMethods.ReverseHex(configData.Substring((int)dataCounter, (int)(deviceConfigItem.Length * 2))), "(.{2})", "$1:");
                    deviceConfigItem.Value = deviceConfigItem.Value.Substring(0, 17);
                }
            }
        }

        /// <summary>
        /// Reads an unsigned value of Length bytes. If an option's Key matches its decimal text,
        /// the value is replaced by that option's Value, and otherwise the number is kept. The
        /// counter then moves past the field.
        /// </summary>
        private void SetComboboxData(ConfigFieldsItem deviceConfigItem, string configData, ref uint dataCounter)
        {
            string valConfig = Convert.ToUInt32(GeneralMethods.ReverseHex(configData.Substring((int)dataCounter, (int)(deviceConfigItem.Length * 2))), 16).ToString();

            // For field 23, a stored 0 is shown as 1.
            valConfig = (deviceConfigItem.Id == 23) && (valConfig.Equals("0")) ? "1" : valConfig;

            if (deviceConfigItem.Options.Count > 0 && deviceConfigItem.Options.Any(c => c.Key.Equals(valConfig)))
                valConfig = deviceConfigItem.Options.First(c => c.Key.Equals(valConfig)).Value;

            deviceConfigItem.Value = valConfig;
            dataCounter += deviceConfigItem.Length * 2;
        }

        /// <summary>
        /// Decodes a checkbox field whose Length counts bits. cfSize is the byte size of the field
        /// together with its group data, and is compared against the bytes this field itself needs.
        /// </summary>
        private void SetCheckboxData(ConfigFieldsItem deviceConfigItem, string configData, ref uint dataCounter, uint cfSize = 0)
        {
            uint lengthHex = (deviceConfigItem.Length / 8);
            // The bit count is rounded up to whole bytes, so Length 12 gives 2 bytes, which is 4
            // hex characters.
            lengthHex = deviceConfigItem.Length % 8 == 0 ? lengthHex : lengthHex + 1;

            if (deviceConfigItem.ChildConfig == null && deviceConfigItem.GroupConfig != null)
            {
                // Group values are decoded only when the device reports itself as latest or MAC
                // association support is set. Otherwise the extra bytes are skipped.
                bool fwSupport = ConfigGeneralMethods.IsDeviceLatest() || supportMac_Association;
                deviceConfigItem.Value = "0x" + GeneralMethods.ReverseHex(configData.Substring((int)dataCounter, (int)(lengthHex * 2)));

                if (fwSupport && cfSize > lengthHex)
                {
                    BinaryToHexValue(deviceConfigItem, configData, lengthHex, ref dataCounter);
                }
                else if (!fwSupport &&  cfSize > lengthHex)
                {
                    // This skips everything past the field's own bytes. For example, Length 8
                    // gives lengthHex 1, and cfSize 4 adds 6 characters here and 2 below, for 8
                    // characters (4 bytes) in total.
                    dataCounter += (cfSize * 2) - (lengthHex * 2);
                }
            }
            else
            {
                deviceConfigItem.Value = "0x" + GeneralMethods.ReverseHex(configData.Substring((int)dataCounter, (int)(lengthHex * 2)));
            }

            dataCounter += lengthHex * 2;
        }

        /// <summary>
        /// Reads a 2-byte parameter header and returns its last three hex digits. The header is 6
        /// characters long when the first digit is 'F' and 4 otherwise. For example, "F123"
        /// advances 6 and returns 291, and "0310" advances 4 and returns 784. Only an uppercase 'F'
        /// is matched.
        /// </summary>
        private uint GetParameterId(string configData, ref uint dataCounter)
        {
            string paramHex = GeneralMethods.ReverseHex(configData.Substring((int)dataCounter, 4));
            uint indicator = (uint)(paramHex[0].Equals('F') ? 6 : 4);
            dataCounter += indicator;

            return Convert.ToUInt32("0" + paramHex.Substring(1, 3), 16);
        }

        /// <summary>
        /// Reads every group item as len bytes, each placed directly after the previous value. The
        /// counter is moved before each read, so it ends at the start of the last item, which the
        /// caller's final increment skips.
        /// </summary>
        private void BinaryToHexValue(ConfigFieldsItem deviceConfigItem, string configData, uint len, ref uint dataCounter)
        {
            foreach (KeyValuePair<uint, List<ConfigFieldsItem>> Config in deviceConfigItem.GroupConfig)
            {
                foreach (ConfigFieldsItem groupItem in Config.Value)
                {
                    dataCounter += len * 2;
                    groupItem.Value = "0x" + GeneralMethods.ReverseHex(configData.Substring((int)dataCounter, (int)(len * 2)));
                }
            }
        }

        /// <summary>
        /// Sets each field's IsSelected flag, copies FieldList into a new list and stores that list
        /// under currentConfig. Any exception, including from First or ElementAt on missing data,
        /// is reported as a save failure, and the cursor is restored either way.
        /// </summary>
        private void SaveConfigAfterRead(string currentConfig, string parentConfig, List<string> unknownConfigs)
        {
            try
            {
                GeneralMethods.CursorAnimation(CursorState.Wait);

                List<ConfigFieldsItem> configList = new List<ConfigFieldsItem>();
                foreach (ConfigFieldsItem field in FieldList)
                {
                    // Field 10000 is left out of the set when the sub-device includes OCU.
                    if (field.Id == 10000 && GeneralMethods.IsSubDeviceIncludeOCU())
                        continue;

                    // Iterative fields are selected when they hold at least one iterative value.
                    // Other fields are selected when their Value is non-empty, except the
                    // speed-feedback field, which is never selected by this rule.
                    field.IsSelected = field.Iteration ? field.IterativeValue != null && field.IterativeValue.Count > 0 :
                        (field.Id != SPEED_FEEDBACK_ID && !string.IsNullOrEmpty(field.Value));

                    //Data Manipulation for EMC_CONTROL
                    if (field.Id == 580 && !field.IsSelected)
                    {
                        // Field 580 is also selected when its first child entry holds more than
                        // one item. An empty ChildConfig throws here.
                        if (field.ChildConfig != null && field.ChildConfig.ElementAt(0).Value.Count > 1)
                            field.IsSelected = true;
                    }

                    //Data Manipulation for ASS_MODE
                    if (field.Id == 790)
                    {
                        // These rules read the Value of fields 800 and 790, not their selection
                        // flags. A list without field 800, or for 780 without 790, throws and
                        // aborts the save.
                        field.IsSelected = !string.IsNullOrEmpty(FieldList.First(f => f.Id == 800).Value) ?
                            true : field.IsSelected;
                    }
                    //Data Manipulation for SAFETY FLAGS
                    if (field.Id == 780)
                    {
                        field.IsSelected = !string.IsNullOrEmpty(FieldList.First(f => f.Id == 800).Value) ||
                            !string.IsNullOrEmpty(FieldList.First(f => f.Id == 790).Value) ?
                            true : field.IsSelected;
                    }

                    //Data Manipulation for BATTERY TYPE
                    ManageBatteryValues(field);

                    // Only GroupConfig is rebuilt here, with cloned items. The copy below assigns
                    // every other member as it is.
                    Dictionary<uint, List<ConfigFieldsItem>> groupConfig = null;
                    if (field.GroupConfig != null)
                    {
                        groupConfig = new Dictionary<uint, List<ConfigFieldsItem>>();
                        foreach (KeyValuePair<uint, List<ConfigFieldsItem>> Config in field.GroupConfig)
                        {
                            List<ConfigFieldsItem> lstGroup = new List<ConfigFieldsItem>();
                            Config.Value.ForEach(grpCfg => lstGroup.Add(grpCfg.Clone() as ConfigFieldsItem));

                            groupConfig.Add(Config.Key, lstGroup);
                        }
                    }

                    configList.Add(new ConfigFieldsItem
                    {
                        IsSelected = field.IsSelected,
                        Id = field.Id,
                        DeviceType = field.DeviceType,
                        Iteration = field.Iteration,
                        DisplayName = field.DisplayName,
                        DisplayGroup = field.DisplayGroup,
                        MasterType = field.MasterType,
                        SubType = field.SubType,
                        DataType = field.DataType,
                        ControlType = field.ControlType,
                        CheckState = field.CheckState,
                        MaxSelection = field.MaxSelection,
                        DisplayLength = field.DisplayLength,
                        Measurement = field.Measurement,
                        Length = field.Length,
                        Options = field.Options,
                        MinValue = field.MinValue,
                        MaxValue = field.MaxValue,
                        MinLength = field.MinLength,
                        MaxLength = field.MaxLength,
                        Name = field.Name,
                        Value = field.Value,
                        IterativeValue = field.IterativeValue,
                        ChildConfig = field.ChildConfig,
                        ExtConfig = field.ExtConfig,
                        GroupConfig = groupConfig,
                        SubConfig = field.SubConfig,
                        Description = string.IsNullOrEmpty(field.Description) ? field.Name.ToString() : field.Description.ToString(),
                        IsEnabled = field.IsEnabled,
                        Visible = field.Visible
                    });
                }

                AddUpdateConfigurationSet(currentConfig, parentConfig, configList, unknownConfigs);
            }
            catch
            {
                mConfigurationPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERRMSG_SAVE_FAIL"), null, true);
            }
            finally
            {
                GeneralMethods.CursorAnimation((CursorState.Default));
            }
        }

        /// <summary>
        /// Makes the battery type, endpoint and step agree, but only for the battery-type field and
        /// only when both the endpoint and step fields exist. The chosen BatteryOption supplies the
        /// endpoint and step.
        /// </summary>
        private void ManageBatteryValues(ConfigFieldsItem item)
        {
            if (item.Id == ConfigGeneralMethods.BATTERY_TYPE_ID)
            {
                if (FieldList.Any(x => x.Id == ConfigGeneralMethods.BATTERY_ENDPOINT))
                {
                    if (FieldList.Any(x => x.Id == ConfigGeneralMethods.BATTERY_STEP))
                    {
                        ConfigFieldsItem endpoint = FieldList.First(f => f.Id == ConfigGeneralMethods.BATTERY_ENDPOINT);
                        ConfigFieldsItem step = FieldList.First(f => f.Id == ConfigGeneralMethods.BATTERY_STEP);

                        BatteryOption battery;

                        if (!string.IsNullOrEmpty(item.Value))
                        {
                            item.Value = item.Value;
                            // A type with no matching option gives null, and the endpoint and step
                            // are then left unchanged.
                            battery = ConfigGeneralMethods.BatteryOptionSet.FirstOrDefault(x => x.BatteryType.Equals(item.Value));
                        }
                        else if ((!string.IsNullOrEmpty(endpoint.Value) || !string.IsNullOrEmpty(step.Value)) &&
                            ConfigGeneralMethods.BatteryOptionSet.Any(x => x.EndPoint.ToString().Equals(endpoint.Value) && x.Step.ToString().Equals(step.Value)))
                        {
                            // With no type given, an option matching both the endpoint text and
                            // the step text sets the type.
                            battery = ConfigGeneralMethods.BatteryOptionSet.First(x => x.EndPoint.ToString().Equals(endpoint.Value) && x.Step.ToString().Equals(step.Value));
                            item.Value = battery.BatteryType;
                        }
                        else
                        {
                            // With nothing usable, the first battery option becomes the default,
                            // and an empty BatteryOptionSet throws.
                            item.Value = ConfigGeneralMethods.BatteryOptionSet.First().BatteryType;
                            battery = ConfigGeneralMethods.BatteryOptionSet.First(x => x.BatteryType.Equals(item.Value));
                        }

                        if (battery != null)
                        {
                            endpoint.Value = battery.EndPoint.ToString();
                            step.Value = battery.Step.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores or replaces configList and unknownConfigs under currentConfig, and records
        /// currentConfig as a child of parentConfig.
        /// </summary>
        private void AddUpdateConfigurationSet(string currentConfig, string parentConfig, List<ConfigFieldsItem> configList, List<string> unknownConfigs)
        {
            if (ConfigGeneralMethods.ConfigParamSet.ContainsKey(currentConfig))
                ConfigGeneralMethods.ConfigParamSet[currentConfig] = configList;
            else
                ConfigGeneralMethods.ConfigParamSet.Add(currentConfig, configList);

            // An existing parent gains currentConfig without a duplicate check, so the same name
            // can appear more than once. A new parent starts with currentConfig, or with an empty
            // list when it is currentConfig itself. A parent equal to currentConfig that already
            // exists is left unchanged.
            if (ConfigGeneralMethods.ConfigParamSetParent.ContainsKey(parentConfig) && !parentConfig.Equals(currentConfig))
                ConfigGeneralMethods.ConfigParamSetParent[parentConfig].Add(currentConfig);
            else if (!ConfigGeneralMethods.ConfigParamSetParent.ContainsKey(parentConfig))
                ConfigGeneralMethods.ConfigParamSetParent.Add(parentConfig, !parentConfig.Equals(currentConfig) ? new List<string> { currentConfig } : new List<string>());

            if (ConfigGeneralMethods.UnknownConfigParamSet.ContainsKey(currentConfig))
                ConfigGeneralMethods.UnknownConfigParamSet[currentConfig] = unknownConfigs;
            else
                ConfigGeneralMethods.UnknownConfigParamSet.Add(currentConfig, unknownConfigs);
        }
    }
}
