/*
 * Keeps the configuration tab's controls and its bit-packed field values in step as the user edits
 * them. Each text box is named with a resource prefix plus a numeric field id, so
 * HandleTextChanged recovers the id from the name and sends the change to the branch for that
 * field. Those branches write the text into the matching FieldList entry, lock or unlock related
 * boxes, and call Validate. HandleBatteryLevelConfig and HandleMultiField move one packed decimal
 * Value to and from its SubConfig parts, MSB first. A counter of 0 splits the Value into its
 * parts, and any other counter rebuilds the Value after a single part changes. SetOn and
 * loadConfig are shared flags that hold back the recalculation while values are being loaded into
 * the controls.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using System.Resources;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
using Ralsanix.Device;
using System.Text;
using Ralsanix.Interfaces;
using Ralsanix.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

// ReSharper disable IdentifierTypo, PossibleInvalidOperationException

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        #region Clear

        /// <summary>
        /// Resets values in UI.
        /// We are not taking values from device Register here because we need to erase all the values
        /// </summary>
        void ClearAllFromUi()
        {
            // Resets the UI without reading the device. Index 0 must exist in the default-set
            // combo, because its selected item is turned into a string right after it is set.
            CleanConfigSets(ConfigDeviceType.Set1);
            cmb_DefaultConfigSet.SelectedIndex = 0;
            SetDefaultConfig(cmb_DefaultConfigSet.SelectedItem.ToString());
            cmb_ConfigSet.SelectedIndex = 0;
            cmb_ParentConfigSet.SelectedIndex = 0;

            AddNotesToScreen();
        }
        #endregion

        #region Handle Battery Level Config
        /// <summary>
        /// Handles Battery Level Configuration
        /// </summary>
        void HandleBatteryLevelConfig(TextBox txtValue, int counter, string value)
        {
            // The counter picks the operation. 0 splits the stored Value into its three
            // sub-fields, 1 means sub-field 0 changed, 2 means sub-field 1 changed, and 3 means
            // sub-field 2 changed. Any exception, for example an option key that is not found or a
            // number that does not parse, is reported through Result and leaves the remaining
            // steps undone.
            try
            {
                var blc = FieldList.First(f => f.Id == ConfigGeneralMethods.BATTERY_LEVEL);
                string semiByte = string.Empty;
                if (counter == 0)
                {
                    int i = 1;
                    // Writes the stored decimal as binary, left-padded to the field's full byte
                    // width. For example, with Length 1 and Value "181" this gives "10110101".
                    // With sub-lengths 2, 3 and 3 the loop then reads "10"=2, "110"=6 and "101"=5.
                    string batteryBinary = Convert.ToString((long)uint.Parse(blc.Value), 2).PadLeft((int)blc.Length * 8, '0');
                    foreach (ConfigFieldsItem item in blc.SubConfig)
                    {
                        // i is a 1-based bit position, so Substring takes i-1 as its start and i
                        // then moves forward by each sub-field's length.
                        string val = batteryBinary.Substring(i - 1, (int)item.Length);
                        val = Convert.ToUInt16(val, 2).ToString();
                        if (item.ControlType == ConfigControlType.DropDownList)
                        {
                            // Drop-down sub-fields store the option's display Value, found by its
                            // Key. The Key is the decimal string of the bits.
                            item.Value = item.Options.First(p => p.Key.Equals(val)).Value;
                        }
                        else
                        {
                            item.Value = val;
                        }

                        i += (int)item.Length;
                    }
                    return;
                }
                // This branch runs whether or not txtValue is null. If either LED box is not
                // found, semiByte stays empty and the stored Value is not changed.
                if (counter == 1)
                {
                    // The two LED time boxes are looked up by the value prefix plus 13 and the
                    // suffixes _2 and _3, not by the battery field's id.
                    var led1TimeText = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + 13u.ToString() + "_2");
                    var led2TimeText = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + 13u.ToString() + "_3");
                    if (led1TimeText != null && led2TimeText != null)
                    {
                        // A first sub-field of "0" forces both time boxes to "0" and disables
                        // them. Any other value keeps their text and enables them again.
                        led1TimeText.Text = value.Equals("0") ? "0" : led1TimeText.Text;
                        led2TimeText.Text = value.Equals("0") ? "0" : led2TimeText.Text;
                        blc.SubConfig[1].Value = led1TimeText.Text;
                        blc.SubConfig[2].Value = led2TimeText.Text;
                        led1TimeText.IsEnabled = (!value.Equals("0"));
                        led2TimeText.IsEnabled = (!value.Equals("0"));
                        semiByte = (Convert.ToString(uint.Parse(value), 2).PadLeft((int)blc.SubConfig[0].Length, '0') +
                            Convert.ToString(uint.Parse(blc.SubConfig[1].Value), 2).PadLeft((int)blc.SubConfig[1].Length, '0') +
                            Convert.ToString(uint.Parse(blc.SubConfig[2].Value), 2).PadLeft((int)blc.SubConfig[2].Length, '0'));
                    }
                }
                else if (txtValue != null)
                {
                    if (counter == 2)
                    {
                        blc.SubConfig[1].Value = value;
                        // Keeps the stored bits of sub-fields 0 and 2 and puts the new binary of
                        // sub-field 1 between them. Each piece is padded to its own length.
                        semiByte = (Convert.ToString(uint.Parse(blc.Value), 2).PadLeft((int)blc.Length * 8, '0').Substring(0, (int)blc.SubConfig[0].Length) +
                            Convert.ToString(uint.Parse(blc.SubConfig[1].Value), 2).PadLeft((int)blc.SubConfig[1].Length, '0') +
                            Convert.ToString(uint.Parse(blc.Value), 2).PadLeft((int)blc.Length * 8, '0').Substring((int)(blc.SubConfig[0].Length + blc.SubConfig[1].Length), (int)blc.SubConfig[2].Length));

                    }
                    else if (counter == 3)
                    {
                        blc.SubConfig[2].Value = value;
                        // Keeps the stored bits of sub-fields 0 and 1 and puts the new sub-field 2
                        // value at the low end.
                        semiByte = (Convert.ToString(uint.Parse(blc.Value), 2).PadLeft((int)blc.Length * 8, '0').Substring(0, (int)blc.SubConfig[0].Length) +
                            Convert.ToString(uint.Parse(blc.Value), 2).PadLeft((int)blc.Length * 8, '0').Substring((int)(blc.SubConfig[0].Length), (int)blc.SubConfig[1].Length) +
                            Convert.ToString(uint.Parse(blc.SubConfig[2].Value), 2).PadLeft((int)blc.SubConfig[2].Length, '0'));

                    }
                }
                if (!string.IsNullOrEmpty(semiByte))
                {
                    // The rebuilt binary string is stored back as a decimal. A string of more than
                    // 16 bits makes ToUInt16 throw, and the catch reports it.
                    blc.Value = Convert.ToUInt16(semiByte, 2).ToString();
                }

            }
            catch (Exception ex)
            {
                mConfigurationPlugin.Result(EnumLogLevel.Error, ex.Message, ex);
            }
        }
        #endregion

        #region Handle Multifield
        /// <summary>
        /// Handles Multifield
        /// </summary>
        private void HandleMultiField(uint id, int counter, string value)
        {
            // The counter 0 case splits the value, and every other counter rebuilds it. While
            // SetOn is true the whole method does nothing, so updates made to the controls during
            // a split do not repack the value again.
            var multiField = FieldList.First(f => f.Id == id);
            int bitNumber = 1;
            string semiByte = string.Empty;
            if (!SetOn)
            {
                if (counter == 0)
                {
                    //SetOn = true is introduced to pause the binary calculation done below.
                    //This is an optimization to stop an endless loop of calculations done by
                    //this method.
                    //Calculation done below should only be done when the user changes value in UI.
                    SetOn = true;
                    try
                    {
                    var semiByteBin = Convert.ToString(uint.Parse(multiField.Value), 2).
                        PadLeft((int)multiField.Length * 8, '0');
                    foreach (var item in multiField.SubConfig)
                    {
                        // In this loop bitNumber is a 1-based bit position that moves forward by
                        // each sub-field's length, the same scheme the battery unpacking uses.
                        string val = semiByteBin.Substring(bitNumber - 1, (int)item.Length);
                        val = Convert.ToUInt16(val, 2).ToString();
                        if (multiField.Id == 700u && item.Name.Equals(mResourceManager.GetString("LBL_SELDELIN_PROGRAM_NAME")))
                        {
                            // For field 700, the sub-field labelled with the program-name resource
                            // does not keep its own value. Instead the PROGRAM_TYPE_ID field gets
                            // the option whose key is these bits.
                            FieldList.First(x => x.Id == PROGRAM_TYPE_ID).Value = FieldList.First(x => x.Id == PROGRAM_TYPE_ID).Options[val];
                        }
                        else
                        {
                            item.Value = item.ControlType == ConfigControlType.DropDownList ? item.Options.First(p => p.Key.Equals(val)).Value : val;
                        }
                        bitNumber += (int)item.Length;
                    }
                    }
                    finally
                    {
                        // SetOn is reset even if the loop above throws.
                        SetOn = false;
                    }
                    return;
                }
                // In the repack loop bitNumber is a 1-based sub-field index that rises by one per
                // item, not a bit position. The counter names the sub-field that was edited.
                foreach (var item in multiField.SubConfig)
                {
                    if (counter != 0 && counter == bitNumber)
                    {
                        // The edited sub-field takes the new value, with empty treated as 0,
                        // padded to its width. For example, with sub-lengths 4 and 4, counter 2,
                        // value "3" and the first item at "5", the result is "0101"+"0011", which
                        // is 83.
                        semiByte += (Convert.ToString(uint.Parse(string.IsNullOrEmpty(value) ? "0" : value), 2).PadLeft((int)item.Length, '0'));
                    }
                    else
                    {
                        string field = string.Empty;
                        if (counter == 1)
                        {
                            // When the first sub-field is the one edited, every other sub-field is
                            // encoded as a program id. The "None" option becomes 0, a name found
                            // in SeldelinProgramSet becomes its ProgId, and any other text becomes
                            // 1.
                            field = item.Value.Equals(mResourceManager.GetString("OPTION_NONE")) ? "0" :
                                (GeneralMethods.SeldelinProgramSet.Any(x => x.ProgName.Equals(item.Value)) ?
                                GeneralMethods.SeldelinProgramSet.First(x => x.ProgName.Equals(item.Value)).ProgId.ToString() : "1");
                        }
                        else
                        {
                            // Other sub-fields are encoded from their stored values. Empty becomes
                            // 0, and a drop-down display value is turned back into its option Key.
                            field = string.IsNullOrEmpty(item.Value) ? "0" : (item.ControlType == ConfigControlType.DropDownList ?
                                item.Options.First(i => i.Value.Equals(item.Value)).Key : item.Value);
                        }
                        semiByte += (Convert.ToString(uint.Parse(field), 2).PadLeft((int)item.Length, '0'));
                    }
                    bitNumber++;
                }
                multiField.Value = Convert.ToUInt16(semiByte, 2).ToString();
            }
        }
        #endregion

        #region Text Changed Handling
        /// <summary>
        /// The field id is the part of the control name after the value prefix. A name that does
        /// not parse, for example a hex box or a suffixed box, matches no branch, and the tBox and
        /// thBox steps at the end then do nothing.
        /// </summary>
        void HandleTextChanged(TextBox txBox, bool update = false)
        {
            TextBox tBox = null;
            TextBox thBox = null;

            if (uint.TryParse(txBox.Name.Substring(mResourceManager.GetString("CTRL_VALUE").Length),
                out uint Id))
            {
                // The signature and auto-resync fields take any text unchanged. They return before
                // the lock handling that comes later.
                if (Id == (uint)ConfigurationID.ConfigSignature)
                {
                    //We are going to accept any value for this field.
                    FieldList.First(f => f.Id == (uint)ConfigurationID.ConfigSignature).Value = txBox.Text;
                    Validate(txBox);
                    return;
                }

                if (Id == STARTUP_AUTO_RESYNC_ID)
                {
                    //We are going to accept any value for this field.
                    FieldList.First(f => f.Id == STARTUP_AUTO_RESYNC_ID).Value = txBox.Text;
                    Validate(txBox);
                    return;
                }

                if (Id == CHANNEL_ID)
                {
                    // Installs the input and paste handlers on this box each time the branch runs.
                    txBox.PreviewTextInput += TxBox_PreviewTextInput;
                    DataObject.AddPastingHandler(txBox, TxBox_Pasting);

                    FieldList.First(f => (f.Id == CHANNEL_ID)).Value = txBox.Text;

                    // The channel and F1 (id 2) boxes exclude each other. While the channel holds
                    // a value, is editable and is selected, the F1 box is read-only. An empty
                    // channel makes F1 editable again.
                    tBox = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + 2);
                    if (tBox != null && string.IsNullOrEmpty(txBox.Text))
                    {
                        tBox.IsReadOnly = false;
                    }
                    else if (tBox != null && !string.IsNullOrEmpty(txBox.Text) && !txBox.IsReadOnly)
                    {
                        if (FieldList.First(f => (f.Id == CHANNEL_ID)).IsSelected)
                        {
                            tBox.IsReadOnly = true;
                        }
                    }

                    // Channel data is only recalculated from a box the user can edit.
                    if (!txBox.IsReadOnly)
                    {
                        SetChannelData(CHANNEL_ID);
                    }

                    // The legacy code is updated only when the channel text passes validation.
                    if (Validate(txBox))
                    {
                        UpdateLegacyCode(CHANNEL_ID);
                    }
                }
                else if (Id == 2)  // F1
                {
                    txBox.PreviewTextInput += TxBox_PreviewTextInput;
                    DataObject.AddPastingHandler(txBox, TxBox_Pasting);
                    // UpdateF1Config hands the channel's value box and hex box back through the
                    // refs. The block at the end of this method then re-checks them.
                    UpdateF1Config(txBox, ref tBox, ref thBox);
                    SetMasterAddressMode(txBox);

                    if (!string.IsNullOrEmpty(txBox.Text) && txBox.Text.Equals(TWO_POINT_FOUR_GHZ))
                    {
                        SetControllerMode(null);
                    }

                    Validate(txBox);
                }
                else if (Id == PTX_SWITCH_ID)  // PTX_SWITCH
                {
                    var item = FieldList.First(f => (f.Id == PTX_SWITCH_ID));
                    uint.TryParse(txBox.Text, out uint val);
                    // A value that does not parse is treated as 0 before it is clamped.
                    uint val2 = SetSwitchState(item, val, update);

                    // The box text is replaced with the clamped number only when update is set.
                    // Otherwise an out-of-range entry stays in the box and is not stored.
                    if (val != val2 && update)
                    {
                        txBox.Text = val2.ToString();
                    }

                    Validate(txBox);
                }
                else if (Validate(txBox) && Id == (uint)ConfigurationID.PriorityDelay)
                {
                    FieldList.First(f => f.Id == (uint)ConfigurationID.PriorityDelay).Value = txBox.Text;
                    UpdateLegacyCode(17);
                }
                else if (Id == (uint)ConfigurationID.FreqHoppingDelay)
                {
                    var mDelay = FieldList.First(f => f.Id == (uint)ConfigurationID.FreqHoppingDelay);
                    // The new delay is stored before validation, so invalid text is still saved
                    // into the field.
                    mDelay.Value = txBox.Text;
                    bool measure = mDelay.Measurement.Equals(mResourceManager.GetString("MEASUREMENT_SECOND"),
                        StringComparison.OrdinalIgnoreCase);
                    if (Validate(txBox))
                    {
                        if (FieldList.Any(f => f.Id == (uint)ConfigurationID.TxCycle))
                        {
                            if (FieldList.First(f => f.Id == (uint)ConfigurationID.TxCycle).IsSelected)
                            {
                                uint.TryParse(txBox.Text, out uint fhDelay);
                                uint.TryParse(FieldList.First(f => (f.Id == (uint)ConfigurationID.TimeQuanta)).Value, out uint transmitTime);
                                // The delay is multiplied by 1000 when its unit is seconds before
                                // it is compared with the time quanta. For example, a delay of 2
                                // seconds gives 2000, and a time quanta of 2500 then shows the
                                // warning. The check only runs when a TxCycle field exists and is
                                // selected.
                                if (transmitTime > (fhDelay * (measure ? 1000 : 1)))
                                {
                                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                                        mResourceManager.GetString("WARNMSG_SAFETY_FN_RELAY_TIMEOUT"),
                                        MessageBoxButton.OK,
                                        Ralsanix.Common.Infrastructure.MessageBoxImage.Information);
                                }
                            }
                        }
                    }
                }
                else if (Id == (uint)ConfigurationID.TimeQuanta)
                {
                    var mTime = FieldList.First(f => (f.Id == (uint)ConfigurationID.TimeQuanta));
                    // Stored before validation, the same way as the delay. The comparison below
                    // uses the same seconds-times-1000 scaling from the other side.
                    mTime.Value = txBox.Text;
                    if (Validate(txBox))
                    {
                        if (FieldList.Any(f => f.Id == (uint)ConfigurationID.TxCycle))
                        {
                            if (FieldList.First(f => f.Id == (uint)ConfigurationID.TxCycle).IsSelected)
                            {
                                uint.TryParse(txBox.Text, out uint transmitTime);
                                var fh = FieldList.First(f => (f.Id == (uint)ConfigurationID.FreqHoppingDelay));
                                bool measure = fh.Measurement.Equals(mResourceManager.GetString("MEASUREMENT_SECOND"),
                                    StringComparison.OrdinalIgnoreCase);
                                uint.TryParse(fh.Value, out uint fhDelay);
                                if (transmitTime > (fhDelay * (measure ? 1000 : 1)))
                                {
                                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                                        mResourceManager.GetString("WARNMSG_SAFETY_FN_RELAY_TIMEOUT"),
                                        MessageBoxButton.OK,
                                        Ralsanix.Common.Infrastructure.MessageBoxImage.Information);
                                }
                            }
                        }
                    }
                }
            }

            // The boxes set as read-only in the channel and F1 branches are made editable again
            // here only when the edited field is empty or not selected, and then re-validated.
            if (tBox != null)
            {
                // tBox and thBox are only set in the channel and F1 branches, so Id here is always
                // CHANNEL_ID or 2 and its field exists.
                if (string.IsNullOrEmpty(txBox.Text) || !FieldList.First(f => f.Id == Id).IsSelected)
                    tBox.IsReadOnly = false;
                Validate(tBox);
            }

            if (thBox != null)
            {
                if (string.IsNullOrEmpty(txBox.Text) || !FieldList.First(f => f.Id == Id).IsSelected)
                    thBox.IsReadOnly = false;
                Validate(thBox);
            }
        }
        #endregion

        #region Update F1 Config
        /// <summary>
        /// Updates F1 config
        /// </summary>
        private void UpdateF1Config(TextBox txBox, ref TextBox tBox, ref TextBox thBox)
        {

            // Stores the F1 text in field 2. Then it finds the channel's value box and hex box,
            // which the caller gets back through the refs.
            FieldList.First(f => (f.Id == 2)).Value = txBox.Text;
            tBox = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + CHANNEL_ID.ToString());
            thBox = (TextBox)FindName(mResourceManager.GetString("CTRL_HEX_VALUE") + CHANNEL_ID.ToString());

            // If F1 is empty, the channel's hex box is unlocked. If F1 is filled, editable and
            // selected, the hex box is locked.
            if (thBox != null && string.IsNullOrEmpty(txBox.Text))
            {
                thBox.IsReadOnly = false;
            }
            else if (thBox != null && !string.IsNullOrEmpty(txBox.Text) && !txBox.IsReadOnly)
            {
                if (FieldList.First(f => (f.Id == 2)).IsSelected)
                {
                    thBox.IsReadOnly = true;
                }
            }

            // The same rule is applied to the channel's value box.
            if (tBox != null && string.IsNullOrEmpty(txBox.Text))
            {
                tBox.IsReadOnly = false;
            }
            else if (tBox != null && !string.IsNullOrEmpty(txBox.Text) && !txBox.IsReadOnly)
            {
                if (FieldList.First(f => (f.Id == 2)).IsSelected)
                {
                    tBox.IsReadOnly = true;
                }
            }

            if (!txBox.IsReadOnly)
            {
                // Channel data is derived from field 2 only when the F1 box can be edited.
                SetChannelData(2);
            }
        }
        #endregion

        #region Set Master Address Mode
        /// <summary>
        /// Sets Master Address Mode
        /// </summary>
        private void SetMasterAddressMode(TextBox f1Text)
        {
            // The ISM mode applies only when the F1 text equals TWO_POINT_FOUR_GHZ. A null box or
            // empty text counts as not ISM.
            bool isFrequencySetToIsm = f1Text != null && !string.IsNullOrEmpty(f1Text.Text) &&
                f1Text.Text.Equals(TWO_POINT_FOUR_GHZ);

            var maModeDdl = (ComboBox)FindName(mResourceManager.GetString("CTRL_VALUE") + MA_MODE_ID.ToString());
            if (maModeDdl != null)
            {
                // The selection is not changed while loadConfig is set, so values that were loaded
                // are kept. Outside ISM, a combo with no selection or set to the auto-MAC option
                // is reset to its first entry, and that entry is stored in the field.
                if (!loadConfig && !isFrequencySetToIsm)
                {
                    if ((maModeDdl.SelectedItem == null && maModeDdl.Items.Count > 0) ||
                        (maModeDdl.SelectedItem != null && maModeDdl.SelectedItem.ToString().Equals(mResourceManager.GetString("OPTION_AUTO_MAC"))))
                    {
                        maModeDdl.SelectedIndex = 0;
                        FieldList.First(f => f.Id == MA_MODE_ID).Value = maModeDdl.SelectedItem.ToString();
                    }
                }
                // Both mode combos can only be edited when F1 is ISM.
                maModeDdl.IsEnabled = isFrequencySetToIsm;
            }

            var macModeDdl = (ComboBox)FindName(mResourceManager.GetString("CTRL_VALUE") + MAC_MODE_ID.ToString());
            if (macModeDdl != null)
            {
                if (!loadConfig && !isFrequencySetToIsm)
                {
                    // The same reset is applied to the MAC mode combo, here when it has no
                    // selection or is set to the manual-entry option.
                    if ((macModeDdl.SelectedItem == null && macModeDdl.Items.Count > 0) ||
                        (macModeDdl.SelectedItem != null && macModeDdl.SelectedItem.ToString().Equals(mResourceManager.GetString("OPTION_MANUAL_ENTRY"))))
                    {
                        macModeDdl.SelectedIndex = 0;
                        FieldList.Find(f => f.Id == MAC_MODE_ID).Value = macModeDdl.SelectedItem.ToString();
                    }
                }
                macModeDdl.IsEnabled = isFrequencySetToIsm;
                // The association key follows the MAC mode that is selected. It falls back to the
                // Auto option text when nothing is selected or the combo is empty.
                SetAssociationKey(macModeDdl.SelectedItem != null && macModeDdl.Items.Count > 0 ? macModeDdl.SelectedItem.ToString() :
                                                    mResourceManager.GetString("OPTION_AUTO"));

                SetControllerMode(null);
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Adds Wrapping panel
        /// </summary>
        private WrapPanel AddWrapPanel(string name)
        {
            // Builds a horizontal WrapPanel with the given name, placed at the top left.
            var stackPanel = new WrapPanel
            {
                Name = name,
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top
            };

            return stackPanel;
        }

        private WrapPanel GetSinglePanel(string type)
        {
            // Returns null when no tab has this header or when the tab's content is not a
            // WrapPanel.
            var tabItem = GetTab(type);
            if (tabItem == null)
                return null;
            return tabItem.Content as WrapPanel;
        }

        private WrapPanel GetMultiPanel(string type, string panelName)
        {
            var tabItem = GetTab(type);
            if (tabItem == null)
                return null;
            // The panel is found by name in the tab, and then the same name is looked up again
            // through that panel. It returns null if either lookup finds nothing.
            var multiPanel = tabItem.FindName(panelName) as WrapPanel;
            if (multiPanel == null)
                return null;
            return multiPanel.FindName(panelName) as WrapPanel;
        }

        /// <summary>
        /// The tab of a master type, or null; AddTabItems inserts the current tabs first.
        /// </summary>
        private TabItem GetTab(string masterType)
        {
            // A tab matches only when its header equals the given string. Headers that are not
            // strings never match.
            return tabConfigParam.Items.OfType<TabItem>().FirstOrDefault(t => masterType.Equals(t.Header));
        }

        private WrapPanel GetGroupPanel(string masterType, string groupBoxName, string panelName)
        {
            // Returns null when the tab, the group box or the inner panel is not found.
            var groupBox = GetSinglePanel(masterType)?.FindName(groupBoxName) as GroupBox;
            return groupBox?.FindName(panelName) as WrapPanel;
        }

        /// <summary>
        /// Keeps the PTX switch number inside the field's range and stores it.
        /// </summary>
        private uint SetSwitchState(ConfigFieldsItem item, uint value, bool update)
        {
            // Clamps the value into the field's range from MinValue to MaxValue. For example, with
            // a range of 1 to 8, input 12 gives 8.
            uint valid = (uint)Math.Min(Math.Max(value, item.MinValue), item.MaxValue);
            // An in-range value is always stored. A clamped value is stored only when update is
            // set.
            if (update || valid == value)
            {
                item.Value = valid.ToString();
            }
            return valid;
        }
        #endregion

    }

}
