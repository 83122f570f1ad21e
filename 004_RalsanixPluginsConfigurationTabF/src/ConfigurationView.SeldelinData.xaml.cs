/*
 * Handles the telegram text boxes of configuration field 590 and the SELDELIN program data of
 * field 700 for the configuration view. The handlers parse the text box name split on '_' into
 * four parts, using part 0 as a field name key, part 1 as a group key and part 3 as the field id.
 * TextExtendedConfig_GotFocus saves the box's current text in delatchSwitch, so the following
 * LostFocus can compare it with the new value and update the opacity of the switch check boxes.
 * UpdateSeldelinProgramSet fills GeneralMethods.SeldelinProgramSet and the program dropdown
 * options from simulator files. PrepareSeldelinDataBytes later reads that set to build the upload
 * bytes and sets seldelinCrc. The two CanReadWrite checks gate these operations by device type,
 * media type and radio version.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using Newtonsoft.Json;
using ObjectsComparer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Binding = System.Windows.Data.Binding;
using UserControl = System.Windows.Controls.UserControl;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        /// <summary>
        /// Texts the child.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void TextChild_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                TextBox textBox = sender as TextBox;
                string[] nameFields = textBox.Name.Split('_');
                if (nameFields.Length == 4)
                {
                    // First throws when no field matches the id part; the catch below swallows
                    // that, so the handler then does nothing.
                    ConfigFieldsItem configItem = FieldList.First(c => c.Id.ToString().Equals(nameFields[3]));
                    // This lookup runs before the id check below, so a field with no entry in
                    // ConfigParamChildSequence also ends in the silent catch.
                    Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>> childConfig = ConfigGeneralMethods.ConfigParamChildSequence.First(c => c.Key == configItem.Id).Value;

                    // Only field 590 with child configuration is validated; for every other field
                    // the handler returns without effect.
                    if (configItem.ChildConfig != null && configItem.Id == 590)
                    {
                        // Group key "0" is only validated through the STOP_SWITCH_ID group, and
                        // only when that group contains key 0.
                        if (nameFields[1].Equals("0") && childConfig.ContainsKey(STOP_SWITCH_ID) && childConfig[STOP_SWITCH_ID].Any(f => f.Key.ToString().Equals(nameFields[1])))
                        {
                            ValidateTelegramData(childConfig[STOP_SWITCH_ID], nameFields[1]);
                        }
                        else if (!nameFields[1].Equals("0"))
                        {
                            // For any other key, the first group that contains that key is
                            // validated. No match makes First throw, which ends in the catch.
                            ValidateTelegramData(childConfig.First(c => c.Value.Any(f => f.Key.ToString().Equals(nameFields[1]))).Value, nameFields[1]);
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            catch
            {
                // Every exception, including failed lookups, is swallowed without logging.
                return;
            }
        }

        /// <summary>
        /// Texts the extended configuration.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void TextExtendedConfig_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                TextBox textBox = sender as TextBox;
                // delatchSwitch holds at most one entry: the text of the box that has focus now.
                delatchSwitch.Clear();
                // The text is only remembered when Validate accepts the box. Otherwise LostFocus
                // sees an empty previous text and resets no check boxes.
                if (Validate(textBox))
                {
                    delatchSwitch.Add(textBox.Name, textBox.Text);
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Texts the extended configuration.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void TextExtendedConfig_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isValid = true;
                TextBox textBox = sender as TextBox;
                string previousText = string.Empty;
                // The value saved by GotFocus for this same box. It stays empty when focus came
                // without that handler storing a value.
                if (delatchSwitch.ContainsKey(textBox.Name))
                {
                    previousText = delatchSwitch[textBox.Name];
                }
                // Cleared at once, so a later LostFocus on another box never sees this box's old
                // text.
                delatchSwitch.Clear();

                string[] nameFields = textBox.Name.Split('_');
                // Group key "0" has no extended switch list and is skipped.
                if (nameFields.Length == 4 && !nameFields[1].Equals("0"))
                {
                    ConfigFieldsItem configItem = FieldList.First(c => c.Id.ToString().Equals(nameFields[3]));
                    if (configItem.Id == 590 && configItem.ExtConfig != null)
                    {
                        // The extended switch lists always come from sequence key 592, whatever
                        // the field id.
                        Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>> childConfig = ConfigGeneralMethods.ConfigParamExtSequence.First(f => f.Key == 592).Value;
                        // Takes the first group that contains key part 1, then that key's entry.
                        // Its value is the list of extended items to check.
                        var extConfigs = childConfig.First(d => d.Value.Any(c => c.Key.ToString().Equals(nameFields[1]))).Value.First(c => c.Key.ToString().Equals(nameFields[1]));

                        foreach (ConfigFieldsItem ext in extConfigs.Value)
                        {
                            // The item name is cut at its first '(' and the matches of pattern are
                            // removed. Only the item whose result equals name part 0 is checked
                            // against the entered text.
                            if ((ext.Name.Contains('(') ? pattern.Replace(ext.Name.Remove(ext.Name.IndexOf('(')), "") : pattern.Replace(ext.Name, "")).Equals(nameFields[0]))
                            {
                                // The text is a comma-separated list of switch ids. A trailing
                                // comma yields an empty id, which the range check rejects.
                                string[] extSwitchIds = textBox.Text.Split(',');
                                // Example: MaxLength 3 with text "2,11" gives 2 ids, so the count
                                // passes. With Min 1 and Max 10, id 11 then fails the range check.
                                if (extSwitchIds.Count() <= ext.MaxLength)
                                {
                                    foreach (string id in extSwitchIds)
                                    {
                                        // int.Parse throws on non-numeric text; the outer catch
                                        // then ends the handler with no message and no opacity
                                        // change.
                                        if (string.IsNullOrEmpty(id) || int.Parse(id) < ext.MinValue || int.Parse(id) > ext.MaxValue)
                                        {
                                            isValid = false;
                                            mConfigurationPlugin.Result(EnumLogLevel.ERROR, nameFields[1] + " - " + string.Format(mResourceManager.GetString("INFOMSG_TELEGRAM_DELATCH_RANGE_FAIL"), ext.MinValue, ext.MaxValue));
                                            // Leaves only the id loop. isValid stays false, so no
                                            // check box is updated.
                                            break;
                                        }
                                    }
                                    if (isValid)
                                    {
                                        // The switches of the previous text are reset first, so
                                        // ids removed from the list lose their mark.
                                        if (!string.IsNullOrEmpty(previousText))
                                        {
                                            foreach (string id in previousText.Split(','))
                                            {
                                                // Check box names are built from CTRL_CB_KEY, the
                                                // field id and the switch id.
                                                if (FindName(mResourceManager.GetString("CTRL_CB_KEY") + nameFields[3] + "_" + id) is CheckBox cBox)
                                                {
                                                    int delatchSwitchCounter = 0;
                                                    foreach (Dictionary<uint, List<ConfigFieldsItem>> child in childConfig.Values)
                                                    {
                                                        foreach (KeyValuePair<uint, List<ConfigFieldsItem>> c in child)
                                                        {
                                                            // Counts entries across every group whose P1 pair
                                                            // item holds this switch id. Entries that still
                                                            // reference the switch keep it marked.
                                                            if (c.Value.Any(f => f.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P1"))) && c.Value.First(f => f.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P1"))).Value.Equals(id))
                                                            {
                                                                delatchSwitchCounter++;
                                                            }
                                                        }
                                                    }
                                                    // An opacity of 0.9 marks a switch as in use, and
                                                    // 1.0 restores it when no entry refers to it.
                                                    cBox.Opacity = delatchSwitchCounter == 0 ? 1.0 : 0.9;
                                                }
                                            }
                                        }
                                        // Every id in the new list is then marked as in use,
                                        // including ids that were already in the previous text.
                                        foreach (string id in extSwitchIds)
                                        {
                                            if (FindName(mResourceManager.GetString("CTRL_CB_KEY") + nameFields[3] + "_" + id) is CheckBox cBox)
                                            {
                                                cBox.Opacity = 0.9;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Too many ids: an error is logged and the remaining extended
                                    // items are not checked.
                                    mConfigurationPlugin.Result(EnumLogLevel.ERROR, nameFields[1] + " - " + string.Format(mResourceManager.GetString("INFOMSG_TELEGRAM_DELATCH_COUNT_FAIL"), ext.MaxLength));
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Determines whether this instance [can read write seldelin data].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance can read write seldelin data; otherwise, <c>false</c>.
        /// </returns>
        private bool CanReadWriteSELDELINData()
        {
            bool canProcess = false;
            // Only CANopen or J1939 MCU sub-devices and SRCUNI qualify. All others return false.
            if (GeneralMethods.IsSubDeviceMcuCanopen() || GeneralMethods.IsSubDeviceMcuJ1939() || GeneralMethods.DeviceType == ConfigDeviceType.DeviceSRCUNI)
            {
                // Field 700 and its media type entry are dereferenced directly, so both must exist
                // when this runs. Only flash media qualifies.
                if (FieldList.FirstOrDefault(x => x.Id == 700).SubConfig.FirstOrDefault(x => x.Name.Equals(mResourceManager.GetString("LBL_SELDELIN_MEDIA_TYPE"))).Value.Equals(mResourceManager.GetString("OPTION_MEDIA_TYPE_FLASH")))
                {
                    string programType = FieldList.FirstOrDefault(x => x.Id == PROGRAM_TYPE_ID)?.Value ?? string.Empty;
                    // The CANopen MCU path needs the radio version check, while XBMCU, SRCUNI and
                    // CBMCU J1939 pass on device type alone. In every case the program type must
                    // also be the SELDELIN option.
                    canProcess = (GeneralMethods.IsDeviceXbmcu() || GeneralMethods.DeviceType == ConfigDeviceType.DeviceSRCUNI || GeneralMethods.IsDeviceCbmcuJ1939() || GeneralMethods.VersionCheck(GeneralMethods.CurrentDeviceInfo.RadioVersion, CBMCU_CANOPEN_SELDELIN_RADIO_VERSION)) && programType.Equals(mResourceManager.GetString("OPTION_SELDELIN_PROGRAM_TYPE"));
                }
            }
            // Stays false unless every check above passed.
            return canProcess;
        }

        /// <summary>
        /// Determines whether this instance [can read write configuration name].
        /// </summary>
        /// <returns>
        /// If can perform read write operation.
        /// </returns>
        private bool CanReadWriteConfigName()
        {
            // Without the device characteristics service the method returns false.
            if (mConfigurationPlugin.GetDeviceCharsService(iDevice))
            {
                bool radio2_4Ghz;
                string radioBoolBindName;
                // Reads device characteristic (3, 1) into the radioBl field, which stays set after
                // this call. The 2.4 GHz flag picks which version threshold applies.
                radioBl = mConfigurationPlugin.GetDeviceChar(iDevice, 3, 1, out radioBoolBindName);
                radio2_4Ghz = GeneralMethods.IsRadio2_4GHz(radioBl);
                // Example: a CBMCU whose radio reports 2.4 GHz is checked against "2.6.0" and any
                // other radio against "2.8.0". DPB3 and Joystick3 use "1.3.0" regardless of radio.
                switch (GeneralMethods.DeviceType)
                {
                    case ConfigDeviceType.DeviceCBMCU:
                    case ConfigDeviceType.DeviceHHMSAS:
                        return GeneralMethods.VersionCheck(GeneralMethods.CurrentDeviceInfo.RadioVersion, radio2_4Ghz ? "2.6.0" : "2.8.0");
                    case ConfigDeviceType.DeviceXBMCU:
                    case ConfigDeviceType.DevicePBMCU:
                    case ConfigDeviceType.DeviceHHMCAT:
                    case ConfigDeviceType.DeviceSRCUNI:
                    case ConfigDeviceType.DeviceDI:
                        return GeneralMethods.VersionCheck(GeneralMethods.CurrentDeviceInfo.RadioVersion, radio2_4Ghz ? "1.5.0" : "1.7.0");
                    case ConfigDeviceType.DeviceDPB3:
                    case ConfigDeviceType.DeviceJoystick3:
                        return GeneralMethods.VersionCheck(GeneralMethods.CurrentDeviceInfo.RadioVersion, "1.3.0");
                    // Device types not listed cannot read or write the configuration name.
                    default:
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Prepares the seldelin data bytes.
        /// </summary>
        private byte[] PrepareSeldelinDataBytes()
        {
            string xbmcuHeader = "080C0000";
            string uniHeader = "0807A000";
            // The selected name is read from ConfigGeneralMethods.ConfigParamItems, not from
            // FieldList, and both lookups are dereferenced without null checks.
            var selectedProject = ConfigGeneralMethods.ConfigParamItems.FirstOrDefault(x => x.Id == 700).SubConfig.FirstOrDefault(x => x.Name.Equals(mResourceManager.GetString("LBL_SELDELIN_PROGRAM_NAME"))).Value;
            if (GeneralMethods.SeldelinProgramSet.Any(x => x.ProgName.Equals(selectedProject)))
            {
                // Programs added from SeldelinProgramData carry null HexData, so selecting one yields
                // no bytes and the method returns null.
                var hexData = GeneralMethods.SeldelinProgramSet.First(x => x.ProgName.Equals(selectedProject))?.HexData ?? null;
                if (!string.IsNullOrEmpty(hexData))
                {
                    // XBMCU devices use the first header; every other device uses the second.
                    var dataHeader = GeneralMethods.IsDeviceXbmcu() ? xbmcuHeader : uniHeader;
                    // 256 hex characters form a 128-byte header: the 8 given characters followed
                    // by 248 zeros.
                    var paddedDataHeader = dataHeader.PadRight(256, '0');
                    // Characters 16 to 23 of the program hex, which are bytes 8 to 11, are kept in
                    // seldelinCrc for later use. Read it only after this method returned bytes.
                    seldelinCrc = hexData.Substring(16, 8);
                    // The result is the 128-byte header followed by the program bytes.
                    return GeneralMethods.HexStringToByteArray(paddedDataHeader + hexData);
                }
            }
            // Null when no program matches the selected name or its hex data is empty.
            return null;
        }

        /// <summary>
        /// Updates the seldelin program set.
        /// </summary>
        private void UpdateSeldelinProgramSet()
        {
            try
            {
                string value = mResourceManager.GetString("CTRL_VALUE");
                ComboBox opt_SeldelinProgram;
                Dictionary<string, string> opt_Values;
                Ralsanix.Common.SimuResource.ProjectFileJson projectFileJson;
                string controllerName;
                string path;

                uint key = 700;
                // The program dropdown is the control for field 700, index 2, built from the
                // CTRL_VALUE prefix.
                opt_SeldelinProgram = (ComboBox)FindName(value + key.ToString() + "_" + 2); // index 2 indicates seldelin program dropdown option
                // Returns only when both the field and the control are missing. Otherwise field
                // 700 must exist, because the next line dereferences it.
                if (!FieldList.Any(x => x.Id == 700) && opt_SeldelinProgram == null)
                {
                    return;
                }
                // opt_Values is the option dictionary of the program name entry, keyed by CRC and
                // mapping to project names. It is changed in place below.
                opt_Values = FieldList.FirstOrDefault(x => x.Id == 700).SubConfig.FirstOrDefault(x => x.Name.Equals(mResourceManager.GetString("LBL_SELDELIN_PROGRAM_NAME"))).Options;
                // The set and the options are rebuilt from scratch on every call. Option "0"
                // always stays as the "none" choice.
                GeneralMethods.SeldelinProgramSet.Clear();
                opt_Values.Clear();
                opt_Values.Add("0", mResourceManager.GetString("OPTION_NONE"));

                // Takes the device type chosen in cmb_DeviceType, or the current device type when
                // nothing is selected, and converts its description into the enum member name.
                controllerName = Enum.GetName(typeof(ConfigDeviceType), (string.IsNullOrEmpty(cmb_DeviceType.SelectedItem?.ToString()) ? GeneralMethods.DeviceType.GetDescription() : cmb_DeviceType.SelectedItem?.ToString()).GetValueFromDescription<ConfigDeviceType>());
                // Programs are looked up in a folder named after that member, inside
                // RalsanixLink_Simulator next to the application's folder.
                path = Directory.GetParent(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location))?.ToString() +
                                "\\RalsanixLink_Simulator\\" + controllerName;
                // When the folder is missing, only the "none" option remains. The error is logged
                // only when load is false, and the dropdown is not refreshed.
                if (!Directory.Exists(path))
                {
                    if (!load)
                    {
                        mConfigurationPlugin.Result(EnumLogLevel.ERROR, string.Format(mResourceManager.GetString("ERRMSG_DIRECTORY_NOT_EXIST")));
                        return;
                    }
                }
                else
                {
                    string[] seldelinPrograms = Directory.GetFiles(path, mResourceManager.GetString("EXTENSION_FILTER_SELDELIN"));
                    if (seldelinPrograms.Length > 0)
                    {
                        foreach (var item in seldelinPrograms)
                        {
                            try
                            {
                                // Each file is decrypted and then deserialized. Any failure goes
                                // to the per-file catch, so the other files are still read.
                                projectFileJson = JsonConvert.DeserializeObject<Ralsanix.Common.SimuResource.ProjectFileJson>(EncoderDecoder.DecryptCipherTextToPlainText(File.ReadAllText(item)), GeneralMethods.JsonSerializerSettings);
                                // Files without hex data are reported and skipped entirely.
                                if (string.IsNullOrEmpty(projectFileJson.SimuHexData))
                                {
                                    mConfigurationPlugin.Result(EnumLogLevel.WARNING, string.Format(mResourceManager.GetString("WRNMSG_SELDELIN_FILE_INVALID"), Path.GetFileName(item), projectFileJson.ProjectHeaderData.ProjectName));
                                    continue;
                                }
                                else
                                {
                                    // Every file that has hex data enters the program set, even
                                    // when its device type does not match below. Two files with
                                    // the same project name both enter, and
                                    // PrepareSeldelinDataBytes uses the first.
                                    GeneralMethods.SeldelinProgramSet.Add(new Ralsanix.Interfaces.SeldelinProgram
                                    {
                                        ProgId = (ushort)projectFileJson.ProjectHeaderData.ProjectId,
                                        ProgramCrc = projectFileJson.ProjectHeaderData.CRC,
                                        ProgName = projectFileJson.ProjectHeaderData.ProjectName,
                                        HexData = projectFileJson.SimuHexData
                                    });
                                }
                                // Project names already offered are not added again; a warning
                                // names the duplicate file instead.
                                if (!opt_Values.Values.Contains(projectFileJson.ProjectHeaderData.ProjectName))
                                {
                                    // A project is offered only when it has a CRC and its device
                                    // type equals the controller name or the resource name of the
                                    // current device's family.
                                    bool isValidControllerType = projectFileJson.ProjectHeaderData.CRC != null && (projectFileJson.ProjectHeaderData.DeviceType.Equals(controllerName) ||
                                                                      (GeneralMethods.IsDeviceXbmcu() && projectFileJson.ProjectHeaderData.DeviceType.Equals(mResourceManager.GetString("DEVICE_XBM")) ||
                                                                      (GeneralMethods.IsDeviceCbmcu() && projectFileJson.ProjectHeaderData.DeviceType.Equals(mResourceManager.GetString("DEVICE_CBM")) ||
                                                                      (GeneralMethods.IsDevicePb3() && projectFileJson.ProjectHeaderData.DeviceType.Equals(mResourceManager.GetString("DEVICE_PB3")) ||
                                                                      (GeneralMethods.DeviceType == ConfigDeviceType.DeviceSRCUNI && projectFileJson.ProjectHeaderData.DeviceType.Equals(mResourceManager.GetString("DEVICE_SRC")))))));
                                    if (isValidControllerType)
                                    {
                                        // The CRC is the dictionary key, so a second project with
                                        // the same CRC makes Add throw. That exception is logged
                                        // by the per-file catch.
                                        opt_Values.Add(projectFileJson.ProjectHeaderData.CRC, projectFileJson.ProjectHeaderData.ProjectName);
                                    }
                                }
                                else
                                {
                                    mConfigurationPlugin.Result(EnumLogLevel.WARNING, string.Format(mResourceManager.GetString("WRNMSG_SELDELIN_FILE_PRESENT"), Path.GetFileName(item), projectFileJson.ProjectHeaderData.ProjectName));
                                }
                            }
                            catch (Exception ex)
                            {
                                // Per-file errors are logged and the loop goes on to the next
                                // file.
                                mConfigurationPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex, false);
                            }
                        }
                    }

                    // A program in GeneralMethods.SeldelinProgramData that no file provided is
                    // still offered. Its entry has no hex data, so it cannot be turned into upload
                    // bytes.
                    if (!string.IsNullOrEmpty(GeneralMethods.SeldelinProgramData.ProgName))
                    {
                        if (!GeneralMethods.SeldelinProgramSet.Any(x => x.ProgName.Equals(GeneralMethods.SeldelinProgramData.ProgName)))
                        {
                            GeneralMethods.SeldelinProgramSet.Add(new Ralsanix.Interfaces.SeldelinProgram
                            {
                                ProgId = GeneralMethods.SeldelinProgramData.ProgId,
                                ProgramCrc = GeneralMethods.SeldelinProgramData.ProgramCrc,
                                ProgName = GeneralMethods.SeldelinProgramData.ProgName,
                                HexData = null
                            });

                            opt_Values.Add(GeneralMethods.SeldelinProgramData.ProgramCrc, GeneralMethods.SeldelinProgramData.ProgName);
                        }
                    }

                    // The dropdown shows the option names only. Its items are replaced only when
                    // the control exists.
                    if (opt_SeldelinProgram != null)
                    {
                        opt_SeldelinProgram.Items.Clear();
                        foreach (var item in opt_Values.Values)
                        {
                            opt_SeldelinProgram.Items.Add(item);
                        }
                    }

                    // An empty folder is reported only outside load, after the dropdown has
                    // already been reduced to the "none" option and any SeldelinProgramData entry.
                    if (seldelinPrograms.Length == 0 && !load)
                    {
                        mConfigurationPlugin.Result(EnumLogLevel.ERROR, string.Format(mResourceManager.GetString("ERRMSG_SELDELIN_PROGRAMS_NOT_FOUND")));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-file loop, such as a missing field 700 or program name
                // entry, are logged twice: a generic message, then the exception itself.
                mConfigurationPlugin.Result(EnumLogLevel.ERROR, mResourceManager.GetString("ERRMSG_SELDELIN_PROG_RETRIEVE_FAILED"));
                mConfigurationPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex, false);
            }
        }
    }
}
