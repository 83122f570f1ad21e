using System;
using System.Data;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Ralsanix.Common;
using Ralsanix.Common.ErrorProvider;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using ListView = System.Windows.Controls.ListView;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using System.Windows.Media.Effects;
using ComboBox = System.Windows.Controls.ComboBox;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationTabFeature.xaml
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        private void HandleComboboxForOtherConfig(ComboBox cmbBox, string configId)
        {
            // First throws when no field has this id. The caller must pass an id that is present
            // in FieldList.
            var cfg = FieldList.First(c => c.Id.ToString().Equals(configId));
            if (cmbBox.SelectedItem != null)
            {
                //update country, edition or range separately here
                //rule: RevB+: country edition and range should NOT have 0 as value; 
                //      RevA: except range.minumum, others should NOT have 0 as a value
                if (cfg.Id == COUNTRY_ID || cfg.Id == EDITION_ID || cfg.Id == RANGE_ID)
                {
                    cfg.Value = (cmbBox.SelectedItem as ChannelCommonStruct)?.Value.ToString(); //Assigning value to the config value
                    if (cfg.Id == COUNTRY_ID || cfg.Id == EDITION_ID)
                    {
                        // Changing the country or edition makes the old range comment stale, so
                        // the default text is set here before the range controls are updated
                        // below.
                        frequencyChannelComment = mResourceManager.GetString(ResKey.TOOLTIP_DEFAULT_FREQUENCY_DESC);
                    }
                    var cmbRange = (ComboBox)FindName(mResourceManager.GetString(ResKey.CTRL_VALUE) + RANGE_ID); //This is the variable to declare the value for the config value for the range
                    var imgRange = (Image)FindName(mResourceManager.GetString(ResKey.CTRL_DESCRIPTION) + RANGE_ID); //This is the variable to declare the value for the config value for the description
                    string freqChanComment = string.Empty;
                    if (cfg.Id == RANGE_ID)
                    {
                        try
                        {
                            ComboBox cmbCountry = (ComboBox)FindName(mResourceManager.GetString(ResKey.CTRL_VALUE) + COUNTRY_ID); //This is the variable to declare the value of the config value for the country
                            ComboBox cmbEdition = (ComboBox)FindName(mResourceManager.GetString(ResKey.CTRL_VALUE) + EDITION_ID); //This is the variable to declare the value of the config value for the edition
                            
                            //Retrieves the string of the country config value and edition config value
                            var country = (cmbCountry.SelectedItem as ChannelCommonStruct)?.Value.ToString();
                            var edition = (cmbEdition.SelectedItem as ChannelCommonStruct)?.Value.ToString();

                            //Comment from the country according to the country and edition from the FrequencyChannelSet dictionary
                            freqChanComment = ConfigGeneralMethods.FrequencyChannelSet.First(x => x.Key.Value.Equals(country)).Value
                                .First(x => x.Key.Value.Equals(edition)).Value.First(x => x.Key.Value.Equals(cfg.Value))
                                .Value.Comment;
                        }
                        catch (Exception ex)
                        {
                            mConfigurationPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex, false);
                        }
                        // An empty comment also falls back to the default, so the tooltip is never
                        // left blank.
                        frequencyChannelComment = (!string.IsNullOrEmpty(freqChanComment))
                            ? freqChanComment : mResourceManager.GetString(ResKey.TOOLTIP_DEFAULT_FREQUENCY_DESC);
                        cmbBox.ToolTip = frequencyChannelComment;
                    }
                    if (imgRange != null)
                    {
                        imgRange.ToolTip = frequencyChannelComment;
                    }
                    if (cmbRange != null)
                    {
                        cmbRange.ToolTip = frequencyChannelComment;
                    }
                }
                else
                    cfg.Value = cmbBox.SelectedItem.ToString();
            }

			//SED20-3075 : FW Frequency parameter control scheme should allow legal values for full 2017 Spec revision
            //FRND31-97299: Re-Add FHSS non-LBT to the MCCP support list for full 2017 spec rev.
            if (cfg.Id == 0x17)
            {
                // The last argument is true only after loading, and only when the combo box
                // already shows text. Because of this, SetSacMode is not driven by the initial
                // population of the combo box.
                SetSacMode(cfg, null, (!load) && (!string.IsNullOrEmpty(cmbBox.Text)));
            }
            else if (cfg.Id == COUNTRY_ID || cfg.Id == EDITION_ID || cfg.Id == RANGE_ID)
            {
                UpdateEditionOrRangeOrChannelList(cfg, cmbBox);
            }
            else if (cfg.Id == 0x2c1 && !string.IsNullOrEmpty(cfg.Value))
            {
                // The value is compared with the localized option text, not with a code. A
                // translated resource that differs from the stored value will never match.
                bool isLegacyMode = (cfg.Value.Equals(mResourceManager.GetString(ResKey.OPTION_LEGACY_MODE)));
                // Legacy mode disables the country, edition and range selectors and switches the
                // channel to hex entry. The remote legacy code control is enabled in the opposite
                // case.
                SetControlForLegacyCode(!isLegacyMode);
                SetControlOFMode(!cfg.Value.Equals(mResourceManager.GetString(ResKey.OPTION_0F_MODE)));
                bool hasTelMsg = false;
                //SED20-2166 Telegram Group 0x0A (STOP_SWITCH)
                if (GeneralMethods.DeviceType == ConfigDeviceType.MINE)
                {
                    //for port2 used by IR, do not add Stop Switch 
                    if (mDevice == null || supportStopSwitch)
                    {
                        // The stop-switch sequence (field 590) is always re-added when selected.
                        // It is shown only in legacy mode and collapsed otherwise, so its entries
                        // stay in the panel.
                        if (FieldList.Any(c => c.Id == 590) && FieldList.First(c => c.Id == 590).IsSelected)
                        {
                            hasTelMsg = true;
                            if (isLegacyMode)
                            {
                                AddSequenceHeader(FieldList.First(c => c.Id == 590), Visibility.Visible);
                                AddSequenceToPanel(FieldList.First(c => c.Id == 590), STOP_SWITCH_ID, 0, false, null, visibility: Visibility.Visible);
                            }
                            else
                            {
                                AddSequenceHeader(FieldList.First(c => c.Id == 590), Visibility.Collapsed);
                                AddSequenceToPanel(FieldList.First(c => c.Id == 590), STOP_SWITCH_ID, 0, false, null, visibility: Visibility.Collapsed);
                            }
                        }
                        foreach (var telCfg in ConfigGeneralMethods.TelegramParams)
                        {
                            if (FieldList.Any(f => f.Id == telCfg.Id))
                            {
                                SetTelegramRange(FieldList.First(f => f.Id == telCfg.Id), isLegacyMode, null);
                            }
                        }
                    }
                }

                if (FieldList.Any(f => f.Id == 0x0d))
                {
                    if (FieldList.First(c => c.Id == 0x0d).IsSelected)
                    {
                        hasTelMsg = true;
                        SetBatteryTelegramRange(FieldList.First(f => f.Id == 0x0d), isLegacyMode);
                    }
                }
                // One warning is raised for the telegram range, whichever of the stop switch or
                // battery telegram triggered it. Its text depends on legacy mode.
                if (hasTelMsg)
                    mConfigurationPlugin.Result(EnumLogLevel.WARN, mResourceManager.GetString(isLegacyMode ? ResKey.WRNMSG_TELEGRAM_RANGE_1 : ResKey.WRNMSG_TELEGRAM_RANGE_0));
            }
            else if (configId.Equals(500.ToString()) && !string.IsNullOrEmpty(cfg.Value))
            {
                // Any value starting with the standard-mode text counts as standard. Everything
                // else switches the BSAC value type.
                UpdateBsacValueType(!(cfg.Value.StartsWith(mResourceManager.GetString(ResKey.OPTION_STANDARD_MODE))));
                HandleOperationModeChange(cmbBox, string.Empty);
                SetBsac();
            }
            else if (cfg.Id == DISPLAY_OPERATION_MODE_ID && !string.IsNullOrEmpty(cfg.Value) && !load)
            {
                // Controller mode counts as newly chosen only when the selected item equals it and
                // the displayed text does not yet. While the selection is changing, Text still
                // holds the previous choice, so re-selecting the same value does not re-add the
                // parameters.
                var isControllerMode = cmbBox.SelectedItem.Equals(mResourceManager.GetString(ResKey.OPTION_CONTROLLER_MODE)) && 
                                       !cmbBox.Text.Equals(mResourceManager.GetString(ResKey.OPTION_CONTROLLER_MODE));
                AddParameterToScreen(OSM_OPERATION_MESSAGE_ID, cfg.IsSelected, isControllerMode);
                AddParameterToScreen(TEL_TRANSMIT_RATE_ID, cfg.IsSelected, isControllerMode);
                SetControllerMode(cfg.Value);
                //FRND21-53751 IR operating mode for controller mode
                //FRND21-54575 Modified to slove the problem when user change the channel, other configs changed accordingly.
                var operationModeCfgItem = FieldList.First(c => c.Id == OPERATION_MODE_ID);
                var panel = GetChildPanel(operationModeCfgItem);
                if (panel != null)
                {
                    var cmbOpMode = panel.FindName(mResourceManager.GetString(ResKey.CTRL_VALUE) + operationModeCfgItem.Id) as ComboBox;
                    if (cmbOpMode != null)
                    {
                        // Any controller selection other than standard pins the operation mode to
                        // standard IR and locks it. Choosing standard unlocks it but keeps the
                        // current selection.
                        if (!cmbBox.SelectedItem.ToString().Equals(mResourceManager.GetString(ResKey.OPTION_STANDARD_MODE)))
                        {
                            cmbOpMode.SelectedItem = mResourceManager.GetString(ResKey.OP_MODE_OPTION_STANDARD_IR);
                            cmbOpMode.IsEnabled = false;
                        }
                        else
                        {
                            cmbOpMode.IsEnabled = true;
                        }
                    }
                }
            }
            else if ((GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.RECEIVER) || GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.RECEIVER)) &&//SED20-2288 CAN Range - and added a new Control for J1939
                cfg.Id == SAFE_D_ID && !string.IsNullOrEmpty(cfg.Value) && !load)
            {
                // Same selected-versus-text test as for controller mode: the proximity-stop
                // threshold is shown only on a fresh switch to proximity stop.
                bool isProxStop = cmbBox.SelectedItem.Equals(mResourceManager.GetString(ResKey.OPTION_PROXIMITY_STOP)) && !cmbBox.Text.Equals(mResourceManager.GetString(ResKey.OPTION_PROXIMITY_STOP));
                AddParameterToScreen(PROX_STOP_THRESHOLD_ID, cfg.IsSelected, isProxStop);
            }
            else if (cfg.Id == FCFS_TIMED_RELEASE_ID && !string.IsNullOrEmpty(cfg.Value) && !load)
            {
                //FRND20-50546: Force-featured Configuration Capture
                bool isTimedRelease = cmbBox.SelectedItem.Equals(mResourceManager.GetString(ResKey.OPTION_FCFS_DELAYED)) &&
                                 !cmbBox.Text.Equals(mResourceManager.GetString(ResKey.OPTION_FCFS_DELAYED));
                // First throws if the timeout field is missing, so the null check below only
                // guards the text box.
                ConfigFieldsItem fcfsReleaseToCfg = FieldList.First(c => c.Id == FCFS_RELEASE_TIMEOUT_ID);
                TextBox txtFcfsReleaseTo = (TextBox)FindName(mResourceManager.GetString(ResKey.CTRL_VALUE) + FCFS_RELEASE_TIMEOUT_ID);

                if (fcfsReleaseToCfg != null && txtFcfsReleaseTo != null)
                {
                    // Timed release sets the range to 1..FCFS_ON_TIMEOUT. Otherwise the range is
                    // 0..FCFS_OFF_TIMEOUT. These bounds go into the tooltip and the replacement
                    // validator below.
                    cfg.MinValue = isTimedRelease ? 1 : 0;
                    cfg.MaxValue = isTimedRelease ? FCFS_ON_TIMEOUT : FCFS_OFF_TIMEOUT;
                    //FRND20-51277: FCFS range fix
                    var oldBinding = BindingOperations.GetBinding(txtFcfsReleaseTo, TextBox.TextProperty);
                    //SED20-2503 missing Command and tool tips for the Boot tear range checking error. (Remove all range check errors and add new onex)
                    for (int i = oldBinding.ValidationRules.Count - 1; i >= 0; i--)
                    {
                        // Removing one rule and adding another inside the same loop is only sound
                        // because the loop walks backwards; the appended rule lands past the
                        // current index, so it is not visited again, and the removal does not
                        // shift the indexes still to be checked. Rules are matched by type name
                        // alone.
                        if (!oldBinding.ValidationRules[i].GetType().Name.Equals(new RangeValidator().GetType().Name))
                            continue;
                        //Set tooltip
                        txtFcfsReleaseTo.ToolTip =
                           string.Format(mResourceManager.GetString(ResKey.TT_PARAM_RANGE), cfg.MinValue,
                               cfg.MaxValue);
                        //Add error message
                        RangeValidator val = new RangeValidator
                        {
                            ErrorMessage = string.Format(mResourceManager.GetString(ResKey.TT_PARAM_RANGE), cfg.MinValue,
                                cfg.MaxValue),
                            MinValue = cfg.MinValue.ToString(),
                            MaxValue = cfg.MaxValue.ToString()
                        };
                        oldBinding.ValidationRules.RemoveAt(i);
                        oldBinding.ValidationRules.Add(val);
                    }

                    //FRND20-51845: When FCFS released timeout, user can't change TIMED_RELEASE config setting.
                    txtFcfsReleaseTo.Text = cmbBox.SelectedItem.Equals(mResourceManager.GetString(ResKey.OPTION_FCFS_OFF))
                        ? 0.ToString()
                        : (isTimedRelease ? 1.ToString() : FCFS_OFF_TIMEOUT.ToString());
                    // The text box binding is not relied on here; the field value is copied
                    // explicitly so the two stay in step at once.
                    fcfsReleaseToCfg.Value = txtFcfsReleaseTo.Text;
                }
                AddParameterToScreen(FCFS_RELEASE_TIMEOUT_ID, true, isTimedRelease);
            }
        }

        private void SetControllerMode(string mode = null)
        {
            // With no mode given, the mode is taken from the combo box first and then from the
            // stored field value. The method returns early when neither gives a value.
            if (mode == null)
            {
                var mCmbMode = (ComboBox)FindName(mResourceManager.GetString(ResKey.CTRL_VALUE) + 709);
                if (mCmbMode != null && mCmbMode.SelectedItem != null)
                {
                    mode = mCmbMode.SelectedItem.ToString();
                }
                else if (FieldList.Any(x => x.Id == 709))
                {
                    if (!string.IsNullOrEmpty(FieldList.First(x => x.Id == 709).Value))
                        mode = FieldList.First(x => x.Id == 709).Value;
                    else
                        return;
                }
                else
                    return;
            }

            var cmbBoxFw = (ComboBox) FindName(mResourceManager.GetString(ResKey.CTRL_VALUE) + MAC_MODE_ID);
            var txtBoxLfFreq = (TextBox)FindName(mResourceManager.GetString(ResKey.CTRL_VALUE) + 2);
            // While a configuration is loading, the controls may not hold values yet, so the field
            // list is read instead of the text box. Both branches compare against the same 2.4 GHz
            // constant.
            var isBdtLfFreq = loadConfig
                ? FieldList.Any(x => x.Id == 2) && 
                    FieldList.First(x => x.Id == 2).Value.Equals(TWO_POINT_FOUR_GHZ)
                : (txtBoxLfFreq != null
                    && !string.IsNullOrEmpty(txtBoxLfFreq.Text) && txtBoxLfFreq.Text.Equals(TWO_POINT_FOUR_GHZ));

            if (cmbBoxFw != null)
            {
                // In standard or bridge-device mode, the firmware-mode selector is enabled only
                // when the frequency is 2.4 GHz. In any other mode at 2.4 GHz it is forced off
                // Auto and locked.
                if (mode.Equals(mResourceManager.GetString(ResKey.OPTION_STANDARD_MODE)) ||
                        mode.Equals(mResourceManager.GetString(ResKey.OPTION_BRIDGE_DEVICE_MODE)))
                {
                    //SED20-2628 DDT POPULAR: DDT17 - Only OPERATION_MODE = STANDARD support channel hop while DI = 2.4GHz
                    //SED20-2688: improve SED20-3075 for only MINE
                    cmbBoxFw.IsEnabled =  isBdtLfFreq;
                }
                //SED20-2628 DDT POPULAR: DDT17 - Only OPERATION_MODE = STANDARD support channel hop while DI = 2.4GHz
                else if (isBdtLfFreq)
                {
                    if (cmbBoxFw.SelectedItem != null && cmbBoxFw.SelectedItem.ToString().Equals(mResourceManager.GetString(ResKey.OPTION_AUTO)))
                    {
                        //FRND31-82288: SED25-2679 FRND31-84066 FW_VER Parameter updates - Initial 2017 Spec Rev Support 1st deliverable
                        //As def, the value of SELECTED FW_VER from Manual mode set
                        cmbBoxFw.SelectedIndex = 1;
                    }
                    //FW_VER shall be locked when DI parameter set to 0x2400000000 
                    cmbBoxFw.IsEnabled = false;
                }
                if (cmbBoxFw.SelectedItem != null)
                {
                    if (FieldList.Exists(x => x.Id == MAC_MODE_ID))
                    {
                        FieldList.First(f => f.Id == MAC_MODE_ID).Value = cmbBoxFw.SelectedItem.ToString();
                    }
                    //SED20-2288 CAN Range - and added J1939 new control
                    SetTmac(cmbBoxFw.SelectedItem.ToString());
                }
            }
            //FRND25-82334: To avoid Auto lock and unlock when switch controller, This Lock only when it's just add controller DDT, Not include switch back.
            else if (mode.Equals(mResourceManager.GetString(ResKey.OPTION_CONTROLLER_MODE)) && isBdtLfFreq)
            {
                if (FieldList.Exists(x => x.Id == MAC_MODE_ID))
                {
                    FieldList.First(f => f.Id == MAC_MODE_ID).Value = mResourceManager.GetString(ResKey.OPTION_MANUAL_ENTRY);
                    SetTmac(mResourceManager.GetString(ResKey.OPTION_MANUAL_ENTRY));
                }
            }

            //FRND31-82288: SED25-2679 FRND31-84066 FW_VER Parameter updates - Initial 2017 Spec Rev Support 1st deliverable
            SetBsac(); 
        }

        private void SetControlForLegacyCode(bool isEnabled)
        {
            //update Country, Edition, Range and channel controls
            var cmbCountry = (ComboBox)FindName(mResourceManager.GetString(ResKey.CTRL_VALUE) + COUNTRY_ID); //Declares the value of the config value to the country
            var cmbEdt = (ComboBox)FindName(mResourceManager.GetString(ResKey.CTRL_VALUE) + EDITION_ID); //Declares the value of the config value to the edition
            var cmbRng = (ComboBox)FindName(mResourceManager.GetString(ResKey.CTRL_VALUE) + RANGE_ID); //Declares the value of the config value to the range
            var lblChannel = (TextBlock)FindName(mResourceManager.GetString(ResKey.CTRL_KEY) + CHANNEL_ID); //Declares the value of the config value to the channel
            var txtChannel = (TextBox)FindName(mResourceManager.GetString(ResKey.CTRL_VALUE) + CHANNEL_ID); //Declares the value of the config value to the channel
            var txtHxChannel = (TextBox)FindName(mResourceManager.GetString(ResKey.CTRL_HEX_VALUE) + CHANNEL_ID); //Declares the value of the config value to the 'hexidecimal' channel

            if (cmbCountry != null && cmbEdt != null && cmbRng != null && txtChannel != null && txtHxChannel != null)
            {
                //update country selector
                cmbCountry.IsEnabled = isEnabled;
                cmbEdt.IsEnabled = isEnabled;
                cmbRng.IsEnabled = isEnabled;
                //update channel value edit
                lblChannel.Text = isEnabled
                    ? FieldList.Find(f => f.Id.Equals(CHANNEL_ID)).Name
                    : mResourceManager.GetString(ResKey.LBL_CHANNEL_RANGE_HEX);
                txtChannel.Visibility = isEnabled ? Visibility.Visible : Visibility.Collapsed;
                txtHxChannel.Visibility = isEnabled ? Visibility.Collapsed : Visibility.Visible;
                if (!isEnabled)
                {
                    // Country, edition and channel are set only when the controls are locked, that
                    // is, in legacy mode.
                    SetCountryEditionChannel(cmbCountry, cmbEdt, cmbRng);
                }
            }

            //SED20-2020 J1939 Multimode Support
            var txtRemLegacyCode = (TextBox)FindName(mResourceManager.GetString(ResKey.CTRL_VALUE) + REM_LEGACY_CODE_ID); //Declares the value of the config value to the REMOTE_LEGACY_COD
            var btnRemLegacyCode = (Button)FindName(mResourceManager.GetString(ResKey.CTRL_BUTTON) + REM_LEGACY_CODE_ID); //Declares the value of the config value to the REMOTE_LEGACY_COD

            if (txtRemLegacyCode != null && btnRemLegacyCode != null)
            {
                txtRemLegacyCode.IsEnabled = btnRemLegacyCode.IsEnabled = !isEnabled;
            }
        }

        private void SetControlOFMode(bool isEnabled)
        {
            // SED20-2500 Highlight rev A configurations for 0F mode. (0F mode only supports revB)
            // Update stop switch options, if param ELEC_SW_SELECTION is shown.
            var tglSwitch = (ToggleButton)FindName(mResourceManager.GetString(ResKey.CTRL_VALUE) + ELEC_SW_SELECTION_ID);
            if (tglSwitch != null)
            {
                // Leaving 0F mode clears the switch and disables it. In 0F mode the current state
                // is kept and the user may edit it. Field 590-style stop switch options follow
                // this value.
                tglSwitch.IsChecked = isEnabled ? false : tglSwitch.IsChecked;
                tglSwitch.IsEnabled = !isEnabled;
                // Only a non-null check state is written back, so an indeterminate toggle leaves
                // the stored value unchanged.
                if (tglSwitch.IsChecked != null)
                    FieldList.Find(f => f.Id == ELEC_SW_SELECTION_ID).Value = tglSwitch.IsChecked.ToString();
            }
        }
    }
}
