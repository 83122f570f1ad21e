/*
 * Adds a configuration field's controls to the panel of the tab for its master type, or removes
 * them, as one part of the ConfigurationView partial class. AddRemoveParam takes the add path when
 * the field is selected or uncheck is set, and the remove path otherwise; both paths also decide
 * whether that tab stays visible and selected. On the add path, cases chosen by id (group,
 * battery, joystick, sub-fields, child sequences) build controls through AddToUI and helper
 * methods, then adjust related toggles. It reads and writes shared view state such as FieldList,
 * ConfigParamIterative, ConfigParamChildSequence, isLoad and HoistValid, branches on the load
 * flag, and reports failures through mConfigurationPlugin.Result instead of throwing.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using static Ralsanix.Common.ConfigGeneralMethods;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        #region private functions

        /// <summary>
        /// Add/Remove parameter component to UI
        /// </summary>
        /// <param name="config">config param</param>
        /// <param name="uncheck">control checkbox uncheck or not</param>
        /// <param name="isGroup">group component or not</param>
        /// <param name="prevType">previous device type for clear OCU specific params</param>
        private void AddRemoveParam(ConfigFieldsItem config, bool uncheck = false, bool isGroup = false, ConfigDeviceType prevType = ConfigDeviceType.None, bool clearAll = false)
        {
            // Every step below runs inside this try, so a First call that finds nothing or a
            // failed cast is logged by the catch at the end; controls already added before the
            // failure stay in place.
            try
            {
                // Tab and panel are both looked up by the field's master type, so all fields
                // sharing a master type share one tab and one panel.
                var tabItem = GetTab(config.MasterType);
                var parentPanel = GetSinglePanel(config.MasterType);
                if (parentPanel != null)
                {
                    // True when no device is set, the device type is OutputHub, or
                    // supportHoist_A_B_X is set; it gates the id 590 group handling on both the
                    // add and remove paths.
                    var isEnableMomentary = (mDevice == null || GeneralMethods.DeviceType == ConfigDeviceType.OutputHub || supportHoist_A_B_X);
                    // Add path. With uncheck set the controls are built even though the field is
                    // not marked selected, because the IsSelected assignment below is skipped.
                    if (config.IsSelected || uncheck) {
                        // Collapses the tab when the field is not one of the three group or notes
                        // ids, is either not an LCD status param or field 790 is collapsed, and
                        // every selected field of this master type is collapsed. For address-mode
                        // params, a selected MCU or MAC mode group field also keeps the tab
                        // visible. These counts run before IsSelected is set below, so the field
                        // itself is only counted if it was already selected.
                        if ((config.Id != MAC_MODE_GROUP_ID && config.Id != MCU_GROUP_ID && config.Id != NOTES_ID)
                            && ((!LcdStatusParams.Exists(c => c.Id == config.Id) || FieldList.Find(f => f.Id == 790).Visible == Visibility.Collapsed) || !LcdStatusParams.Exists(c => c.Id == config.Id))
                            && ((!AddressModeParams.Exists(c => c.Id == config.Id) && (FieldList.Count(f => f.MasterType.Equals(config.MasterType) && f.IsSelected) == FieldList.Count(f => f.MasterType.Equals(config.MasterType) && f.IsSelected && f.Visible == Visibility.Collapsed)))
                            || (AddressModeParams.Exists(c => c.Id == config.Id) && (FieldList.Count(f => f.MasterType.Equals(config.MasterType) && f.IsSelected) == FieldList.Count(f => f.MasterType.Equals(config.MasterType) && f.IsSelected && f.Visible == Visibility.Collapsed && f.Id != MCU_GROUP_ID && f.Id != MAC_MODE_GROUP_ID))))) 
                        {
                            tabItem.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            tabItem.Visibility = Visibility.Visible;
                            tabItem.IsSelected = true;
                        }
                        // Marks the field selected only for a real add; with uncheck the caller's
                        // selection state is left as it is.
                        if (!uncheck)
                        {
                            config.IsSelected = true;
                        }
                        // Iterative fields with stored instances are rebuilt one instance per
                        // stored entry, keyed by the instance number passed to AddToUI.
                        if (config.Iteration && ConfigParamIterative.Count > 0 && ConfigParamIterative.Keys.Contains(config.Id))
                        {
                            var config2 = ConfigParamIterative.First(c => c.Key == config.Id);
                            if (config2.Value.Count > 0)
                            {
                                config2 = ConfigParamIterative.First(c => c.Key == config.Id); // Read Again, for data isolation
                                // ToDictionary builds a separate dictionary, so the loop walks a
                                // snapshot even if AddToUI changes the stored collection.
                                var dic = config2.Value.ToDictionary(k => k.Key, k => k.Value);
                                // isLoad is true only while the first instance is added, then
                                // cleared after it; config.Value is set per instance and emptied
                                // again, so the field keeps no instance value afterwards.
                                isLoad = true;
                                foreach (var item in dic)
                                {
                                    config.Value = item.Value;
                                    AddToUI(parentPanel, config, 0, item.Key);
                                    isLoad = false;
                                    config.Value = string.Empty;
                                }
                                // Returning here skips every later step, including child sequences
                                // and toggle updates, for iterative fields that had stored
                                // instances.
                                return;
                            }
                        }
                        // An iterative field with no stored instances still sets isLoad before its
                        // single add below.
                        if (config.Iteration)
                        {
                            isLoad = true;
                        }
                        ConfigFieldsItem PtxTime = null;
                        TextBox txtPteTheta = null;
                        // Id 590 with a non-empty group and an OCU sub-device builds its grouped
                        // parameters instead of a single control.
                        if (config.Id == 590 && isEnableMomentary && config.GroupConfig != null && config.GroupConfig.Count > 0 && GeneralMethods.IsSubDeviceIncludeOCU())
                        {
                            var isMomentarySyncTime = false;
                            // When the group field itself is collapsed, the tab is shown only if
                            // the PTX type value is not null and differs from the PTX_TYPE_NONE
                            // resource text; a null value collapses the tab.
                            if (config.Visible == Visibility.Collapsed)
                            {
                                var param = config.GroupConfig.ElementAt(0);
                                if (param.Value.Any(f => f.Id == ConfigGeneralMethods.PTX_TYPE_ID))
                                {
                                    var paramItem = config.GroupConfig.ElementAt(0);
                                    if (paramItem.Value.First(f => f.Id == ConfigGeneralMethods.PTX_TYPE_ID).Value != null)
                                    {
                                        paramItem = config.GroupConfig.ElementAt(0);
                                        isMomentarySyncTime = !paramItem.Value.First(f => f.Id == ConfigGeneralMethods.PTX_TYPE_ID).Value.Equals(mResourceManager.GetString("PTX_TYPE_NONE"));
                                    }
                                    else
                                    {
                                        isMomentarySyncTime = false;
                                    }
                                    tabItem.Visibility = isMomentarySyncTime ? Visibility.Visible : Visibility.Collapsed;
                                }
                            }
                            var param2 = config.GroupConfig.ElementAt(0);
                            foreach (var item in param2.Value)
                            {
                                // Every group item except the boolean checkbox is added now; the
                                // checkbox is held in PtxTime and added after the group field
                                // itself. An item is shown when the group field is visible, or
                                // when it is the PTX time item and momentary sync time applies.
                                if (item.ControlType != ConfigControlType.CheckBox || item.DataType != ConfigDataType.Bool)
                                {
                                    AddToUI(parentPanel, item, 0, 0, config.Visible == Visibility.Visible || (item.Id == PTX_TIME_ID && isMomentarySyncTime));
                                }
                                else
                                {
                                    PtxTime = item;
                                }
                            }
                            var param3 = config.GroupConfig.ElementAt(0);
                            // These First calls throw if the group lacks the PTX type, switch or
                            // time item, which ends the method through the catch.
                            var PtxMode = param3.Value.First(c => c.Id == ConfigGeneralMethods.PTX_TYPE_ID);
                            var param4 = config.GroupConfig.ElementAt(0);
                            var PtxSwitch = param4.Value.First(c => c.Id == PTX_SWITCH_ID);
                            var param5 = config.GroupConfig.ElementAt(0);
                            var PtxTheta = param5.Value.First(c => c.Id == PTX_TIME_ID);
                            // Text boxes are found by name, the CTRL_VALUE resource text followed
                            // by the id; if either is missing, the group field and the held
                            // checkbox are not added.
                            txtPteTheta = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + PTX_SWITCH_ID.ToString());
                            var txtThetaTime = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + PTX_TIME_ID.ToString());
                            if (txtPteTheta != null && txtThetaTime != null && PtxSwitch != null && PtxTheta != null)
                            {
                                AddToUI(parentPanel, config, 0, 0, false);
                                if (PtxTime != null)
                                {
                                    // The checkbox temporarily takes the group field's visibility
                                    // while it is added, then its own value is restored.
                                    var visible = PtxTime.Visible;
                                    PtxTime.Visible = config.Visible;
                                    AddToUI(parentPanel, PtxTime, 0, 0, true);
                                    PtxTime.Visible = visible;
                                    HandleTextChanged(txtPteTheta, false);
                                }
                                // The PTX type value picks the control setup: the PTE text gives
                                // the PTE setup, the NONE text gives the off setup, and any other
                                // value gives the PTO setup.
                                if (PtxMode.Value.Equals(mResourceManager.GetString("PTX_TYPE_PTE")))
                                {
                                    SetPteControls(txtPteTheta, txtThetaTime, PtxSwitch, PtxTheta);
                                }
                                else if (PtxMode.Value.Equals(mResourceManager.GetString("PTX_TYPE_NONE")))
                                {
                                    SetPtxOffControls(txtPteTheta, txtThetaTime, PtxSwitch, PtxTheta);
                                }
                                else
                                {
                                    SetPtoControls(txtPteTheta, txtThetaTime, PtxSwitch, PtxTheta);
                                }
                            }
                        }
                        else if (config.Id == 2528 || config.Id == 13)
                        {
                            // Ids 2528 and 13 get a header and parameter rows. For id 13 loaded
                            // with a value, HandleBatteryLevelConfig is first called with index 0
                            // and "0".
                            if (load && !string.IsNullOrEmpty(config.Value) && config.Id == 13)
                            {
                                HandleBatteryLevelConfig(null, 0, "0");
                            }
                            AddBatteryHeader(config);
                            AddBatteryParameters(config);
                            if (config.Id == 13)
                            {
                                // An empty id 13 value becomes "0" before the threshold handling
                                // below reads it.
                                config.Value = string.IsNullOrEmpty(config.Value) ? "0" : config.Value;

                                var cmbThreshold = (ComboBox)FindName(mResourceManager.GetString("CTRL_VALUE") + 13.ToString() + "_1");
                                if (cmbThreshold != null) 
                                { 
                                    // The value passed is the option key whose value equals the
                                    // first sub-field's value, or "0" when that value is empty or
                                    // not among the options. Example: options {"2": "Low"} and
                                    // value "Low" pass "2".
                                    HandleBatteryLevelConfig(null, 1, string.IsNullOrEmpty(config.SubConfig[0].Value) ? "0" : config.SubConfig[0].Options.ContainsValue(config.SubConfig[0].Value) ? config.SubConfig[0].Options.First(b => b.Value.Equals(config.SubConfig[0].Value)).Key : "0");
                                }
                                var cfgBatteryStatus = FieldList.First(f => f.Id == 13);
                                // Legacy mode holds only when field 705 exists, has a value and
                                // that value equals the OPTION_LEGACY_MODE resource text.
                                var isLegacyMode = FieldList.Any(f => f.Id == 705) && !string.IsNullOrEmpty(FieldList.First(f => f.Id == 705).Value) && FieldList.First(f => f.Id == 705).Value.Equals(mResourceManager.GetString("OPTION_LEGACY_MODE"));
                                SetBatteryTelegramRange(cfgBatteryStatus, isLegacyMode);
                            }
                        }
                        else if (config.Id == JOYSTICK_ID)
                        {
                            AddJoystickHeader(config);
                            AddJoystickParameters(config);
                        }
                        else if (config.SubConfig != null)
                        {
                            // Id 700 loaded with a value first calls HandleMultiField with index 0
                            // and "0" before its sub-fields are added.
                            if (load && !string.IsNullOrEmpty(config.Value) && config.Id == 700)
                            {
                                HandleMultiField(config.Id, 0, "0");
                            }
                            // Each sub-field copies the parent's display group, selection and
                            // visibility, and is enabled only if it is visible and the parent is
                            // enabled. The index is a 1-based suffix passed to AddToUI, so the
                            // first sub-field gets "1".
                            var index = 1;
                            foreach (var item in config.SubConfig)
                            {
                                item.DisplayGroup = config.DisplayGroup;
                                item.IsSelected = config.IsSelected;
                                item.Visible = config.Visible;
                                item.IsEnabled = item.Visible != Visibility.Collapsed && config.IsEnabled;
                                AddToUI(parentPanel, item, 0, 0, false, index.ToString());
                                index++;
                            }
                            // After the id 700 sub-fields are added, the program type combo box,
                            // if found, is passed to HandleSeldelinThings.
                            if (config.Id == 700)
                            {
                                var cmbProgramType = (ComboBox)FindName(mResourceManager.GetString("CTRL_VALUE") + PROGRAM_TYPE_ID.ToString());
                                if (cmbProgramType != null)
                                {
                                    HandleSeldelinThings(cmbProgramType, true);
                                }
                            }
                        }
                        else
                        {
                            AddToUI(parentPanel, config, 0, 0, false);
                        }
                        // After one of these ids is added, the related toggles in the field's
                        // child panel are updated.
                        if (config.Id == 20 || config.Id == 21 || config.Id == 712 || config.Id == 711 || config.Id == START_RESYNC_ID || config.Id == 527 || config.Id == 544 || config.Id == 528) 
                        {
                            var childPanel = GetChildPanel(config);
                            // Update Rapid Delink and Rapid Start Stop
                            if(FieldList.Exists(c => c.Id == 712))
                            {
                                if (FieldList.Exists(f => f.Id == 711))
                                {
                                    if (config.Id == 712 || config.Id == 711 || config.Id == 544)
                                    {
                                        // While loading, ids 712 and 544 both selected with the
                                        // true value log an invalid delinking mode message; values
                                        // are lower-cased before comparison with BOOL_TRUE_VALUE.
                                        if (load)
                                        {
                                            if (config.Id == 712 && config.Value.ToLower().Equals(BOOL_TRUE_VALUE) && FieldList.Exists(c => c.Id == 544 && c.IsSelected && c.Value.ToLower().Equals(BOOL_TRUE_VALUE)) || (config.Id == 544 && config.Value.ToLower().Equals(BOOL_TRUE_VALUE) && FieldList.Exists(c => c.Id == 712 && c.IsSelected && c.Value.ToLower().Equals(BOOL_TRUE_VALUE))))
                                            {
                                                mConfigurationPlugin.Result(EnumLogLevel.Verbose, mResourceManager.GetString("ERRMSG_INVALID_DELINKING_MODE"), null, true);
                                            }
                                            if (config.Id == 712 || config.Id == 711)
                                            {
                                                SetRapidStartStop(null);
                                            }
                                        }
                                        else
                                        {
                                            // Outside loading, the id 712 toggle is found by name
                                            // in the child panel, passed to SetMomentaryTx with
                                            // false, and for ids 712 or 711 also passed to
                                            // SetRapidStartStop.
                                            var rapidStartField = FieldList.First(c => c.Id == 712);
                                            if (childPanel != null && rapidStartField != null)
                                            {
                                                var rapidStart = childPanel.FindName(mResourceManager.GetString("CTRL_VALUE") + (rapidStartField.Id).ToString()) as ToggleButton;
                                                if (rapidStart != null)
                                                {
                                                    SetMomentaryTx(rapidStart, false);
                                                    if (config.Id == 712 || config.Id == 711)
                                                    {
                                                        SetRapidStartStop(rapidStart);
                                                    }
                                                }
                                            }
                                        }
                                        // Runs after either the loading or the editing branch, but
                                        // only for ids 712, 711 and 544 and only when fields 712
                                        // and 711 both exist.
                                        UpdateNoneOptionEnabled();
                                    }
                                }
                            }
                            // The id 527 toggle is passed to SetMomentaryTx with false after any
                            // of the listed ids is added, not only after 527.
                            if (FieldList.Exists(c => c.Id == 527))
                            {
                                var altGo = FieldList.First(c => c.Id == 527);
                                if (childPanel != null && altGo != null)
                                {
                                    var alt = childPanel.FindName(mResourceManager.GetString("CTRL_VALUE") + (altGo.Id).ToString()) as ToggleButton;
                                    if (alt != null)
                                    {
                                        SetMomentaryTx(alt, false);
                                    }
                                }
                            }
                            // The id 544 toggle is updated only when the field being added is 21
                            // or 544.
                            if (FieldList.Exists(c => c.Id == 544))
                            {
                                if (config.Id == 21 || config.Id == 544)
                                {
                                    var go2 = FieldList.First(c => c.Id == 544);
                                    if (childPanel != null && go2 != null)
                                    {
                                        if (childPanel.FindName(mResourceManager.GetString("CTRL_VALUE") + go2.Id.ToString()) is ToggleButton gomode2)
                                        {
                                            SetMomentaryTx(gomode2, false);
                                        }
                                    }
                                }
                            }
                        }
                        // Id 5 passes its toggle from the child panel to SetDiversityParams.
                        if(config.Id == 5)
                        {                 
                            var childPanel = GetChildPanel(config);
                            var diversityConfig = FieldList.First(c => c.Id == 5);
                            if (childPanel != null && diversityConfig != null)
                            {
                                var diversity = childPanel.FindName(mResourceManager.GetString("CTRL_VALUE") + diversityConfig.Id) as ToggleButton;
                                if (diversity != null)
                                {
                                    SetDiversityParams(diversity);
                                }
                            }
                        }
                        // Child sequences are built only for visible fields that have child
                        // configuration.
                        if (config.ChildConfig != null && config.ChildConfig.Count > 0 && config.Visible == Visibility.Visible)
                        {
                            // The telegram length in bytes rounds the bit length up. Example:
                            // Length 12 gives 12 / 8 = 1 with remainder 4, so 2 bytes.
                            var length = config.Length / 8;
                            length = (config.Length % 8 == 0) ? length : length + 1;
                            var telegram = new byte[(int)length];
                            var hexTelegramVal = "0x" + GeneralMethods.ByteArrayToHexString(telegram);

                            // An empty value, or one equal to the hex text of an all-zero telegram
                            // of that length, resets each child collection to just the entry it
                            // held at 0.
                            if (string.IsNullOrEmpty(config.Value) || config.Value.Equals(hexTelegramVal))
                            {
                                foreach (var master in config.ChildConfig.Values)
                                {
                                    var currentMasterVal = master[0];
                                    master.Clear();
                                    master[0] = currentMasterVal;
                                }
                            }

                            // Child parameters are loaded only when no sequence is stored for this
                            // id yet; the First call below throws if loading still stores none.
                            if (!ConfigParamChildSequence.Keys.Contains(config.Id))
                            {
                                LoadChildParameters(config, true);
                            }
                            uint previousByte = 0;
                            uint index = 0;
                            var subChildConfig = ConfigParamChildSequence.First(c => c.Key == config.Id).Value;
                            // Id 539 whose first sequence has more than 8 entries is handed to
                            // UpdateSeqList starting at byte 0 instead of being built row by row,
                            // and HoistValid is cleared.
                            if (config.Id == 539 && subChildConfig.Values != null && subChildConfig.Values.ElementAt(0).Count > 8)
                            {
                                var emptyByte = (uint)0;
                                UpdateSeqList(config.Id, subChildConfig, 0, ref emptyByte);
                                HoistValid = false;
                            }
                            else
                            {
                                // Add stop switch to childPanel
                                if (subChildConfig.Keys.Contains(STOP_SWITCH_ID) && GeneralMethods.DeviceType == ConfigDeviceType.HandHeldRF)
                                {
                                    // The stop switch row is added even outside legacy mode, but
                                    // then it and its header are collapsed; it is shown only when
                                    // field 705 holds the OPTION_LEGACY_MODE text.
                                    if (mDevice == null || supportStopSwitch)
                                    {
                                        var visible = (!FieldList.Any(f => f.Id == 705) || string.IsNullOrEmpty(FieldList.First(f => f.Id == 705).Value) || !FieldList.First(f => f.Id == 705).Value.Equals(mResourceManager.GetString("OPTION_LEGACY_MODE"))) ? Visibility.Collapsed : Visibility.Visible;
                                        AddSequenceHeader(config, visible);
                                        AddSequenceToPanel(config, STOP_SWITCH_ID, 0, false,null, visible);
                                    }
                                }
                                foreach (var cs in subChildConfig)
                                {
                                    var isChkBox = false;
                                    // Only sequences with more than one entry get a header and
                                    // rows; the stop switch sequence is skipped because it was
                                    // added above.
                                    if (cs.Value.Count > 1 && cs.Key != STOP_SWITCH_ID)
                                    {
                                        AddSequenceHeader(config, Visibility.Visible);
                                        var bytes = cs.Value.Select(m => m.Key).ToList();
                                        // Sequence key 610 is built as a checkbox sequence, which
                                        // needs a matching id 590 association below.
                                        if (cs.Key == 610)
                                        {
                                            isChkBox = true;
                                        }
                                        foreach (var byteItem in bytes)
                                        {
                                            // index is not reset per sequence, so it counts bytes
                                            // across all sequences of this field, starting at 1.
                                            index++;

                                            // Byte 0 adds no row and does not update previousByte.
                                            if (byteItem != 0)
                                            {
                                                // For id 543, odd positions (1st, 3rd, ...) go to
                                                // AddSequenceData together with the last nonzero
                                                // byte seen before them.
                                                if (config.Id == 543 && index % 2 != 0)
                                                {
                                                   AddSequenceData(config, byteItem, previousByte);
                                                }
                                                else if (isChkBox)
                                                {
                                                    // A checkbox byte is added only if the id 590
                                                    // sequence contains that same byte; otherwise a
                                                    // warning naming the byte is logged and no row is
                                                    // added.
                                                    if (subChildConfig.TryGetValue(590, out var associationParam) && associationParam.TryGetValue(byteItem, out var associationBytes))
                                                    {
                                                        AddSequenceToPanel(config, cs.Key, byteItem, config.Id != 590, null, Visibility.Visible);
                                                    }
                                                    else
                                                    {
                                                        mConfigurationPlugin.Result(EnumLogLevel.Warning, String.Format(mResourceManager.GetString("WRNMSG_TELEGRAM_BYTE2BIT2"), byteItem), null, true);
                                                    }
                                                }
                                                else
                                                {
                                                    AddSequenceToPanel(config, cs.Key, byteItem, config.Id != 590, null, Visibility.Visible);
                                                }
                                                previousByte = byteItem;
                                            }
                                        }
                                    }
                                }  
                            }
                        }
                    }
                    else // Remove config logic
                    {
                        // Remove path. A set id 527 value is parsed as a boolean, so text other
                        // than true or false throws and is logged by the catch.
                        if (config.Id == 527 && !string.IsNullOrEmpty(config.Value))
                        {
                            ResetMomentaryTx(bool.Parse(config.Value));
                        }
                        ConfigFieldsItem pteTimeConfig = null;
                        // For id 590, each group item except the boolean checkbox is cleared; the
                        // checkbox is held and cleared below only if the group field is visible.
                        if (config.Id == 590 && isEnableMomentary)
                        {
                            if (config.GroupConfig != null && config.GroupConfig.Count > 0 && GeneralMethods.IsSubDeviceIncludeOCU())
                            {
                                var pteParams = config.GroupConfig.ElementAt(0);
                                foreach (var item in pteParams.Value)
                                {
                                    if (item.ControlType != ConfigControlType.CheckBox || item.DataType != ConfigDataType.Bool)
                                    {
                                        ClearUI(parentPanel, item);
                                    }
                                    else
                                    {
                                        pteTimeConfig = item;
                                    }
                                }
                            }
                        }
                        if(pteTimeConfig != null && config.Visible == Visibility.Visible)
                        {
                            ClearUI(parentPanel, pteTimeConfig);
                        }
                        // Battery and joystick fields clear their rows and headers through their
                        // own helpers, which receive clearAll.
                        if (config.Id == 2528 || config.Id == 13)
                        {
                            CleanBatteryParameters(config,clearAll);
                            CleanBatteryHeader(config, clearAll);
                        }
                        else if(config.Id == JOYSTICK_ID) 
                        { 
                            CleanJoystickParameters(config, clearAll);
                            CleanJoystickHeader(config, clearAll);
                        }
                        else if (config.SubConfig != null)
                        {
                            // Sub-fields are cleared with the same 1-based suffixes used when
                            // adding, then the parent value is emptied.
                            var index = 1;
                            foreach (var item in config.SubConfig)
                            {
                                ClearUI(parentPanel, item, 0,false, false, isGroup, index.ToString());
                                index++;
                            }
                            config.Value = string.Empty;
                        }
                        else
                        {
                            // Other fields are cleared with the previous device type, which the
                            // caller supplies for clearing OCU-specific params.
                            ClearUI(parentPanel, config, 0, false, false, isGroup, string.Empty, prevType);
                        }
                        // The tab collapses when no selected, visible field of this master type
                        // remains; for address-mode params, selected MCU or MAC mode group fields
                        // keep it visible even while collapsed.
                        tabItem.Visibility = (!AddressModeParams.Exists(c=> c.Id == config.Id) && !FieldList.Any(c => c.MasterType.Equals(config.MasterType) && c.IsSelected && c.Visible == Visibility.Visible))
                            || (AddressModeParams.Exists(c => c.Id == config.Id) && !FieldList.Any(c => c.MasterType.Equals(config.MasterType) && c.IsSelected && (c.Visible == Visibility.Visible || (c.Id == MCU_GROUP_ID || c.Id == MAC_MODE_GROUP_ID) && c.Visible == Visibility.Collapsed)))
                            ? Visibility.Collapsed : Visibility.Visible;
                        // The tab is selected exactly when it stays visible.
                        tabItem.IsSelected = tabItem.Visibility == Visibility.Visible;
                        if (!tabItem.IsSelected)
                        {
                            // When the tab is hidden, the tab of the first selected visible field
                            // in FieldList is selected instead; if there is none, the selection is
                            // left unchanged.
                            if (FieldList.Exists(c => c.IsSelected && c.Visible == Visibility.Visible))
                            {
                                tabConfigParam.SelectedItem = GetTab(FieldList.First(c => c.IsSelected && c.Visible == Visibility.Visible).MasterType);
                            }
                        }
                    }
                }
                else
                {
                    // Without a panel for the master type nothing is added or removed; only a
                    // verbose message with the field name is logged.
                    mConfigurationPlugin.Result(EnumLogLevel.Verbose, String.Format(mResourceManager.GetString("ERRMSG_ADD_REMOVE_PARAM_FAIL"), config.Name), null, true);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the field name and not rethrown, so callers continue
                // with whatever part of the UI was already changed.
                mConfigurationPlugin.Result(EnumLogLevel.Verbose, String.Format(mResourceManager.GetString("ERRMSG_ADD_REMOVE_PARAM_FAIL"), config.Name), ex, true);
            }
        }

        #endregion
    }
}
