/*
 * Keeps a configuration screen's field selections, bit checkboxes and child-parameter tables in
 * step with one another. AddChannelDataOnScreen moves four fields to one selection state through
 * AddRemoveParam. SetHexAddress reads a panel of bit checkboxes through GetCheckBoxValues into a
 * BitArray. It writes the result as "0x" hex into a value TextBox, then into cfg.Value or the
 * shared iterative dictionary. LoadChildParameters clones child and extension field lists and
 * files them, through AddUpdateChildSeqList and AddUpdateExtSeqList, into nested dictionaries held
 * on ConfigGeneralMethods.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Ralsanix.Common;
using Ralsanix.Common.ErrorProvider;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Device;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using ObjectsComparer;
using UserControl = System.Windows.Controls.UserControl;

#endregion

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    ///     Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : IComponentConnector, IStyleConnector
    {
        /// <summary>
        ///     This will set True/False For Each country Selection, Edition selection, Range & Channel id
        /// </summary>
        /// <param name="selected"></param>
        private void AddChannelDataOnScreen(bool selected)
        {
            // AddRemoveParam runs only when a field's state actually changes. Each of the four ids
            // must exist in FieldList, because the result of Find is dereferenced directly.
            if (selected != FieldList.Find(f => f.Id == COUNTRY_ID).IsSelected)
            {
                FieldList.Find(f => f.Id == COUNTRY_ID).IsSelected = selected;
                AddRemoveParam(FieldList.Find(f => f.Id == COUNTRY_ID));
            }

            if (selected != FieldList.Find(f => f.Id == EDITION_ID).IsSelected)
            {
                FieldList.Find(f => f.Id == EDITION_ID).IsSelected = selected;
                AddRemoveParam(FieldList.Find(f => f.Id == EDITION_ID));
            }

            if (selected != FieldList.Find(f => f.Id == RANGE_ID).IsSelected)
            {
                FieldList.Find(f => f.Id == RANGE_ID).IsSelected = selected;
                AddRemoveParam(FieldList.Find(f => f.Id == RANGE_ID));
            }

            if (selected != FieldList.Find(f => f.Id == CHANNEL_ID).IsSelected)
            {
                FieldList.Find(f => f.Id == CHANNEL_ID).IsSelected = selected;
                AddRemoveParam(FieldList.Find(f => f.Id == CHANNEL_ID));
            }
        }

        /// <summary>
        ///     To get the list of Address Mode Configurations
        /// </summary>
        /// <returns></returns>
        private List<ConfigFieldsItem> GetAddressFields()
        {
            var lstAddressField = new List<ConfigFieldsItem>();
            if (FieldList.Any(f => ConfigGeneralMethods.AddressModeParams.Exists(a => a.Id == f.Id)))
            {
                // Keeps address-mode fields that are not SAC switch fields, in FieldList order.
                // When no field matches, an empty list is returned rather than null.
                foreach (var item in
                    from item in FieldList.FindAll(f => ConfigGeneralMethods.AddressModeParams.Exists(a => a.Id == f.Id))
                    where !ConfigGeneralMethods.SacSwitchParams.Exists(c => c.Id == item.Id)
                    select item)
                {
                    lstAddressField.Add(item);
                }
            }

            return lstAddressField;
        }

        /// <summary>
        ///     To set BsacTmac for dropdown Changed & Edition Changed event
        /// </summary>
        private void SetBsacTmac(uint configId)
        {
            //BSAC TMAC_Length
            if (ConfigGeneralMethods.TmacParams.Exists(t => t.Id == configId))
            {
                // A TMAC id with a MAC mode field present goes to SetTmac with that field's value
                // and returns, so the BSAC branch is skipped even if the id is also in BsacParams.
                // Without a MAC mode field, control falls through to the BSAC check.
                if (FieldList.Exists(f => f.Id == MAC_MODE_ID))
                {
                    SetTmac(FieldList.First(f => f.Id == MAC_MODE_ID).Value);
                    return;
                }
            }

            if (ConfigGeneralMethods.BsacParams.Exists(b => b.Id == configId))
            {
                SetBsac();
            }
        }

        /// <summary>
        ///     To apply hex conversion on checkbox panel and set to textbox
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="ck"></param>
        /// <param name="clearID"></param>
        private void SetHexAddress(ConfigFieldsItem cfg, CheckBox ck, uint clearID = 0)
        {
            var nameId = ck.Name.Split('_');
            // Checkbox names must split on '_' into two or three parts. Any other name leaves the
            // field untouched.
            if (nameId.Length == 2 || nameId.Length == 3)
            {
                var nameField = nameId[0];
                // Only bit-typed checkbox fields with CheckState of at least 2 and no MaxSelection
                // limit are packed into hex.
                if (cfg.ControlType == ConfigControlType.CheckBox && cfg.DataType == ConfigDataType.Bit &&
                    cfg.CheckState >= 2 && cfg.MaxSelection == 0)
                {
                    // Iterated fields add the instance segment to the prefix, so prefix "X" with
                    // nameId[1] "3" looks up boxes "X_3_1", "X_3_2" and so on.
                    nameField = cfg.Iteration ? nameField + "_" + nameId[1] : nameField;
                    // Rounds the bit length up to whole bytes. For example, Length 12 gives 1,
                    // then 2 bytes, and a 16-bit BitArray.
                    var numBytes = cfg.Length / 8;
                    numBytes = cfg.Length % 8 == 0 ? numBytes : numBytes + 1;
                    var byteArray = new byte[numBytes];
                    var bArray = new BitArray((int) numBytes * 8);
                    var wPanel = GetChildPanel(cfg);
                    // By position, nameId[1] arrives as GetCheckBoxValues' nameField and the
                    // prefix arrives as its valueName. Checkbox lookup therefore uses the prefix,
                    // and the clear comparison uses the second name segment.
                    GetCheckBoxValues(cfg, wPanel, clearID, nameId[1], nameField, ref bArray);
                    // BitArray.CopyTo packs bit 0 into the least significant bit of byte 0, so
                    // checkbox i sets bit i-1.
                    bArray.CopyTo(byteArray, 0);
                    var valueName = ck.Name.Replace(mResourceManager.GetString("CTRL_CB_KEY"),
                        mResourceManager.GetString("CTRL_VALUE"));
                    // Swaps the checkbox resource key for the value key and drops the last '_'
                    // segment, which is the bit index, to name the TextBox that shows the hex.
                    // That TextBox must exist in the panel.
                    valueName = valueName.Substring(0, valueName.LastIndexOf('_'));
                    var text_Value = wPanel.FindName(valueName) as TextBox;
                    text_Value.Text = "0x" + GeneralMethods.ReverseHex(GeneralMethods.ByteArrayToHexString(byteArray));
                    if (cfg.Iteration)
                    {
                        var iterationField = ConfigGeneralMethods.ConfigParamIterative
                            .First(c => c.Key == cfg.Id).Value
                            .ToDictionary(k => k.Key, k => k.Value);
                        // For iterated fields, the second '_' segment of the value name is the
                        // instance number. The stored dictionary is copied, updated and written
                        // back. The method returns without touching cfg.Value.
                        iterationField[Convert.ToUInt32(valueName.Split('_')[1])] = text_Value.Text;
                        ConfigGeneralMethods.ConfigParamIterative[cfg.Id] = iterationField;
                        return;
                    }
                    else if ((ConfigGeneralMethods.BsacParams.Exists(c => c.Id == cfg.Id) &&
                              text_Value.Text.Length == numBytes * 2 + "0x".Length))
                    {
                        // When a BSAC text has its full length of numBytes*2+2 characters, only
                        // "0x" and characters 4–5 are kept. For example, "0x1234" becomes "0x34".
                        text_Value.Text = text_Value.Text.Substring(0, 2) + text_Value.Text.Substring(4, 2);
                        var value =
                            wPanel.FindName(mResourceManager.GetString("CTRL_DIGIT_VALUE") + cfg.Id.ToString()) as
                                TextBox;
                        if (value != null)
                        {
                            // Strips the "0x" prefix so the digits can be parsed as base 16.
                            var hexString = text_Value.Text.Substring(2, text_Value.Text.Length - 2);
                            //BSAC on Connect
                            if (cfg.Id == 19)
                            {
                                // For id 19, the digit box's Text binding decides the format. If
                                // it carries a rule whose type name matches
                                // HexWithoutPrefixValidationRule, the digit box gets hex digits
                                // ("34"); otherwise it gets decimal ("52").
                                if (BindingOperations.GetBinding(value, TextBox.TextProperty).ValidationRules
                                    .Any(v => v.GetType().Name
                                        .Equals(
                                            new HexWithoutPrefixValidationRule().GetType().Name)))
                                {
                                    value.Text = hexString;
                                }
                                else
                                {
                                    value.Text = Convert
                                        .ToUInt16(hexString, 16)
                                        .ToString();
                                }
                            }
                            else if (!load)
                            {
                                // Other BSAC ids write the decimal value only when the load flag
                                // is false.
                                value.Text = Convert.ToUInt16(hexString, 16).ToString();
                            }
                        }
                    }

                    // Stores the shown text, which may be the shortened BSAC form.
                    cfg.Value = text_Value.Text;
                }
            }
        }

        /// <summary>
        ///     To get the value of check box from add attribute panel
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="wPanel"></param>
        /// <param name="clearID"></param>
        /// <param name="nameField"></param>
        /// <param name="valueName"></param>
        /// <param name="array"></param>
        private void GetCheckBoxValues(ConfigFieldsItem cfg, WrapPanel wPanel, uint clearID, string nameField,
            string valueName, ref BitArray array)
        {
            // Walks bits from DisplayLength down to 1. DisplayLength must not exceed the array's
            // bit count, or indexing array[i - 1] fails.
            for (var i = (int) cfg.DisplayLength; i >= 1; i--)
            {
                // If clearID is nonzero, the box numbered clearID is unchecked before it is read,
                // unless clearID equals the number parsed from nameField. nameField must therefore
                // parse as an unsigned integer whenever clearID is nonzero.
                if (clearID != 0 && clearID != Convert.ToUInt32(nameField) && clearID == (uint) i)
                {
                    var updateCk = wPanel.FindName(valueName + "_" + i) as CheckBox;
                    if (updateCk != null)
                    {
                        updateCk.IsChecked = false;
                        array[i - 1] = updateCk.IsChecked == true;
                    }
                }

                var ck = wPanel.FindName(valueName + "_" + i) as CheckBox;
                if (ck != null)
                {
                    // For field 580, a bit is set when its box is in the indeterminate (null)
                    // state. For all other fields, a bit is set when the box is checked.
                    array[i - 1] = cfg.Id != 580 ? ck.IsChecked == true : ck.IsChecked == null;
                }
            }
        }

        /// <summary>
        ///     Initiate loading process for child parameters
        /// </summary>
        /// <param name="cfg">Config Field</param>
        /// <param name="isExist">True - if exist else False</param>
        private void LoadChildParameters(ConfigFieldsItem cfg, bool isExist)
        {
            // Child lists are recorded only for visible fields that have children and are not yet
            // keyed in ConfigParamChildSequence. Later calls for the same field therefore add
            // nothing.
            if (cfg.ChildConfig != null && cfg.ChildConfig.Count > 0 && cfg.Visible == Visibility.Visible &&
                !ConfigGeneralMethods.ConfigParamChildSequence.Keys.Contains(cfg.Id))
            {
                foreach (var itemChild in cfg.ChildConfig)
                {
                    foreach (var itemList in itemChild.Value)
                    {
                        List<ConfigFieldsItem> lstChild = null;
                        // Each child item is cloned, so the sequence table holds its own copies. A
                        // null source list is passed on as null.
                        if (itemList.Value != null)
                        {
                            lstChild = new List<ConfigFieldsItem>();
                            itemList.Value.ForEach(
                                item => { lstChild.Add(item.Clone() as ConfigFieldsItem); });
                        }

                        AddUpdateChildSeqList(lstChild, cfg, itemChild.Key, itemList.Key);
                    }
                }
            }

            // Extension entries are handled only on PCT60 devices, and only when no device is set
            // or supportLatch_Led is true.
            if (GeneralMethods.DeviceType == ConfigDeviceType.PCT60)
            {
                if (mDevice == null || supportLatch_Led)
                {
                    //Extension Detailed Info of ExtensionType and Data to assign the correct Option Names of the AMC_Number
                    if (cfg.ExtConfig != null && cfg.ExtConfig.Count > 0 && cfg.Visible == Visibility.Visible &&
                        !ConfigGeneralMethods.ConfigParamExtSequence.Keys.Contains(592u))
                    {
                        // All extension entries go under the single outer key 592u. Once that key
                        // exists, this block is skipped.
                        foreach (var itemChild in cfg.ExtConfig)
                        {
                            foreach (var itemList in itemChild.Value)
                            {
                                // When isExist is true, every extension list is recorded. When it
                                // is false, only the list keyed 0 is recorded.
                                if (isExist || itemList.Key == 0 && !isExist)
                                {
                                    List<ConfigFieldsItem> lstChild = null;
                                    if (itemList.Value != null)
                                    {
                                        lstChild = new List<ConfigFieldsItem>();
                                        itemList.Value.ForEach(
                                            item => { lstChild.Add(item.Clone() as ConfigFieldsItem); });
                                    }

                                    AddUpdateExtSeqList(lstChild, itemChild.Key, itemList.Key);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Files one child list under parent id, child key and list key. The method appends to
        /// existing levels and creates missing ones.
        /// </summary>
        private void AddUpdateChildSeqList(List<ConfigFieldsItem> lstChild, ConfigFieldsItem cfg, uint childCfgKey,
            uint lstKey)
        {
            // An empty non-null list is ignored. A null list is still recorded as a placeholder.
            if (lstChild == null || lstChild.Count > 0)
            {
                if (ConfigGeneralMethods.ConfigParamChildSequence.Keys.Contains(cfg.Id))
                {
                    var parLstItems = ConfigGeneralMethods.ConfigParamChildSequence[cfg.Id];
                    if (parLstItems != null && parLstItems.Keys.Contains(childCfgKey))
                    {
                        var lstItems = parLstItems[childCfgKey];
                        // Dictionary.Add throws if lstKey is already present under this child key.
                        lstItems.Add(lstKey, lstChild);
                        parLstItems[childCfgKey] = lstItems;
                        ConfigGeneralMethods.ConfigParamChildSequence[cfg.Id] = parLstItems;
                        return;
                    }

                    // The parent id exists but this child key does not, so a new inner dictionary
                    // holding the one list is added.
                    ConfigGeneralMethods.ConfigParamChildSequence[cfg.Id].Add(childCfgKey,
                        new Dictionary<uint, List<ConfigFieldsItem>> {{lstKey, lstChild}});
                    return;
                }

                // Neither level exists yet, so both dictionaries are built and the parent id is
                // added.
                var dic = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>();
                var dicChildConfig = new Dictionary<uint, List<ConfigFieldsItem>> {{lstKey, lstChild}};
                dic.Add(childCfgKey, dicChildConfig);
                ConfigGeneralMethods.ConfigParamChildSequence.Add(cfg.Id, dic);
            }
        }

        /// <summary>
        /// Mirrors AddUpdateChildSeqList for extension lists, with the outer key fixed at 592u
        /// instead of a parent field id.
        /// </summary>
        private void AddUpdateExtSeqList(List<ConfigFieldsItem> lstChild, uint childCfgKey, uint lstKey)
        {
            if (lstChild == null || lstChild.Count > 0)
            {
                if (ConfigGeneralMethods.ConfigParamExtSequence.Keys.Contains(592u))
                {
                    var parLstItems = ConfigGeneralMethods.ConfigParamExtSequence[592u];
                    if (parLstItems != null && parLstItems.Keys.Contains(childCfgKey))
                    {
                        var lstItems = parLstItems[childCfgKey];
                        // Dictionary.Add throws if lstKey is already stored under this child key.
                        lstItems.Add(lstKey, lstChild);
                        parLstItems[childCfgKey] = lstItems;
                        ConfigGeneralMethods.ConfigParamExtSequence[592u] = parLstItems;
                        return;
                    }

                    ConfigGeneralMethods.ConfigParamExtSequence[592u].Add(childCfgKey,
                        new Dictionary<uint, List<ConfigFieldsItem>> {{lstKey, lstChild}});
                    return;
                }

                var dic = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>();
                var dicChildConfig = new Dictionary<uint, List<ConfigFieldsItem>> {{lstKey, lstChild}};
                dic.Add(childCfgKey, dicChildConfig);
                ConfigGeneralMethods.ConfigParamExtSequence.Add(592u, dic);
            }
        }
    }
}
