/*
 * Handles the configuration view's save, write-to-device and read-from-device actions. Saving
 * copies every field in FieldList, folds in address-mode or group data, and stores the copies as a
 * config set. Writing validates, saves, checks the firmware and builds a byte image through a
 * temporary file before passing it to WriteConfigData. BgConfigUpdate_DoWork takes that image as
 * its argument and writes the name, the SELDELIN program and the configuration. It returns an
 * empty string on success, which its completed handler turns into isConfigSet for the reconnect
 * handlers. Reading fills the view from the device, and the flags read, load and isConfigSet carry
 * state between these steps.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Device;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Device Mode
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class ConfigurationView
    {
        /// <summary>
        /// Returns configuration data when clicking on Push Data
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Any exception while copying or saving is reported as a save failure, and the finally
            // block still puts the cursor back to normal.
            try
            {
                // A null FieldList, or one with no qualifying selected field, saves nothing and
                // shows no message.
                if (FieldList != null)
                {
                    //Notes field value is empty when Notes checkbox is ticked
                    if (FieldList.Any(f => f.IsSelected && ((f.Id == NOTES_ID && !String.IsNullOrEmpty(f.Value)) || (f.Id != NOTES_ID))))
                    {
                        // When the read flag is set, UI validation is skipped; BtnRead_Click
                        // clears this flag at its end, so later saves are validated again.
                        if (read || ValidateUI())
                        {
                            // The waiting cursor is set only once validation has passed, but the
                            // finally block resets it on every path.
                            GeneralMethods.CursorAnimation(CursorState.Waiting);
                            // Every field is copied, selected or not, and each copy keeps its own
                            // IsSelected, so the stored set mirrors the whole form.
                            List<ConfigFieldsItem> saveDataList = new List<ConfigFieldsItem>();
                            foreach (ConfigFieldsItem item in FieldList)
                            {
                                // groupData is reset for each item so that one field's group data
                                // never carries over to the next copy.
                                Dictionary<uint, List<ConfigFieldsItem>> groupData = null;
                                // Selected fields and address-mode parameters take the first
                                // branch. Only unselected fields can reach the group branch, where
                                // field 590 qualifies only under the OCU check and field 1000 is
                                // excluded even when it is in LcdStatusParams.
                                if (item.IsSelected || ConfigGeneralMethods.AddressModeParams.Exists(a => a.Id == item.Id))
                                {
                                    // The helper may fill groupData through the ref parameter; it
                                    // is used as the copy's GroupConfig below.
                                    SaveAddressModeParams(item, ref groupData);
                                }
                                else if ((item.Id == 590 && GeneralMethods.IsSubDeviceIncludeOCU())
                                    || ((item.Id != 1000 && ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id == item.Id))))
                                {
                                    // Like the address-mode helper, this fills groupData by ref
                                    // for the copy built below.
                                    SaveGroupConfigParams(item, ref groupData);
                                }
                                // For fields with no GroupConfig of their own, anything the
                                // helpers produced is discarded, so the copy's GroupConfig stays
                                // null.
                                if (item.GroupConfig == null)
                                {
                                    groupData = null;
                                }
                                // Description falls back to Name when it is null or empty, so each
                                // saved copy has a non-empty description whenever Name has one.
                                ConfigFieldsItem saveData = new ConfigFieldsItem()
                                {
                                    IsSelected = item.IsSelected,
                                    Id = item.Id,
                                    DeviceType = item.DeviceType,
                                    Iteration = item.Iteration,
                                    DisplayName = item.DisplayName,
                                    DisplayGroup = item.DisplayGroup,
                                    MasterType = item.MasterType,
                                    SubType = item.SubType,
                                    DataType = item.DataType,
                                    ControlType = item.ControlType,
                                    CheckState = item.CheckState,
                                    MaxSelection = item.MaxSelection,
                                    DisplayLength = item.DisplayLength,
                                    Measurement = item.Measurement,
                                    Length = item.Length,
                                    Options = item.Options,
                                    MinValue = item.MinValue,
                                    MaxValue = item.MaxValue,
                                    MinLength = item.MinLength,
                                    MaxLength = item.MaxLength,
                                    Name = item.Name,
                                    Description = String.IsNullOrEmpty(item.Description) ? item.Name.ToString() : item.Description.ToString(),
                                    IsEnabled = item.IsEnabled,
                                    Visible = item.Visible,
                                    IterativeValue = item.IterativeValue,
                                    ChildConfig = item.ChildConfig,
                                    ExtConfig = item.ExtConfig,
                                    GroupConfig = groupData,
                                    SubConfig = item.SubConfig,
                                };
                                // Value is set after the copy exists because GetConfigValue reads
                                // the source item and also receives the new copy by ref.
                                saveData.Value = GetConfigValue(item, true, ref saveData);
                                // The copy goes into the list even if no branch above matched.
                                saveDataList.Add(saveData);
                            }
                            // The list is stored first, and SaveConfigSets then persists the
                            // updated sets; swapping the two would persist the old data.
                            AddUpdateConfigList(saveDataList);
                            SaveConfigSets();
                            //Save fields to file
                            if (sender != null)
                            {
                                // This block runs only for a real button click. BtnWrite_Click
                                // passes a null sender, so an internal save skips the default-set
                                // update, the success message and the file-name reset.
                                SetDefaultConfig(cmb_DefaultConfigSet.SelectedItem.ToString());
                                // The save-pass message is reported only on this user-initiated
                                // path.
                                mConfigurationPlugin.Result(EnumLogLevel.info, mResourceManager.GetString("MSG_SAVE_PASS"), null, true);
                                // The file-name label is reset to the new-file text after a user
                                // save.
                                LoadSaveFileName = mResourceManager.GetString("NEW_CONFIG_FILE");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The first call shows a readable failure message; the second logs the exception
                // itself with empty text and the last flag false.
                mConfigurationPlugin.Result(EnumLogLevel.exception, mResourceManager.GetString("ERRMSG_SAVE_FAIL"), null, true);
                mConfigurationPlugin.Result(EnumLogLevel.exception, String.Empty, ex, false);
            }
            finally
            {
                // The cursor is restored even when validation or the null checks stopped the save
                // before it was set to waiting.
                GeneralMethods.CursorAnimation(CursorState.Normal);
            }
        }

        /// <summary>
        /// Writes configuration data to device
        /// </summary>
        private void BtnWrite_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs before the internal save below, so an invalid form is neither saved
            // nor written.
            if (!ValidateUI())
            {
                return;
            }
            //Save the configuration in case the user forgot to check NOTES
            BtnSave_Click(null, null);
            //Check if firmware switch required
            if (!VerifyFirmwareType())
            {
                // The firmware check comes after the save, so the configuration is already stored
                // even if the write stops here.
                return;
            }
            EnumLogLevel logType;
            // The log line starts as "name serial;write message;" and gets FAILED appended only on
            // the failure branch below.
            string strLog = ((RalsanixDevice)mDevice).Name + " " + ((RalsanixDevice)mDevice).SerialNumber + ";" + mResourceManager.GetString("MSG_WRITE_CONFIG") + ";";
            // The path is relative, so the file lands in the current working directory and is
            // deleted in the finally block.
            string tempFile = "temp.hex";//Temporarily store old format configuration data hex file
            byte[] configData = null;
            try
            {
                GeneralMethods.CursorAnimation(CursorState.Waiting);
                // The selected default set must exist in ConfigParamSet. If it does not,
                // configData stays null, and after the error dialog the code below also logs
                // FAILED.
                if (ConfigGeneralMethods.ConfigParamSet.ContainsKey(cmb_DefaultConfigSet.SelectedItem.ToString()))
                {
                    // ReadConfigData fills configData through the ref parameter, using tempFile as
                    // scratch space.
                    ReadConfigData(tempFile, ref configData);
                }
                else
                {
                    // The cursor is reset before the blocking error dialog.
                    GeneralMethods.CursorAnimation(CursorState.Normal);
                    mConfigurationPlugin.Result(EnumLogLevel.exception, mResourceManager.GetString("ERRMSG_DEFAULT_CONFIG_MISSING") + cmb_DefaultConfigSet.SelectedItem.ToString(), null, true);
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("ERRMSG_DEFAULT_CONFIG_MISSING"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                // An exception leaves configData null or empty, which leads to the failure branch
                // below.
                mConfigurationPlugin.Result(EnumLogLevel.exception, String.Empty, ex, true);
            }
            finally
            {
                // The temporary file is removed whether the build succeeded, failed or threw.
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
            // An empty array is treated like null, so nothing is sent to the device without at
            // least one byte.
            if (configData != null && configData.Length != 0)
            {
                // The image goes to WriteConfigData, and ClearImageData runs right after it
                // returns.
                WriteConfigData(configData, strLog);
                ClearImageData();
            }
            else
            {
                // The failure entry reuses the log prefix built above, with FAILED appended.
                GeneralMethods.CursorAnimation(CursorState.Normal);
                logType = EnumLogLevel.exception;
                strLog += mResourceManager.GetString("FAILED");
                mConfigurationPlugin.Result(logType, strLog, null, true);
            }
        }

        /// <summary>
        /// Performs async device configuration writing using BackgroundWorker
        /// </summary>
        private void BgConfigUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            // errorString is reused by every device call, so the final message carries the text of
            // the last call that set it.
            string errorString = string.Empty;
            // result stays false unless SetConfiguration actually runs and succeeds, so any early
            // skip ends as a failure.
            bool result = false;
            string strMsg = String.Empty;
            int count;
            //Update config name
            if (CanReadWriteConfigName())
            {
                // isBLEPairSupport is set on this worker thread and read later by the completed
                // handler to pick the password key; it is refreshed only when config names are
                // supported.
                isBLEPairSupport = CanBluetoothPairSupport();
                if (mConfigurationPlugin.GetConfigService(mDevice))
                {
                    // If the form has no config-name field, the name step is skipped silently.
                    var configName = FieldList.FirstOrDefault(x => x.Id == CONFIG_NAME_ID);
                    if (configName != null)
                    {
                        // An empty name asks the user to confirm. Answering No returns without
                        // setting e.Result, so the completed handler takes its failure branch and
                        // no success delay runs.
                        if (configName.Value.Equals(""))
                        {
                            MessageBoxResult msgResult = MessageBoxResult.No;
                            // Invoke runs the dialog synchronously on the UI thread, so msgResult
                            // is assigned before it is tested; the cursor is normal while the
                            // dialog is open and waiting again afterwards.
                            Dispatcher.Invoke(() =>
                            {
                                GeneralMethods.CursorAnimation(CursorState.Normal);
                                msgResult = RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("WARNMSG_CONFIG_NAME_NA"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                                GeneralMethods.CursorAnimation(CursorState.Waiting);
                            });
                            // Returning here leaves e.Result unset, which the completed handler
                            // counts as a failure.
                            if (msgResult == MessageBoxResult.No)
                            {
                                return;
                            }
                        }
                        // The name is right-padded with '\0' to the field Length, for example "AB"
                        // with Length 4 becomes "AB\0\0". PadRight never shortens a name that is
                        // already longer.
                        byte[] nameValue = Encoding.Default.GetBytes(configName.Value.PadRight((int)configName.Length, '\0'));
                        // A failure to write the name is only fatal if the user declines to
                        // continue. If the user says Yes, the SELDELIN and configuration writes still
                        // go ahead.
                        if (!mConfigurationPlugin.SetConfigName(mDevice, 3, 9, nameValue, out errorString))
                        {
                            // The device's error text is logged before the user is asked whether
                            // to go on.
                            mConfigurationPlugin.Result(EnumLogLevel.exception, errorString, null, true);
                            //Ask if user want to continue to write configuration
                            MessageBoxResult msgResult = MessageBoxResult.No;
                            Dispatcher.Invoke(() =>
                            {
                                GeneralMethods.CursorAnimation(CursorState.Normal);
                                msgResult = RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("WARNMSG_CONFIG_WRITE_CONTINUE"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                                GeneralMethods.CursorAnimation(CursorState.Waiting);
                            });
                            // On No the worker ends with e.Result unset; on Yes it continues to
                            // the SELDELIN and configuration steps.
                            if (msgResult == MessageBoxResult.No)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            // The config service is requested again here whether or not the name step ran. If it
            // fails, nothing is written and the result stays false.
            if (mConfigurationPlugin.GetConfigService(mDevice))
            {
                if (CanReadWriteSELDELINData())
                {
                    // configError collects the three SELDELIN failures: no program, over the size
                    // limit, or a failed push.
                    bool configError = false;
                    //Prepare hex file
                    byte[] seldelinHexBytes = PrepareSeldelinDataBytes();
                    // A null byte array means there is no program to send, which is reported as
                    // program not found.
                    if (seldelinHexBytes != null)
                    {
                        // The size limit depends on the device family: 24576 bytes for CBMCU
                        // CANopen, CBMCU J1939, RowMotorCAN and SRCUNI (the uni header's region),
                        // and 262144 bytes for XBMCU. A device outside these families always
                        // takes the max-limit error branch, even for a small program.
                        if (((GeneralMethods.IsDeviceCbmcuCanopen() || GeneralMethods.IsDeviceCbmcuJ1939() || GeneralMethods.DeviceType == ConfigDeviceType.RowMotorCAN || GeneralMethods.DeviceType == ConfigDeviceType.DeviceSRCUNI)
                             && seldelinHexBytes.Length <= 24576)
                            || (GeneralMethods.IsDeviceXbmcu() && seldelinHexBytes.Length <= 262144))
                        {
                            // seldelinCrcDevice comes from the last read in BtnRead_Click. Trimmed
                            // CRCs that match mean the device already holds this program, so no
                            // push is made and only an info message is logged.
                            if (!seldelinCrcDevice.Trim().Equals(seldelinCrc.Trim()))
                            {
                                // count is 0 on the first pass and 1 on the second, so the loop
                                // pushes the SELDELIN data exactly twice, with argument 1 then 2, and
                                // stops at the first failure without making the second call.
                                count = 0;
                                //For CBMCU and Motor, there is a CRC issue where it tends to store the SELDELIN data 1 byte off. If the 
                                //initial SELDELIN Push was wrong we just call it again and it fixes it
                                if (((GeneralMethods.IsDeviceXbmcu() || GeneralMethods.IsDeviceCbmcu()) && GeneralMethods.VersionCheck(GeneralMethods.CurrentDeviceInfo.RadioVersion, CBMCU_SSR_SELDELIN_RADIO_VERSION))
                                    || ((GeneralMethods.IsDevicePb3() && GeneralMethods.VersionCheck(GeneralMethods.CurrentDeviceInfo.RadioVersion, PB3_SSR_SELDELIN_RADIO_VERSION)) || GeneralMethods.DeviceType == ConfigDeviceType.RowMotorCAN))
                                {
                                    do
                                    {
                                        if (!mConfigurationPlugin.SetSeldelinData(mDevice, count == 0 ? 1 : 2, 7, seldelinHexBytes, out errorString))
                                        {
                                            mConfigurationPlugin.Result(EnumLogLevel.exception, errorString, null, true);
                                            configError = true;
                                            // The break leaves the loop before count++, so a
                                            // failed first push never makes the second call.
                                            break;
                                        }
                                        count++;
                                    }
                                    while (count < 2);
                                }
                                else if (!mConfigurationPlugin.SetSeldelinData(mDevice, 3, 5, seldelinHexBytes, out errorString))
                                {
                                    // The single-push path reports its error the same way as the
                                    // loop path.
                                    mConfigurationPlugin.Result(EnumLogLevel.exception, errorString, null, true);
                                    configError = true;
                                }
                            }
                            else
                            {
                                // An unchanged program is not an error, so configError stays
                                // false.
                                mConfigurationPlugin.Result(EnumLogLevel.info, mResourceManager.GetString("INFOMSG_SELDELIN_DATA_EXIST"), null, true);
                            }
                        }
                        else
                        {
                            // Oversized programs, and devices outside the listed families, end up
                            // here.
                            mConfigurationPlugin.Result(EnumLogLevel.exception, mResourceManager.GetString("ERRMSG_SELDELIN_MAX_LIMIT"), null, true);
                            configError = true;
                        }
                    }
                    else
                    {
                        mConfigurationPlugin.Result(EnumLogLevel.exception, mResourceManager.GetString("ERRMSG_PROGRAM_NOT_FOUND"), null, true);
                        configError = true;
                    }
                    //Ask if user wants to continue
                    if (configError)
                    {
                        // Yes lets the configuration write go ahead despite the SELDELIN error; No
                        // ends the worker with e.Result unset.
                        MessageBoxResult msgResult = MessageBoxResult.No;
                        Dispatcher.Invoke(() =>
                        {
                            GeneralMethods.CursorAnimation(CursorState.Normal);
                            msgResult = RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("WARNMSG_SELDELIN_WRITE_CONTINUE"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                            GeneralMethods.CursorAnimation(CursorState.Waiting);
                        });
                        if (msgResult == MessageBoxResult.No)
                        {
                            return;
                        }
                    }
                }
                // The argument is the configuration image this worker was started with; a null
                // image skips the write, and the result stays false.
                byte[] pConfigArray = (byte[])e.Argument;
                if (pConfigArray != null)
                {
                    // The write's success becomes result, and its error text replaces any earlier
                    // errorString.
                    result = mConfigurationPlugin.SetConfiguration(mDevice, 3, 1, pConfigArray, out errorString);
                }
            }
            strMsg = string.Empty;
            // On failure, the message is the last error text or the localized FAILED when that
            // text is empty. On success, strMsg stays empty.
            if (!result)
                strMsg = String.IsNullOrEmpty(errorString) ? mResourceManager.GetString("FAILED") : errorString;
            // An empty string is the success signal that BgConfigUpdate_RunWorkerCompleted checks
            // for.
            e.Result = strMsg;
            //MCU and Motor takes ~1 second or more before being able to start reading data once again, we make a 5 second delay for general custom that may take longer
            if (e.Result != null && e.Result.Equals(String.Empty))
            {
                // Wait blocks only the worker thread for 5000 ms, so the completed handler fires
                // after the delay while the UI stays responsive.
                Task.Run(async () =>
                {
                    await Task.Delay(5000);
                }).Wait();
            }
        }

        /// <summary>
        /// Updates configuration form after device configuration is written
        /// </summary>
        private void BgConfigUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            EnumLogLevel logType;
            // Log prefix in the same "name serial;message;" form as the write path.
            string strLog = ((RalsanixDevice)mDevice).Name + " " + ((RalsanixDevice)mDevice).SerialNumber + ";" + mResourceManager.GetString("LOG_UPDATE_CONFIG") + ";";
            // The progress window is closed and its reference cleared before the result is
            // examined.
            pgBar.Close();
            pgBar = null;
            //Check for exception in background thread
            if (e.Error == null && e.Result != null && e.Result.Equals(String.Empty))
            {
                // isConfigSet tells the reconnect worker that the write succeeded.
                isConfigSet = true;
                // The password is taken from the app setting matching the BLE pair support found
                // by the worker.
                if (isBLEPairSupport)
                {
                    GeneralMethods.password = ConfigurationManager.AppSettings["MasterKeyNewFW"].ToString();
                }
                else
                {
                    GeneralMethods.password = ConfigurationManager.AppSettings["MasterKeyOldFW"].ToString();
                }

                logType = EnumLogLevel.info;
                strLog += mResourceManager.GetString("NO_ERROR") + ";" + mResourceManager.GetString("SUCCESS");
            }
            else
            {
                // The cursor is reset before the modal failure dialog.
                GeneralMethods.CursorAnimation(CursorState.Normal);
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("INFOMSG_UPLOAD_FAIL"), MessageBoxButton.OK, MessageBoxImage.Error);
                logType = EnumLogLevel.exception;
                // The detailed worker message is logged only when it differs from the plain FAILED
                // text. When e.Result is FAILED, only the summary line below is written.
                if (e.Error == null && e.Result != null && !e.Result.ToString().Equals(mResourceManager.GetString("FAILED")))
                {
                    mConfigurationPlugin.Result(logType, strLog + e.Result.ToString(), null, true);
                }
                strLog += mResourceManager.GetString("FAILED");
            }
            // One summary line is logged for both success and failure.
            mConfigurationPlugin.Result(logType, strLog, null, true);
        }

        /// <summary>
        /// Performs async reconnect after writing configuration using BackgroundWorker
        /// </summary>
        private void BgReconnect_DoWork(object sender, DoWorkEventArgs e)
        {
            string errorString = string.Empty;
            // Reconnect fills errorString by ref; that text is logged if the earlier write did not
            // succeed.
            Reconnect(ref errorString);
            // isConfigSet was set by the completed write handler. When it is false, the device is
            // reset and a connection error is shown.
            if (!isConfigSet)
            {
                GeneralMethods.ResetDevice(true);
                mConfigurationPlugin.Result(EnumLogLevel.exception, errorString, null, true);
                // The dialog runs on the UI thread through Invoke while the worker waits for it.
                Dispatcher.Invoke(() =>
                {
                    GeneralMethods.CursorAnimation(CursorState.Normal);
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("DEVICE_CONNECTION_ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                    GeneralMethods.CursorAnimation(CursorState.Waiting);
                });
            }
            else
            {
                // After a successful write, the user is told the reconnect succeeded.
                Dispatcher.Invoke(() =>
                {
                    GeneralMethods.CursorAnimation(CursorState.Normal);
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("DEVICE_CONNECTION_SUCCESS"), MessageBoxButton.OK, MessageBoxImage.Information);
                    GeneralMethods.CursorAnimation(CursorState.Waiting);
                });
            }
        }

        /// <summary>
        /// After a reconnect following a successful write, takes fresh device references from the
        /// plugin host and closes any progress window.
        /// </summary>
        private void BgReconnect_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null && isConfigSet)
            {
                // Both references come from the selected device; the as casts yield null if it
                // does not implement the interface.
                mDevice = mConfigurationPlugin.PluginHost.GiveSelectedDevice() as IConfigurationDevice;
                iDevice = mConfigurationPlugin.PluginHost.GiveSelectedDevice() as IDeviceChars;
                // Push features are updated against the newly obtained device.
                PushFeatureEnableDisable();
            }
            // Unlike the write handler, this one checks pgBar for null before closing it.
            if(pgBar != null)
            {
                pgBar.Close();
            }

            pgBar = null;
            // The cursor is always restored, whatever the outcome of the reconnect.
            GeneralMethods.CursorAnimation(CursorState.Normal);
        }

        /// <summary>
        /// Reads configuration data from device and populates UI
        /// </summary>
        private void BtnRead_Click(object sender, RoutedEventArgs e)
        {
            // A null sender means an internal call, which skips the confirmation and keeps the
            // current config sets.
            if (sender != null)
            {
                // Confirmation is asked only when AllowOperation is true; No cancels the read
                // before anything changes.
                if (AllowOperation && RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_READ_PARAM_REQ"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
                // Existing config sets are cleared only on a confirmed user read.
                CleanConfigSets();
            }
            // load stays true for the whole read and is cleared at the end.
            load = true;

            GeneralMethods.CursorAnimation(CursorState.Waiting);
            bool result = false;
            EnumLogLevel logType = EnumLogLevel.info;
            string strLog = ((RalsanixDevice)mDevice).Name + " " + ((RalsanixDevice)mDevice).SerialNumber + ";" + mResourceManager.GetString("GET_CONFIG_LABEL") + ";";
            string errorString = string.Empty;
            string configName = string.Empty;
            //Read device configuration name
            if (CanReadWriteConfigName())
            {
                // This result is overwritten by ReadAndSaveConfigFromDevice below, so a name-read
                // problem alone does not fail the read.
                result = mConfigurationPlugin.GetConfigService(mDevice);
                if (FieldList.FirstOrDefault(x => x.Id == CONFIG_NAME_ID) != null)
                {
                    // Success is judged by comparing the returned message to the localized SUCCESS
                    // string.
                    configName = mConfigurationPlugin.GetConfigName(mDevice, 3, 8, out string message);
                    if (message.Equals(mResourceManager.GetString("SUCCESS")))
                    {
                        // An empty name on the device is only a warning.
                        if (string.IsNullOrEmpty(configName) || configName.Equals(""))
                        {
                            mConfigurationPlugin.Result(EnumLogLevel.warn, mResourceManager.GetString("WARNMSG_CONFIG_NAME_NA_READ"), null, true);
                        }
                    }
                    else
                    {
                        // A failed name read logs the device message and a general name-read
                        // error, then the read carries on.
                        mConfigurationPlugin.Result(EnumLogLevel.exception, message, null, true);
                        mConfigurationPlugin.Result(EnumLogLevel.exception, mResourceManager.GetString("ERRMSG_CONFIG_NAME_READ_FAILED"), null, true);
                    }
                }
            }

            //Read device configuration
            result = ReadAndSaveConfigFromDevice(ref errorString);

            //Read device SELDELIN Program tab
            if (CanReadWriteSELDELINData())
            {
                // The program read is judged the same way, and also needs a non-null program.
                SeldelinProgram program = mConfigurationPlugin.GetSELDELINData(mDevice, 3, 4, out string message);
                if (message.Equals(mResourceManager.GetString("SUCCESS")) && program != null)
                {
                    // Only the identity fields are kept; HexData is set to null.
                    GeneralMethods.SeldelinProgramData = new SeldelinProgram
                    {
                        ProgId = program.ProgId,
                        ProgramCrc = program.ProgramCrc,
                        ProgName = program.ProgName,
                        HexData = null
                    };
                    // This CRC is what BgConfigUpdate_DoWork later compares to skip pushing an
                    // identical program.
                    seldelinCrcDevice = GeneralMethods.SeldelinProgramData.ProgramCrc;
                    UpdateSeldelinProgramSet();
                    HandleSeldelinConfig();
                }
                else
                {
                    // A failed program read is logged, but it does not change result.
                    mConfigurationPlugin.Result(EnumLogLevel.exception, message, null, true);
                }
            }
            else
            {
                // When SELDELIN is not available but the program type is set to SELDELIN, MCU CANopen, MCU
                // J1939 and RowMotorCAN devices only get a warning.
                if ((FieldList.FirstOrDefault(x => x.Id == PROGRAM_TYPE_ID)?.Value ?? string.Empty).Equals(mResourceManager.GetString("OPTION_SELDELIN_PROGRAM_TYPE")))
                {
                    // A program type of SELDELIN without SELDELIN support warns only for these
                    // device types; other devices get no message.
                    if (GeneralMethods.IsSubDeviceMcuCanopen() || GeneralMethods.IsSubDeviceMcuJ1939() || GeneralMethods.DeviceType==ConfigDeviceType.RowMotorCAN)
                    {
                        mConfigurationPlugin.Result(EnumLogLevel.warn, mResourceManager.GetString("ERRMSG_SELDELIN_NOT_SUPPORTED"), null, true);
                    }
                }
            }
            // Success values are set here and overwritten below when result is false.
            logType = EnumLogLevel.info;
            strLog += mResourceManager.GetString("SUCCESS");
            GeneralMethods.CursorAnimation(CursorState.Normal);

            //Enable/Disable add buttons
            var configFieldsItem = FieldList?.Where(x => x.Id == SD_INTERLOCK_ID || x.Id == SEQ_INTERLOCK_ID);
            // With a null FieldList the add-button update is skipped.
            if (configFieldsItem != null)
            {
                foreach (var item in configFieldsItem)
                {
                    UpdateAddButtonState(item);
                }
            }

            // Only the configuration read decides between success and failure.
            if (!result)
            {
                logType = EnumLogLevel.exception;
                // The detail line is skipped when the error text is empty or just SUCCESS.
                if (!String.IsNullOrEmpty(errorString) && !errorString.Equals(mResourceManager.GetString("SUCCESS")))
                {
                    mConfigurationPlugin.Result(logType, strLog + errorString, null, true);
                }
                strLog += mResourceManager.GetString("FAILED");
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_READ_CONFIG_FAIL"), MessageBoxButton.OK, MessageBoxImage.Error);
                // The failure names the configuration only when a name was read.
                if (!String.IsNullOrEmpty(configName))
                {
                    mConfigurationPlugin.Result(EnumLogLevel.exception, String.Format(mResourceManager.GetString("ERRMSG_UNABLE_READ_CONFIG"), configName), null, true);
                }
            }
            else
            {
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_READ_CONFIG_SUCCESS"), MessageBoxButton.OK, MessageBoxImage.Information);
                // mConfigReadFromDevice records that the form now holds device data.
                mConfigReadFromDevice = true;
                ConfigNameEnabled(false);
                var config = FieldList?.FirstOrDefault(x => x.Id == CONFIG_NAME_ID);
                // The device name is compared with the form's field. For example, device ""
                // against field "X" logs a warning with the empty-name text and "X".
                if (config != null && !string.Equals(configName, config.Value))
                {
                    configName = configName == string.Empty ? mResourceManager.GetString("EMPTY_NAME") : configName;
                    mConfigurationPlugin.Result(EnumLogLevel.warn, String.Format(mResourceManager.GetString("WRNMSG_CONFIG_NAME_MISMATCH"), configName, config.Value), null, true);
                }
            }
            mConfigurationPlugin.Result(logType, strLog, null, true);
            // Both flags are cleared on every path that reaches the end, so the next save is
            // validated again.
            load = false;
            read = false;
        }

    }

}
