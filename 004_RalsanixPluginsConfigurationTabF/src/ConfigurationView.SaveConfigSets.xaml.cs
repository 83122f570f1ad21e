/*
 * Helpers of the configuration view that turn on-screen state into stored configuration sets.
 * Visible panel values are read into strings, address-mode check boxes are turned into parent and
 * child bit positions, and those positions are written back as a hex value, a "parent,child"
 * string or an iterative entry. The current set's field list and copies of the shared
 * ConfigGeneralMethods dictionaries are filed under currentConfigSelected, and the set is linked
 * to the parent chosen in cmb_ParentConfigSet. The check box helpers share int parent, child and
 * parentChild values passed by reference, so one method can fill them and another can adjust or
 * store them.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
using Microsoft.Win32;
using ObjectsComparer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WinForms = System.Windows.Forms;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {

        #region Private Methods
        /// <summary>
        /// Returns one string per visible child of a supported control type, in child order. Hidden
        /// or collapsed children and other element types add nothing, so the list can be shorter
        /// than Children.
        /// </summary>
        private List<string> GetVisibleControlValues(Panel panel)
        {
            List<string> valueList = new List<string>();
            foreach (UIElement el in panel.Children)
            {
                if (el.Visibility != Visibility.Visible) continue;
                switch (el)
                {
                    case TextBlock lbl:
                        // Empty text becomes a single space, so a visible empty field still takes
                        // a slot in the list.
                        valueList.Add(string.IsNullOrEmpty(lbl.Text) ? " " : lbl.Text);
                        break;
                    case TextBox tbx:
                        valueList.Add(string.IsNullOrEmpty(tbx.Text) ? " " : tbx.Text);
                        break;
                    case ComboBox cbx:
                        // Only a null ComboBox text becomes a space; an empty string is added
                        // unchanged.
                        valueList.Add(cbx.Text ?? " ");
                        break;
                    // This case must stay above the ToggleButton case: CheckBox derives from
                    // ToggleButton, so swapping them would turn check boxes into ON/OFF strings.
                    // An indeterminate box (null) gives a space; otherwise "True" or "False".
                    case CheckBox cbk:
                        valueList.Add(cbk.IsChecked?.ToString() ?? " ");
                        break;
                    case ToggleButton tgl:
                        valueList.Add(tgl.IsChecked == true ? mResourceManager.GetString("OPTION_ON") : mResourceManager.GetString("OPTION_OFF"));
                        break;
                }
            }

            return valueList;
        }

        /// <summary>
        /// True only when the text parses as a non-zero decimal in the current culture and contains
        /// a dot. For example "1.5" is true, "0.0" is false because it is zero, and "15" is false
        /// because it has no dot.
        /// </summary>
        private bool IsDecimalValue(string value)
        {
            Decimal decimalValue;
            return Decimal.TryParse(value, out decimalValue) && decimalValue != Decimal.Zero && value.Contains(".");
        }

        /// <summary>
        /// Records currentConfigSelected as a child of the parent set chosen in the combo box, then
        /// calls RemovePrevLink and rebuilds the tree.
        /// </summary>
        private void SaveConfigSets()
        {
            if (Common.ConfigGeneralMethods.ConfigParamSetParent.ContainsKey((cmb_ParentConfigSet.SelectedItem).ToString()))
            {
                // A set is never listed under itself, and an existing entry is not added twice.
                if (!currentConfigSelected.Equals((cmb_ParentConfigSet.SelectedItem).ToString()))
                    if (!Common.ConfigGeneralMethods.ConfigParamSetParent[((cmb_ParentConfigSet.SelectedItem).ToString())].Contains(currentConfigSelected))
                        Common.ConfigGeneralMethods.ConfigParamSetParent[cmb_ParentConfigSet.SelectedItem.ToString()].Add(currentConfigSelected);

            }
            else
            {
                if (FieldList != null)
                {
                    // A new parent key is created only when at least one field is selected; a set
                    // chosen as its own parent gets an empty child list.
                    if (FieldList.Any(f => f.IsSelected))
                        Common.ConfigGeneralMethods.ConfigParamSetParent.Add(cmb_ParentConfigSet.SelectedItem.ToString(), currentConfigSelected.Equals((cmb_ParentConfigSet.SelectedItem).ToString()) ? new List<string>() : new List<string> { currentConfigSelected });
                }
            }

            RemovePrevLink(cmb_ParentConfigSet.SelectedItem.ToString(), currentConfigSelected);
            if (createTree)
                PrepareTree(currentConfigSelected);
            // Reset after use, so a false createTree skips PrepareTree for one call only.
            createTree = true;
        }

        private void UpdateCheckBox(CheckBox ck, int clickBit)
        {
            // Sets the clicked bit in the speed feedback parameter and marks the check box as indeterminate
            var configField = FieldList.Find(f => f.Id == SPEED_FEEDBACK_ID);
            if (configField == null) return;
            // An empty value is first filled with "0x" plus a zero byte array of the field's
            // Length.
            if (string.IsNullOrEmpty(configField.Value))
            {
                byte[] configValue = new byte[configField.Length];
                configField.Value = "0x" + configValue.ByteArrayToHexString();
            }

            // Drops the "0x" prefix, parses the hex as Int64, writes it in binary padded to
            // Length*8 bits, then reverses it so index 0 is the least significant bit. Example:
            // Length 1 and "0x05" give "00000101", reversed "10100000"; clickBit 1 then makes
            // "11100000".
            char[] array = Convert.ToString(Convert.ToInt64(configField.Value.Substring(2),16), 2).PadLeft((int)configField.Length * 8, '0').ToCharArray();
            Array.Reverse(array);
            array[clickBit] = '1';
            StringBuilder sb = new StringBuilder();
            // Each 8-bit chunk is reversed back to most-significant-first and formatted as two hex
            // digits. Continuing the example, "11100000" becomes "00000111", which is 7, giving
            // "07". Bytes are emitted lowest first, before ReverseHex is applied.
            for (int x = 0; x < configField.Length; x++)
            {
                char[] byteArray = new char[8];
                Array.Copy(array, (long)x * 8, byteArray, 0, 8);
                Array.Reverse(byteArray);
                sb.Append(Convert.ToUInt32(Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(byteArray)), 2).ToString("X2"));
            }

            configField.Value = "0x" + sb.ToString().ReverseHex();
            // A null IsChecked shows the box as indeterminate.
            ck.IsChecked = null;
            ck.Opacity = 0.9;
        }

        /// <summary>
        /// Checks the address pairs of one telegram and stores the outcome in
        /// telegramValidationFailed.
        /// </summary>
        private void ValidateTelegramData(Dictionary<uint, List<ConfigFieldsItem>> childValue, string id)
        {
            bool isValid = true;
            // Matches the dictionary key's text against id; First throws InvalidOperationException
            // if no key matches.
            KeyValuePair<uint, List<ConfigFieldsItem>> telegram =
                childValue.First(c => c.Key.ToString().Equals(id));
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Joins the values of fields that share a PairKey with ':' in list order. For example,
            // values "1", "" and "3" give "1::3".
            foreach (var address in telegram.Value)
            {
                if (!dict.Keys.Contains(address.PairKey))
                    dict.Add(address.PairKey, address.Value);
                else
                {
                    string value = dict[address.PairKey];
                    dict[address.PairKey] = value + ":" + address.Value;
                }
            }

            foreach (var item in dict)
            {
                // Only pair keys with exactly three fields are checked, so the split yields three
                // parts. Continuing the example, part 1 is empty, so an error is logged and the
                // telegram is marked invalid.
                if (telegram.Value.Count(c => c.PairKey.Equals(item.Key)) == 3)
                {
                    string[] adrParams = item.Value.Split(new[] {':'});
                    if (string.IsNullOrEmpty(adrParams[1]) || string.IsNullOrEmpty(adrParams[2]))
                    {
                        mConfigurationPlugin.Result(EnumLogLevel.Error,
                            telegram.Key + " - " + mResourceManager.GetString("INFOMSG_TELEGRAM_MATCH_FAIL"), null, true);
                        isValid = false;
                    }
                    else
                    {
                        // RaiseTelegramError receives isValid by ref and may clear it.
                        RaiseTelegramError(adrParams, ((uint) telegram.Key).ToString(), ref isValid);
                    }
                }
            }

            telegramValidationFailed = !isValid;
        }

        /// <summary>
        /// Prepares one field for saving: it may reset its value, attach iterative values, and
        /// rebuild its group, child and extended configurations from the shared dictionaries.
        /// </summary>
        private void SaveAddressModeParams(ConfigFieldsItem item, ref Dictionary<uint, List<ConfigFieldsItem>> groupCollection)
        {
            Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>> childConfig = null;
            // When field 21 holds "0" and is collapsed while field 544 equals BOOL_FALSE_VALUE
            // (compared in lower case), the value is set to "750" and the user is told, naming the
            // selected config set. The cursor animation is hidden while the modal box is shown.
            if (item.Id == 21 && item.Value.Equals("0") && item.Visible == Visibility.Collapsed)
            {
                if (FieldList.Exists(f => f.Id == 544))
                {
                    if (FieldList.Find(f => f.Id == 544).Value.ToLower().Equals(BOOL_FALSE_VALUE))
                    {
                        item.Value = "750";
                        GeneralMethods.CursorAnimation(CursorState.Hide);
                        RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), string.Format(mResourceManager.GetString("MSG_MCU_DELAY_RESET"),cmb_ConfigSet.SelectedItem), MessageBoxButton.OK, MessageBoxImage.Information);
                        GeneralMethods.CursorAnimation(CursorState.Show);
                    }
                }
            }

            // Only iterative hex button fields with an entry in ConfigParamIterative receive that
            // entry as IterativeValue.
            if (item.Iteration && ConfigGeneralMethods.ConfigParamIterative.Keys.Contains(item.Id) && item.ControlType == ConfigControlType.Button && item.DataType == ConfigDataType.Hex)
            {
                item.IterativeValue = ConfigGeneralMethods.ConfigParamIterative.First(c => c.Key == item.Id).Value;
            }

            SaveGroupConfigParams(item, ref groupCollection);
            // Rebuilds ChildConfig from ConfigParamChildSequence: each sequence key gets a fresh
            // collection filled by FillAddressParams for each of its children, and the result
            // replaces the item's previous ChildConfig.
            if (item.ChildConfig != null && item.ChildConfig.Count > 0 && ConfigGeneralMethods.ConfigParamChildSequence.Keys.Contains(item.Id))
            {
                childConfig = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>();
                foreach (var parent in ConfigGeneralMethods.ConfigParamChildSequence[item.Id])
                {
                    Dictionary<uint, List<ConfigFieldsItem>> childCollection =
                        new Dictionary<uint, List<ConfigFieldsItem>>();
                    foreach (var child in parent.Value)
                    {
                        FillAddressParams(child, ref childCollection);
                    }

                    childConfig.Add(parent.Key, childCollection);
                }

                item.ChildConfig = childConfig;
            }

            // Same rebuild for ExtConfig, used only for item 0x24E and read from the
            // ConfigParamExtSequence entry keyed 0x250.
            if (item.Id == 0x24E && item.ExtConfig != null && item.ExtConfig.Count > 0 && ConfigGeneralMethods.ConfigParamExtSequence.Keys.Contains(0x250))
            {
                childConfig = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>();
                foreach (var parent in ConfigGeneralMethods.ConfigParamExtSequence[0x250])
                {
                    Dictionary<uint, List<ConfigFieldsItem>> childCollection =
                        new Dictionary<uint, List<ConfigFieldsItem>>();
                    foreach (var child in parent.Value)
                    {
                        FillAddressParams(child, ref childCollection);
                    }

                    childConfig.Add(parent.Key, childCollection);
                }

                item.ExtConfig = childConfig;
            }
        }
        /// <summary>
        /// When GroupConfig is set, replaces the caller's collection with a new dictionary whose
        /// lists hold each group item passed through Clone. When GroupConfig is null, the caller's
        /// collection is left as it was.
        /// </summary>
        private void SaveGroupConfigParams(ConfigFieldsItem item, ref Dictionary<uint, List<ConfigFieldsItem>> groupCollection)
        {
            if (item.GroupConfig != null)
            {
                groupCollection = new Dictionary<uint, List<ConfigFieldsItem>>();
                foreach (var group in item.GroupConfig)
                {
                    List<ConfigFieldsItem> lstGroup = new List<ConfigFieldsItem>();
                    group.Value.ForEach(grpCfg =>
                    {
                        lstGroup.Add(grpCfg.Clone() as ConfigFieldsItem);
                    });
                    groupCollection.Add(group.Key, lstGroup);
                }
            }
        }
        /// <summary>
        /// Applies the parent/child selection rules to the clicked box. parentChild says whether
        /// the clicked box takes the parent (1) or child (0) role, and -1 bypasses the first rule.
        /// </summary>
        private void UpdateCheckboxAndConfigList(CheckBox ck, ref int parent, ref int child, int parentChild, int clickBit)
        {
            // When both a parent and a child are already set, the click is undone.
            if (parent != 0 && child != 0 && parentChild != -1)
            {
                // cannot have both parent and child selected at the same time
                ck.IsChecked = false;
            }
            else if ((parent != 0 && child == 0 && parentChild == 1 && ck.IsChecked != false)
                     || (parent != 0 && child == 0 && parentChild == 0)
                     && ck.IsChecked != false)
            {
                // cannot have only parent, when there is already a parent selected
                ck.IsChecked = null;
                // Because && binds tighter than ||, both alternatives of this condition require
                // IsChecked other than false; the box turns indeterminate and its bit becomes the
                // child.
                child = clickBit;
            }
            else if (parent == 0 && child != 0 && parentChild == 1 && ck.IsChecked != false)
            {
                ck.IsChecked = true;
                // A parent-capable click next to an existing child becomes the parent and shows as
                // checked.
                parent = clickBit;
            }
            else if (parent == 0 && child != 0 && parentChild == 0)
            {
                //case where only child is selectable i.e no parent value
                UpdateCheckBoxAndParent(ck, clickBit, ref parent);
            }
            else if (parent == 0 && child == 0)
            {
                // With nothing set yet, the bit goes to parent or child by role. For example,
                // parentChild 1 and clickBit 3 set parent to 3; any other parentChild leaves both
                // unchanged.
                if (parentChild == 1)
                    // checkbox has a parentchild value times 2 , so taking the value to push either to parent or child
                    parent = clickBit;
                else if (parentChild == 0)
                    child = clickBit;
            }
        }
        /// <summary>
        /// Enables or disables the address check boxes and stores parent and child either in an
        /// iteration text box or in the field value.
        /// </summary>
        private void UpdateConfigValueAndList(ConfigFieldsItem cfg, WrapPanel wPanel, CheckBox ck, int parent, int child, string valueName)
        {
            // Defines the checkbox hiding logic in address and alternate mode configs
            for (int checkBoxValue = 1; checkBoxValue <= cfg.DisplayLength; checkBoxValue++)
            {
                // Boxes are named valueName_1 to valueName_DisplayLength; missing names are
                // skipped.
                var addressChk = wPanel.FindName(valueName + "_" + checkBoxValue) as CheckBox;
                if (addressChk == null) continue;
                if (parent != 0 && child != 0)
                {
                    // Once both positions are set, only those two boxes stay enabled; with one set
                    // all are enabled, and with none the enabled state is left untouched.
                    addressChk.IsEnabled = checkBoxValue == parent || checkBoxValue == child;
                }
                else if (parent != 0 || child != 0)
                {
                    addressChk.IsEnabled = true;
                }
            }

            // Convert.ToByte throws OverflowException outside 0 to 255, so parent and child must
            // be in that range.
            byte[] telegramAdd = new byte[] { Convert.ToByte(parent), Convert.ToByte(child) };
            if (cfg.Iteration)
            {
                string valueCtrl = ck.Name.Replace(mResourceManager.GetString("CTRL_CB_KEY"), mResourceManager.GetString("CTRL_VALUE"));
                // The box name has the CTRL_CB_KEY text replaced by CTRL_VALUE, and its last "_"
                // suffix (the box index) is dropped to find the text box. For example, "A_4_7"
                // becomes "A_4".
                valueCtrl = valueCtrl.Substring(0, valueCtrl.LastIndexOf('_'));
                var txtControl = wPanel.FindName(valueCtrl) as TextBox;
                txtControl.Text = "0x" + telegramAdd.ByteArrayToHexString();
                Dictionary<uint, string> iteration = ConfigGeneralMethods.ConfigParamIterative.First(c => c.Key == cfg.Id).Value.ToDictionary(k => k.Key, k => k.Value);
                // The part after the first '_' is the iteration key, 4 in that example. A copy of
                // the dictionary is updated and stored back, replacing the shared entry.
                iteration[uint.Parse(valueCtrl.Split('_')[1])] = txtControl.Text;
                ConfigGeneralMethods.ConfigParamIterative[cfg.Id] = iteration;
            }
            else
            {
                // Non-iterative fields store the pair as text; parent 2 and child 5 give "2,5".
                cfg.Value = parent + "," + child;
            }
        }
        /// <summary>
        /// Files the field list and snapshots of the shared dictionaries under
        /// currentConfigSelected, keeping all five per-set maps keyed in step.
        /// </summary>
        private void AddUpdateConfigList(List<ConfigFieldsItem> configList)
        {
            if (ConfigGeneralMethods.ConfigParamSet.ContainsKey(currentConfigSelected))
            {
                ConfigGeneralMethods.ConfigParamSet[currentConfigSelected] = configList;
                // new Dictionary copies only top-level entries, so the inner dictionaries and
                // lists stay shared with the globals.
                ConfigGeneralMethods.ConfigSetParamIterative[currentConfigSelected] = new Dictionary<uint, Dictionary<uint, string>>(ConfigGeneralMethods.ConfigParamIterative);
                ConfigGeneralMethods.ConfigSetParamChildSequence[currentConfigSelected] = new Dictionary<uint, Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>>(ConfigGeneralMethods.ConfigParamChildSequence);
                ConfigGeneralMethods.ConfigSetParamExtSequence[currentConfigSelected] = new Dictionary<uint, Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>>(ConfigGeneralMethods.ConfigParamExtSequence);
                ConfigGeneralMethods.ConfigSetChannel[currentConfigSelected] = new ChannelF1() { Country = selectedCountry, Edition = selectedEdition, Range = selectedRange };
            }
            else
            {
                // The CONFIG_SET_MAX limit applies only to new sets; overwriting an existing set
                // always succeeds. At the limit, an error box is shown and nothing is stored.
                if (ConfigGeneralMethods.ConfigParamSet.Count == CONFIG_SET_MAX)
                {
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_CONFIG_LIMIT_REACHED"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                ConfigGeneralMethods.ConfigParamSet.Add(currentConfigSelected, configList);
                ConfigGeneralMethods.ConfigSetParamIterative.Add(currentConfigSelected, new Dictionary<uint, Dictionary<uint, string>>(ConfigGeneralMethods.ConfigParamIterative));
                ConfigGeneralMethods.ConfigSetParamChildSequence.Add(currentConfigSelected, new Dictionary<uint, Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>>(ConfigGeneralMethods.ConfigParamChildSequence));
                ConfigGeneralMethods.ConfigSetParamExtSequence.Add(currentConfigSelected, new Dictionary<uint, Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>>(ConfigGeneralMethods.ConfigParamExtSequence));
                ConfigGeneralMethods.ConfigSetChannel.Add(currentConfigSelected, new ChannelF1() { Country = selectedCountry, Edition = selectedEdition, Range = selectedRange });
            }
        }
        /// <summary>
        /// Checked boxes call GetParentChild with true and indeterminate boxes with false;
        /// unchecked and missing boxes are ignored.
        /// </summary>
        private void GetParentChildCheckBox(WrapPanel wPanel, ConfigFieldsItem cfg, string valueName, int clickBit, ref int parent, ref int child, ref int parentChild)
        {
            // loops through the checkboxes and computes the value of parent and child for telegram based address and alterante mode
            for (int checkBoxValue = 1; checkBoxValue <= cfg.DisplayLength; checkBoxValue++)
            {
                var addChk = wPanel.FindName(valueName + "_" + checkBoxValue) as CheckBox;
                if (addChk == null) continue;
                if (addChk.IsChecked == true)
                {
                    GetParentChild(true, clickBit, checkBoxValue, ref parent, ref child, ref parentChild);
                }
                else if (addChk.IsChecked == null)
                {
                    GetParentChild(false, clickBit, checkBoxValue, ref parent, ref child, ref parentChild);
                }
            }
        }
        #endregion Private Methods

    }
}
