/*
 * Restores a loaded set of configuration parameters onto the screen and keeps dependent parameters
 * in step with the fields that control them. LoadConfigParam rebuilds the shared FieldList from
 * ConfigGeneralMethods.ConfigParamItems through UpdateConfigParamList. LoadSelectedConfigId then
 * walks the selected Ids, marks each field selected and sends it either down the address-mode path
 * or through AddRemoveOtherParams and AddParameterToScreen. FEEDBACK_TEL_LENGTH_ID,
 * TEL_TRANSMIT_RATE_ID, OSM_OPERATION_MESSAGE_ID, PROX_STOP_THRESHOLD_ID, and AUTO_RESYNC_START_ID
 * when AUTO_RESYNC_ID is also in the set, are not selected straight from the list; their
 * controlling field's value decides their visibility and selection. Lookups go by Id into
 * FieldList, and many use First, so a selected Id that is missing from FieldList throws
 * InvalidOperationException.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        /// <summary>
        /// Ids of config parameters, compared with ConfigFieldsItem.Id; each must equal the Id of
        /// the matching loaded item, or the lookups that use First throw.
        /// </summary>
        private const uint AUTO_RESYNC_START_ID = 1u;
        private const uint SDID22_CHANNEL_ID = 2u;
        private const uint AUTO_RESYNC_ID = 5u;
        private const uint SDID140_CHANNEL_ID = 9u;
        private const uint ADDRESS_MODE_ID = 18u;
        private const uint OPERATION_MODE_ID = 500u;
        private const uint RESYNC_TIMEOUT_ID = 527u;
        private const uint DRIVE_TYPE_ID = 705u;
        private const uint DISPLAY_OPERATION_MODE_ID = 709u;
        private const uint OSM_OPERATION_MESSAGE_ID = 710u;
        private const uint LCD_ELEC_STATUS_ID = 780u;
        private const uint LCD_ELECXL_STATUS_ID = 1000u;

        /// <summary>
        /// selectedIDs are the Ids to restore, and lstConfig is the list whose other address-mode
        /// selections get cleared. Notes is handled first and skipped in the loop. The LCD Elec and
        /// ElecXL checkbox states are set after the loop whatever the set holds.
        /// </summary>
        private void LoadSelectedConfigId(List<uint> selectedIDs, List<ConfigFieldsItem> lstConfig)
        {
            bool needToReload = false;
            ConfigFieldsItem cfg = null;

            if (selectedIDs.Contains(NOTES_ID))
            {
                cfg = FieldList.First(c => c.Id == NOTES_ID);
                cfg.IsSelected = true;
                // Add Notes parameter
                AddRemoveOtherParams(cfg, true);
            }

            foreach (var id in selectedIDs)
            {
                // When HoistValid is false the remaining Ids are not processed, but the LCD status
                // steps after the loop still run.
                if (!HoistValid)
                {
                    break;
                }
                cfg = FieldList.First(c => c.Id == id);

                // Notes was placed above, and SAC switch parameters are left out of this loop, so
                // neither is selected or placed here.
                if (cfg.Id != NOTES_ID &&
                    !ConfigGeneralMethods.SacSwitchParams.Exists(c => c.Id == id))
                {
                    // Workaround untill we separate TEL Feedback/Timeout tab, otherwise when we select
                    // any parameter from TEL Feedback/Timeout, so this parameter has been select too
                    if (id != FEEDBACK_TEL_LENGTH_ID
                        && id != PROX_STOP_THRESHOLD_ID
                        && id != TEL_TRANSMIT_RATE_ID
                        && id != OSM_OPERATION_MESSAGE_ID
                        && id != ADDRESS_MODE_ID
                        && (!selectedIDs.Contains(AUTO_RESYNC_ID) || id != AUTO_RESYNC_START_ID))
                    {
                        // Dependent Ids stay unselected here because their controlling field
                        // decides for them below. AUTO_RESYNC_START_ID is only left out when
                        // AUTO_RESYNC_ID is also in the set; on its own it is selected like any
                        // other field.
                        cfg.IsSelected = true;
                    }

                    if (cfg.Iteration && (cfg.IterativeValue != null && cfg.IterativeValue.Count > 0)
                        && !ConfigGeneralMethods.ConfigParamIterative.Keys.Contains(cfg.Id))
                    {
                        // Registers the field's iterative values once per Id; the Contains check
                        // keeps Add from being called a second time for the same Id.
                        ConfigGeneralMethods.ConfigParamIterative.Add(cfg.Id, cfg.IterativeValue);
                    }

                    LoadChildParameters(cfg, true);

                    // Address-mode fields take their own path: selected fields in lstConfig that
                    // are not in the set are cleared first, then this field is placed with a
                    // visibility worked out here.
                    if (ConfigGeneralMethods.AddressModeParams.Exists(a => a.Id == cfg.Id))
                    {
                        AddRemoveNonSelectedParam(lstConfig, selectedIDs, ref needToReload);

                        // We need to clean up Other field value
                        bool isOtherVisible = false;
                        if (cfg.Id != ADDRESS_MODE_ID
                            && cfg.Id != MCU_GROUP_ID
                            && cfg.Id != MAC_MODE_GROUP_ID
                            && cfg.Visible == Visibility.Collapsed)
                        {
                            // A hidden address field other than ADDRESS_MODE_ID and the two group
                            // fields is deselected, but it is still passed on with isOtherVisible
                            // true. ADDRESS_MODE_ID always gets true.
                            isOtherVisible = true;
                            cfg.IsSelected = false;
                        }
                        else
                        {
                            if (cfg.Id == ADDRESS_MODE_ID)
                            {
                                isOtherVisible = true;
                            }
                        }

                        // FCFS_RELEASE_TIMEOUT_ID is never placed directly; it is shown or hidden
                        // through FCFS_TIMED_RELEASE_ID further down.
                        if (cfg.Id != FCFS_RELEASE_TIMEOUT_ID)
                        {
                            if (cfg.Id == FCFS_TIMED_RELEASE_ID)
                            {
                                // Workaround to skip CFS Delayed for MM case
                                if ((FieldList.First(f => f.Id == FCFS_TIMED_RELEASE_ID)).Visible == Visibility.Collapsed)
                                {
                                    // The lookup above finds the same field object as cfg, so a
                                    // collapsed timed-release field is also disabled.
                                    cfg.Visible = Visibility.Collapsed;
                                    cfg.IsEnabled = false;
                                }

                                if (FieldList.Any(c => c.Id == FCFS_RELEASE_TIMEOUT_ID))
                                {
                                    ConfigFieldsItem fcfs = FieldList.First(c => c.Id == FCFS_RELEASE_TIMEOUT_ID);
                                    ConfigFieldsItem item = cfg;
                                    // The displayed option comes from the timeout text. Empty or
                                    // "0" gives OPTION_FCFS_OFF. Text equal to FCFS_OFF_TIMEOUT
                                    // gives OPTION_FCFS_FORCED. Any other value gives
                                    // OPTION_FCFS_DELAYED.
                                    item.Value = !string.IsNullOrEmpty(fcfs.Value) ? (fcfs.Value.Equals(0.ToString()) ?
                                        mResourceManager.GetString("OPTION_FCFS_OFF") : (fcfs.Value.Equals(FCFS_OFF_TIMEOUT.ToString()) ?
                                        mResourceManager.GetString("OPTION_FCFS_FORCED") : mResourceManager.GetString("OPTION_FCFS_DELAYED"))) : mResourceManager.GetString("OPTION_FCFS_OFF");
                                }
                            }

                            if (cfg.Id == MCU_GROUP_ID || cfg.Id == MAC_MODE_GROUP_ID)
                            {
                                // With needToAdd false, group fields only have their visibility
                                // synced with OPERATION_MODE_ID here; they reach the screen
                                // through AddParameterToScreen below, not through AddRemoveParam.
                                AddRemoveOtherParams(FieldList.Find(f => f.Id == cfg.Id), false);
                            }
                            else
                            {
                                AddRemoveParam(cfg, isOtherVisible, false);
                            }

                            if (cfg.Id == MCU_GROUP_ID || cfg.Id == MAC_MODE_GROUP_ID)
                            {
                                string operationMode = FieldList.First(c => c.Id == OPERATION_MODE_ID).Value;
                                if (!string.IsNullOrEmpty(operationMode))
                                {
                                    // Group fields are shown only when the operation mode text
                                    // does not start with the standard-mode option. First throws
                                    // if OPERATION_MODE_ID is not loaded.
                                    bool isMode = !operationMode.StartsWith(mResourceManager.GetString("OPTION_STANDARD_MODE"));
                                    AddParameterToScreen(cfg.Id, cfg.IsSelected, isMode);
                                }
                            }
                            //Workaround-Set visibility of fcfs branching -----------------------
                            // If FCFS Delayed is selected, show the FCFS Release Timeout parameter
                            // else Hide the FCFS Release Timeout parameter
                            else if ((cfg.Id == FCFS_TIMED_RELEASE_ID) && (!string.IsNullOrEmpty(cfg.Value)))
                            {
                                // The release timeout is shown only while the timed-release value
                                // equals the delayed option.
                                bool isOtherVisibleFcfs = cfg.Value.Equals(mResourceManager.GetString("OPTION_FCFS_DELAYED"));

                                AddParameterToScreen(FCFS_RELEASE_TIMEOUT_ID, cfg.IsSelected, isOtherVisibleFcfs);
                            }

                            // Runs for every address-mode field except FCFS_RELEASE_TIMEOUT_ID.
                            SetBsacTmac(cfg.Id);
                        }
                    }
                    else
                    {
                        // Non-address fields: the dependent Ids are skipped here because each one
                        // is placed when its controlling field is met below.
                        if (id != FEEDBACK_TEL_LENGTH_ID
                            && id != PROX_STOP_THRESHOLD_ID
                            && (!selectedIDs.Contains(AUTO_RESYNC_ID) || id != AUTO_RESYNC_START_ID))
                        {
                            if (id != TEL_TRANSMIT_RATE_ID
                                && id != OSM_OPERATION_MESSAGE_ID)
                            {
                                if (cfg.Id == AUTO_RESYNC_ID && string.IsNullOrEmpty(cfg.Value))
                                {
                                    // An empty AUTO_RESYNC_ID value is given the text "true"
                                    // before the field is placed.
                                    cfg.Value = "true";
                                }

                                AddRemoveOtherParams(cfg, true);

                                //Workaround-Set visibility of telfeedbacklen param -----------------------
                                if (cfg.Id == OPERATION_MODE_ID && !string.IsNullOrEmpty(cfg.Value))
                                {
                                    // The feedback length is shown only while the operation mode
                                    // is itself visible and not a standard mode. It is re-synced
                                    // through AddRemoveOtherParams first, so it collapses together
                                    // with a hidden operation mode.
                                    bool isOtherVisible = cfg.Visible == Visibility.Visible
                                        && !cfg.Value.StartsWith(mResourceManager.GetString("OPTION_STANDARD_MODE"));

                                    AddRemoveOtherParams(FieldList.Find(f => f.Id == FEEDBACK_TEL_LENGTH_ID), false);
                                    AddParameterToScreen(FEEDBACK_TEL_LENGTH_ID, cfg.IsSelected, isOtherVisible);

                                    if (cfg.Visible == Visibility.Collapsed && !cfg.Value.StartsWith(mResourceManager.GetString("OPTION_STANDARD_MODE")))
                                    {
                                        // A hidden operation mode in a non-standard mode still
                                        // leaves its dependent selected, so the dependent stays in
                                        // the selection even though it is not shown.
                                        FieldList.Find(f => f.Id == FEEDBACK_TEL_LENGTH_ID).IsSelected = true;
                                    }
                                }
                                //Workaround-Set visibility of Tel Transmit Rate param -----------------------
                                else if (cfg.Id == DISPLAY_OPERATION_MODE_ID && !string.IsNullOrEmpty(cfg.Value))
                                {
                                    // OSM_OPERATION_MESSAGE_ID and TEL_TRANSMIT_RATE_ID both
                                    // follow the display operation mode. They are shown only for
                                    // the controller-mode option, with the same hidden-parent
                                    // selection rule as above.
                                    bool isOtherVisible = cfg.Visible == Visibility.Visible
                                        && cfg.Value.Equals(mResourceManager.GetString("OPTION_CONTROLLER_MODE"));

                                    AddRemoveOtherParams(FieldList.Find(f => f.Id == OSM_OPERATION_MESSAGE_ID), false);
                                    AddParameterToScreen(OSM_OPERATION_MESSAGE_ID, cfg.IsSelected, isOtherVisible);

                                    if (cfg.Visible == Visibility.Collapsed && cfg.Value.Equals(mResourceManager.GetString("OPTION_CONTROLLER_MODE")))
                                    {
                                        FieldList.Find(f => f.Id == OSM_OPERATION_MESSAGE_ID).IsSelected = true;
                                    }

                                    AddRemoveOtherParams(FieldList.Find(f => f.Id == TEL_TRANSMIT_RATE_ID), false);
                                    AddParameterToScreen(TEL_TRANSMIT_RATE_ID, cfg.IsSelected, isOtherVisible);

                                    if (cfg.Visible == Visibility.Collapsed && cfg.Value.Equals(mResourceManager.GetString("OPTION_CONTROLLER_MODE")))
                                    {
                                        FieldList.Find(f => f.Id == TEL_TRANSMIT_RATE_ID).IsSelected = true;
                                    }
                                }
                                else
                                // Workaround-Set visibility of Proximity Stop Threshold param -----------------------
                                if ((GeneralMethods.IsSubDeviceIncludeMcuCanopen() || GeneralMethods.IsSubDeviceIncludeMcuJ1939()) && 
                                    cfg.Id == SAFE_D_ID && !string.IsNullOrEmpty(cfg.Value))
                                {
                                    // Only applies when one of the two sub-device checks holds.
                                    // The threshold is shown when SAFE_D_ID is visible and set to
                                    // the proximity stop option.
                                    bool isOtherVisible = cfg.Visible == Visibility.Visible &&
                                        cfg.Value.Equals(mResourceManager.GetString("OPTION_PROXIMITY_STOP"));

                                    AddRemoveOtherParams(FieldList.Find(f => f.Id == PROX_STOP_THRESHOLD_ID), false);
                                    AddParameterToScreen(PROX_STOP_THRESHOLD_ID, cfg.IsSelected, isOtherVisible);
                                    if (cfg.Visible == Visibility.Collapsed && cfg.Value.Equals(mResourceManager.GetString("OPTION_PROXIMITY_STOP")))
                                    {
                                        FieldList.Find(f => f.Id == PROX_STOP_THRESHOLD_ID).IsSelected = true;
                                    }
                                }
                                else
                                // Workaround for CBMCU only - set visibility of Autoresync param -----------------------
                                if ((GeneralMethods.IsDeviceCbmcu() || GeneralMethods.IsDeviceXbmcu()) && 
                                    cfg.Id == AUTO_RESYNC_ID && !string.IsNullOrEmpty(cfg.Value))
                                {
                                    // Unlike the other dependents, this visibility does not check
                                    // whether AUTO_RESYNC_ID itself is visible; it compares the
                                    // lower-cased value with BOOL_TRUE_VALUE.
                                    bool isOtherVisible = cfg.Value.ToLower().Equals(BOOL_TRUE_VALUE);

                                    AddRemoveOtherParams(FieldList.Find(f => f.Id == AUTO_RESYNC_START_ID), false);
                                    AddParameterToScreen(AUTO_RESYNC_START_ID, cfg.IsSelected, isOtherVisible);
                                    if (cfg.Visible == Visibility.Collapsed && cfg.Value.ToLower().Equals(BOOL_TRUE_VALUE))
                                    {
                                        FieldList.Find(f => f.Id == AUTO_RESYNC_START_ID).IsSelected = true;
                                    }
                                }
                                else
                                // Check is parameter an LCD status parameter, if yes change value of Checkbox Visibility parameters
                                if (ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id == cfg.Id) && cfg.Id != LCD_ELECXL_STATUS_ID
                                    && !string.IsNullOrEmpty(cfg.Value) && cfg.Value.Equals(BOOL_TRUE_VALUE, StringComparison.OrdinalIgnoreCase))
                                {
                                    // In case LCD visibility setting had been changed, update the status parameters visibility
                                    SetLCDStatusComponent(null, true, cfg.Id, true);
                                }
                            }
                        }
                    }
                }
            }


            // Set Checkbox Visibility for LCD Elec parameter
            bool select = false;
            // LCD Elec visibility is set even when its Id is not in the set, in which case false
            // is passed. bool.Parse accepts only "true" or "false" in any case and throws
            // FormatException on other text.
            if (selectedIDs.Contains(LCD_ELEC_STATUS_ID))
            {
                string val = FieldList.First(f => f.Id == LCD_ELEC_STATUS_ID).Value;
                select = !string.IsNullOrEmpty(val) && bool.Parse(val);
            }
            SetLCDStatusComponent(null, select, LCD_ELEC_STATUS_ID, true);

            // Set Checkbox Visibility for LCD ElecXL parameter
            if (selectedIDs.Contains(LCD_ELECXL_STATUS_ID))
            {
                // Same rule for the ElecXL status, which the LCD branch inside the loop skips.
                string val = FieldList.First(f => f.Id == LCD_ELECXL_STATUS_ID).Value;
                select = !string.IsNullOrEmpty(val) && bool.Parse(val);
            }
            SetLCDStatusComponent(null, select, LCD_ELECXL_STATUS_ID, true);
        }

        /// <summary>
        /// Brings one field in step with the field that controls it and, when needToAdd is true,
        /// places it with AddRemoveParam. A field whose controller is collapsed is itself collapsed
        /// and disabled, but this method never makes a field visible again.
        /// </summary>
        private void AddRemoveOtherParams(ConfigFieldsItem cfg, bool needToAdd)
        {
            // Workaround for SDID 22 and SDID 140 cases
            if ((cfg.Id == SDID22_CHANNEL_ID || cfg.Id == SDID140_CHANNEL_ID)
                && FieldList.Find(f => f.Id == COUNTRY_ID).IsSelected != cfg.IsSelected)
            {
                // When the channel field's selection differs from COUNTRY_ID, channel data is
                // placed from the field's original state while the field is briefly flipped, then
                // the state is restored. An SDID22 field that is disabled is not flipped.
                // COUNTRY_ID must be in FieldList, since Find returns null otherwise.
                bool IsSelected = cfg.IsSelected;
                // Workaround to select only enabled checkboxes
                if ((cfg.Id == SDID22_CHANNEL_ID && cfg.IsEnabled) || cfg.Id != SDID22_CHANNEL_ID)
                {
                    cfg.IsSelected = !IsSelected;
                }
                AddChannelDataOnScreen(IsSelected);

                // We need to cover 2 cases - for SDID 22 and SDID 140
                cfg.IsSelected = IsSelected;
            }
            else
            if (cfg.Id == COUNTRY_ID ||
                cfg.Id == EDITION_ID ||
                cfg.Id == RANGE_ID ||
                cfg.Id == CHANNEL_ID)
            {
                // These four fields are always left deselected and are never added through this
                // method.
                cfg.IsSelected = false;
                return;
            }
            else
            if ((GeneralMethods.IsSubDeviceIncludeMcuCanopen() || GeneralMethods.IsSubDeviceIncludeMcuJ1939())
                    && cfg.Id == PROX_STOP_THRESHOLD_ID)
            {
                // Workaround to see Prox Stop parameter depends on selected SafeD.
                if (FieldList.First(f => f.Id == SAFE_D_ID).Visible == Visibility.Collapsed)
                {
                    // Follows SAFE_D_ID: a collapsed controller collapses and disables the
                    // threshold, while a visible one leaves it as it is.
                    cfg.Visible = Visibility.Collapsed;
                    cfg.IsEnabled = false;
                }
            }
            else
            if ((GeneralMethods.IsDeviceCbmcu() || GeneralMethods.IsDeviceXbmcu()) && cfg.Id == AUTO_RESYNC_START_ID)
            {
                // Workaround to see AutoRESYNC Start parameter depends on selected AutoRESYNC
                if (FieldList.First(f => f.Id == AUTO_RESYNC_ID).Visible == Visibility.Collapsed)
                {
                    // Same rule with AUTO_RESYNC_ID as the controller, only on the two device
                    // types checked above.
                    cfg.Visible = Visibility.Collapsed;
                    cfg.IsEnabled = false;
                }
            }
            else
            if (cfg.Id == TEL_TRANSMIT_RATE_ID || cfg.Id == OSM_OPERATION_MESSAGE_ID)
            {
                // Workaround to see Telemetry Transmit Rate parameter depends on selected Display OM.
                if (FieldList.First(f => f.Id == DISPLAY_OPERATION_MODE_ID).Visible == Visibility.Collapsed)
                {
                    cfg.Visible = Visibility.Collapsed;
                    cfg.IsEnabled = false;
                }
            }
            else
            if (cfg.Id == FEEDBACK_TEL_LENGTH_ID)
            {
                // Workaround to see FeedBack Tel Length parameter depends on selected Operation Mode.
                if (FieldList.First(f => f.Id == OPERATION_MODE_ID).Visible == Visibility.Collapsed)
                {
                    cfg.Visible = Visibility.Collapsed;
                    cfg.IsEnabled = false;
                }
            }
            else if (cfg.Id == MCU_GROUP_ID)
            {
                if (FieldList.First(f => f.Id == OPERATION_MODE_ID).Visible == Visibility.Collapsed)
                {
                    // The MCU and MAC group fields also follow OPERATION_MODE_ID, like the
                    // feedback length above.
                    cfg.Visible = Visibility.Collapsed;
                    cfg.IsEnabled = false;
                }
            }
            else if (cfg.Id == MAC_MODE_GROUP_ID)
            {
                if (FieldList.First(f => f.Id == OPERATION_MODE_ID).Visible == Visibility.Collapsed)
                {
                    cfg.Visible = Visibility.Collapsed;
                    cfg.IsEnabled = false;
                }
            }
            else if (cfg.Id == ELEC_SW_SELECTION_ID)
            {
                // Workaround to see Elec Sw Selection parameter depends on selected drive type.
                if (FieldList.First(f => f.Id == DRIVE_TYPE_ID).Visible == Visibility.Collapsed)
                {
                    cfg.Visible = Visibility.Collapsed;
                    cfg.IsEnabled = false;
                }
            }
            else if (cfg.Id == START_RESYNC_ID && GeneralMethods.IsSubDeviceIncludeOCU())
            {
                // START_RESYNC_ID is controlled by RESYNC_TIMEOUT_ID when isOldStartResync is set
                // and by STARTUP_AUTO_RESYNC_ID otherwise. It is deselected while its controller
                // is unselected.
                if (isOldStartResync && (!FieldList.First(x => x.Id == RESYNC_TIMEOUT_ID).IsSelected && cfg.IsSelected) ||
                    (!isOldStartResync && (!FieldList.First(x => x.Id == STARTUP_AUTO_RESYNC_ID).IsSelected && cfg.IsSelected)))
                {
                    cfg.IsSelected = false;
                }
                // Returning skips the add step, so START_RESYNC_ID reaches the screen only through
                // its controller in the block below.
                return;
            }

            if (needToAdd)
            {
                AddRemoveParam(cfg, false, false);
            }

            // Runs whether or not needToAdd is set: START_RESYNC_ID copies the controller's
            // selection and is placed when selected. FirstOrDefault returns null when
            // START_RESYNC_ID is not loaded, and the next line then throws.
            if (isOldStartResync && cfg.Id == RESYNC_TIMEOUT_ID 
                || (!isOldStartResync && cfg.Id == STARTUP_AUTO_RESYNC_ID))
            {
                var startResync = FieldList.FirstOrDefault(x => x.Id == START_RESYNC_ID);
                startResync.IsSelected = cfg.IsSelected;
                if (startResync.IsSelected)
                {
                    AddRemoveParam(startResync, false, false);
                }
            }
        }

        /// <summary>
        /// Fills the field list with the loaded config parameters offered for the current device
        /// type (IncludeConfig); with merge the values already on screen are kept. The fields take
        /// the selected device type, which a saved file must carry to load again.
        /// </summary>
        private bool UpdateConfigParamList(bool merge)
        {
            // An empty source leaves FieldList unchanged and reports false.
            if (ConfigGeneralMethods.ConfigParamItems.Count == 0)
                return false;
            foreach (var item in ConfigGeneralMethods.ConfigParamItems)
            {
                // _fieldList is read through ?. so that a first load with no list yet simply
                // merges nothing.
                var old = merge ? _fieldList?.FirstOrDefault(c => c.Id == item.Id) : null;
                if (old != null && old != item)
                {
                    // Value and selection are carried over only when the on-screen entry with this
                    // Id is not the item itself.
                    item.Value = old.Value;
                    item.IsSelected = old.IsSelected;
                }
                // Every source item is enabled, including ones that IncludeConfig filters out
                // below.
                item.IsEnabled = true;
                // A device type of NONE keeps each item's own type; otherwise every item takes the
                // current type.
                item.DeviceType = GeneralMethods.DeviceType == ConfigDeviceType.NONE ? item.DeviceType : GeneralMethods.DeviceType;
            }
            // The new list holds the same item objects as ConfigParamItems, filtered by
            // IncludeConfig, so later changes to a field also change the source item.
            FieldList = new List<ConfigFieldsItem>(ConfigGeneralMethods.ConfigParamItems.Where(IncludeConfig));
            return true;
        }

        /// <summary>
        /// Deselects the address fields the loaded set does not hold and removes them from screen.
        /// </summary>
        private void AddRemoveNonSelectedParam(List<ConfigFieldsItem> lstConfig, List<uint> selectedIDs, ref bool needToReload)
        {
            // Only entries that are selected and missing from the set are touched.
            foreach (var item in lstConfig.Where(c => c.IsSelected && !selectedIDs.Contains(c.Id)))
            {
                item.IsSelected = false;
                AddRemoveParam(item);
                // needToReload tells the caller that at least one field was removed.
                needToReload = true;
            }
        }

        /// <summary>
        /// Wraps UpdateConfigParamList: returns true when fields were loaded, and false when there
        /// was nothing to load or loading threw.
        /// </summary>
        private bool LoadConfigParam(bool merge)
        {
            try
            {
                if (!UpdateConfigParamList(merge))
                {
                    // With no source items the list keeps its previous fields, and all of them are
                    // disabled.
                    FieldList.ForEach(c => { c.IsEnabled = false; });
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is reported through the plugin's Result at error level with the
                // localized load-failure message, instead of propagating.
                mConfigurationPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERRMSG_LOAD_CONFIG_FAIL"), ex);
                return false;
            }
        }
    }
}
