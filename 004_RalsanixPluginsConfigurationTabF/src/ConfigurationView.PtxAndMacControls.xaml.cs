/*
 * Configures the WPF controls of the configuration view: it sets range validation on a switch and
 * switch-time text box pair in two modes, sets which controls in the TMAC, BSAC and
 * association-key groups can be edited, and handles checkbox presses that set switches or relays.
 * Checkbox names carry the data: a resource prefix, the config id, an underscore and a 1-based bit
 * index, which SwitchRelayPress splits apart. It then applies per-field restrictions and finds the
 * matching ConfigFieldsItem in FieldList or in a parent's GroupConfig before passing it to
 * SetSwitchOrRelay and SetHexAddress. All methods share FieldList, mResourceManager and
 * ConfigGeneralMethods' parameter tables and child-sequence dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using Ralsanix.Common;
using Ralsanix.Common.ErrorProvider;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public partial class ConfigurationView
    {
        /// <summary>
        /// Makes both the switch box and the switch-time box editable, with range rules and
        /// tooltips taken from the two config items. It then recomputes the PTX enable checkboxes
        /// of field 590.
        /// </summary>
        private void SetPteControls(TextBox txBoxSwitch, TextBox txBoxSwitchTime, ConfigFieldsItem cfgSwitch,
            ConfigFieldsItem cfgSwTime)
        {
            // The Binding objects are edited in place and re-attached at the end of the method.
            var bndgTxBox = BindingOperations.GetBinding(txBoxSwitch, TextBox.TextProperty);
            var bndgSwtBox = BindingOperations.GetBinding(txBoxSwitchTime, TextBox.TextProperty);

            // Walks backwards so that RemoveAt does not shift entries not yet visited. The match
            // is on the short type name, so only RangeValidator rules are dropped and other rule
            // types stay. Repeated calls therefore never stack range rules.
            for (var i = bndgTxBox.ValidationRules.Count - 1; i >= 0; i--)
            {
                if (bndgTxBox.ValidationRules[i].GetType().Name.Equals(new RangeValidator().GetType().Name))
                {
                    bndgTxBox.ValidationRules.RemoveAt(i);
                }
            }

            txBoxSwitch.IsReadOnly = false;
            txBoxSwitch.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), cfgSwitch.MinValue,
                cfgSwitch.MaxValue);

            // The validator takes its bounds as strings, so the item's numeric MinValue and
            // MaxValue are converted with ToString.
            var validationRule = new RangeValidator
            {
                ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), cfgSwitch.MinValue,
                    cfgSwitch.MaxValue),
                MinValue = cfgSwitch.MinValue.ToString(),
                MaxValue = cfgSwitch.MaxValue.ToString()
            };

            bndgTxBox.ValidationRules.Add(validationRule);

            for (var i = bndgSwtBox.ValidationRules.Count - 1; i >= 0; i--)
            {
                if (bndgSwtBox.ValidationRules[i].GetType().Name.Equals(new RangeValidator().GetType().Name))
                {
                    bndgSwtBox.ValidationRules.RemoveAt(i);
                }
            }

            txBoxSwitchTime.IsEnabled = true;
            txBoxSwitchTime.IsReadOnly = false;
            txBoxSwitchTime.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"),
                cfgSwTime.MinValue, cfgSwTime.MaxValue);

            bndgSwtBox.ValidationRules.Add(new RangeValidator
            {
                ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), cfgSwTime.MinValue,
                    cfgSwTime.MaxValue),
                MinValue = cfgSwTime.MinValue.ToString(),
                MaxValue = cfgSwTime.MaxValue.ToString()
            });

            // First throws if FieldList has no field 590, so that field must be present before
            // this runs.
            var display10Cfg = FieldList.First(c => c.Id == 590);
            // Enable checkboxes are named prefix + PTX_ID + "_" + index, and telegram checkboxes
            // are named prefix + 590 + "_" + index. Indexes run from 1 to field 590's
            // DisplayLength.
            var strPteEnablePrefix = mResourceManager.GetString("CTRL_CB_KEY") + PTX_ID.ToString();
            var strPteTelegramPrefix = mResourceManager.GetString("CTRL_CB_KEY") + 590.ToString();
            var childPanel = GetChildPanel(display10Cfg);
            if (childPanel != null)
            {
                for (var i = 1; i <= display10Cfg.DisplayLength; i++)
                {
                    // An index is skipped when either checkbox of its pair cannot be found in the
                    // child panel.
                    if (childPanel.FindName(strPteEnablePrefix + "_" + i) is CheckBox enable)
                    {
                        if (childPanel.FindName(strPteTelegramPrefix + "_" + i) is CheckBox telegram)
                        {
                            enable.IsEnabled = IsPtxEnabled(telegram, enable, enable.IsEnabled);
                        }
                    }
                }
            }

            // Setting the same Binding again builds a new binding expression, so the edited
            // validation rules take effect on the box.
            BindingOperations.SetBinding(txBoxSwitch, TextBox.TextProperty, bndgTxBox);
            BindingOperations.SetBinding(txBoxSwitchTime, TextBox.TextProperty, bndgSwtBox);
        }

        /// <summary>
        /// Has the same flow as SetPteControls, except that the switch-time box gets no new range
        /// rule and is locked at "0" and disabled.
        /// </summary>
        private void SetPtoControls(TextBox txBoxSwitch, TextBox txBoxSwitchTime, ConfigFieldsItem cfgSwitch,
            ConfigFieldsItem cfgSwTime)
        {
            var bndgTxBox = BindingOperations.GetBinding(txBoxSwitch, TextBox.TextProperty);
            var bndgSwtBox = BindingOperations.GetBinding(txBoxSwitchTime, TextBox.TextProperty);

            for (var i = bndgTxBox.ValidationRules.Count - 1; i >= 0; i--)
            {
                if (bndgTxBox.ValidationRules[i].GetType().Name.Equals(new RangeValidator().GetType().Name))
                {
                    bndgTxBox.ValidationRules.RemoveAt(i);
                }
            }

            txBoxSwitch.IsReadOnly = false;
            txBoxSwitch.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), cfgSwitch.MinValue,
                cfgSwitch.MaxValue);

            var validationRule = new RangeValidator
            {
                ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), cfgSwitch.MinValue,
                    cfgSwitch.MaxValue),
                MinValue = cfgSwitch.MinValue.ToString(),
                MaxValue = cfgSwitch.MaxValue.ToString()
            };

            bndgTxBox.ValidationRules.Add(validationRule);

            // Clears old range rules from the switch-time binding and adds none back, so this box
            // is left without range validation in this mode.
            for (var i = bndgSwtBox.ValidationRules.Count - 1; i >= 0; i--)
            {
                if (bndgSwtBox.ValidationRules[i].GetType().Name.Equals(new RangeValidator().GetType().Name))
                {
                    bndgSwtBox.ValidationRules.RemoveAt(i);
                }
            }

            // The switch-time value is forced to "0" and shown as the tooltip, and the box is
            // disabled, so no time can be entered in this mode.
            txBoxSwitchTime.ToolTip = cfgSwTime.Value = "0";
            txBoxSwitchTime.IsEnabled = false;

            // The PTX enable checkboxes are recomputed here exactly as in SetPteControls.
            var display10Cfg = FieldList.First(c => c.Id == 590);
            var strPteEnablePrefix = mResourceManager.GetString("CTRL_CB_KEY") + PTX_ID.ToString();
            var strPteTelegramPrefix = mResourceManager.GetString("CTRL_CB_KEY") + 590.ToString();
            var childPanel = GetChildPanel(display10Cfg);
            if (childPanel != null)
            {
                for (var i = 1; i <= display10Cfg.DisplayLength; i++)
                {
                    if (childPanel.FindName(strPteEnablePrefix + "_" + i) is CheckBox enable)
                    {
                        if (childPanel.FindName(strPteTelegramPrefix + "_" + i) is CheckBox telegram)
                        {
                            enable.IsEnabled = IsPtxEnabled(telegram, enable, enable.IsEnabled);
                        }
                    }
                }
            }

            BindingOperations.SetBinding(txBoxSwitch, TextBox.TextProperty, bndgTxBox);
            BindingOperations.SetBinding(txBoxSwitchTime, TextBox.TextProperty, bndgSwtBox);
        }

        /// <summary>
        /// Works out whether a PTX checkbox may be used, from the telegram checkbox at the same
        /// index. Example: telegram enabled and checked with PTX disabled gives true. Telegram
        /// unchecked gives false. Telegram indeterminate (IsChecked null) keeps the current
        /// isEnabled.
        /// </summary>
        private bool IsPtxEnabled(CheckBox chkTelegram, CheckBox chkPtx, bool isEnabled)
        {
            if (chkTelegram.IsEnabled && chkTelegram.IsChecked == true && !chkPtx.IsEnabled)
            {
                return true;
            }

            // An explicit false is required here, so an indeterminate telegram checkbox falls
            // through to the passed-in state.
            if (chkTelegram.IsChecked == false)
            {
                return false;
            }

            return isEnabled;
        }

        /// <summary>
        /// The config id is the part of the toggle's name after the CTRL_VALUE prefix. Substring
        /// throws if the name is shorter than that prefix, and a failed parse leaves configId at 0.
        /// </summary>
        private void SetMomentaryTx(ToggleButton tbtn, bool reset = true)
        {
            uint.TryParse(tbtn.Name.Substring(mResourceManager.GetString("CTRL_VALUE").Length), out var configId);
            var findCfg = FieldList.Exists(c => c.Id == configId);
            if (findCfg)
            {
                // Only fields 527, 544 and 712 are passed to CheckForDelinkMomentary. Any other id
                // does nothing.
                if (configId == 527u || configId == 544u ||
                    configId == 712u)
                {
                    CheckForDelinkMomentary(tbtn, configId, reset);
                }
            }
        }

        /// <summary>
        /// Acts only when field 50 exists and a selection is given. The manual-entry option calls
        /// the group setup with auto false, and every other option calls it with auto true.
        /// </summary>
        private void SetTmac(string selectedTmac)
        {
            if (FieldList.Exists(f => f.Id == 50u) &&
                FieldList.First(f => f.Id == 50u) != null &&
                !string.IsNullOrEmpty(selectedTmac))
            {
                if (selectedTmac.Equals(mResourceManager.GetString("OPTION_MANUAL_ENTRY")))
                {
                    EnableDisableTmacGroup(false);
                }
                else
                {
                    //auto
                    EnableDisableTmacGroup(true);
                }
            }
        }

        /// <summary>
        /// BSAC counterpart of SetTmac: the BSAC address boxes are editable only in BSAC mode
        /// (field 23).
        /// </summary>
        private void SetBsac()
        {
            var sacMode = FieldList.FirstOrDefault(f => f.Id == 23u);
            if (sacMode == null || string.IsNullOrEmpty(sacMode.Value))
                return;
            bool bsac = sacMode.Value.Equals(mResourceManager.GetString("BSAC_MODE"));
            // Only fields listed in BsacParams are touched, and a field without a matching TextBox
            // is skipped.
            foreach (var item in FieldList.Where(f => ConfigGeneralMethods.BsacParams.Exists(b => b.Id == f.Id)))
            {
                if (FindName(mResourceManager.GetString("CTRL_VALUE") + item.Id) is TextBox tb)
                    tb.IsEnabled = bsac;
            }
        }

        /// <summary>
        /// Field 2 must exist, because its Value is read without a null check on the item.
        /// </summary>
        private void SetAssociationKey(string selectedTmac)
        {
            var fcsmode = FieldList.FirstOrDefault(x => x.Id == 2);
            var isintwo = fcsmode.Value != null && !string.IsNullOrEmpty(fcsmode.Value) &&
                          fcsmode.Value.Equals(TWO_POINT_FOUR_GHZ);
            var cbBoxAssociationKey = (ComboBox)FindName(mResourceManager.GetString("CTRL_VALUE") + ASSOCIATION_KEY_ID);
            // The association key is editable only when field 2 holds the 2.4 GHz value and the
            // auto option is selected. Otherwise it is reset to the FCFS-off option and disabled.
            // The && stops selectedTmac being read when not in 2.4 GHz mode.
            if (cbBoxAssociationKey != null)
                if (isintwo && selectedTmac.Equals(mResourceManager.GetString("OPTION_AUTO")))
                {
                    cbBoxAssociationKey.IsEnabled = true;
                }
                else
                {
                    cbBoxAssociationKey.SelectedItem = mResourceManager.GetString("OPTION_FCFS_OFF");
                    cbBoxAssociationKey.IsEnabled = false;
                }
        }

        /// <summary>
        /// Sets text and enabled state for every text box in the TMAC parameter group. Controller
        /// mode on a CBM CANopen or J1939 device follows its own enable rule.
        /// </summary>
        private void EnableDisableTmacGroup(bool auto)
        {
            var dvcMode = FieldList.FirstOrDefault(x => x.Id == 709);
            var isCbmControlMode = (GeneralMethods.IsDeviceXCbmCanopen() || GeneralMethods.IsDeviceXCbmJ1939())
                                   && dvcMode != null &&
                                   dvcMode.Value.Equals(mResourceManager.GetString("OPTION_CONTROLLER_MODE"));
            foreach (var item in FieldList)
            {
                //check field that belongs to tmac group
                if (ConfigGeneralMethods.TmacParams.Exists(b => b.Id == item.Id))
                {
                    var tb = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + item.Id);
                    if (tb != null)
                    {
                        // The text becomes DEFAULT_MAC in auto mode, and also for fields other
                        // than 50 on OCU or xTel devices. Otherwise the typed text is kept.
                        // Example: manual mode, OCU device, field 51 gives DEFAULT_MAC, while
                        // field 50 keeps the user's text.
                        tb.Text = auto || (item.Id != 50u &&
                                           (GeneralMethods.IsSubDeviceIncludeOCU() ||
                                            GeneralMethods.DeviceType == ConfigDeviceType.xTel))
                            ? DEFAULT_MAC
                            : tb.Text;
                        // The field's stored Value always follows what the box shows after this
                        // step.
                        item.Value = tb.Text;
                        if (!isCbmControlMode)
                        {
                            // Outside CBM controller mode, a box is editable only in manual mode.
                            // Field 50 is also editable on OCU or xTel devices, and every box is
                            // editable when an MCU CANopen or J1939 subdevice is included.
                            tb.IsEnabled = !auto && ((item.Id == 50u &&
                                                      (GeneralMethods.IsSubDeviceIncludeOCU() ||
                                                       GeneralMethods.DeviceType == ConfigDeviceType.xTel)) ||
                                                     GeneralMethods.IsSubDeviceIncludeMcuCanopen() ||
                                                     GeneralMethods.IsSubDeviceIncludeMcuJ1939());
                        }
                        else
                        {
                            // In CBM controller mode, auto disables every box (auto ? !auto is
                            // false). Manual enables only field 50.
                            tb.IsEnabled = auto ? !auto : item.Id == 50u;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles a switch or relay checkbox press. Each restriction below either returns after
        /// unchecking the box or lets the press fall through to the lookup and address update. Any
        /// exception is caught and sent to the plugin's Result as an error.
        /// </summary>
        private void SwitchRelayPress(CheckBox ck, bool? handleLatchedRelay, bool? msgReq = false)
        {
            try
            {
                var exist = false;
                var actArr = ck.Name.Split('_');
                // Names must split into two or three parts on '_': prefix plus id, then bit index,
                // and an optional third part that is ignored. Other shapes are left alone.
                if (actArr.Length != 2 && actArr.Length != 3)
                {
                    return;
                }

                var strConfigId = actArr[0];
                // configId keeps the id as text for name and string comparisons. configNum holds
                // it as a number, or 0 if it does not parse.
                var configId = strConfigId.Substring(mResourceManager.GetString("CTRL_CB_KEY").Length);
                ConfigFieldsItem cfg = null;
                var mac = (uint)0;
                uint.TryParse(configId, out var configNum);
                // For BSAC fields on OCU or xTel devices in BSAC mode, checking one bit clears all
                // others in that field, so only one bit stays selected.
                if (ConfigGeneralMethods.BsacParams.Exists(f => f.Id == configNum))
                {
                    if (GeneralMethods.IsSubDeviceIncludeOCU() ||
                        GeneralMethods.DeviceType == ConfigDeviceType.xTel)
                    {
                        var item = FieldList.First(f => f.Id == configNum);
                        ConfigFieldsItem cfg23 = null;
                        if (FieldList.Exists(f => f.Id == 23u))
                        {
                            cfg23 = FieldList.First(f => f.Id == 23u);
                        }

                        if (cfg23 != null && !string.IsNullOrEmpty(cfg23.Value) &&
                            cfg23.Value.Equals(mResourceManager.GetString("BSAC_MODE")))
                        {
                            if (ck.IsChecked == true)
                            {
                                EnableDisableSingleSac(item, actArr[1], false);
                            }
                        }
                    }
                }

                // Field 580 can only be checked while the program type is empty or equal to its
                // first option. Otherwise the check is undone silently.
                if (ck.IsChecked == true && configNum == 580u)
                {
                    if (FieldList.Any(c => c.Id == PROGRAM_TYPE_ID))
                    {
                        var cfgProg = FieldList.First(c => c.Id == PROGRAM_TYPE_ID);
                        if (!string.IsNullOrEmpty(cfgProg.Value) &&
                            !cfgProg.Value.Equals(cfgProg.Options.ElementAt(0).Value))
                        {
                            ck.IsChecked = false;
                            return;
                        }
                    }
                }

                // Field 539 is refused with a shown error once the first entry of its child
                // sequence already holds 9 items.
                if (ck.IsChecked == true && configNum == 539u)
                {
                    if (ConfigGeneralMethods.ConfigParamChildSequence.ContainsKey(configNum))
                    {
                        if (
                            ConfigGeneralMethods.ConfigParamChildSequence[uint.Parse(configId)].Values.First().Count ==
                            9)
                        {
                            ck.IsChecked = false;
                            mConfigurationPlugin.Result(EnumLogLevel.Error,
                                mResourceManager.GetString("ERRMSG_ADD_HS_INVALID"),
                                displayRequired: true);
                            return;
                        }
                    }
                }

                // Field 600 needs an entry for this bit index under 590/590 in the child sequence,
                // or it is unchecked with an error naming the index.
                if (ck.IsChecked == true && configNum == 600u)
                {
                    if (ConfigGeneralMethods.ConfigParamChildSequence.ContainsKey(590u) &&
                        ConfigGeneralMethods.ConfigParamChildSequence[590u]
                            .ContainsKey(590u) &&
                        ConfigGeneralMethods.ConfigParamChildSequence[590u][590u]
                            .ContainsKey(uint.Parse(actArr[1])))
                    {
                        // Only children named BYTE or BIT are collected. Two children with the
                        // same name make Add throw, and the outer catch reports it.
                        var dictionary = new Dictionary<string, string>();
                        foreach (var child in ConfigGeneralMethods.ConfigParamChildSequence[590u]
                                     [590u][uint.Parse(actArr[1])])
                        {
                            if (child.Name.Equals(mResourceManager.GetString("BYTE")) ||
                                child.Name.Equals(mResourceManager.GetString("BIT")))
                            {
                                dictionary.Add(child.Name, child.Value);
                            }
                        }

                        SetSwitchOrRelay(ck, configId, actArr[1], strConfigId, dictionary, false,
                            ref cfg, ref mac);

                        SetHexAddress(cfg, ck, mac);
                    }
                    else
                    {
                        ck.IsChecked = false;
                        mConfigurationPlugin.Result(EnumLogLevel.Error,
                            string.Format(mResourceManager.GetString("ERRMSG_LRELAY_INVALID"), actArr[1]),
                            displayRequired: true);
                    }
                }
                else
                {
                    // PTX is not a top-level field; it is taken from the first group of field
                    // 590's GroupConfig. First throws if it is absent, and mac stays 0 on this
                    // path.
                    if (configId.Equals(PTX_ID.ToString()))
                    {
                        cfg = FieldList.First(c => c.Id == 590u).GroupConfig
                            .ElementAt(0).Value.First(f => f.Id == PTX_ID);
                        exist = true;
                    }
                    else
                    {
                        // A top-level field goes through SetSwitchOrRelay. Any other id is
                        // searched for inside group configs, and exist stays false if nothing
                        // matches.
                        if (FieldList.Exists(c => c.Id.ToString().Equals(configId)))
                        {
                            SetSwitchOrRelay(ck, configId, actArr[1], strConfigId, null, msgReq, ref cfg,
                                ref mac);
                            exist = true;
                        }
                        else
                        {
                            CheckGroupConfig(configId, ref cfg, ref exist);
                        }
                    }

                    if (exist)
                    {
                        SetHexAddress(cfg, ck, mac);
                        // Unchecking field 590 on an xPlus device also calls HandleLatchedRelay
                        // for that bit, but only when the caller asks for latched handling.
                        if (ck.IsChecked == false && handleLatchedRelay == true)
                        {
                            if (GeneralMethods.DeviceType == ConfigDeviceType.xPlus && configNum == 590u)
                            {
                                HandleLatchedRelay(uint.Parse(actArr[1]), false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                mConfigurationPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
            }
        }

        /// <summary>
        /// Unchecks every checkbox of the field except the one at bitNumber when enable is false.
        /// When enable is true nothing changes.
        /// </summary>
        private void EnableDisableSingleSac(ConfigFieldsItem item, string bitNumber, bool enable)
        {
            uint.TryParse(bitNumber, out var setValue);
            var displayLength = item.DisplayLength / 8u;
            // The group count is DisplayLength divided by 8, rounded up. Example: DisplayLength 12
            // gives 12 / 8 = 1 with remainder 4, so 2 groups. Indexes 16 down to 1 are then
            // visited, and names above 12 are not found and are skipped.
            displayLength = item.DisplayLength % 8u == 0 ? displayLength : displayLength + 1;
            for (var group = displayLength; group >= 1; group--)
            {
                for (uint i = 8u; i >= 1; i--)
                {
                    // Example: group 2, i = 3 gives index (2 - 1) * 8 + 3 = 11.
                    var index = ((group - 1) * 8u) + i;
                    var cb = (CheckBox)FindName(mResourceManager.GetString("CTRL_CB_KEY") + item.Id + "_" + index);
                    if (cb != null)
                        if (!enable && index != setValue)
                        {
                            cb.IsChecked = false;
                        }
                }
            }
        }

        /// <summary>
        /// Looks for configId among the items of every field that has a GroupConfig. It takes the
        /// first matching parent, then the first group in it, then the first item in that group.
        /// cfg and exist are left unchanged when there is no match.
        /// </summary>
        private void CheckGroupConfig(string configId, ref ConfigFieldsItem cfg, ref bool exist)
        {
            if (FieldList.Any(f => f.GroupConfig != null))
            {
                var gParent = FieldList.FindAll(f => f.GroupConfig != null);
                if (gParent.Any(c => c.GroupConfig.Any(g => g.Value.Any(gc => gc.Id.ToString().Equals(configId)))))
                {
                    cfg = gParent.First(c => c.GroupConfig.Any(g => g.Value.Any(gc => gc.Id.ToString().Equals(configId))))
                        .GroupConfig.First(g => g.Value.Any(gf => gf.Id.ToString().Equals(configId))).Value
                        .First(f => f.Id.ToString().Equals(configId));
                    exist = true;
                }
            }
        }
    }
}
