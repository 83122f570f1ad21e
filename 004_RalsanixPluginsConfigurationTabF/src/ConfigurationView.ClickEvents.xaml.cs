/*
 * Event handlers and helpers for the configuration view that react to buttons, check boxes,
 * toggles and combo boxes by finding controls through names built from resource-manager prefixes
 * and config ids, then reading or writing the string Value of entries in FieldList. Control names
 * carry data: parts separated by '_' hold an action or prefix, a config id and, for repeated
 * groups, an index or bit number, so renaming controls changes behaviour. Rules are enforced by
 * warning message boxes, after which the stored value is left alone or reverted. Most handlers
 * swallow every exception, so a failed lookup or parse leaves the UI unchanged without notice; the
 * legacy-code handler logs instead.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Text.RegularExpressions;
using System.Resources;

using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView
    {
        /// <summary>
        /// The id argument decides which dependent text boxes stay editable: id 1 or 2 enables
        /// fields 8 and 9, while only id 2 enables fields 10 to 13 and the MA_MODE_ID and TSP_ID
        /// fields. Each disabled box is emptied and its text written back to the matching field
        /// inside GroupConfig of the FieldList entry whose Id equals cfgId. Because GroupConfig is
        /// indexed with uint.Parse(cfgId), cfgId must be numeric, and First throws when no entry or
        /// field matches.
        /// </summary>
        private void SetLcdComponentValues(String cfgId, ushort id)
        {
            // Names follow CTRL_VALUE prefix + field number + "_" + cfgId, so field 8 of config
            // "40" is looked up as prefix + "8_40".
            var controlBLUTWISLock = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + "8" + "_" + cfgId);
            var controlLcdClientMode = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + "9" + "_" + cfgId);
            var controlLcdCipherMode = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + "10" + "_" + cfgId);
            var controlTsacCipherKey = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + "11" + "_" + cfgId);
            var controlWireLessSerialKey = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + "12" + "_" + cfgId);
            var controlBLUTClient = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + "13" + "_" + cfgId);
            var controlMAMode = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + MA_MODE_ID.ToString() + "_" + cfgId);
            var controlTSP = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + TSP_ID.ToString()+ "_" + cfgId);
            // A control that is not found is skipped, so its stored field value is left untouched.
            if (controlBLUTWISLock != null)
            {
                controlBLUTWISLock.IsEnabled = id == 1 || id == 2;
                // Clearing before the write-back means a disabled field is stored as an empty
                // string rather than keeping its earlier text.
                controlBLUTWISLock.Text = !controlBLUTWISLock.IsEnabled ? string.Empty : controlBLUTWISLock.Text;
                FieldList.First(c => c.Id.ToString().Equals(cfgId)).GroupConfig[uint.Parse(cfgId)].First(f => f.Id == 8).Value = controlBLUTWISLock.Text;
            } 
            if (controlLcdClientMode != null)
            {
                controlLcdClientMode.IsEnabled = id == 1 || id == 2;
                controlLcdClientMode.Text = !controlLcdClientMode.IsEnabled ? string.Empty : controlLcdClientMode.Text;
                FieldList.First(c => c.Id.ToString().Equals(cfgId)).GroupConfig[uint.Parse(cfgId)].First(f => f.Id == 9).Value = controlLcdClientMode.Text;
            }
            if (controlLcdCipherMode != null)
            {
                controlLcdCipherMode.IsEnabled = id == 2;
                controlLcdCipherMode.Text = !controlLcdCipherMode.IsEnabled ? string.Empty : controlLcdCipherMode.Text;
                FieldList.First(c => c.Id.ToString().Equals(cfgId)).GroupConfig[uint.Parse(cfgId)].First(f => f.Id == 10).Value = controlLcdCipherMode.Text;
            }
            if (controlTsacCipherKey != null)
            {
                controlTsacCipherKey.IsEnabled = id == 2;
                controlTsacCipherKey.Text = !controlTsacCipherKey.IsEnabled ? string.Empty : controlTsacCipherKey.Text;
                FieldList.First(c => c.Id.ToString().Equals(cfgId)).GroupConfig[uint.Parse(cfgId)].First(f => f.Id == BLUETOOTH_PAIR_KEY).Value = controlTsacCipherKey.Text;
            }
            if (controlWireLessSerialKey != null)
            {
                controlWireLessSerialKey.IsEnabled = id == 2;
                controlWireLessSerialKey.Text = !controlWireLessSerialKey.IsEnabled ? string.Empty : controlWireLessSerialKey.Text;
                FieldList.First(c => c.Id.ToString().Equals(cfgId)).GroupConfig[uint.Parse(cfgId)].First(f => f.Id == 12).Value = controlWireLessSerialKey.Text;
            }
            if (controlBLUTClient != null)
            {
                controlBLUTClient.IsEnabled = id == 2;
                controlBLUTClient.Text = !controlBLUTClient.IsEnabled ? string.Empty : controlBLUTClient.Text;
                FieldList.First(c => c.Id.ToString().Equals(cfgId)).GroupConfig[uint.Parse(cfgId)].First(f => f.Id == 13).Value = controlBLUTClient.Text;
            }
            if (controlMAMode != null)
            {
                controlMAMode.IsEnabled = id == 2;
                controlMAMode.Text = !controlMAMode.IsEnabled ? string.Empty : controlMAMode.Text;
                FieldList.First(c => c.Id.ToString().Equals(cfgId)).GroupConfig[uint.Parse(cfgId)].First(f => f.Id == MA_MODE_ID).Value = controlMAMode.Text;
            }
            if (controlTSP != null)
            {
                controlTSP.IsEnabled = id == 2;
                controlTSP.Text = !controlTSP.IsEnabled ? string.Empty : controlTSP.Text;
                FieldList.First(c => c.Id.ToString().Equals(cfgId)).GroupConfig[uint.Parse(cfgId)].First(f => f.Id == TSP_ID).Value = controlTSP.Text;
            }
        }
        /// <summary>
        /// Button names are "&lt;action&gt;_&lt;configId&gt;" with a third part holding the row
        /// index for single removes. The action part picks add, remove one, or remove all, and
        /// every branch refreshes the add button afterwards so its state matches the new row count.
        /// A name with too few parts throws and is ignored silently.
        /// </summary>
        private void ButtonIterative_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ctrl = sender as Button;
                var ctrlName = ctrl.Name.Split('_')[0];
                var cfgItem = FieldList.First(c => c.Id.ToString().Equals(ctrl.Name.Split('_')[1]));
                if (ctrlName.Equals(mResourceManager.GetString("BTN_ADD")))
                {
                    // Marks the added row as user-driven rather than part of a load before AddToUI
                    // runs.
                    isLoad = false;
                    AddToUI(GetSinglePanel(cfgItem.MasterType), cfgItem, 0, 0, false, "");
                    UpdateAddButtonState(cfgItem);
                }
                else if (ctrlName.Equals(mResourceManager.GetString("BTN_REMOVE")))
                {
                    // The third name part is the row index to remove, e.g. "<remove>_40_2" removes
                    // row 2 of config 40.
                    ClearUI(GetSinglePanel(cfgItem.MasterType), cfgItem, int.Parse(ctrl.Name.Split('_')[2]), false, false, false, "", ConfigDeviceType.SERVER_SIDE);
                    UpdateAddButtonState(cfgItem);
                }
                else if (ctrlName.Equals(pattern.Replace(mResourceManager.GetString("BTN_REMOVE_ALL"), "")))
                {
                    // Passing -1 as the index makes ClearUI work on every row of this config.
                    ClearUI(GetSinglePanel(cfgItem.MasterType), cfgItem, -1, false, false, false, "", ConfigDeviceType.SERVER_SIDE);
                    UpdateAddButtonState(cfgItem);
                }
            }catch{}
        }

        private void ButtonSetLegacyCode_Click(object sender, RoutedEventArgs e)
        {
            try{
                // The code must be exactly six characters that match this pattern of uppercase hex
                // groups separated by ';'.
                var pattern = new Regex("^([0-9A-F]+)(;[0-9A-F]+)*$");
                var strRemLegacyCode = FieldList.Find(f => f.Id == REM_LEGACY_CODE_ID).Value;
                if ((!string.IsNullOrEmpty(strRemLegacyCode)) && strRemLegacyCode.Length == 6 && pattern.IsMatch(strRemLegacyCode))
                {
                    // The first two characters are read as hex, e.g. code "1A2B3C" gives channel
                    // 0x1A = 26.
                    UInt32 legacyChannel = Convert.ToUInt32(strRemLegacyCode.Substring(0, 2), 16);
                    if(FieldList.Find(f => f.Id == CHANNEL_ID).IsSelected)
                    {
                        // Only channels 3 to 83 inclusive are accepted; anything else shows a
                        // warning that includes the whole code and leaves the channel value
                        // unchanged.
                        if (legacyChannel < 3 || legacyChannel > 83)
                        {
                            RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), string.Format(mResourceManager.GetString("ERRMSG_INVALID_CODE"), strRemLegacyCode), MessageBoxButton.OK, MessageBoxImage.Warning, null);
                        }
                        else
                        {
                            // The channel field stores the decimal text, e.g. "26", while its hex
                            // box is filled separately.
                            FieldList.Find(f => f.Id == CHANNEL_ID).Value = legacyChannel.ToString();
                            var controlHexItem = (TextBox)FindName(mResourceManager.GetString("CTRL_HEX_VALUE") + CHANNEL_ID.ToString());
                            if (controlHexItem != null)
                            {
                                string hex =  legacyChannel.ToString("X");
                                // The hex text is padded to an even digit count: 26 becomes "1A",
                                // 5 becomes "05".
                                controlHexItem.Text = (hex.Length % 2 == 0 ? "" : "0") + hex;
                            }
                        }
                    }

                    // The last four characters go to field 17 whenever it is selected, whether or
                    // not the channel passed its range check.
                    if(FieldList.Find(f => f.Id == 17).IsSelected)
                    {
                        FieldList.Find(f => f.Id == 17).Value = strRemLegacyCode.Substring(2, 4);
                    }
                }
            }catch(Exception ex)
            {
                // Two results are reported: one carrying the localized message and true, then one
                // carrying the exception with empty text and false.
                mConfigurationPlugin.Result(PluginLoader.EnumLogLevel.Error, mResourceManager.GetString("ERRMSG_SET_LEGACY_CODE"), null, true);
                mConfigurationPlugin.Result(PluginLoader.EnumLogLevel.Error, string.Empty, ex, false);
            }
        }
        /// <summary>
        /// Handles three-state bit check boxes named
        /// "&lt;CTRL_CB_KEY&gt;&lt;configId&gt;_&lt;iteration&gt;_&lt;bit&gt;"; names without
        /// exactly three parts are ignored. Only checkbox bit items with CheckState 3 and
        /// MaxSelection 2 are processed.
        /// </summary>
        private void Switch_threestate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var oneSelectedCount = 0;
                var twoSelectedCount = 0;
                var enabledCb = -1;

                var ck = sender as CheckBox;
                var ctrlNames = ck.Name.Split('_');
                if (ctrlNames.Length == 3)
                {
                    var ctrlName = ctrlNames[0];
                    var bitNumber =  int.Parse(ctrlNames[2]);
                    var configId = ctrlName.Substring(mResourceManager.GetString("CTRL_CB_KEY").Length);
                    var cfgItem = FieldList.First(c => c.Id.ToString().Equals(configId));

                    if (cfgItem.ControlType == ConfigControlType.CHECKBOX && cfgItem.DataType == ConfigDataType.BIT && cfgItem.CheckState == 3 && cfgItem.MaxSelection == 2)
                    {
                        // For iterative items the iteration part stays in the name so the
                        // following lookups target the right repeated group.
                        ctrlName = cfgItem.Iteration? ctrlName + "_" + ctrlNames[1] : ctrlName;

                        var panel = GetChildPanel(cfgItem);

                        // An unchecked box at full opacity goes to UpdateCheckBox with the
                        // zero-based bit index (bit 3 becomes 2).
                        if (ck.IsChecked == false && ck.Opacity == 1)
                        {
                            UpdateCheckBox(ck, bitNumber - 1);
                        }
                        else
                        {
                            // Counts and the enabled box are gathered through ref parameters
                            // first, then the value is cleared, then the boxes and the config list
                            // are updated using those counts; the later calls depend on this
                            // order.
                            GetParentChildCheckBox(panel, cfgItem, ctrlName, bitNumber, ref oneSelectedCount, ref twoSelectedCount, ref enabledCb);
                            SetConfigValueFromCheckboxData(ck, bitNumber);
                            UpdateCheckboxAndConfigList(ck, ref oneSelectedCount, ref twoSelectedCount, enabledCb, bitNumber);
                            UpdateConfigValueAndList(cfgItem, panel, ck, oneSelectedCount, twoSelectedCount, ctrlName);
                        }
                    }
                }
            }catch{}
        }

        /// <summary>
        /// Reacts only to a double click with the left button held.
        /// </summary>
        private void DigOutSwitch_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    var ck = (CheckBox)sender;
                    var isSetFromDigOut = false;
                    // The program-type condition is true when that entry exists, has a non-empty
                    // Value, and that Value differs from its first option.
                    if (FieldList.Any(c => c.Id == PROGRAM_TYPE_ID))
                    {
                        var progTypeCfg = FieldList.First(c => c.Id == PROGRAM_TYPE_ID);
                        if (!string.IsNullOrEmpty(progTypeCfg.Value))
                        {
                            if (progTypeCfg.Value.Equals(progTypeCfg.Options.ElementAt(0).Value) == false)
                            {
                                isSetFromDigOut = true;
                            }
                        }
                    }

                    if (ck.IsChecked == true || isSetFromDigOut == true)
                    {
                        // Drops the first two characters of field 580's value, expands each
                        // remaining hex digit to four bits and counts the ones, e.g. "0x05" gives
                        // "00000101" with two ones.
                        var value = FieldList.Find(f => f.Id == 580).Value.Substring(2); 
                        // With two or more bits already set, the box is forced unchecked with a
                        // warning; otherwise it becomes indeterminate (null). Both paths mark the
                        // event handled so it goes no further.
                        if (string.Join(string.Empty,value.Select(c => Convert.ToString(Convert.ToInt32(c.ToString(), 16), 2).PadLeft(4, '0'))).ToCharArray().Count(c => c.Equals('1')) >= 2)
                        {
                            ck.IsChecked = false;
                            SwitchRelayPress(ck, false);
                            e.Handled = true;
                            RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("ERRMSG_MAX_MAINRELAY"), MessageBoxButton.OK, MessageBoxImage.Warning, null);
                        }
                        else
                        {
                            ck.IsChecked = null;
                            SwitchRelayPress(ck, false);
                            e.Handled = true;
                        }
                    }
                }
            }catch{}
        }

        /// <summary>
        /// Forwards a check box click to SwitchRelayPress with false; any exception is swallowed.
        /// </summary>
        private void Cvalue_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ck = (CheckBox)sender;
                if (ck != null)
                {
                    SwitchRelayPress(ck, false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs every toggle-dependent updater in a fixed order, with SetRapidSwitch only for a
        /// checked toggle. An exception in one updater skips all the later ones.
        /// </summary>
        private void Toggle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var ck = sender as System.Windows.Controls.Primitives.ToggleButton;

                SetEsacMode(ck);
                SetMomentaryTx(ck, true);
                if (ck.IsChecked == true)
                {
                    SetRapidSwitch(ck);
                }
                SetLCDStatusComponent(ck);
                SetMcuGroup(ck);
                SetDiversityParams(ck);
                SetPowerRadipOnOffUI(ck);
            }
            catch { }
        }

        /// <summary>
        /// Acts only on an unchecked box at opacity 0.9: it clears bit clickBit (1-based) in the
        /// speed feedback value and sets opacity to 1 so the box is not treated this way again.
        /// </summary>
        private void SetConfigValueFromCheckboxData(CheckBox ck, int clickBit)
        {
            if (ck.IsChecked == false && ck.Opacity == 0.9)
            {
                var speedFeedbackItem = FieldList.Find(f => f.Id == SPEED_FEEDBACK_ID);
                // The value after its "0x" prefix is parsed as hex and written as binary padded to
                // Length*8 bits; reversing puts the least significant bit at index 0, so clickBit
                // 1 hits the lowest bit.
                var speedFeedbackBinaryDataArray = Convert.ToString(Convert.ToInt64(speedFeedbackItem.Value.Substring(2), 16),2).PadLeft((int)speedFeedbackItem.Length*8, '0').ToCharArray();
                Array.Reverse(speedFeedbackBinaryDataArray);
                speedFeedbackBinaryDataArray[clickBit - 1] = '0';
                StringBuilder subArrayValue = new StringBuilder();
                // Each byte's eight bits are reversed back and formatted as two hex digits, lowest
                // byte first. Example with Length 1 and value "0x05", clickBit 1: "00000101"
                // reversed is "10100000", index 0 cleared gives "00100000", reversed back
                // "00000100", i.e. "04", which ReverseHex then processes before "0x" is prefixed.
                for (int index = 0; index < speedFeedbackItem.Length; index++)
                {
                    char[] subArray = new char[8];
                    Array.Copy(speedFeedbackBinaryDataArray, (index * 8), subArray, 0, 8);
                    Array.Reverse(subArray);
                    subArrayValue.Append(Convert.ToUInt32(Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(subArray)), 2).ToString("X2"));
                }
                speedFeedbackItem.Value = "0x" + GeneralMethods.ReverseHex(subArrayValue.ToString());
                ck.Opacity = 1;
            }
        }

        /// <summary>
        /// When an option is selected and load is false, stores the battery type in this item and
        /// the option's EndPoint and Step in fields 25 and 28; during load nothing is overwritten.
        /// </summary>
        private void HandleBatteryConfig(ComboBox cmbBox, string configId)
        {
            var cfgItem = FieldList.First(c => c.Id.ToString().Equals(configId));
            var selectedBatteryOption = cmbBox.SelectedItem as BatteryOption;
            if(selectedBatteryOption != null && !load)
            {
                cfgItem.Value = selectedBatteryOption.BatteryType.ToString();
                FieldList.First(f => f.Id == 25).Value = selectedBatteryOption.EndPoint.ToString();
                FieldList.First(f => f.Id == 28).Value = selectedBatteryOption.Step.ToString();
            }
        }
        /// <summary>
        /// Rejects a TSAC profile already chosen by another selected LCD TSAC field; choosing the
        /// "none" option returns early and leaves Value unchanged.
        /// </summary>
        private void HandleLcdTsacConfig(ComboBox cmbBox, string configId)
        {
            var cfgItem = FieldList.First(c => c.Id.ToString().Equals(configId));
            if (!cmbBox.SelectedItem.Equals(mResourceManager.GetString("OPTION_NONE")))
            {
                Boolean isMatch = false;
                string mappedFieldName = string.Empty;
                // A conflict needs a FieldList entry with the same Id as a LcdTsacParams item
                // whose Value equals the selection, which is selected and is not this combo box's
                // own config; conflicting names are joined with ", ".
                foreach (ConfigFieldsItem lcdCfg in ConfigGeneralMethods.LcdTsacParams)
                {
                    var lcd = FieldList.FirstOrDefault(x => x.Id == lcdCfg.Id);
                    if (lcd != null && lcd.Value.Equals(cmbBox.SelectedItem.ToString()))
                    {
                        if (lcd.IsSelected && !lcdCfg.Id.ToString().Equals(configId))
                        {
                            isMatch = true;
                            mappedFieldName += string.IsNullOrEmpty(mappedFieldName) ? lcdCfg.Name : ", " + lcdCfg.Name;
                        }
                    }
                }

                if (isMatch)
                {
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), string.Format(mResourceManager.GetString("MSG_TSAC_PROFILE_SELECTED"), mappedFieldName), MessageBoxButton.OK, MessageBoxImage.Warning, null);
                    // After the warning, the selection is set back to the combo box's Text and
                    // returns before Value is written, so the stored value is left unchanged.
                    cmbBox.SelectedItem = cmbBox.Text;
                    return;
                }
                cfgItem.Value = cmbBox.SelectedItem.ToString();

            }
        }
    }

}
