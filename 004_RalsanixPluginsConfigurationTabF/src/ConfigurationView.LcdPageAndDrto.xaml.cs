/*
 * Keeps configuration fields in FieldList consistent when certain combo boxes change: per-page
 * mode versus the default LCD page (field 790), relay checkboxes under field 600, power options,
 * and the sub-fields of field 700. Fields are found by numeric Id, option texts come from
 * mResourceManager, and a field is switched on or off by setting IsSelected/IsEnabled and then
 * calling AddRemoveParam. The shared load flag separates initial population from user edits. When
 * the user declines a confirmation, the combo is reverted to cmbBox.Text, which the code treats as
 * the value shown before the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    ///     This View is loaded to the Provider.ConfigurationTab's TabContent
    /// </summary>
    public partial class ConfigurationView : ITabItemFeature
    {
        #region "Private Events"

        /// <summary>
        /// custom condition for select/deselect LCD page config
        /// </summary>
        /// <param name="cmbBox">LCD page config</param>
        /// <param name="configId">LCD page config</param>
        private void HandlePageConfig(ComboBox cmbBox, string configId)
        {
            // configId is matched against the string form of each Id, and First throws if no field
            // matches; field 790 is the default-page selector, every other Id is a single page.
            ConfigFieldsItem pageConfig = FieldList.First(c => c.Id.ToString().Equals(configId));
            if (pageConfig.Id != 790)
            {
                // A page is being switched to TSAC_MODE; that mode is refused if another selected
                // page already holds it.
                if (cmbBox.SelectedItem.Equals(mResourceManager.GetString("TSAC_MODE")))
                {
                    foreach (ConfigFieldsItem pageCfg in ConfigGeneralMethods.PageParams)
                    {
                        ConfigFieldsItem config = FieldList.FirstOrDefault(x => x.Id == pageCfg.Id);

                        if (config != null && config.Value.Equals(mResourceManager.GetString("TSAC_MODE")) &&
                            config.IsSelected)
                        {
                            // The page being edited is skipped, so only a different selected page
                            // in TSAC_MODE resets this combo to OPTION_NONE and shows one warning
                            // per such page.
                            if (!pageCfg.Id.ToString().Equals(configId))
                            {
                                cmbBox.SelectedItem = mResourceManager.GetString("OPTION_NONE");
                                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                                       string.Format(mResourceManager.GetString("MSG_TSAC_OPTION_SELECTED"),
                                           pageCfg.Name),
                                       MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                        }
                    }

                    // Only when no conflict reset the combo are the LcdTsacParams fields that
                    // exist in FieldList enabled, selected and passed to AddRemoveParam.
                    if (!cmbBox.SelectedItem.ToString().Equals(mResourceManager.GetString("OPTION_NONE")))
                    {
                       
                        foreach (ConfigFieldsItem config in ConfigGeneralMethods.LcdTsacParams)
                        {
                            if (FieldList.Exists(f => f.Id == config.Id))
                            {
                                var field = FieldList.First(f => f.Id == config.Id);
                                field.IsEnabled = true;
                                field.IsSelected = true;
                                AddRemoveParam(field, false, false);
                            }
                        }

                    }
                }
                else if (cmbBox.Text.Equals(mResourceManager.GetString("TSAC_MODE")) &&
                         cmbBox.SelectedItem.Equals(mResourceManager.GetString("OPTION_NONE")))
                {
                    // Reached when the previous text was TSAC_MODE and the new selection is
                    // OPTION_NONE.
                    bool okToSet = true;
                    var lcdPageConfig = FieldList.First(f => f.Id == 790);
                    // The 790 field's displayed value is mapped to a page Id; if the value is not
                    // in LcdPageMapParams, selectedpage stays 0.
                    ConfigGeneralMethods.LcdPageMapParams.TryGetValue(lcdPageConfig.Value, out uint selectedpage);

                    // Clearing the mode on the page that is currently the default LCD page needs
                    // confirmation, because the default would then point at a page without a mode.
                    if (selectedpage == pageConfig.Id)
                    {
                        if (RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                                string.Format(mResourceManager.GetString("MSG_CLEAR_DEFAULT_LCD_PAGE"),
                                    pageConfig.Name),
                                MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                            MessageBoxResult.Yes)
                        {
                            // Yes: the default LCD page is cleared so it no longer references this
                            // page.
                            lcdPageConfig.Value = mResourceManager.GetString("OPTION_NONE");
                            
                        }
                        else
                        {
                            // No: the previous selection is restored and nothing below runs.
                            cmbBox.SelectedItem = cmbBox.Text;
                            okToSet = false;
                        }
                    }

                    if (okToSet)
                    {
                        // Each TSAC field is deselected and handed to AddRemoveParam before it is
                        // disabled.
                        foreach (ConfigFieldsItem config in ConfigGeneralMethods.LcdTsacParams)
                        {
                            if (FieldList.Exists(f => f.Id == config.Id))
                            {
                                var field = FieldList.First(f => f.Id == config.Id);
                                field.IsSelected = false;
                                AddRemoveParam(field, false, false);
                                field.IsEnabled = false;
                            }
                        }

                        // The page value is stored only on this path; the other paths leave
                        // pageConfig.Value unchanged.
                        pageConfig.Value = cmbBox.SelectedItem.ToString();
                    }
                }
               
            }
            else
            {
                // Choosing a default page: the chosen name is mapped to a page Id, and a selected
                // page whose value is still OPTION_NONE is rejected by reverting the combo and
                // warning.
                if (!cmbBox.SelectedItem.Equals(mResourceManager.GetString("OPTION_NONE")) &&
                    ConfigGeneralMethods.LcdPageMapParams.TryGetValue(cmbBox.SelectedItem.ToString(), out uint selectedPage))
                {
                    ConfigFieldsItem config = FieldList.FirstOrDefault(x => x.Id == selectedPage);
                    if (config != null && config.Value.Equals(mResourceManager.GetString("OPTION_NONE")) &&
                        config.IsSelected)
                    {
                        cmbBox.SelectedItem = cmbBox.Text;
                        RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                               string.Format(mResourceManager.GetString("MSG_LCD_PROFILE_NOT_SELECTED"),
                                   config.Name),
                               MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }


        /// <summary>
        /// handle response when on single LRC
        /// </summary>
        /// <param name="relayId">relayId to set</param>
        /// <param name="isSelected">whether relay is to selected or uslected</param>
        /// <param name="msgReq">Whether message should be sent to device</param>
        private void HandleLatchedRelay(uint relayId, bool isSelected, bool? msgReq = false)
        {
            // Acts only when field 600 exists, is selected and has child configuration, since its
            // relay checkboxes live in that child panel.
            if (FieldList.Any(f => f.Id == 600))
            {
                ConfigFieldsItem lrcConfig = FieldList.First(f => f.Id == 600);
                if (lrcConfig != null && lrcConfig.IsSelected)
                {
                    if (lrcConfig.ChildConfig != null)
                    {
                        WrapPanel panel = GetChildPanel(lrcConfig);
                        if (panel != null)
                        {
                            // Checkbox name is CTRL_CB_KEY followed by the field Id, an underscore
                            // and the relay Id, e.g. the prefix plus "600_3" for relay 3.
                            CheckBox cb = panel.FindName(mResourceManager.GetString("CTRL_CB_KEY") + lrcConfig.Id + "_" + relayId) as CheckBox;
                            if (cb != null)
                            {
                                // Only boxes that are already checked are touched, so isSelected
                                // true leaves them as they are and false unchecks them, after
                                // which SwitchRelayPress runs with msgReq.
                                if (cb.IsChecked == true)
                                {
                                    cb.IsChecked = isSelected;

                                    SwitchRelayPress(cb, null, msgReq);
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// handle power settings and UI
        /// </summary>
        /// <param name="cmbBox">power mode combobox</param>
        /// <param name="fromFile">whether called from file</param>
        private void HandlePowerThings(ComboBox cmbBox, bool fromFile)
        {
            // Outside loading, the existing power UI is updated from the combo and initialisation
            // is skipped.
            if (!load)
            {
                UpdatePowerOptionsUI(cmbBox);
                return;
            }

            // During loading, the power controls are set up from the combo instead.
            InitializePowerControls(cmbBox);
        }

        /// <summary>
        /// handle DRTO 1st and 2nd position configuration
        /// </summary>
        private void HandleSeldelinThings(ComboBox cmbBox, bool fromFile)
        {
            ConfigFieldsItem seldelinConfig = FieldList.First(c => c.Id == 700);
            // i numbers the sub-configs from 1 and is used to build each control's name.
            uint i = 1;

            if (load)
            {
                // While loading, the combo boxes are repopulated first, using fromFile.
                UpdateSeldelinComboBoxes(fromFile);
            }

            // Index 0 is the off setting; any other index turns the mode on.
            bool isDrtoradikey = cmbBox.SelectedIndex != 0;

            // Only for a user change to a non-zero index: if field 580 is selected and its first
            // child group has more than one entry, the user is asked to clear those entries.
            if (isDrtoradikey && !load)
            {
                if (FieldList.Any(f => f.Id == 580))
                {
                    ConfigFieldsItem telConfig = FieldList.First(f => f.Id == 580);
                    if (telConfig != null && telConfig.IsSelected &&
                        telConfig.ChildConfig != null)
                    {
                        if (telConfig.ChildConfig.ElementAt(0).Value.Count > 1)
                        {
                            if (RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                                    mResourceManager.GetString("MSG_CLEAR_TEL_LR"), MessageBoxButton.YesNo,
                                    MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                WrapPanel seldelinPanel = GetChildPanel(seldelinConfig);
                                if (seldelinPanel != null)
                                {
                                    foreach (
                                        KeyValuePair<uint, List<ConfigFieldsItem>> item in
                                        telConfig.ChildConfig.ElementAt(0).Value)
                                    {
                                        // Key 0 is skipped; every other key's checkbox in the
                                        // field 700 panel, named with the 580 Id and the key, is
                                        // unchecked through SwitchRelayPress.
                                        if (item.Key != 0)
                                        {
                                            CheckBox cb =
                                                seldelinPanel.FindName(mResourceManager.GetString("CTRL_CB_KEY") +
                                                                   telConfig.Id + "_" + item.Key) as CheckBox;
                                            if (cb != null)
                                            {
                                                cb.IsChecked = false;
                                                SwitchRelayPress(cb, false, false);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // No: the previous selection is restored and the return leaves all
                                // sub-fields untouched.
                                cmbBox.SelectedItem = cmbBox.Text;
                                return;
                            }
                        }
                    }
                }
            }

            // Each sub-config has a control named CTRL_VALUE + "700_" + i, looked up by its
            // position.
            foreach (ConfigFieldsItem cItem in seldelinConfig.SubConfig)
            {
                if (cItem.ControlType == ConfigControlType.ComboBox)
                {
                    ComboBox combo =
                        (ComboBox)
                        FindName(mResourceManager.GetString("CTRL_VALUE") + (700).ToString() + "_" + i);

                    if (combo != null)
                    {
                        // Values are reset except while loading with the mode on, so loaded values
                        // survive.
                        if(!load || !isDrtoradikey)
                        {
                            // handleProgType is set only while the index changes below are made.
                            handleProgType = true;
                            if (cItem.Length == 4)
                            {
                                combo.SelectedIndex = 1;
                            }
                            else if (cItem.Length == 12)
                            {
                                // For Length 12: mode off selects 0, mode on selects 1 when at
                                // least two items exist, otherwise -1 leaves nothing selected;
                                // Length 4 always selects 1.
                                combo.SelectedIndex = !isDrtoradikey ? 0 : combo.Items.Count > 1 ? 1 : -1;
                            }
                            handleProgType = false;
                        }
                        // Sub-controls can be edited only while the mode is on.
                        combo.IsEnabled = isDrtoradikey;
                    }
                }
                else if (cItem.ControlType == ConfigControlType.TextBox)
                {
                    TextBox text =
                        (TextBox)
                        FindName(mResourceManager.GetString("CTRL_VALUE") + (700).ToString() + "_" + i);

                    if (text != null)
                    {
                        if(!load || !isDrtoradikey)
                            text.Text = "0";
                        text.IsEnabled = isDrtoradikey;
                    }
                }
                // i advances for every sub-config, including types with no control, so the third
                // entry in SubConfig always uses suffix _3.
                i++;
            }
        }

        #endregion
    }
}
