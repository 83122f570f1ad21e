/*
 * Keeps linked configuration parameters consistent in the configuration view, and maintains the
 * config-set tree, the sub-tabs and the reconnection step. Checking or unchecking a field goes
 * through AddRemoveFromScreen, then AddRemoveDependentConfig, then DrawClearParam, and that path
 * adds or removes the dependent fields as well. Most methods read and change the shared FieldList
 * and the static dictionaries in ConfigGeneralMethods, so the order of calls matters.
 * SetSelectedConfig, for example, clears the screen, rebuilds FieldList, loads the saved set and
 * only then saves. Reconnect blocks its thread while it retries BLE pairing, then closes the
 * progress window on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Device;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using Color = System.Windows.Media.Color;
using ComboBox = System.Windows.Controls.ComboBox;
using ConfigGeneralMethods = Ralsanix.Common.ConfigGeneralMethods;
using GeneralMethods = Ralsanix.Common.GeneralMethods;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        /// <summary>
        /// Removes every config set named in nodes from the five per-set dictionaries, then prunes
        /// the parent map. A parent named in nodes loses its whole entry. Any other parent only
        /// loses the children named in nodes.
        /// </summary>
        private void UpdateConfigSetAndParam(ref List<string> nodes)
        {
            // Counts down by position, so removing the entry at i leaves the entries still to
            // visit (positions below i) where they were.
            for (var i = ConfigGeneralMethods.ConfigParamSet.Count - 1; i >= 0; i--)
            {
                var display = ConfigGeneralMethods.ConfigParamSet.ElementAt(i).Key;

                if (nodes.Contains(display))
                {
                    ConfigGeneralMethods.ConfigSetChannel.Remove(display);
                    ConfigGeneralMethods.ConfigParamSet.Remove(display);
                    ConfigGeneralMethods.ConfigSetParamChildSequence.Remove(display);
                    ConfigGeneralMethods.ConfigSetParamExtSequence.Remove(display);
                    ConfigGeneralMethods.ConfigSetParamIterative.Remove(display);
                }
            }

            for (var i = ConfigGeneralMethods.ConfigParamSetParent.Count - 1; i >= 0; i--)
            {
                var display = ConfigGeneralMethods.ConfigParamSetParent.ElementAt(i).Key;

                if (nodes.Contains(display))
                {
                    ConfigGeneralMethods.ConfigParamSetParent.Remove(display);
                }
                else
                {
                    var childList = ConfigGeneralMethods.ConfigParamSetParent.ElementAt(i).Value;

                    // Runs backwards so that RemoveAt(j) does not shift a child that has not yet
                    // been checked.
                    for (var j = childList.Count - 1; j >= 0; j--)
                    {
                        if (nodes.Contains(childList[j]))
                        {
                            // ElementAt(i).Value is the same list as childList, so the child is
                            // removed from the stored list itself.
                            ConfigGeneralMethods.ConfigParamSetParent.ElementAt(i).Value.RemoveAt(j);
                        }
                    }
                }
            }
        }

        private void Reconnect(ref string message)
        {
            // The do-while makes at least one attempt, even when the retry count is zero or
            // negative.
            var retryCount = GeneralMethods.GetRetryCount();
            // Stays false until pairing reports STATE_WAIT_FOR_CODE, after which every later
            // PairBle call in the loop passes true as its last argument.
            var isCode = false;

            //tr loop bcz sometimes win commission takes time to reappear after successfull reset
            Task.Run(async () => await Task.Delay(5000)).Wait();
            // Every pass uses up one retry, including passes where the BLE watcher fails to start.
            do
            {
                if (GeneralMethods.StartBleDeviceWatcher())
                {
                    // The password is read before pairing and written back at the end of the pass.
                    // A successful connect leaves the loop through break before that restore runs.
                    var pwd = GeneralMethods.password;
                    ((mDevice as RalsanixDevice)).PairBle(GeneralMethods.SelectedDeviceDetail, false, out message, isCode);
                    
                    if (GeneralMethods.PairStatus == PAIR_INIT_STATE.STATE_WAIT_FOR_CODE)
                    {
                        isCode = true;
                    }

                    // Connect is tried only when pairing returned the SUCCESS text. If Connect
                    // fails, PairBle is called once more with its second argument true before the
                    // next retry.
                    if (message.Equals(mResourceManager.GetString("SUCCESS")))
                    {
                        if (((mDevice as RalsanixDevice)).Connect(GeneralMethods.SelectedDeviceId, false, out message))
                        {
                            // isConfigSet becomes true only here. After all retries fail it keeps
                            // its earlier value, and message holds the text of the last call.
                            isConfigSet = true;
                            break;
                        }

                        ((mDevice as RalsanixDevice)).PairBle(GeneralMethods.SelectedDeviceDetail, true, out message, false);
                    }

                    ConfigGeneralMethods.SetPassword(pwd);
                }

                retryCount--;
            } while (retryCount > 0);

            // pgBar is a UI object, so it is closed and cleared through the Dispatcher. This runs
            // whether or not the connection succeeded.
            this.Dispatcher.Invoke(() =>
            {
                if (pgBar != null)
                {
                    pgBar.Close();
                }

                pgBar = null;
            });
        }

        private void HandleNotesConfig()
        {
            // First throws if FieldList has no notes field.
            var noteConfigItem = FieldList.First(f => f.Id == NOTES_ID);

            // Notes is selected and added when the main checkbox is unchecked, so the notes field
            // stays on screen while the other fields are cleared.
            if (fieldMainCheckBox.IsChecked == false && noteConfigItem.IsEnabled &&
                noteConfigItem.IsSelected == false)
            {
                noteConfigItem.IsSelected = true;
                AddRemoveParam(noteConfigItem, false, false);
            }
        }

        private void SelectDeviceType(object sender)
        {
            if (sender == null)
                return;

            // SetInitialConfig runs and callBack is raised before the combo selection changes.
            SetInitialConfig();
            callBack = true;
            // An initiator device is shown under the remote type's description, and every other
            // type under its own description.
            cmb_DeviceType.SelectedItem =
                (GeneralMethods.DeviceType == ConfigDeviceType.INITIATOR_E
                    ? ConfigDeviceType.REMOTE_E
                    : GeneralMethods.DeviceType).GetDescription();
        }

        /// <summary>
        /// Sets an item's selection from the main checkbox and applies the item's linked fields.
        /// IsChecked.Value throws if the checkbox is in its indeterminate (null) state.
        /// </summary>
        private void AddRemoveFromScreen(ConfigFieldsItem item, ref bool? isAddressSet)
        {
            if (ConfigGeneralMethods.AddressModeParams.Exists(a => a.Id == item.Id))
            {
                // Traced through to the end of this branch: true becomes false and then true,
                // false becomes true, and null stays null.
                isAddressSet = isAddressSet == true ? false : isAddressSet;
                item.IsSelected = fieldMainCheckBox.IsChecked.Value;
                AddAddressModeParam(item, item.IsSelected);

                if (isAddressSet != null)
                {
                    isAddressSet = true;
                }
            }
            else
            {
                item.IsSelected = fieldMainCheckBox.IsChecked.Value;
                AddRemoveDependentConfig(item, true);

                // When field 790 is being selected, the LCD status component for field 780 is also
                // initialised.
                if (item.Id == 790u && item.IsSelected)
                {
                    SetLCDStatusComponent(null, false, 780u, initTime: true);
                }
            }
        }

        /// <summary>
        /// Maps a field id to the fields that must follow its selection. Some links apply both
        /// ways; others (SAFE_D_ID, 5, FCFS_TIMED_RELEASE_ID, 709, 500) act only when the field is
        /// deselected.
        /// </summary>
        private void AddRemoveDependentConfig(ConfigFieldsItem item, bool mainCheck)
        {
            if (item.Id == 700u)
            {
                AddParameterToScreen(PROGRAM_TYPE_ID, item.IsSelected);
            }
            else if (item.Id == 2528u)
            {
                AddParameterToScreen(25, item.IsSelected);
                AddParameterToScreen(28, item.IsSelected);
            }
            else if (item.Id == STARTUP_AUTO_RESYNC_ID && !isOldStartResync)
            {
                AddParameterToScreen(START_RESYNC_ID, item.IsSelected);
            }
            else if (item.Id == 705u)
            {
                AddParameterToScreen(REM_LEGACY_CODE_ID, item.IsSelected);
                AddParameterToScreen(ELEC_SW_SELECTION_ID, item.IsSelected);
            }
            else if (item.Id == 790u)
            {
                AddParameterToScreen(780u, item.IsSelected);
                // Every page parameter in FieldList except field 790 itself follows the selection
                // of 790.
                ConfigGeneralMethods.PageParams.ForEach(config =>
                {
                    if (FieldList.Exists(f => f.Id == config.Id && f.Id != item.Id))
                    {
                        var field = FieldList.First(c => c.Id == config.Id);
                        AddParameterToScreen(field.Id, item.IsSelected);
                    }
                });

                AddRemoveLcdStatusparams(item.IsSelected, false, false);
            }
            else if (item.Id == SAFE_D_ID && !item.IsSelected)
            {
                AddParameterToScreen(PROX_STOP_THRESHOLD_ID, item.IsSelected);
            }
            else if (item.Id == 5u && !item.IsSelected)
            {
                AddParameterToScreen(1u, item.IsSelected);
            }
            else if (item.Id == FCFS_TIMED_RELEASE_ID && !item.IsSelected)
            {
                AddParameterToScreen(FCFS_RELEASE_TIMEOUT_ID, item.IsSelected);
            }
            else if (item.Id == 709u && !item.IsSelected)
            {
                AddParameterToScreen(710u, item.IsSelected);
                AddParameterToScreen(TEL_TRANSMIT_RATE_ID, item.IsSelected);
            }
            else if (item.Id == 500u && !item.IsSelected)
            {
                AddParameterToScreen(FEEDBACK_TEL_LENGTH_ID, item.IsSelected);

                // First throws if either group is missing from FieldList.
                var macModeGroup = FieldList.First(f => f.Id == MAC_MODE_GROUP_ID);
                var mcuGroup = FieldList.First(f => f.Id == MCU_GROUP_ID);

                // Here item is deselected, so this test passes only when the group is still
                // selected. The group is then deselected and its address-mode parameters are
                // updated.
                if (macModeGroup != null && macModeGroup.IsSelected != item.IsSelected)
                {
                    macModeGroup.IsSelected = false;
                    AddAddressModeParam(macModeGroup);
                }

                if (mcuGroup != null && mcuGroup.IsSelected != item.IsSelected)
                {
                    mcuGroup.IsSelected = false;
                    AddAddressModeParam(mcuGroup);
                }
            }

            if (mainCheck)
            {
                DrawClearParam(item);
            }

            // A deselected field loses its value, so a later save does not carry it.
            if (!item.IsSelected)
            {
                item.Value = String.Empty;
            }
        }

        /// <summary>
        /// Applies a selection to the LCD status fields found in FieldList. excLcdComponent skips
        /// field 1000. isReset updates each field's toggle button in place instead of adding or
        /// removing the field.
        /// </summary>
        private void AddRemoveLcdStatusparams(bool isSelected, bool isReset, bool excLcdComponent)
        {
            ConfigGeneralMethods.LcdStatusParams.ForEach(config =>
            {
                if (FieldList.Exists(fl => fl.Id == config.Id))
                {
                    if (!excLcdComponent || (excLcdComponent && config.Id != 1000u))
                    {
                        var field = FieldList.First(f => f.Id == config.Id);
                        var defaultVal = field.Value;

                        if (isReset)
                        {
                            // The button is found by name: the CTRL_VALUE text followed by the
                            // field id.
                            var toggleButton =
                                (ToggleButton) this.FindName(mResourceManager.GetString("CTRL_VALUE") +
                                                             config.Id);

                            if (toggleButton != null)
                            {
                                if (!isSelected)
                                {
                                    toggleButton.IsChecked = false;
                                }

                                // Traced: field 1000 is enabled when selecting. Any other field is
                                // enabled only when selecting with excLcdComponent set.
                                // Deselecting always disables.
                                toggleButton.IsEnabled = config.Id == 1000u ||
                                                         !isSelected || excLcdComponent
                                    ? isSelected
                                    : false;
                            }
                        }
                        else
                        {
                            AddParameterToScreen(field.Id, isSelected);
                        }

                        // defaultVal is the value read before any change above. A non-1000 field
                        // that held true and is now being deselected has its LCD component reset.
                        if (field.Id != 1000u && !isSelected && !string.IsNullOrEmpty(defaultVal) &&
                            defaultVal.Equals(BOOL_TRUE_VALUE, StringComparison.OrdinalIgnoreCase))
                        {
                            SetLCDStatusComponent(null, false, field.Id, false);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Draw and clear params which are linked
        /// </summary>
        /// <param name="item"></param>
        private void DrawClearParam(ConfigFieldsItem item)
        {
            // Fields 2 and 9 are linked to the country field. When their selection differs from
            // the country field's, and field 2 is enabled, the channel data is redrawn for the
            // item's selection.
            if (item.Id == 2u || item.Id == 9u)
            {
                if (FieldList.Find(f => f.Id == COUNTRY_ID).IsSelected !=
                    item.IsSelected)
                {
                    if (FieldList.Find(f => f.Id == 2u).IsEnabled)
                    {
                        // The selection is flipped before AddChannelDataOnScreen (for field 2 only
                        // if it is enabled, for field 9 always) and restored after it.
                        var isSelected = item.IsSelected;

                        if ((item.Id == 2u && item.IsEnabled) ||
                            item.Id == 9u)
                        {
                            item.IsSelected = !isSelected;
                        }

                        AddChannelDataOnScreen(isSelected);

                        item.IsSelected = isSelected;
                        AddRemoveParam(item);
                        return;
                    }
                }
            }

            // For channel, country, edition and range the selection is inverted and AddRemoveParam
            // is not called, so these fields do not add or remove themselves here.
            if ((item.Id == CHANNEL_ID || item.Id == COUNTRY_ID ||
                 item.Id == EDITION_ID || item.Id == RANGE_ID))
            {
                item.IsSelected = !item.IsSelected;
            }
            else
            {
                AddRemoveParam(item);
            }
        }

        /// <summary>
        /// Inserts one sub-tab per key of ConfigTabList, in list order at positions 0, 1, 2…, ahead
        /// of any tabs already present. Returns false and logs the error if building any tab
        /// throws.
        /// </summary>
        private bool AddTabItems()
        {
            try
            {
                int count = 0;
                // ToList takes a snapshot of the keys before the loop starts.
                foreach (var key in ConfigGeneralMethods.ConfigTabList.Select(m => m.Key).ToList())
                {
                    // The header is the key itself. The name is the TAB_INITIAL format applied to
                    // the key with pattern matches removed, and the wrap panel is named the same
                    // way.
                    var tabItem = new TabItem
                    {
                        Header = key,
                        Name = string.Format(mResourceManager.GetString("TAB_INITIAL"),
                            pattern.Replace(key, "")),
                        Style = FindResource("subTabItemStyle") as Style
                    };
                    var wrapPanel = AddWrapPanel(string.Format(
                        mResourceManager.GetString("WRAP_INITIAL"), pattern.Replace(key, "")));

                    tabItem.Content = wrapPanel;
                    tabConfigParam.Items.Insert(count, tabItem);
                    count++;
                }

                ResetTabs();
                return true;
            }
            catch (Exception ex)
            {
                mConfigurationPlugin.Result(EnumLogLevel.ERROR,
                    mResourceManager.GetString("ERRMSG_LOAD_TAB_FAIL"), ex, true);
                return false;
            }
        }

        /// <summary>
        /// Switches the screen to config set current. When compare is false and the name has not
        /// changed, nothing happens.
        /// </summary>
        private void SetSelectedConfig(string current, string previous, bool compare)
        {
            if (!compare && current.Equals(previous))
                return;

            cmb_ParentConfigSet.SelectedIndex = 0;

            if (ConfigGeneralMethods.ConfigParamSet.Keys.Contains(current))
            {
                // The parent combo selects the single parent whose child list holds current. If no
                // parent, or more than one, holds it, currentConfigSelected is selected instead.
                cmb_ParentConfigSet.SelectedItem =
                    ConfigGeneralMethods.ConfigParamSetParent.Values.Count(c => c.Contains(current)) == 1
                        ? ConfigGeneralMethods.ConfigParamSetParent.First(c => c.Value != null &&
                                                                               c.Value.Contains(current)).Key
                        : currentConfigSelected;

                // A failed clean stops the switch before FieldList is touched.
                if (!CleanConfig())
                    return;
                
                FieldList = new List<ConfigFieldsItem>();
                UpdateFieldList(current);
                // FieldList becomes a new list holding the same item objects as the stored set, so
                // changes to the items also show in ConfigParamSet.
                FieldList =
                    new List<ConfigFieldsItem>(ConfigGeneralMethods.ConfigParamSet
                        .First(c => c.Key.Equals(current)).Value);

                if (!LoadSavedConfigSet(setDefault, true))
                {
                    return;
                }

                // After a successful load the set is saved straight away through the save button's
                // handler, with no sender.
                BtnSave_Click(null, null);
            }

            else if (!string.IsNullOrEmpty(previous))
            {
                // An unknown set name falls back to reloading the configuration when a previous
                // name exists.
                CleanAndSelectAnotherConfig(previous);
            }
        }

        private void CleanAndSelectAnotherConfig(string previous)
        {
            // Unlike SetSelectedConfig, the result of CleanConfig is ignored here and loading
            // always goes on.
            CleanConfig();
            ConfigGeneralMethods.LoadConfigFile(string.Empty, false);
            LoadConfigParam(false);

            if (!string.IsNullOrEmpty(previous))
            {
                FieldList.First(f => f.Id == NOTES_ID).IsSelected = true;
                AddRemoveParam(FieldList.First(f => f.Id == NOTES_ID), false, false);
            }
        }

        private static void SetDefaultConfig(string configName)
        {
            // DefaultConfig is static, so every instance of the view sees the same value.
            DefaultConfig = configName;
        }

        /// <summary>
        /// Returns the value to store for a field. Country, edition and range return the code of
        /// the selected entry, looked up by its display value. Empty values and all other fields
        /// return item.Value unchanged.
        /// </summary>
        private string GetConfigValue(ConfigFieldsItem item, bool isSelected, ref ConfigFieldsItem tempConfig)
        {
            if (!string.IsNullOrEmpty(item.Value))
            {
                if (item.Id == COUNTRY_ID && isSelected &&
                    CountryList.Count > 0 && CountryList.Any(c => c.Value.Equals(selectedCountry)))
                {
                    return CountryList.First(c => c.Value.Equals(selectedCountry)).Code.ToString();
                }

                if (item.Id == EDITION_ID && isSelected &&
                    EditionList.Count > 0 && EditionList.Any(c => c.Value.Equals(selectedEdition)))
                {
                    return EditionList.First(c => c.Value.Equals(selectedEdition)).Code.ToString();
                }

                if (item.Id == RANGE_ID && isSelected &&
                    RangeList.Count > 0 && RangeList.Any(c => c.Value.Equals(selectedRange)))
                {
                    return RangeList.First(c => c.Value.Equals(selectedRange)).Code.ToString();
                }

                // For an LCD status field other than 1000 whose value is true, sub-items 6 and 7
                // of its group in tempConfig get the ids of the chosen system variable and data
                // type. Boolean.Parse throws on any value that is not true or false.
                if (ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id == item.Id && c.Id != 1000u) &&
                    Boolean.Parse(item.Value) && tempConfig.IsEnabled)
                {
                    // The left or right selection is used for the matching config id. Every other
                    // LCD field uses the center selection.
                    tempConfig.GroupConfig[item.Id].First(c => c.Id == 6u).Value =
                        ConfigGeneralMethods.LcdSysVariables.First(s =>
                            s.Description.Equals(item.Id == LCD_LEFT_COMP_CONFIG
                                ? selectedLeftCompSvar
                                : item.Id == LCD_RIGHT_COMP_CONFIG
                                    ? selectedRightCompSvar
                                    : selectedCenterCompSvar)).Id
                        .ToString();

                    tempConfig.GroupConfig[item.Id].First(c => c.Id == 7u).Value =
                        ConfigGeneralMethods.LcdDataTypes.First(s =>
                            s.Description.Equals(item.Id == LCD_LEFT_COMP_CONFIG
                                ? selectedLeftCompDtype
                                : item.Id == LCD_RIGHT_COMP_CONFIG
                                    ? selectedRightCompDtype
                                    : selectedCenterCompDtype)).Id
                        .ToString();
                }
            }

            // The LCD branch writes into tempConfig but still returns the field's own value.
            return item.Value;
        }
        /// <summary>
        /// Adds, depth-first and parent before children, the tooltip text of every descendant of
        /// treeNode, but not of treeNode itself. Every child must be a TreeViewItem, or the foreach
        /// cast throws.
        /// </summary>
        private void TreeItemRecursive(TreeViewItem treeNode, ref List<string> nodes)
        {
            if (treeNode.Items != null)
            {
                foreach (TreeViewItem item in treeNode.Items)
                {
                    nodes.Add(item.ToolTip.ToString());
                    TreeItemRecursive(item, ref nodes);
                }
            }
        }
        /// <summary>
        /// Rebuilds the config-set tree from ConfigParamSetParent and expands the node for
        /// selectItem.
        /// </summary>
        private void PrepareTree(string selectItem)
        {
            try
            {
                lstConfigSets.Items.Clear();
                int level;
                foreach (KeyValuePair<string, List<string>> treeParentNode in ConfigGeneralMethods
                    .ConfigParamSetParent)
                {
                    level = 0;
                    var isFound = true;

                    // A parent may already exist in the tree as a child added earlier.
                    // SearchTreeView finds it and reports its depth in level.
                    TreeViewItem treeNode =
                        SearchTreeView(lstConfigSets, treeParentNode.Key, false, ref level);

                    // A match deeper than 8 levels stops the whole rebuild. The tree is left
                    // partly built and Refresh is skipped.
                    if (level > 8)
                    {
                        return;
                    }

                    if (treeNode == null)
                    {
                        isFound = false;
                        treeNode = AddNewNode(treeParentNode.Key);
                    }

                    HandleChildTreeNode(treeParentNode.Value, treeNode, selectItem);

                    // Only nodes created in this pass are attached at the root. A node that was
                    // found stays where it is.
                    if (!isFound)
                    {
                        lstConfigSets.Items.Add(treeNode);
                    }

                    if (treeParentNode.Key.Equals(selectItem))
                    {
                        treeNode.IsExpanded = true;
                    }
                }

                lstConfigSets.Items.Refresh();
            }
            catch (Exception exp)
            {
                // Errors are logged without a message text, and the tree keeps whatever was built
                // before the failure.
                mConfigurationPlugin.Result(EnumLogLevel.ERROR, string.Empty, exp, false);
            }
        }
    }
}
