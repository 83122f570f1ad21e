/*
 * Handles the ESAC and address-mode parts of the configuration view: it rebuilds dependent fields
 * when the ESAC toggle changes, removes address-mode parameters from their panels, resets the
 * whole UI, blocks two mutually exclusive test switches, and removes the battery/switch header
 * borders. Each method looks items up by numeric Id in the shared FieldList and moves them on or
 * off the screen through ClearUI, AddToUI, AddRemoveParam and the panel lookups GetSinglePanel and
 * GetMultiPanel. Toggle handlers get the config Id from the control's Name by dropping a prefix as
 * long as the CTRL_VALUE resource string. AllCleanAddressModeParams relies on
 * GetAddressFieldCounter and the visible-count helpers to tell which item is the last of its
 * group.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
using Newtonsoft.Json;
using System.Windows.Controls.Primitives;
using static Ralsanix.Common.ConfigGeneralMethods;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        /// <summary>
        /// Set the state of the ESAC ESAC_DEVICE_STATE and ESAC_CONTINUAL_STATE UI elements
        /// </summary>
        /// <param name="tbtn">ESAC_ENABLE control</param>
        private void SetEsacMode(System.Windows.Controls.Primitives.ToggleButton tbtn)
        {
            string name = tbtn.Name;
            var controlValue = mResourceManager.GetString("CTRL_VALUE");
            // The Id is the rest of the control name once the CTRL_VALUE prefix is removed. If the
            // rest is not a number, TryParse leaves configId at 0, which fails the Id 18 test, so
            // nothing happens.
            name = name.Substring(controlValue.Length);
            uint configId;
            uint.TryParse(name, out configId);
            if (FieldList.Exists(c => c.Id == configId) && configId == 18) //ESAC_ENABLE
            {
                ConfigFieldsItem cfg = FieldList.First(c => c.Id == configId);
                // First throws if Id 17 or 19 is missing from FieldList. These two items are the
                // dependents that are rebuilt whenever item 18 is toggled.
                ConfigFieldsItem cfgState = FieldList.First(c => c.Id == 17); //ESAC_DEVICE_STATE
                ConfigFieldsItem cfgContinual = FieldList.First(c => c.Id == 19); //ESAC_CONTINUAL_TCH

                // The selection flags are saved because ClearUI needs them for its padding
                // argument. The items are then deselected for the clear and get the saved flags
                // back before AddToUI runs.
                bool prevVisibleStateId2578 = cfgState.IsSelected;
                bool prevVisibleStateId2585 = cfgContinual.IsSelected;

                // Both branches do the same clear-and-restore sequence. They differ only in the
                // mode numbers passed to AddToUI: checked uses 1 and 16, unchecked uses 2 and 8.
                // Only the checked branch also empties the value of item 17.
                if ((tbtn.IsChecked == true))
                {
                    cfgState.Value = string.Empty;
                    // The padding flag is the inverse of the saved selection, so an item that was
                    // not selected is cleared with padding.
                    ClearUI(GetSinglePanel(cfgState.MasterType), cfgState, 0, !prevVisibleStateId2578);
                    cfgState.IsSelected = false;
                    ClearUI(GetSinglePanel(cfgContinual.MasterType), cfgContinual, 0, !prevVisibleStateId2585);
                    cfgContinual.IsSelected = false;
                    // The saved selection is put back before AddToUI so the item is re-added in
                    // the state it had before the clear.
                    cfgState.IsSelected = prevVisibleStateId2578;
                    AddToUI(GetSinglePanel(cfgState.MasterType), cfgState, 1);
                    cfgContinual.IsSelected = prevVisibleStateId2585;
                    AddToUI(GetSinglePanel(cfgContinual.MasterType), cfgContinual, 16);
                }
                else
                {
                    ClearUI(GetSinglePanel(cfgState.MasterType), cfgState, 0, !prevVisibleStateId2578);
                    cfgState.IsSelected = false;
                    ClearUI(GetSinglePanel(cfgContinual.MasterType), cfgContinual, 0, !prevVisibleStateId2585);
                    cfgContinual.IsSelected = false;
                    cfgState.IsSelected = prevVisibleStateId2578;
                    AddToUI(GetSinglePanel(cfgState.MasterType), cfgState, 2);
                    cfgContinual.IsSelected = prevVisibleStateId2585;
                    AddToUI(GetSinglePanel(cfgContinual.MasterType), cfgContinual, 8);
                }
            }
        }


        /// <summary>
        /// Set the state of the ESAC ESAC_ENABLE control for the loaded config
        /// </summary>
        /// <param name="cfg">ESAC_GROUP control</param>
        /// <param name="cfgEsac">ESAC_ENABLE control</param>
        /// <param name="tbtn">ESAC_ENABLE control</param>
        private void SetToggleForEsac(ConfigFieldsItem cfg, ConfigFieldsItem cfgEsac,
            System.Windows.Controls.Primitives.ToggleButton tbtn)
        {
            // Only the TSAC and BSAC group values change the toggle. Any other group value leaves
            // its checked and enabled state as it is.
            if (cfg.Value.Equals(mResourceManager.GetString("TSAC_MODE"))) //TSAC
            {
                // In TSAC mode ESAC is forced off. SetEsacMode then runs its unchecked branch so
                // items 17 and 19 are rebuilt to match, and the toggle is disabled after that.
                if (tbtn.IsChecked == true)
                {
                    tbtn.IsChecked = false;
                    SetEsacMode(tbtn);

                }
                tbtn.IsEnabled = false;
            }
            else if (cfg.Value.Equals(mResourceManager.GetString("BSAC_MODE"))) //BSAC
            {
                if (tbtn.IsChecked == true)
                {
                    // A checked toggle is turned off when item 17 is already selected or has no
                    // value. In both cases SetEsacMode then rebuilds 17 and 19 for whatever check
                    // state results. Find returns the first item with Id 17.
                    if (FieldList.Find(f => f.Id == 17).IsSelected
                        || string.IsNullOrEmpty(FieldList.Find(f => f.Id == 17).Value))
                    {
                        tbtn.IsChecked = false;
                    }
                    SetEsacMode(tbtn);
                }
                // In BSAC mode the toggle can be used only if the ESAC_ENABLE field item itself is
                // enabled.
                tbtn.IsEnabled = cfgEsac.IsEnabled;
            }
        }

        /// <summary>
        /// To hide all fields that assigned in a specific Address mode $TSAC or $BSAC or $MAC
        /// </summary>
        /// <param name="lstConfig">Target ConfigFieldItem List</param>
        /// <param name="config">An optional hide ConfigFieldItem indicator, Caution: the opresite operation is UnChecked Item</param>
        /// <param name="checkedClean">The address mode is unchecked</param>
        /// <param name="prevType">Config device type</param>
        private void AllCleanAddressModeParams(List<ConfigFieldsItem> lstConfig, ConfigFieldsItem config, bool checkedClean, ConfigDeviceType prevType)
        {
            int baseCnt = 0;
            int bsacCnt = 0;
            int tmacCnt = 0;
            int mcuGrpCnt = 0;
            // When checkedClean is true, each group's expected total is the full size of its
            // parameter list. Otherwise only members that are visible, or collapsed but selected,
            // are counted.
            int bsacVisibleNum = checkedClean ? BsacParams.Count : GetBsacVisibleCount(lstConfig);
            int tmacVisibleNum = checkedClean ? TmacParams.Count : GetTmacVisibleCount(lstConfig);
            // Base items are expected to number lstConfig.Count minus the BSAC, TMAC and MCU-group
            // totals. For example, 10 items with 3 BSAC, 2 TMAC and 1 MCU-group item leave 4 base
            // items.
            int mcuGroupItems = lstConfig.Count(v => v.Id == MCU_GROUP_ID);

            foreach (ConfigFieldsItem lstItem in lstConfig)
            {
                // Item 18, the MCU and MAC-mode group items, and visible items are always
                // processed. Other items are processed only when checkedClean is set.
                if (checkedClean || (lstItem.Id == 18) || lstItem.Id == MCU_GROUP_ID || lstItem.Id == MAC_MODE_GROUP_ID || lstItem.Visible == Visibility.Visible)
                {
                    // SAC switch parameters are not cleared here; EnableDisableSacParams deals
                    // with them after the loop. The FCFS release timeout still counts toward
                    // baseCnt so the base total stays consistent.
                    if (SacSwitchParams.Exists(c => c.Id == lstItem.Id))
                    {
                        if (lstItem.Id == FCFS_RELEASE_TIMEOUT_ID)
                        {
                            baseCnt++;
                        }
                        continue;
                    }
                    //to Sum up the number of individual parameters
                    GetAddressFieldCounter(lstItem, ref baseCnt, ref bsacCnt, ref tmacCnt, ref mcuGrpCnt);
                    // The item passed as config is counted but not cleared in the loop, because it
                    // is handled separately after the loop. The release timeout is counted but not
                    // cleared either.
                    if ((config != null && lstItem.Id == config.Id) || (lstItem.Id == FCFS_RELEASE_TIMEOUT_ID))
                    {
                        continue;
                    }

                    // paddingStyle is true while the item's group counter is still below the
                    // group's expected total, which means the item is not the last of its group.
                    // In the 4-base-item example, the fourth base item gets false and is cleared
                    // without padding.
                    bool paddingStyle = ((BsacParams.Exists(b => b.Id == lstItem.Id) && bsacCnt != bsacVisibleNum ||
                        TmacParams.Exists(t => t.Id == lstItem.Id) && tmacCnt != tmacVisibleNum ||
                        ((!BsacParams.Exists(b => b.Id == lstItem.Id) && !TmacParams.Exists(b => b.Id == lstItem.Id) && lstItem.Id != MCU_GROUP_ID) &&
                        baseCnt != lstConfig.Count - bsacVisibleNum - tmacVisibleNum - mcuGroupItems)) || (lstItem.Id == MCU_GROUP_ID && mcuGrpCnt != mcuGroupItems));
                    var wrapPanel = GetSinglePanel(lstItem.MasterType);
                    ClearUI(wrapPanel, lstItem, 0, paddingStyle, true, false, "", prevType);
                    FieldList.First(c => c.Id == lstItem.Id).IsSelected = false;
                    // With no indicator item, and for the two group items, IsEnabled is left
                    // unchanged. Otherwise an item stays enabled only if it is still visible.
                    FieldList.First(c => c.Id == lstItem.Id).IsEnabled = (config == null || lstItem.Id == MCU_GROUP_ID || lstItem.Id == MAC_MODE_GROUP_ID) ?
                        FieldList.First(c => c.Id == lstItem.Id).IsEnabled : FieldList.First(c => c.Id == lstItem.Id).Visible == Visibility.Visible;
                    // Clearing the timed-release item also passes lstItem.IsSelected for its
                    // release-timeout parameter to AddParameterToScreen.
                    if (lstItem.Id == FCFS_TIMED_RELEASE_ID)
                    {
                        AddParameterToScreen(FCFS_RELEASE_TIMEOUT_ID, lstItem.IsSelected);
                    }
                }
                else if (lstItem.Id == FCFS_RELEASE_TIMEOUT_ID)
                {
                    // A skipped release timeout is still counted so later base items compare
                    // against the full base total.
                    baseCnt++;
                }
            }

            //To re-arrange once again the param list
            if (config != null)  //sono single item
            {
                //clean the indicator param
                config.IsSelected = false;
                // The indicator item is deselected first and then removed through AddRemoveParam.
                // Its IsEnabled then follows the same visibility rule used in the loop.
                AddRemoveParam(config, false, false, prevType);
                config.IsEnabled = (config.Id == MCU_GROUP_ID || config.Id == MAC_MODE_GROUP_ID) ?
                    config.IsEnabled : config.Visible == Visibility.Visible;
            }
            // Runs last so the SAC switch parameters, skipped in the loop, are updated for the
            // whole list.
            EnableDisableSacParams(ref lstConfig, false);
        }

        /// <summary>
        /// Cleanup the UI by removing all configuration parameters.
        /// </summary>
        private bool CleanupUI(Common.Infrastructure.ConfigDeviceType prevType)
        {
            // Order: reset the state, clean the panels for the previous device type, then reload
            // with an empty file name. The result comes from LoadConfigParam.
            ResetConfig();
            CleanConfig(prevType);
            LoadConfigFile(string.Empty, false);
            return LoadConfigParam(false);
        }

        /// <summary>
        /// Cleanup the UI by removing all configuration parameters. Also clear the list of config sets.
        /// </summary>
        private bool CleanConfigSets(ConfigDeviceType prevType = ConfigDeviceType.None)
        {
            bool success = CleanupUI(prevType);
            // The config-set list is emptied and the main checkbox unchecked even when CleanupUI
            // returns false.
            lstConfigSets.Items.Clear();
            lstConfigSets.Items.Refresh();
            fieldMainCheckBox.IsChecked = false;
            return success;
        }

        /// <summary>
        /// Counter the specific number of individual parameter groups
        /// </summary>
        /// <param name="item">part of FieldList element</param>
        /// <param name="bsacCnt">BSAC params counter</param>
        /// <param name="tmacCnt">TMAC params counter</param>
        private void GetAddressFieldCounter(ConfigFieldsItem item, ref int cnt, ref int bsacCnt, ref int tmacCnt, ref int mcuGroupCnt)
        {
            // Each item raises exactly one counter. BSAC membership is checked before TMAC, then
            // the MCU group, and everything else counts as base.
            if (BsacParams.Exists(b => b.Id == item.Id))
            {
                bsacCnt++;
            }
            else if (TmacParams.Exists(t => t.Id == item.Id))
            {
                tmacCnt++;
            }
            else if (item.Id == MCU_GROUP_ID)
            {
                mcuGroupCnt++;
            }
            else
            {
                cnt++;
            }
        }

        /// <summary>
        /// Counts BSAC members that are Visible, or Collapsed but selected. A Hidden item is not
        /// counted.
        /// </summary>
        private int GetBsacVisibleCount(List<ConfigFieldsItem> lstConfig)
        {
            return lstConfig.Count(v => BsacParams.Exists(b => b.Id == v.Id) &&
            (v.Visible == Visibility.Visible || (v.Visible == Visibility.Collapsed && (v.IsSelected))));
        }

        /// <summary>
        /// Same rule as the BSAC count, applied to TMAC members.
        /// </summary>
        private int GetTmacVisibleCount(List<ConfigFieldsItem> lstConfig)
        {
            return lstConfig.Count(v => TmacParams.Exists(t => t.Id == v.Id) &&
            (v.Visible == Visibility.Visible || (v.Visible == Visibility.Collapsed && (v.IsSelected))));
        }

        /// <summary>
        /// Set the 711 STOP_SWITCH_TEST or 706 RAPID_START_TEST controls by mutual control
        /// </summary>
        /// <param name="tbtn">Status of two controls</param>
        private void SetRapidSwitch(System.Windows.Controls.Primitives.ToggleButton tbtn)
        {
            string name = tbtn.Name;
            var controlValue = mResourceManager.GetString("CTRL_VALUE");
            name = name.Substring(controlValue.Length);
            uint configId;
            uint.TryParse(name, out configId);
            // The toggle Id comes from the control name in the same way as in SetEsacMode. Turning
            // on either of the two switches is refused while the other one is selected with a true
            // value.
            if (FieldList.Exists(c => c.Id == configId))
            {
                //711 STOP_SWITCH_TEST
                if (configId == 711 && FieldList.Exists(f => f.Id == STOP_SWITCH_TEST_ID))
                {
                    ConfigFieldsItem cfg = FieldList.Find(c => c.Id == STOP_SWITCH_TEST_ID);
                    // The stored value is lower-cased before it is compared with BOOL_TRUE_VALUE.
                    // A match unchecks the toggle that was just pressed and shows a warning; the
                    // {0} in the message becomes a newline.
                    if (cfg.IsSelected && (cfg.Value.ToLower().Equals(BOOL_TRUE_VALUE)))
                    {
                        tbtn.IsChecked = false;
                        RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                            string.Format(mResourceManager.GetString("ERRMSG_STOP_SWITCH_TEST_PRESS"), Environment.NewLine),
                            MessageBoxButton.OK, Common.Infrastructure.MessageBoxImage.Warning);
                    }
                }
                //706 RAPID_START_TEST
                else if (configId == STOP_SWITCH_TEST_ID)
                {
                    // Mirror of the branch above. Pressing the STOP_SWITCH_TEST_ID control is
                    // refused while item 711 is selected and true.
                    if (FieldList.Exists(f => f.Id == 711))
                    {
                        ConfigFieldsItem cfg = FieldList.Find(c => c.Id == 711);
                        if (cfg.IsSelected && (cfg.Value.ToLower().Equals(BOOL_TRUE_VALUE)))
                        {
                            tbtn.IsChecked = false;
                            RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                                string.Format(mResourceManager.GetString("ERRMSG_RAPID_START_PRESS"), Environment.NewLine),
                                MessageBoxButton.OK, Common.Infrastructure.MessageBoxImage.Warning);
                        }
                    }
                }
            }
        }

        #region Method to handle Switch Group UI Header and visibility

        /// <summary>
        /// Removes or hides the header labels of fields 2528 and 13 inside their border. When
        /// clearAll is in effect, it also removes the border and, once empty, its wrap panel.
        /// </summary>
        private void CleanBatteryHeader(ConfigFieldsItem config, bool clearAll)
        {
            try
            {
                var singlePanel = GetSinglePanel(config.MasterType);
                if (singlePanel != null)
                {
                    // The wrap panel name is built from the master type, subtype and display
                    // group, each with the pattern regex's matches removed.
                    var wrapName = string.Format(mResourceManager.GetString("WRAP_INITIAL"),
                        (pattern.Replace(config.MasterType, "") + "_" +
                        pattern.Replace(config.SubType, "") + "_" +
                        pattern.Replace(config.DisplayGroup, "")));
                    var wrapPanel = GetMultiPanel(config.MasterType, wrapName);
                    if (wrapPanel != null)
                    {
                        // A clearAll passed in as true is kept. Otherwise clearAll becomes true
                        // only when each of fields 2528 and 13 is either absent or visible and not
                        // selected.
                        clearAll = (!clearAll) ? ((FieldList.Exists(f => f.Id == 2528) &&
                        (!FieldList.First(f => f.Id == 2528).IsSelected && FieldList.First(f => f.Id == 2528).Visible == Visibility.Visible)) ||
                        !FieldList.Exists(f => f.Id == 2528)) && ((FieldList.Exists(f => f.Id == 13) &&
                        (!FieldList.First(f => f.Id == 13).IsSelected && FieldList.First(f => f.Id == 13).Visible == Visibility.Visible)) ||
                        !FieldList.Exists(f => f.Id == 13)) : clearAll;  //for single item processing

                        string objName = mResourceManager.GetString("CTRL_BORDER") + "_" + pattern.Replace(config.MasterType, "") + "_" + (2528).ToString();
                        // All further work needs the border named for field 2528 under this master
                        // type. Without it, only the empty-panel step below can run.
                        if (wrapPanel.FindName(objName) is Border border) //find last child border
                        {
                            wrapName = string.Format(mResourceManager.GetString("WRAP_INITIAL"),
                                (mResourceManager.GetString("CTRL_BORDER_HEADER") + pattern.Replace(config.MasterType, "") + "_" +
                                pattern.Replace(config.SubType, "")));
                            WrapPanel wrapPanel1 = GetMultiPanel(config.MasterType, wrapName);
                            if (wrapPanel1 != null)
                            {
                                // Without clearAll, only the label of the config's own Id is
                                // handled, and it is collapsed rather than removed.
                                if (config.Id == 2528 || (clearAll && FieldList.Exists(f => f.Id == 2528) &&
                                    FieldList.First(f => f.Id == 2528).Visible == Visibility.Visible))
                                {
                                    //2528	ChargerHDR_1_LEADACID	Switch_1_Panel_1
                                    ConfigFieldsItem cfg = FieldList.First(f => f.Id == 2528);
                                    // Label names use the CTRL_BORDER_HEADER prefix, the field
                                    // Name with pattern matches removed, and the field Id.
                                    objName = mResourceManager.GetString("CTRL_BORDER_HEADER") + pattern.Replace(cfg.Name, "") + "_" + (2528).ToString();
                                    if(clearAll)
                                    {
                                        ClearLabelControl(wrapPanel1, objName);
                                    }
                                    else
                                    {
                                        Label label = wrapPanel1.FindName(objName) as Label;
                                        label.Visibility = Visibility.Collapsed;
                                    }
                                }
                                if (config.Id == 13 || (clearAll && FieldList.Exists(f => f.Id == 13) &&
                                    FieldList.First(f => f.Id == 13).Visible == Visibility.Visible))
                                {
                                    //13	ChargerHDR_1_SWITCH	  Battery_0_Panel_1
                                    foreach (var cfg in FieldList.First(f => f.Id == 13).SubConfig)
                                    {
                                        // Field 13 has one header label per SubConfig entry, each
                                        // named after that entry with the suffix _13.
                                        objName = mResourceManager.GetString("CTRL_BORDER_HEADER") + pattern.Replace(cfg.Name, "") + "_" + (13).ToString();
                                        if (clearAll)
                                        {
                                            ClearLabelControl(wrapPanel1, objName);
                                        }
                                        else
                                        {
                                            Label label = wrapPanel1.FindName(objName) as Label;
                                            label.Visibility = Visibility.Collapsed;
                                        }
                                    }
                                }
                                if (clearAll)
                                {
                                    // The header panel is taken out of the border and its name
                                    // unregistered before the border itself is removed and
                                    // unregistered, so the names are free when the border is built
                                    // again.
                                    border.Child = null;  //remove the config-1
                                    border.UnregisterName(wrapPanel1.Name);
                                    wrapPanel.Children.Remove(border); //remove all
                                    wrapPanel.UnregisterName(border.Name);
                                }
                            }
                        }
                        // The wrap panel is removed from the single panel only once it has no
                        // children left.
                        if (clearAll && wrapPanel.Children != null && wrapPanel.Children.Count == 0)
                        {
                            singlePanel.Children.Remove(wrapPanel);
                            singlePanel.UnregisterName(wrapPanel.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a label that FindName does not find, is passed to the
                // plugin's Result method as an error instead of being thrown again.
                mConfigurationPlugin.Result(EnumLogLevel.Error, ex.Message, ex, false);
            }
        }
        #endregion
    }
}
