/*
 * Builds or refreshes the row of configuration controls for one switch id inside a WrapPanel,
 * using the child sequence that ConfigGeneralMethods holds for the given configuration item. For
 * each child group it accepts, it makes sure the group has a parameter list for this id by copying
 * the template stored under key 0. It then walks that list and either reuses a control found by
 * its composed name or creates, binds, validates, adds and registers a TextBox, CheckBox,
 * ToggleButton or ComboBox. Every control it creates is bound two-way to the Value of its
 * ConfigFieldsItem, so user edits land back in the shared sequence dictionaries. After the
 * controls, the telegram field's range may be recomputed through SetTelegramRange. For item 590 in
 * latch-right mode, an extended sequence under key 592 adds further combo and text controls in the
 * same way.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Shapes;
using System.ComponentModel;
using System.Windows.Data;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel.Design;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.ErrorProvider;
using Ralsanix.Common;
using Ralsanix.PluginLoader;
using ObjectsComparer;
using System.Text;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature, Ralsanix.PluginLoader.IFeature
    {
        /// <summary>
        /// Adds, or re-shows, the controls for switch `id` in the panel chosen by cfg.MasterType.
        /// cfg.Id picks the child sequence and is part of every control name. childId limits which
        /// group is used for item 590 and marks the stop-switch row. rMarginReq forces right
        /// padding on the last control of a row. telValues gives default byte/bit values for child
        /// 600. visibility is applied to reused controls and to most new ones.
        /// </summary>
        private void AddSequenceToPanel(ConfigFieldsItem cfg, uint childId, uint id, bool rMarginReq, Dictionary<string, string> telValues, Visibility visibility = Visibility.Visible)
        {
            // Nothing at all is added when no child sequence is registered under cfg.Id. The First
            // lookup further down relies on this check.
            if (ConfigGeneralMethods.ConfigParamChildSequence.Any(c => c.Key == cfg.Id))
            {
                // Latch-right mode needs the hoist crane control device type, plus either no
                // connected device or latch LED support. It suppresses row padding unless
                // rMarginReq is set, and it enables the extended section for item 590.
                bool isSelectedLatchRightMode = GeneralMethods.DeviceType == ConfigDeviceType.HoistCraneControl && (mDevice == null || supportLatch_Led);
                // All FindChild lookups and RegisterName calls below use this panel, so controls
                // for the same master type share one name scope.
                WrapPanel panel = GetSinglePanel(cfg.MasterType);
                // The label name joins the stripped switch-id caption, the id and the stripped
                // master type with underscores. For example, if stripping leaves "SwitchID" and
                // "Hoist", id 3 gives "SwitchID_3_Hoist".
                string id_name_suffix = $"{pattern.Replace(mResourceManager.GetString("LBL_SWITCH_ID"), "")}_{id}_{pattern.Replace(cfg.MasterType, "")}";
                // A label found under that name means the row was built before, so only its
                // visibility changes.
                TextBlock stkName = GeneralMethods.FindChild<TextBlock>(panel, id_name_suffix);
                if (stkName != null)
                {
                    stkName.Visibility = visibility;
                }
                else
                {
                    // A new label shows the stop-switch caption for STOP_SWITCH_ID and the plain
                    // id number otherwise.
                    stkName = new TextBlock()
                    {
                        Name = id_name_suffix,
                        Text = childId == STOP_SWITCH_ID ? mResourceManager.GetString("LBL_STOP_SWITCH") : $"{id}",
                        Height = 22,
                        FontSize = 13
                    };
                    stkName.Margin = new Thickness(30, 5, 0, 5);
                    stkName.Width = 120;
                    // The label is registered under the same name it was searched by, so the next
                    // call for this id finds it.
                    panel.Children.Add(stkName);
                    panel.RegisterName(stkName.Name, stkName);
                    // Only the stop-switch label takes the requested visibility at creation; other
                    // new labels keep the default Visible.
                    if (childId == STOP_SWITCH_ID)
                        stkName.Visibility = visibility;
                }
                // Marks that the extra repeat slot for item 580 has been used. It is reset when
                // group 610 comes round, so that group can take the slot again.
                bool switchLabelDone = false;
                // Maps each child group key to a dictionary from switch id to parameter list. Key
                // 0 in the inner dictionary holds the template.
                var childSequence = ConfigGeneralMethods.ConfigParamChildSequence.First(c => c.Key == cfg.Id).Value;
                foreach (KeyValuePair<uint, Dictionary<uint, List<ConfigFieldsItem>>> childList in childSequence)
                {
                    // The && binds tighter than the ||. Any item other than 590 processes every
                    // group. Item 590 processes only the group equal to childId, plus group 610
                    // when a CANopen or J1939 MCU sub-device is included.
                    if (cfg.Id != 590 || cfg.Id == 590 && (childList.Key == childId || ((GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.None) || GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.None)) && childList.Key == 610)))
                    {
                        if (childList.Key == 610)
                        {
                            switchLabelDone = false;
                        }
                        // The first call for a new id creates its parameter list by copying the
                        // template field by field. Each switch id then edits its own
                        // ConfigFieldsItem objects instead of the template's. Properties not
                        // listed in the initializer start at their defaults.
                        if (!childList.Value.Keys.Contains(id))
                        {
                            List<ConfigFieldsItem> paramList = new List<ConfigFieldsItem>();
                            // The group must contain a template under key 0; First throws
                            // InvalidOperationException when it is missing.
                            var paramFieldList = childList.Value.First(c => c.Key == 0);
                            foreach (var param in paramFieldList.Value)
                            {
                                paramList.Add(new ConfigFieldsItem { PairKey = param.PairKey, Id = param.Id, DataType = param.DataType, ControlType = param.ControlType, Length = param.Length, DisplayLength = param.DisplayLength, MinValue = param.MinValue, MaxValue = param.MaxValue, MinLength = param.MinLength, MaxLength = param.MaxLength, Name = param.Name, Value = param.Value, Options = param.Options });
                            }
                            // This writes into the dictionary held by ConfigGeneralMethods, so the
                            // new id stays in the shared sequence for later calls and for other
                            // readers of it.
                            childList.Value.Add(id, paramList);
                        }
                        // Every entry is enumerated, but only the one keyed by this id is
                        // rendered.
                        foreach (KeyValuePair<uint, List<ConfigFieldsItem>> teleId in childList.Value)
                        {
                            if (teleId.Key == id)
                            {
                                // rightMargin starts at 0 and becomes 70 once a TEXT_LABEL box is
                                // placed. repeatCount counts down per parameter, so the value 1
                                // marks the last control of the row.
                                int rightMargin = 0, repeatCount = teleId.Value.Count;
                                // Shared across the combos of one switch, so a latched
                                // selection enables the combos that follow it.
                                bool enableLatchedtime = false;
                                // One extra count is added for item 580 until the slot is used,
                                // and always for crane beam motor groups 590 and 601. repeatCount
                                // then never reaches 1 inside the loop, so no control gets
                                // padding. Example: three parameters start at 4 and the loop sees
                                // 4, 3, 2.
                                if (!switchLabelDone && cfg.Id == 580
                                    || (GeneralMethods.DeviceType == ConfigDeviceType.CraneBeamMotor && (childList.Key == 590 || childList.Key == 601)))
                                {
                                    repeatCount += 1;
                                    switchLabelDone = true;
                                }
                                foreach (ConfigFieldsItem param in teleId.Value)
                                {
                                    // The right margin for text boxes and toggles. It stays 0
                                    // except on the last control of the row.
                                    int textAddWidth = 0;
                                    if (repeatCount == 1)
                                    {
                                        // Padding is applied when the caller asks for it or when
                                        // latch-right mode is off.
                                        if (rMarginReq || !isSelectedLatchRightMode)
                                        {
                                            // Group 610 pads by CONFIG_SET_MAX and group 602 by
                                            // 320. Any other group fills the rest of the row.
                                            // Example: two text boxes and one check box after a
                                            // label give ROW_WIDTH - 2*CONFIG_SET_MAX -
                                            // ROW_CHK_WIDTH - 70.
                                            textAddWidth = childList.Key == 610 ? CONFIG_SET_MAX : childList.Key == 602 ? 320 : (ROW_WIDTH - (CONFIG_SET_MAX * teleId.Value.Count(c => c.ControlType == ConfigControlType.TextBox)) - (ROW_CHK_WIDTH * teleId.Value.Count(c => c.ControlType == ConfigControlType.CheckBox)) - rightMargin);
                                        }
                                    }
                                    if (param.ControlType == ConfigControlType.TextBox)
                                    {
                                        // The name is the parameter name cut before its first '('
                                        // and stripped by pattern, then the id, the stripped
                                        // master type and cfg.Id. A name like "Delay(ms)"
                                        // contributes only the stripped form of "Delay".
                                        string txtBox_Name = $"{(param.Name.Contains('(') ? pattern.Replace(param.Name.Remove(param.Name.IndexOf('(')), "") : pattern.Replace(param.Name, ""))}_{id}_{pattern.Replace(cfg.MasterType, "")}_{cfg.Id}";
                                        // An existing box means this id's row was built before;
                                        // only visibility is adjusted, and no new bindings or
                                        // rules are added.
                                        TextBox txtBox = GeneralMethods.FindChild<TextBox>(panel, txtBox_Name);
                                        if (txtBox != null)
                                        {
                                            // On a crane beam motor, groups in the MCU non-config
                                            // relay list stay hidden, including their row label,
                                            // whatever visibility is passed.
                                            if ((GeneralMethods.DeviceType == ConfigDeviceType.CraneBeamMotor && ConfigGeneralMethods.Mcu_NonConfig_RelayList.Contains(childList.Key)))
                                            {
                                                stkName.Visibility = Visibility.Collapsed;
                                                txtBox.Visibility = Visibility.Collapsed;
                                            }
                                            else
                                            {
                                                txtBox.Visibility = visibility;
                                            }
                                        }
                                        else
                                        {
                                            // The default is LostFocus; the telegram path below
                                            // switches it to PropertyChanged before the binding is
                                            // applied.
                                            Binding myBinding = new Binding()
                                            {
                                                Path = new PropertyPath("Value"),
                                                Source = param,
                                                Mode = BindingMode.TwoWay,
                                                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                                            };
                                            txtBox = new TextBox()
                                            {
                                                Name = txtBox_Name,
                                                Height = 22,
                                                FontSize = 13,
                                                TextAlignment = TextAlignment.Center
                                            };
                                            // Both limits at zero on a number means no range was
                                            // given. The maximum becomes the largest unsigned
                                            // value that fits DisplayLength bytes. Example:
                                            // DisplayLength 1 gives 255, and 2 gives 65535.
                                            if (param.DataType == ConfigDataType.Number && param.MinValue == 0 && param.MaxValue == 0)
                                            {
                                                param.MinValue = 0;
                                                param.MaxValue = (long)(uint)(Math.Pow(2, 8 * param.DisplayLength) - 1);
                                            }
                                            // For item 543, an OUT2 parameter holding BIT_BYTE_FF
                                            // is cleared, so the box starts empty instead of
                                            // showing that value.
                                            if(!string.IsNullOrEmpty(param.Value) && cfg.Id == 543 && param.Name.StartsWith(mResourceManager.GetString("STR_OUT2")) && param.Value.Equals(BIT_BYTE_FF))
                                            {
                                                param.Value = string.Empty;
                                            }
                                            // A blank stop-switch parameter at id 0 defaults to
                                            // "2" if its name ends in the BYTE text and to "1" if
                                            // it ends in the BIT text. Any other name stays
                                            // unchanged.
                                            if (childId == STOP_SWITCH_ID && id == 0 && string.IsNullOrEmpty(param.Value))
                                            {
                                                param.Value = param.Name.EndsWith(mResourceManager.GetString("BYTE")) ? "2" : param.Name.EndsWith(mResourceManager.GetString("BIT")) ? "1" : param.Value;
                                            }
                                            else if (childId == 600 && string.IsNullOrEmpty(param.Value) && telValues != null)
                                            {
                                                // For child 600, a blank value is filled from
                                                // telValues when the parameter name equals the BYTE
                                                // or BIT resource text exactly and that key is
                                                // present. Otherwise the value is left as it is.
                                                param.Value = param.Name.Equals(mResourceManager.GetString("BYTE")) && telValues.ContainsKey(mResourceManager.GetString("BYTE")) ? telValues[mResourceManager.GetString("BYTE")]
                                                    : param.Name.Equals(mResourceManager.GetString("BIT")) && telValues.ContainsKey(mResourceManager.GetString("BIT")) ? telValues[mResourceManager.GetString("BIT")]
                                                    : param.Value;
                                            }
                                            // The text is seeded before the binding exists. The
                                            // binding attached later reads from param.Value, which
                                            // has just been settled above.
                                            txtBox.Text = param.Value;
                                            // No required rule is added for item 543's OUT2
                                            // parameters or for item 580/590 names ending in BIT2
                                            // or BYTE2, so those boxes accept empty input.
                                            // TEXT_LABEL boxes are excluded as well.
                                            if ((cfg.Id != 543 || !param.Name.StartsWith(mResourceManager.GetString("STR_OUT2")))
                                                && (!(cfg.Id == 590 || cfg.Id == 580) || (!param.Name.EndsWith(mResourceManager.GetString("STR_BIT2")) && !param.Name.EndsWith(mResourceManager.GetString("STR_BYTE2")))))
                                            {
                                                if (!param.Name.Equals(mResourceManager.GetString("TEXT_LABEL")))
                                                {
                                                    RequiredValidationRule requiredValidationRule = new RequiredValidationRule();
                                                    requiredValidationRule.ErrorMessage = mResourceManager.GetString("ERRMSG_EMPTY_VALUE");
                                                    myBinding.ValidationRules.Add(requiredValidationRule);
                                                }
                                            }

                                            //RelayList of MCU
                                            bool enableRange = false;
                                            // Once the telegram path has handled a box, the
                                            // generic range and numeric rules below are skipped
                                            // for it.
                                            bool telegramHandled = false;
                                            //Telegram
                                            if (childSequence.Values != null && childSequence.Values.Count == 3 && childList.Key != 610)
                                            {
                                                if (cfg.Id == 590 || cfg.Id == 580)
                                                {
                                                    if (!param.Name.Equals(mResourceManager.GetString("TEXT_LABEL")))
                                                    {
                                                        // PropertyChanged makes the telegram rules validate
                                                        // on every keystroke instead of when focus leaves.
                                                        myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                                                        txtBox.LostFocus += new RoutedEventHandler(TextChild_LostFocus);
                                                        TelegramValidationRule telegramValidationRule = new TelegramValidationRule();
                                                        telegramValidationRule.ErrorMessage = mResourceManager.GetString("TT_PARAM_FORMAT");
                                                        myBinding.ValidationRules.Add(telegramValidationRule);
                                                        // The tooltip and the range validator show the same
                                                        // formatted range text. Both use the limits as they
                                                        // stand after the defaulting above.
                                                        txtBox.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), param.MinValue, param.MaxValue);

                                                        TelegramRangeValidator telegramRangeValidator = new TelegramRangeValidator();
                                                        telegramRangeValidator.ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), param.MinValue, param.MaxValue);
                                                        telegramRangeValidator.MinValue = param.MinValue.ToString();
                                                        telegramRangeValidator.MaxValue = param.MaxValue.ToString();
                                                        myBinding.ValidationRules.Add(telegramRangeValidator);
                                                        // These are the same input and paste hooks that the
                                                        // BIT/BYTE range boxes attach further down.
                                                        txtBox.PreviewTextInput += new TextCompositionEventHandler(TextChild_PreviewTextInput);
                                                        DataObject.AddPastingHandler(txtBox, new DataObjectPastingEventHandler(TextChild_Pasting));
                                                    }
                                                    //Non Config Params
                                                    if (GeneralMethods.DeviceType == ConfigDeviceType.CraneBeamMotor && ConfigGeneralMethods.Mcu_NonConfig_RelayList.Contains(childList.Key))
                                                    {
                                                        enableRange = true;
                                                        stkName.Visibility = Visibility.Collapsed;
                                                        txtBox.Visibility = Visibility.Collapsed;
                                                    }
                                                    // Set for items 580 and 590 even for a TEXT_LABEL
                                                    // box, so such a label gets no generic range or
                                                    // numeric rule either.
                                                    telegramHandled = true;
                                                }
                                            }
                                            // This generic path runs for boxes the telegram path
                                            // did not handle, as long as the child sequence has
                                            // any groups.
                                            if (!telegramHandled && childSequence.Values != null && childSequence.Values.Count > 0)
                                            {
                                                // Range rules are added only when MaxValue is
                                                // non-zero. A Number field that arrived with both
                                                // limits at zero already got a display-length
                                                // maximum above.
                                                if (param.MaxValue != 0)
                                                {
                                                    // This is the BIT variant: an item 543 name starting
                                                    // with OUT2_BIT, or an item 580/590 name ending in
                                                    // BIT2.
                                                    if ((cfg.Id == 543 && param.Name.StartsWith(mResourceManager.GetString("STR_OUT2_BIT")))
                                                        || ((cfg.Id == 590 || cfg.Id == 580) && param.Name.EndsWith(mResourceManager.GetString("STR_BIT2"))))
                                                    {
                                                        // Names ending in BIT2 never meet this condition, so
                                                        // only item 543's OUT2_BIT boxes can be disabled
                                                        // here. That happens when a device is connected, it
                                                        // is not the hoist crane MCU, and A+B time is
                                                        // unsupported.
                                                        if (mDevice != null && GeneralMethods.DeviceType != ConfigDeviceType.HoistCraneControlMcu && !supportAplusb_Time && !param.Name.EndsWith(mResourceManager.GetString("STR_BIT2")))
                                                        {
                                                            // A disabled box also gets no numeric rule later,
                                                            // because that step checks IsEnabled.
                                                            txtBox.IsEnabled = false;
                                                        }
                                                        else if (!param.Name.Equals(mResourceManager.GetString("TEXT_LABEL")))
                                                        {
                                                            txtBox.ToolTip = string.Format(mResourceManager.GetString("TT_OUT2_BIT_RANGE"), param.MinValue, param.MaxValue);
                                                            SwitchRangeValidator switchRangeValidator = new SwitchRangeValidator();
                                                            switchRangeValidator.ErrorMessage = string.Format(mResourceManager.GetString("TT_OUT2_BIT_RANGE"), param.MinValue, param.MaxValue);
                                                            switchRangeValidator.MinValue = param.MinValue.ToString();
                                                            switchRangeValidator.MaxValue = param.MaxValue.ToString();
                                                            myBinding.ValidationRules.Add(switchRangeValidator);
                                                            txtBox.PreviewTextInput += new TextCompositionEventHandler(TextChild_PreviewTextInput);
                                                            DataObject.AddPastingHandler(txtBox, new DataObjectPastingEventHandler(TextChild_Pasting));
                                                        }
                                                    }
                                                    else if (cfg.Id == 543 && param.Name.StartsWith(mResourceManager.GetString("STR_OUT2_BYTE"))
                                                        || ((cfg.Id == 590 || cfg.Id == 580) && param.Name.EndsWith(mResourceManager.GetString("STR_BYTE2"))))
                                                    {
                                                        // Same rule as the BIT branch: only the OUT2_BYTE
                                                        // boxes of item 543 can be disabled, while
                                                        // BYTE2-suffixed names always get the range rule.
                                                        if (mDevice != null && GeneralMethods.DeviceType != ConfigDeviceType.HoistCraneControlMcu && !supportAplusb_Time && !param.Name.EndsWith(mResourceManager.GetString("STR_BYTE2")))
                                                        {
                                                            txtBox.IsEnabled = false;
                                                        }
                                                        else if (!param.Name.Equals(mResourceManager.GetString("TEXT_LABEL")))
                                                        {
                                                            txtBox.ToolTip = string.Format(mResourceManager.GetString("TT_OUT2_BYTE_RANGE"), param.MinValue, param.MaxValue);
                                                            SwitchRangeValidator switchRangeValidator = new SwitchRangeValidator();
                                                            switchRangeValidator.ErrorMessage = string.Format(mResourceManager.GetString("TT_OUT2_BYTE_RANGE"), param.MinValue, param.MaxValue);
                                                            switchRangeValidator.MinValue = param.MinValue.ToString();
                                                            switchRangeValidator.MaxValue = param.MaxValue.ToString();
                                                            myBinding.ValidationRules.Add(switchRangeValidator);
                                                            txtBox.PreviewTextInput += new TextCompositionEventHandler(TextChild_PreviewTextInput);
                                                            DataObject.AddPastingHandler(txtBox, new DataObjectPastingEventHandler(TextChild_Pasting));
                                                        }
                                                    }
                                                    else if (childList.Key == 542 && param.Name.Equals(mResourceManager.GetString("TEXT_DELAY")))
                                                    {
                                                        // The delay parameter of group 542 uses
                                                        // RangeZeroValidator and its own tooltip text in
                                                        // place of the plain range rule.
                                                        txtBox.ToolTip = string.Format(mResourceManager.GetString("PARAM_ZERO_RANGE"), param.MinValue, param.MaxValue);
                                                        RangeZeroValidator rangeZeroValidator = new RangeZeroValidator();
                                                        rangeZeroValidator.ErrorMessage = string.Format(mResourceManager.GetString("PARAM_ZERO_RANGE"), param.MinValue, param.MaxValue);
                                                        rangeZeroValidator.MinValue = param.MinValue.ToString();
                                                        rangeZeroValidator.MaxValue = param.MaxValue.ToString();
                                                        myBinding.ValidationRules.Add(rangeZeroValidator);
                                                    }
                                                    else if (!param.Name.Equals(mResourceManager.GetString("TEXT_LABEL")))
                                                    {
                                                        // Any other non-label box with a non-zero maximum
                                                        // gets the plain range rule, with a matching
                                                        // tooltip.
                                                        txtBox.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), param.MinValue, param.MaxValue);
                                                        RangeValidator rangeValidator = new RangeValidator();
                                                        rangeValidator.ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), param.MinValue, param.MaxValue);
                                                        rangeValidator.MinValue = param.MinValue.ToString();
                                                        rangeValidator.MaxValue = param.MaxValue.ToString();
                                                        myBinding.ValidationRules.Add(rangeValidator);
                                                    }
                                                    //Non Config Params
                                                    if (GeneralMethods.DeviceType == ConfigDeviceType.CraneBeamMotor && ConfigGeneralMethods.Mcu_NonConfig_RelayList.Contains(childList.Key))
                                                    {
                                                        enableRange = true;
                                                        stkName.Visibility = Visibility.Collapsed;
                                                        txtBox.Visibility = Visibility.Collapsed;
                                                    }
                                                }

                                                // The numeric rule applies to enabled, non-label
                                                // boxes outside the OUT2, BIT2 and BYTE2 exceptions.
                                                // It is added even when MaxValue is zero and no
                                                // range rule was set.
                                                if (txtBox.IsEnabled && !param.Name.Equals(mResourceManager.GetString("TEXT_LABEL")))
                                                {
                                                    if ((cfg.Id != 543 || !param.Name.StartsWith(mResourceManager.GetString("STR_OUT2")))
                                                        && (!(cfg.Id == 590 || cfg.Id == 580) || (!param.Name.EndsWith(mResourceManager.GetString("STR_BIT2")) && !param.Name.EndsWith(mResourceManager.GetString("STR_BYTE2")))))
                                                    {
                                                        NumericValidationRule numericValidationRule = new NumericValidationRule();
                                                        numericValidationRule.ErrorMessage = mResourceManager.GetString("ERRMSG_NUMERIC_VALUE");
                                                        myBinding.ValidationRules.Add(numericValidationRule);
                                                    }
                                                }
                                            }
                                            // The binding is applied only after every validation
                                            // rule and the trigger are set. WPF does not allow a
                                            // binding to be changed once it is in use.
                                            txtBox.SetBinding(TextBox.TextProperty, myBinding);

                                            // Label boxes are wider, and they set rightMargin to
                                            // 70 so the padding of a later last control leaves
                                            // room for them.
                                            if (param.Name.Equals(mResourceManager.GetString("TEXT_LABEL")))
                                            {
                                                rightMargin = 70;
                                                txtBox.Width = 180;
                                                txtBox.Margin = new Thickness(10, 5, textAddWidth, 5);
                                            }
                                            else
                                            {
                                                txtBox.Width = 110;
                                                txtBox.Margin = new Thickness(10, 5, textAddWidth, 5);
                                            }
                                            panel.Children.Add(txtBox);
                                            // Registering the box under the name it was searched
                                            // by makes a second call for the same id reuse it.
                                            panel.RegisterName(txtBox.Name, txtBox);
                                            // Boxes collapsed as non-config relays stay collapsed;
                                            // all others take the requested visibility.
                                            txtBox.Visibility = enableRange ? txtBox.Visibility : visibility;
                                        }
                                    }
                                    else if (param.ControlType == ConfigControlType.CheckBox)
                                    {
                                        // Check boxes are looked up first, so a repeat call for
                                        // the same id reuses the box already registered.
                                        string checkBox_Name = $"{(param.Name.Contains('(') ? pattern.Replace(param.Name.Remove(param.Name.IndexOf('(')), "") : pattern.Replace(param.Name, ""))}_{id}_{pattern.Replace(cfg.MasterType, "")}_{cfg.Id}";
                                        CheckBox checkBox = GeneralMethods.FindChild<CheckBox>(panel, checkBox_Name);
                                        if (checkBox == null)
                                        {
                                            // A new check box is 21 wide with no side margins and
                                            // takes the ZeroOneCheckbox style. FindResource throws
                                            // if that key cannot be resolved.
                                            checkBox = new CheckBox();
                                            checkBox.Name = checkBox_Name;
                                            checkBox.Margin = new Thickness(0, 5, 0, 5);
                                            checkBox.Width = 21;
                                            checkBox.Style = FindResource("ZeroOneCheckbox") as System.Windows.Style;
                                            Binding myBinding = new Binding()
                                            {
                                                Path = new System.Windows.PropertyPath("Value"),
                                                Source = param,
                                                Mode = BindingMode.TwoWay,
                                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                            };
                                            // The binding uses PropertyChanged, so a click reaches
                                            // param.Value at once.
                                            checkBox.SetBinding(CheckBox.IsCheckedProperty, myBinding);
                                            // A value counts as checked when it is non-empty and
                                            // its lower-case form differs from BOOL_FALSE_VALUE.
                                            // An empty value counts as unchecked.
                                            checkBox.IsChecked = !string.IsNullOrEmpty(param.Value) && !param.Value.ToLower().Equals(BOOL_FALSE_VALUE);

                                            // At creation the visibility argument is not used. The
                                            // box shows only with no connected device, on the
                                            // hoist crane MCU, or when A/B/X is supported.
                                            checkBox.Visibility = mDevice == null || GeneralMethods.DeviceType == ConfigDeviceType.HoistCraneControlMcu || supportHoist_A_B_X ? Visibility.Visible : Visibility.Collapsed;
                                            panel.Children.Add(checkBox);
                                            panel.RegisterName(checkBox.Name, checkBox);
                                        }
                                        else
                                        {
                                            // A reused box follows the caller's visibility, within the same device rule.
                                            checkBox.Visibility = visibility == Visibility.Visible && (mDevice == null || GeneralMethods.DeviceType == ConfigDeviceType.HoistCraneControlMcu || supportHoist_A_B_X) ? Visibility.Visible : Visibility.Collapsed;
                                        }
                                    }
                                    else if (param.ControlType == ConfigControlType.ToggleButton)
                                    {
                                        // Toggle names follow the same rule as the text box and
                                        // combo names.
                                        string toggle_Name = base.Name = $"{(param.Name.Contains('(') ? pattern.Replace(param.Name.Remove(param.Name.IndexOf('(')), "") : pattern.Replace(param.Name, ""))}_{id}_{pattern.Replace(cfg.MasterType, "")}_{cfg.Id}";
                                        ToggleButton toggle = GeneralMethods.FindChild<ToggleButton>(panel, toggle_Name);

                                        if (toggle != null)
                                        {
                                            // Reused toggles follow the same crane beam motor
                                            // non-config relay rule as text boxes.
                                            if ((GeneralMethods.DeviceType == ConfigDeviceType.CraneBeamMotor && ConfigGeneralMethods.Mcu_NonConfig_RelayList.Contains(childList.Key)))
                                            {
                                                toggle.Visibility = Visibility.Collapsed;
                                            }
                                            else
                                            {
                                                toggle.Visibility = visibility;
                                            }
                                        }
                                        else
                                        {
                                            toggle = new ToggleButton();
                                            // This expression is the same one that produced
                                            // toggle_Name, so later lookups find the registered
                                            // toggle.
                                            toggle.Name = $"{(param.Name.Contains('(') ? pattern.Replace(param.Name.Remove(param.Name.IndexOf('(')), "") : pattern.Replace(param.Name, ""))}_{id}_{pattern.Replace(cfg.MasterType, "")}_{cfg.Id}";
                                            // Toggles take the same row-end padding as text boxes,
                                            // so a toggle at the end of a row fills the remaining
                                            // width.
                                            toggle.Margin = new Thickness(10, 5, textAddWidth, 5);
                                            toggle.Height = 22;
                                            toggle.Width = 110;
                                            toggle.Style = FindResource("ToggleButtonStyle1") as System.Windows.Style;
                                            Binding toggle_Binding = new Binding()
                                            {
                                                Path = new System.Windows.PropertyPath("Value"),
                                                Source = param,
                                                Mode = BindingMode.TwoWay,
                                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                            };
                                            toggle.SetBinding(ToggleButton.IsCheckedProperty, toggle_Binding);
                                            // Toggles use the same checked rule as check boxes: a
                                            // non-empty value that is not BOOL_FALSE_VALUE in
                                            // lower case.
                                            toggle.IsChecked = !string.IsNullOrEmpty(param.Value) && !param.Value.ToLower().Equals(BOOL_FALSE_VALUE);
                                            panel.Children.Add(toggle);
                                            panel.RegisterName(toggle.Name, toggle);
                                        }
                                    }
                                    else if (param.ControlType == ConfigControlType.ComboBox)
                                    {
                                        // Combo names use the same naming rule, so a second call
                                        // for this id finds the existing combo.
                                        string comboBox_Name = $"{(param.Name.Contains('(') ? pattern.Replace(param.Name.Remove(param.Name.IndexOf('(')), "") : pattern.Replace(param.Name, ""))}_{id}_{pattern.Replace(cfg.MasterType, "")}_{cfg.Id}";
                                        ComboBox cmbBox = GeneralMethods.FindChild<ComboBox>(panel, comboBox_Name);

                                        if (cmbBox != null)
                                        {
                                            cmbBox.Visibility = visibility;
                                        }
                                        else
                                        {
                                            // Combos have a fixed width of 132 and no padding from
                                            // textAddWidth. MaxDropDownHeight limits how tall the
                                            // open list gets.
                                            cmbBox = new ComboBox()
                                            {
                                                Name = comboBox_Name,
                                                Margin = new Thickness(10, 5, 0, 5),
                                                Width = 132,
                                                Height = 22,
                                                FontSize = 13,
                                                MaxDropDownHeight = 100
                                            };

                                            if (param.Options != null)
                                            {
                                                foreach (var option in param.Options)
                                                {
                                                    // The items are the option values, so SelectedItem
                                                    // and the bound param.Value are compared as those
                                                    // value strings.
                                                    cmbBox.Items.Add(option.Value);
                                                }
                                            }

                                            Binding combo_Binding = new Binding()
                                            {
                                                Path = new System.Windows.PropertyPath("Value"),
                                                Source = param,
                                                Mode = BindingMode.TwoWay,
                                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                            };

                                            // A blank value selects the first option's value. An
                                            // empty string is used when Options is present but has
                                            // no entries.
                                            if (string.IsNullOrEmpty(param.Value) && param.Options != null)
                                            {
                                                cmbBox.SelectedItem = param.Options.Count > 0 ? param.Options.ElementAt(0).Value : string.Empty;
                                            }
                                            else
                                            {
                                                cmbBox.SelectedItem = param.Value;
                                            }

                                            // When a selection took hold, param.Value is rewritten
                                            // to the selected item's text, so model and control
                                            // agree before the binding attaches.
                                            if (cmbBox.SelectedItem != null)
                                            {
                                                param.Value = cmbBox.SelectedItem.ToString();

                                                // For a PAIRKEY_P1 parameter whose selection is not
                                                // the first item, the first item is removed and can
                                                // no longer be chosen. Example: options A, B, C with
                                                // B selected leave B and C.
                                                if (param.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P1")) && cmbBox.SelectedIndex != 0)
                                                {
                                                    cmbBox.Items.RemoveAt(0);
                                                }
                                            }

                                            // Combos for id 0 are always disabled.
                                            if (id == 0)
                                            {
                                                cmbBox.IsEnabled = false;
                                            }
                                            else
                                            {
                                                // A LBL_LATCHED combo sets the shared flag to
                                                // whether its index is 1. The latched combo itself
                                                // is always enabled, and the combos after it are
                                                // enabled only while the flag is set. Example:
                                                // latched at index 0 leaves the following combos
                                                // disabled.
                                                enableLatchedtime = param.Name.Equals(mResourceManager.GetString("LBL_LATCHED")) ? (cmbBox.SelectedIndex == 1) : enableLatchedtime;
                                                cmbBox.IsEnabled = param.Name.Equals(mResourceManager.GetString("LBL_LATCHED")) | enableLatchedtime;
                                            }
                                            // Binding after the selection and value were aligned
                                            // means the source value the binding reads matches the
                                            // item already shown.
                                            cmbBox.SetBinding(ComboBox.SelectedItemProperty, combo_Binding);
                                            panel.Children.Add(cmbBox);
                                            panel.RegisterName(cmbBox.Name, cmbBox);
                                            cmbBox.Visibility = visibility;
                                        }
                                    }
                                    // Counting down once per parameter makes repeatCount equal 1
                                    // on the last parameter, unless an extra slot was added.
                                    repeatCount--;
                                }
                                //Range Change for Telegram Parameter
                                if (GeneralMethods.DeviceType == ConfigDeviceType.HoistCraneControl)
                                {
                                    // This runs only with no connected device or when stop switch
                                    // is supported, and only while the group holds at most two
                                    // entries: the template plus at most one switch id.
                                    if (mDevice == null || supportStopSwitch)
                                    {
                                        if (childList.Value.Count <= 2)
                                        {
                                            // cfg.Id must be listed in TelegramParams; First
                                            // throws otherwise.
                                            ConfigFieldsItem telCfg = ConfigGeneralMethods.TelegramParams.First(f => f.Id == cfg.Id);
                                            if (FieldList.Any(f => f.Id == telCfg.Id))
                                            {
                                                ConfigFieldsItem telegram = FieldList.First(f => f.Id == telCfg.Id);
                                                // Legacy mode is true only when field 705 exists, is
                                                // non-empty and equals the legacy-mode option text.
                                                // A missing or empty field gives false.
                                                bool isLegacyMode = FieldList.Any(f => f.Id == 705) && !string.IsNullOrEmpty(FieldList.First(f => f.Id == 705).Value) ? FieldList.First(f => f.Id == 705).Value.Equals(mResourceManager.GetString("OPTION_LEGACY_MODE")) : false;
                                                SetTelegramRange(telegram, isLegacyMode, null);
                                            }
                                            // continue moves on to the next id entry and skips the
                                            // XCBM range block below for this entry.
                                            continue;
                                        }
                                    }
                                }
                                //Range Change for Telegram Parameter in XCBM Canopen Controller
                                if (GeneralMethods.IsDeviceXCbmCanopen() || GeneralMethods.IsDeviceXCbmJ1939())
                                {
                                    // For XCBM CANopen or J1939 devices, item 580's telegram range
                                    // depends on field 500, and only when both fields exist and
                                    // field 500 is non-empty.
                                    if (cfg.Id == 580)
                                    {
                                        if (FieldList.Any(f => f.Id == cfg.Id))
                                        {
                                            if (FieldList.Any(f => f.Id == 500))
                                            {
                                                if (!string.IsNullOrEmpty(FieldList.First(f => f.Id == 500).Value))
                                                {
                                                    string heartbeatValue = FieldList.First(f => f.Id == 500).Value;
                                                    ConfigFieldsItem telegram = FieldList.First(f => f.Id == cfg.Id);
                                                    // isStandardMode always stays null. is2F_Mode is
                                                    // null when field 500 starts with the standard-mode
                                                    // text, and otherwise true or false by exact match
                                                    // with the 2F text. Example: the 2F text gives
                                                    // (null, true).
                                                    bool? isStandardMode = default, is2F_Mode = heartbeatValue.StartsWith(mResourceManager.GetString("OPTION_STANDARD_MODE")) ? (bool?)null : (heartbeatValue.Equals(mResourceManager.GetString("OPTION_2F_MODE")));
                                                    SetTelegramRange(telegram, isStandardMode, is2F_Mode);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        //Extended Configurationtype support
                        if (isSelectedLatchRightMode && cfg.Id == 590)
                        {
                            // This block sits inside the group loop, so it can run once per
                            // processed group. Name lookups keep a second pass from adding
                            // duplicate controls.
                            if (ConfigGeneralMethods.ConfigParamExtSequence.Any(c => c.Key == 592))
                            {
                                foreach (KeyValuePair<uint, Dictionary<uint, List<ConfigFieldsItem>>> teleExtConfig in ConfigGeneralMethods.ConfigParamExtSequence.First(c => c.Key == 592).Value)
                                {
                                    // Extended groups get a per-id list the same way: each new id
                                    // copies the key-0 template.
                                    if (!teleExtConfig.Value.Keys.Contains(id))
                                    {
                                        List<ConfigFieldsItem> paramList = new List<ConfigFieldsItem>();
                                        var paramFieldList = teleExtConfig.Value.First(c => c.Key == 0);
                                        foreach (var param in paramFieldList.Value)
                                        {
                                            paramList.Add(new ConfigFieldsItem { PairKey = param.PairKey, Id = param.Id, DataType = param.DataType, ControlType = param.ControlType, Length = param.Length, DisplayLength = param.DisplayLength, MinValue = param.MinValue, MaxValue = param.MaxValue, MinLength = param.MinLength, MaxLength = param.MaxLength, Name = param.Name, Value = param.Value, Options = param.Options });
                                        }
                                        // This too writes into the shared ConfigGeneralMethods
                                        // dictionary, so the copy persists across calls.
                                        teleExtConfig.Value.Add(id, paramList);
                                    }
                                    foreach (KeyValuePair<uint, List<ConfigFieldsItem>> teleExtId in teleExtConfig.Value)
                                    {
                                        if (teleExtId.Key == id)
                                        {
                                            // The latched flag starts fresh for each extended id,
                                            // so a setting from the main combos does not carry
                                            // over.
                                            bool enableLatchedtime = false;
                                            foreach (ConfigFieldsItem param in teleExtId.Value)
                                            {
                                                if (param.ControlType == ConfigControlType.ComboBox)
                                                {
                                                    // Extended names still end in cfg.Id, not 592, so
                                                    // they share the naming space of the main row. A
                                                    // parameter with the same stripped name would find
                                                    // the main control.
                                                    string comboExtBox_Name = $"{(param.Name.Contains('(') ? pattern.Replace(param.Name.Remove(param.Name.IndexOf('(')), "") : pattern.Replace(param.Name, ""))}_{id}_{pattern.Replace(cfg.MasterType, "")}_{cfg.Id}";
                                                    ComboBox cmbExtBox = GeneralMethods.FindChild<ComboBox>(panel, comboExtBox_Name);
                                                    if (cmbExtBox != null)
                                                    {
                                                        cmbExtBox.Visibility = visibility;
                                                    }
                                                    else
                                                    {
                                                        cmbExtBox = new ComboBox()
                                                        {
                                                            Name = comboExtBox_Name,
                                                            Margin = new Thickness(10, 5, 0, 5),
                                                            Width = 132,
                                                            Height = 22,
                                                            FontSize = 13,
                                                            MaxDropDownHeight = 100
                                                        };

                                                        if (param.Options != null)
                                                        {
                                                            foreach (var option in param.Options)
                                                            {
                                                                cmbExtBox.Items.Add(option.Value);
                                                            }
                                                        }

                                                        Binding combo_Binding = new Binding()
                                                        {
                                                            Path = new System.Windows.PropertyPath("Value"),
                                                            Source = param,
                                                            Mode = BindingMode.TwoWay,
                                                            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                        };

                                                        // The handler is attached before the first selection
                                                        // is set, so it also fires for that initial
                                                        // programmatic selection.
                                                        cmbExtBox.SelectionChanged += new SelectionChangedEventHandler(ComboboxTelegram_SelectionChanged);

                                                        if (string.IsNullOrEmpty(param.Value) && param.Options != null)
                                                        {
                                                            // As with the main combos, a blank value selects the
                                                            // first option's value, or an empty string when
                                                            // there are no options.
                                                            cmbExtBox.SelectedItem = param.Options.Count > 0 ? param.Options.ElementAt(0).Value : string.Empty;
                                                        }
                                                        else
                                                        {
                                                            cmbExtBox.SelectedItem = param.Value;
                                                        }

                                                        if (cmbExtBox.SelectedItem != null)
                                                        {
                                                            // Extended combos rewrite param.Value from the
                                                            // selection but never drop their first item.
                                                            param.Value = cmbExtBox.SelectedItem.ToString();
                                                        }

                                                        // As in the main row, combos for id 0 are disabled,
                                                        // and LBL_LATCHED decides whether the combos after
                                                        // it are enabled.
                                                        if (id == 0)
                                                        {
                                                            cmbExtBox.IsEnabled = false;
                                                        }
                                                        else
                                                        {
                                                            enableLatchedtime = param.Name.Equals(mResourceManager.GetString("LBL_LATCHED")) ? (cmbExtBox.SelectedIndex == 1) : enableLatchedtime;
                                                            cmbExtBox.IsEnabled = param.Name.Equals(mResourceManager.GetString("LBL_LATCHED")) | enableLatchedtime;
                                                        }
                                                        cmbExtBox.SetBinding(ComboBox.SelectedItemProperty, combo_Binding);
                                                        panel.Children.Add(cmbExtBox);
                                                        panel.RegisterName(cmbExtBox.Name, cmbExtBox);
                                                        cmbExtBox.Visibility = visibility;
                                                    }
                                                }
                                                else if (param.ControlType == ConfigControlType.TextBox)
                                                {
                                                    string txtExtBox_Name = $"{(param.Name.Contains('(') ? pattern.Replace(param.Name.Remove(param.Name.IndexOf('(')), "") : pattern.Replace(param.Name, ""))}_{id}_{pattern.Replace(cfg.MasterType, "")}_{cfg.Id}";
                                                    TextBox txtBox = GeneralMethods.FindChild<TextBox>(panel, txtExtBox_Name);
                                                    if (txtBox != null)
                                                    {
                                                        txtBox.Visibility = visibility;
                                                    }
                                                    else
                                                    {
                                                        Binding myBinding = new Binding()
                                                        {
                                                            Path = new PropertyPath("Value"),
                                                            Source = param,
                                                            Mode = BindingMode.TwoWay,
                                                            UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                                                        };
                                                        txtBox = new TextBox()
                                                        {
                                                            Name = txtExtBox_Name,
                                                            Margin = new Thickness(10, 5, 0, 5),
                                                            Width = 132,
                                                            Height = 22,
                                                            FontSize = 13,
                                                            TextAlignment = TextAlignment.Center
                                                        };
                                                        // A blank value is shown as "0" and written back to
                                                        // param.Value, so the model and the box start out
                                                        // equal.
                                                        txtBox.Text = string.IsNullOrEmpty(param.Value) ? "0" : param.Value;
                                                        param.Value = txtBox.Text;

                                                        if (id == 0)
                                                        {
                                                            txtBox.IsEnabled = false;
                                                        }
                                                        else
                                                        {
                                                            // The text is never empty at this point, so a
                                                            // LBL_LATCHED text box always sets the flag and
                                                            // enables the boxes after it.
                                                            enableLatchedtime = param.Name.Equals(mResourceManager.GetString("LBL_LATCHED")) ? !string.IsNullOrEmpty(txtBox.Text) : enableLatchedtime;
                                                            txtBox.IsEnabled = param.Name.Equals(mResourceManager.GetString("LBL_LATCHED")) | enableLatchedtime;
                                                        }

                                                        // The trigger is switched before SetBinding, so
                                                        // extended boxes validate as the user types.
                                                        myBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                                                        txtBox.GotFocus += new RoutedEventHandler(TextExtendedConfig_GotFocus);
                                                        txtBox.LostFocus += new RoutedEventHandler(TextExtendedConfig_LostFocus);
                                                        // Extended boxes always get the required rule,
                                                        // whatever their name.
                                                        RequiredValidationRule requiredValidationRule = new RequiredValidationRule();
                                                        requiredValidationRule.ErrorMessage = mResourceManager.GetString("ERRMSG_EMPTY_VALUE");
                                                        myBinding.ValidationRules.Add(requiredValidationRule);

                                                        bool telegramRulesAdded = false;
                                                        // An OCU sub-device, with no connected device or
                                                        // with multi-delatch support, gets the telegram
                                                        // format and telegram range rules. Every other case
                                                        // falls back to the plain RangeValidator.
                                                        if (GeneralMethods.IsSubDeviceIncludeOCU())
                                                        {
                                                            if (mDevice == null || supportMultiDelatch)
                                                            {
                                                                TelegramValidationRule telegramValidationRule = new TelegramValidationRule();
                                                                telegramValidationRule.ErrorMessage = mResourceManager.GetString("TT_PARAM_FORMAT");
                                                                myBinding.ValidationRules.Add(telegramValidationRule);
                                                                txtBox.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), param.MinValue, param.MaxValue);

                                                                TelegramRangeValidator rangeValidator = new TelegramRangeValidator();
                                                                rangeValidator.ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), param.MinValue, param.MaxValue);
                                                                rangeValidator.MinValue = param.MinValue.ToString();
                                                                rangeValidator.MaxValue = param.MaxValue.ToString();
                                                                myBinding.ValidationRules.Add(rangeValidator);
                                                                telegramRulesAdded = true;
                                                            }
                                                        }
                                                        if (!telegramRulesAdded)
                                                        {
                                                            txtBox.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), param.MinValue, param.MaxValue);
                                                            RangeValidator numRangeValidator = new RangeValidator();
                                                            numRangeValidator.ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), param.MinValue, param.MaxValue);
                                                            numRangeValidator.MinValue = param.MinValue.ToString();
                                                            numRangeValidator.MaxValue = param.MaxValue.ToString();
                                                            myBinding.ValidationRules.Add(numRangeValidator);
                                                        }

                                                        // All extended rules are in place before the binding
                                                        // is applied, as the binding must not change after
                                                        // use.
                                                        txtBox.SetBinding(TextBox.TextProperty, myBinding);
                                                        panel.Children.Add(txtBox);
                                                        panel.RegisterName(txtBox.Name, txtBox);
                                                        txtBox.Visibility = visibility;

                                                        // While the load flag is set and the latched flag
                                                        // holds, the focus handlers are called once by hand
                                                        // with null event arguments. That runs them for the
                                                        // initial text before the user focuses the box.
                                                        if (load && enableLatchedtime)
                                                        {
                                                            TextExtendedConfig_GotFocus(txtBox, null);
                                                            TextExtendedConfig_LostFocus(txtBox, null);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
