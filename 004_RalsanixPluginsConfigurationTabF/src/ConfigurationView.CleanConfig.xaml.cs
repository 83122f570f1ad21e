/*
 * Tears down the controls that the configuration view builds for each configuration field, and
 * resets the field model. CleanConfig first settles which resync option stays selected. It then
 * sends each selected field through CleanSelectedConfig, which picks address, status-display,
 * group, battery, joystick, sub-config or plain cleanup. Afterwards it blanks every value, empties
 * and collapses the tabs, resets the file name and, in all cases, clears the shared sequence
 * tables on ConfigGeneralMethods. The Clear*Control helpers and ClearSeqData/ClearSeqControls
 * remove single controls by rebuilding the names they were registered under and looking those
 * names up in a WrapPanel.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Automation.Peers;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using Newtonsoft.Json;
using Application = System.Windows.Application;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using TreeView = System.Windows.Controls.TreeView;
using TreeViewItem = System.Windows.Controls.TreeViewItem;
using System.Windows.Media.Animation;
using Color = System.Windows.Media.Color;
using ListViewItem = System.Windows.Controls.ListViewItem;
using Cursors = System.Windows.Input.Cursors;


namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        #region Private Events

        /// <summary>
        /// Finds the control by its registered name, removes it from the panel and unregisters the
        /// name, so a rebuilt control can register the same name again; the Label and Button
        /// variants below follow the same three steps.
        /// </summary>
        private void ClearTextBlockControl(WrapPanel wPanel, string kname)
        {
            var tb = wPanel.FindName(kname) as TextBlock;
            wPanel.Children.Remove(tb);
            wPanel.UnregisterName(kname);
        }

        private void ClearLabelControl(WrapPanel wPanel, string kname)
        {
            var tb = wPanel.FindName(kname) as Label;
            wPanel.Children.Remove(tb);
            wPanel.UnregisterName(kname);
        }

        private void ClearButtonControl(WrapPanel wPanel, string bname)
        {
            var tb = wPanel.FindName(bname) as Button;
            wPanel.Children.Remove(tb);
            wPanel.UnregisterName(bname);
        }

        /// <summary>
        /// vname must be at least as long as the CTRL_VALUE resource text, because that many
        /// leading characters are cut off and the rest is parsed as the field id; a remainder that
        /// is not numeric gives uint.MaxValue and falls to the default branch.
        /// </summary>
        private void ClearComboBoxControl(WrapPanel wPanel, string vname, bool isTelegram)
        {
            var tb  = wPanel.FindName(vname) as ComboBox;
            var key = uint.TryParse(vname.Substring(mResourceManager.GetString("CTRL_VALUE").Length), out uint parsedKey) ? parsedKey : uint.MaxValue;

            // The handler being detached must match the one that was attached: ids 26, 709, 500
            // and 76 use Combobox_SelectionChanged, and any other box only loses
            // ComboboxTelegram_SelectionChanged when isTelegram is true.
            switch (key)
            {
                case 26:
                case 709:
                case 500:
                case 76:
                    tb.SelectionChanged -= Combobox_SelectionChanged;
                    break;
                default:
                    if (isTelegram) tb.SelectionChanged -= ComboboxTelegram_SelectionChanged;
                    break;
            }

            wPanel.Children.Remove(tb);
            wPanel.UnregisterName(vname);
        }

        /// <summary>
        /// Same find, remove and unregister steps, for toggle buttons and check boxes.
        /// </summary>
        private void ClearToggleControl(WrapPanel wPanel, string vname)
        {
            var tb = wPanel.FindName(vname) as ToggleButton;
            wPanel.Children.Remove(tb);
            wPanel.UnregisterName(vname);
        }

        private void ClearCheckBoxControl(WrapPanel wPanel, string vname)
        {
            var tb = wPanel.FindName(vname) as CheckBox;
            wPanel.Children.Remove(tb);
            wPanel.UnregisterName(vname);
        }

        /// <summary>
        /// Returns true on success and false after logging any exception. The finally block runs
        /// either way, so the shared sequence tables are emptied even when cleanup fails partway.
        /// </summary>
        private bool CleanConfig(ConfigDeviceType prevType = ConfigDeviceType.Unknown)
        {
            try
            {
                if (FieldList != null)
                {
                    // Passed by ref to CleanSelectedConfig so the address-mode fields are cleaned
                    // only once, however many selected fields belong to that set.
                    bool isAddressClean = false;

                    // Checking if old start resync is selected.
                    // In that case keep auto resync as the priority.

                    if (isOldStartResync && FieldList.Any(f => f.Id == 527) &&
                       (!FieldList.First(f => f.Id == 527).IsSelected && FieldList.Any(f => f.Id == START_RESYNC_ID) && FieldList.First(f => f.Id == START_RESYNC_ID).IsSelected))
                    {
                        // Deselecting start resync here keeps the loop below from cleaning it,
                        // because the loop only handles fields whose IsSelected is true.
                        FieldList.First(f => f.Id == START_RESYNC_ID).IsSelected = false;
                    }
                    // Checking if auto resync is unchecked.
                    // In that case keep startup resync as the priority.
                    else if (!isOldStartResync && FieldList.Any(f => f.Id == STARTUP_AUTO_RESYNC_ID))
                    {
                        // Same rule when the old start-resync mode is off: if the auto-resync
                        // field is unselected while start resync is selected, start resync is
                        // deselected and left alone.
                        if (!FieldList.First(f => f.Id == STARTUP_AUTO_RESYNC_ID).IsSelected &&
                            FieldList.Any(f => f.Id == START_RESYNC_ID) && FieldList.First(f => f.Id == START_RESYNC_ID).IsSelected)
                        {
                            FieldList.First(f => f.Id == START_RESYNC_ID).IsSelected = false;
                        }
                    }

                    foreach (ConfigFieldsItem cfg in FieldList)
                    {
                        if (cfg.IsSelected)
                        {
                            // Start configuration code
                            if (cfg.Id == 1)
                            {
                                // Field 1 is skipped whenever field 5 is in the list, selected or
                                // not; its value is still blanked by the ForEach after the loop.
                                if (FieldList.Exists(f => f.Id == 5))
                                    continue;
                            }

                            // Skip group config removal for now
                            if (cfg.Id != MCU_GROUP_ID && cfg.Id != MAC_MODE_GROUP_ID)
                            {
                                // The two group ids bypass CleanSelectedConfig, so they also keep
                                // IsSelected true, because that method is what deselects an item.
                                CleanSelectedConfig(cfg, prevType, ref isAddressClean);
                            }

                            // During device change is switching between orion and Gal3
                            if (cfg.Id == 26 || cfg.Id == 709 || cfg.Id == 500 || cfg.Id == 5)
                            {
                                AddRemoveDependentConfig(cfg, false);
                            }
                            
                            cfg.Value = string.Empty;
                        }
                    }

                    // Blanks every field, including unselected and skipped ones, not only the
                    // fields cleaned above.
                    FieldList.ForEach(c => c.Value = string.Empty);

                    // Runs after the per-field cleanup, so ClearUI can still find the named
                    // controls in their panels before the tab contents are wiped.
                    ResetTabs();
                }

                // Set even when FieldList is null, so the view always falls back to the new-file
                // name on success.
                LoadSaveFileName = mResourceManager.GetString("NEW_CONFIG_FILE");

                return true;
            }
            catch (Exception ex)
            {
                mConfigurationPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERRMSG_CLEAN_FAIL"), ex, true);
                return false;
            }
            finally
            {
                ConfigGeneralMethods.ConfigParamExtSequence.Clear();
                ConfigGeneralMethods.ConfigParamChildSequence.Clear();
                ConfigGeneralMethods.ConfigParamIterative.Clear();
                ConfigGeneralMethods.IterativeCounter.Clear();
            }
        }

        /// <summary>
        /// Sends one selected field to the cleanup for its kind, then marks it deselected and
        /// enabled. For address fields that happens even when the shared address cleanup already
        /// ran for an earlier field.
        /// </summary>
        private void CleanSelectedConfig(ConfigFieldsItem item, ConfigDeviceType prevType, ref bool isAddressClean)
        {
            // Address
            if (ConfigGeneralMethods.AddressModeParams.Exists(a => a.Id == item.Id))
            {
                if (!isAddressClean)
                {
                    // Receives the whole address field set, not just this item, which is why the
                    // isAddressClean flag guards it.
                    AllCleanAddressModeParams(GetAddressFields(), item, true, prevType);

                    isAddressClean = true;
                }
            }
            else
            {
                ConfigFieldsItem grpConfig = null;
                // True when there is no device, when the device type is Orion, or when
                // supportHoist_A_B_X is set; only the field-590 group branch uses it.
                bool hideAll = mDevice == null
                               || GeneralMethods.DeviceType == ConfigDeviceType.Orion || supportHoist_A_B_X;

                // Field 1000 is excluded from the status-display cleanup even though it is listed
                // among the status-display parameters. The status components are cleaned for every
                // device type that shows them, the group of 590 only for OCU devices and Gal3.
                if ((item.Id == 590 && hideAll && item.GroupConfig != null && item.GroupConfig.Count > 0)
                    || (item.Id != 1000 && ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id == item.Id)))
                {
                    // Example: item 590 with hideAll true and a non-empty group, no OCU sub-device
                    // and prevType Orion fails this test, so grpConfig stays null and the group
                    // header is not cleared.
                    if (item.Id != 590 || GeneralMethods.IsSubDeviceIncludeOCU() || prevType == ConfigDeviceType.Gal3)
                    {
                        if (item.Id == 590)
                        {
                            CleanGroupConfig(item, ref grpConfig);
                        }
                        else if (!string.IsNullOrEmpty(item.Value) && item.Value.Equals(BOOL_TRUE_VALUE, StringComparison.OrdinalIgnoreCase))
                        {
                            // The status component is switched off only when the stored value
                            // equals BOOL_TRUE_VALUE, ignoring case; an empty or different value
                            // leaves it as is.
                            SetLCDStatusComponent(null, false, item.Id, false);
                        }
                    }
                }

                // grpConfig is only set by CleanGroupConfig, so the radio-button enum header of
                // the 590 group is removed only when that item is hidden.
                if (grpConfig != null && item.Visible == GenericBool.False)
                {
                    ClearUI(GetSinglePanel(item.MasterType), grpConfig);
                }

                // Ids 2528 and 13 share the battery cleanup, with the parameters removed before
                // the header.
                if (item.Id == 2528 || item.Id == 13)
                {
                    CleanBatteryParameters(item, true);
                    CleanBatteryHeader(item, true);
                }
                else if (item.Id == JOYSTICK_ID)
                {
                    CleanJoystickParameters(item, true);
                    CleanJoystickHeader(item, true);
                }
                else if (item.SubConfig != null)
                {
                    // Keys start at 1 and rise in SubConfig order, so the first sub-item is
                    // cleared with key "1", the second with "2", and so on.
                    uint key = 1;
                    foreach (var i in item.SubConfig)
                    {
                        ClearUI(GetSinglePanel(i.MasterType), i, 0, false, false, false, key.ToString());
                        key++;
                    }
                }
                else
                    ClearUI(GetSinglePanel(item.MasterType), item, 0, false, false, false, "", prevType);
            }

            item.IsSelected = false;
            item.IsEnabled = true;
        }

        /// <summary>
        /// Reads only the first entry of GroupConfig; the caller checks that the group is
        /// non-empty. Each member that is not a radio-button enum is cleared now; the last
        /// radio-button enum found is handed back through grpConfig for the caller.
        /// </summary>
        private void CleanGroupConfig(ConfigFieldsItem item, ref ConfigFieldsItem grpConfig)
        {
            foreach (var i in item.GroupConfig.ElementAt(0).Value)
            {
                // Cleaning group header
                if (i.ControlType != ConfigControlType.RadioButton || i.DataType != ConfigDataType.EnumType)
                {
                    ClearUI(GetSinglePanel(item.MasterType), i);
                }
                else
                {
                    grpConfig = i;
                }
            }
        }

        /// <summary>
        /// Empties every tab whose content is a WrapPanel and collapses every tab, whatever its
        /// content.
        /// </summary>
        private void ResetTabs()
        {
            foreach (TabItem tab in tabConfigParam.Items)
            {
                if (tab.Content is WrapPanel wrapPanel) wrapPanel.Children.Clear();

                tab.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns the GroupBox named after the field's master and sub types, or null. For the
        /// status-display tab it counts all fields on that tab; otherwise it counts fields of the
        /// same master type with a different sub type. A count of zero, or a radio-button enum
        /// field, gives null.
        /// </summary>
        private GroupBox GetChildGroup(ConfigFieldsItem cfg)
        {
            GroupBox childGroup = null;
            if ((cfg.MasterType.Equals(mResourceManager.GetString("TAB_LCD_STATUS")) ? FieldList.Count(c => c.MasterType.Equals(mResourceManager.GetString("TAB_LCD_STATUS"))) : FieldList.Count(c => c.MasterType.Equals(cfg.MasterType) && !c.SubType.Equals(cfg.SubType))) > 0)
            {
                if (cfg.ControlType != ConfigControlType.RadioButton || cfg.DataType != ConfigDataType.EnumType)
                {
                    string childGrpName = pattern.Replace(cfg.MasterType, "") + "_" + pattern.Replace(cfg.SubType, "");
                    childGroup = GetSinglePanel(cfg.MasterType).FindName(childGrpName) as GroupBox;
                }
            }

            return childGroup;
        }

        /// <summary>
        /// clearID is passed by ref: if no label exists for it and the key is neither 610 nor 602,
        /// it falls back to prevID. Example: clearID 4 with no label and prevID 3 sets clearID to
        /// 3, and the caller sees 3.
        /// </summary>
        private void ClearSeqData(ConfigFieldsItem cfg, uint childCfgKey, Dictionary<uint, List<ConfigFieldsItem>> childCfgValue, WrapPanel wPanel, ref uint clearID, uint prevID, ConfigDeviceType prevType)
        {
            // Clear control by prevoius id if next is not sequence
            if (!((wPanel.FindName(pattern.Replace(mResourceManager.GetString("LBL_SWITCH_ID"), "") + "_" + (clearID).ToString() + "_" + pattern.Replace(cfg.MasterType, ""))) is TextBlock) && childCfgKey != 610 && childCfgKey != 602)
            {
                clearID = prevID;
            }

            // Control is not sequence and don't have childcfg, or control is sequence and have childcfg
            if (wPanel.FindName(pattern.Replace(mResourceManager.GetString("LBL_SWITCH_ID"), "") + "_" + (clearID).ToString() + "_" + pattern.Replace(cfg.MasterType, "")) is TextBlock || childCfgKey == 610 || childCfgKey == 602)
            {
                // Keys 610 and 602 have no row label, so only their row controls are removed.
                if (childCfgKey != 610 && childCfgKey != 602)
                {
                    ClearTextBlockControl(wPanel, (pattern.Replace(mResourceManager.GetString("LBL_SWITCH_ID"), "") + "_" + (clearID).ToString() + "_" + pattern.Replace(cfg.MasterType, "")));
                }

                // childCfgValue must hold an entry for clearID; the dictionary indexer throws for
                // a missing key.
                foreach (var item in childCfgValue[clearID])
                {
                    ClearSeqControls(wPanel, cfg, item, clearID);
                }

                // For field 590 after a Gal3 device, the extension controls stored under key 592
                // for this row are removed as well. They are named with the same scheme as the row
                // controls, and their combo boxes are treated as telegram boxes.
                if (prevType == ConfigDeviceType.Gal3)
                {
                    if (mDevice == null || supportLatch_Led)
                    {
                        if (cfg.Id == 590)
                        {
                            if (ConfigGeneralMethods.ConfigParamExtSequence.Any(c => c.Key == 592))
                            {
                                foreach (var ext in ConfigGeneralMethods.ConfigParamExtSequence.First(c => c.Key == 592).Value[592][clearID])
                                {
                                    if (ext.ControlType == ConfigControlType.TextBox)
                                    {
                                        ClearTextBoxControl(wPanel,
                                            (ext.Name.Contains('(') ? pattern.Replace(ext.Name.Remove(ext.Name.IndexOf('(')), "") : pattern.Replace(ext.Name, "")) + "_" + clearID.ToString() + "_" + pattern.Replace(cfg.MasterType, "") + "_" + cfg.Id);
                                    }
                                    else if (ext.ControlType == ConfigControlType.ComboBox)
                                    {
                                        ClearComboBoxControl(wPanel,
                                            (ext.Name.Contains('(') ? pattern.Replace(ext.Name.Remove(ext.Name.IndexOf('(')), "") : pattern.Replace(ext.Name, "")) + "_" + clearID.ToString() + "_" + pattern.Replace(cfg.MasterType, "") + "_" + cfg.Id, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds a row control's name: the item name cut before its first '(' and stripped by
        /// pattern, then clearID, the stripped master type and the field id. Example: "Delay(ms)",
        /// row 2, field 590 gives stripped("Delay") + "_2_" + stripped(master) + "_590". Radio
        /// buttons are removed as check boxes, and control types other than these three stay in
        /// place.
        /// </summary>
        private void ClearSeqControls(WrapPanel wPanel, ConfigFieldsItem cfg, ConfigFieldsItem item, uint clearID)
        {
            if (item.ControlType == ConfigControlType.TextBox)
            {
                ClearTextBoxControl(wPanel, (item.Name.Contains('(') ? pattern.Replace(item.Name.Remove(item.Name.IndexOf('(')), "") : pattern.Replace(item.Name, "")) + "_" + clearID.ToString() + "_" + pattern.Replace(cfg.MasterType, "") + "_" + cfg.Id);
            }
            else if (item.ControlType == ConfigControlType.RadioButton)
            {
                ClearCheckBoxControl(wPanel, (item.Name.Contains('(') ? pattern.Replace(item.Name.Remove(item.Name.IndexOf('(')), "") : pattern.Replace(item.Name, "")) + "_" + clearID.ToString() + "_" + pattern.Replace(cfg.MasterType, "") + "_" + cfg.Id);
            }
            else if (item.ControlType == ConfigControlType.ToggleButton)
            {
                ClearToggleControl(wPanel, (item.Name.Contains('(') ? pattern.Replace(item.Name.Remove(item.Name.IndexOf('(')), "") : pattern.Replace(item.Name, "")) + "_" + clearID.ToString() + "_" + pattern.Replace(cfg.MasterType, "") + "_" + cfg.Id);
            }
        }

        #endregion Private Events
    }
}
