/*
 * Builds and refreshes the battery section of the configuration view in WPF. It creates a row of
 * header labels and a row of bound input controls for the field with id 2528 and for each
 * sub-field of the field with id 13. AddBatteryHeader and AddBatteryParameters both find the
 * container for the master type, then find or create a shared named wrap panel inside it. Each
 * control is looked up by a name built from resource strings and field data, and is created and
 * registered only if it is missing; on later calls only its visibility is refreshed from
 * IsSelected. FillLedLatchOption separately builds the LED latch option map the first time it
 * runs.
 */
using Ralsanix.Common;
using Ralsanix.Common.ErrorProvider;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        #region Help Methods

        /// <summary>
        /// Fills the led latch option.
        /// </summary>
        private void FillLedLatchOption()
        {
            #region Led Latch Parameters
            // The map is built only while LatchLedOption is null, so resource text is read on the
            // first call only. Keys are two-character codes and values are the localized display
            // strings from mResourceManager.
            if (LatchLedOption == null)
            {
                LatchLedOption = new Dictionary<string, string>
                {
                    { "00", mResourceManager.GetString("LED_NONE") },
                    {"11",mResourceManager.GetString("LED1_RED")},
                    {"12",mResourceManager.GetString("LED1_GREEN")},
                    { "21",mResourceManager.GetString("LED2_RED")},
                    {"22",mResourceManager.GetString("LED2_GREEN")},
                    {"31",mResourceManager.GetString("LEDA_RED")},
                    {"32",mResourceManager.GetString("LEDA_GREEN")},
                    {"41",mResourceManager.GetString("LEDB_RED")},
                       {"42",mResourceManager.GetString("LEDB_GREEN")} };

            }
            #endregion
        }
        /// <summary>
        /// Adds the battery header.
        /// </summary>
        /// <param name="config">The configuration.</param>
        private void AddBatteryHeader(ConfigFieldsItem config)
        {
            // Any exception from panel lookup or control creation is handled by the catch at the
            // end. The header can then be left partly built, but the caller continues.
            try
            {
                // Without the container for this master type there is nowhere to place the header,
                // so the method returns without doing anything.
                WrapPanel s_panel = GetSinglePanel(config.MasterType);
                if (s_panel == null)
                {
                    return;
                }

                // The name joins MasterType, SubType and DisplayGroup, each with every match of
                // pattern removed, and formats the result through the WRAP_INITIAL resource.
                // AddBatteryParameters builds the same name, so both methods work in the same
                // panel.
                string initialName = string.Format(mResourceManager.GetString("WRAP_INITIAL"), pattern.Replace(config.MasterType, "") + "_" + pattern.Replace(config.SubType, "") + "_" + pattern.Replace(config.DisplayGroup, ""));
                // If no panel has that name, a new one is created, added to the container and
                // registered under its name. The next lookup then returns it instead of creating a
                // duplicate.
                WrapPanel m_panel = GetMultiPanel(config.MasterType, initialName);
                if (m_panel == null)
                {
                    m_panel = AddWrapPanel(initialName);
                    if (m_panel != null)
                    {
                        s_panel.Children.Add(m_panel);
                        s_panel.RegisterName(m_panel.Name, m_panel);
                    }
                }
                // AddWrapPanel may also yield null, in which case there is no panel to hold the
                // header.
                if (m_panel == null)
                {
                    return;
                }
                // The panel is made visible when at least one selected, visible field has this
                // master type and subtype; this code never collapses it.
                if (FieldList.Any(c => c.IsSelected && c.Visible == Visibility.Visible && c.MasterType.Equals(config.MasterType) && c.SubType.Equals(config.SubType)))
                {
                    m_panel.Visibility = Visibility.Visible;
                }
                
                //Battery ParameterGroup
                string stackPanelName = mResourceManager.GetString("CTRL_BORDER") + "_" + pattern.Replace(config.MasterType, "") + "_" + 2528u.ToString();
              Border stackPanel = m_panel.FindChild<Border>(stackPanelName);
                // A border that already exists and holds a child only has its visibility refreshed
                // from config.IsSelected. Otherwise a new border, 1010 wide and 30 high, is
                // created and registered in m_panel.
                if (stackPanel != null && stackPanel.Child != null)
                {
                    stackPanel.Visibility = config.IsSelected ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    stackPanel = new Border
                    {
                        Background = Brushes.SkyBlue,
                        BorderBrush = Brushes.AliceBlue,
                        BorderThickness = new Thickness(1),
                        Width = 1010,
                        Height = 30,
                        Margin = new Thickness(0, 2, 0, 2),
                        Name = stackPanelName
                    };
                    m_panel.Children.Add(stackPanel);
                    m_panel.RegisterName(stackPanel.Name, stackPanel);
                }
                // The header wrap panel inside the border is keyed by master type and subtype
                // only; the display group is not part of its name.
                string borderInitialName = string.Format(mResourceManager.GetString("WRAP_INITIAL"), mResourceManager.GetString("CTRL_BORDER_HEADER") + pattern.Replace(config.MasterType, "") + "_" + pattern.Replace(config.SubType, ""));
                WrapPanel borderPanel = GetMultiPanel(config.MasterType, borderInitialName);
                // An existing header panel is shown under the same condition as m_panel.
                if (borderPanel != null)
                {
                    if (FieldList.Any(c => c.IsSelected && c.Visible == Visibility.Visible && c.MasterType.Equals(config.MasterType) && c.SubType.Equals(config.SubType)))
                    {
                        borderPanel.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // A newly created header panel becomes the border's single child and is
                    // registered on the border, so the label lookups below can find and fill it.
                    borderPanel = AddWrapPanel(borderInitialName);
                    if (borderPanel != null)
                    {
                        stackPanel.Child = borderPanel;
                        stackPanel.RegisterName(borderPanel.Name, borderPanel);
                    }
                }
                string borderValueName;
                // The header label for field 2528 appears only when that field exists and is
                // visible. Its text is the field's Name, and its width of 150 matches the combo
                // box that AddBatteryParameters creates for that field.
                if (FieldList.Exists(c => c.Id == 2528u))
                {
                    if (FieldList.First(c => c.Id == 2528u).Visible == Visibility.Visible)
                    {
                        ConfigFieldsItem batteryTypeConfig = FieldList.First(c => c.Id == 2528u);
                        borderValueName = mResourceManager.GetString("CTRL_BORDER_HEADER") + pattern.Replace(batteryTypeConfig.Name, "") + "_" + 2528u.ToString();
                        Label borderLabel = borderPanel.FindChild<Label>(borderValueName);
                        if (borderLabel == null)
                        {
                            borderLabel = new Label
                            {
                                Name = borderValueName,
                                Content = FieldList.First(f => f.Id == 2528u).Name,
                                FontSize = 13,
                                Width = 150,
                                Margin = new Thickness(0, 0, 10, 0),
                                HorizontalContentAlignment = HorizontalAlignment.Center,
                                VerticalContentAlignment = VerticalAlignment.Center,
                                Foreground = Brushes.MidnightBlue
                            };
                            borderPanel.Children.Add(borderLabel);
                            borderPanel.RegisterName(borderLabel.Name, borderLabel);
                        }
                        // Visibility is reapplied from IsSelected on every call, including when
                        // the label already existed.
                        borderLabel.Visibility = batteryTypeConfig.IsSelected ? Visibility.Visible : Visibility.Collapsed;
                    }
                }

                if (FieldList.Exists(c => c.Id == 13u))
                {
                    if (FieldList.First(c => c.Id == 13u).Visible == Visibility.Visible)
                    {
                        ConfigFieldsItem batTelegramConfig = FieldList.First(c => c.Id == 13u);
                        // Each SubConfig entry of field 13 gets one label, named from the entry's
                        // name and the id 13.
                        foreach (ConfigFieldsItem field in batTelegramConfig.SubConfig)
                        {
                            borderValueName = mResourceManager.GetString("CTRL_BORDER_HEADER") + pattern.Replace(field.Name, "") + "_" + 13u.ToString();
                            Label borderLabel = borderPanel.FindChild<Label>(borderValueName);
                            if (borderLabel == null)
                            {
                                borderLabel = new Label
                                {
                                    Name = borderValueName,
                                    Content = field.Name,
                                    FontSize = 13,
                                    Width = field.ControlType == ConfigControlType.ComboBox ? 150 : 100,
                                    Margin = new Thickness(0, 0, 10, 0),
                                    HorizontalContentAlignment = HorizontalAlignment.Center,
                                    VerticalContentAlignment = VerticalAlignment.Center,
                                    Foreground = Brushes.MidnightBlue
                                };
                                borderPanel.Children.Add(borderLabel);
                                borderPanel.RegisterName(borderLabel.Name, borderLabel);
                            }
                            // Every sub-field label takes its visibility from the parent field
                            // 13's IsSelected, not from the sub-field's own flag.
                            borderLabel.Visibility = batTelegramConfig.IsSelected ? Visibility.Visible : Visibility.Collapsed;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The message and the exception are passed to the plugin's Result at Error level;
                // nothing is rethrown.
                mConfigurationPlugin.Result(EnumLogLevel.Error, ex.Message, ex, false);
            }
        }
        /// <summary>
        /// Adds the battery parameters.
        /// </summary>
        /// <param name="config">The configuration.</param>
        private void AddBatteryParameters(ConfigFieldsItem config)
        {
            // As in AddBatteryHeader, any exception here is logged through the catch at the end
            // and does not reach the caller.
            try
            {
                #region Get Wrap Panel
                // The panel lookup matches AddBatteryHeader exactly, so the value controls land in
                // the same wrap panel as the header border.
                WrapPanel s_panel = GetSinglePanel(config.MasterType);
                if (s_panel == null)
                {
                    return;
                }
                string initialName = string.Format(mResourceManager.GetString("WRAP_INITIAL"), pattern.Replace(config.MasterType, "") + "_" + pattern.Replace(config.SubType, "") + "_" + pattern.Replace(config.DisplayGroup, ""));
                WrapPanel m_panel = GetMultiPanel(config.MasterType, initialName);
                if (m_panel == null)
                {
                    m_panel = AddWrapPanel(initialName);
                    if (m_panel != null)
                    {
                        s_panel.Children.Add(m_panel);
                        s_panel.RegisterName(m_panel.Name, m_panel);
                    }

                }
                if (m_panel == null)
                {
                    return;
                }
                #endregion

                #region Battery Parameter Group
                // The combo box for field 2528 is built whenever the field exists. Unlike the
                // header label, the field's Visible value is not checked here.
                if (FieldList.Exists(c => c.Id == 2528u))
                {
                    string controlName = mResourceManager.GetString("CTRL_VALUE") + 2528u;
                    ConfigFieldsItem batteryTypeConfig = FieldList.First(c => c.Id == 2528u);
                    // This binding links the combo box to the field's Value in both directions;
                    // changes are pushed to the field when the combo box loses focus.
                    System.Windows.Data.Binding grpValueBinding = new System.Windows.Data.Binding
                    {
                        Path = new PropertyPath("Value"),
                        Source = batteryTypeConfig,
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                    };
                    // Only the first call creates and configures the combo box. Later calls skip
                    // to the visibility update, so the option list and the initial selection are
                    // set only once per combo box.
                    ComboBox batteryTypeComboBox = m_panel.FindChild<ComboBox>(controlName);
                    if (batteryTypeComboBox == null)
                    {
                        batteryTypeComboBox = new ComboBox
                        {
                            Name = controlName,
                            Margin = new Thickness(0, 5, 10, 5),
                            Width = 150,
                            Height = 22,
                            FontSize = 13
                        };

                        if (batteryTypeConfig.Options != null)
                        {
                            foreach (KeyValuePair<string, string> option in batteryTypeConfig.Options)
                            {
                                batteryTypeComboBox.Items.Add(option.Value);
                            }
                        }
                        m_panel.Children.Add(batteryTypeComboBox);
                        m_panel.RegisterName(batteryTypeComboBox.Name, batteryTypeComboBox);
                        // The handler is attached before any selection is made below, so the
                        // initial SelectedIndex assignment also raises Combobox_SelectionChanged.
                        batteryTypeComboBox.SelectionChanged += new SelectionChangedEventHandler(Combobox_SelectionChanged);

                        RequiredValidationRule requiredValidationRule = new RequiredValidationRule()
                        {
                            ErrorMessage = mResourceManager.GetString("ERRMSG_SELECT_OPTION"),
                        };
                        grpValueBinding.ValidationRules.Add(requiredValidationRule);
                        // With this path, SelectedValue is the BatteryType of the chosen
                        // BatteryOption, so the bound Value holds that text rather than the option
                        // object.
                        batteryTypeComboBox.SelectedValuePath = "BatteryType";
                        batteryTypeComboBox.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedValueProperty, grpValueBinding);

                        ObservableCollection<BatteryOption> batteryTypeCollection = BatteryOptionList;
                        System.Windows.Data.Binding batteryTypeBinding = new System.Windows.Data.Binding
                        {
                            Source = batteryTypeCollection,
                            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged // update the source whenever something changes.
                        };
                        batteryTypeComboBox.DisplayMemberPath = "BatteryType";
                        // WPF throws if ItemsSource is set while the Items collection still holds
                        // entries, so the items are cleared first.
                        batteryTypeComboBox.Items.Clear();
                        batteryTypeComboBox.SetBinding(System.Windows.Controls.ItemsControl.ItemsSourceProperty, batteryTypeBinding);
                        // The shared BatteryOptionList is emptied and then replaced by a new
                        // collection copying each entry of ConfigGeneralMethods.BatteryOptionSet.
                        BatteryOptionList.Clear();
                        BatteryOptionList = new ObservableCollection<BatteryOption>
                        (ConfigGeneralMethods.BatteryOptionSet.Select(m => new BatteryOption
                        {
                            BatteryType = m.BatteryType,
                            EndPoint = m.EndPoint,
                            Step = m.Step,
                        }
                        ));
                        // Assigning ItemsSource directly replaces the earlier one-way binding, so
                        // the combo box lists the new collection.
                        batteryTypeComboBox.ItemsSource = BatteryOptionList;

                       
                        
                        // The values of fields 25 and 28 are used to work out a battery type when
                        // none is stored; each is null when its field is absent.
                        string endPoint = FieldList.Find(f => f.Id == 25u)?.Value;
                        string bStep = FieldList.Find(f => f.Id == 28u)?.Value;

                        // Example: Value is empty, field 25 holds "10" and field 28 holds "2". The
                        // first option whose EndPoint.ToString() is "10" and whose Step.ToString()
                        // is "2" supplies a BatteryType, and the combo item with that type is
                        // selected by index. The comparison is textual, so the stored strings must
                        // match the ToString form exactly.
                        if (string.IsNullOrEmpty(batteryTypeConfig.Value) && !string.IsNullOrEmpty(endPoint) && !string.IsNullOrEmpty(bStep))
                        {
                            if (BatteryOptionList.Any(b => b.EndPoint.ToString().Equals(endPoint) && b.Step.ToString().Equals(bStep)))
                                batteryTypeComboBox.SelectedIndex = batteryTypeComboBox.Items.Cast<BatteryOption>().ToList().IndexOf(
                                  batteryTypeComboBox.Items.Cast<BatteryOption>().First(c => c.BatteryType.Equals(BatteryOptionList.First(b => b.EndPoint.ToString().Equals(endPoint) && b.Step.ToString().Equals(bStep)).BatteryType)));
                            else
                            {
                                // When no option matches, the selection is cleared and an error is
                                // shown to the user. Value stays empty because SelectedItem is
                                // null below.
                                batteryTypeComboBox.SelectedIndex = -1;
                                mConfigurationPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERRMSG_INVALID_BATTERYTYPE"), displayRequired: true);
                            }
                        }
                        else
                        {
                            // A stored Value equal to some option's BatteryType selects that
                            // option. An empty or unknown Value selects index 0, the first option;
                            // for example, an unknown value "X" selects index 0, and that option's
                            // BatteryType then overwrites Value below.
                            batteryTypeComboBox.SelectedIndex = !string.IsNullOrEmpty(batteryTypeConfig.Value) && batteryTypeComboBox.Items.Cast<BatteryOption>().ToList().Any(c => c.BatteryType.Equals(batteryTypeConfig.Value)) ? batteryTypeComboBox.Items.Cast<BatteryOption>().ToList().IndexOf(batteryTypeComboBox.Items.Cast<BatteryOption>().First(c => c.BatteryType.Equals(batteryTypeConfig.Value))) : 0;
                        }
                        if (batteryTypeComboBox.SelectedItem != null)
                        {
                            // Writing the choice back directly sets Value immediately instead of
                            // waiting for the LostFocus update of the binding.
                            batteryTypeConfig.Value = (batteryTypeComboBox.SelectedItem as BatteryOption).BatteryType;
                        }
                    }
                    // This runs on every call, so a later call only toggles visibility from the
                    // field's IsSelected.
                    batteryTypeComboBox.Visibility = batteryTypeConfig.IsSelected ? Visibility.Visible : Visibility.Collapsed;
                }
                #endregion

                #region Battery Telegram Group
                // Telegram controls are built only when field 13 exists and is visible.
                if (FieldList.Exists(c => c.Id == 13u))
                {
                    if (FieldList.First(c => c.Id == 13u).Visible == Visibility.Visible)
                    {
                        ConfigFieldsItem batTelegramConfig = FieldList.First(c => c.Id == 13u);
                        // The counter starts at 1 and grows with each sub-field, giving names
                        // CTRL_VALUE + "13_1", "13_2" and so on. Existing controls are found by
                        // this position, so the order of SubConfig must stay the same between
                        // calls or a control would be reused for a different sub-field.
                        int index = 1;
                        foreach (ConfigFieldsItem field in batTelegramConfig.SubConfig)
                        {
                            string controlName = mResourceManager.GetString("CTRL_VALUE") + 13u + "_" + (index++);
                            System.Windows.Data.Binding grpValueBinding = new System.Windows.Data.Binding
                            {
                                Path = new PropertyPath("Value"),
                                Source = field,
                                Mode = BindingMode.TwoWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                            };
                            // Text box and combo box sub-fields get controls; any other
                            // ControlType gets none.
                            if (field.ControlType == ConfigControlType.Textbox)
                            {
                                TextBox txtField = m_panel.FindChild<TextBox>(controlName);
                                if (txtField == null)
                                {
                                    txtField = new TextBox
                                    {
                                        Name = controlName,
                                        Width = 100,
                                        Height = 22,
                                        FontSize = 13,
                                        VerticalContentAlignment = VerticalAlignment.Center,
                                        HorizontalContentAlignment = HorizontalAlignment.Center,
                                        Margin = new Thickness(0, 5, 10, 5)
                                    };
                                    txtField.Text = field.Value;
                                    // An empty value is defaulted to "0", so the field and the box
                                    // both start with a number.
                                    field.Value = string.IsNullOrEmpty(field.Value) ? "0" : field.Value;
                                    txtField.Text = field.Value;
                                    // Focus loss runs BatteryTelValue_LostFocus, and the binding's
                                    // range rule is checked at the same moment.
                                    txtField.LostFocus += new System.Windows.RoutedEventHandler(BatteryTelValue_LostFocus);
                                    // The tooltip and the validator's error message are both
                                    // formatted from TT_PARAM_RANGE with the field's MinValue and
                                    // MaxValue. The validator receives these bounds as strings.
                                    txtField.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), field.MinValue, field.MaxValue);
                                    TelegramRangeValidator rangeValidator = new TelegramRangeValidator()
                                    {
                                        ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), field.MinValue, field.MaxValue),
                                        MinValue = field.MinValue.ToString(),
                                        MaxValue = field.MaxValue.ToString()
                                    };
                                    grpValueBinding.ValidationRules.Add(rangeValidator);
                                    // Text is bound two-way to the field's Value and updated on
                                    // focus loss, so an entry outside the range fails the
                                    // validator.
                                    txtField.SetBinding(TextBox.TextProperty, grpValueBinding);
                                    m_panel.Children.Add(txtField);
                                    m_panel.RegisterName(txtField.Name, txtField);
                                }
                                // As for the labels, every telegram control takes its visibility
                                // from the parent field 13's IsSelected.
                                txtField.Visibility = batTelegramConfig.IsSelected ? Visibility.Visible : Visibility.Collapsed;
                            }
                            else if (field.ControlType == ConfigControlType.ComboBox)
                            {
                                ComboBox batteryTypeComboBox = m_panel.FindChild<ComboBox>(controlName);
                                if (batteryTypeComboBox == null)
                                {
                                    batteryTypeComboBox = new ComboBox
                                    {
                                        Name = controlName,
                                        Margin = new Thickness(0, 5, 10, 5),
                                        Width = 150,
                                        Height = 22,
                                        FontSize = 13
                                    };

                                    // The items are the option display strings in the enumeration
                                    // order of Options, so SelectedItem and Value are plain
                                    // strings.
                                    if (field.Options != null)
                                    {
                                        foreach (KeyValuePair<string, string> option in field.Options)
                                        {
                                            batteryTypeComboBox.Items.Add(option.Value);
                                        }
                                    }
                                    m_panel.Children.Add(batteryTypeComboBox);
                                    m_panel.RegisterName(batteryTypeComboBox.Name, batteryTypeComboBox);
                                    // Selection changes on sub-field combo boxes go to
                                    // MultiField_Combobox_Updated, not to the handler used for
                                    // field 2528.
                                    batteryTypeComboBox.SelectionChanged += new SelectionChangedEventHandler(MultiField_Combobox_Updated);

                                    RequiredValidationRule requiredValidationRule = new RequiredValidationRule()
                                    {
                                        ErrorMessage = mResourceManager.GetString("ERRMSG_SELECT_OPTION"),
                                    };
                                    grpValueBinding.ValidationRules.Add(requiredValidationRule);
                                    // SelectedItem is bound rather than SelectedValue because the
                                    // items are the strings themselves.
                                    batteryTypeComboBox.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, grpValueBinding);

                                    // With no stored value, the first option's text is selected
                                    // when options exist and load is false; otherwise index 0 is
                                    // set. Because the items were added in the same order, both
                                    // paths land on the first entry when options exist.
                                    if (string.IsNullOrEmpty(field.Value) && field.Options != null)
                                    {
                                        if (field.Options.Count > 0 && !load)
                                        {
                                            batteryTypeComboBox.SelectedItem = field.Options.ElementAt(0).Value;
                                        }
                                        else
                                        {
                                            batteryTypeComboBox.SelectedIndex = 0;
                                        }
                                    }
                                    else
                                    {
                                        // A stored value selects the item with the same text.
                                        batteryTypeComboBox.SelectedItem = field.Value;

                                    }
                                    // The text of the selected item is written back, so the field
                                    // holds the value that the combo box shows.
                                    if (batteryTypeComboBox.SelectedItem != null)
                                    {
                                        field.Value = batteryTypeComboBox.SelectedItem.ToString();
                                    }
                                }
                                // Visibility follows the parent field 13's IsSelected on every
                                // call, including for combo boxes that already existed.
                                batteryTypeComboBox.Visibility = batTelegramConfig.IsSelected ? Visibility.Visible : Visibility.Collapsed;
                            }
                        }
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                mConfigurationPlugin.Result(EnumLogLevel.Error, ex.Message, ex, false);
            }
        }
        #endregion
    }
}
