/*
 * Tears down or hides the dynamically built parameter controls for a battery section and a
 * joystick section inside a configuration tab. Each cleanup method first resolves the master panel
 * for the item's master type. It then resolves a cell inside that panel, named from a resource
 * format string and the item's master type, sub type and display group with pattern matches
 * stripped. When either is missing, nothing is touched. A requested partial cleanup is upgraded to
 * a full one when the related fields in the shared FieldList are absent, or unselected and hidden;
 * a full cleanup clears or removes controls and unregisters their names, a partial one only
 * collapses them, and exceptions are logged through the plugin rather than rethrown.
 */
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        /// <summary>
        /// Handles fields 2528 and 13 together: field 2528 is one combo box, while field 13 is a
        /// group of controls with one per sub-configuration entry.
        /// </summary>
        private void CleanBatteryParameters(ConfigFieldsItem config, bool clearAll)
        {
            try
            {
                var panel = GetSinglePanel(config.MasterType);
                if (panel != null)
                {
                    var xamlfile = string.Format(mResourceManager.GetString("WRAP_INITIAL"), $"{pattern.Replace(config.MasterType, "")}_{pattern.Replace(config.SubType, "")}_{pattern.Replace(config.DisplayGroup, "")}");
                    var tabCell = GetMultiPanel(config.MasterType, xamlfile);
                    if (tabCell != null)
                    {
                        // clearAll ends up true if it was passed true, or if each of fields 2528
                        // and 13 is either missing from FieldList or both unselected and hidden.
                        // Example: with 2528 missing and 13 present but selected, a false argument
                        // stays false, so controls are only collapsed.
                        clearAll = (!clearAll && ((FieldList.Exists(f => f.Id == 2528) &&
                                          (!FieldList.First(f => f.Id == 2528).IsSelected &&
                                           FieldList.First(f => f.Id == 2528).Visible == enumFieldVisible.Hidden)) ||
                                          !FieldList.Exists(f => f.Id == 2528)) &&
                                          ((FieldList.Exists(f => f.Id == 13) &&
                                            (!FieldList.First(f => f.Id == 13).IsSelected &&
                                             FieldList.First(f => f.Id == 13).Visible == enumFieldVisible.Hidden)) ||
                                           !FieldList.Exists(f => f.Id == 13))) ||
                                         clearAll;

                        // Acts when the cleaned item is field 2528 itself, or when a full clear is
                        // under way and 2528 is hidden; an empty cell is skipped. If the combo box
                        // is not found in the collapse branch, the cast yields null and the
                        // resulting exception is caught and logged below.
                        if (config.Id == 2528 ||
                            (clearAll && FieldList.Exists(f => f.Id == 2528) &&
                             FieldList.First(f => f.Id == 2528).Visible == enumFieldVisible.Hidden))
                            if (tabCell.Children.Count > 0)
                                if (clearAll)
                                    ClearComboBoxControl(tabCell, $"{mResourceManager.GetString("CTRL_VALUE")}2528", false);
                                else
                                    (tabCell.FindName($"{mResourceManager.GetString("CTRL_VALUE")}{2528}") as ComboBox)
                                        .Visibility =
                                        Visibility.Collapsed;

                        if (config.Id == 13 ||
                            (clearAll && FieldList.Exists(f => f.Id == 13) &&
                             FieldList.First(f => f.Id == 13).Visible == enumFieldVisible.Hidden))
                            if (tabCell.Children.Count > 0)
                            {
                                // Sub-configuration is read from field 13's FieldList entry rather
                                // than from config, so a full clear triggered while cleaning field
                                // 2528 still walks field 13's entries.
                                var confData = FieldList.First(f => f.Id == 13);
                                // Control names carry a 1-based position suffix, so the third
                                // entry maps to the CTRL_VALUE text followed by 13_3. The index
                                // advances for every entry, including types that are neither
                                // TextBox nor ListBox, so later positions never shift.
                                int index = 1;
                                foreach (var item in confData.SubConfig)
                                {
                                    var controlName = $"{mResourceManager.GetString("CTRL_VALUE")}{confData.Id}_{index}";
                                    if (item.ControlType == ConfigControlType.TextBox)
                                        if (clearAll)
                                            ClearTextBoxControl(tabCell, controlName);
                                        else
                                            (tabCell.FindName(controlName) as TextBox).Visibility = Visibility.Collapsed;
                                    else if (item.ControlType == ConfigControlType.ListBox)
                                    {
                                        (tabCell.FindName(controlName) as ComboBox).SelectedIndex = 0;
                                        // ListBox entries are backed by ComboBox controls, and
                                        // their selection is reset to the first item before
                                        // clearing or collapsing, in both modes.
                                        if (clearAll)
                                            ClearComboBoxControl(tabCell, controlName, false);
                                        else
                                            (tabCell.FindName(controlName) as ComboBox).Visibility = Visibility.Collapsed;
                                    }

                                    index += 1;
                                }
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so controls handled before the failure keep
                // their new state and the rest are left as they were.
                mConfigurationPlugin.Result(EnumLogLevel.ERROR, ex.Message, ex, false);
            }
        }

        private void SetPowerRadipOnOffUI(System.Windows.Controls.Primitives.ToggleButton tbtn)
        {
            // The toggle button argument is not used; the call only delegates to
            // UpdateNoneOptionEnabled.
            UpdateNoneOptionEnabled();
        }

        /// <summary>
        /// clearAll defaults to true, so callers that omit it get a full cleanup; a missing panel
        /// or cell returns early without touching anything.
        /// </summary>
        private void CleanJoystickParameters(ConfigFieldsItem config, bool clearAll = true)
        {
            try
            {
                var panel = GetSinglePanel(config.MasterType);
                if (panel == null)
                {
                    return;
                }

                var xamlfile = string.Format(mResourceManager.GetString("WRAP_INITIAL"), $"{pattern.Replace(config.MasterType, "")}_{pattern.Replace(config.SubType, "")}_{pattern.Replace(config.DisplayGroup, "")}");
                var tabCell = GetMultiPanel(config.MasterType, xamlfile);
                if (tabCell == null)
                {
                    return;
                }

                // Same upgrade rule as for the battery fields, with only JOYSTICK_ID checked:
                // false becomes true when that field is missing, or both unselected and hidden.
                clearAll = (!clearAll && ((FieldList.Exists(f => f.Id == JOYSTICK_ID) &&
                                  (!FieldList.First(f => f.Id == JOYSTICK_ID).IsSelected &&
                                   FieldList.First(f => f.Id == JOYSTICK_ID).Visible == enumFieldVisible.Hidden)) ||
                                  !FieldList.Exists(f => f.Id == JOYSTICK_ID))) || clearAll;


                if ((config.Id == JOYSTICK_ID) || ((clearAll) && (FieldList.Exists(f => f.Id == JOYSTICK_ID) &&
                            (FieldList.First(f => f.Id == JOYSTICK_ID).Visible == enumFieldVisible.Hidden))))
                {
                    if (tabCell.Children.Count > 0)
                    {
                        if (clearAll)
                        {
                            // On a full clear the values in the passed item's sub-configuration
                            // are blanked as well, so the stored values match the removed
                            // controls.
                            foreach (var conf in config.SubConfig)
                            {
                                conf.Value = string.Empty;
                            }
                        }

                        // Only the first Grid child of the cell is treated as the joystick
                        // block, and it is removed on a full clear and on an untick alike, so a
                        // re-tick builds it again from SubConfig. A cell without a Grid keeps its
                        // children.
                        var toRemove = tabCell.Children.OfType<Grid>().FirstOrDefault();
                        if (toRemove != null)
                        {
                            // Names are copied into a list first, because removing children while
                            // enumerating the live Children collection would fail; unnamed labels
                            // are skipped since they have nothing to look up or unregister.
                            var labelsToRemove = toRemove.Children.OfType<Label>().Select(p => p.Name).ToList();
                            foreach (string toRemoveName in labelsToRemove)
                            {
                                if (!string.IsNullOrEmpty(toRemoveName))
                                {
                                    var name = tabCell.FindName(toRemoveName) as Label;
                                    toRemove.Children.Remove(name);
                                    tabCell.UnregisterName(toRemoveName);
                                }
                            }

                            var comboBoxToRemove = toRemove.Children.OfType<ComboBox>().Select(p => p.Name).ToList();
                            foreach (string toRemoveName in comboBoxToRemove)
                            {
                                if (!string.IsNullOrEmpty(toRemoveName))
                                {
                                    // Combo boxes are looked up through the outer panel, but their
                                    // names are unregistered from the cell's name scope.
                                    var name = panel.FindName(toRemoveName) as ComboBox;
                                    toRemove.Children.Remove(name);
                                    tabCell.UnregisterName(toRemoveName);
                                }
                            }

                            // The grid itself goes last, after its named children have been
                            // removed and unregistered.
                            tabCell.Children.Remove(toRemove);
                            tabCell.UnregisterName(toRemove.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                mConfigurationPlugin.Result(EnumLogLevel.ERROR, ex.Message, ex, false);
            }
        }

        /// <summary>
        /// Removes or hides the joystick header labels and, on a full clear, also removes the
        /// bordered header and then the cell itself if it is left empty.
        /// </summary>
        private void CleanJoystickHeader(ConfigFieldsItem config, bool clearAll)
        {
            try
            {
                var panel = GetSinglePanel(config.MasterType);
                if (panel == null)
                {
                    return;
                }

                var xamlfile = string.Format(mResourceManager.GetString("WRAP_INITIAL"), $"{pattern.Replace(config.MasterType, "")}_{pattern.Replace(config.SubType, "")}_{pattern.Replace(config.DisplayGroup, "")}");
                var tabCell = GetMultiPanel(config.MasterType, xamlfile);
                if (tabCell == null)
                {
                    return;
                }

                clearAll = (!clearAll && ((FieldList.Exists(f => f.Id == JOYSTICK_ID) &&
                                  (!FieldList.First(f => f.Id == JOYSTICK_ID).IsSelected &&
                                   FieldList.First(f => f.Id == JOYSTICK_ID).Visible == enumFieldVisible.Hidden)) ||
                                  !FieldList.Exists(f => f.Id == JOYSTICK_ID))) || clearAll;

                // The border is found by a name of the CTRL_BORDER text, the stripped master type
                // and JOYSTICK_ID joined with underscores; without that border nothing below runs.
                var borderName = $"{mResourceManager.GetString("CTRL_BORDER")}_{pattern.Replace(config.MasterType, "")}_{JOYSTICK_ID}";
                if (tabCell.FindName(borderName) is Border border)
                {
                    // The header cell name uses the CTRL_BORDER_HEADER text plus master and sub
                    // type only, with no display group, unlike the body cell.
                    var xamlfileHeader = string.Format(mResourceManager.GetString("WRAP_INITIAL"), $"{mResourceManager.GetString("CTRL_BORDER_HEADER")}{pattern.Replace(config.MasterType, "")}_{pattern.Replace(config.SubType, "")}");
                    var tabCellHeader = GetMultiPanel(config.MasterType, xamlfileHeader);
                    if (tabCellHeader != null)
                    { 
                        if ((config.Id == JOYSTICK_ID) || ((clearAll) && (FieldList.Exists(f => f.Id == JOYSTICK_ID) &&
                        (FieldList.First(f => f.Id == JOYSTICK_ID).Visible == enumFieldVisible.Hidden))))
                        {
                            // Header label names share this prefix and end in either the joystick
                            // id label text or one of the first two sub-configuration names, with
                            // spaces removed. config must hold at least two sub-configuration
                            // entries, or the index throws and the error is logged.
                            var controlNameHeader =
                                $"{mResourceManager.GetString("CTRL_BORDER_HEADER")}{pattern.Replace(config.Name, "")}_{JOYSTICK_ID}";
                            if (clearAll)
                            {
                                ClearLabelControl(tabCellHeader, $"{controlNameHeader}_{mResourceManager.GetString("LBL_JOYSTICK_ID").Replace(" ", "").Trim()}");
                                ClearLabelControl(tabCellHeader, $"{controlNameHeader}_{config.SubConfig[0].Name.Replace(" ", "").Trim()}");
                                ClearLabelControl(tabCellHeader, $"{controlNameHeader}_{config.SubConfig[1].Name.Replace(" ", "").Trim()}");
                            }
                            else
                            {
                                (tabCellHeader.FindName($"{controlNameHeader}_{mResourceManager.GetString("LBL_JOYSTICK_ID").Replace(" ", "").Trim()}") as Label).Visibility = Visibility.Collapsed;
                                (tabCellHeader.FindName($"{controlNameHeader}_{config.SubConfig[0].Name.Replace(" ", "").Trim()}") as Label).Visibility = Visibility.Collapsed;
                                (tabCellHeader.FindName($"{controlNameHeader}_{config.SubConfig[1].Name.Replace(" ", "").Trim()}") as Label).Visibility = Visibility.Collapsed;
                            }
                        }

                        // This runs on any full clear, whether or not the label block above ran.
                        // The header is detached from the border and its name dropped from the
                        // border's scope before the border leaves the cell.
                        if (clearAll)
                        {
                            border.Child = null;
                            border.UnregisterName(tabCellHeader.Name);

                            tabCell.Children.Remove(border);
                            tabCell.UnregisterName(border.Name);
                        }
                    }

                    // Once a full clear leaves the cell with no children, the cell is unregistered
                    // from the outer panel and removed from it; this check runs even when the
                    // header cell was not found.
                    if (clearAll )
                        if ((tabCell.Children != null) && (tabCell.Children.Count == 0))
                        {
                            panel.UnregisterName(tabCell.Name);
                            panel.Children.Remove(tabCell);
                        }
                }
            }
            catch (Exception e)
            {
                mConfigurationPlugin.Result(EnumLogLevel.ERROR, e.Message, e, false);
            }
        }
    }
}
