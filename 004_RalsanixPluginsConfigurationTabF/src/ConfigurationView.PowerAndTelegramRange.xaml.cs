/*
 * Keeps the power-on and power-off combo boxes consistent with the toggle for field 712, and sets
 * the initial power-on selection. It also checks that the configuration is complete, reads device
 * firmware versions into the support flags, finds the wrap panel that hosts a field, and forces
 * the two PTX-off text boxes to zero. Finally it rebuilds the range validators on telegram byte
 * and bit text boxes according to the legacy and operation-mode flags. These methods share
 * FieldList, the resource-manager control prefixes and the fields prevRapidStopState,
 * prevPowerOffIndex and load with the rest of the class. UpdateNoneOptionEnabled relies on call
 * order, because each non-load call compares rapid-stop against the state saved by the previous
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Ralsanix.Common;
using Ralsanix.Common.ErrorProvider;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using System.Text;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : ITabItemFeature
    {
        #region Private Methods

        /// <summary>
        /// Reconciles the power-off selection with the power-on choice and the field 712 toggle
        /// (held as rapidStopField). When load is false it reacts to edits and remembers the last
        /// acceptable power-off index. When load is true it restores the power-off selection from
        /// the stored field value.
        /// </summary>
        private void UpdateNoneOptionEnabled()
        {
            ConfigFieldsItem powerOnField = FieldList.FirstOrDefault(f => f.Id == POWER_ON_ID);
            ConfigFieldsItem powerOffField = FieldList.FirstOrDefault(f => f.Id == POWER_OFF_ID);
            ConfigFieldsItem rapidStopField = FieldList.FirstOrDefault(f => f.Id == 712);

            // Rapid stop counts as enabled if either source says so: the toggle named CTRL_VALUE +
            // 712 is checked, or the stored value equals "True" ignoring case. A stored "True"
            // therefore wins even over an unchecked toggle.
            bool rapidStopEnabled = (FindName(mResourceManager.GetString("CTRL_VALUE") + 712) as ToggleButton)?.IsChecked == true
                || (rapidStopField?.Value?.Equals("True", StringComparison.OrdinalIgnoreCase) == true);
            // Nothing happens unless at least one of the three fields exists in FieldList.
            if (powerOnField != null || powerOffField != null || rapidStopField != null)
            {
                ComboBox powerOffComboBox = FindName(mResourceManager.GetString("CTRL_VALUE") + POWER_OFF_ID) as ComboBox;
                ComboBox powerOnComboBox;
                // Short-circuit evaluation means powerOnComboBox is looked up only when the
                // power-off box exists. Both paths inside this block return, so the unassigned
                // variable is never read.
                if (powerOffComboBox == null || null == (powerOnComboBox = FindName(mResourceManager.GetString("CTRL_VALUE") + POWER_ON_ID) as ComboBox))
                {
                    // Without both combo boxes, only the stored data is corrected. A power-off
                    // value equal to OPTION_NONE (both trimmed) becomes OPTION_PUSH_BUTTON, but
                    // only while rapid stop is off.
                    if (!rapidStopEnabled && powerOffField != null && (powerOffField.Value ?? "").Trim() == (mResourceManager.GetString("OPTION_NONE"))?.Trim())
                    {
                        powerOffField.Value = (mResourceManager.GetString("OPTION_PUSH_BUTTON"));
                        return;
                    }
                    return;
                }
                // Power-on counts as push button when its combo is at index 1, or when the stored
                // power-on text equals OPTION_PUSH_BUTTON ignoring case and surrounding spaces.
                bool isPushButtonSelected = powerOnComboBox?.SelectedIndex == 1 ||
                                            (!string.IsNullOrWhiteSpace(powerOnField?.Value) &&
                                             powerOnField.Value.Trim().Equals(mResourceManager.GetString("OPTION_PUSH_BUTTON"), StringComparison.OrdinalIgnoreCase));
                // True only on the transition from enabled to disabled, for example
                // prevRapidStopState true and rapidStopEnabled now false. prevRapidStopState is
                // updated only at the end of the non-load path.
                bool isRapidStopToggled = prevRapidStopState && !rapidStopEnabled;
                // Index 0 of the power-off list is the case the variable name calls push button
                // for power off.
                bool isPushButtonSelectedForPowerOff = (powerOffComboBox.SelectedIndex == 0);
                // Non-load path: power-on is push button and the power-off box sits at index 0.
                // The branches below decide whether that is kept, replaced, or recorded as the
                // last good index.
                if (!load)
                {
                    if (isPushButtonSelected)
                    {
                        if (isRapidStopToggled)
                        {
                            if (isPushButtonSelectedForPowerOff)
                            {
                                // Rapid stop was just switched off while power-off is at 0.
                                // Power-off moves to index 1, the field takes that item's trimmed
                                // text, and 1 is remembered for later restores.
                                powerOffComboBox.SelectedIndex = 1;
                                powerOffField.Value = (powerOffComboBox.SelectedItem?.ToString().Trim());
                                prevPowerOffIndex = 1;
                            }
                            else
                            {
                                prevPowerOffIndex = powerOffComboBox.SelectedIndex;
                            }
                        }
                        else if (!rapidStopEnabled)
                        {
                            if (isPushButtonSelectedForPowerOff)
                            {
                                // Rapid stop is still off, so index 0 is replaced by the
                                // remembered index. Unlike the branch above, this does not write
                                // powerOffField.Value here.
                                powerOffComboBox.SelectedIndex = prevPowerOffIndex;
                            }
                            else
                            {
                                prevPowerOffIndex = powerOffComboBox.SelectedIndex;
                            }
                        }
                        else if (!isPushButtonSelectedForPowerOff)
                        {
                            // With rapid stop on, index 0 is allowed and left alone. Only non-zero
                            // selections are remembered.
                            prevPowerOffIndex = powerOffComboBox.SelectedIndex;
                        }
                    }

                    else
                    {
                        // A power-on choice other than push button disables the power-off combo.
                        // This method never sets IsEnabled back to true.
                        powerOffComboBox.IsEnabled = false;
                    }

                    // Saved so that the next call can detect the enabled-to-disabled transition.
                    prevRapidStopState = rapidStopEnabled;
                    return;
                }

                // Load path: finds the power-off item whose ToString text matches the stored
                // value, trimmed and ignoring case. With an empty value or no match, selectValue
                // stays 0.
                if (isPushButtonSelected)
                {
                    int selectValue = 0;
                    if (!string.IsNullOrEmpty(powerOffField.Value))
                    {
                        for (int i = 0; i < powerOffComboBox.Items.Count; i++)
                        {
                            if ((powerOffComboBox.Items[i]?.ToString() ?? "").Trim().Equals((powerOffField.Value ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
                            {
                                selectValue = i;
                                break;
                            }
                        }
                    }

                    // With rapid stop off, index 0 is not kept when another item exists. For
                    // example, a stored value matching item 0 in a three-item list ends up
                    // selecting item 1.
                    if (rapidStopEnabled == false && selectValue == 0 && powerOffComboBox.Items.Count > 1)
                    {
                        selectValue = 1;
                    }

                    if (powerOffComboBox.Items.Count >= selectValue)
                    {
                        // Items can be ComboBoxItem wrappers or plain values. For wrappers, the
                        // wrapper itself is assigned to SelectedItem.
                        if (powerOffComboBox.Items[selectValue] is ComboBoxItem)
                        {
                            powerOffComboBox.SelectedItem = powerOffComboBox.Items[selectValue];
                        }
                        else
                        {
                            powerOffComboBox.SelectedItem = (powerOffComboBox.Items[selectValue]);
                        }
                        // Writes the selection back so the field mirrors the combo, using a
                        // ComboBoxItem's Content when the item is a wrapper and the item itself
                        // otherwise.
                        powerOffField.Value = ((powerOffComboBox.SelectedItem is ComboBoxItem selectedWrapper ? selectedWrapper.Content : powerOffComboBox.SelectedItem)?.ToString().Trim());
                    }
                }
            }
        }

        /// <summary>
        /// Selects the power-on combo item whose text matches the stored power-on value.
        /// ComboBoxItem wrappers are compared by their Content and plain items by ToString, both
        /// trimmed and ignoring case. Does nothing when the combo box or the power-on field is
        /// missing.
        /// </summary>
        private void InitializePowerControls(ComboBox cmbBox)
        {
            ConfigFieldsItem powerOnField = FieldList.FirstOrDefault(c => c.Id == POWER_ON_ID);

            ConfigFieldsItem powerOffField = FieldList.FirstOrDefault(c => c.Id == POWER_OFF_ID);

            if (cmbBox != null && powerOnField != null)
            {
                // Falls back to the first item when the stored value is empty or matches nothing.
                int selectIndex = 0;
                if (!string.IsNullOrEmpty(powerOnField.Value))
                {
                    for (int i = 0; i < cmbBox.Items.Count; i++)
                    {
                        string itemText;
                        if (cmbBox.Items[i] is ComboBoxItem item)
                        {
                            itemText = item.Content?.ToString().Trim();
                        }
                        else
                        {
                            itemText = cmbBox.Items[i]?.ToString().Trim();
                        }

                        if (!string.IsNullOrEmpty(itemText) && itemText.Equals(powerOnField.Value.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            selectIndex = i;
                            break;
                        }
                    }
                }
                // The handler is detached while the initial index is set, so
                // Combobox_SelectionChanged does not react to this programmatic change. Removing
                // before adding also leaves it attached exactly once afterwards, even if it was
                // attached before the call.
                cmbBox.SelectionChanged -= Combobox_SelectionChanged;
                cmbBox.SelectedIndex = selectIndex;
                cmbBox.SelectionChanged += Combobox_SelectionChanged;
            }
        }

        /// <summary>
        /// Checks every parent key in ConfigParamSetParent, and each name in its child list,
        /// against the keys of ConfigParamSet. Each missing name is appended followed by ", " (for
        /// example "A, B, "). Returns true only when nothing is missing, in which case missedConfig
        /// is empty. A name that appears in several lists is reported once per appearance.
        /// </summary>
        private bool ValidateAllConfigSet(out StringBuilder missedConfig)
        {
            bool state = true;
            missedConfig = new StringBuilder();
            // A missing parent does not skip its children; they are still checked and reported one
            // by one.
            foreach (var parameter in ConfigGeneralMethods.ConfigParamSetParent)
            {
                if (!ConfigGeneralMethods.ConfigParamSet.Keys.Contains(parameter.Key))
                {
                    missedConfig.Append(parameter.Key + ", ");
                    state = false;
                }
                foreach (string subParameter in parameter.Value)
                {
                    if (!ConfigGeneralMethods.ConfigParamSet.Keys.Contains(subParameter))
                    {
                        missedConfig.Append(subParameter + ", ");
                        state = false;
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Returns true only when the device-characteristics service answers, the characteristics
        /// from GetDeviceChar(iDevice, 1, 1) are present, the device type is RemotePulser, and
        /// VersionCheck accepts that version against "1.0.16". As a side effect it sets the support
        /// flags from the same version. When those characteristics are null, the flags keep their
        /// earlier values.
        /// </summary>
        private bool McuPushAllow()
        {
            bool result = false;
            try
            {
                if (mConfigurationPlugin.GetDeviceCharsService(iDevice))
                {
                    BootTable ocuChars = mConfigurationPlugin.GetDeviceChar(iDevice, 1, 1, out string errMsg);
                    // errMsg is reused, so the message from the first call is overwritten. Neither
                    // message is read afterwards.
                    BootTable radioChars = mConfigurationPlugin.GetDeviceChar(iDevice, 3, 1, out errMsg);
                    if (ocuChars != null)
                    {
                        string ocuVersion = ocuChars.AppVersion;
                        // The flag is true only when the sub-devices include the OCU and the
                        // version check against OCU_START_RESYNC_RADIO_VERSION fails.
                        isOldStartResync = GeneralMethods.IsSubDeviceIncludeOCU() && GeneralMethods.VersionCheck(ocuVersion, OCU_START_RESYNC_RADIO_VERSION) == false;
                        supportHoist_A_B_X = GeneralMethods.VersionCheck(ocuVersion, OCU_HS_ABX_VERSION);
                        supportLatch_Led = GeneralMethods.VersionCheck(ocuVersion, LATCH_LED_VERSION);
                        supportAplusb_Time = GeneralMethods.VersionCheck(ocuVersion, OCU_AB_TIME_VERSION);
                        // This is the only flag taken from the GetDeviceChar(iDevice, 3, 1)
                        // result. It is false when that result is null.
                        supportMultiDelatch = radioChars != null && GeneralMethods.VersionCheck(radioChars.AppVersion, OCU_MULTI_DELATCH_VERSION);
                        supportStopSwitch = GeneralMethods.VersionCheck(ocuVersion, STOP_SWITCH_LEGACY_VERSION);
                        supportMac_Association = GeneralMethods.VersionCheck(ocuVersion, MAC_ASSOCIATION_VERSION);
                        supportMasterAddress = GeneralMethods.VersionCheck(ocuVersion, MA_ADDRESS_VERSION);
                        supportSacAddress = GeneralMethods.VersionCheck(ocuVersion, SAC_ADDRESS_VERSION);
                        if (GeneralMethods.DeviceType == ConfigDeviceType.RemotePulser &&
                            GeneralMethods.VersionCheck(ocuChars.AppVersion, "1.0.16"))
                        {
                            result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with an empty message and the method returns false.
                // Flags assigned before the failure keep their new values.
                mConfigurationPlugin.Result(EnumLogLevel.Error, string.Empty, ex, false);
            }
            return result;
        }

        /// <summary>
        /// Chooses where a field's control lives. A group panel inside a named group box is used
        /// when other fields share the master type with a different subtype, or, for the LCD status
        /// tab, when any field belongs to that tab. Otherwise, or for bitmap-char fields and SAC
        /// switch parameters, it uses a multi panel keyed by master type, subtype and display
        /// group.
        /// </summary>
        private WrapPanel GetChildPanel(ConfigFieldsItem cfg)
        {
            WrapPanel panel = null;
            if ((cfg.MasterType.Equals(mResourceManager.GetString("TAB_LCD_STATUS")) ? FieldList.Count(c => c.MasterType.Equals(mResourceManager.GetString("TAB_LCD_STATUS")))
                                                          : FieldList.Count(c => c.MasterType.Equals(cfg.MasterType) && !c.SubType.Equals(cfg.SubType))) > 0)
            {
                if (cfg.ControlType != ConfigControlType.Bitmap || cfg.DataType != ConfigDataType.Char)
                {
                    if (!ConfigGeneralMethods.SacSwitchParams.Exists(c => c.Id == cfg.Id))
                    {
                        // The group box name is the master type and the subtype, each with
                        // pattern's matches removed, joined by "_".
                        string groupBoxName = pattern.Replace(cfg.MasterType, "") + "_" + pattern.Replace(cfg.SubType, "");
                        if ((GetSinglePanel(cfg.MasterType).FindName(groupBoxName) is GroupBox grpbox))
                        {
                            string key = string.Format(mResourceManager.GetString("WRAP_INITIAL"), pattern.Replace(cfg.MasterType, "") + "_" + pattern.Replace(cfg.SubType, ""));
                            panel = GetGroupPanel(cfg.MasterType, grpbox.Name, key);
                        }
                        // Returns here even when no group box was found, so the caller receives
                        // null rather than the multi panel.
                        return panel;
                    }
                }
            }

            // The multi-panel key adds the display group to the master type and subtype, formatted
            // through the WRAP_INITIAL resource.
            string multiKey = string.Format(mResourceManager.GetString("WRAP_INITIAL"), pattern.Replace(cfg.MasterType, "") + "_" + pattern.Replace(cfg.SubType, "") + "_" + pattern.Replace(cfg.DisplayGroup, ""));
            return GetMultiPanel(cfg.MasterType, multiKey);
        }

        /// <summary>
        /// Puts the two PTX-off text boxes into a fixed zero state: their RangeValidator rules are
        /// removed, both fields and tooltips are set to "0", and both boxes become read-only. It
        /// then unchecks and disables every enabled PTX relay checkbox that has a matching checkbox
        /// for field 590.
        /// </summary>
        private void SetPtxOffControls(TextBox txBoxSwitch, TextBox txBoxSwitchTime, ConfigFieldsItem cfgSwitch, ConfigFieldsItem cfgSwTime)
        {
            Binding bindingSwitch = BindingOperations.GetBinding(txBoxSwitch, TextBox.TextProperty);
            Binding bindingSwitchTime = BindingOperations.GetBinding(txBoxSwitchTime, TextBox.TextProperty);
            // The loop runs backwards so RemoveAt does not shift rules that have not been visited
            // yet.
            for (int i = bindingSwitch.ValidationRules.Count - 1; i >= 0; i--)
            {
                // Rules are matched by type name, so a rule type with a different name is kept.
                if (bindingSwitch.ValidationRules[i].GetType().Name.Equals(new RangeValidator().GetType().Name))
                {
                    bindingSwitch.ValidationRules.RemoveAt(i);
                }
                // This runs inside the loop, so the value is zeroed only when the binding has at
                // least one validation rule.
                txBoxSwitch.ToolTip = cfgSwitch.Value = "0";
                txBoxSwitch.IsReadOnly = true;
            }
            for (int i = bindingSwitchTime.ValidationRules.Count - 1; i >= 0; i--)
            {
                if (bindingSwitchTime.ValidationRules[i].GetType().Name.Equals(new RangeValidator().GetType().Name))
                {
                    bindingSwitchTime.ValidationRules.RemoveAt(i);
                }
                txBoxSwitchTime.IsEnabled = true;
                txBoxSwitchTime.ToolTip = cfgSwTime.Value = "0";
                txBoxSwitchTime.IsReadOnly = true;
            }

            // First throws InvalidOperationException when field 590 is absent from FieldList.
            var cfgDefaultSwitch = FieldList.First(c => c.Id == 590);
            string ctrlString1 = mResourceManager.GetString("CTRL_CB_KEY") + PTX_ID;
            string ctrlString2 = mResourceManager.GetString("CTRL_CB_KEY") + 590;
            WrapPanel childPanel = GetChildPanel(cfgDefaultSwitch);

            if (childPanel != null)
            {
                // The checkboxes are named prefix + id + "_" + i, with i running from 1 to the
                // display length of field 590. Both the PTX checkbox and the 590 checkbox must
                // exist, and the PTX one must be enabled.
                for (int i = 1; i <= cfgDefaultSwitch.DisplayLength; i++)
                {
                    if (childPanel.FindName(ctrlString1 + "_" + i) is CheckBox chkBox && childPanel.FindName(ctrlString2 + "_" + i) is CheckBox && chkBox.IsEnabled)
                    {
                        chkBox.IsChecked = false;
                        SwitchRelayPress(chkBox, false, false);
                        chkBox.IsEnabled = false;
                    }
                }
            }

            // Setting the edited binding again creates a new binding expression, so the changed
            // rule list takes effect.
            BindingOperations.SetBinding(txBoxSwitch, TextBox.TextProperty, bindingSwitch);
            BindingOperations.SetBinding(txBoxSwitchTime, TextBox.TextProperty, bindingSwitchTime);
        }

        /// <summary>
        /// For each numeric sub-item of the battery telegram, adjusts the range from legacy. A BYTE
        /// item becomes 1..4 when legacy is true and 0..ROW_TXT_MARGIN when false; a BIT item
        /// becomes 1..8 or 0..7. A null legacy leaves both unchanged. Each existing
        /// TelegramRangeValidator is then replaced by one carrying the current range.
        /// </summary>
        private void SetBatteryTelegramRange(ConfigFieldsItem cfgBatteryTel, bool? legacy)
        {
            try
            {
                string key = string.Format(mResourceManager.GetString("WRAP_INITIAL"), pattern.Replace(cfgBatteryTel.MasterType, "") + "_"
                    + pattern.Replace(cfgBatteryTel.SubType, "") + "_" + pattern.Replace(cfgBatteryTel.DisplayGroup, ""));
                WrapPanel panel = GetMultiPanel(cfgBatteryTel.MasterType, key);
                if (panel != null)
                {
                    // offset is 1-based and advances for every sub-item, numeric or not, so the
                    // text box suffix tracks the sub-item's position in SubConfig.
                    int offset = 1;
                    foreach (ConfigFieldsItem subItem in cfgBatteryTel.SubConfig)
                    {
                        if (subItem.ControlType == ConfigControlType.Numeric)
                        {
                            if (subItem.Name.EndsWith(mResourceManager.GetString("BYTE")))
                            {
                                if (legacy.HasValue)
                                {
                                    subItem.MinValue = (legacy == true) ? 1 : 0;
                                    subItem.MaxValue = (legacy == true) ? 4 : ROW_TXT_MARGIN;
                                }
                            }
                            else if (subItem.Name.EndsWith(mResourceManager.GetString("BIT")))
                            {
                                if (legacy.HasValue)
                                {
                                    subItem.MinValue = (legacy == true) ? 1 : 0;
                                    subItem.MaxValue = (legacy == true) ? 8 : 7;
                                }
                            }

                            string controlId = mResourceManager.GetString("CTRL_VALUE") + cfgBatteryTel.Id + "_" + offset;
                            TextBox txBox = GeneralMethods.FindChild<TextBox>(panel, controlId);
                            if (txBox != null)
                            {
                                Binding binding = BindingOperations.GetBinding(txBox, TextBox.TextProperty);
                                for (int i = binding.ValidationRules.Count - 1; i >= 0; i--)
                                {
                                    // Only an existing TelegramRangeValidator is replaced. Without
                                    // one, no rule is added and the tooltip is unchanged. The new
                                    // rule is appended at the end, which the downward loop never
                                    // revisits.
                                    if (binding.ValidationRules[i].GetType().Name.Equals(new TelegramRangeValidator().GetType().Name))
                                    {
                                        binding.ValidationRules.RemoveAt(i);
                                        txBox.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), subItem.MinValue, subItem.MaxValue);
                                        TelegramRangeValidator validator = new TelegramRangeValidator
                                        {
                                            ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), subItem.MinValue, subItem.MaxValue),
                                            MinValue = subItem.MinValue.ToString(),
                                            MaxValue = subItem.MaxValue.ToString()
                                        };
                                        binding.ValidationRules.Add(validator);
                                    }
                                }
                                BindingOperations.SetBinding(txBox, TextBox.TextProperty, binding);
                            }
                        }
                        offset++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the exception message and leave any earlier changes in
                // place.
                mConfigurationPlugin.Result(EnumLogLevel.Error, ex.Message, ex, false);
            }
        }

        /// <summary>
        /// Walks the child-sequence entry for this telegram's Id and skips the STOP_SWITCH_ID
        /// sub-table. For every item whose name ends in a byte or bit suffix, it recomputes the
        /// range and rebuilds the range validators of the matching text box. Nothing happens when
        /// the panel is null or the Id has no entry.
        /// </summary>
        private void SetTelegramRange(ConfigFieldsItem cfgTel, bool? legacy, bool? operationMode)
        {
            WrapPanel panel = GetSinglePanel(cfgTel.MasterType);
            if (panel != null && ConfigGeneralMethods.ConfigParamChildSequence.Any(c => c.Key == cfgTel.Id))
            {
                KeyValuePair<uint, Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>> configList =
                    ConfigGeneralMethods.ConfigParamChildSequence.First(c => c.Key == cfgTel.Id);
                foreach (KeyValuePair<uint, Dictionary<uint, List<ConfigFieldsItem>>> dicSubTel in configList.Value)
                {
                    if (dicSubTel.Key != STOP_SWITCH_ID)
                    {
                        foreach (KeyValuePair<uint, List<ConfigFieldsItem>> dicParamList in dicSubTel.Value)
                        {
                            if (dicParamList.Value != null)
                            {
                                foreach (ConfigFieldsItem subItem in dicParamList.Value)
                                {
                                    if (subItem.Name.EndsWith(mResourceManager.GetString("BYTE")) || subItem.Name.EndsWith(mResourceManager.GetString("STR_BYTE2")))
                                    {
                                        if (legacy.HasValue)
                                        {
                                            subItem.MinValue = (legacy == true) ? 1 : 0;
                                            subItem.MaxValue = (legacy == true) ? 4 : ROW_TXT_MARGIN;
                                        }
                                        else
                                        {
                                            // With legacy null, the byte range depends on
                                            // operationMode: null gives 0..11, true gives 6..13,
                                            // and false gives 6..17. Bit items with legacy null
                                            // keep their range but still have their validators
                                            // rebuilt below.
                                            subItem.MinValue = operationMode == null ? 0 : 6;
                                            subItem.MaxValue = operationMode == null ? 11 : ((operationMode == true) ? 13 : 17);
                                        }
                                    }
                                    else if (subItem.Name.EndsWith(mResourceManager.GetString("BIT")) || subItem.Name.EndsWith(mResourceManager.GetString("STR_BIT2")))
                                    {
                                        if (legacy.HasValue)
                                        {
                                            subItem.MinValue = (legacy == true) ? 1 : 0;
                                            subItem.MaxValue = (legacy == true) ? 8 : 7;
                                        }
                                    }
                                    else
                                    {
                                        // Items without a byte or bit suffix are skipped entirely,
                                        // so their text boxes keep their rules.
                                        continue;
                                    }

                                    // Entries under key 0 have no text box lookup, so only their
                                    // stored range changes.
                                    if (dicParamList.Key != 0)
                                    {
                                        // The control name is the item name cut before any '(',
                                        // followed by the key, the master type and the telegram
                                        // Id, joined by "_" and with pattern's matches removed.
                                        // For example, name "N(x)", key 2, master "M" and Id 5
                                        // give "N_2_M_5" when pattern removes nothing from them.
                                        string controlId = ((subItem.Name.Contains('(') ? pattern.Replace(subItem.Name.Remove(subItem.Name.IndexOf('(')), "") : pattern.Replace(subItem.Name, "")) + "_" + dicParamList.Key) + "_" +
                                            pattern.Replace(cfgTel.MasterType, "") + "_" + cfgTel.Id;
                                        TextBox txBox = GeneralMethods.FindChild<TextBox>(panel, controlId);
                                        if (txBox != null)
                                        {
                                            Binding binding = BindingOperations.GetBinding(txBox, TextBox.TextProperty);
                                            // Each recognized rule (telegram, switch or plain
                                            // range) is replaced by a new rule of the same type
                                            // with the updated range. Because the loop runs
                                            // downward, the tooltip ends up reflecting the
                                            // recognized rule at the lowest index.
                                            for (int i = binding.ValidationRules.Count - 1; i >= 0; i--)
                                            {
                                                string ruleName = binding.ValidationRules[i].GetType().Name;
                                                if (ruleName.Equals(new TelegramRangeValidator().GetType().Name))
                                                {
                                                    binding.ValidationRules.RemoveAt(i);
                                                    txBox.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), subItem.MinValue, subItem.MaxValue);
                                                    TelegramRangeValidator telegramValidator = new TelegramRangeValidator
                                                    {
                                                        ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), subItem.MinValue, subItem.MaxValue),
                                                        MinValue = subItem.MinValue.ToString(),
                                                        MaxValue = subItem.MaxValue.ToString()
                                                    };
                                                    binding.ValidationRules.Add(telegramValidator);
                                                }
                                                else if (ruleName.Equals(new SwitchRangeValidator().GetType().Name))
                                                {
                                                    binding.ValidationRules.RemoveAt(i);
                                                    // Switch rules use the TT_OUT2_BYTE_RANGE text for
                                                    // both the tooltip and the error message, unlike the
                                                    // other two rule types.
                                                    txBox.ToolTip = string.Format(mResourceManager.GetString("TT_OUT2_BYTE_RANGE"), subItem.MinValue, subItem.MaxValue);
                                                    SwitchRangeValidator switchValidator = new SwitchRangeValidator
                                                    {
                                                        ErrorMessage = string.Format(mResourceManager.GetString("TT_OUT2_BYTE_RANGE"), subItem.MinValue, subItem.MaxValue),
                                                        MinValue = subItem.MinValue.ToString(),
                                                        MaxValue = subItem.MaxValue.ToString()
                                                    };
                                                    binding.ValidationRules.Add(switchValidator);
                                                }
                                                else if (ruleName.Equals(new RangeValidator().GetType().Name))
                                                {
                                                    binding.ValidationRules.RemoveAt(i);
                                                    txBox.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), subItem.MinValue, subItem.MaxValue);
                                                    RangeValidator rangeValidator = new RangeValidator
                                                    {
                                                        ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), subItem.MinValue, subItem.MaxValue),
                                                        MinValue = subItem.MinValue.ToString(),
                                                        MaxValue = subItem.MaxValue.ToString()
                                                    };
                                                    binding.ValidationRules.Add(rangeValidator);
                                                }
                                            }
                                            // Setting the binding again makes the rebuilt rules
                                            // take effect on this text box.
                                            BindingOperations.SetBinding(txBox, TextBox.TextProperty, binding);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion Private Methods
    }
}
