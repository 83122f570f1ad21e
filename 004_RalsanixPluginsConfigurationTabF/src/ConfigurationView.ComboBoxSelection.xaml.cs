/*
 * Handles selection changes in the configuration view's combo boxes. Each choice is written back
 * into the in-memory configuration model, and dependent controls are adjusted to match. Controls
 * are found by name: the handlers parse ids out of a control's Name and rebuild sibling names for
 * FindName, so XAML names and resource strings must follow the same scheme. Group 590 telegram
 * boxes update entries of the 592 sequence and shade key check boxes by how many entries use a
 * key. Value boxes are routed by field id to specific handlers, and an LCD component's system
 * variable narrows its data type list.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
using MessageBox = System.Windows.MessageBox;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {

        /// <summary>
        /// The sender's Name is split on '_' into field, key, a third part and group. For example,
        /// X_3_0_590 gives field X, key 3 and group 590. Only group 590 is acted on, and a name
        /// with fewer than four parts throws into the catch below.
        /// </summary>
        private void ComboboxTelegram_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var cmbBox = sender as ComboBox;
                string[] nameFields = cmbBox.Name.Split('_');
                if (nameFields[3].Equals(590u.ToString()))
                {
                    // First throws if group 592 or the key is absent; the exception is caught and
                    // reported like any other.
                    var dicGroupConfig = ConfigGeneralMethods.ConfigParamExtSequence.First(f => f.Key == 592u).Value;
                    var list = dicGroupConfig[592u].First(c => c.Key == uint.Parse(nameFields[1])).Value;
                    // Name of the entry's P1 field, used below to tell whether the changed box is
                    // that field.
                    var name = list.First(c => c.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P1"))).Name;
                    // Model names are compared after cutting everything from the first '(' and
                    // removing matches of pattern. The same rule builds the sibling control names
                    // below.
                    list.First(v => (v.Name.Contains('(') ? pattern.Replace(v.Name.Remove(v.Name.IndexOf('(')), string.Empty) : pattern.Replace(v.Name, string.Empty)).Equals(nameFields[0])).Value = cmbBox.SelectedItem.ToString();
                    // The changed box is the entry's P0 field, whose yes/no choice enables or
                    // resets every other field of the same entry.
                    if (nameFields[0].Equals(list.First(c => c.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P0"))).Name))
                    {
                        var isChecked = cmbBox.SelectedItem.ToString().Equals(mResourceManager.GetString("LATCH_OPTION_YES"));
                        foreach (var item in list)
                        {
                            // The P1 field is a TextBox; every other field except P0 itself is a
                            // ComboBox.
                            if (item.Name.Equals(list.First(c => c.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P1"))).Name))
                            {
                                var tL = (TextBox)FindName((item.Name.Contains('(') ? pattern.Replace(item.Name.Remove(item.Name.IndexOf('(')), string.Empty) : pattern.Replace(item.Name, string.Empty)) + "_" + nameFields[1] + "_" + nameFields[2] + "_" + nameFields[3]);
                                if (tL != null)
                                {
                                    if (isChecked)
                                    {
                                        // Enabling the P1 field starts it empty and stores the
                                        // empty text in the model.
                                        tL.Text = string.Empty;
                                        item.Value = tL.Text.ToString();
                                    }
                                    else
                                    {
                                        // The count runs before item.Value is reset below, so this
                                        // entry still counts. A count of 1 means no other entry
                                        // holds the key, and its check box returns to full
                                        // opacity.
                                        int index = 0;
                                        foreach (var dictionary in dicGroupConfig.Values)
                                        {
                                            foreach (var keyValuePair in dictionary)
                                            {
                                                if (keyValuePair.Value.Any(c => c.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P1"))) &&
                                                    keyValuePair.Value.First(c => c.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P1"))).Value.Equals(tL.Text.ToString()))
                                                {
                                                    index++;
                                                }
                                            }
                                        }
                                        var cbKey = FindName(mResourceManager.GetString("CTRL_CB_KEY") + nameFields[3] + "_" + tL.Text.ToString()) as CheckBox;
                                        if (cbKey != null)
                                        {
                                            if (cbKey != null && index == 1)
                                            {
                                                cbKey.Opacity = 1.0;
                                            }
                                        }
                                        // A disabled P1 field holds "0" both on screen and in the
                                        // model.
                                        tL.Text = "0";
                                        item.Value = tL.Text.ToString();
                                    }
                                    // Runs in both branches, so the text box is enabled exactly
                                    // when the latch option is yes.
                                    tL.IsEnabled = isChecked;
                                }
                            }
                            else if (!item.Name.Equals(list.First(c => c.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P0"))).Name))
                            {
                                var cmB = (ComboBox)FindName((item.Name.Contains('(') ? pattern.Replace(item.Name.Remove(item.Name.IndexOf('(')), string.Empty) : pattern.Replace(item.Name, string.Empty)) + "_" + nameFields[1] + "_" + nameFields[2] + "_" + nameFields[3]);
                                if (cmB != null)
                                {
                                    if (!isChecked)
                                    {
                                        // Disabled fields fall back to their first option, and
                                        // that option's text is stored as the value.
                                        cmB.SelectedIndex = 0;
                                        item.Value = cmB.SelectedItem.ToString();
                                    }
                                    cmB.IsEnabled = isChecked;
                                }
                            }
                        }
                    }
                    else if (nameFields[0].Equals(name.Contains('(') ? pattern.Replace(name.Remove(name.IndexOf('(')), string.Empty) : pattern.Replace(name, string.Empty)))
                    {
                        var cbKey = FindName(mResourceManager.GetString("CTRL_CB_KEY") + nameFields[3] + "_" + cmbBox.SelectedItem.ToString()) as CheckBox;
                        if (cbKey != null)
                        {
                            if (cbKey != null)
                            {
                                // Opacity 0.9 marks a key as used by some entry, and 1.0 marks it
                                // as free.
                                cbKey.Opacity = 0.9;
                                // Text is read here for the prior choice, since it still holds the
                                // old selection while SelectionChanged runs.
                                var unCheck = FindName(mResourceManager.GetString("CTRL_CB_KEY") + nameFields[3] + "_" + cmbBox.Text.ToString()) as CheckBox;
                                if (unCheck != null)
                                {
                                    if (unCheck != null)
                                    {
                                        // The model was already updated above, so this entry no
                                        // longer counts. For example, if no other entry holds the
                                        // old key, the count is 0 and the box becomes 1.0.
                                        int index = 0;
                                        foreach (var dictionary in dicGroupConfig.Values)
                                        {
                                            foreach (var keyValuePair in dictionary)
                                            {
                                                if (keyValuePair.Value.Any(c => c.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P1"))) &&
                                                    keyValuePair.Value.First(c => c.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P1"))).Value.Equals(cmbBox.Text.ToString()))
                                                {
                                                    index++;
                                                }
                                            }
                                        }

                                        unCheck.Opacity = (index == 0 ? 1.0 : 0.9);
                                    }

                                }
                            }

                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Every failure in this handler, including missing names or keys, is logged at
                // error level and the selection stays as made.
                mConfigurationPlugin.Result(EnumLogLevel.Error, string.Empty, exception, false);
            }
        }

        private void Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var cmbBox = sender as ComboBox;
                // The CTRL_VALUE prefix is stripped, so a box named with it plus "6_1001" yields
                // configId "6_1001".
                string configId = cmbBox.Name.Substring(mResourceManager.GetString("CTRL_VALUE").Length);
                if (cmbBox.SelectedItem != null && configId.Contains("_"))
                {
                    if (uint.TryParse(configId.Split('_')[1], out uint lcdCompId))
                    {
                        // Sub-field 6 of a known LCD component holds its system variable choice.
                        if (configId.Split('_').Length == 2 && configId.Split('_')[0].Equals("6") &&
                            ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id == lcdCompId))
                        {
                            var configFieldsItem =
                                FieldList.First(c => c.Id == lcdCompId).GroupConfig[lcdCompId]
                                    .First(f => f.Id.ToString().Equals(configId.Split('_')[0]));
                            configFieldsItem.Value = (cmbBox.SelectedItem as SystemVariableMap).Description.ToString();
                            var list = lcdCompId == LCD_LEFT_COMP_CONFIG
                                ? LcdDataTypeLeftList
                                : (lcdCompId == LCD_RIGHT_COMP_CONFIG ? LcdDataTypeRightList : LcdDataTypeCenterList);

                            // Passed by ref because the method replaces the collection. The result
                            // must be stored back into the matching property below, or the new
                            // list is lost.
                            UpdateLcdDataTypeFromSystemVariables(cmbBox, ref list);
                            if (lcdCompId == LCD_LEFT_COMP_CONFIG)
                            {
                                LcdDataTypeLeftList = list;
                                this.selectedLeftCompSvar = configFieldsItem.Value;
                            }
                            else if (lcdCompId == LCD_RIGHT_COMP_CONFIG)
                            {
                                LcdDataTypeRightList = list;
                                this.selectedRightCompSvar = configFieldsItem.Value;
                            }
                            else if (lcdCompId == LCD_CENTER_COMP_CONFIG)
                            {
                                LcdDataTypeCenterList = list;
                                this.selectedCenterCompSvar = configFieldsItem.Value;
                            }

                            // The component's data type box (sub-field 7) is rebound to the
                            // rebuilt list.
                            var lcdCompDataType =
                                           (ComboBox)FindName(mResourceManager.GetString("CTRL_VALUE") + "7_" + lcdCompId);
                            if (lcdCompDataType != null)
                            {
                                lcdCompDataType.ItemsSource = lcdCompId == LCD_LEFT_COMP_CONFIG
                                    ? LcdDataTypeLeftList
                                    : (lcdCompId == LCD_RIGHT_COMP_CONFIG
                                        ? LcdDataTypeRightList
                                        : LcdDataTypeCenterList);
                                // During load the stored selection is kept; otherwise the first
                                // allowed data type is picked.
                                if (lcdCompDataType.Items.Count > 0 && !load)
                                {
                                    lcdCompDataType.SelectedIndex = 0;
                                }
                            }
                        }
                        else if (configId.Split('_').Length == 2 && configId.Split('_')[0].Equals("7") && ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id == lcdCompId))
                        {
                            var configFieldsItem =
                              FieldList.First(c => c.Id == lcdCompId).GroupConfig[lcdCompId]
                                  .First(f => f.Id.ToString().Equals(configId.Split('_')[0]));
                            configFieldsItem.Value = (cmbBox.SelectedItem as LcdDataTypeMap).Description.ToString();
                            if (lcdCompId == LCD_LEFT_COMP_CONFIG)
                            {
                                this.selectedLeftCompDtype = configFieldsItem.Value;
                            }
                            else if (lcdCompId == LCD_RIGHT_COMP_CONFIG)
                            {
                                this.selectedRightCompDtype = configFieldsItem.Value;
                            }
                            else if (lcdCompId == LCD_CENTER_COMP_CONFIG)
                            {
                                this.selectedCenterCompDtype = configFieldsItem.Value;
                            }

                            // Data type Id 1 or 2 is passed on as is, and any other Id as 0.
                            if ((cmbBox.SelectedItem as LcdDataTypeMap).Id == 1)
                            {
                                this.SetLcdComponentValues(lcdCompId.ToString(), 1);
                            }
                            else if ((cmbBox.SelectedItem as LcdDataTypeMap).Id == 2)
                            {
                                this.SetLcdComponentValues(lcdCompId.ToString(), 2);
                            }
                            else
                            {
                                this.SetLcdComponentValues(lcdCompId.ToString(), 0);
                            }
                        }
                    }
                }
                else if (configId.Equals(MAC_MODE_ID.ToString()) && cmbBox.SelectedItem != null)
                {
                    SetTmac(cmbBox.SelectedItem.ToString());
                    SetAssociationKey(cmbBox.SelectedItem.ToString());
                }
                else if (configId.Equals(MA_MODE_ID.ToString()) && cmbBox.SelectedItem != null)
                {
                    UpdateMasterAddressField(cmbBox);
                }
                else if (configId.Equals(586u.ToString()))
                {
                    HandlePtxTypeChange(cmbBox);
                }
                else if (configId.Equals(PROGRAM_TYPE_ID.ToString()))
                {
                    HandleSeldelinThings(cmbBox, false);
                }
                else if (configId.Equals(POWER_ON_ID.ToString()))
                {
                    HandlePowerThings(cmbBox, false);
                }
                else if (configId.Equals(POWER_OFF_ID.ToString()))
                {
                    var seldelinConfig = FieldList.FirstOrDefault(f => f.Id == POWER_ON_ID);
                    var control = FindName(mResourceManager.GetString("CTRL_VALUE") + POWER_OFF_ID) as ComboBox;
                    if (control != null && seldelinConfig != null)
                    {
                        // Unless the power-on value equals OPTION_KEY, compared trimmed and
                        // case-insensitively, that option is removed from the power-off choices. A
                        // null power-on value also leads to removal.
                        if (!(seldelinConfig.Value?.Trim().Equals(mResourceManager.GetString("OPTION_KEY")?.Trim(), StringComparison.OrdinalIgnoreCase) == true))
                        {
                            var theRemovableOption = mResourceManager.GetString("OPTION_KEY").Trim();
                            // Iterating backwards lets RemoveAt drop an item without shifting the
                            // indices still to be visited.
                            for (int index = control.Items.Count - 1; index >= 0; index--)
                            {
                                if ((control.Items[index]?.ToString() ?? "").Trim().Equals(theRemovableOption, StringComparison.OrdinalIgnoreCase))
                                {
                                    control.Items.RemoveAt(index);
                                } 
                            }
                        }
                    }

                    // Runs whether or not an option was removed.
                    UpdateNoneOptionEnabled();
                }
                else if (configId.Equals(2528u.ToString()))
                {
                    HandleBatteryConfig(cmbBox, configId);
                }
                else if (ConfigGeneralMethods.PageParams.Exists(x => x.Id.ToString().Equals(configId)))
                {
                    HandlePageConfig(cmbBox, configId);
                }
                else if (ConfigGeneralMethods.LcdTsacParams.Exists(x => x.Id.ToString().Equals(configId)))
                {
                    HandleLcdTsacConfig(cmbBox, configId);
                }
                else if (!configId.Contains("_"))
                {
                    // Any field id not matched above goes to the generic handler, so new special
                    // cases must come before this branch. A component sub-field ("7_1001") whose
                    // selection was cleared is no field of its own.
                    HandleComboboxForOtherConfig(cmbBox, configId);
                }
            }
            catch (Exception exception)
            {
                mConfigurationPlugin.Result(EnumLogLevel.Error, string.Empty, exception, false);
            }
        }

        private void UpdateLcdDataTypeFromSystemVariables(ComboBox cmbBox, ref ObservableCollection<LcdDataTypeMap> tempList)
        {
            // Empties the caller's existing collection in place, so anything still bound to it
            // sees it empty. tempList then points to a new collection.
            tempList.Clear();
            // The system variable Id range picks the allowed data types. For example, Id 5003
            // falls in 5000–5011 and allows types 2, 3 and 4.
            if ((cmbBox.SelectedItem as SystemVariableMap).Id >= 1000 &&
                  (cmbBox.SelectedItem as SystemVariableMap).Id <= 1095)
            {
                // New LcdDataTypeMap objects are created, so the entries in
                // ConfigGeneralMethods.LcdDataTypes are not shared with the view.
                tempList = new ObservableCollection<LcdDataTypeMap>(ConfigGeneralMethods.LcdDataTypes.Where(d => d.Id == 1)
                    .Select(m => new LcdDataTypeMap() { Description = m.Description, Id = m.Id }));
            }
            else if ((cmbBox.SelectedItem as SystemVariableMap).Id >= 5000 &&
                     (cmbBox.SelectedItem as SystemVariableMap).Id <= 5011)
            {
                tempList = new ObservableCollection<LcdDataTypeMap>(ConfigGeneralMethods.LcdDataTypes.Where(d => d.Id == 2 || d.Id == 3 || d.Id == 4)
                    .Select(m => new LcdDataTypeMap() { Description = m.Description, Id = m.Id }));
            }
            else if ((cmbBox.SelectedItem as SystemVariableMap).Id >= 5500 &&
                     (cmbBox.SelectedItem as SystemVariableMap).Id <= 5505)
            {
                tempList = new ObservableCollection<LcdDataTypeMap>(ConfigGeneralMethods.LcdDataTypes.Where(d => d.Id == 2 || d.Id == 5 || d.Id == 6)
                    .Select(m => new LcdDataTypeMap() { Description = m.Description, Id = m.Id }));
            }
            else if ((cmbBox.SelectedItem as SystemVariableMap).Id >= 5800 &&
                     (cmbBox.SelectedItem as SystemVariableMap).Id <= 5802)
            {
                tempList = new ObservableCollection<LcdDataTypeMap>(ConfigGeneralMethods.LcdDataTypes.Where(d => d.Id == 2 || d.Id == 7 || d.Id == 0).Select(m => new LcdDataTypeMap() { Description = m.Description, Id = m.Id }));
            }
            else
            {
                // Any Id outside the listed ranges allows only data type 8.
                tempList = new ObservableCollection<LcdDataTypeMap>(ConfigGeneralMethods.LcdDataTypes.Where(d => d.Id == 8)
                    .Select(m => new LcdDataTypeMap() { Description = m.Description, Id = m.Id }));
            }
        }
    }
}
