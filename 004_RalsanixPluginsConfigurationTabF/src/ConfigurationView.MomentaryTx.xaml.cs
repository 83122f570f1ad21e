/*
 * Works out which configuration fields apply to the current device and keeps the
 * momentary-transmit toggle consistent with the fields that depend on it. A toggle change goes
 * first through CheckForDelinkMomentary, which blocks forbidden field pairs and hands field 527 on
 * to SetMomentaryTxOn. SetMomentaryTxOn and ResetMomentaryTx find the dependent field for the
 * sub-device, swap its range, measurement and layout between entries in DuplicateConfigParamItems
 * and ActualConfigParamItems, and re-add it to its tab. They share FieldList and
 * ConfigGeneralMethods, and they always deselect a field through AddRemoveParam before changing it
 * and reselect it afterwards.
 */
using Ralsanix.Common;
using Ralsanix.Common.ErrorProvider;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
using System;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        /// <summary>
        /// The enum name of GeneralMethods.DeviceType is the key into ConfigParamList, so a field
        /// is included only when that device's parameter list contains its Id.
        /// </summary>
        private bool IncludeConfig(ConfigFieldsItem item)
        {
            string configDevice = Enum.GetName(typeof(ConfigDeviceType), GeneralMethods.DeviceType);
            if (item.Id != SPEED_FEEDBACK_ID)
            {
                return (ConfigGeneralMethods.ConfigParamList[configDevice].ContainsKey(item.Id));
            }
            else
            {                
                // The speed-feedback field has an extra rule: it qualifies only if the
                // sequence-interlock item is present in ConfigParamItems or the field itself is in
                // AddressModeParams. Otherwise it falls through to false.
                if (item.Id == SPEED_FEEDBACK_ID && (ConfigGeneralMethods.ConfigParamItems.Exists(f=> f.Id == SEQ_INTERLOCK_ID) || ConfigGeneralMethods.AddressModeParams.Exists(a => a.Id == item.Id)))
                {
                    return (ConfigGeneralMethods.ConfigParamList[configDevice].ContainsKey(item.Id));
                }
            }
            return false;
        }

        /// <summary>
        /// CheckForDelinkMomentary
        /// </summary>
        private bool CheckForDelinkMomentary(ToggleButton tbtn, uint configId, bool reset)
        {
            // Returns true when the toggle was refused or when field 527 was handled here. It
            // returns false when the caller should carry on. The exclusion checks run only when
            // reset is true and the button has just been checked.
            ConfigFieldsItem cfgMT = FieldList.Find(c => c.Id == configId);
            if (reset)
            {
                // When the device type is OCU, fields 544 and 712 may not both be on. Turning one
                // on while the other is selected with a true value is refused.
                if (tbtn.IsChecked == true && GeneralMethods.DeviceType == ConfigDeviceType.OCU)
                {
                    if (cfgMT.Id == 544)
                    {
                        if (FieldList.Exists(c => c.Id == 712 && c.IsSelected && c.Value.ToLower().Equals(BOOL_TRUE_VALUE)))
                        {
                            // Unchecking the button reverts the user's click before the error is
                            // shown. The early return keeps field 527 from reaching
                            // SetMomentaryTxOn.
                            tbtn.IsChecked = false;
                            RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), string.Format(mResourceManager.GetString("ERRMSG_RSTOP_PRESS"), Environment.NewLine), MessageBoxButton.OK, MessageBoxImage.Error);
                            return true;
                        }
                    }
                    if (cfgMT.Id == 712)
                    {
                        if (FieldList.Exists(c => c.Id == 544 && c.IsSelected && c.Value.ToLower().Equals(BOOL_TRUE_VALUE)))
                        {
                            tbtn.IsChecked = false;
                            RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), string.Format(mResourceManager.GetString("ERRMSG_DLNK_RAPID_PRESS"), Environment.NewLine), MessageBoxButton.OK, MessageBoxImage.Error);
                            return true;
                        }
                    }
                }
                else if (tbtn.IsChecked == true && (GeneralMethods.IsSubDeviceIncludeMcuCanopen() || GeneralMethods.IsSubDeviceIncludeMcuJ1939()))
                {
                    // For MCU CANopen or J1939 sub-devices, the exclusive pair is 544 and 527. A
                    // refused 527 returns before SetMomentaryTxOn runs.
                    if (cfgMT.Id == 544)
                    {
                        if (FieldList.Exists(c => c.Id == 527 && c.IsSelected && c.Value.ToLower().Equals(BOOL_TRUE_VALUE)))
                        {
                            tbtn.IsChecked = false;
                            RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), string.Format(mResourceManager.GetString("ERRMSG_MTX_PRESS"), Environment.NewLine), MessageBoxButton.OK, MessageBoxImage.Error);
                            return true;
                        }
                    }
                    if (cfgMT.Id == 527)
                    {
                        if (FieldList.Exists(c => c.Id == 544 && c.IsSelected && c.Value.ToLower().Equals(BOOL_TRUE_VALUE)))
                        {
                            tbtn.IsChecked = false;
                            RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), string.Format(mResourceManager.GetString("ERRMSG_DLNK_PRESS"), Environment.NewLine), MessageBoxButton.OK, MessageBoxImage.Error);
                            return true;
                        }
                    }
                }
            }
            // Field 527 is the momentary-transmit toggle. Its dependent fields are updated whether
            // or not reset is set.
            if (configId == 527)
            {                
                SetMomentaryTxOn(tbtn, reset);
                return true;
            }
            return false;
        }

        /// <summary>
        /// SetMomentaryTxOn
        /// </summary>
        private void SetMomentaryTxOn(ToggleButton tbtn, bool reset)
        {
            // An OCU sub-device uses field 20 plus the start-resync field. MCU sub-devices use
            // field 21 and are handled entirely in their own branch, which then returns.
            ConfigFieldsItem cfg = null, cfgMT = null, cfgDuplicate = null, cfgOriginal = null;
            if (GeneralMethods.IsSubDeviceIncludeOCU())
            {
                cfg = FieldList.First(c => c.Id == 20);
                cfgMT = FieldList.Find(f => f.Id == START_RESYNC_ID);
            }
            else if (GeneralMethods.IsSubDeviceIncludeMcuCanopen() || GeneralMethods.IsSubDeviceIncludeMcuJ1939())
            {
                cfg = FieldList.First(c => c.Id == 21);
                // The reference entries are matched to the field by Name. First throws if either
                // list has no entry with that name.
                cfgOriginal = ConfigGeneralMethods.DuplicateConfigParamItems.First(c => c.Name.Equals(cfg.Name));
                cfgDuplicate = ConfigGeneralMethods.ActualConfigParamItems.First(c => c.Name.Equals(cfg.Name));
                if (cfg != null && cfgOriginal != null && cfgDuplicate != null && cfg.IsSelected)
                {
                    // Checking the toggle while the measurement differs from the
                    // DuplicateConfigParamItems entry copies that entry's range and measurement
                    // into the field.
                    if (tbtn.IsChecked == true && (!cfg.Measurement.Equals(cfgOriginal.Measurement)))
                    {
                        // The value read before deselection is written back afterwards. On reset,
                        // the field's current value is left unchanged instead.
                        string value = reset ? string.Empty : cfg.Value;
                        cfg.IsSelected = false;
                        AddRemoveParam(cfg, false, false);
                        cfg.MinValue = cfgOriginal.MinValue;
                        cfg.MaxValue = cfgOriginal.MaxValue;
                        cfg.Measurement = cfgOriginal.Measurement;
                        cfg.Value = reset ? cfg.Value : value;
                    }
                    else if ((tbtn.IsChecked == false) && (cfg.Measurement.Equals(cfgOriginal.Measurement)) && cfg.IsSelected)
                    {
                        // Unchecking while the measurement still matches the duplicate entry
                        // copies the range and measurement from the ActualConfigParamItems entry.
                        cfg.IsSelected = false;
                        AddRemoveParam(cfg, false, false);
                        cfg.MinValue = cfgDuplicate.MinValue;
                        cfg.MaxValue = cfgDuplicate.MaxValue;
                        cfg.Measurement = cfgDuplicate.Measurement;
                    }
                    else
                    {
                        // Any other combination means the field already matches the toggle state,
                        // so it is not re-added.
                        return;
                    }
                    cfg.IsSelected = true;
                    TabItem tbItem = GetTab(cfg.MasterType);
                    WrapPanel uniformGridPanel = GetSinglePanel(cfg.MasterType);
                    // The tab is shown only if at least one selected field of this master type is
                    // not collapsed. With 3 selected and 1 collapsed, 3 != 1 and the field is
                    // added. With all 3 collapsed, nothing is shown.
                    if (uniformGridPanel != null && FieldList.Count(f => f.MasterType.Equals(cfg.MasterType) && f.IsSelected) != FieldList.Count(f => f.MasterType.Equals(cfg.MasterType) && f.IsSelected && f.Visible == Visibility.Collapsed))
                    {
                        tbItem.Visibility = Visibility.Visible;
                        // The tab holding field 527 is brought to the front, not the tab of field
                        // 21.
                        GetTab(FieldList.First(x => x.Id == 527).MasterType).IsSelected = true;
                        AddToUI(uniformGridPanel, cfg, 0, 0, false);
                    }
                }
                return;
            }
            // Only the OCU path reaches here, so cfg is field 20.
            cfgOriginal = ConfigGeneralMethods.DuplicateConfigParamItems.First(c => c.Name.Equals(cfg.Name));
            cfgDuplicate = ConfigGeneralMethods.ActualConfigParamItems.First(c => c.Name.Equals(cfg.Name));
            if (cfgMT != null)
            {
                // The start-resync field is added only under the old start-resync scheme or when
                // the sub-device has no OCU.
                if (isOldStartResync || !GeneralMethods.IsSubDeviceIncludeOCU())
                {
                    AddRemoveMomentary(tbtn, cfgMT);
                }
            }
            if (cfg != null && cfgOriginal != null && cfgDuplicate != null && cfg.IsSelected)
            {
                AddRemoveMomentaryDependentParams(tbtn, cfg, cfgDuplicate, cfgOriginal, reset);
            }
        }

        /// <summary>
        /// AddRemoveMomentaryDependentParams
        /// </summary>
        private void AddRemoveMomentaryDependentParams(ToggleButton tbtn, ConfigFieldsItem cfg, ConfigFieldsItem cfgOriginal, ConfigFieldsItem cfgDuplicate, bool reset)
        {
            // The caller passes the DuplicateConfigParamItems entry as cfgDuplicate and the
            // ActualConfigParamItems entry as cfgOriginal. Checking copies layout from the first
            // of these; unchecking restores it from the second.
            bool isMastertypeSame = false;
            if (tbtn.IsChecked == true)
            {
                cfg.DisplayName = cfgDuplicate.DisplayName;
                if (cfg.MasterType.Equals(cfgDuplicate.MasterType))
                {
                    isMastertypeSame = true;
                }
                else
                {
                    // Moving the field to another master type needs it removed from its current
                    // panel first. The value is kept exactly as in SetMomentaryTxOn.
                    string value = reset ? string.Empty : cfg.Value;
                    cfg.IsSelected = false;
                    AddRemoveParam(cfg, false, false);
                    cfg.DisplayGroup = cfgDuplicate.DisplayGroup;
                    cfg.SubType = cfgDuplicate.SubType;
                    cfg.MasterType = cfgDuplicate.MasterType;
                    cfg.MinValue = cfgDuplicate.MinValue;
                    cfg.MaxValue = cfgDuplicate.MaxValue;
                    cfg.Measurement = cfgDuplicate.Measurement;
                    cfg.Value = reset ? cfg.Value : value;
                }

            }
            else
            {
                // Unchecking clears the alternate display name that checking set.
                cfg.DisplayName = String.Empty;
                if (cfg.MasterType.Equals(cfgOriginal.MasterType))
                {
                    isMastertypeSame = true;
                }
                else
                {
                    cfg.IsSelected = false;
                    AddRemoveParam(cfg, false, false);
                    cfg.DisplayGroup = cfgOriginal.DisplayGroup;
                    cfg.SubType = cfgOriginal.SubType;
                    cfg.MasterType = cfgOriginal.MasterType;
                    cfg.MinValue = cfgOriginal.MinValue;
                    cfg.MaxValue = cfgOriginal.MaxValue;
                    cfg.Measurement = cfgOriginal.Measurement;
                }
            }
            // A field that stayed in the same master type is left where it is. Only a moved field
            // is reselected and placed on its new tab.
            if (!isMastertypeSame)
            {
                cfg.IsSelected = true;
                TabItem tbItem = GetTab(cfg.MasterType);
                WrapPanel uniformGridPanel = GetSinglePanel(cfg.MasterType);
                // This is the same visibility test as in SetMomentaryTxOn. Here the field's own
                // new tab is selected.
                if (uniformGridPanel != null && FieldList.Count(f => f.MasterType.Equals(cfg.MasterType) && f.IsSelected) != FieldList.Count(f => f.MasterType.Equals(cfg.MasterType) && f.IsSelected && f.Visible == Visibility.Collapsed))
                {
                    tbItem.Visibility = Visibility.Visible;
                    tbItem.IsSelected = true;
                    AddToUI(uniformGridPanel, cfg, 0, 0, false);
                }
            }
        }

        /// <summary>
        /// AddRemoveMomentary
        /// </summary>
        private void AddRemoveMomentary(ToggleButton tbtn, ConfigFieldsItem cfgMT)
        {
            // A field with START_RESYNC_ID is always selected here, whatever the toggle state.
            // Only other fields are removed on uncheck, and AddRemoveParam runs only when the
            // selection actually changes.
            if (tbtn.IsChecked == true || cfgMT.Id == START_RESYNC_ID)
            {
                if (!cfgMT.IsSelected)
                {
                    cfgMT.IsSelected = true;
                    AddRemoveParam(cfgMT, false, false);
                } 
            }
            else if (cfgMT.IsSelected)
            {
                cfgMT.IsSelected = false;
                AddRemoveParam(cfgMT, false, false);
            }            
        }

        /// <summary>
        /// SetMCUPassiveStopDelay
        /// </summary>
        private void SetMCUPassiveStopDelay(TextBox txBox, ConfigFieldsItem cfg, bool isChecked, bool reset)
        {
            // The text box's existing binding is reused, so its other validation rules stay in
            // place.
            BindingExpression bindingExpression = txBox.GetBindingExpression(TextBox.TextProperty);
            Binding b = bindingExpression.ParentBinding;
            RangeValidator rv;
            // The loop runs backwards because each replacement is appended at the end. For rules
            // [A, Range, B], Range at index 1 is removed and the new rule goes to index 2, where
            // the loop, now moving to 0, never revisits it.
            for (int i = b.ValidationRules.Count - 1; i >= 0; i--)
            {
                // Rules are matched by type name only. The tooltip and the replacement validator
                // both take the field's current MinValue and MaxValue.
                if (b.ValidationRules[i].GetType().Name.Equals(new RangeValidator().GetType().Name))
                {
                    txBox.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), cfg.MinValue, cfg.MaxValue);
                    rv = new RangeValidator() { ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), cfg.MinValue, cfg.MaxValue), MinValue = cfg.MinValue.ToString(), MaxValue = cfg.MaxValue.ToString() };
                    b.ValidationRules.RemoveAt(i);
                    b.ValidationRules.Add(rv);
                }
            }
            // Setting the binding again makes the text box use the updated rules.
            txBox.SetBinding(TextBox.TextProperty, b);

            // On reset, a value now outside the new range brings its tab to the front so the error
            // is visible.
            if (reset && !Validate(txBox))
            {
                TabItem tbItem = GetTab(cfg.MasterType);
                if (tbItem != null)
                {
                    tbItem.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// ResetMomentaryTx
        /// </summary>
        private void ResetMomentaryTx(bool isCheck)
        {
            // Field selection follows SetMomentaryTxOn, but MCU sub-devices get no start-resync
            // field, so cfgMT stays null for them.
            ConfigFieldsItem cfg = null, cfgMT = null;
            if (GeneralMethods.IsSubDeviceIncludeOCU())
            {
                cfg = FieldList.First(c => c.Id == 20);
                cfgMT = FieldList.Find(f => f.Id == START_RESYNC_ID);
            }
            else if (GeneralMethods.IsSubDeviceIncludeMcuCanopen() || GeneralMethods.IsSubDeviceIncludeMcuJ1939())
            {
                cfg = FieldList.First(c => c.Id == 21);
            }
            ConfigFieldsItem cfgDuplicate = null, cfgOriginal = null;
            if (cfg != null)
            {
                cfgOriginal = ConfigGeneralMethods.DuplicateConfigParamItems.First(c => c.Name.Equals(cfg.Name));
                cfgDuplicate = ConfigGeneralMethods.ActualConfigParamItems.First(c => c.Name.Equals(cfg.Name));
            }
            if (cfgOriginal != null && cfgDuplicate != null)
            {
                // The ActualConfigParamItems entry is passed as the source whose layout and range
                // the field takes back.
                UpdateDelayIdOnScreen(isCheck, cfg, cfgDuplicate);
            }
            if (cfgMT != null && cfgMT.IsSelected)
            {
                // The start-resync field is dropped only under the old scheme or without an OCU
                // sub-device, the same condition that added it.
                if (isOldStartResync || !GeneralMethods.IsSubDeviceIncludeOCU())
                {
                    cfgMT.IsSelected = false;
                    AddRemoveParam(cfgMT, false, false);
                }
            }
        }

        /// <summary>
        /// UpdateDelayIdOnScreen
        /// </summary>
        private void UpdateDelayIdOnScreen(bool isCheck, ConfigFieldsItem cfg, ConfigFieldsItem cfgOriginal)
        {
            // The selection state is captured first because the isCheck branch clears it. It
            // decides whether the field is shown again.
            bool isSelected = cfg.IsSelected;
            if (isCheck)
            {
                if (isSelected)
                {
                    cfg.IsSelected = false;
                    AddRemoveParam(cfg, false, false);
                }
                // The display name is cleared and the field's tab, group, range and measurement
                // are all restored from the given entry.
                cfg.DisplayName = string.Empty;
                cfg.DisplayGroup = cfgOriginal.DisplayGroup;
                cfg.SubType = cfgOriginal.SubType;
                cfg.MasterType = cfgOriginal.MasterType;
                cfg.MinValue = cfgOriginal.MinValue;
                cfg.MaxValue = cfgOriginal.MaxValue;
                cfg.Measurement = cfgOriginal.Measurement;
            }
            // A field that was selected is placed back on its tab even when isCheck is false and
            // nothing was changed.
            if (isSelected)
            {
                cfg.IsSelected = true;
                TabItem tbItem = GetTab(cfg.MasterType);
                WrapPanel uniformGridPanel = GetSinglePanel(cfg.MasterType);
                // Unlike the toggle paths, this test ignores selection. The tab appears if any
                // field of that master type is not collapsed; with 4 fields and 4 collapsed,
                // nothing is added.
                if (uniformGridPanel != null && FieldList.Count(f => f.MasterType.Equals(cfg.MasterType)) != FieldList.Count(f => f.MasterType.Equals(cfg.MasterType) && f.Visible == Visibility.Collapsed))
                {
                    tbItem.Visibility = Visibility.Visible;
                    tbItem.IsSelected = true;
                    AddToUI(uniformGridPanel, cfg, 0, 0, false);
                }
            }
        }
    }
}
