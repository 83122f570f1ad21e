using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public partial class ConfigurationView
    {
        #region Private Methods

        /// <summary>
        /// RemoveSeqValuesDuplicate
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="id"></param>
        /// <param name="prevType"></param>
        private uint CleanSequenceToPanel(ConfigFieldsItem cfg, uint id, ConfigDeviceType prevType)
        {
            var curWP = GetSinglePanel(cfg.MasterType);
            var configParam =
                ConfigGeneralMethods.ConfigParamChildSequence.First(c => c.Key == cfg.Id).Value;
            uint prevConfId = 0;
            uint clearID = 0;
            bool cleared = false;
            foreach (var config in configParam)
            {
                cleared = false;
                var keys = config.Value.Select(m => m.Key).ToList();
                if (config.Key == 600 && cfg.Id == 580)
                {
                    clearID = 0;
                    foreach (var value in keys)
                    {
                        // With id 0 every non-zero key is cleared; with a non-zero id only the
                        // matching key is cleared.
                        if (id == 0 && value != 0 || value == id && id != 0)
                        {
                            clearID = value;
                            // The combo box name is taken from the first child list of this
                            // sequence; this throws if that list has no combo box entry.
                            ConfigFieldsItem mcu = config.Value.Select(d => d.Value).ElementAt(0).First(x => x.ControlType == ConfigControlType.COMBO_BOX);
                            // The control name is built as base name (text before any "(" removed,
                            // then filtered through pattern), clear id, master type and parent
                            // config id, joined by underscores, so it must match the naming used
                            // when the control was added.
                            ClearComboBoxControl(curWP, (mcu.Name.Contains("(") ?
                                pattern.Replace(mcu.Name.Remove(mcu.Name.IndexOf('(')), "") :
                                pattern.Replace(mcu.Name, "")) +
                                "_" + clearID + "_" +
                                pattern.Replace(cfg.MasterType, "") + "_" + cfg.Id, false);
                        }
                        // For a single id, stop after the first match; for id 0 the loop keeps
                        // going and clears every non-zero key.
                        if (id != 0 && clearID != 0)
                            break;
                    }
                    // Sequence 600 under 580 is fully handled above and must not also go through
                    // the general clear below.
                    continue;
                }
                foreach (var value in keys)
                {
                    // Once a key has been cleared for a specific id, the scan of this sequence
                    // stops; only for config 543 is clearID moved to the key that follows the
                    // cleared one.
                    if (cleared && id != 0)
                    {
                        if (clearID == id && cfg.Id == 543)
                        {
                            clearID = value;
                            break;
                        }
                        break;
                    }
                    if (IsSeqClear(config.Key, value, id, ref clearID))
                    {
                        ClearSeqData(cfg, config.Key, config.Value, curWP, ref clearID, prevConfId, prevType);
                        cleared = true;
                    }
                    // For sequence 602 a zero key never becomes the previous id, so the next clear
                    // always refers back to the last non-zero entry.
                    if (config.Key != 602 || config.Key == 602 && value != 0)
                       prevConfId = value;
                }
            }
            // The stored sequence lists are rebuilt only after all controls are cleared, because
            // the loop above iterates configParam, which UpdateSeqList replaces or empties.
            UpdateSeqList(cfg.Id, configParam, id, ref clearID);
            return clearID;
        }

        /// <summary>
        /// IsSeqClear
        /// </summary>
        /// <param name="cfgId"></param>
        /// <param name="lstKey"></param>
        /// <param name="id"></param>
        /// <param name="clearID"></param>
        /// <returns></returns>
        private bool IsSeqClear(uint cfgId, uint lstKey, uint id, ref uint clearID)
        {
            // Key 0 is cleared only for the stop switch sequence; any other sequence ignores key
            // 0. Id 0 matches every key.
            if ((lstKey == id || id == 0) && ((cfgId == STOP_SWITCH_ID && lstKey == 0) || lstKey != 0))
            {
                clearID = lstKey;
                return true;
            }
            return false;
        }

        /// <summary>
        /// UpdateSeqList
        /// </summary>
        /// <param name="cfgId"></param>
        /// <param name="chConfig"></param>
        /// <param name="id"></param>
        /// <param name="clearID"></param>
        private void UpdateSeqList(uint cfgId, Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>> chConfig, uint id, ref uint clearID)
        {
            bool isXbmCtl = GeneralMethods.DeviceType == ConfigDeviceType.XBMCTL && (mDevice == null || supportLatch_Led);
            if (id != 0)
            {
                //Remove entire sequece as per selection
                Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>> newSeqList = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>();
                foreach (var oldKey in chConfig)
                {
                    Dictionary<uint, List<ConfigFieldsItem>> childList = new Dictionary<uint, List<ConfigFieldsItem>>();
                    foreach (var oldvalue in oldKey.Value)
                    {
                        // Both the requested id and the id found by the clear step are dropped
                        // from every sequence; all other keys keep their lists.
                        if (oldvalue.Key != id && oldvalue.Key != clearID)
                            childList.Add(oldvalue.Key, oldvalue.Value);
                    }
                    AddUpdateChildList(ref newSeqList, childList, oldKey.Key);
                }
                // The rebuilt dictionary replaces the stored one, so entries removed here are gone
                // for later lookups.
                ConfigGeneralMethods.ConfigParamChildSequence[cfgId] = newSeqList;

                // Remove Sequence for external paramters
                Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>> newExSeqList = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>();
                // The external sequence 592 is pruned alongside 590 only on XBMCTL devices, and
                // only when there is no mDevice or it supports latch LED.
                if (isXbmCtl && cfgId == 590 && ConfigGeneralMethods.ConfigParamExtSequence.Any(c => c.Key == 592))
                {
                    foreach (var oldKey in ConfigGeneralMethods.ConfigParamExtSequence[592])
                    {
                        Dictionary<uint, List<ConfigFieldsItem>> childList = new Dictionary<uint, List<ConfigFieldsItem>>();
                        foreach (var oldvalue in oldKey.Value)
                        {
                            if (oldvalue.Key != id && oldvalue.Key != clearID)
                                childList.Add(oldvalue.Key, oldvalue.Value);
                        }
                        AddUpdateChildList(ref newExSeqList, childList, oldKey.Key);
                    }
                    ConfigGeneralMethods.ConfigParamExtSequence[592] = newExSeqList;
                }
            }
            else
            {
                //Remove entire sequece as for nocontrol
                foreach (var oldvalue in chConfig)
                {
                    // Each sequence keeps only its key-0 list; this throws when a sequence has no
                    // key 0.
                    var childList = oldvalue.Value[0];
                    // Only the stop switch sequence has its remaining values blanked; other
                    // sequences keep their key-0 values.
                    if (oldvalue.Key == STOP_SWITCH_ID)
                    {
                        childList.ForEach(d =>
                        {
                            d.Value = string.Empty;
                        });
                    }
                    // Clear then re-add under key 0 resets the sequence to its single base entry
                    // in place, without building a new dictionary.
                    oldvalue.Value.Clear();
                    oldvalue.Value.Add(0, childList);
                }
                if (isXbmCtl && cfgId == 590 && ConfigGeneralMethods.ConfigParamExtSequence.Any(c => c.Key == 592))
                {
                    foreach (var oldvalue in ConfigGeneralMethods.ConfigParamExtSequence[592])
                    {
                        var childList = oldvalue.Value[0];
                        childList.ForEach(d =>
                        {
                            d.Value = string.Empty;
                        });
                        oldvalue.Value.Clear();
                        oldvalue.Value.Add(0, childList);
                    }
                }
            }
        }

        /// <summary>
        /// AddUpdateChildList
        /// </summary>
        /// <param name="childValues"></param>
        /// <param name="dataValues"></param>
        /// <param name="childKey"></param>
        private void AddUpdateChildList(ref Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>> childValues, Dictionary<uint, List<ConfigFieldsItem>> dataValues, uint childKey)
        {
            if (childValues.Keys.Contains(childKey))
                childValues[childKey] = dataValues;
            else
                childValues.Add(childKey, dataValues);
        }

        /// <summary>
        /// Method which will handle the stop switch and FCFS timed release O configuration parameters.
        /// As per 5.2 release requirements, for FCFS, user must configure FCFS Timed release and
        /// Operation mode, next time user change the operation mode to 32 bit, FCFS Timed Release
        /// will be changed to FCFS OFF which is not requirement, requirement is to keep the value 
        /// for next time when user switch back to 24 bit. To overcome this pass the configuration
        /// id as 76 to this method which will change the OFF to FCFS DELAY. Also need to counter
        /// check if user selecting OFF in out of sequence but still the required configuration
        /// are selected but they are not in sequence. For that pass configuration id as Operating mode
        /// for keeping the value as it is.
        /// 
        /// NOTE: Let us said user configured FCFS ON with address 512 and not placed in sequence and
        /// select operation mode as 32 bit which will disable 24 bit needed fields and will clear
        /// config id 76 to OFF, next time user change to 24 bit, FCFS is OFF which need to change,
        /// or let us said user select operation mode as 32 and FCFS TR as OFF now change the operation
        /// mode to 24 bit then FCFS OFF in enabled when it must be FCFS Delayed which is requirement.
        /// </summary>
        /// <param name="cfg">Current updated config item</param>
        /// <param name="actualCfg">Actual config item if any needs to update based on current config item</param>
        /// <param name="selectAll">IsSelectAll flag value</param>
        private void SetSacMode(ConfigFieldsItem cfg, ConfigFieldsItem actualCfg = null, bool selectAll = false)
        {
            if (cfg.Id == 23)
            {
                // With no actualCfg every dependent setting below is refreshed; otherwise only the
                // one whose id matches actualCfg.
                if (actualCfg == null || (actualCfg != null && actualCfg.Id == 500)) // stop switch
                {
                    if (FieldList.Exists(c => c.Id == 500))
                    {
                        var curConfig = FieldList.First(c => c.Id == 500);
                        var curWP = GetChildPanel(curConfig);
                        if (curWP != null)
                        {
                            var cb = curWP.FindName(mResourceManager.GetString("CTRL_VALUE") + curConfig.Id) as ComboBox;
                            if (cb != null && !string.IsNullOrEmpty(curConfig.Value))
                                HandleOperationModeChange(cb, string.Empty);
                        }
                        else if (curWP == null && !string.IsNullOrEmpty(curConfig.Value))  // If control is not available on UI then we need to change operation mode as per selected on config screen
                        {
                            // NOTE: This scenario will occurs mostly in 5.2 release for configuration id 500
                            // 1. Set 500 to 24 bit under the sequence
                            // 2. Again user chnage to 32 bit OFF the sequence
                            // 3. Now change back 500 as 24 bit; as sequence is not available the control will not available on screen
                            // 4. By calling below method we are just set operation mode
                            // 5. Next time user set back to 32 bit switch we set 76 to 0
                            // 6. Again user change operation mode to 24, we must set 76 to 1 but because it is off in sequence we didn't found control for 76 on screen
                            // 7. To overcome this, by calling below method we manualy set 76 accordingly
                            // 8. Now user change back 76 to 0 but 500 is in 24 bit we set it back to 32 bit for sequence
                            HandleOperationModeChange(null, curConfig.Value);
                        }
                    }
                }
                
                if (actualCfg == null || (actualCfg != null && actualCfg.Id == 76)) // fcfs delayed release
                {
                    if (FieldList.Exists(c => c.Id == 76))
                    {
                        var curConfig = FieldList.First(c => c.Id == 76);
                        // The panel is looked up from the operation mode item (cfg), not from 76,
                        // so 76 is only changed when it shares that panel.
                        var curWP = GetChildPanel(cfg);
                        if (curWP != null)
                        {
                            var cb = curWP.FindName(mResourceManager.GetString("CTRL_VALUE") + curConfig.Id) as ComboBox;
                            if (cb != null && !string.IsNullOrEmpty(cfg.Value))
                            {
                                // In 24 bit mode FCFS is unlocked and set to delayed; in any other
                                // mode it is forced off and locked. During load only the enabled
                                // state changes, so loaded values survive.
                                if (!cfg.Value.Equals(mResourceManager.GetString("24BIT_MODE")))
                                {
                                    if (!load)
                                        cb.SelectedItem = mResourceManager.GetString("OPTION_FCFS_OFF");
                                    cb.IsEnabled = false;
                                }
                                else
                                {
                                    cb.IsEnabled = true;
                                    if (!load)
                                        cb.SelectedItem = mResourceManager.GetString("OPTION_FCFS_DELAYED");
                                }
                            }
                        }
                    }
                }

                if (actualCfg == null || (actualCfg != null && actualCfg.Id == 18)) // ESAC
                {
                    if (FieldList.Exists(c => c.Id == 18))
                    {
                        var curConfig = FieldList.First(c => c.Id == 18);
                        var curWP = GetChildPanel(cfg);
                        if (curWP != null)
                        {
                            var cb = curWP.FindName(mResourceManager.GetString("CTRL_VALUE") + curConfig.Id) as ToggleButton;
                            if (cb != null && !string.IsNullOrEmpty(cfg.Value))
                               SetToggleForEsac(cfg, curConfig, cb);
                        }
                    }
                }

                if (FieldList.Exists(c => c.Id == 19) /*BSAC*/)
                {
                    SetBsac();
                    // With select-all, the header box is checked only if every visible field is
                    // selected or cannot be selected; otherwise it keeps its state.
                    fieldMainCheckBox.IsChecked = selectAll ?
                        FieldList.Count(c => (c.IsSelected && c.Visible == Visibility.Visible) || (!c.IsSelected && !c.IsEnabled && c.Visible == Visibility.Visible))
                        == FieldList.Count(c => c.Visible == Visibility.Visible) : fieldMainCheckBox.IsChecked;
                }

                // Address bits are checked after every operation mode change, even when none of
                // the dependent fields exist.
                VerifyAddressBits();
            }
        }

        /// <summary>
        /// SetLCDStatusComponent
        /// </summary>
        /// <param name="tbtn"></param>
        /// <param name="isChecked"></param>
        /// <param name="cfgId"></param>
        /// <param name="initTime"></param>
        private void SetLCDStatusComponent(ToggleButton tbtn, bool? isChecked = null, uint? cfgId = null, bool initTime = false)
        {
            try
            {
                uint configId;
                if (tbtn != null)
                    uint.TryParse(tbtn.Name.Substring(mResourceManager.GetString("CTRL_VALUE").Length), out configId);
                else
                    configId = cfgId.Value;

                if (configId == 780) // LCD Status enable(All components)
                {
                    // The pages are enabled before their status parameters are added.
                    if ((tbtn != null && tbtn.IsChecked == true) || (isChecked != null && isChecked == true))
                    {
                        SetResetLcdPages(true);
                        AddRemoveLcdStatusparams(true, true, false);
                    }
                    else
                    {
                        MessageBoxResult res = MessageBoxResult.Yes;
                        if (tbtn != null)
                        {
                            // During initialisation the confirmation is skipped and res stays Yes,
                            // so disabling goes ahead without asking.
                            if (!initTime)
                                res = RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                                    mResourceManager.GetString("MSG_LCD_DISABLE"),
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question);
                            // Saying No turns the toggle back on and leaves the pages and
                            // parameters unchanged.
                            if (res == MessageBoxResult.No)
                                tbtn.IsChecked = true;
                        }
                        if (res == MessageBoxResult.Yes)
                        {
                            SetResetLcdPages(false);
                            AddRemoveLcdStatusparams(false, true, false);
                        }
                    }
                }
                else if (configId == 1000) //LCD Status configuration(non config parameter)
                {
                    ConfigFieldsItem currentConfig = FieldList.First(f => f.Id == configId);
                    // Without a toggle button, isChecked must have a value or this throws; the
                    // surrounding catch swallows that.
                    if (tbtn != null ? tbtn.IsChecked.Value : isChecked.Value)
                    {
                        AddRemoveLcdStatusparams(true, true, true);
                    }
                    else
                    {
                        MessageBoxResult res = MessageBoxResult.Yes;
                        if (tbtn != null)
                        {
                            if (!load)
                                res = RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                                    mResourceManager.GetString("MSG_LCD_COMPONENT_DISABLE"),
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question);
                            if (res == MessageBoxResult.No)
                                tbtn.IsChecked = true;
                        }
                        if (res == MessageBoxResult.Yes)
                        {
                            AddRemoveLcdStatusparams(false, true, true);
                        }
                    }
                    // The item value is stored as "True"/"False" from the toggle even when the
                    // user cancelled, since the toggle was set back to true above.
                    currentConfig.Value = (tbtn != null ? tbtn.IsChecked.Value : isChecked.Value).ToString();
                }
                else if (configId != 1000 && ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id == configId)) // LCD Component Status
                {
                    //Set Component Config values
                    ConfigFieldsItem currentConfig = FieldList.First(f => f.Id == configId);

                    // Each component owns a group of configs; each is shown or hidden on its own
                    // panel, and a hidden config also loses its value.
                    foreach (var config in currentConfig.GroupConfig[currentConfig.Id])
                    {
                        // The tab is fetched before the panel, so the panel lookup can find it.
                        GetTab(config.MasterType);
                        var childTree = GetSinglePanel(config.MasterType);
                        if (childTree != null)
                        {
                            config.IsSelected = tbtn != null ? tbtn.IsChecked.Value : isChecked.Value;
                            if (config.IsSelected)
                                AddToUI(childTree, config, 0, 0, false, configId.ToString());
                            else
                            {
                                ClearUI(childTree, config, 0, false, false, false, configId.ToString());
                                config.Value = string.Empty;
                            }
                        }
                    }

                    //Set config value for selected LCD Component
                    currentConfig.Value = (tbtn != null ? tbtn.IsChecked.Value : isChecked.Value).ToString();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// SetResetLcdPages
        /// </summary>
        /// <param name="isEnable"></param>
        private void SetResetLcdPages(bool isEnable)
        {
            foreach (var config in ConfigGeneralMethods.PageParams)
            {
                if (FieldList.Exists(f => f.Id == config.Id))
                {
                    var currentCombo = (ComboBox)FindName(mResourceManager.GetString("CTRL_VALUE") + config.Id);
                    if (currentCombo != null)
                    {
                        // Disabling resets each page combo to its first entry before locking it,
                        // so a disabled page keeps no selection.
                        if (!isEnable)
                            currentCombo.SelectedIndex = 0;
                        currentCombo.IsEnabled = isEnable;
                    }
                }
            }
        }

        /// <summary>
        /// Set MCU Group based on MAC Mode value
        /// </summary>
        /// <param name="tbtn"></param>
        private void SetMcuGroup(ToggleButton tbtn)
        {
            uint configId;
            uint.TryParse(tbtn.Name.Substring(mResourceManager.GetString("CTRL_VALUE").Length), out configId);
            if (FieldList.Exists(c => c.Id == configId))
            {
                if (configId == MAC_MODE_GROUP_ID) // MAC Mode Group
                {
                    if (FieldList.Exists(c => c.Id == MCU_GROUP_ID))
                    {
                        EnableDisableMcuGroup(tbtn.IsChecked == true);
                    }
                }
            }
        }

        /// <summary>
        /// Method will call when user click on checkbox
        /// </summary>
        /// <param name="tbtn">Checkbox instance</param>
        private void SetDiversityParams(ToggleButton tbtn)
        {
            uint configId;
            uint.TryParse(tbtn.Name.Substring(mResourceManager.GetString("CTRL_VALUE").Length), out configId);
            if (FieldList.Exists(c => c.Id == configId))
            {
                if (configId == 5) 
                {
                    if (GeneralMethods.IsDeviceCbmcu() || GeneralMethods.IsDeviceXbmcu())
                    {
                        var disDivParam = FieldList.Find(c => c.Id == 5);
                        // Parameters are only added after loading and when parameter 5 is selected
                        // and has a value.
                        if (disDivParam.IsSelected && !load && !string.IsNullOrEmpty(disDivParam.Value))
                        {
                            AddParameterToScreen(1, disDivParam.IsSelected, bool.Parse(tbtn.IsChecked.ToString()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// EnableDisableMcuGroup
        /// </summary>
        /// <param name="isMacMode"></param>
        private void EnableDisableMcuGroup(bool isMacMode)
        {
            try
            {
                var mcuConfig = FieldList.First(c => c.Id == MCU_GROUP_ID);
                var currentWP = GetSinglePanel(mcuConfig.MasterType);
                // Bytes needed to hold DisplayLength bits, rounded up: a length of 12 gives 12/8 =
                // 1 with remainder 4, so 2 bytes; a length of 16 gives exactly 2.
                uint devMcuLen = mcuConfig.DisplayLength / 8;
                devMcuLen = mcuConfig.DisplayLength % 8 == 0 ? devMcuLen : devMcuLen + 1;
                string key = mResourceManager.GetString("CTRL_CB_KEY") + MCU_GROUP_ID;
                // Walks every checkbox position from the highest bit down; for byte i and bit j
                // the code is (i-1)*8+j, so with 2 bytes the codes run 16 down to 1. The loop
                // condition i >= 1 is what keeps the unsigned counter from wrapping below zero.
                for (uint i = devMcuLen; i >= 1; i--)
                {
                    for (uint j = 8; j >= 1; j--)
                    {
                        var curCode = (i - 1) * 8 + j;
                        string paramName = key + "_" + curCode;
                        var curCheckbox = GeneralMethods.FindChild<CheckBox>(currentWP, paramName);
                        // Codes listed in NonConfig_GroupList are left untouched, neither cleared
                        // nor enabled or disabled.
                        if (curCheckbox != null && !NonConfig_GroupList.Contains(curCode))
                        {
                            // Only boxes not already false are cleared, so SetHexAddress runs once
                            // per bit actually turned off and the stored hex address stays in step
                            // with the boxes.
                            if (curCheckbox.IsChecked != false)
                            {
                                curCheckbox.IsChecked = false;
                                SetHexAddress(mcuConfig, curCheckbox, 0);
                            }
                            // Boxes are cleared whichever way the mode goes; leaving MAC mode also
                            // disables them, entering it re-enables them empty.
                            curCheckbox.IsEnabled = isMacMode;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
