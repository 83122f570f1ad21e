/*
 * Builds the joystick section of the configuration view and keeps the power-on/power-off interlock
 * rules consistent. AddJoystickHeader draws a title bar, and AddJoystickParameters turns a
 * joystick field into a grid with one row per data set, each row holding a type combo box and a
 * control combo box. HandleJoystickConfig writes combo changes back into SubConfig and derives the
 * control combo from the type choice. MergeDefaultConfigValue moves values between the SubConfig
 * pairs and a hex string in the field's Value; the shared load flag picks the direction. Controls
 * are found again by names built from mResourceManager strings, so those names must stay in step
 * across the methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        /// <summary>
        /// Locks or unlocks the power-off combo and the rapid start/stop toggles from the power-on
        /// setting. The fields are looked up in FieldList and the controls by registered name.
        /// Either lookup may come back empty, and each step checks for that before it acts.
        /// </summary>
        private void ApplyPowerInterlockRules()
        {
            bool configLoaded;

            ConfigFieldsItem powerOnConfig = FieldList.FirstOrDefault(f => f.Id == POWER_ON_ID);
            ConfigFieldsItem powerOffConfig = FieldList.FirstOrDefault(f => f.Id == POWER_OFF_ID);
            // Ids 712 and 711 are matched here and in the control names built below, so a change
            // to one must be made to the other too.
            ConfigFieldsItem rapidStartConfig = FieldList.FirstOrDefault(f => f.Id == 712);
            ConfigFieldsItem rapidStopConfig = FieldList.FirstOrDefault(f => f.Id == 711);

            // The rapid-stop field is not part of this check. Only the locked branch touches it,
            // and only when both toggle buttons exist.
            if (powerOnConfig == null || powerOffConfig == null || rapidStartConfig == null)
                return;

            ComboBox cmbPowerOn = FindName(mResourceManager.GetString("CTRL_VALUE") + POWER_ON_ID.ToString()) as ComboBox;
            ComboBox cmbPowerOff = FindName(mResourceManager.GetString("CTRL_VALUE") + POWER_OFF_ID.ToString()) as ComboBox;

            ToggleButton btnRapidStart = FindName(mResourceManager.GetString("CTRL_VALUE") + "712") as ToggleButton;
            ToggleButton btnRapidStop = FindName(mResourceManager.GetString("CTRL_VALUE") + "711") as ToggleButton;

            // Power-on counts as locking when its combo shows the first entry, or when the stored
            // value equals the OPTION_KEY text, with spaces trimmed and case ignored.
            bool isLockedBasedOnPowerOn = (cmbPowerOn?.SelectedIndex == 0) ||
                                          (!string.IsNullOrEmpty(powerOnConfig.Value) &&
                                           powerOnConfig.Value.Trim().Equals(mResourceManager.GetString("OPTION_KEY")?.Trim(),
                                               StringComparison.OrdinalIgnoreCase));

            bool isLocked;

            // A checked rapid-start toggle wins over the stored value. Only when the toggle is
            // missing or unchecked is the field's text parsed; text that bool.TryParse cannot read
            // counts as not locked.
            if (btnRapidStart != null && btnRapidStart.IsChecked == true)
            {
                isLocked = true;
            }

            else
            {
                isLocked = (!string.IsNullOrEmpty(rapidStartConfig.Value) &&
                            bool.TryParse(rapidStartConfig.Value, out configLoaded) &&
                            configLoaded);
            }

            // keyText is the entry that the locked state forces into the power-off combo and that
            // the unlocked state removes again.
            string keyText = mResourceManager.GetString("OPTION_KEY").Trim();

            if (isLockedBasedOnPowerOn && cmbPowerOff != null)
            {
                powerOffConfig.Value = keyText;

                // Every copy of keyText is removed before one is inserted at position 1, so
                // repeated calls leave exactly one copy. With items [A, B, C] the combo becomes
                // [A, K, B, C].
                if (cmbPowerOff.Items.Count > 1)
                {
                    for (int i = cmbPowerOff.Items.Count - 1; i >= 0; i--)
                    {
                        if ((cmbPowerOff.Items[i]?.ToString() ?? "").Trim().Equals(keyText, StringComparison.OrdinalIgnoreCase))
                        {
                            cmbPowerOff.Items.RemoveAt(i);
                        }
                    }

                    cmbPowerOff.Items.Insert(1, keyText);
                }

                // The combo is then fixed on keyText and disabled, and the field value is read
                // back from the selected item so that the model matches what the combo shows.
                cmbPowerOff.SelectedIndex = 1;
                cmbPowerOff.IsEnabled = false;
                powerOffConfig.IsEnabled = false;
                powerOffConfig.Value = cmbPowerOff.SelectedItem?.ToString()?.Trim();

                // In the locked state rapid start and stop are forced off, which means both stored
                // values become the FALSE resource string, both toggles are unchecked and both are
                // disabled.
                if (btnRapidStart != null && btnRapidStop != null)
                {
                    rapidStartConfig.Value = mResourceManager.GetString("FALSE");
                    rapidStopConfig.Value = mResourceManager.GetString("FALSE");

                    rapidStartConfig.IsEnabled = false;
                    rapidStopConfig.IsEnabled = false;

                    btnRapidStart.IsChecked = false;
                    btnRapidStop.IsChecked = false;
                    btnRapidStart.IsEnabled = false;
                    btnRapidStop.IsEnabled = false;
                }
            }
            else
            {
                // In the unlocked state the fields are re-enabled and any keyText entry the locked
                // state inserted into the power-off combo is removed.
                powerOffConfig.IsEnabled = true;
                rapidStartConfig.IsEnabled = true;
                if (rapidStopConfig != null)
                    rapidStopConfig.IsEnabled = true;

                if (cmbPowerOff != null)
                {
                    for (int i = cmbPowerOff.Items.Count - 1; i >= 0; i--)
                    {
                        if ((cmbPowerOff.Items[i]?.ToString() ?? "").Trim().Equals(keyText, StringComparison.OrdinalIgnoreCase))
                        {
                            cmbPowerOff.Items.RemoveAt(i);
                        }
                    }

                    cmbPowerOff.IsEnabled = true;
                    int idx = 0;

                    // The stored power-off value is matched against the items, trimmed and
                    // ignoring case. If nothing matches, the index stays 0.
                    if (!string.IsNullOrEmpty(powerOffConfig.Value))
                    {
                        for (int i = 0; i < cmbPowerOff.Items.Count; i++)
                        {
                            if ((cmbPowerOff.Items[i]?.ToString() ?? "").Trim().Equals(powerOffConfig.Value ?? "", StringComparison.OrdinalIgnoreCase))
                            {
                                idx = i;
                                break;
                            }
                        }
                    }

                    // When rapid start is not locking, a selection that fell to index 0 is moved
                    // to index 1. For example, an empty value with items [A, B, C] ends up on B.
                    if (!isLocked && idx == 0 && cmbPowerOff.Items.Count > 1)
                    {
                        idx = 1;
                    }

                    cmbPowerOff.SelectedIndex = idx;
                    powerOffConfig.Value = cmbPowerOff.SelectedItem?.ToString()?.Trim();
                }

                if (btnRapidStart != null && btnRapidStop != null)
                {
                    btnRapidStart.IsEnabled = true;
                    btnRapidStop.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Enables or disables both rapid start/stop toggles from the stored power-on value alone.
        /// Unlike ApplyPowerInterlockRules, it ignores the power-on combo's selected index and
        /// changes nothing when either toggle is missing.
        /// </summary>
        private void SetRapidStartStop(ToggleButton tbtn)
        {
            ToggleButton actToggleBtn = FindName(mResourceManager.GetString("CTRL_VALUE") + "712") as ToggleButton;
            ToggleButton delToggleBtn = FindName(mResourceManager.GetString("CTRL_VALUE") + "711") as ToggleButton;

            ConfigFieldsItem powerOffConfig = FieldList.FirstOrDefault(f => f.Id == POWER_OFF_ID);
            ConfigFieldsItem powerOnConfig = FieldList.FirstOrDefault(f => f.Id == POWER_ON_ID);

            if (powerOffConfig == null && powerOnConfig == null)
            {
                return;
            }

            bool isLocked;

            // A missing or empty power-on value leaves the toggles unlocked.
            if (!string.IsNullOrEmpty(powerOnConfig?.Value))
            {
                isLocked = powerOnConfig.Value.Trim().Equals(mResourceManager.GetString("OPTION_KEY")?.Trim(), StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                isLocked = false;
            }

            if (isLocked)
            {
                if (actToggleBtn != null && delToggleBtn != null)
                {
                    actToggleBtn.IsEnabled = false;
                    delToggleBtn.IsEnabled = false;
                }
            }
            else
            {
                if (actToggleBtn != null && delToggleBtn != null)
                {
                    actToggleBtn.IsEnabled = true;
                    delToggleBtn.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Creates the joystick title bar once and reuses it afterwards. The section panel, the
        /// border and the header panel are each looked up by name first and created and registered
        /// only when absent.
        /// </summary>
        private void AddJoystickHeader(ConfigFieldsItem config)
        {
            try
            {
                WrapPanel panel = GetSinglePanel(config.MasterType);

                if (panel != null)
                {
                    // The panel name joins MasterType, SubType and DisplayGroup, with whatever
                    // pattern matches stripped out, and is formatted through WRAP_INITIAL.
                    // AddJoystickParameters builds the same name, so both methods land in one
                    // panel.
                    string multiGridName = string.Format(mResourceManager.GetString("WRAP_INITIAL"), (pattern.Replace(config.MasterType, "") + "_" + pattern.Replace(config.SubType, "") + "_" + pattern.Replace(config.DisplayGroup, "")));
                    WrapPanel multiPanel = GetMultiPanel(config.MasterType, multiGridName);

                    if (multiPanel == null)
                    {
                        multiPanel = AddWrapPanel(multiGridName);

                        if (multiPanel != null)
                        {
                            panel.Children.Add(multiPanel);
                            panel.RegisterName(multiPanel.Name, multiPanel);
                        }
                    }

                    if (multiPanel != null)
                    {
                        // A border with a fixed width of 1010 and a height of 30 forms the blue
                        // header bar. Its name includes the master type and JOYSTICK_ID so that a
                        // later call finds the same border.
                        string borderName = mResourceManager.GetString("CTRL_BORDER") + "_" + pattern.Replace(config.MasterType, "") + "_" + JOYSTICK_ID;
                        Border tbox1 = GeneralMethods.FindChild<Border>(multiPanel, borderName);

                        if (tbox1 == null)
                        {
                            tbox1 = new Border
                            {
                                Name = borderName,
                                Background = Brushes.SkyBlue,
                                BorderBrush = Brushes.AliceBlue,
                                BorderThickness = new Thickness(1),
                                Width = 1010,
                                Height = 30,
                                Margin = new Thickness(0, 2, 0, 2)
                            };

                            multiPanel.Children.Add(tbox1);
                            multiPanel.RegisterName(tbox1.Name, tbox1);
                        }

                        string headerGridName = string.Format(mResourceManager.GetString("WRAP_INITIAL"), (mResourceManager.GetString("CTRL_BORDER_HEADER") + pattern.Replace(config.MasterType, "") + "_" + pattern.Replace(config.SubType, "")));
                        WrapPanel headerPanel = GetMultiPanel(config.MasterType, headerGridName);

                        // Only an existing header panel has its visibility synced with IsSelected.
                        // A newly created panel is placed inside the border and keeps its default
                        // visibility.
                        if (headerPanel != null)
                        {
                            headerPanel.Visibility = config.IsSelected ? Visibility.Visible : Visibility.Collapsed;
                        }
                        else
                        {
                            headerPanel = AddWrapPanel(headerGridName);

                            if (headerPanel != null)
                            {
                                tbox1.Child = headerPanel;
                                tbox1.RegisterName(headerPanel.Name, headerPanel);
                            }
                        }

                        // Add headers
                        AddJoystickHeaderLabel(headerPanel, mResourceManager.GetString("LBL_JOYSTICK_ID"), 80);
                        // The column titles come from the first two SubConfig entries, and the
                        // widths line up with the combo columns in AddJoystickParameters. A field
                        // with fewer than two sub-entries throws here, and the catch below logs
                        // it.
                        AddJoystickHeaderLabel(headerPanel, config.SubConfig[0].Name, 250);
                        AddJoystickHeaderLabel(headerPanel, config.SubConfig[1].Name, 150);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the header is reported through the plugin at error
                // level rather than passed up to the caller.
                mConfigurationPlugin.Result(EnumLogLevel.LogLevelError, ex.Message, ex);
            }
        }

        /// <summary>
        /// Adds one header label, or reuses it when one with the same name already exists. Either
        /// way the label is left visible.
        /// </summary>
        private void AddJoystickHeaderLabel(WrapPanel parent, string text, double width)
        {
            // First throws when FieldList has no JOYSTICK_ID entry. From AddJoystickHeader that
            // exception is caught and logged.
            ConfigFieldsItem parentConfig = FieldList.First(c => c.Id == JOYSTICK_ID);
            // Spaces are removed from the text so that a title with spaces still gives a valid
            // name, stable across calls, for the FindChild lookup.
            string name = mResourceManager.GetString("CTRL_BORDER_HEADER") + pattern.Replace(parentConfig.Name, "") + "_" + JOYSTICK_ID + "_" + text.Replace(" ", "").Trim();

            Label header = GeneralMethods.FindChild<Label>(parent, name);

            if (header == null)
            {
                header = new Label
                {
                    Name = name,
                    Content = text,
                    FontSize = 13,
                    Width = width,
                    Margin = new Thickness(0, 0, 10, 0),
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Foreground = Brushes.MidnightBlue
                };

                parent.Children.Add(header);
                parent.RegisterName(header.Name, header);
            }

            header.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Handles a selection in one of the joystick combos. The combo's name tells which column
        /// and row it belongs to, the matching SubConfig entry is updated, and the field's hex
        /// Value is then rebuilt.
        /// </summary>
        private void HandleJoystickConfig(uint configId, ComboBox cmbBox)
        {
            if (cmbBox.SelectedItem == null) return;

            // The second and third '_' segments must be integers: first the column (1 for type, 2
            // for control), then the row. If not, the event is ignored.
            string[] parts = cmbBox.Name.Split('_');

            if (parts.Length < 3)
            {
                return;
            }

            if (!int.TryParse(parts[1], out int subIndex) || !int.TryParse(parts[2], out int row))
            {
                return;
            }

            ConfigFieldsItem joystickConfig = FieldList.FirstOrDefault(c => c.Id == configId);

            if (joystickConfig != null)
            {
                string selectedValue = cmbBox.SelectedItem.ToString() ?? string.Empty;
                int selectedIndex = cmbBox.SelectedIndex;

                // SubConfig holds one type/control pair per row. Row 3 maps to index 6 for column
                // 1 and to index 7 for column 2.
                joystickConfig.SubConfig[subIndex - 1 + (row * 2)].Value = selectedValue;

                string switchesValue = mResourceManager.GetString("OPTION_INPUTTYPE_SWITCHES");
                string noneValue = mResourceManager.GetString("OPTION_NONE");

                if (subIndex == 1)
                {
                    // The control combo of the same row is found inside the combo's parent grid,
                    // where AddJoystickParameters placed both.
                    string otherGroup = mResourceManager.GetString("CTRL_VALUE") + configId.ToString() + "_2_" + row.ToString();
                    ComboBox cmbOtherGroup = GeneralMethods.FindChild<ComboBox>(cmbBox.Parent, otherGroup);

                    if (cmbOtherGroup != null)
                    {
                        // Check if value is NONE or SWITCHES
                        if (selectedValue.Equals(noneValue) || selectedValue.Equals(switchesValue))
                        {
                            // For NONE or SWITCHES the control choice is forced to NONE, and the
                            // stored control value is set directly as well.
                            cmbOtherGroup.SelectedItem = noneValue;
                            cmbOtherGroup.IsEnabled = false;
                            joystickConfig.SubConfig[1 + (row * 2)].Value = noneValue;
                        }
                        else
                        {
                            // Otherwise the control index follows the type combo's index, which
                            // counts NONE at 0. Index 2 picks the last control entry, indexes 3
                            // and 4 pick entry 1 (or 0 if only one exists), and anything else
                            // picks 0. Changing SelectedIndex raises the control combo's
                            // SelectionChanged handler.
                            int newIndex = -1;

                            if (cmbOtherGroup.Items.Count > 0)
                            {
                                int[] twoAndThreeDelay = { 2 };
                                int[] fourAndFiveDelay = { 3, 4 };

                                if (twoAndThreeDelay.Contains(selectedIndex))
                                {
                                    newIndex = cmbOtherGroup.Items.Count - 1; // set to last
                                }
                                else if (fourAndFiveDelay.Contains(selectedIndex))
                                {
                                    newIndex = Math.Min(1, cmbOtherGroup.Items.Count - 1);
                                }
                                else
                                {
                                    newIndex = 0; // set to NONE
                                }

                                cmbOtherGroup.SelectedIndex = newIndex;
                                cmbOtherGroup.IsEnabled = false;
                            }
                        }
                    }
                }

                // The hex Value is rebuilt after every change so that it never falls behind the
                // SubConfig pairs.
                MergeDefaultConfigValue(joystickConfig);
            }
        }

        /// <summary>
        /// Returns the code for an option. It reads a string property named Key through reflection
        /// when the runtime type has one, and falls back to Value. An empty code, or one equal to
        /// optionNone (case ignored), gives an empty string.
        /// </summary>
        private static string GetOptionCode(ConfigFieldsItem option, string optionNone)
        {
            if (option == null)
                return string.Empty;

            var keyProperty = option.GetType().GetProperty("Key");
            string optionCode = null;

            if (keyProperty != null)
            {
                optionCode = keyProperty.GetValue(option) as string;
            }

            if (string.IsNullOrEmpty(optionCode) ||
                optionCode.Equals(optionNone, StringComparison.OrdinalIgnoreCase))
            {
                optionCode = option.Value;
            }

            if (string.IsNullOrEmpty(optionCode) ||
                optionCode.Equals(optionNone, StringComparison.OrdinalIgnoreCase))
                return string.Empty;

            return optionCode;
        }

        /// <summary>
        /// Adds up the byte size of one type/control data set. Bit fields round their bit length up
        /// to whole bytes (12 bits give 2 bytes), the byte, short and integer types add Length as
        /// it stands, and other types add nothing.
        /// </summary>
        private int CalculateSubConfigSize(ConfigFieldsItem typeTemplate, ConfigFieldsItem ctrlTemplate)
        {
            int size = 0;
            foreach (var t in new[] { typeTemplate, ctrlTemplate }) {
                if (t != null)
                {
                    switch (t.DataType)
                    {
                        case ConfigDataType.Bit:
                            size += (int)((t.Length + 7) / 8);
                            break;
                        case ConfigDataType.UnsignedByte:
                        case ConfigDataType.Short:
                        case ConfigDataType.Integer:
                            size += (int)t.Length;
                            break;
                    }
                }
            }
            // The minimum of 1 keeps the data-set division in AddJoystickParameters from dividing
            // by zero.
            return size > 0 ? size : 1;
        }

        /// <summary>
        /// Rebuilds the joystick field as one grid row per data set. SubConfig is rewritten as an
        /// alternating type/control list, the saved values are carried over by position, and each
        /// row gets a label and two combos whose names encode the column and the row for
        /// HandleJoystickConfig.
        /// </summary>
        private void AddJoystickParameters(ConfigFieldsItem config)
        {
            try
            {
                WrapPanel panel = GetSinglePanel(config.MasterType);

                if (panel != null)
                {
                    string multiGridName = string.Format(mResourceManager.GetString("WRAP_INITIAL"), (pattern.Replace(config.MasterType, "") + "_" + pattern.Replace(config.SubType, "") + "_" + pattern.Replace(config.DisplayGroup, "")));
                    WrapPanel multiPanel = GetMultiPanel(config.MasterType, multiGridName);

                    if (multiPanel == null)
                    {
                        multiPanel = AddWrapPanel(multiGridName);

                        if (multiPanel != null)
                        {
                            panel.Children.Add(multiPanel);
                            panel.RegisterName(multiPanel.Name, multiPanel);
                        }
                    }

                    if (multiPanel != null)
                    {
                        // Create single Grid for all rows
                        Grid parent = new Grid
                        {
                            Name = mResourceManager.GetString("CTRL_GRID") + config.Id,
                            Margin = new Thickness(0, 5, 0, 5),
                            HorizontalAlignment = HorizontalAlignment.Left
                        };

                        // The four columns are the row label, the type combo, a spacer and the
                        // control combo.
                        parent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                        parent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(280) });
                        parent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
                        parent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });

                        // Separate TypeTemplate and CtrlTemplate
                        ConfigFieldsItem typeTemplate = config.SubConfig.Count > 0 ? (ConfigFieldsItem)config.SubConfig[0].Clone() : null;
                        // The first two sub-entries are cloned as templates before SubConfig is
                        // cleared, so every row copies their options and settings.
                        ConfigFieldsItem ctrlTemplate = config.SubConfig.Count > 1 ? (ConfigFieldsItem)config.SubConfig[1].Clone() : null;

                        uint totalLength = config.Length;

                        int subConfigSize = CalculateSubConfigSize(typeTemplate, ctrlTemplate);

                        // The row count is the field length divided by the data-set size. A length
                        // of 16 with a 2-byte set gives 8 rows, and a count of 0 is raised to 1.
                        int numberOfDataSets = (int)totalLength / subConfigSize;

                        if (numberOfDataSets == 0) numberOfDataSets = 1;

                        // The old values are captured before clearing, because row i takes its
                        // type and control values from positions 2i and 2i+1. Positions beyond the
                        // old list get NONE.
                        var oldValues = config.SubConfig.Select(s => s.Value).ToList();
                        config.SubConfig.Clear();

                        string optionNone = mResourceManager.GetString("OPTION_NONE");

                        for (int i = 0; i < numberOfDataSets; i++)
                        {
                            if (typeTemplate != null)
                            {
                                ConfigFieldsItem newType = (ConfigFieldsItem)typeTemplate.Clone();
                                newType.Value = oldValues.Count > (i * 2) ? oldValues[i * 2] : optionNone;
                                config.SubConfig.Add(newType);
                            }

                            if (ctrlTemplate != null)
                            {
                                ConfigFieldsItem newCtrl = (ConfigFieldsItem)ctrlTemplate.Clone();
                                newCtrl.Value = oldValues.Count > (i * 2 + 1) ? oldValues[i * 2 + 1] : optionNone;
                                config.SubConfig.Add(newCtrl);
                            }
                        }

                        // On load this decodes the field's hex Value into the new pairs; otherwise
                        // it re-encodes the pairs into Value.
                        MergeDefaultConfigValue(config);

                        // Create rows
                        for (int row = 0; row < numberOfDataSets; row++)
                        {
                            // Add a new row
                            parent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                            // Row label
                            string rowLabel = mResourceManager.GetString("CTRL_VALUE") + JOYSTICK_ID + "_0_" + row;

                            // Rows are labelled from J12 up, so row 0 shows J12 and row 7 shows
                            // J19.
                            Label header = new Label
                            {
                                Name = rowLabel,
                                Content = "J" + (row + 12),
                                FontSize = 13,
                                Width = 50,
                                HorizontalContentAlignment = HorizontalAlignment.Center,
                                VerticalContentAlignment = VerticalAlignment.Center,
                                Foreground = Brushes.MidnightBlue,
                                Margin = new Thickness(5, 2, 5, 2)
                            };

                            Grid.SetRow(header, row);
                            Grid.SetColumn(header, 0);
                            parent.Children.Add(header);
                            multiPanel.RegisterName(header.Name, header);

                            // Value ComboBox
                            bool isFirstRow = (row == 0 && !load);

                            // The names follow the pattern CTRL_VALUE + JOYSTICK_ID + _column_row
                            // that HandleJoystickConfig splits. Column 0 is the label, 1 is the
                            // type combo and 2 is the control combo.
                            string typeGroup = mResourceManager.GetString("CTRL_VALUE") + JOYSTICK_ID + "_1_" + row;

                            ComboBox cmb = new ComboBox
                            {
                                Name = typeGroup,
                                Tag = parent,
                                Height = 22,
                                Width = 260,
                                FontSize = 13,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                Margin = new Thickness(15, 2, 5, 2)
                            };

                            // NONE is always the first entry, and any option whose value equals
                            // NONE is skipped so that it does not appear twice.
                            cmb.Items.Add(optionNone);

                            foreach (var kv in config.SubConfig[0].Options)
                            {
                                if (kv.Value != optionNone)
                                {
                                    cmb.Items.Add(kv.Value);
                                }
                            }

                            // The stored value is selected only if it is one of the items. When
                            // not loading, row 0 always starts at NONE.
                            var typeSubConfigs = config.SubConfig[row * 2]?.Value;

                            if (!isFirstRow && !string.IsNullOrEmpty(typeSubConfigs) && cmb.Items.Contains(typeSubConfigs))
                            {
                                cmb.SelectedItem = typeSubConfigs;
                            }
                            else
                            {
                                cmb.SelectedIndex = 0;
                            }

                            Grid.SetRow(cmb, row);
                            Grid.SetColumn(cmb, 1);
                            parent.Children.Add(cmb);
                            multiPanel.RegisterName(cmb.Name, cmb);

                            // The handler is attached after the first selection is made, so that
                            // selection does not raise it.
                            cmb.SelectionChanged += MultiField_Combobox_Updated;

                            string ctrlGroup = mResourceManager.GetString("CTRL_VALUE") + JOYSTICK_ID + "_2_" + row;

                            ComboBox cmb2 = new ComboBox
                            {
                                Name = ctrlGroup,
                                Tag = parent,
                                Height = 22,
                                Width = 150,
                                FontSize = 13,
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                Margin = new Thickness(5, 2, 5, 2)
                            };

                            cmb2.Items.Add(optionNone);

                            foreach (var kv in config.SubConfig[1].Options)
                            {
                                if (kv.Value != optionNone)
                                {
                                    cmb2.Items.Add(kv.Value);
                                }
                            }

                            var ctrlSubConfigs = config.SubConfig[row*2+1]?.Value;

                            if (!isFirstRow && !string.IsNullOrEmpty(ctrlSubConfigs) && cmb2.Items.Contains(ctrlSubConfigs))
                            {
                                cmb2.SelectedItem = ctrlSubConfigs;
                            }
                            else
                            {
                                cmb2.SelectedIndex = 0;
                            }

                            // The control combo is always disabled, because its value is only set
                            // from the type combo of its row.
                            cmb2.IsEnabled = false;
                            Grid.SetRow(cmb2, row);
                            Grid.SetColumn(cmb2, 3);
                            parent.Children.Add(cmb2);
                            multiPanel.RegisterName(cmb2.Name, cmb2);

                            cmb2.SelectionChanged += MultiField_Combobox_Updated;
                        }

                        // Add fully constructed grid
                        multiPanel.Children.Add(parent);
                        // The grid is registered by name in the section panel after its rows are
                        // added. Building a second grid with the same name would make this
                        // registration throw, which the catch logs.
                        multiPanel.RegisterName(parent.Name, parent);

                        parent.Visibility = config.IsSelected ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                mConfigurationPlugin.Result(EnumLogLevel.LogLevelError, ex.Message, ex);
            }
        }

        /// <summary>
        /// Moves values between the SubConfig entries and the field's Value, which holds two hex
        /// digits per entry. While loading it decodes Value into the entries; otherwise it encodes
        /// the pairs back into Value.
        /// </summary>
        private void MergeDefaultConfigValue(ConfigFieldsItem config)
        {
            if (config != null)
            {
                string optionNone = mResourceManager.GetString("OPTION_NONE");
                string defaultConfig = "0";
                int index = 0;

                foreach (var subConfig in config.SubConfig)
                {
                    // Decoding needs options and enough text for this entry's two digits. Entries
                    // past the end of Value, or with no options, are left alone unless empty, in
                    // which case they get NONE.
                    if (load && !string.IsNullOrEmpty(config.Value) && subConfig.Options.Count > 0 && config.Value.Length >= (index * 2) + 2)
                    {
                        string code = config.Value.Substring(index * 2, 2);
                        // The hex byte becomes a decimal option key: "0A" reads as 10 and looks up
                        // the option with key "10".
                        subConfig.Value = subConfig.Options[Convert.ToInt32(code, 16).ToString()];
                    }
                    else if (string.IsNullOrEmpty(subConfig.Value))
                    {
                        subConfig.Value = optionNone;
                    }

                    index++;
                }

                // Encoding handles only complete type/control pairs, so a trailing single entry is
                // not written.
                if (!load)
                {
                    StringBuilder sb = new StringBuilder();

                    for (int i = 0; i + 1 < config.SubConfig.Count; i = i + 2)
                    {
                        var typeSub = config.SubConfig[i];
                        var ctrlSub = config.SubConfig[i + 1];

                        string typeCode = defaultConfig;
                        string ctrlCode = defaultConfig;

                        if (typeSub?.Options != null)
                        {
                            // The option key is found by matching the trimmed display value. When
                            // no option matches, the code stays "0".
                            var kv = typeSub.Options.FirstOrDefault(o => o.Value?.Trim() == typeSub.Value?.Trim());
                            if (!kv.Equals(default(KeyValuePair<string, string>)))
                                typeCode = kv.Key;
                        }

                        if (ctrlSub?.Options != null)
                        {
                            var kv = ctrlSub.Options.FirstOrDefault(o => o.Value?.Trim() == ctrlSub.Value?.Trim());
                            if (!kv.Equals(default(KeyValuePair<string, string>)))
                                ctrlCode = kv.Key;
                        }

                        // The keys must be decimal strings from 0 to 255, or byte.Parse throws.
                        // Type key "3" with control key "10" gives "030A".
                        sb.Append(byte.Parse(typeCode).ToString("X2"));
                        sb.Append(byte.Parse(ctrlCode).ToString("X2"));
                    }

                    config.Value = sb.ToString();
                }
            }
        }

        private void ClearImageData()
        {
            // First throws when FieldList has no Bluetooth pair entry.
            ConfigFieldsItem bluetoothPairConfig = FieldList.First(c => c.Id == BLUETOOTH_PAIR_KEY);
            WrapPanel gridParent = GetChildPanel(bluetoothPairConfig);
            string textLabelName = mResourceManager.GetString("CTRL_DESCRIPTION") + bluetoothPairConfig.Id;

            ClearImageBluetooth(gridParent, textLabelName);
        }

        /// <summary>
        /// Blocks typed input that contains anything other than digits and commas.
        /// </summary>
        private void TextChild_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9,]");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Applies the same digit-and-comma rule to pasted text. A paste with no text format is
        /// always cancelled, and empty text passes because nothing in it matches.
        /// </summary>
        private void TextChild_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                string text = (string)e.DataObject.GetData(DataFormats.Text);

                Regex regex = new Regex("[^0-9,]");

                if (regex.IsMatch(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
    }
}
