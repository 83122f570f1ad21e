/*
 * Resets one configuration field to its default value and tears down the WPF controls that were
 * built for it inside the device panels. It also unregisters each control's name, because WPF
 * throws if a name that is still registered is registered again when the field is shown later.
 * ClearUI works out every control name from resource prefixes plus the field Id and an optional
 * sub-id. It then uses the small Clear*Control helpers to remove each named control that is found.
 * Along the way it reads and updates the shared FieldList and the static ConfigGeneralMethods
 * dictionaries that track iterative rows, and for paired switch parameters it calls itself on the
 * partner field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Resources;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        /// <summary>
        /// ClearUI
        /// </summary>
        /// <param name="wPanel"></param>
        /// <param name="config"></param>
        /// <param name="row"></param>
        /// <param name="uncheck"></param>
        /// <param name="allClean"></param>
        /// <param name="isGroup"></param>
        /// <param name="subConfigId"></param>
        /// <param name="prevType"></param>
        private void ClearUI(WrapPanel wPanel, ConfigFieldsItem config, int row = 0, bool uncheck = false, bool allClean = false, bool isGroup = false, string subConfigId = "",
            ConfigDeviceType prevType = ConfigDeviceType.UNDEFINED)
        {
            // Every failure inside, including First() finding no match or a missing border or
            // grid, is caught and logged, not thrown. Because of that, a clear can stop halfway
            // and leave some controls removed and others still in place. The uncheck flag skips
            // the group and panel teardown at the end. The allClean flag stops the mode updates
            // for fields 18 and 23. The row argument selects which rows of an iterative field are
            // cleared.
            try
            {
                // Adds an underscore to a non-empty sub-id so names take the form prefix + Id +
                // "_" + sub, for example Id 40 and sub "7" give prefix + "40_7". Later checks call
                // Substring(1) to remove this underscore again.
                subConfigId = string.IsNullOrEmpty(subConfigId) ? subConfigId : "_" + subConfigId;

                // Each name must match exactly the name used when the control was registered, or
                // FindName returns nothing and the control stays on screen.
                var cName = $"{mResourceManager.GetString("CTRL_KEY")}{config.Id}{subConfigId}";
                var tbName = $"{mResourceManager.GetString("CTRL_VALUE")}{config.Id}{subConfigId}";
                var tbNameH = $"{mResourceManager.GetString("CTRL_HEX_VALUE")}{config.Id}{subConfigId}";
                var tbDigitName = $"{mResourceManager.GetString("CTRL_DIGIT_VALUE")}{config.Id}{subConfigId}";
                var tbMeasureName = $"{mResourceManager.GetString("CTRL_MEASURE")}{config.Id}{subConfigId}";
                var tbBtnName = $"{mResourceManager.GetString("CTRL_BUTTON")}{config.Id}{subConfigId}";
                var cbName = $"{mResourceManager.GetString("CTRL_CB_KEY")}{config.Id}{subConfigId}";
                var tbSeqSwitchName = $"{mResourceManager.GetString("CTRL_SWITCH")}{config.Id}{subConfigId}";
                var tbDescName = $"{mResourceManager.GetString("CTRL_DESCRIPTION")}{config.Id}{subConfigId}";

                // The group container and the field's own panel are looked up separately. Either
                // one may be null, so the code below checks each before using it.
                var grpDevice = GetChildGroup(config);
                var wpDevice = GetChildPanel(config);

                // Clear UI
                if ((!string.IsNullOrEmpty(subConfigId) && ConfigGeneralMethods.LcdStatusParams.Exists(c => $"{c.Id}".Equals(subConfigId.Substring(1))) && FieldList.First(f => $"{f.Id}".Equals(subConfigId.Substring(1))).IsEnabled) ||
                        ((string.IsNullOrEmpty(subConfigId) || !string.IsNullOrEmpty(subConfigId) && !ConfigGeneralMethods.LcdStatusParams.Exists(c => $"{c.Id}".Equals(subConfigId.Substring(1)))) &&
                          (config.Visible == Visibility.Visible || config.Visible == Visibility.Collapsed && (config.IsEnabled || config.Id == NOTES_ID))))
                {
                    // This point is reached only when one of two conditions holds. Either the
                    // sub-id names an LCD status parameter whose FieldList entry is enabled, or
                    // there is no LCD sub-id and the field is visible, or collapsed but enabled,
                    // or is the notes field.
                    switch (config.ControlType)
                    {
                        case ConfigControlType.Toggle:
                            // A toggle resets to the text "False", except the stop-switch test
                            // field, which resets to an empty value.
                            config.Value = config.Id == STOP_SWITCH_TEST_ID ? string.Empty : false.ToString();
                            // Field 18 must exist in FieldList, otherwise First throws and the
                            // catch block logs the error.
                            var portPT = FieldList.First(c => c.Id == 18);
                            // With no panel there is nothing to remove. Returning here also skips
                            // the group and panel cleanup at the end of the method.
                            if (wpDevice == null)
                            {
                                return;
                            }

                            // SetEsacMode runs only when the field being cleared is field 18
                            // itself, its toggle is found, and more than one selected visible
                            // field shares its MasterType. It does not run during a full clean.
                            if (wpDevice != null && wpDevice.FindName($"{mResourceManager.GetString("CTRL_VALUE")}{portPT.Id}") is ToggleButton t && (config.Id == portPT.Id && FieldList.Count(c => c.IsSelected && c.Visible == Visibility.Visible && c.MasterType.Equals(config.MasterType)) > 1) && !allClean)
                            {
                                SetEsacMode(t);
                            }
                            break;
                        case ConfigControlType.ComboBox:
                            // These three combo fields keep their current value. Every other combo
                            // field goes back to its first option, or to empty when it has no
                            // options.
                            if (config.Id != SAFE_D_ID && config.Id != 709 && config.Id != POWER_ON_ID)
                            {
                                config.Value = config.Options.Count == 0 ? string.Empty : config.Options.ElementAt(0).Value;
                            }
                            // Field 23 updates the SAC mode after its reset, except during a full
                            // clean.
                            if (config.Id == 23 && !allClean)
                            {
                                SetSacMode(config);
                            }
                            break;
                        default:
                            // Any other control type loses both its single value and its iterative
                            // value.
                            config.Value = string.Empty;
                            config.IterativeValue = null;
                            break;
                    }

                    // Iterative fields have no single key label. Their per-row labels are removed
                    // in the iteration branch further down.
                    if (!config.Iteration)
                    {
                        if (ConfigGeneralMethods.BsacParams.Exists(c => c.Id == config.Id))
                        {
                            // The paired switch is cleared only for OSR, MCU or OCU parents. When
                            // there is no parent type, it is cleared only if the device is an OCU
                            // or has an OCU sub-device.
                            if (prevType == ConfigDeviceType.OSR || prevType == ConfigDeviceType.MCU || prevType == ConfigDeviceType.OCU || (prevType == ConfigDeviceType.UNDEFINED &&
                                                                                                                                            (GeneralMethods.IsSubDeviceIncludeOCU() || GeneralMethods.DeviceType == ConfigDeviceType.OCU)))
                            {
                                // The dictionary maps a BSAC parameter Id to the Id of its partner
                                // switch field. Parameters with no entry skip this step.
                                if (ConfigGeneralMethods.SacAndSwitchParams.TryGetValue(config.Id, out var sacSwId))
                                {
                                    var switchCfg = FieldList.First(c => c.Id == sacSwId);
                                    // The partner temporarily takes this field's selection state
                                    // and is forced to enabled so that the recursive call passes
                                    // the visibility and enabled test at the top. Its selection is
                                    // then reset to false afterwards.
                                    switchCfg.IsSelected = config.IsSelected;
                                    switchCfg.IsEnabled = true;

                                    ClearUI(wPanel, switchCfg, row, uncheck, allClean, isGroup, subConfigId, prevType);

                                    switchCfg.IsSelected = false;
                                }
                            }
                        }
                        ClearTextBlockControl(wpDevice, cName);
                    }

                    if (config.ControlType == ConfigControlType.TextBox)
                    {
                        // A plain text box may also have a measure label. The channel field also
                        // has a hex text box, and the Bluetooth pair key has a description image.
                        ClearTextBoxControl(wpDevice, tbName);
                        if (config.Id == CHANNEL_ID)
                        {
                            ClearTextBoxControl(wpDevice, tbNameH);
                        }
                        else if (config.Id == BLUETOOTH_PAIR_KEY)
                        {
                            ClearImageControl(wpDevice, tbDescName);
                        }
                        ClearTextBlockControl(wpDevice, tbMeasureName);
                    }
                    else if (config.ControlType == ConfigControlType.TextBoxButton)
                    {
                        ClearTextBoxControl(wpDevice, tbName);
                        ClearButtonControl(wpDevice, tbBtnName);
                    }
                    else if (config.ControlType == ConfigControlType.TextBoxReadOnly)
                    {
                        ClearTextBoxControl(wpDevice, tbName);
                    }
                    else if (config.ControlType == ConfigControlType.ComboBox)
                    {
                        // The range combo also has a description image, and the two telegram
                        // combos have a measure label.
                        ClearComboBoxControl(wpDevice, tbName, false);
                        if (config.Id == RANGE_ID)
                        {
                            ClearImageControl(wpDevice, tbDescName);
                        }
                        else if (config.Id == FEEDBACK_TEL_LENGTH_ID || config.Id == TEL_TRANSMIT_RATE_ID)
                        {
                            ClearTextBlockControl(wpDevice, tbMeasureName);
                        }
                    }
                    else if (config.ControlType == ConfigControlType.Toggle)
                    {
                        ClearToggleControl(wpDevice, tbName);
                    }
                    else if (config.ControlType == ConfigControlType.Textarea)
                    {
                        ClearTextBoxControl(wpDevice, tbName);
                    }
                    else if (config.ControlType == ConfigControlType.CheckBoxList)
                    {
                        if (config.DataType == ConfigDataType.BitProgramField)
                        {
                            // Rounds DisplayLength up to a whole multiple of 8, which sets how
                            // many numbered checkboxes exist. For example, DisplayLength 10 gives
                            // 10/8 = 1, plus 1 for the remainder, then 2*8 = 16 checkboxes
                            // numbered 1 to 16.
                            var uIntLen = config.DisplayLength / 8;
                            uIntLen = config.DisplayLength % 8 == 0 ? uIntLen : uIntLen + 1;
                            uIntLen *= 8;

                            // Sequential Sync Pulse Interlock [SPI], Feedback Signal Selection [FSS]
                            if (!config.Iteration && config.CheckState >= 2 && config.MaxSelection == 0)
                            {
                                if (config.ChildConfig != null && config.ChildConfig.Count > 0 && config.Visible == Visibility.Visible)
                                {
                                    // When no parent type is given, the sequence panel and header
                                    // are cleaned for the current device type.
                                    CleanSequenceToPanel(config, 0, prevType == ConfigDeviceType.UNDEFINED ? GeneralMethods.DeviceType : prevType);
                                    CleanSequenceHeader(config, true, prevType == ConfigDeviceType.UNDEFINED ? GeneralMethods.DeviceType : prevType);
                                    // The value becomes "0x" followed by the hex text of a zeroed
                                    // byte array that is Length bits long, rounded up to whole
                                    // bytes. For example, Length 12 gives 2 bytes.
                                    var intLen = config.Length / 8;
                                    intLen = config.Length % 8 == 0 ? intLen : intLen + 1;
                                    var bytes = new byte[intLen];
                                    config.Value = "0x" + bytes.ByteArrayToHexString();
                                }

                                // Checkbox names are cbName + "_" + index, with the index running
                                // from 1 to the rounded length.
                                for (uint i = 1; i <= uIntLen; i++)
                                {
                                    ClearCheckBoxControl(wpDevice, $"{cbName}_{i}");
                                }

                                // BSAC parameters also show a digit text box next to their
                                // checkboxes.
                                if (ConfigGeneralMethods.BsacParams.Exists(c => c.Id == config.Id))
                                {
                                    ClearTextBoxControl(wpDevice, tbDigitName);
                                }

                                ClearTextBoxControl(wpDevice, tbName);

                                // The shared relay or switch border is removed only when no other
                                // selected, visible bit-program checkbox list with the same
                                // MasterType remains. The MCU group always removes it, and PTX and
                                // group-mode clears never do.
                                if (config.Id != PTX_ID && !isGroup && (!FieldList.Exists(c => c.IsSelected && c.Visible == Visibility.Visible && c.Id != config.Id && c.Id != MCU_GROUP_ID && c.MasterType.Equals(config.MasterType) && c.ControlType == ConfigControlType.CheckBoxList && c.DataType == ConfigDataType.BitProgramField) || config.Id == MCU_GROUP_ID))
                                {
                                    // The border name is CTRL_BORDER, an underscore and the
                                    // MasterType with pattern matches removed. The MCU group also
                                    // appends its cleaned SubType.
                                    var relayPort = $"{mResourceManager.GetString("CTRL_BORDER")}_{pattern.Replace(config.MasterType, "")}{(config.Id == MCU_GROUP_ID ? $"_{pattern.Replace(config.SubType, "")}" : string.Empty)}";
                                    var gridName = string.Format(mResourceManager.GetString("WRAP_INITIAL"), relayPort);
                                    if (wPanel.FindName(relayPort) is Border border)
                                    {
                                        // If the field panel is gone or empty, the border is fully
                                        // dismantled and unregistered. Otherwise it is only
                                        // collapsed, so its name stays registered.
                                        if ((wpDevice == null) || (wpDevice != null && wpDevice.Children.Count == 0))
                                        {
                                            var retGrid = border.FindName(gridName) as WrapPanel;
                                            // The LBL_SWITCH label is used unless the current or
                                            // given device includes an MCU CANopen or J1939
                                            // sub-device. In that case the label is the group
                                            // label with spaces replaced by underscores for the
                                            // MCU group, the digital-outputs label for field 580,
                                            // or the relay label for anything else.
                                            var portName = (prevType != ConfigDeviceType.UNDEFINED || !GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.UNDEFINED) && !GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.UNDEFINED)) &&
                                                              (!GeneralMethods.IsSubDeviceIncludeMcuCanopen(prevType) && !GeneralMethods.IsSubDeviceIncludeMcuJ1939(prevType))
                                                ? mResourceManager.GetString("LBL_SWITCH")
                                                : config.Id == MCU_GROUP_ID ? mResourceManager.GetString("LBL_GROUP").Replace(' ', '_') : config.Id == 580 ? pattern.Replace(mResourceManager.GetString("LBL_DIG_OUTPUTS"), "") : mResourceManager.GetString("LBL_RELAY");
                                            ClearTextBlockControl(retGrid, $"{portName}_{pattern.Replace(config.MasterType, "")}");
                                            for (uint i = 1; i <= uIntLen; i++)
                                            {
                                                // Removes the numbered switch text boxes inside the
                                                // border grid, one for each checkbox position.
                                                ClearTextBoxControl(retGrid, $"{mResourceManager.GetString("CTRL_SWITCH")}{pattern.Replace(config.MasterType, "")}{(config.Id == MCU_GROUP_ID ? $"_{pattern.Replace(config.SubType, "")}" : string.Empty)}_{i}");
                                            }

                                            // The grid is detached and its name unregistered
                                            // before the border leaves the panel, so both names
                                            // can be registered again on the next build.
                                            border.Child = null;
                                            border.UnregisterName(retGrid.Name);
                                            wPanel.Children.Remove(border);
                                            wPanel.UnregisterName(border.Name);
                                        }
                                        else
                                        {
                                            border.Visibility = Visibility.Collapsed;
                                        }
                                    }
                                }
                            }
                            else if (config.Iteration)
                            {
                                if (config.Id == SEQ_INTERLOCK_ID)
                                {
                                    // Clearing the sequence interlock also empties the speed
                                    // feedback field's value.
                                    FieldList.Find(f => f.Id == SPEED_FEEDBACK_ID).Value = string.Empty;
                                }

                                // Only these two iterative layouts are cleared here: check state 2
                                // with no limit, or check state 3 with a limit of 2.
                                if ((config.CheckState == 2 && config.MaxSelection == 0) || (config.CheckState == 3 && config.MaxSelection == 2))
                                {
                                    // If the field has no counter entry, counter stays 0 and the
                                    // row loops below do nothing.
                                    ConfigGeneralMethods.IterativeCounter.TryGetValue(config.Id, out var counter);

                                    // Row 0 clears every row and removes the whole field panel.
                                    // Row -1 clears every row but keeps the panel and its add and
                                    // remove-all buttons.
                                    if (row == 0 || row == -1)
                                    {
                                        for (var j = 1; j <= counter; j++)
                                        {
                                            // Row numbers can have gaps after single-row removals,
                                            // so each j up to the counter is checked against the
                                            // stored rows. For example, stored rows {1,3} with
                                            // counter 3 skip j = 2.
                                            if (ConfigGeneralMethods.ConfigParamIterative.First(c => c.Key == config.Id).Value.ToDictionary(k => k.Key, k => k.Value).Keys.Contains((uint)j))
                                            {
                                                for (uint i = 1; i <= uIntLen; i++)
                                                {
                                                    ClearCheckBoxControl(wpDevice, $"{cbName}_{j}_{i}");
                                                }

                                                ClearTextBoxControl(wpDevice, $"{tbName}_{j}");
                                                ClearTextBlockControl(wpDevice, $"{cName}_{j}");
                                                ClearButtonControl(wpDevice, $"{mResourceManager.GetString("BTN_REMOVE")}_{config.Id}_{j}");
                                            }
                                        }

                                        // The relay border lives inside the field panel for
                                        // iterative fields, so it is looked up in wpDevice and not
                                        // in wPanel.
                                        if (counter != 0)
                                        {
                                            var portName = $"{mResourceManager.GetString("CTRL_BORDER")}_{pattern.Replace(config.MasterType, "")}";
                                            var gridName = string.Format(mResourceManager.GetString("WRAP_INITIAL"), portName);
                                            var border = wpDevice.FindName(portName) as Border;
                                            var retGrid = border.FindName(gridName) as WrapPanel;
                                            var devName = (prevType != ConfigDeviceType.UNDEFINED || !GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.UNDEFINED) && !GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.UNDEFINED)) &&
                                                          (!GeneralMethods.IsSubDeviceIncludeMcuCanopen(prevType) && !GeneralMethods.IsSubDeviceIncludeMcuJ1939(prevType))
                                                ? mResourceManager.GetString("LBL_SWITCH")
                                                : config.Id == 580 ? pattern.Replace(mResourceManager.GetString("LBL_DIG_OUTPUTS"), "") : mResourceManager.GetString("LBL_RELAY");
                                            ClearTextBlockControl(retGrid, $"{devName}_{pattern.Replace(config.MasterType, "")}");
                                            for (var j = 1; j <= uIntLen; j++)
                                            {
                                                ClearTextBoxControl(retGrid, $"{tbSeqSwitchName}_{j}");
                                            }

                                            border.Child = null;
                                            border.UnregisterName(retGrid.Name);
                                            wpDevice.Children.Remove(border);
                                            wpDevice.UnregisterName(border.Name);
                                        }

                                        // The counter goes back to 0 so the next added row is
                                        // numbered from 1 again.
                                        ConfigGeneralMethods.IterativeCounter[config.Id] = 0;
                                        if (row == 0)
                                        {
                                            ClearButtonControl(wpDevice, $"{mResourceManager.GetString("BTN_ADD")}_{config.Id}");
                                            ClearButtonControl(wpDevice, $"{pattern.Replace(mResourceManager.GetString("BTN_REMOVE_ALL"), "")}_{config.Id}");

                                            // Both dictionary entries are dropped completely. Any
                                            // later access through First() on ConfigParamIterative
                                            // for this Id would throw until the field is rebuilt.
                                            ConfigGeneralMethods.ConfigParamIterative.Remove(config.Id);
                                            ConfigGeneralMethods.IterativeCounter.Remove(config.Id);
                                            wPanel.Children.Remove(wpDevice);
                                            wPanel.UnregisterName(wpDevice.Name);
                                        }
                                        else
                                        {
                                            // For row -1 the entry remains but holds no rows.
                                            ConfigGeneralMethods.ConfigParamIterative.First(c => c.Key == config.Id).Value.Clear();
                                        }
                                    }
                                    else
                                    {
                                        // Removes only the controls for one row, whose names end
                                        // in "_row" and, for checkboxes, also "_index".
                                        for (uint i = 1; i <= uIntLen; i++)
                                        {
                                            ClearCheckBoxControl(wpDevice, $"{cbName}_{row}_{i}");
                                        }

                                        ClearTextBoxControl(wpDevice, $"{tbName}_{row}");
                                        ClearTextBlockControl(wpDevice, $"{cName}_{row}");
                                        ClearButtonControl(wpDevice, $"{mResourceManager.GetString("BTN_REMOVE")}_{config.Id.ToString()}_{row}");

                                        // The count is read before this row is removed, so 1 means
                                        // this is the last row and the relay border goes with it.
                                        if (ConfigGeneralMethods.ConfigParamIterative.First(c => c.Key == config.Id).Value.Count == 1)
                                        {
                                            var portName = $"{mResourceManager.GetString("CTRL_BORDER")}_{pattern.Replace(config.MasterType, "")}";
                                            var gridName = string.Format(mResourceManager.GetString("WRAP_INITIAL"), portName);
                                            var border = wpDevice.FindName(portName) as Border;
                                            var retGrid = border.FindName(gridName) as WrapPanel;
                                            var devName = (prevType != ConfigDeviceType.UNDEFINED || !GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.UNDEFINED) && !GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.UNDEFINED)) &&
                                                          (!GeneralMethods.IsSubDeviceIncludeMcuCanopen(prevType) && !GeneralMethods.IsSubDeviceIncludeMcuJ1939(prevType))
                                                ? mResourceManager.GetString("LBL_SWITCH")
                                                : config.Id == 580 ? pattern.Replace(mResourceManager.GetString("LBL_DIG_OUTPUTS"), "") : mResourceManager.GetString("LBL_RELAY");
                                            ClearTextBlockControl(retGrid, $"{devName}_{pattern.Replace(config.MasterType, "")}");
                                            for (var j = 1; j <= uIntLen; j++)
                                            {
                                                ClearTextBoxControl(retGrid, $"{tbSeqSwitchName}_{j}");
                                            }

                                            border.Child = null;
                                            border.UnregisterName(retGrid.Name);
                                            wpDevice.Children.Remove(border);
                                            wpDevice.UnregisterName(border.Name);
                                        }

                                        // A copy of the rows without this row replaces the stored
                                        // dictionary. The counter is not decreased, so later rows
                                        // keep their numbers. For example, removing row 2 from
                                        // {1,2,3} leaves {1,3} with counter 3.
                                        var parameters = ConfigGeneralMethods.ConfigParamIterative.First(c => c.Key == config.Id).Value.ToDictionary(k => k.Key, k => k.Value);
                                        parameters.Remove((uint)row);
                                        ConfigGeneralMethods.ConfigParamIterative[config.Id] = parameters;
                                        // Once no rows are left, the counter returns to 0.
                                        if (ConfigGeneralMethods.ConfigParamIterative.First(c => c.Key == config.Id).Value.ToDictionary(k => k.Key, k => k.Value).Count == 0)
                                        {
                                            ConfigGeneralMethods.IterativeCounter[config.Id] = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Iterative fields and unchecks keep their containers. Otherwise the container is
                // removed only when no other selected field in the same MasterType and SubType is
                // still enabled, or disabled but visible.
                if (!config.Iteration && !uncheck)
                {
                    if (grpDevice != null && !FieldList.Any(c => c.IsSelected && c.IsEnabled && c.Id != config.Id && c.MasterType.Equals(config.MasterType) && c.SubType.Equals(config.SubType))
                        && !FieldList.Any(c => c.IsSelected && !c.IsEnabled && c.Visible == Visibility.Visible && c.Id != config.Id && c.MasterType.Equals(config.MasterType) && c.SubType.Equals(config.SubType)))
                    {
                        // An empty panel lets the whole group box be detached and both names
                        // unregistered. If the panel still has children, the group is only hidden.
                        if (wpDevice != null && wpDevice.Children.Count == 0)
                        {
                            grpDevice.Content = null;
                            grpDevice.UnregisterName(wpDevice.Name);
                            wPanel.Children.Remove(grpDevice);
                            wPanel.UnregisterName(grpDevice.Name);
                        }
                        else
                        {
                            grpDevice.Visibility = Visibility.Collapsed;
                        }
                    }
                    else if (grpDevice == null && !FieldList.Any(c => c.IsSelected && c.IsEnabled && c.Id != config.Id && c.MasterType.Equals(config.MasterType) && c.SubType.Equals(config.SubType) && c.DisplayGroup.Equals(config.DisplayGroup))
                             && !FieldList.Any(c => c.IsSelected && !c.IsEnabled && c.Visible == Visibility.Visible && c.Id != config.Id && c.MasterType.Equals(config.MasterType) && c.SubType.Equals(config.SubType) && c.DisplayGroup.Equals(config.DisplayGroup))
                             && wpDevice != null && wpDevice.Children.Count == 0)
                    {
                        // Without a group, the panel is shared per DisplayGroup. It is removed
                        // only when it is empty and no matching selected field in that display
                        // group remains.
                        wPanel.Children.Remove(wpDevice);
                        wPanel.UnregisterName(wpDevice.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error message is formatted with the field's Name and reported through the
                // plugin's result logger at error level.
                mConfigurationPlugin.Result(EnumLogLevel.Error, string.Format(mResourceManager.GetString("ERRMSG_REMOVE_PARAM_FAIL"), config.Name), ex);
            }
        }

        /// <summary>
        /// ClearTextBoxControl
        /// </summary>
        /// <param name="wPanel"></param>
        /// <param name="vname"></param>
        private void ClearTextBoxControl(WrapPanel wPanel, string vname)
        {
            // Removes the control only when the name resolves to a TextBox. Names bound to any
            // other control type, or not registered, are left alone. Unregistering frees the name
            // for a later RegisterName.
            if (wPanel.FindName(vname) is TextBox tb)
            {
                wPanel.Children.Remove(tb);
                wPanel.UnregisterName(vname);
            }
        }

        /// <summary>
        /// ClearImageControl
        /// </summary>
        /// <param name="wPanel"></param>
        /// <param name="dname"></param>
        private void ClearImageControl(WrapPanel wPanel, string dname)
        {
            // Works like the text box helper but only for Image controls, and is used for the
            // description images of the range and Bluetooth fields.
            if (wPanel.FindName(dname) is Image tb)
            {
                wPanel.Children.Remove(tb);
                wPanel.UnregisterName(dname);
            }
        }

        /// <summary>
        /// ClearImageBluetooth
        /// </summary>
        /// <param name="wPanel"></param>
        /// <param name="dname"></param>
        private void ClearImageBluetooth(WrapPanel wPanel, string dname)
        {
            // Unlike the other helpers, this one only collapses the found Image. The control and
            // its registered name stay in place, so showing it again needs only a visibility
            // change.
            var tb = wPanel.FindChild<Image>(dname);
            if (tb != null)
            {
                tb.Visibility = Visibility.Collapsed;
            }
        }
    }
}
