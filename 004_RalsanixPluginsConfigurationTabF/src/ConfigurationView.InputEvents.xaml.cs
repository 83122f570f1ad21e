/*
 * Handles events and follow-up logic for the configuration tab: checking the loaded SELDELIN
 * program against the known program set, keeping the program type and name combo boxes in step
 * with it, copying matching program files into the simulator folder, filtering typed and pasted
 * text, exporting the configuration to a text file, rebuilding the legacy code, and routing
 * multi-field combo selections. The methods share `GeneralMethods.SeldelinProgramData`,
 * `GeneralMethods.SeldelinProgramSet` and `FieldList`. They find controls by name, using the
 * `CTRL_VALUE` resource prefix, then a field id, then an optional "_" and a 1-based sub-field
 * index. `HandleSeldelinConfig` reports any problem first and then always calls
 * `UpdateSeldelinComboBoxes(false)`, so the combos are refreshed after every check. Failures are
 * reported through `mConfigurationPlugin.Result`; most handlers catch their own exceptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralsanix.PluginLoader;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.ErrorProvider;
using System.Text;
using System.Windows.Threading;
using Ralsanix.Interfaces;
using System.Reflection;
using Ralsanix.Common.SimuResource;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;
using System.Globalization;
using Newtonsoft.Json;


namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for Configuration Tab View.
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        /// <summary>
        /// Handles the seldelin configuration.
        /// </summary>
        private void HandleSeldelinConfig()
        {
            // A program name in the shared data means a program was loaded, and it is checked
            // against the set. With no name, only the type field decides whether an error is
            // reported.
            if (!string.IsNullOrEmpty(GeneralMethods.SeldelinProgramData.ProgName))
            {
                // An error is reported when no set entry has exactly this name (case-sensitive
                // `Equals`) or when the first entry with it has no `HexData`. If names repeat,
                // only the first match counts.
                if (!GeneralMethods.SeldelinProgramSet.Any(x => x.ProgName.Equals(GeneralMethods.SeldelinProgramData.ProgName))
                    || GeneralMethods.SeldelinProgramSet.First(x => x.ProgName.Equals(GeneralMethods.SeldelinProgramData.ProgName)).HexData == null)
                {
                    // The last argument, `true`, is the same value every user-facing message in
                    // this class passes.
                    this.mConfigurationPlugin.Result(EnumLogLevel.Error, this.mResourceManager.GetString("ERRMSG_PROGRAM_NOT_PRESENT"), null, true);
                }
                else
                {
                    // The program exists and has data, so its CRC is compared with the CRC of the
                    // first set entry of the same name. A mismatch only warns; the program stays
                    // in use.
                    if (!GeneralMethods.SeldelinProgramData.ProgramCrc.Equals(GeneralMethods.SeldelinProgramSet.First(x => x.ProgName.Equals(GeneralMethods.SeldelinProgramData.ProgName)).ProgramCrc))
                    {
                        this.mConfigurationPlugin.Result(EnumLogLevel.Warning, this.mResourceManager.GetString("WRNMSG_PROGRAM_MODIFIED"), null, true);
                    }
                }
            }
            else
            {
                // No program name, but the type field is "SELDELIN": the selected program could not be
                // found.
                if (this.FieldList.First(x => x.Id == ConfigurationView.PROGRAM_TYPE_ID).Value.Equals(this.mResourceManager.GetString("OPTION_SELDELIN_PROGRAM_TYPE")))
                {
                    this.mConfigurationPlugin.Result(EnumLogLevel.Error, this.mResourceManager.GetString("ERRMSG_SELECTED_SELDELIN_NOT_FOUND"), null, true);
                }
            }

            // Runs after every branch, including the error ones, so the combos always match the
            // current field and program data.
            this.UpdateSeldelinComboBoxes(false);
        }

        /// <summary>
        /// Updates the seldelin combo boxes.
        /// </summary>
        /// <param name="fromFile">if set to <c>true</c> [from file].</param>
        private void UpdateSeldelinComboBoxes(bool fromFile)
        {
            // The name combo is the second sub-field of the multi-field, so its control name
            // carries the "_2" suffix. The type combo is named by its id alone. A found control
            // that is not a `ComboBox` makes the cast throw.
            ComboBox programNameCombo = (ComboBox)this.FindName(this.mResourceManager.GetString("CTRL_VALUE") + ConfigGeneralMethods.SELDELIN_PROGRAM_ID.ToString() + "_2");
            ComboBox programTypecombo = (ComboBox)this.FindName(this.mResourceManager.GetString("CTRL_VALUE") + ConfigurationView.PROGRAM_TYPE_ID.ToString());

            // If either control is missing, neither combo is changed.
            if (programNameCombo != null && programTypecombo != null)
            {
                // The type combo shows index 1 only for the SELDELIN option, and index 0 for every
                // other value.
                programTypecombo.SelectedIndex = this.FieldList.First(x => x.Id == ConfigurationView.PROGRAM_TYPE_ID).Value.Equals(this.mResourceManager.GetString("OPTION_SELDELIN_PROGRAM_TYPE")) ? 1 : 0;

                // Index 0 is the non-SELDELIN case. The name combo goes back to its first entry,
                // and the program data is not consulted.
                if (programTypecombo.SelectedIndex == 0)
                {
                    // For the non-SELDELIN type, the name combo is reset to its first entry and
                    // nothing else is changed.
                    programNameCombo.SelectedIndex = 0;
                    return;
                }

                // When not called from a file load, a loaded name missing from the list is
                // appended first, so the `IndexOf` below finds it.
                if (!fromFile)
                {
                    if (!string.IsNullOrEmpty(GeneralMethods.SeldelinProgramData.ProgName) && !programNameCombo.Items.Contains(GeneralMethods.SeldelinProgramData.ProgName))
                    {
                        programNameCombo.Items.Add(GeneralMethods.SeldelinProgramData.ProgName);
                    }

                    // An empty name selects index 1. Otherwise the name's position is used; for
                    // example, with two items and a new name, the name becomes item 2 and item 2
                    // is selected.
                    programNameCombo.SelectedIndex = string.IsNullOrEmpty(GeneralMethods.SeldelinProgramData.ProgName) ? 1 : programNameCombo.Items.IndexOf(GeneralMethods.SeldelinProgramData.ProgName);
                }
                else
                {
                    // Loading from a file adds no items. A name not already listed makes `IndexOf`
                    // return -1, which clears the selection. An empty name leaves the current
                    // selection untouched.
                    if (fromFile && !string.IsNullOrEmpty(GeneralMethods.SeldelinProgramData.ProgName))
                    {
                        programNameCombo.SelectedIndex = programNameCombo.Items.IndexOf(GeneralMethods.SeldelinProgramData.ProgName);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the seldelin program.
        /// </summary>
        private void CopySeldelinPrograms(string directory)
        {
            // The outer try covers setup steps such as resolving the device type, the entry
            // assembly path and the directory listing. Each file has its own try, so one bad file
            // does not stop the rest.
            try
            {
                // Without a field of id 700 the method returns before the shared program data is
                // replaced.
                if (!this.FieldList.Any(x => x.Id == 700))
                {
                    return;
                }

                // The shared program data is replaced by a new instance before any file is read,
                // whatever the outcome of the copy.
                GeneralMethods.SeldelinProgramData = new SeldelinProgram();

                // The device description comes from the selected combo item, or from the
                // description of `GeneralMethods.DeviceType` when nothing is selected. It is
                // mapped back to a `ConfigDeviceType` value, and the enum name is taken. That name
                // is both the target folder name and the value compared with each file's header.
                string deviceType = Enum.GetName((typeof(ConfigDeviceType)), (string.IsNullOrEmpty(this.cmb_DeviceType.SelectedItem?.ToString()) ? GeneralMethods.DeviceType.GetDescription() : this.cmb_DeviceType.SelectedItem?.ToString()).GetValueFromDescription<ConfigDeviceType>());

                // The target folder is <parent of the application
                // folder>\RalsanixLink_Simulator\<device type>.
                string destinationDir = Directory.GetParent(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location))?.ToString() + "\\RalsanixLink_Simulator\\" + deviceType;

                // `GetFiles` with a pattern searches only the top level of the directory, so
                // subfolders are not copied.
                string[] files = Directory.GetFiles(directory, this.mResourceManager.GetString("EXTENSION_FILTER_SELDELIN"));
                MessageBoxResult msgClicked = MessageBoxResult.None;

                // `CreateDirectory` also creates any missing parent folders. The folder is created
                // even when no file matches.
                if (!Directory.Exists(destinationDir))
                {
                    Directory.CreateDirectory(destinationDir);
                }

                // `result` is filled through the dialog's out parameter. Once it is true, later
                // files that already exist are not prompted for; they reuse the answer last stored
                // in `msgClicked`.
                bool result = false;
                msgClicked = MessageBoxResult.None;
                if (files.Length > 0)
                {
                    foreach (string filePath in files)
                    {
                        try
                        {
                            // Each file is decrypted and deserialized as a project. Unreadable
                            // text, bad JSON or a missing header throws, and that one file is
                            // logged and skipped.
                            string file = EncoderDecoder.DecryptCipherTextToPlainText(File.ReadAllText(filePath));
                            ProjectFileJson projectInfo = JsonConvert.DeserializeObject<ProjectFileJson>(file, GeneralMethods.JsonSerializerSettings);
                            // A file is accepted when its header device type equals the current
                            // enum name. It is also accepted when the current device passes one of
                            // the family checks and the header carries that family's resource
                            // name.
                            if (projectInfo.ProjectHeaderData.DeviceType.Equals(deviceType)
                            || (GeneralMethods.IsDeviceXbmcu(0) && projectInfo.ProjectHeaderData.DeviceType.Equals(this.mResourceManager.GetString("DEVICE_XBM")))
                            || (GeneralMethods.IsDeviceCbmcu() && projectInfo.ProjectHeaderData.DeviceType.Equals(this.mResourceManager.GetString("DEVICE_CBM")))
                            || (GeneralMethods.IsDevicePb3() && projectInfo.ProjectHeaderData.DeviceType.Equals(this.mResourceManager.GetString("DEVICE_PB3")))
                            || (GeneralMethods.DeviceType == ConfigDeviceType.SRC && projectInfo.ProjectHeaderData.DeviceType.Equals(this.mResourceManager.GetString("DEVICE_SRC"))))
                            {
                                // A file is overwritten without asking only when no file of the
                                // same name exists in the target folder or an earlier dialog has
                                // set `result`.
                                if (File.Exists(Path.Combine($@"{destinationDir}", Path.GetFileName(filePath))))
                                {
                                    if (!result)
                                    {
                                        // The normal cursor is shown while the dialog waits for
                                        // the user, and the wait cursor is restored afterwards.
                                        GeneralMethods.CursorAnimation(CursorState.Normal);
                                        msgClicked = RalsanixMessageBox.Show(
                                        this.mResourceManager.GetString("MSG_HEADER"),
                                        string.Format(this.mResourceManager.GetString("MSG_SELDELIN_EXIST"), Path.GetFileName(filePath)),
                                        MessageBoxButton.YesNo,
                                        MessageBoxImage.Question,
                                        Application.Current.MainWindow, out result, false, true);

                                        GeneralMethods.CursorAnimation(CursorState.Wait);
                                    }

                                    // "No" skips this file. Any other value, including `None` when
                                    // no dialog was ever shown, goes on to the copy.
                                    if (msgClicked == MessageBoxResult.No)
                                    {
                                        continue;
                                    }
                                }
                                // `File.Copy` is called with overwrite set to true, so a file
                                // already in the target folder is replaced rather than causing an
                                // exception.
                                File.Copy(filePath, Path.Combine($@"{destinationDir}", Path.GetFileName(filePath)), true);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Two entries are logged: a message naming the failed file, then the
                            // exception itself with the flag set to false.
                            this.mConfigurationPlugin.Result(EnumLogLevel.Error, string.Format(this.mResourceManager.GetString("ERRMSG_COPY_SELDELIN_PROGRAM"), Path.GetFileName(filePath)), null, true);
                            mConfigurationPlugin.Result(EnumLogLevel.Error, string.Empty, ex, false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached only for failures outside the per-file loop. It logs the same
                // message-then-exception pair as the per-file catch.
                this.mConfigurationPlugin.Result(EnumLogLevel.Error, this.mResourceManager.GetString("ERRMSG_COPY_SELDELIN"), null, true);
                mConfigurationPlugin.Result(EnumLogLevel.Error, string.Empty, e, false);
            }
        }

        /// <summary>
        /// To enable disable Sacparams
        /// </summary>
        /// <param name="lstConfig">Configuration Field</param>
        /// <param name="isEnable">bool</param>
        private void EnableDisableSacParams(ref List<ConfigFieldsItem> lstConfig, bool isEnable)
        {
            // `IsChecked` is a nullable bool, so the indeterminate (null) state does not count as
            // unchecked and leaves every item unchanged.
            if (fieldMainCheckBox.IsChecked == false)
            {
                foreach (var item in lstConfig)
                {
                    // Only items whose id appears in `BsacParams` are switched, and id 0x13 keeps
                    // its state. The list items are changed in place.
                    if (ConfigGeneralMethods.BsacParams.Any(c => c.Id == item.Id && c.Id != 0x13))
                    {
                        item.IsEnabled = isEnable;
                    }
                }
            }
        }

        /// <summary>
        /// To create notification message export configraiton file
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Arguments</param>
        private void btnExportConfig_Click(object sender, RoutedEventArgs e)
        {
            // A failed UI validation stops the export before any dialog opens.
            if (!this.ValidateUI())
            {
                return;
            }

            try
            {
                // The dialog's default file name comes from the config name field. It is empty
                // when the field or `FieldList` is missing.
                ConfigFieldsItem configName = this.FieldList?.FirstOrDefault(x => x.Id == ConfigurationView.CONFIG_NAME_ID);
                string exportFileName = configName != null ? configName.Value : string.Empty;

                string eventLog = string.Empty;
                // The log line is built as the export message followed by ";", then "SUCCESS" or
                // "FAILED".
                eventLog += this.mResourceManager.GetString("MSG_EXPORT_CONFIG") + ";";
                EnumLogLevel notifyType;

                System.Windows.Forms.SaveFileDialog exportDialog = new System.Windows.Forms.SaveFileDialog
                {
                    AddExtension = true,
                    Filter = this.mResourceManager.GetString("BINFILES_TEXT") + " (*.txt)|*.txt",
                    FileName = exportFileName
                };

                // Cancelling the dialog ends the export without writing or logging anything.
                if (System.Windows.Forms.DialogResult.OK == exportDialog.ShowDialog())
                {
                    ConfigNameValidationRule alphaNumeric = new ConfigNameValidationRule();

                    // Only the name without its extension is validated; for example, "Site 1.txt"
                    // is checked as "Site 1".
                    string fileName = Path.GetFileNameWithoutExtension(exportDialog.FileName);

                    if (!alphaNumeric.Validate(fileName, CultureInfo.CurrentCulture).IsValid)
                    {
                        string message = this.mResourceManager.GetString("ERRMSG_UNABLE_EXPORT_CONFIG_FILE");
                        RalsanixMessageBox.Show(
                                this.mResourceManager.GetString("MSG_HEADER"), message, MessageBoxButton.OK, MessageBoxImage.Stop, Application.Current.MainWindow, false);
                        return;
                    }

                    // The config name field takes the chosen file name before the export text is
                    // generated.
                    if (configName != null)
                    {
                        configName.Value = fileName;
                    }

                    GeneralMethods.CursorAnimation(CursorState.Wait);

                    // A null or empty result counts as a failure, and nothing is written to disk.
                    string fileData = this.GenerateExportText(exportDialog.FileName);

                    if (!string.IsNullOrEmpty(fileData))
                    {
                        File.WriteAllText(exportDialog.FileName, fileData);

                        // The cursor is reset before the success dialog so the dialog is not shown
                        // under the wait cursor.
                        GeneralMethods.CursorAnimation(CursorState.Normal);

                        eventLog += this.mResourceManager.GetString("SUCCESS");

                        notifyType = EnumLogLevel.Info;
                        RalsanixMessageBox.Show(
                                this.mResourceManager.GetString("MSG_HEADER"), this.mResourceManager.GetString("MSG_EXPORT_CONFIG"), MessageBoxButton.OK, MessageBoxImage.Information, Application.Current.MainWindow, false);
                    }
                    else
                    {
                        eventLog += this.mResourceManager.GetString("FAILED");
                        notifyType = EnumLogLevel.Error;
                    }

                    // `notifyType` is set in both branches above, so this runs for success and
                    // failure alike.
                    this.mConfigurationPlugin.Result(notifyType, eventLog, null, true);
                }
            }
            catch (Exception x)
            {
                // On an exception the detailed entry is logged first, then a plain "FAILED"
                // message.
                GeneralMethods.CursorAnimation(CursorState.Normal);
                this.mConfigurationPlugin.Result(EnumLogLevel.Error, string.Empty, x, true);
                this.mConfigurationPlugin.Result(EnumLogLevel.Error, this.mResourceManager.GetString("FAILED"), null, true);
            }
            finally
            {
                // The `finally` block also restores the cursor on the early return after an
                // invalid name and on the success path.
                GeneralMethods.CursorAnimation(CursorState.Normal);
            }
        }

        /// <summary>
        ///  To set default value in mac field
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Arguments</param>
        private void Tmac_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box with empty or whitespace-only text puts back the default MAC value.
            // `IsNullOrWhiteSpace` alone would cover both checks.
            if (string.IsNullOrEmpty((sender as TextBox).Text) || string.IsNullOrWhiteSpace((sender as TextBox).Text))
            {
                (sender as TextBox).Text = ConfigurationView.DEFAULT_MAC;
            }
        }

        /// <summary>
        /// Allowed single byte character
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Arguments</param>
        private void Tvalue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only printable ASCII from space to '~' is let through. A single other character,
            // such as an accented letter, rejects the whole composition.
            e.Handled = !Array.TrueForAll(e.Text.ToCharArray(), c => c >= ' ' && c <= '~');
        }

        /// <summary>
        /// To proceed textchanged action if not in loading phase/
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Arguments</param>
        private void Tvalue_LostFocus(object sender, RoutedEventArgs e)
        {
            // Lost focus passes true and `Tvalue_TextChanged` passes false, so `HandleTextChanged`
            // can tell the two triggers apart.
            this.HandleTextChanged(sender as TextBox, true);
        }

        /// <summary>
        /// Preview text input command handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Arguments</param>
        private void TxBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only characters are checked, so digits and dots in any order are allowed here; for
            // example, "1..2" is not blocked at this step.
            Regex regex = new Regex("[^0-9.]");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Copy event handler to check digits
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Arguments</param>
        private void TxBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Non-text clipboard data is refused outright. Text containing any character besides
            // digits and dots cancels the whole paste rather than filtering it.
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                string text = (string)e.DataObject.GetData(DataFormats.Text);
                Regex regex = new Regex("[^0-9.]");
                if (regex.IsMatch(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Partner bluetooth key event handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Arguments</param>
        private void BluetoothKey_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed characters must be digits, and a "0" typed at the start of the box is refused.
            TextBox textBox = sender as TextBox;
            Regex regex = new Regex("[^0-9]");
            // Any character other than 0-9 rejects the input.
            if (regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
            else if (e.Text == "0" && textBox.CaretIndex == 0)
            {
                // Input cant start with 0
                e.Handled = true;
            }
        }

        /// <summary>
        /// Paste event handler for bluetooth key partner
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Arguments</param>
        private void BluetoothKey_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Pasting follows the same rules as typing. Only the first character of the pasted
            // text is checked for zero, whatever the caret position: "05" is refused, while "50"
            // is accepted.
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                string text = (string)e.DataObject.GetData(DataFormats.Text);
                Regex regex = new Regex("[^0-9]");
                if (regex.IsMatch(text))
                {
                    e.CancelCommand();
                }
                else if (!string.IsNullOrEmpty(text) && text[0] == '0')
                {
                    // Input cant start with 0
                    e.CancelCommand();
                }
            }
            else
            {
                // Non-text data is refused, so only plain text can be pasted into this box.
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Lost focus event handler for battery telemetry value textbox.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">Rounted event args</param>
        private void BatteryTelValue_LostFocus(object sender, RoutedEventArgs e)
        {
            // A sender that is not a `TextBox` is ignored.
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                // Parsing and handling happen only after the box passes validation.
                if (this.Validate(textBox))
                {
                    // The name must be the prefix, a numeric id, "_" and a number. For example,
                    // the prefix followed by "13_2" gives id 13 and index 2; any other shape is
                    // skipped.
                    string[] fromToBases = textBox.Name.Split(new char[] { '_' });
                    int actFromBase;
                    uint id;
                    if (fromToBases.Length == 2
                        && int.TryParse(fromToBases[1], out actFromBase)
                        && uint.TryParse(fromToBases[0].Substring(this.mResourceManager.GetString("CTRL_VALUE").Length), out id))
                    {
                        // Only id 13 is handled. The index from the name and the trimmed text are
                        // passed on, with the text box itself as the source.
                        if (id == 13)
                        {
                            this.HandleBatteryLevelConfig(textBox, actFromBase, textBox.Text.Trim());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To proceed textchanged action if not in loading phase
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Arguments</param>
        private void Tvalue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs for every text change and passes false, unlike the lost-focus handler.
            this.HandleTextChanged(sender as TextBox, false);
        }

        /// <summary>
        ///  To update Legecy Code
        /// </summary>
        /// <param name="id">Identifier</param>
        private void UpdateLegacyCode(uint id)
        {
            // Nothing is changed while the `load` flag is set.
            if (!this.load)
            {
                // `First` throws if no field has the given id.
                string chvalue = this.FieldList.First(f => f.Id == id).Value;
                TextBox lcode = (TextBox)this.FindName(this.mResourceManager.GetString("CTRL_VALUE") + ConfigurationView.REM_LEGACY_CODE_ID.ToString());

                // For the channel id, the code becomes the channel value in hex (at least two
                // digits) followed by four characters from position 2 of the current text. For
                // example, channel "10" and text "FF1234" give "0A" + "1234". The text must be at
                // least six characters long, and a value above 255 gives more than two hex digits.
                if (lcode != null && lcode.IsEnabled && id == ConfigurationView.CHANNEL_ID && !string.IsNullOrEmpty(chvalue))
                {
                    this.FieldList.Find(f => f.Id == ConfigurationView.REM_LEGACY_CODE_ID).Value = long.Parse(chvalue).ToString("X2") + lcode.Text.Substring(2, 4);
                }
                else if (lcode != null && lcode.IsEnabled && id == 17)
                {
                    // For id 17, the first two characters are kept and the field value is
                    // appended; for example, text "0A1234" with value "5678" gives "0A5678". Only
                    // the `FieldList` value is set here, not the text box.
                    this.FieldList.Find(f => f.Id == ConfigurationView.REM_LEGACY_CODE_ID).Value = lcode.Text.Substring(0, 2) + chvalue;
                }
            }
        }

        /// <summary>
        /// To Set Legecy Code
        /// </summary>			
        private void SetLegacyCode()
        {
            // Checking field 705 also requires that field to exist, or `First` throws.
            if (this.FieldList.Any(f => f.Id == ConfigurationView.REM_LEGACY_CODE_ID))
            {
                if (!string.IsNullOrEmpty(this.FieldList.First(f => f.Id == 705).Value))
                {
                    // Only the legacy mode option triggers the change. Any other value leaves the
                    // controls as they are.
                    if (this.FieldList.First(f => f.Id == 705).Value.Equals(this.mResourceManager.GetString("OPTION_LEGACY_MODE")))
                    {
                        this.SetControlForLegacyCode(false);
                    }
                }
            }
        }

        /// <summary>
        /// switch checkbox click event handler.
        /// </summary>
        /// <param name="sender">Switch checbox.</param>
        /// <param name="e">Event Args</param>
        private void Switch_Click(object sender, RoutedEventArgs e)
        {
            // Forwards to the shared switch logic with the flags `true` and `false`.
            this.SwitchRelayPress(sender as CheckBox, true, false);
        }

        /// <summary>
        /// event handler for muti field combobox
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e</param>
        private void MultiField_Combobox_Updated(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The name is split on "_". The part before it, minus the prefix, is the config
                // id; the part after is a 1-based sub-field index used as `SubConfig[fieldIndex -
                // 1]`. A sender that is not a `ComboBox` throws, and the error is logged below.
                ComboBox combo = sender as ComboBox;
                uint configId = Convert.ToUInt32(combo.Name.Split(new char[] { '_' })[0].Substring(this.mResourceManager.GetString("CTRL_VALUE").Length));
                int fieldIndex = int.Parse(combo.Name.Split(new char[] { '_' })[1]);
                // Id 700 is the program type/name multi-field: index 1 is the type and index 2 is
                // the name.
                if (configId == 700)
                {
                    #region Program Type
                    // While the static `handleProgType` flag is set, the selection is not
                    // re-synced.
                    if (!ConfigurationView.handleProgType)
                    {
                        // For the type at index 0 or 2, or an enabled name combo at index 0, the
                        // selection is rebuilt from the displayed text. Empty text clears it to
                        // -1; otherwise the item matching the text is selected. WPF raises
                        // `SelectionChanged` again when this changes the selection.
                        if ((fieldIndex == 1 && (combo.SelectedIndex == 0 || combo.SelectedIndex == 2))
                        || (fieldIndex == 2 && combo.IsEnabled && combo.SelectedIndex == 0))
                        {
                            if (string.IsNullOrEmpty(combo.Text))
                            {
                                combo.SelectedIndex = -1;
                            }
                            else
                            {
                                combo.SelectedItem = combo.Text;
                            }

                            // `e.Handled` is left false so the routed event keeps travelling.
                            e.Handled = false;
                        }
                    }
                    #endregion
                    // With nothing selected, the sub-field is set to an empty string and
                    // `HandleMultiField` is not called.
                    string value = string.Empty;
                    if (combo.SelectedItem != null)
                    {
                        this.FieldList.First(f => f.Id == configId).SubConfig[fieldIndex - 1].Value = combo.SelectedItem.ToString();
                        // The type combo and the "none" program entry map to an option key. Any
                        // other program name maps to that program's ProgId, so the name must exist
                        // in SeldelinProgramSet or First throws, and the throw is logged below.
                        if (fieldIndex == 1 || (fieldIndex == 2 && combo.SelectedItem.ToString().Equals(this.mResourceManager.GetString("OPTION_NONE"))))
                        {
                            // The option's key is found by its display value. `First` throws when
                            // no option matches the selected text.
                            value = this.FieldList.First(f => f.Id == configId).SubConfig[fieldIndex - 1].Options.First(p => p.Value.Equals(combo.SelectedItem.ToString())).Key;
                        }
                        else if (fieldIndex == 2)
                        {
                            value = GeneralMethods.SeldelinProgramSet.First(x => x.ProgName.Equals(combo.SelectedItem.ToString())).ProgId.ToString();
                        }

                        // Receives the config id, the 1-based index and either the option key or
                        // the program id as text.
                        this.HandleMultiField(configId, fieldIndex, value);
                    }
                    else
                    {
                        this.FieldList.First(f => f.Id == configId).SubConfig[fieldIndex - 1].Value = value;
                    }
                }
                else if (configId == 13)
                {
                    // The battery combo follows the same pattern, but it passes no text box, which
                    // tells `HandleBatteryLevelConfig` the value came from a combo.
                    string value = string.Empty;
                    if (combo.SelectedItem != null)
                    {
                        this.FieldList.First(f => f.Id == configId).SubConfig[fieldIndex - 1].Value = combo.SelectedItem.ToString();
                        // `First` throws if no option's value matches the selection. The exception
                        // is caught by the outer catch.
                        value = this.FieldList.First(f => f.Id == configId).SubConfig[fieldIndex - 1].Options.First(p => p.Value.Equals(combo.SelectedItem.ToString())).Key;
                        this.HandleBatteryLevelConfig(null, fieldIndex, value);
                    }
                    else
                    {
                        this.FieldList.First(f => f.Id == configId).SubConfig[fieldIndex - 1].Value = value;
                    }
                }
                else if (configId == ConfigurationView.JOYSTICK_ID)
                {
                    // Joystick combos are passed on only when an item is selected. A cleared
                    // selection changes nothing.
                    if (combo.SelectedItem != null)
                    {
                        this.HandleJoystickConfig(configId, combo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from parsing or lookups is logged with the `false` flag and with
                // no resource message before it.
                mConfigurationPlugin.Result(EnumLogLevel.Error, string.Empty, ex, false);
            }
        }
    }
}
