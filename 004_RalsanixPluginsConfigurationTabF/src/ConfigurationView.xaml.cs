/*
 * Event handlers for a configuration tab that edits device configuration fields held in FieldList
 * and in ConfigGeneralMethods. Save and Load use WinForms file dialogs to write or read .bin and
 * .enc configuration files, Generate writes a .hex file, and Unloaded calls BtnSave_Click and then
 * CleanConfig. The checkbox and combo box handlers add or remove fields, switch the device type
 * and switch the selected configuration set. The handlers share mDevice, FieldList,
 * currentConfigSelected and the load, read and callBack flags, and report a "name
 * serial;action;outcome" summary through mConfigurationPlugin.Result. The file handlers switch the
 * cursor to WAIT while working and set it back to NORMAL afterwards.
 */
#region namespace

using Ralsanix.Common;
using Ralsanix.Common.ErrorProvider;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Device;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

#endregion

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        #region Event Methods

        #region BaseUserControl Event

        /// <summary>
        /// Three cases: with no device and no device type it does nothing; with no device, or with
        /// a Bluetooth LE device present, it calls BtnSave_Click; it then calls CleanConfig with
        /// NONE, unless a device is present without Bluetooth LE, in which case the device type
        /// comes from the combo box.
        /// </summary>
        private void BaseUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (mDevice == null && GeneralMethods.DeviceType == ConfigDeviceType.NONE)
            {
                return;
            }

            if (mDevice == null || GeneralMethods.BluetoothLeDevice != null)
            {
                BtnSave_Click(null, null);
            }

            var type = ConfigDeviceType.NONE;

            if (mDevice != null && GeneralMethods.BluetoothLeDevice == null)
            {
                // The combo box shows enum descriptions, so GetValueFromDescription maps the
                // displayed text back to a ConfigDeviceType value.
                type = (cmb_DeviceType.SelectedItem.ToString()).GetValueFromDescription<ConfigDeviceType>();
            }

            CleanConfig(type);
        }

        #endregion BaseUserControl Event

        #region Load Save Event

        /// <summary>
        /// ValidateUI must pass before anything is written, and BtnSave_Click runs before the file
        /// dialog so the save works from the current screen state.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateUI())
            {
                return;
            }

            BtnSave_Click(null, null);
            var strMessage = string.Empty;

            if (mDevice != null)
            {
                // The log prefix needs the device name and serial number, so mDevice is cast to
                // RalsanixDevice, e.g. "Pump 1234;" followed by the save message and then SUCCESS
                // or FAILED.
                strMessage = ((RalsanixDevice)mDevice).Name + " " + ((RalsanixDevice)mDevice).SerialNumber + ";";
            }

            strMessage = strMessage + mResourceManager.GetString("MSG_SAVE_CONFIG") + ";";

            try
            {
                var logLevel = EnumLogLevel.NONE;
                var oldPath = Environment.CurrentDirectory;
                // The config name field, if present, supplies the file name the dialog suggests;
                // without it the dialog starts with an empty name.
                var config = FieldList?.FirstOrDefault(x => x.Id == CONFIG_NAME_ID);
                var fileName = config != null ? config.Value : string.Empty;
                var sfd = new System.Windows.Forms.SaveFileDialog
                {
                    AddExtension = true,
                    Filter = mResourceManager.GetString("BINFILES_TEXT") + " (*.BIN)|*.bin|" +
                    mResourceManager.GetString("ENCFILES_TEXT") + " (*.ENC) | *.enc",
                    FileName = fileName
                };

                // If the dialog is cancelled, nothing is written and no summary is logged.
                if (System.Windows.Forms.DialogResult.OK == sfd.ShowDialog())
                {
                    var validationRule = new ConfigNameValidationRule();
                    var configName = Path.GetFileNameWithoutExtension(sfd.FileName);
                    // The file name without its extension must pass ConfigNameValidationRule;
                    // otherwise an error box is shown and the method returns before saving.
                    if (!validationRule.Validate(configName, CultureInfo.CurrentCulture).IsValid)
                    {
                        var strErr = mResourceManager.GetString("ERRMSG_UNABLE_SAVE_CONFIG_FILE");
                        RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), strErr, MessageBoxButton.OK, MessageBoxImage.Error, Application.Current.MainWindow);
                        return;
                    }
                    if (config != null)
                    {
                        // The config name field takes the chosen file name before
                        // SaveConfigurationKeys is called, so saving to "LineB.bin" sets the field
                        // to "LineB".
                        config.Value = configName;
                    }
                    GeneralMethods.CursorAnimation(CursorState.WAIT);
                    // Only on a true result is the default set applied from the default combo box,
                    // the summary logged at DEBUG and LoadSaveFileName recorded. A false result
                    // logs FAILED at ERROR.
                    if (SaveConfigurationKeys(sfd.FileName))
                    {
                        SetDefaultConfig(cmb_DefaultConfigSet.SelectedItem.ToString());
                        strMessage += mResourceManager.GetString("SUCCESS");
                        logLevel = EnumLogLevel.DEBUG;
                        LoadSaveFileName = sfd.FileName;
                    }
                    else
                    {
                        strMessage += mResourceManager.GetString("FAILED");
                        logLevel = EnumLogLevel.ERROR;
                    }
                    mConfigurationPlugin.Result(logLevel, strMessage);
                }
                // The file dialog can change the process working directory, so the directory
                // captured before the dialog is put back.
                Environment.CurrentDirectory = oldPath;
            }
            catch (Exception ex)
            {
                strMessage += mResourceManager.GetString("FAILED");
                var logLevel = EnumLogLevel.ERROR;
                // On an exception the exception itself is logged first, then the summary with
                // FAILED appended.
                mConfigurationPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex);
                mConfigurationPlugin.Result(logLevel, strMessage);
            }
            finally
            {
                GeneralMethods.CursorAnimation(CursorState.NORMAL);
            }
        }

        /// <summary>
        /// The load field stays true for the whole load and is cleared in the finally block,
        /// whatever the outcome.
        /// </summary>
        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            load = true;
            bool? addAll = null;
            var logLevel = EnumLogLevel.NONE;
            var strMessage = string.Empty;

            if (mDevice != null)
            {
                strMessage = ((RalsanixDevice)mDevice).Name + " " + ((RalsanixDevice)mDevice).SerialNumber + ";";
            }

            strMessage = strMessage + mResourceManager.GetString("MSG_LOAD_CONFIG") + ";";
            try
            {
                var oldPath = Environment.CurrentDirectory;
                var ofd = new System.Windows.Forms.OpenFileDialog()
                {
                    Filter = mResourceManager.GetString("BINFILES_TEXT") + " (*.BIN)|*.bin|" +
                    mResourceManager.GetString("ENCFILES_TEXT") + " (*.ENC) | *.enc"
                };

                if (System.Windows.Forms.DialogResult.OK == ofd.ShowDialog())
                {
                    GeneralMethods.CursorAnimation(CursorState.WAIT);
                    // CopySeldelinPrograms receives the folder of the chosen file and runs before
                    // the file type is checked.
                    CopySeldelinPrograms(Path.GetDirectoryName(ofd.FileName));
                    var isValid = false;
                    var invalidDevice = false;
                    var type = ConfigDeviceType.NONE;

                    // The lower-cased extension, using invariant culture, is compared with
                    // resource strings. A single file resets only the current set; a set file
                    // calls ResetConfig with an empty name. A file matching neither extension
                    // leaves isValid and invalidDevice false, which reports ERRMSG_INVALIDXML.
                    if (Path.GetExtension(ofd.FileName).ToLower(CultureInfo.InvariantCulture).Equals(mResourceManager.GetString("FILE_CONFIG_EXTENSION")))
                    {
                        ConfigGeneralMethods.ResetConfig(currentConfigSelected);
                        LoadSingleConfig(ofd.FileName, ref isValid, ref invalidDevice, ref type);
                    }
                    else if (Path.GetExtension(ofd.FileName).ToLower(CultureInfo.InvariantCulture).Equals(mResourceManager.GetString("FILE_CONFIG_SET_EXTENSION")))
                    {
                        ConfigGeneralMethods.ResetConfig("");
                        LoadMultiConfig(ofd.FileName, ref isValid, ref invalidDevice, ref type);
                    }

                    if (!isValid)
                    {
                        if (invalidDevice)
                        {
                            // A device mismatch reports both types, the one found in the file and
                            // GeneralMethods.DeviceType.
                            mConfigurationPlugin.Result(EnumLogLevel.ERROR, string.Format(mResourceManager.GetString("ERRMSG_INVALIDCONFIG_DEVICE"), type, GeneralMethods.DeviceType));
                        }
                        else
                        {
                            mConfigurationPlugin.Result(EnumLogLevel.ERROR, mResourceManager.GetString("ERRMSG_INVALIDXML"));
                        }
                    }
                    else
                    {
                        // The success path applies the default set, records LoadSaveFileName and
                        // then refreshes dependent UI state before logging the summary at DEBUG.
                        SetDefaultConfig(cmb_DefaultConfigSet.SelectedItem.ToString());
                        strMessage += mResourceManager.GetString("SUCCESS");
                        logLevel = EnumLogLevel.DEBUG;
                        addAll = true;
                        LoadSaveFileName = ofd.FileName;
                        var fileName = Path.GetFileNameWithoutExtension(LoadSaveFileName);
                        // The two interlock fields have their add button state recomputed, because
                        // the load may have changed their values.
                        var list = FieldList?.Where(x => x.Id == SD_INTERLOCK_ID || x.Id == SEQ_INTERLOCK_ID);
                        if (list != null)
                        {
                            foreach (var conf in list)
                            {
                                UpdateAddButtonState(conf);
                            }
                        }
                        var config = FieldList?.FirstOrDefault(x => x.Id == CONFIG_NAME_ID);
                        if (config != null)
                        {
                            // An empty config name is filled from the file name. Loading
                            // "PumpA.bin" with an empty name gives "PumpA" and no warning; a name
                            // of "Main" gives a WARNING about the mismatch with "PumpA".
                            if (string.IsNullOrEmpty(config.Value) || config.Value.Equals(""))
                            {
                                config.Value = fileName;
                            }
                        }
                        if (config != null && !string.Equals(fileName, config.Value))
                        {
                            mConfigurationPlugin.Result(EnumLogLevel.WARNING, string.Format(mResourceManager.GetString("WRNMSG_CONFIG_NAME_MISMATCH"), config.Value, fileName));
                        }
                        mConfigurationPlugin.Result(logLevel, strMessage);
                    }

                    // The working directory is put back only after a confirmed dialog.
                    Environment.CurrentDirectory = oldPath;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the exception object only; no summary line is added.
                mConfigurationPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex);
            }
            finally
            {
                load = false;
                GeneralMethods.CursorAnimation(CursorState.NORMAL);
                if (addAll == false)
                {
                    strMessage += mResourceManager.GetString("FAILED");
                    logLevel = EnumLogLevel.ERROR;
                    mConfigurationPlugin.Result(logLevel, strMessage);
                }
            }
        }

        /// <summary>
        /// The confirmation prompt appears only when there is something to clear: stored parameter
        /// sets or any selected field.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            // if you have some thing to clear then show warning else Do nothing
            if (ConfigGeneralMethods.ConfigParamSet.Count > 0 ||
                (FieldList != null && FieldList.Any(f => f.IsSelected) == true))
            {
                if (RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_CLEAR_ALL"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    ClearAllFromUi();
                    // The master checkbox is checked when every visible field is either selected
                    // or unselected but disabled. With three visible fields, two selected and one
                    // disabled, 3 equals 3 and it is checked. An enabled, unselected visible field
                    // unchecks it. With no visible fields, 0 equals 0, so it is checked.
                    fieldMainCheckBox.IsChecked = FieldList != null && FieldList.Count(c => c.IsSelected && c.Visible == Visibility.Visible ||
                        c.IsSelected == false && c.IsEnabled == false && c.Visible == Visibility.Visible) ==
                        FieldList.Count(c => c.Visible == Visibility.Visible);
                }
            }
        }

        /// <summary>
        /// Like Save, this requires ValidateUI and calls BtnSave_Click before showing the .hex save
        /// dialog.
        /// </summary>
        private void BtnGenerate_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateUI())
            {
                return;
            }

            BtnSave_Click(null, null);
            // The DEBUG start value is overwritten on each path, and the finally block logs the
            // summary on every path.
            var logLevel = EnumLogLevel.DEBUG;
            var strMessage = string.Empty;

            if (mDevice != null)
            {
                strMessage = ((RalsanixDevice)mDevice).Name + " " + ((RalsanixDevice)mDevice).SerialNumber + ";";
            }

            strMessage = strMessage + mResourceManager.GetString("MSG_SAVE_HEX_CONFIG") + ";";
            try
            {
                var oldPath = Environment.CurrentDirectory;
                var sfd = new System.Windows.Forms.SaveFileDialog
                {
                    AddExtension = true,
                    Filter = mResourceManager.GetString("HEXFILES_TEXT") + " (*.hex)|*.hex"
                };

                if (System.Windows.Forms.DialogResult.OK == sfd.ShowDialog())
                {
                    GeneralMethods.CursorAnimation(CursorState.WAIT);

                    // The result of SaveHexConfig is not checked; it counts as success unless it
                    // throws.
                    SaveHexConfig(sfd.FileName);
                    strMessage += mResourceManager.GetString("SUCCESS");
                    logLevel = EnumLogLevel.DEBUG;

                    // The cursor returns to NORMAL before the modal success box is shown.
                    GeneralMethods.CursorAnimation(CursorState.NORMAL);

                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("INFOMSG_FILE_SAVE_SUCCESS"),
                            MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // A cancelled dialog is logged as FAILED at ERROR level, unlike Save, where a
                    // cancel logs nothing.
                    strMessage += mResourceManager.GetString("FAILED");
                    logLevel = EnumLogLevel.ERROR;
                    GeneralMethods.CursorAnimation(CursorState.NORMAL);
                }

                Environment.CurrentDirectory = oldPath;
            }
            catch (Exception ex)
            {
                // On an exception the exception is logged, the cursor is restored and a failure
                // box is shown; the finally block then logs the FAILED summary.
                strMessage += mResourceManager.GetString("FAILED");
                logLevel = EnumLogLevel.ERROR;
                mConfigurationPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex);
                GeneralMethods.CursorAnimation(CursorState.NORMAL);
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("INFOMSG_FILE_SAVE_FAIL"),
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                mConfigurationPlugin.Result(logLevel, strMessage);
            }
        }

        #endregion Load Save Event

        #region Configuration Event

        // used when group data checkbox is check or uncheck
        private void FieldMainCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GeneralMethods.CursorAnimation(CursorState.WAIT);
                if (FieldList != null && FieldList.Count != 0)
                {
                    bool? addAll = null;
                    // The address fields get EnableDisableSacParams with true before the loop and
                    // false after it, so the loop runs with the address fields adjusted.
                    var mainDynamicAddressList = GetAddressFields();
                    EnableDisableSacParams(ref mainDynamicAddressList, true);
                    // addAll becomes false when no visible address field is disabled; otherwise it
                    // stays null. It is passed by reference, so AddRemoveFromScreen can change it
                    // between fields.
                    if (!mainDynamicAddressList.Any(f => f.IsEnabled == false && f.Visible == Visibility.Visible))
                    {
                        addAll = false;
                    }

                    foreach (var field in FieldList)
                    {
                        // A field is toggled only when its selection differs from the master
                        // checkbox, it is enabled, and it is visible. The notes field is the
                        // exception and is toggled even when collapsed.
                        if (field.IsSelected != fieldMainCheckBox.IsChecked && field.IsEnabled &&
                            ((field.Id == NOTES_ID && field.Visible == Visibility.Collapsed) ||
                            field.Visible == Visibility.Visible))
                        {
                            AddRemoveFromScreen(field, ref addAll);
                        }
                    }

                    // HandleNotesConfig runs once, after every field has been toggled.
                    HandleNotesConfig();
                    EnableDisableSacParams(ref mainDynamicAddressList, false);
                }
            }
            catch (Exception ex)
            {
                // Errors here are passed to Result with an extra false argument, unlike the file
                // handlers.
                mConfigurationPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex, false);
            }
            finally
            {
                GeneralMethods.CursorAnimation(CursorState.NORMAL);
            }
        }

        #endregion Configuration Event

        #region ComboBox Event

        private void Cmb_DeviceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The device type can be changed only when no device is connected, and only for a real
            // selection (index 0 or more).
            if (mDevice == null && (sender as ComboBox).SelectedIndex >= 0)
            {
                // When AllowOperation is set, the user must confirm. Without it, the change is
                // applied directly through the else branch.
                if (AllowOperation && callBack == false)
                {
                    if (RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_DEVICE_TYPE_CHANGE"),
                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        // If the user declines, the selection is set back to the combo's Text,
                        // which raises SelectionChanged again. callBack makes that second call
                        // only clear the flag, rather than prompting again.
                        callBack = true;
                        (sender as ComboBox).SelectedItem = (sender as ComboBox).Text;
                        e.Handled = false;
                        return;
                    }
                    // SetDeviceType receives the new type from SelectedItem and the previous type
                    // from Text, both converted from their descriptions.
                    SetDeviceType((sender as ComboBox).SelectedItem.ToString().GetValueFromDescription<ConfigDeviceType>(), (sender as ComboBox).Text.GetValueFromDescription<ConfigDeviceType>());
                }
                else if (callBack == false)
                {
                    SetDeviceType((sender as ComboBox).SelectedItem.ToString().GetValueFromDescription<ConfigDeviceType>(), (sender as ComboBox).Text.GetValueFromDescription<ConfigDeviceType>());
                }
                else
                {
                    callBack = false;
                }
            }
        }

        private void Cmb_ConfigSet_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender != null && (sender as ComboBox).SelectedIndex >= 0)
            {
                // The prompt is considered only when CompareConfig reports a difference for the
                // set named by the combo's Text.
                if (!CompareConfig((sender as ComboBox).Text))
                {
                    if (FieldList != null)
                    {
                        // prompt user
                        if (FieldList.Exists(c => c.IsSelected) || ConfigGeneralMethods.ConfigParamSet.ContainsKey((sender as ComboBox).Text))
                        {
                            // No prompt appears while read or callBack is set. Declining reverts
                            // the selection the same way as the device type combo box, with
                            // callBack guarding the call that the revert raises.
                            if (read == false && callBack == false &&
                                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_CONFIG_CHANGE"),
                                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                            {
                                callBack = true;
                                (sender as ComboBox).SelectedItem = (sender as ComboBox).Text;
                                e.Handled = false;
                            }
                        }
                    }

                    // read is cleared after this comparison, so it suppresses at most one prompt.
                    read = false;
                }

                // currentConfigSelected follows the selected item; LoadButton_Click later passes
                // it to ResetConfig for single-file loads.
                currentConfigSelected = (sender as ComboBox).SelectedItem.ToString();

                // The default combo box is given index 0 when it has no selection and is then set
                // to DefaultConfig; the parent combo box is also given index 0 when it has no
                // selection.
                if (cmb_DefaultConfigSet.SelectedIndex < 0)
                {
                    cmb_DefaultConfigSet.SelectedIndex = 0;
                }

                cmb_DefaultConfigSet.SelectedItem = DefaultConfig;

                if (cmb_ParentConfigSet.SelectedIndex < 0)
                {
                    cmb_ParentConfigSet.SelectedIndex = 0;
                }

                // The load flag is raised while SetSelectedConfig runs and then set back.
                bool wasLoad = load;
                // The earlier value of load is restored, so a flag set by LoadButton_Click
                // survives a selection change made during loading.
                load = true;

                // SetSelectedConfig receives the new set from SelectedItem and the previous set
                // from Text.
                SetSelectedConfig((sender as ComboBox).SelectedItem.ToString(), (sender as ComboBox).Text, false);
                load = wasLoad;

                fieldMainCheckBox.IsChecked = FieldList != null && FieldList.Count(c => c.IsSelected && c.Visible == Visibility.Visible ||
                 c.IsSelected == false && c.IsEnabled == false && c.Visible == Visibility.Visible) ==
                 FieldList.Count(c => c.Visible == Visibility.Visible);

                // callBack is cleared here as well, so one declined prompt does not suppress later
                // ones.
                callBack = false;
            }
        }

        #endregion ComboBox Event

        #region CheckBox Event

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GeneralMethods.CursorAnimation(CursorState.WAIT);

                // The clicked checkbox's DataContext is the field item it is bound to.
                var config = (sender as CheckBox).DataContext as ConfigFieldsItem;

                // Address-mode parameters go through AddAddressModeParam. Other fields update
                // their dependants through SetDependantConfig and then have their value cleared.
                if (ConfigGeneralMethods.AddressModeParams.Exists(a => a.Id == config.Id))
                {
                    AddAddressModeParam(config);
                }
                else
                {
                    SetDependantConfig(config);
                    // The value is cleared only when IsChecked is false; an indeterminate (null)
                    // state keeps it.
                    config.Value = (sender as CheckBox).IsChecked == false ? string.Empty : config.Value;
                }

                // The master checkbox uses the same visible-field rule as in the clear and
                // set-change handlers.
                fieldMainCheckBox.IsChecked = FieldList != null && FieldList.Count(c => c.IsSelected && c.Visible == Visibility.Visible ||
                    c.IsSelected == false && c.IsEnabled == false && c.Visible == Visibility.Visible) ==
                    FieldList.Count(c => c.Visible == Visibility.Visible);
            }
            catch (Exception ex)
            {
                // Errors here are passed to Result with the extra false argument, as in the master
                // checkbox handler.
                mConfigurationPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex, false);
            }
            finally
            {
                GeneralMethods.CursorAnimation(CursorState.NORMAL);
            }
        }

        #endregion CheckBox Event
        #endregion Event Methods
    }
}
