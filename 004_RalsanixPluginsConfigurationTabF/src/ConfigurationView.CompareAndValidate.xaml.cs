/*
 * Checks and compares the configuration sets held in ConfigGeneralMethods against the fields on
 * screen, and validates the tabs, address bits, telegram strings and radio frequency before
 * configs are written to a device. The shared static dictionaries ConfigParamSet,
 * ConfigParamSetParent and ConfigParamChildSequence are read by most methods here.
 * ConfigParamSetParent is also edited in place by RemovePrevLink. Failures are reported through
 * mConfigurationPlugin.Result or the flags flgWrite and isValid, not through exceptions. Loading,
 * zoom and the country, edition and range combo boxes are handled here too. These rebuild lists
 * and tabs in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
using ObjectsComparer;
using Ralsanix.Interfaces;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : ITabItemFeature
    {
        // Return true if the stored config matches the current field list
        private bool CompareConfig(string config)
        {
            // Any exception from the lookup or comparison is logged, and the method then returns
            // false, as if the configs differ.
            try
            {
                if (ConfigGeneralMethods.ConfigParamSet.ContainsKey(config))
                {
                    List<ConfigFieldsItem> fields = ConfigGeneralMethods.ConfigParamSet[config];

                    // A count mismatch is treated as a difference without comparing items, so a
                    // missing or extra field always yields false.
                    if (fields.Count == this.FieldList.Count)
                    {
                        return GetConfigComparisonResult(fields);
                    }
                }
            }
            catch (Exception ex)
            {
                mConfigurationPlugin.Result(EnumLogLevel.Error, string.Empty, ex, false);
            }

            return false;
        }

        private bool VerifyFirmwareType()
        {
            string fwTypeStr = string.Empty;
            StringBuilder configNumber = new StringBuilder();
            MessageBoxResult boxResult = MessageBoxResult.Yes;

            // Keys are expected in the form "prefix_number"; int.Parse on the part after the first
            // underscore throws if it is missing or not numeric.
            foreach (KeyValuePair<string, List<ConfigFieldsItem>> fields in ConfigGeneralMethods.ConfigParamSet)
            {
                int configNo = int.Parse(fields.Key.Split('_')[1]);
                List<ConfigFieldsItem> configFieldsItems =
                    fields.Value
                        .OrderBy(c => c.Id)
                        .ToList();

                // A config set to 2.4 GHz is checked against the sub-GHz radio codes, and vice
                // versa; fwTypeStr keeps the type from the last config that had a frequency value.
                if (configFieldsItems.Exists(f => f.Id == (uint)ConfigState2011.RfFrequency)
                    && configFieldsItems.First(f => f.Id == (uint)ConfigState2011.RfFrequency).Value != null
                        && configFieldsItems.First(f => f.Id == (uint)ConfigState2011.RfFrequency).Value.ToString().Equals(TWO_POINT_FOUR_GHZ))
                {
                    fwTypeStr = mResourceManager.GetString("FW_TYPE_SUBGHZ");
                    configNumber.Append(GetConfigIdFor2Point4Ghz(configNo));
                }
                else if (configFieldsItems.Exists(f => f.Id == (uint)ConfigState2011.RfFrequency)
                    && configFieldsItems.First(f => f.Id == (uint)ConfigState2011.RfFrequency).Value != null
                    && !configFieldsItems.First(f => f.Id == (uint)ConfigState2011.RfFrequency).Value.ToString().Equals(TWO_POINT_FOUR_GHZ))
                {
                    fwTypeStr = mResourceManager.GetString("FW_TYPE_24GHZ");
                    configNumber.Append(GetConfigIdForSubGhz(configNo));
                }
            }

            // Each appended id ends with ", ", so the last two characters are trimmed for the
            // message; for example configs 1 and 3 give "1, 3, " and show as "1, 3".
            if (!string.IsNullOrEmpty(configNumber.ToString()))
            {
                boxResult = RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                                                   string.Format(
                                                       mResourceManager.GetString("MSG_FW_F1_INCOMPATIBLE"),
                                                       fwTypeStr,
                                                       configNumber.ToString()
                                                            .Substring(0, configNumber.Length - 2)),
                                                   MessageBoxButton.YesNo, Ralsanix.Common.Infrastructure.MessageBoxImage.Question);
            }

            // True when no config conflicts with the radio, or when the user answers Yes to go on
            // anyway.
            return boxResult == MessageBoxResult.Yes;
        }

        // Return true if validations are successful
        private bool ValidateUI()
        {
            // Tabs are checked in display order, and the first failing tab is selected so the user
            // lands on the problem.
            foreach (TabItem tbi in this.tabConfigParam.Items)
            {
                if (!Validate(tbi))
                {
                    tbi.IsSelected = true;
                    return false;
                }

                if (tbi.Header.Equals(mResourceManager.GetString("CFG_A_B_TIME")))
                {
                    // For the A/B time tab, an even number of entries in the first value set of
                    // the AddressBitsAB child sequence is rejected.
                    if (ConfigGeneralMethods.ConfigParamChildSequence.Count > 0
                    && ConfigGeneralMethods.ConfigParamChildSequence.ContainsKey((uint)ConfigParam.AddressBitsAB)
                    && ConfigGeneralMethods.ConfigParamChildSequence[(uint)ConfigParam.AddressBitsAB].Values.ElementAt(0).Values.Count % 2 == 0)
                    {
                        mConfigurationPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERRMSG_A_B_TIME"), null, true);
                        tbi.IsSelected = true;
                        return false;
                    }
                }
            }

            // telegramValidationFailed is set elsewhere; when true it stops validation before the
            // address bit and interlock checks run.
            if (telegramValidationFailed)
                return false;

            // Short-circuit: VerifyInterlockConfig runs only if VerifyAddressBits passes.
            return VerifyAddressBits() && VerifyInterlockConfig();
        }

        private void PushFeatureEnableDisable()
        {
            McuVisible = McuPushAllow();
        }

        // Call this function to set device type
        private void SetDeviceType(ConfigDeviceType cdType, ConfigDeviceType prevType)
        {
            // NONE means no device type is chosen, so nothing is changed or reloaded.
            if (cdType != ConfigDeviceType.NONE)
            {
                GeneralMethods.SetDeviceType(cdType);

                // Config sets of the previous type are cleaned only when there was a real previous
                // type.
                if (prevType != ConfigDeviceType.NONE)
                {
                    CleanConfigSets(prevType);
                }

                loadBase = true;
                // Reloads the base control with null sender and args after loadBase is set.
                BaseUserControl_Loaded(null, null);
                // The master checkbox is checked when every visible field is either selected or
                // unselected but disabled; for example 5 visible fields with 3 selected and 2
                // disabled gives 5 == 5, so it is checked.
                fieldMainCheckBox.IsChecked = this.FieldList != null
                    && this.FieldList.Count(c =>
                                   (c.IsSelected
                                    && c.Visible == System.Windows.Visibility.Visible)
                                   || (!c.IsSelected
                                    && c.IsEnabled == false
                                    && c.Visible == System.Windows.Visibility.Visible)) ==
                        this.FieldList.Count(c => c.Visible == System.Windows.Visibility.Visible);
            }
        }

        /// <summary>
        /// Returns "configNo, " when the current device's radio is a sub-GHz part, meaning a 2.4
        /// GHz config does not match it; otherwise returns an empty string.
        /// </summary>
        private string GetConfigIdFor2Point4Ghz(int configNo)
        {
            switch (GeneralMethods.DeviceType)
            {
                case ConfigDeviceType.ESPMCU:
                case ConfigDeviceType.CBMCU:
                case ConfigDeviceType.ESPOCU:
                case ConfigDeviceType.CSMCU:
                case ConfigDeviceType.OCU_15W:
                case ConfigDeviceType.MCU_15W:
                    // The radio code is the four characters from index 10 of RadioPartNo, so the
                    // part number must be at least 14 characters long or Substring throws.
                    if (GeneralMethods.CurrentDeviceInfo != null
                        && GeneralMethods.CurrentDeviceInfo.RadioPartNo.Substring(10, 4).Equals(ESP_OCU_SUBGHZ_RADIO))
                        return configNo + ", ";
                    break;
                case ConfigDeviceType.OCU:
                case ConfigDeviceType.MCU:
                    if (GeneralMethods.CurrentDeviceInfo != null
                   && GeneralMethods.CurrentDeviceInfo.RadioPartNo.Substring(10, 4).Equals(OCU_MCU_SUBGHZ_RADIO))
                        return configNo + ", ";
                    break;
                default:
                    break;
            }

            // Other device types, or no device info, add nothing to the incompatible list.
            return String.Empty;
        }

        /// <summary>
        /// Mirror of GetConfigIdFor2Point4Ghz: returns "configNo, " when a sub-GHz config is paired
        /// with a 2.4 GHz radio.
        /// </summary>
        private string GetConfigIdForSubGhz(int configNo)
        {
            switch (GeneralMethods.DeviceType)
            {
                case ConfigDeviceType.ESPMCU:
                case ConfigDeviceType.ESPOCU:
                case ConfigDeviceType.OCU_15W:
                case ConfigDeviceType.MCU_15W:
                    if (GeneralMethods.CurrentDeviceInfo != null
                        && GeneralMethods.CurrentDeviceInfo.RadioPartNo.Substring(10, 4).Equals(ESP_OCU_2_4_GHZ_RADIO))
                        return configNo + ", ";
                    break;
                case ConfigDeviceType.OCU:
                case ConfigDeviceType.MCU:
                    if (GeneralMethods.CurrentDeviceInfo != null
                        && GeneralMethods.CurrentDeviceInfo.RadioPartNo.Substring(10, 4).Equals(OCU_MCU_2_4_GHZ_RADIO))
                        return configNo + ", ";
                    break;
                // CBMCU and CSMCU accept either of two 2.4 GHz radio codes.
                case ConfigDeviceType.CBMCU:
                case ConfigDeviceType.CSMCU:
                    if (GeneralMethods.CurrentDeviceInfo != null
                        && (GeneralMethods.CurrentDeviceInfo.RadioPartNo.Substring(10, 4).Equals(ESP_OCU_2_4_GHZ_RADIO)
                        || GeneralMethods.CurrentDeviceInfo.RadioPartNo.Substring(10, 4).Equals(CBMCU_2_4_GHZ_RADIO)))
                        return configNo + ", ";
                    break;
                default:
                    break;
            }

            return String.Empty;
        }

        /// <summary>
        /// Removes child from the child list of every parent except the given one, so a child stays
        /// linked only under that parent.
        /// </summary>
        private void RemovePrevLink(string parent, string child)
        {
            // Both loops run backwards so that RemoveAt does not shift entries that have not been
            // visited yet.
            for (int omIndex = ConfigGeneralMethods.ConfigParamSetParent.Count - 1; omIndex >= 0; omIndex--)
            {
                // For a parent check, skip if current parent is main
                if (!ConfigGeneralMethods.ConfigParamSetParent.ElementAt(omIndex).Key.Equals(parent))
                {
                    List<string> lst = ConfigGeneralMethods.ConfigParamSetParent.ElementAt(omIndex).Value;
                    for (int smIndex = lst.Count - 1; smIndex >= 0; smIndex--)
                    {
                        if (child.Equals(lst[smIndex]))
                            ConfigGeneralMethods.ConfigParamSetParent.ElementAt(omIndex).Value.RemoveAt(smIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Compares the on-screen fields with a stored set in both directions, using the
        /// ObjectsComparer Comparer, and returns false on the first field that differs.
        /// </summary>
        private bool GetConfigComparisonResult(List<ConfigFieldsItem> fields)
        {
            Comparer comparer = new Comparer();

            foreach (ConfigFieldsItem cfg in this.FieldList)
            {
                ConfigFieldsItem newConfigItem = this.FieldList.First(c => c == cfg);
                // Before comparing, the value of each on-screen field is rebuilt from its current
                // selection, so calling this method updates FieldList values as a side effect.
                cfg.Value = GetConfigValue(cfg, cfg.IsSelected, ref newConfigItem);

                if (!comparer.Compare(cfg, fields.Find(f => f.Id == cfg.Id)))
                    return false;
            }

            // The second pass covers stored fields whose Id has no match on screen; Find then
            // returns null and the comparison fails.
            foreach (ConfigFieldsItem cfg in fields)
            {
                if (!comparer.Compare(cfg, this.FieldList.Find(f => f.Id == cfg.Id)))
                    return false;
            }

            return true;
        }

        #region Zoom

        /// <summary>
        /// Steps the scale by 0.05 toward the range 0.5 to 1.5, for example 1.0 to 1.05 when
        /// zooming in, and stores the target in the static ZoomConfig.
        /// </summary>
        private static void ZoomProcess(bool zoom, ScaleTransform scaler)
        {
            // Both axes share one 600 ms animation, so the content scales uniformly.
            DoubleAnimation da = new DoubleAnimation
                                     {
                                         Duration = new Duration(TimeSpan.FromMilliseconds(600))
                                     };

            if (zoom)
            {
                // The limit is checked before the step is added, so no step is taken once ScaleX
                // reaches 1.5.
                if (scaler.ScaleX < 1.5)
                {
                    ZoomConfig = scaler.ScaleX + 0.05;
                    da.To = ZoomConfig;
                    scaler.BeginAnimation(ScaleTransform.ScaleXProperty, da);
                    scaler.BeginAnimation(ScaleTransform.ScaleYProperty, da);
                }
            }
            else
            {
                if (scaler.ScaleX > 0.5)
                {
                    ZoomConfig = scaler.ScaleX - 0.05;

                    // Don't perform animation when zoom when program loads
                    if (ConfigGeneralMethods.initialLoad == true)
                    {
                        scaler.ScaleX = ZoomConfig;
                        scaler.ScaleY = ZoomConfig;

                        return;
                    }

                    // Animate content by apply stepsize
                    da.To = ZoomConfig;
                    scaler.BeginAnimation(ScaleTransform.ScaleXProperty, da);
                    scaler.BeginAnimation(ScaleTransform.ScaleYProperty, da);
                }
            }
        }

        #endregion Zoom

        #region Private Functions

        /// <summary>
        /// Loads one config XML element, then rebuilds all tabs and fields from it. loadSuccess,
        /// loadDeviceType and configDeviceType report the outcome to the caller.
        /// </summary>
        private void LoadConfigOnScreen(
            System.Xml.XmlElement xElmnt,
            ref bool loadSuccess,
            ref bool loadDeviceType,
            ref ConfigDeviceType configDeviceType)
        {
            // Store configuration xml chunk into configurationParams stack for each configs
            if (ConfigGeneralMethods.LoadEachConfigXML(xElmnt, true, out loadDeviceType, out configDeviceType))
            {
                // Loading and displaying configuration tabs on the screen
                // Clean all tabs and stack before load configs
                if (CleanConfig(ConfigDeviceType.NONE)
                    && LoadConfigParam(false)
                    && AddTabItems())
                {
                    // Check beginning of configuration value against force reading.
                    foreach (ConfigFieldsItem lst in FieldList)
                    {
                        // Iterative fields are preselected when they have iteration values, and
                        // other fields when they have a value. The speed feedback field is never
                        // preselected here.
                        lst.IsSelected = lst.Iteration ? (lst.IterativeValue != null && lst.IterativeValue.Count != 0) :
                            (lst.Id != SPEED_FEEDBACK_ID && !String.IsNullOrEmpty(lst.Value));
                    }

                    // Load configs from database to stack (load only selected config from DB)
                    loadSuccess = LoadSavedConfigSet(true, true);
                    // read is set whether or not the saved sets loaded; a save is triggered only
                    // after a successful load.
                    read = true;

                    if (loadSuccess)
                    {
                        BtnSave_Click(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Clears flgWrite when any licensed configuration feature has a matching field that is
        /// licensed but unselected and allowed for this device; it never sets flgWrite to true.
        /// </summary>
        private void CheckForWriteConfig()
        {
            // MAC association counts as supported when no device is connected, the device is the
            // latest, or supportMac_Association is set.
            bool macAssociation_Support = mDevice == null
                                          || ConfigGeneralMethods.IsDeviceLatest()
                                          || supportMac_Association;

            // First throws if the license list has no entry named by CONFIGURATION_FEATURE_NAME.
            foreach (KeyValuePair<string, bool> licFeatures in
                            GeneralMethods.LicenseFeaturesList.First(
                                f => f.Key.Equals(mResourceManager.GetString("CONFIGURATION_FEATURE_NAME"))).Value)
            {
                // A feature found in the Bsac or Tmac parameter lists counts only for its GetTmac
                // or SpeedFeedbackSruModeControl entry. Among selected fields of that name, none
                // may be visible or be the notes, RF channel or RF country field. At least one
                // field of that name must not be a MAC-mode entry, or MAC association must be
                // supported.
                if ((ConfigGeneralMethods.BsacParams.Exists(cf => cf.Name.Equals(licFeatures.Key)
                                                              && cf.Id == (uint)BsacConfigParam.GetTmac)
                     || !ConfigGeneralMethods.BsacParams.Exists(cf => cf.Name.Equals(licFeatures.Key)))
                && (ConfigGeneralMethods.TmacParams.Exists(cf => cf.Name.Equals(licFeatures.Key)
                                                                    && cf.Id == (uint)TmacConfigParam.SpeedFeedbackSruModeControl)
                    || !ConfigGeneralMethods.TmacParams.Exists(cf => cf.Name.Equals(licFeatures.Key)))
                && (licFeatures.Value && _fieldList.Exists(c => c.Name.Equals(licFeatures.Key))
                                       && !_fieldList.Any(c => c.Name.Equals(licFeatures.Key) && c.IsSelected
                                                             && ((c.Id == NOTES_ID || c.Id == (uint)ConfigState2011.RfChannel
                                                                 || c.Id == (uint)ConfigState2011.RfCountry)
                                                                 || c.Visible == System.Windows.Visibility.Visible))
                                       && _fieldList.Any(c => c.Name.Equals(licFeatures.Key) && (c.Id != MAC_MODE_ID && c.Id != MA_MODE_ID
                                                                && c.Id != (uint)BsacConfigParam.GetTmac && c.Id != (uint)TmacConfigParam.SpeedFeedbackSruModeControl)
                                                                || ((c.Id == MAC_MODE_ID || c.Id == MA_MODE_ID
                                                                    || c.Id == (uint)BsacConfigParam.GetTmac || c.Id == (uint)TmacConfigParam.SpeedFeedbackSruModeControl) && macAssociation_Support))))
                {
                    flgWrite = false;
                }
            }
        }

        /// <summary>
        /// Records the clicked bit in parentChild: 1 when it is checked, 0 when unchecked. Any
        /// other bit becomes the parent when checked, or the child when unchecked.
        /// </summary>
        private void GetParentChild(bool isChecked, int clickBit, int counter, ref int parent, ref int child, ref int parentChild)
        {
            if (isChecked)
            {
                if (clickBit != counter)
                    parent = counter;
                else parentChild = 1;
            }
            else
            {
                if (clickBit != counter)
                    child = counter;
                else parentChild = 0;
            }
        }

        // This function checks status of parent (checkbox) address bit and sets parent to the clicked bit
        private void UpdateCheckBoxAndParent(CheckBox ck, int clickBit, ref int parent)
        {
            // A null IsChecked counts as unchecked: it is set to false and parent to 0.
            if (ck.IsChecked == true)
            {
                ck.IsChecked = true;
                parent = clickBit;
            }
            else
            {
                ck.IsChecked = false;
                parent = 0;
            }
        }

        /// <summary>
        /// Adds the Clone() results of the items rather than the originals. A null list is stored
        /// as a null entry, an empty list is skipped, and Add throws if the key already exists.
        /// </summary>
        private void FillAddressParams(KeyValuePair<uint, List<ConfigFieldsItem>> lst, ref Dictionary<uint, List<ConfigFieldsItem>> existsubChild)
        {
            List<ConfigFieldsItem> lstChild = new List<ConfigFieldsItem>();

            if (lst.Value != null)
                lst.Value.ForEach(clm => lstChild.Add(clm.Clone() as ConfigFieldsItem));

            if (lst.Value == null)
            {
                existsubChild.Add(lst.Key, null);
            }
            else if (lstChild.Count > 0)
            {
                existsubChild.Add(lst.Key, lstChild);
            }
        }

        /// <summary>
        /// Checks a telegram entry in which data[1] lists byte numbers and data[2] bit numbers,
        /// both comma-separated. isValid is only ever set to false here, so the caller must start
        /// it as true.
        /// </summary>
        private void RaiseTelegramError(string[] data, string key, ref bool isValid)
        {
            bool IsLegacyModeEnabled = false;
            // Because && binds tighter than ||, legacy mode is checked when no device is
            // connected, or when the device is an OCU with stop switch support.
            if (mDevice == null || GeneralMethods.DeviceType == ConfigDeviceType.OCU && supportStopSwitch)
            {
                if (FieldList.Any(f => f.Id == (uint)ConfigState2011.StopSwitch)
                    && !String.IsNullOrEmpty(FieldList.First(f => f.Id == (uint)ConfigState2011.StopSwitch).Value))
                    IsLegacyModeEnabled = FieldList.First(f => f.Id == (uint)ConfigState2011.StopSwitch).Value.Equals(
                        mResourceManager.GetString("OPTION_LEGACY_MODE"));
            }

            string[] bytes = data[1].Split(',');
            string[] bits = data[2].Split(',');

            // Byte and bit lists must pair up one to one and hold at most 16 entries.
            if (bytes.Length != bits.Length)
            {
                mConfigurationPlugin.Result(EnumLogLevel.Error,
                                    key + " - " + mResourceManager.GetString("INFOMSG_TELEGRAM_MATCH_FAIL"), null, true);
                isValid = false;
            }
            else if (bytes.Length > 16 || bits.Length > 16)
            {
                mConfigurationPlugin.Result(EnumLogLevel.Error,
                                    key + " - " + mResourceManager.GetString("INFOMSG_TELEGRAM_OVERFLOW_FAIL"), null, true);
                isValid = false;
            }
            else
            {
                // Legacy mode allows bytes 1–4 and bits 1–8; otherwise bytes 0–10 and bits 0–7.
                // For example "1,2" with "3,7" passes in both modes. Non-numeric entries make
                // int.Parse throw, and each loop reports only its first bad value.
                foreach (string byt in bytes)
                    if (int.Parse(byt) < (IsLegacyModeEnabled ? 1 : 0) || int.Parse(byt) > (IsLegacyModeEnabled ? 4 : 10))
                    {
                        mConfigurationPlugin.Result(EnumLogLevel.Error,
                                    key + " - " + mResourceManager.GetString("INFOMSG_TELEGRAM_BYTE_RANGE_FAIL"), null, true);
                        isValid = false;
                        break;
                    }
                foreach (string bt in bits)
                    if (int.Parse(bt) < (IsLegacyModeEnabled ? 1 : 0) || int.Parse(bt) > (IsLegacyModeEnabled ? 8 : 7))
                    {
                        mConfigurationPlugin.Result(EnumLogLevel.Error,
                                    key + " - " + mResourceManager.GetString("INFOMSG_TELEGRAM_BIT_RANGE_FAIL"), null, true);
                        isValid = false;
                        break;
                    }
            }
        }

        #endregion Private Functions

        // If Country, Edition or Range has been changed then update the dependent lists and channel data
        private void UpdateEditionOrRangeOrChannelList(ConfigFieldsItem cfg, ComboBox cmbBox)
        {
            // Changing the country rebuilds the edition list and refreshes the channel data. The
            // edition combo box is found by putting the edition id in place of the country id in
            // this box's name.
            if (cfg.Id == COUNTRY_ID)
            {
                this.EditionList.Clear();
                this.selectedCountry = cfg.Value;
                EditionList = FillEditionList(selectedCountry);
                // string.Replace swaps every occurrence of the id digits in the name, and a box
                // name with no match gives null, so the ItemsSource is then left unchanged.
                var cmbEdition = ((ComboBox)FindName(cmbBox.Name.Replace(cfg.Id.ToString(), EDITION_ID.ToString())));

                if (cmbEdition != null)
                    cmbEdition.ItemsSource = EditionList;

                SetChannelData((uint)ConfigState2011.ChannelOrTxFrequency);
            }
            else if (cfg.Id == EDITION_ID)
            {
                this.RangeList.Clear();
                // An empty edition is stored as String.Empty, so FillRangeList gets an empty
                // string rather than null.
                this.selectedEdition = String.Empty;
                if (!string.IsNullOrEmpty(cfg.Value))
                    this.selectedEdition = cfg.Value;

                RangeList = FillRangeList(selectedCountry, selectedEdition);
                var cmbRange = ((ComboBox)FindName(cmbBox.Name.Replace(cfg.Id.ToString(), RANGE_ID.ToString())));

                if (cmbRange != null)
                    cmbRange.ItemsSource = RangeList;

                SetChannelData((uint)ConfigState2011.ChannelOrTxFrequency);
            }
            else if (cfg.Id == RANGE_ID)
            {
                // A range change only updates selectedRange and the channel data; no other list
                // depends on it.
                this.selectedRange = String.Empty;
                if (!string.IsNullOrEmpty(cfg.Value))
                    this.selectedRange = cfg.Value;

                SetChannelData((uint)ConfigState2011.ChannelOrTxFrequency);
            }
        }
    }
}
