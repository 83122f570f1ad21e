/*
 * Reacts to configuration edits in the ConfigurationView partial class and checks the result
 * before it is written. Operation-mode, PTX-type and master-address combo box changes update field
 * values, selection and enablement in the shared FieldList. Two verifiers report conflicting or
 * malformed values through mConfigurationPlugin.Result and return false. Other members set the
 * operation, save, export and write permissions, add the notes field, and scale the main panel.
 * Most steps check the shared load flag and skip automatic changes while a configuration is
 * loading, so loaded values are not overwritten.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Device;
using Ralsanix.Interfaces;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Resources;
using Ralsanix.PluginLoader;
using Newtonsoft.Json.Linq;
using System.Windows.Threading;
using ObjectsComparer;
using System.IO.Ports;
using System.Collections.Concurrent;
using Ralsanix.Common.Converters;
using System.Windows.Media.Effects;
using System.Media;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        #region Control Events
        /// <summary>
        /// Handle operation mode minimum telegram range params
        /// </summary>
        /// <param name="cmbBox"></param>
        private void HandleOperationModeChange(ComboBox cmbBox, string opMode)
        {
            // First throws if no match, so the fields with Id 500 and 23, MAC_MODE_GROUP_ID and
            // MCU_GROUP_ID must all be present in FieldList before this handler runs.
            ConfigFieldsItem opModeConfigField = FieldList.First(c => c.Id == 500);
            // This is captured before any field below changes, and is true only when field 580
            // exists and is currently selected.
            bool telegramRangeExist = FieldList.Any(c => c.Id == 580) && FieldList.First(c => c.Id == 580).IsSelected;
            // Although declared nullable, this always holds true or false, because it comes
            // straight from StartsWith on field 500's value.
            bool? isStandardMode = opModeConfigField.Value.StartsWith(mResourceManager.GetString("OPTION_STANDARD_MODE"));
            ConfigFieldsItem deviceTypeConfigField = FieldList.First(f => f.Id == 23);
            ConfigFieldsItem macModeConfigField = FieldList.First(f => f.Id == MAC_MODE_GROUP_ID);
            ConfigFieldsItem mcuGroupConfigField = FieldList.First(f => f.Id == MCU_GROUP_ID);
            if (GeneralMethods.IsDeviceXbmcu(ConfigDeviceType.NONE) || GeneralMethods.IsDeviceCbmcu())
            {
                if (deviceTypeConfigField != null && !string.IsNullOrEmpty(deviceTypeConfigField.Value))
                {
                    WrapPanel versionChildPanel = GetChildPanel(deviceTypeConfigField);
                    if (versionChildPanel != null)
                    {
                        // Controls are looked up by a name made of the CTRL_VALUE resource prefix
                        // plus the field Id (prefix + "23" here), the same scheme used for the PTX
                        // and master address text boxes.
                        if (versionChildPanel.FindName(mResourceManager.GetString("CTRL_VALUE") + deviceTypeConfigField.Id) is ComboBox deviceTypeCmbBox)
                        {
                            if (isStandardMode == true)
                            {
                                deviceTypeCmbBox.IsEnabled = true;
                            }
                            else
                            {
                                // While loading, the device type the configuration already holds
                                // is kept. Only the lock is applied, and the 24-bit option is
                                // forced only after a user change.
                                if (!load)
                                {
                                    deviceTypeCmbBox.SelectedItem = mResourceManager.GetString("24BIT_MODE");
                                }

                                deviceTypeCmbBox.IsEnabled = false;
                            }
                        }
                    }
                }

                // Keeps the MAC mode and MCU group fields selected only in non-standard mode, and
                // only for a user edit of a selected operation mode that has a value.
                if (opModeConfigField.IsSelected && !load && !string.IsNullOrEmpty(opModeConfigField.Value))
                {
                    // The equality is true when the field is out of step: standard mode with the
                    // field selected, or non-standard with it unselected. Toggling then restores
                    // the rule, and AddAddressModeParam updates the screen.
                    if (macModeConfigField != null && (isStandardMode == true) == macModeConfigField.IsSelected)
                    {
                        macModeConfigField.IsSelected = !macModeConfigField.IsSelected;
                        AddAddressModeParam(macModeConfigField);
                    }

                    if (mcuGroupConfigField != null && (isStandardMode == true) == mcuGroupConfigField.IsSelected)
                    {
                        mcuGroupConfigField.IsSelected = !mcuGroupConfigField.IsSelected;
                        AddAddressModeParam(mcuGroupConfigField);
                    }
                }
            }

            // A tri-state result. It is null for standard mode, true when the value equals the
            // OPTION_2F_MODE string, and false for any other non-standard value; the warning text
            // and SetTelegramRange below both rely on it.
            bool? isOpModeDig = isStandardMode != false ? null : (bool?)opModeConfigField.Value.Equals(mResourceManager.GetString("OPTION_2F_MODE"));
            // Standard mode makes fields 544 and 527 editable again, but leaves their selection
            // unchanged.
            if (!isOpModeDig.HasValue)
            {
                if (FieldList.Exists(f => f.Id == 544))
                {
                    FieldList.First(f => f.Id == 544).IsEnabled = true;
                }

                if (FieldList.Exists(f => f.Id == 527))
                {
                    FieldList.First(f => f.Id == 527).IsEnabled = true;
                }
            }
            else
            {
                // In any non-standard mode, fields 544 and 527 are first deselected and removed
                // from the screen, then disabled, so neither is left selected while disabled.
                if (FieldList.Exists(f => f.Id == 544))
                {
                    if (FieldList.First(f => f.Id == 544).IsSelected)
                    {
                        FieldList.First(f => f.Id == 544).IsSelected = false;
                        AddRemoveParam(FieldList.First(f => f.Id == 544), false);
                    }

                    FieldList.First(f => f.Id == 544).IsEnabled = false;
                }

                if (FieldList.Exists(f => f.Id == 527))
                {
                    if (FieldList.First(f => f.Id == 527).IsSelected)
                    {
                        FieldList.First(f => f.Id == 527).IsSelected = false;
                        AddRemoveParam(FieldList.First(f => f.Id == 527), false);
                    }

                    FieldList.First(f => f.Id == 527).IsEnabled = false;
                }

                // Switches to the tab that belongs to the operation mode field's MasterType, so
                // the user sees the fields that were just changed.
                TabItem tab = GetTab(opModeConfigField.MasterType);
                if (tab != null)
                {
                    tab.IsSelected = true;
                }
            }

            if (!string.IsNullOrEmpty(opModeConfigField.Value) && !load && opModeConfigField.IsSelected)
            {
                // The telegram length parameter (FEEDBACK_TEL_LENGTH_ID) is added when the combo
                // box shows a non-standard mode and removed or not added for standard mode. This
                // runs only for user edits.
                bool addTelLength = !cmbBox.SelectedItem.ToString().StartsWith(mResourceManager.GetString("OPTION_STANDARD_MODE"));
                AddParameterToScreen(FEEDBACK_TEL_LENGTH_ID, opModeConfigField.IsSelected, addTelLength); // Telegram length
            }

            if ((cmbBox != null && !string.IsNullOrEmpty(cmbBox.Text)) || !string.IsNullOrEmpty(opMode))
            {
                // The main checkbox counts as checked when every visible field is either selected
                // or both unselected and disabled. Example: with 5 visible fields, 3 selected and
                // 2 disabled and unselected, 5 == 5, so it is checked; the fields disabled above
                // count toward this.
                fieldMainCheckBox.IsChecked = FieldList != null && FieldList.Count(c => (c.IsSelected && c.Visible == Visibility.Visible) || (!c.IsSelected && !c.IsEnabled && c.Visible == Visibility.Visible)) == FieldList.Count(c => c.Visible == Visibility.Visible);
            }

            // The warning is chosen from isOpModeDig: null gives RANGE_0, true gives RANGE_1 and
            // false gives RANGE_2. Field 580's range is then recalculated for the same mode.
            if (telegramRangeExist)
            {
                string rangeMessage;
                if (isOpModeDig.HasValue)
                {
                    rangeMessage = isOpModeDig == true ? mResourceManager.GetString("WRNMSG_DIG_OPS_RANGE_1") : mResourceManager.GetString("WRNMSG_DIG_OPS_RANGE_2");
                }
                else
                {
                    rangeMessage = mResourceManager.GetString("WRNMSG_DIG_OPS_RANGE_0");
                }

                mConfigurationPlugin.Result(EnumLogLevel.Warning, rangeMessage, null, true);
                SetTelegramRange(FieldList.First(f => f.Id == 580), null, isOpModeDig);
            }
        }

        /// <summary>
        /// Handle PTX type change
        /// </summary>
        /// <param name="cmbBox"></param>
        private void HandlePtxTypeChange(ComboBox cmbBox)
        {
            // The PTX fields sit in the value list of field 590's first GroupConfig entry, and
            // field 586 in that list stores the selected PTX type text.
            List<ConfigFieldsItem> list = FieldList.First(c => c.Id == 590).GroupConfig.ElementAt(0).Value;
            list.First(c => c.Id == 586).Value = cmbBox.SelectedItem.ToString();

            ConfigFieldsItem ptxSwitch = list.First(c => c.Id == PTX_SWITCH_ID); // PTX switch
            ConfigFieldsItem ptxTime = list.First(c => c.Id == PTX_TIME_ID); // PTX time
            // This direct cast throws if the named element exists but is not a TextBox. A missing
            // element gives null, which the check below handles by doing nothing.
            TextBox ptxSwitchTextBox = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + PTX_SWITCH_ID);
            TextBox ptxTimeTextBox = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + PTX_TIME_ID);

            if (ptxSwitchTextBox != null && ptxTimeTextBox != null && ptxSwitch != null && ptxTime != null)
            {
                // There are three outcomes. PTE and NONE match their resource strings exactly, and
                // every other selection is treated as PTO.
                if (cmbBox.SelectedItem.ToString().Equals(mResourceManager.GetString("PTX_TYPE_PTE")))
                {
                    SetPteControls(ptxSwitchTextBox, ptxTimeTextBox, ptxSwitch, ptxTime);
                }
                else if (cmbBox.SelectedItem.ToString().Equals(mResourceManager.GetString("PTX_TYPE_NONE")))
                {
                    SetPtxOffControls(ptxSwitchTextBox, ptxTimeTextBox, ptxSwitch, ptxTime);
                }
                else
                {
                    SetPtoControls(ptxSwitchTextBox, ptxTimeTextBox, ptxSwitch, ptxTime);
                }
            }
        }

        /// <summary>
        /// Update the master address field
        /// </summary>
        /// <param name="cmbBox"></param>
        private void UpdateMasterAddressField(ComboBox cmbBox)
        {
            TextBox textBox = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + 17);
            // For the auto-MAC option, field 17 and its text box are set to "0000" and the box is
            // locked. Any other option writes the current text back into field 17 and unlocks the
            // box for editing.
            if (textBox != null)
            {
                // value
                textBox.Text = FieldList.First(f => f.Id == 17).Value = cmbBox.SelectedItem.Equals(mResourceManager.GetString("OPTION_AUTO_MAC")) ? "0000" : textBox.Text;
                // MAC address Field is editable or not
                textBox.IsEnabled = !cmbBox.SelectedItem.Equals(mResourceManager.GetString("OPTION_AUTO_MAC"));
            }
        }

        /// <summary>
        /// Verify configuration interlock
        /// </summary>
        /// <returns>Rerurn true if no interlock occur, else false</returns>
        private bool VerifyInterlockConfig()
        {
            // Both checks always run, so one call can report both errors. During load neither
            // check runs and the method returns true.
            bool result = true;
            if (!load)
            {
                // Delinking mode verification
                if (FieldList.Exists(c => c.Id == 712))
                {
                    if (FieldList.Exists(c => c.Id == 544))
                    {
                        ConfigFieldsItem delinkingModeConfigField = FieldList.First(c => c.Id == 712);
                        ConfigFieldsItem delinkingInActInFeConfigField = FieldList.First(c => c.Id == 544);
                        // The rule applies only when fields 712 and 544 are both selected and
                        // visible; hidden or unselected fields are never written, so they cannot
                        // conflict.
                        if (delinkingModeConfigField.IsSelected && delinkingModeConfigField.Visible == Visibility.Visible && delinkingInActInFeConfigField.IsSelected && delinkingInActInFeConfigField.Visible == Visibility.Visible)
                        {
                            // The comparison ignores case because of ToLower. The configuration is
                            // rejected only when both fields are true.
                            if (delinkingModeConfigField.Value.ToLower().Equals(BOOL_TRUE_VALUE) && delinkingInActInFeConfigField.Value.ToLower().Equals(BOOL_TRUE_VALUE))
                            {
                                mConfigurationPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERRMSG_INVALID_DELINKING_MODE"), null, true);
                                result = false;
                            }
                        }
                    }
                }

                // Operation mode verification
                if (FieldList.Exists(c => c.Id == 709))
                {
                    if (FieldList.Exists(c => c.Id == 500))
                    {
                        ConfigFieldsItem deviceModeConfigField = FieldList.First(c => c.Id == 709);
                        ConfigFieldsItem opModeConfigField = FieldList.First(c => c.Id == 500);
                        if (deviceModeConfigField.IsSelected && deviceModeConfigField.Visible == Visibility.Visible && opModeConfigField.Visible == Visibility.Visible && opModeConfigField.IsSelected)
                        {
                            // Field 709 must match the standard-mode string exactly, while field
                            // 500 only needs to start with it. An error is raised only when
                            // neither is in standard mode.
                            if (!deviceModeConfigField.Value.Equals(mResourceManager.GetString("OPTION_STANDARD_MODE")) && !opModeConfigField.Value.StartsWith(mResourceManager.GetString("OPTION_STANDARD_MODE")))
                            {
                                mConfigurationPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERRMSG_INVALID_OPERATION_MODE"), null, true);
                                result = false;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Verifies the address bits
        /// </summary>
        private bool VerifyAddressBits()
        {
            bool result = true;
            // Applies only to devices with an OCU sub-device or to MICS_HDTXS; for all other
            // device types the method returns true.
            if (GeneralMethods.IsSubDeviceIncludeOCU() || GeneralMethods.DeviceType == ConfigDeviceType.MICS_HDTXS)
            {
                List<ConfigFieldsItem> addressFields = GetAddressFields();

                if (addressFields.Any(f => f.Id == 23))
                {
                    // Bit checks run only when address field 23 holds the BSAC_MODE value.
                    if (addressFields.First(f => f.Id == 23).Value.Equals(mResourceManager.GetString("BSAC_MODE")))
                    {
                        foreach (ConfigFieldsItem item in addressFields)
                        {
                            // Only non-empty values that are also listed in
                            // ConfigGeneralMethods.BsacParams are checked, and each failing field
                            // produces its own error naming that field.
                            if (ConfigGeneralMethods.BsacParams.Exists(f => f.Id == item.Id) && !string.IsNullOrEmpty(item.Value))
                            {
                                // Skips the first two characters, expands each remaining hex digit
                                // to 4 bits and counts the set bits. For example, "0104" gives
                                // 0000 0001 0000 0100, which has two 1s, so it fails; "0040" has
                                // one 1, so it passes. A non-hex character makes Convert.ToInt32
                                // throw.
                                if (string.Join(string.Empty, item.Value.Substring(2)
                                .Select(c
                                    => Convert.ToString(Convert.ToInt32(c.ToString(), 16), 2).PadLeft(4, '0')))
                                .ToCharArray().ToList()
                                .Count(c => c == '1') > 1)
                                {
                                    mConfigurationPlugin.Result(EnumLogLevel.Error, string.Format(mResourceManager.GetString("ERRMSG_INVALID_SAC_ADDRESS"), item.Name), null, true);
                                    result = false;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// This Method will Check and set AllowWrite and AllowSave if csv had the correct parameter inside.
        /// </summary>
        private void CheckForWriteAndSave()
        {
            // Permissions depend on whether at least one visible field is selected; otherwise they
            // fall back to the ConfigParamSet counts below.
            if (_fieldList != null && _fieldList.Count > 0)
            {
                if (_fieldList.Any(c => c.Visible == Visibility.Visible && c.IsSelected))
                {
                    AllowOperation = true;
                    AllowSaveConfig = saveConfigLicense;
                    AllowExportConfig = exportConfigLicense;
                    // flgWrite is set only when a device is connected and the licensed feature
                    // list contains the configuration feature. It is never cleared here, so
                    // otherwise it keeps its earlier value.
                    if (mDevice != null)
                    {
                        if (GeneralMethods.LicenseFeaturesList.Keys.Contains(mResourceManager.GetString("CONFIGURATION_FEATURE_NAME")))
                        {
                            flgWrite = true;
                            // CheckForWriteConfig runs only when at most one parameter set is
                            // loaded.
                            if (ConfigGeneralMethods.ConfigParamSet.Count <= 1)
                            {
                                CheckForWriteConfig();
                            }
                        }
                    }

                    WriteAllow = flgWrite;
                    // Returning here keeps the fallback assignments below from overriding the
                    // permissions just set.
                    return;
                }
            }

            // With nothing visible selected, save and export still need a license plus at least
            // one parameter set, and writing needs more than one. For example, a count of 1 allows
            // save but not write.
            AllowOperation = false;
            AllowSaveConfig = saveConfigLicense && ConfigGeneralMethods.ConfigParamSet.Count > 0;
            AllowExportConfig = exportConfigLicense && ConfigGeneralMethods.ConfigParamSet.Count > 0;
            WriteAllow = ConfigGeneralMethods.ConfigParamSet.Count > 1;
        }

        /// <summary>
        /// Add Notes field to configuration window
        /// </summary>
        private void AddNotesToScreen()
        {
            // Calling this again does nothing, because the notes field is added to the screen only
            // while it is unselected. First throws if NOTES_ID is missing from FieldList.
            ConfigFieldsItem notesField = FieldList.First(f => f.Id == NOTES_ID);
            if (!notesField.IsSelected)
            {
                notesField.IsSelected = true;
                AddRemoveParam(notesField, false);
            }
        }


        /// <summary>
        /// This Method Zoom in zoom out the screen of configuration
        /// </summary>
        /// <param name="zoom"></param>
        private void ZoomInOut(bool zoom)
        {
            // An existing ScaleTransform is reused so zoom steps build on each other. Any other
            // transform, or none, is replaced by an unscaled 1,1 transform before ZoomProcess
            // applies the step.
            ScaleTransform scale = mainPanel.LayoutTransform as ScaleTransform;
            if (scale == null)
            {
                scale = new ScaleTransform(1, 1);
                mainPanel.LayoutTransform = scale;
            }

            ZoomProcess(zoom, scale);
            // Being a LayoutTransform, the scale changes the panel's layout size, so the panel is
            // centered again after every zoom step.
            mainPanel.HorizontalAlignment = HorizontalAlignment.Center;
            mainPanel.VerticalAlignment = VerticalAlignment.Center;
        }
        #endregion
    }
}
