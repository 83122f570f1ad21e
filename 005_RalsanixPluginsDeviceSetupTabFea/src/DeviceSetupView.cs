/*
 * A tab page that writes product and model codes plus device and radio serial numbers to the
 * selected device, then reconnects to it over Bluetooth. The constructor builds the TabItem, fills
 * the product combo from GeneralMethods.ProductModelSet and loads the current values. Picking a
 * product refills the model combo. The write click runs two BackgroundWorker stages in turn: the
 * write, then an optional reconnect. Each stage is held behind a modal ProgressBar that its own
 * handlers close. The isDeviceInfoSet flag carries each stage's success back to the click handler.
 * Device calls and logging go through the owning DeviceSetupPlugin.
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
using System.Linq;
using System.Resources;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Threading.Tasks;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;
using ProgressBar = Ralsanix.Common.Infrastructure.ProgressBar;

namespace Ralsanix.Plugins.DeviceSetupTabFeature
{
    /// <summary>
    /// Interaction logic for DeviceSetupView.xaml
    /// </summary>
    public partial class DeviceSetupView : BaseUserControl, ITabItemFeature
    {
        #region Members
        private readonly string mName;
        private readonly ResourceManager mResourceManager;
        /// <summary>
        /// Set from the host's selected device at construction and replaced only after a successful
        /// reconnect. Every device call in this view uses it.
        /// </summary>
        private IDeviceChars iDevice;
        private readonly DeviceSetupPlugin mDeviceSetupPlugin;
        /// <summary>
        /// Decided before the write and read after it to choose which master key the reconnect
        /// pairs with.
        /// </summary>
        private bool isBLEPairSupport;
        /// <summary>
        /// Modal dialog shown during each background stage. Handlers close it and null it, and
        /// later closers skip it once it is null.
        /// </summary>
        private ProgressBar pgBar;
        private bool mIsLicensed;
        private string mSerialNumber;
        private string mRadioSerial;
        #endregion Members

        #region Properties
        public TabItem TabFeatureItem { get; }

        public bool IsLicensed
        {
            get
            {
                return this.mIsLicensed;
            }
            set
            {
                this.mIsLicensed = value;
                NotifyPropertyChange("IsLicensed");
            }
        }
        public string SerialNumber
        {
            get
            {
                return this.mSerialNumber;
            }
            set
            {
                // Trim drops surrounding spaces before the value is written to the device, and it
                // means a null assignment throws.
                this.mSerialNumber = value.Trim();
                NotifyPropertyChange("SerialNumber");
            }
        }
        public string RadioSerial
        {
            get
            {
                return this.mRadioSerial;
            }
            set
            {
                this.mRadioSerial = value.Trim();
                NotifyPropertyChange("RadioSerial");
            }
        }
        /// <summary>
        /// Starts true. It is cleared before each background stage and set only by that stage on
        /// success, and the click handler reads it after ShowDialog returns.
        /// </summary>
        private bool isDeviceInfoSet = true;
        #endregion Properties

        #region Construction
        public DeviceSetupView(DeviceSetupPlugin deviceSetupPlugin, ResourceManager resourceManager)
        {
            mResourceManager = resourceManager;
            mName = mResourceManager.GetString("DEVICE_SETUP_FEATURE_NAME");
            // Wraps this control as the tab content so the host can show it as a selected tab.
            TabFeatureItem = new TabItem
            {
                Header = mName,
                Content = this,
                IsSelected = true,
            };
            mDeviceSetupPlugin = deviceSetupPlugin;

            // Must run before anything below touches the named controls, such as cmb_ProductType
            // and btnWrite.
            InitializeComponent();
            // Lets the XAML bindings to SerialNumber, RadioSerial and IsLicensed resolve against
            // this control.
            DataContext = this;

            // Yields null when the selected device is not an IDeviceChars, and
            // SelectedDeviceChanged then disables the view.
            iDevice = mDeviceSetupPlugin.PluginHost.GiveSelectedDevice() as IDeviceChars;
            List<string> productNames = new List<string>();
            foreach (KeyValuePair<ProductStruct, List<ModelStruct>> product in GeneralMethods.ProductModelSet)
            {
                productNames.Add(product.Key.Name);
            }
            cmb_ProductType.ItemsSource = productNames;
            // Selecting the product here raises SelectionChanged, which fills the model list
            // before SetDeviceInfo checks it for the saved model.
            SetDeviceInfo();
            // The view counts as licensed when the write button's tooltip value appears in
            // GeneralMethods.LicenseFeatures.
            IsLicensed = GeneralMethods.LicenseFeatures.Contains(btnWrite.ToolTip);
        }

        #endregion Construction

        #region Methods
        /// <summary>
        /// Checks only the stored iDevice and does not re-read the host, so the view is enabled
        /// exactly when that field is non-null.
        /// </summary>
        public void SelectedDeviceChanged()
        {
            IsEnabled = (iDevice != null);
        }

        /// <summary>
        /// Accepts every device.
        /// </summary>
        public bool CanProcess(RalsanixDevice ralsanixDevice)
        {
            return true;
        }

        private void Scrollviewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                grpDeviceSetup.Focus();
                // Scales the viewer with the main window. For example, ActualHeight 600 over
                // MaxHeight 1200 times a viewer MaxHeight of 800 gives 400. Any exception is
                // ignored.
                scrollviewer.Height = Application.Current.MainWindow.ActualHeight / Application.Current.MainWindow.MaxHeight * scrollviewer.MaxHeight;
            }
            catch
            {
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Shift plus the wheel scrolls sideways: a positive delta (wheel up) moves left,
            // otherwise right.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (e.Delta > 0)
                {
                    scrollviewer.LineLeft();
                }
                else
                {
                    scrollviewer.LineRight();
                }
            }
        }

        private void Cmb_ProductType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmb_ProductType.SelectedItem != null)
            {
                // R20_P25 devices are offered the same models as R20.
                ConfigDeviceType dType = (GeneralMethods.DeviceType == ConfigDeviceType.R20_P25) ? ConfigDeviceType.R20 : GeneralMethods.DeviceType;
                // Keeps the selected product's models whose Type string parses to the device type
                // or to ALL. First throws if no product has the selected name, and Enum.Parse
                // throws on an unknown Type string.
                List<ModelStruct> modelList = GeneralMethods.ProductModelSet.First(p => p.Key.Name.Equals(((string)cmb_ProductType.SelectedItem).ToString())).Value.FindAll(m => ((dType == (ConfigDeviceType)Enum.Parse(typeof(ConfigDeviceType), m.Type)) || ((ConfigDeviceType)Enum.Parse(typeof(ConfigDeviceType), m.Type) == ConfigDeviceType.ALL)));

                // With IsFreqBand every filtered model is listed; otherwise only models whose
                // Preface equals the product name. Both lists are sorted by name.
                this.cmb_ModelType.ItemsSource =
                    GeneralMethods.IsFreqBand ? modelList.OrderBy(m => m.Name).Select(m => m.Name).ToList()
                    : modelList.FindAll(m => m.Preface.Equals(((string)cmb_ProductType.SelectedItem).ToString())).OrderBy(m => m.Name).Select(m => m.Name).ToList<string>();
                this.cmb_ModelType.Items.Refresh();
                // Preselects the first model, or nothing when the list is empty.
                this.cmb_ModelType.SelectedIndex = cmb_ModelType.Items.Count > 0 ? 0 : -1;
            }
        }

        private void BtnWrite_Click(object sender, RoutedEventArgs e)
        {
            if (Validate(mainGrid))
            {
                string deviceInfo = ((RalsanixDevice)iDevice).Name + " " + ((RalsanixDevice)iDevice).SerialNumber + ";" + mResourceManager.GetString("MSG_WRITE_DEVICE_INFO") + ";";

                GeneralMethods.CursorAnimation(CursorState.Wait);

                // Cleared so that only the write's completion handler can report success.
                isDeviceInfoSet = false;

                isBLEPairSupport = CanBluetoothPairSupport();

                // The order matters: the worker reads index 0 as the model code and index 1 (the
                // product key's code) as the frequency band code.
                List<ushort> data = new List<ushort>();
                data.Add(GeneralMethods.ProductModelSet.First(p => p.Key.Name.Equals(((string)cmb_ProductType.SelectedItem).ToString())).Value.First(m => m.Name.Equals(((string)cmb_ModelType.SelectedItem).ToString())).Code);
                data.Add(GeneralMethods.ProductModelSet.First(p => p.Key.Name.Equals(((string)cmb_ProductType.SelectedItem).ToString())).Key.Code);

                BackgroundWorker bgDeviceInfoUpdate = new BackgroundWorker();
                bgDeviceInfoUpdate.DoWork += this.BgDeviceInfoUpdate_DoWork;
                bgDeviceInfoUpdate.RunWorkerCompleted += this.BgDeviceInfoUpdate_RunWorkerCompleted;
                // The worker starts before the dialog opens. ShowDialog then blocks this handler
                // until BgDeviceInfoUpdate_RunWorkerCompleted closes pgBar.
                bgDeviceInfoUpdate.RunWorkerAsync(data);
                GeneralMethods.CursorAnimation(CursorState.Wait);
                pgBar = new ProgressBar
                {
                    Owner = Application.Current.MainWindow,
                    Message = mResourceManager.GetString("MSG_PROGRESS")
                };
                pgBar.ShowDialog();
                GeneralMethods.CursorAnimation(CursorState.Default);
                if (isDeviceInfoSet)
                {
                    // Answering No disconnects the device and ends here without reconnecting.
                    if (MessageBoxResult.No == RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("INFOMSG_UPLOAD_SUCCESS"), MessageBoxButton.YesNo, MessageBoxImage.Warning))
                    {
                        (iDevice as RalsanixDevice).Disconnect(null, out string strMessage);
                        return;
                    }
                    else
                    {
                        // The app setting chosen depends on Bluetooth pairing support, and the key
                        // is stored in GeneralMethods.password for the pairing attempts.
                        if (isBLEPairSupport)
                        {
                            GeneralMethods.password = ConfigurationManager.AppSettings["MasterKeyNewFW"].ToString();
                        }
                        else
                        {
                            GeneralMethods.password = ConfigurationManager.AppSettings["MasterKeyOldFW"].ToString();
                        }
                        GeneralMethods.CursorAnimation(CursorState.Wait);
                        // Cleared again so that only the reconnect worker can report success for
                        // this stage.
                        isDeviceInfoSet = false;
                        BackgroundWorker bgReconnect = new BackgroundWorker();
                        bgReconnect.DoWork += new DoWorkEventHandler(BgReconnect_DoWork);
                        bgReconnect.RunWorkerCompleted += this.BgReconnect_RunWorkerCompleted;
                        bgReconnect.RunWorkerAsync();
                        GeneralMethods.CursorAnimation(CursorState.Wait);
                        pgBar = new ProgressBar
                        {
                            Owner = Application.Current.MainWindow,
                            Message = mResourceManager.GetString("MSG_RECONNECT")
                        };
                        // Blocks until the reconnect stage closes the dialog.
                        pgBar.ShowDialog();

                        // Each firmware compatibility message is logged at Log level after the
                        // reconnect, whether it succeeded or not.
                        List<string> infoMessages = GeneralMethods.CheckFirmwareCompatible();
                        foreach (string infoMessage in infoMessages)
                        {
                            mDeviceSetupPlugin.Result(EnumLogLevel.Log, infoMessage);
                        }

                        // Reloads the fields from GeneralMethods.CurrentDeviceInfo.
                        SetDeviceInfo();
                    }
                }
            }
        }

        /// <summary>
        /// Runs off the UI thread. It opens the device service, then writes the serials and codes
        /// with device id 3 and command id 3. The result is an empty string on success. On failure
        /// it is the device's message, or the "FAILED" resource text when that message is empty.
        /// </summary>
        private void BgDeviceInfoUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            string strMessage = string.Empty;
            bool updateCompleted = false;
            if (mDeviceSetupPlugin.GetDeviceCharsService(iDevice))
            {
                List<ushort> data = e.Argument as List<ushort>;
                ushort modelCode = data[0];
                ushort frequencyBandCode = data[1];
                updateCompleted = mDeviceSetupPlugin.SetModelSerialNumber(iDevice, 3, 3, SerialNumber, RadioSerial, modelCode, frequencyBandCode, out strMessage);
            }
            e.Result = (updateCompleted) ? string.Empty : (string.IsNullOrEmpty(strMessage)) ? mResourceManager.GetString("FAILED") : strMessage;
            if (e.Result != null && e.Result.Equals(string.Empty))
            {
                // After a successful write the worker waits 5 seconds, which keeps the progress
                // dialog open that long.
                Task.Run(async () => { await Task.Delay(5000); }).Wait();
            }
        }

        /// <summary>
        /// Closing pgBar here ends the ShowDialog call in BtnWrite_Click, which then reads
        /// isDeviceInfoSet.
        /// </summary>
        private void BgDeviceInfoUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string deviceInfo = ((RalsanixDevice)iDevice).Name + " " + ((RalsanixDevice)iDevice).SerialNumber + ";" + mResourceManager.GetString("LOG_UPDATE_DEVICE_INFO") + ";";
            pgBar.Close();
            pgBar = null;
            EnumLogLevel logLevel;
            // Success needs both no exception and an empty result string.
            if (e.Error == null && e.Result != null && e.Result.Equals(string.Empty))
            {
                isDeviceInfoSet = true;
                logLevel = EnumLogLevel.AppLog;
                deviceInfo = deviceInfo + mResourceManager.GetString("NO_ERROR") + ";" + mResourceManager.GetString("SUCCESS");
            }
            else
            {
                GeneralMethods.CursorAnimation(CursorState.Default);
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("INFOMSG_UPLOAD_FAIL"), MessageBoxButton.OK, MessageBoxImage.Error);
                logLevel = EnumLogLevel.Error;
                // A specific device message is logged on its own line first. For example, a
                // message "X" logs "name serial;update text;X", then the line ending in the FAILED
                // text.
                if (e.Error == null && e.Result != null && !e.Result.ToString().Equals(mResourceManager.GetString("FAILED")))
                {
                    mDeviceSetupPlugin.Result(logLevel, deviceInfo + e.Result.ToString());
                }
                deviceInfo += mResourceManager.GetString("FAILED");
            }
            mDeviceSetupPlugin.Result(logLevel, deviceInfo);
        }

        /// <summary>
        /// Waits 5 seconds, then tries pairing and connecting. The do-while makes at least one
        /// attempt even when GetRetryCount returns 0 or less. An attempt where the BLE watcher
        /// fails to start still uses up a retry.
        /// </summary>
        private void BgReconnect_DoWork(object sender, DoWorkEventArgs e)
        {
            string strMessage = string.Empty;
            int retryCount = GeneralMethods.GetRetryCount();
            bool bleUnPairRequired = false;

            Task.Run(async () => { await Task.Delay(5000); }).Wait();
            do
            {
                if (GeneralMethods.StartBleDeviceWatcher())
                {
                    // Each attempt starts from the key chosen in BtnWrite_Click, since the saved
                    // value is put back at the end of the attempt.
                    string savedPassword = GeneralMethods.password;
                    ((RalsanixDevice)iDevice).PairBle(GeneralMethods.SelectedDeviceDetail, false, out strMessage, bleUnPairRequired);
                    // Once a bonded pairing is seen, later attempts pass true as the last PairBle
                    // argument.
                    if (GeneralMethods.PairStatus == PAIR_INIT_STATE.BONDED_PAIRING)
                    {
                        bleUnPairRequired = true;
                    }

                    if (strMessage.Equals(mResourceManager.GetString("SUCCESS")))
                    {
                        if (((RalsanixDevice)iDevice).Connect(GeneralMethods.SelectedDeviceId, false, out strMessage))
                        {
                            isDeviceInfoSet = true;
                            // Breaking here skips the password restore below and ends the retries.
                            break;
                        }
                        else
                        {
                            ((RalsanixDevice)iDevice).PairBle(GeneralMethods.SelectedDeviceDetail, true, out strMessage, false);
                        }
                    }
                    GeneralMethods.password = savedPassword;
                }
                retryCount--;
            } while (retryCount > 0);

            // pgBar belongs to the UI thread, so it is closed through the Dispatcher.
            Dispatcher.Invoke(new Action(() =>
            {
                if (pgBar != null)
                {
                    pgBar.Close();
                }
                pgBar = null;
            }));

            if (!isDeviceInfoSet)
            {
                // On failure the device is reset and the last pairing or connect message is logged
                // before the error box.
                GeneralMethods.ResetDevice(true);
                mDeviceSetupPlugin.Result(EnumLogLevel.Error, strMessage);
                Dispatcher.Invoke(new Action(() =>
                {
                    GeneralMethods.CursorAnimation(CursorState.Default);
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("DEVICE_CONNECTION_ERROR"), MessageBoxButton.OK, MessageBoxImage.Error);
                    // The wait cursor is restored after the message box;
                    // BgReconnect_RunWorkerCompleted sets it back to default.
                    GeneralMethods.CursorAnimation(CursorState.Wait);
                }));
                return;
            }

            Dispatcher.Invoke(new Action(() =>
            {
                GeneralMethods.CursorAnimation(CursorState.Default);
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("DEVICE_CONNECTION_SUCCESS"), MessageBoxButton.OK, MessageBoxImage.Information);
                GeneralMethods.CursorAnimation(CursorState.Wait);
            }));
        }

        /// <summary>
        /// On success iDevice is replaced with the host's current selection. The dialog is closed
        /// again if still open and the cursor is reset.
        /// </summary>
        private void BgReconnect_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null && isDeviceInfoSet)
            {
                IDeviceChars ralsanixDevice = mDeviceSetupPlugin.PluginHost.GiveSelectedDevice() as IDeviceChars;
                iDevice = ralsanixDevice;
            }

            if (pgBar != null)
            {
                pgBar.Close();
            }
            pgBar = null;
            GeneralMethods.CursorAnimation(CursorState.Default);
        }

        /// <summary>
        /// Sets System Info block data
        /// </summary>
        private void SetDeviceInfo()
        {
            // Serials are overwritten only when device info exists; otherwise the earlier values
            // stay.
            if (GeneralMethods.CurrentDeviceInfo != null)
            {
                SerialNumber = GeneralMethods.CurrentDeviceInfo.DeviceSerial;
                RadioSerial = GeneralMethods.CurrentDeviceInfo.RadioSerial;
            }

            cmb_ProductType.SelectedItem = GeneralMethods.ProductType;

            // A saved model missing from the refreshed list leaves no model selected.
            if (cmb_ModelType.Items.Contains(GeneralMethods.ModelType))
            {
                cmb_ModelType.SelectedItem = GeneralMethods.ModelType;
            }
            else
            {
                cmb_ModelType.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Returns false when the device service cannot be opened. Otherwise it reads the radio
        /// band (device 3, command 1) and checks the radio version against a threshold for the
        /// device type and band. For example, an R20 with a 2.4 GHz radio is checked against
        /// "2.7.0", and otherwise against "2.9.0". Types not listed return false.
        /// </summary>
        private bool CanBluetoothPairSupport()
        {
            if (!mDeviceSetupPlugin.GetDeviceCharsService(iDevice))
            {
                return false;
            }
            BootTable radioFreqData = mDeviceSetupPlugin.GetDeviceChar(iDevice, 3, 1, out string strMessage);
            bool isFreqBand24GHz = GeneralMethods.IsRadio2_4GHz(radioFreqData);
            switch (GeneralMethods.DeviceType)
            {
                case ConfigDeviceType.R20:
                case ConfigDeviceType.R20_V2:
                    return GeneralMethods.VersionCheck(GeneralMethods.CurrentDeviceInfo.RadioVersion, isFreqBand24GHz ? "2.7.0" : "2.9.0");

                case ConfigDeviceType.SP2_5:
                case ConfigDeviceType.MAX2:
                case ConfigDeviceType.SP2_PT:
                case ConfigDeviceType.SP4_5:
                case ConfigDeviceType.SP6_5:
                    return GeneralMethods.VersionCheck(GeneralMethods.CurrentDeviceInfo.RadioVersion, isFreqBand24GHz ? "1.6.0" : "1.8.0");

                case ConfigDeviceType.HTLR:
                case ConfigDeviceType.MTLR:
                    return GeneralMethods.VersionCheck(GeneralMethods.CurrentDeviceInfo.RadioVersion, "1.4.0");

                default:
                    return false;
            }
        }
        #endregion Methods
    }
}
