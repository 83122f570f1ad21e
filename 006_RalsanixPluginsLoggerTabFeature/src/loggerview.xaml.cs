using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Device;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.LoggerTabFeature
{
    /// <summary>
    /// Interaction logic for LoggerView.xaml
    /// </summary>
    public partial class LoggerView : BaseUserControl, ITabItemFeature
    {
        #region Declaration

        /// <summary>
        /// Tab header text, read once from the LOGGER_FEATURE_NAME resource in the constructor.
        /// </summary>
        private readonly string mName;
        /// <summary>
        /// Fixed at construction; null when no device is selected or the selected one is not an
        /// ILoggerDevice. Offline behaviour, such as picking a device type in the combo box, is
        /// keyed on this being null.
        /// </summary>
        private readonly ILoggerDevice mDevice;
        /// <summary>
        /// Besides the displayed text, it supplies the strings the filters compare entry types,
        /// levels and subtypes against, and the feature names looked up in
        /// GeneralMethods.LicenseFeatures.
        /// </summary>
        private readonly ResourceManager mResourceManager;
        /// <summary>
        /// Owning plugin; device reads, erases, password checks and every result log line go
        /// through it.
        /// </summary>
        private readonly LoggerPlugin mLoggerPlugin;
        /// <summary>
        /// Rows shown in the log grid. The setter raises a change only when a different list object
        /// is assigned; adding to the current list raises nothing, which is why
        /// CreateLogEntryItemFromLogEntry notifies by hand.
        /// </summary>
        public List<LoggerEntryItem> LoggerEntryItems
        {
            get => mLoggerEntryItems;
            set
            {
                if (value == mLoggerEntryItems) return;
                mLoggerEntryItems = value;
                NotifyPropertyChange("LoggerEntryItems");
            }
        }

        public LoggerEntryItem SelectedLogEntryItem
        {
            get => mSelectedLogEntryItem;
            set
            {
                if (value == mSelectedLogEntryItem) return;
                mSelectedLogEntryItem = value;
                NotifyPropertyChange("SelectedLogEntryItem");
            }
        }

        /// <summary>
        /// Number of rows in the current filtered view; setting it also enables the log group box
        /// only for a non-zero count. GetMemoryStat writes grpLoggers.IsEnabled too, so whichever
        /// runs last decides.
        /// </summary>
        public int Size
        {
            get => mSize;
            set
            {
                if (value == mSize) return;
                grpLoggers.IsEnabled = value != 0;
                mSize = value;
                NotifyPropertyChange("Size");
            }
        }

        public string GroupTitle
        {
            get => mGroupTitle;
            set
            {
                // A null value is ignored, so a missing resource string leaves the previous title
                // in place.
                if (value == null || value.Equals(mGroupTitle)) return;
                mGroupTitle = value;
                NotifyPropertyChange("GroupTitle");
            }
        }

        /// <summary>
        /// Memory figures used as a baseline: either the last device read or the snapshot restored
        /// from LogGeneralMethods.ExistingMemory. GetLogInformations compares a fresh read against
        /// it to decide whether the cached logs can be reused.
        /// </summary>
        private LoggerData existingmemory;
        /// <summary>
        /// Category set by the last log button; it picks the filter, whether a password is asked,
        /// the command byte sent with a download, the visible columns and the choices offered on
        /// export.
        /// </summary>
        private LogCategory logCategory;
        /// <summary>
        /// Outcome of the last download, decode or filter: true for success, false for failure,
        /// null when the folder choice was cancelled so that nothing is reported.
        /// </summary>
        private bool? logDownload;
        /// <summary>
        /// Full path of the CSV written by the export-all flow; only used in its success message.
        /// </summary>
        private string exportPath;
        /// <summary>
        /// Partial log amount sent with a device download, kept as text. GetLogInformations
        /// refreshes it from the text box and falls back to 100 when the box holds anything outside
        /// 1 to 100.
        /// </summary>
        private string selectedPartialLogItem = "100";
        /// <summary>
        /// Modal progress window for the erase and export-all flows; created just before
        /// ShowDialog, then closed and nulled by the matching completion handler.
        /// </summary>
        private Ralsanix.Common.Infrastructure.ProgressBar pgBar;
        /// <summary>
        /// Progress window with a value, used only for device downloads. ShowProgress writes into
        /// it while it is visible, and BgLogDownload_RunWorkerCompleted closes it.
        /// </summary>
        private Ralsanix.Common.Infrastructure.ProgressData progressBar;
        /// <summary>
        /// 1024 × 1024 bytes, the chunk size used when reading log files from disk.
        /// </summary>
        private const int MB_SIZE = 1048576;
        /// <summary>
        /// Codes matched against characters 2 to 9 of an MCU entry's MessageId to pick relay
        /// entries; filled once in the constructor.
        /// </summary>
        private readonly List<string> Relay_Code;
        /// <summary>
        /// Reference versions for GeneralMethods.VersionCheck in the constructor: IR_MCU_2_4GHZ is
        /// used when IsMCURadio2_4GHz is true, IR_MCU_SUBGHZ otherwise, and the result decides
        /// whether the partial log box is enabled.
        /// </summary>
        private const string IR_MCU_SUBGHZ = "2.10.0";
        private const string IR_MCU_2_4GHZ = "2.8.0";

        /// <summary>
        /// Switch or relay counters read by BtnGet_Click. BtnExport_Click writes them to CSV, and
        /// BtnErase_Click replaces them with an empty list after a successful erase.
        /// </summary>
        public List<TotalizerData> TotalizerDataList
        {
            get => mTotalizerDataList;
            set
            {
                if (value == mTotalizerDataList) return;
                mTotalizerDataList = value;
                NotifyPropertyChange("TotalizerDataList");
            }
        }

        private string mGroupTitle = string.Empty;

        /// <summary>
        /// True for MCU-family devices other than RadioIr (set in BaseUserControl_Loaded); it gates
        /// the developer choice in the export dialog.
        /// </summary>
        public bool StandardMcu
        {
            get => mStandardMcu;
            set
            {
                if (value == mStandardMcu) return;
                mStandardMcu = value;
                NotifyPropertyChange("StandardMcu");
            }
        }

        /// <summary>
        /// True only for the MCU family; together with DevMobileS it gates the relay choice in the
        /// export dialog.
        /// </summary>
        public bool McuVisible
        {
            get => mMCUVisible;
            set
            {
                if (value == mMCUVisible) return;
                mMCUVisible = value;
                NotifyPropertyChange("McuVisible");
            }
        }

        /// <summary>
        /// Set false by SelectedDeviceChanged when a device exists and true otherwise. It starts
        /// false, so before that call the view acts as if a device were present. When true, the
        /// export dialog gets no extra choices and Loaded shows a zeroed memory panel instead of
        /// reading the device.
        /// </summary>
        public bool DTypeVisible
        {
            get => mDTypeVisible;
            set
            {
                if (value == mDTypeVisible) return;
                mDTypeVisible = value;
                NotifyPropertyChange("DTypeVisible");
            }
        }

        /// <summary>
        /// Starts true and becomes false only for Mobile devices in BaseUserControl_Loaded; the
        /// relay export choice needs it to be true.
        /// </summary>
        private bool mDevMobileS = true;

        public bool DevMobileS
        {
            get => mDevMobileS;
            set
            {
                if (value == mDevMobileS) return;
                mDevMobileS = value;
                NotifyPropertyChange("DevMobileS");
            }
        }

        /// <summary>
        /// This flag and the relay, error-log and erase-log flags start true, and
        /// SelectedDeviceChanged sets them false when the matching feature name is found in
        /// LicenseFeatures. So for these four, false means the feature is licensed.
        /// </summary>
        private bool mDevLicense = true;

        public bool DevLicense
        {
            get => mDevLicense;
            set
            {
                if (value == mDevLicense) return;
                mDevLicense = value;
                NotifyPropertyChange("DevLicense");
            }
        }

        private bool mRelayLicense = true;

        public bool RelayLicense
        {
            get => mRelayLicense;
            set
            {
                if (value == mRelayLicense) return;
                mRelayLicense = value;
                NotifyPropertyChange("RelayLicense");
            }
        }

        private bool mErrorLogLicense = true;

        public bool ErrorLogLicense
        {
            get => mErrorLogLicense;
            set
            {
                if (value == mErrorLogLicense) return;
                mErrorLogLicense = value;
                NotifyPropertyChange("ErrorLogLicense");
            }
        }

        private bool mEraseLogLicense = true;

        public bool EraseLogLicense
        {
            get => mEraseLogLicense;
            set
            {
                if (value == mEraseLogLicense) return;
                mEraseLogLicense = value;
                NotifyPropertyChange("EraseLogLicense");
            }
        }

        /// <summary>
        /// Unlike the four flags above, this one and ExportAll are set false when the feature name
        /// is absent from LicenseFeatures, so here true means licensed.
        /// </summary>
        private bool mEraseTotallizerLicense = true;

        public bool EraseTotallizerLicense
        {
            get => mEraseTotallizerLicense;
            set
            {
                if (value == mEraseTotallizerLicense) return;
                mEraseTotallizerLicense = value;
                NotifyPropertyChange("EraseTotallizerLicense");
            }
        }

        private bool mExportAll = true;

        public bool ExportAll
        {
            get => mExportAll;
            set
            {
                if (value == mExportAll) return;
                mExportAll = value;
                NotifyPropertyChange("ExportAll");
            }
        }

        /// <summary>
        /// Set true in the constructor when a logger device was found; nothing in this class sets
        /// it back to false.
        /// </summary>
        private bool mDeviceConnected;

        public bool DeviceConnected
        {
            get => mDeviceConnected;
            set
            {
                if (value == mDeviceConnected) return;
                mDeviceConnected = value;
                NotifyPropertyChange("DeviceConnected");
            }
        }

        private List<LoggerEntryItem> mLoggerEntryItems;
        private LoggerEntryItem mSelectedLogEntryItem;
        private List<TotalizerData> mTotalizerDataList;
        private int mSize;
        private bool mStandardMcu;
        private bool mMCUVisible;
        private bool mDTypeVisible;

        /// <summary>
        /// Descriptions of the device types offered in the type combo box for offline use; the list
        /// is built anew on each read.
        /// </summary>
        public List<string> DeviceTypeList
        {
            get
            {
                List<string> _deviceTypeList = new List<string>();
                // Distinct drops enum names that share a value, so aliases appear once. Ocu, Cic,
                // Controller, Modem and Mobile are left out.
                foreach (ConfigDeviceType _devType in Enum.GetValues(typeof(ConfigDeviceType)).Cast<ConfigDeviceType>().Distinct())
                {
                    if (_devType != ConfigDeviceType.Ocu && _devType != ConfigDeviceType.Cic &&
                        _devType != ConfigDeviceType.Controller && _devType != ConfigDeviceType.Modem
                        && _devType != ConfigDeviceType.Mobile)
                    {
                        _deviceTypeList.Add(_devType.GetDescription());
                    }
                }

                return _deviceTypeList;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Builds the tab, binds the view to itself, looks up the selected device, restores or
        /// derives the zoom level and decides whether the partial log count can be edited.
        /// </summary>
        public LoggerView(LoggerPlugin loggerPlugin, ResourceManager resourceManager)
        {
            mResourceManager = resourceManager;
            mName = mResourceManager.GetString("LOGGER_FEATURE_NAME");
            // The TabItem wraps this control and is exposed through TabFeatureItem for the host;
            // it only holds a reference to this control, so creating it before InitializeComponent
            // is harmless.
            TabFeatureItem = new TabItem
            {
                Header = mName,
                Content = this,
                IsSelected = true
            };
            mLoggerPlugin = loggerPlugin;
            InitializeComponent();

            // Bindings in the XAML read the properties of this class directly.
            DataContext = this;
            mDevice = mLoggerPlugin.PluginHost.GiveSelectedDevice() as ILoggerDevice;
            if (mDevice != null)
            {
                mLoggerPlugin.GetLoggerService(mDevice);
                DeviceConnected = true;
            }

            Relay_Code = new List<string> { "1501001C", "1501001D" };

            // A non-zero stored zoom comes from ZoomInOut in an earlier instance of this view;
            // reusing it keeps the level across tab reloads.
            if (LogGeneralMethods.zoomLog != 0)
            {
                ScaleTransform spLogtransform = spLog.LayoutTransform as ScaleTransform;

                if (spLogtransform == null)
                {
                    spLogtransform = new ScaleTransform(1, 1);
                    spLog.LayoutTransform = spLogtransform;
                }

                // An animation left by ZoomInOut would keep overriding plain ScaleX and ScaleY
                // values, so it is removed first by passing null.
                if (spLogtransform.HasAnimatedProperties)
                {
                    spLogtransform.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                    spLogtransform.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                }

                spLogtransform.ScaleX = LogGeneralMethods.zoomLog;
                spLogtransform.ScaleY = LogGeneralMethods.zoomLog;
            }
            else
            {
                // No stored zoom: scale against a 1920 × 1080 reference. A 1366 × 768 screen gives
                // about 0.711 on both axes, and a 3840 × 2160 screen gives 2.0.
                int width = (int)SystemParameters.PrimaryScreenWidth;
                int height = (int)SystemParameters.PrimaryScreenHeight;
                spLog.LayoutTransform = new ScaleTransform(width / 1920d, height / 1080d);
            }

            spLog.HorizontalAlignment = HorizontalAlignment.Center;
            spLog.VerticalAlignment = VerticalAlignment.Center;

            // Device access reports progress through this static callback, which ShowProgress
            // forwards to the download window. The most recently constructed view is the one that
            // receives it.
            GeneralMethods.AccessDeviceCallback = ShowProgress;

            // The partial log count can only be edited for RadioIr devices whose device info
            // exists and whose radio version passes the check; every other case disables the box.
            if (GeneralMethods.DeviceType == ConfigDeviceType.RadioIr)
            {
                if (GeneralMethods.CurrentDeviceInfo == null)
                {
                    txt_PartialLog.IsEnabled = false;
                }
                else
                {
                    // The radio part number decides which reference version the radio version is
                    // compared with.
                    bool isMcu2_4GHzRadio = GeneralMethods.IsMCURadio2_4GHz(GeneralMethods.CurrentDeviceInfo.RadioPartNo);
                    bool isMcuVersion = GeneralMethods.VersionCheck(GeneralMethods.CurrentDeviceInfo.RadioVersion,
                                                                    isMcu2_4GHzRadio ? IR_MCU_2_4GHZ : IR_MCU_SUBGHZ);

                    // Both failing branches disable the box, so once the radio kind has chosen the
                    // reference version, the outcome depends only on isMcuVersion.
                    if (isMcu2_4GHzRadio && !isMcuVersion)
                    {
                        txt_PartialLog.IsEnabled = false;
                    }
                    else if (!isMcu2_4GHzRadio && !isMcuVersion)
                    {
                        txt_PartialLog.IsEnabled = false;
                    }
                    else
                    {
                        txt_PartialLog.IsEnabled = true;
                    }
                }
            }
            else
            {
                txt_PartialLog.IsEnabled = false;
            }
        }
        #endregion
        #region CommonMethods
        #region ITabFeature Members

        public TabItem TabFeatureItem { get; }

        /// <summary>
        /// Re-enables the view. For a connected device, it hides the offline device type picker and
        /// maps license features onto the license flags. The flags are only ever cleared here,
        /// never set back to true.
        /// </summary>
        public void SelectedDeviceChanged()
        {
            IsEnabled = true;
            if (mDevice != null)
            {
                DTypeVisible = false;

                // Feature names are the resource texts of the matching buttons, so a match needs
                // the license list to hold exactly the same text.
                if (GeneralMethods.LicenseFeatures.Contains(mResourceManager.GetString("BTN_DEV_LOG")))
                {
                    DevLicense = false;
                }
                if (GeneralMethods.LicenseFeatures.Contains(mResourceManager.GetString("BTN_RELAY_LOG")))
                {
                    RelayLicense = false;
                }
                if (GeneralMethods.LicenseFeatures.Contains(mResourceManager.GetString("BTN_ERASE_LOG")))
                {
                    EraseLogLicense = false;
                }
                if (GeneralMethods.LicenseFeatures.Contains(mResourceManager.GetString("BTN_GET_ERROR_LOG")))
                {
                    ErrorLogLicense = false;
                }
                // The erase-totalizer feature name is built from two resources joined by one
                // space.
                if (!GeneralMethods.LicenseFeatures.Contains(mResourceManager.GetString("BTN_ERASE") + " " + mResourceManager.GetString("TOTALIZER")))
                {
                    EraseTotallizerLicense = false;
                }
                if (!GeneralMethods.LicenseFeatures.Contains(mResourceManager.GetString("BTN_EXPORT_ALL_LOG")))
                {
                    ExportAll = false;
                }
            }
            else
            {
                DTypeVisible = true;
            }
        }

        /// <summary>
        /// Accepts any device.
        /// </summary>
        public bool CanProcess(RalsanixDevice ralsanixDevice)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// Ctrl plus the wheel zooms: a positive delta zooms in and a negative one zooms out.
        /// Without Ctrl the wheel is left alone here.
        /// </summary>
        private void MainPanel_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0 && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                ZoomInOut(true);
            }
            else if (e.Delta < 0 && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                ZoomInOut(false);
            }
        }

        /// <summary>
        /// Both the main-keyboard and the numeric-keypad plus and minus keys are accepted, each
        /// only together with Ctrl.
        /// </summary>
        private void MainPanel_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.OemPlus || e.Key == Key.Add) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))) //Ctrl and +
            {
                ZoomInOut(true);
            }
            else if ((e.Key == Key.OemMinus || e.Key == Key.Subtract) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))) //Ctrl and -
            {
                ZoomInOut(false);
            }
        }

        /// <summary>
        /// Keeps the scroll area proportional to the main window. A window at 540 of a 1080 maximum
        /// height, with a scroll maximum of 800, gives 400. Focus moves to the log panel so the
        /// keyboard zoom keys reach it. Any exception, for example when there is no main window, is
        /// ignored.
        /// </summary>
        private void Scrollviewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                spLog.Focus();
                scrollviewer.Height = (Application.Current.MainWindow.ActualHeight /
                                        Application.Current.MainWindow.MaxHeight) *
                                        scrollviewer.MaxHeight;
            }
            catch { }
        }

        /// <summary>
        /// Shift plus the wheel scrolls sideways by one line per event: wheel up scrolls left,
        /// wheel down scrolls right.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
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

        //===========================================================================
        //Toolbar Interaction Methods
        //===========================================================================

        /// <summary>
        /// CmbDeviceType_SelectionChanged method, sets the Device type to allow for correct family device type log parsing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CmbDeviceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo box changes the device type only offline, with no device selected; with a
            // device, the choice is ignored.
            if (mDevice == null)
            {
                ConfigDeviceType SelectedDeviceType = ((string)((ComboBox)sender).SelectedItem).GetValueFromDescription<ConfigDeviceType>();
                // Switching to a different type first resets and reloads the configuration while
                // the old type is still current, then records the new type. Picking the same type
                // keeps the configuration.
                if (GeneralMethods.DeviceType != SelectedDeviceType)
                {
                    ConfigGeneralMethods.ResetConfig("");
                    ConfigGeneralMethods.LoadConfigFile(string.Empty);
                }

                GeneralMethods.SetDeviceType(SelectedDeviceType);
            }
        }

        //===========================================================================
        //Statistics Event Handlers
        //===========================================================================

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no counters have been read yet.
            if (TotalizerDataList != null && TotalizerDataList.Count != 0)
            {
                System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    EnumLogLevel logLevel;
                    string strMessage = ((RalsanixDevice)mDevice).Name + " " + ((RalsanixDevice)mDevice).SerialNumber + ";" +
                        mResourceManager.GetString("EXPORT_STATISTICS_LABEL") + ";";

                    try
                    {
                        GeneralMethods.CursorAnimation(CursorState.Waiting);
                        // The file name follows the same pattern as the log export, with the
                        // number of counter rows as the count.
                        ExportStatToFile(System.IO.Path.GetFullPath(folderBrowserDialog.SelectedPath + "\\Ralsanix_" + DateTime.Now.ToString("ddMMyy_hhmmss") + "_Count" + TotalizerDataList.Count.ToString() + ".csv"));
                        logLevel = EnumLogLevel.SUCCESS;
                        strMessage += mResourceManager.GetString("SUCCESS");
                        GeneralMethods.CursorAnimation(CursorState.UnWaiting);
                        RalsanixMessageBox.Show(
                            mResourceManager.GetString("MSG_HEADER"),
                            mResourceManager.GetString("MSG_EXPORT_STAT_SUCCESS"),
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (Exception exception)
                    {
                        logLevel = EnumLogLevel.FAIL;
                        strMessage += mResourceManager.GetString("FAILED");
                        RalsanixMessageBox.Show(
                            mResourceManager.GetString("MSG_HEADER"),
                            mResourceManager.GetString("MSG_EXPORT_STAT_ERR"),
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        GeneralMethods.CursorAnimation(CursorState.UnWaiting);
                        // The exception itself is logged here; the summary line ending in FAILED
                        // is logged after the catch.
                        mLoggerPlugin.Result(EnumLogLevel.FAIL, string.Empty, exception, true);
                    }
                    mLoggerPlugin.Result(logLevel, strMessage);
                }
            }
        }

        /// <summary>
        /// Erases the switch or relay counters on the device after a confirmation and a password,
        /// then reads them back so the list shows what the device now holds.
        /// </summary>
        private void BtnErase_Click(object sender, RoutedEventArgs e)
        {
            if (RalsanixMessageBox.Show(
                mResourceManager.GetString("MSG_HEADER"),
                mResourceManager.GetString("MSG_ERASE_STAT"),
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                GeneralMethods.CursorAnimation(CursorState.Waiting);
                EnumLogLevel logLevel;
                string strMessage = ((RalsanixDevice)mDevice).Name + " " + ((RalsanixDevice)mDevice).SerialNumber + ";" +
                    mResourceManager.GetString("ERASE_STAT_LABEL") + ";";
                // The wait cursor is dropped while the password dialog is open and set again for
                // the device call.
                GeneralMethods.CursorAnimation(CursorState.UnWaiting);
                string password = GetPassword();
                GeneralMethods.CursorAnimation(CursorState.Waiting);
                if (!string.IsNullOrEmpty(password))
                {
                    string strErrorMsg;
                    if (mLoggerPlugin.EraseStats(mDevice, 1, 0x06, password, out strErrorMsg))
                    {
                        // The list is replaced rather than cleared so the setter raises a change
                        // for the bindings; the call to BtnGet_Click below then reloads the device
                        // values.
                        TotalizerDataList = new List<TotalizerData>();
                        lstSwitches.Items.Refresh();
                        logLevel = EnumLogLevel.SUCCESS;
                        strMessage += mResourceManager.GetString("SUCCESS");
                        GeneralMethods.CursorAnimation(CursorState.UnWaiting);
                        RalsanixMessageBox.Show(
                            mResourceManager.GetString("MSG_HEADER"),
                            mResourceManager.GetString("MSG_STAT_ERASE_SUCCESS"),
                             MessageBoxButton.OK, MessageBoxImage.Information);
                        //After erase get the device data to the window.
                        BtnGet_Click(null, null);
                    }
                    else
                    {
                        logLevel = EnumLogLevel.FAIL;
                        // The plugin's error text is logged first; the summary line with FAILED
                        // follows after the branches.
                        mLoggerPlugin.Result(logLevel, strMessage + strErrorMsg);

                        strMessage += mResourceManager.GetString("FAILED");
                        GeneralMethods.CursorAnimation(CursorState.UnWaiting);
                        RalsanixMessageBox.Show(
                            mResourceManager.GetString("MSG_HEADER"),
                            mResourceManager.GetString("MSG_ERASE_STAT_ERR"),
                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // An empty password, whether the dialog was cancelled or left blank, counts as
                    // a failure and the device is not contacted.
                    logLevel = EnumLogLevel.FAIL;
                    strMessage += mResourceManager.GetString("FAILED") + ";" + mResourceManager.GetString("MSG_INVALID_PASSWORD");
                    GeneralMethods.CursorAnimation(CursorState.UnWaiting);
                }
                mLoggerPlugin.Result(logLevel, strMessage);
            }
        }

        //===========================================================================
        //Logger Event Haandlers
        //===========================================================================

        private void BtnDownloadLog_Click(object sender, RoutedEventArgs e)
        {
            // Download button: fetches electrical logs from the device through GetLogInformations,
            // which asks no password for this category.
            logCategory = LogCategory.Electrical;
            GetLogInformations();
        }

        /// <summary>
        /// For the MCU family, developer entries are cut from logs already in memory after a
        /// password check. For other devices, the developer download goes to the device with the
        /// password.
        /// </summary>
        private void BtnDevLog_Click(object sender, RoutedEventArgs e)
        {
            logCategory = LogCategory.Developer;

            if (GeneralMethods.IsSubDeviceMcuCanopen(ConfigDeviceType.Ocu)
                || GeneralMethods.IsSubDeviceMcuJ1939(ConfigDeviceType.Ocu)
                || GeneralMethods.DeviceType == ConfigDeviceType.Mobile)
            {
                FilterLog(true);
            }
            else
            {
                GetLogInformations();
            }
        }

        /// <summary>
        /// Reads the switch or relay counters from the device and binds them to the counter list.
        /// It also runs after a successful counter erase with null arguments, which it does not
        /// use. Without a device the plugin is still called, but nothing is logged.
        /// </summary>
        private void BtnGet_Click(object sender, RoutedEventArgs e)
        {
            GeneralMethods.CursorAnimation(CursorState.Waiting);
            EnumLogLevel logLevel;
            string strMessage = string.Empty;

            if (mDevice != null)
            {
                strMessage = ((RalsanixDevice)mDevice).Name + " " + ((RalsanixDevice)mDevice).SerialNumber + ";";
            }

            strMessage += mResourceManager.GetString("GET_SWITCH_STAT") + ";";

            string strErrorMsg;
            DeviceType deviceTypeInfo;
            // The values 1 and 4 are passed to GetTotalizerData as given.
            TotalizerDataList = mLoggerPlugin.GetTotalizerData(mDevice, 1, 4, out deviceTypeInfo, out strErrorMsg);

            // Devices that include a CANopen or J1939 MCU on the OCU are shown with relay titles,
            // others with switch titles. The first grid column title chosen here also becomes the
            // first CSV header in ExportStat.
            if (GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.Ocu)
                || GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.Ocu))
            {
                GroupTitle = mResourceManager.GetString("HEADER_RELAY_STAT");
                grdDeviceData.Columns[0].Header = mResourceManager.GetString("COL_RELAY_TITLE");
            }
            else
            {
                GroupTitle = mResourceManager.GetString("HEADER_SWITCH_STAT");
                grdDeviceData.Columns[0].Header = mResourceManager.GetString("COL_SWITCH_TITLE");
            }

            // On failure the property keeps whatever the plugin returned, and the counter list
            // keeps its previous source.
            if (TotalizerDataList == null || TotalizerDataList.Count == 0)
            {
                logLevel = EnumLogLevel.FAIL;
                if (mDevice != null)
                {
                    mLoggerPlugin.Result(logLevel, strMessage + strErrorMsg);
                }

                strMessage += mResourceManager.GetString("FAILED");
            }
            else
            {
                logLevel = EnumLogLevel.SUCCESS;
                strMessage += mResourceManager.GetString("SUCCESS");
                // Setting ItemsSource to null before assigning makes the list rebind even when the
                // same list object comes back.
                lstSwitches.ItemsSource = null;
                lstSwitches.ItemsSource = TotalizerDataList;
                lstSwitches.Items.Refresh();
            }
            if (mDevice != null)
            {
                mLoggerPlugin.Result(logLevel, strMessage);
            }
            GeneralMethods.CursorAnimation(CursorState.UnWaiting);
        }

        /// <summary>
        /// Get Log and Relay Log only re-filter logs already in memory. FilterLog(false) asks no
        /// password and does not download.
        /// </summary>
        private void BtnGetLog_Click(object sender, RoutedEventArgs e)
        {
            logCategory = LogCategory.Electrical;
            FilterLog(false);
        }

        private void BtnRelayLog_Click(object sender, RoutedEventArgs e)
        {
            logCategory = LogCategory.Relay;
            FilterLog(false);
        }

        /// <summary>
        /// Same routing as the developer button: the MCU family filters cached logs behind a
        /// password check, and other devices download error logs with the password.
        /// </summary>
        private void BtnGetErrorLog_Click(object sender, RoutedEventArgs e)
        {
            logCategory = LogCategory.Error;

            if (GeneralMethods.IsSubDeviceMcuCanopen(ConfigDeviceType.Ocu)
                || GeneralMethods.IsSubDeviceMcuJ1939(ConfigDeviceType.Ocu)
                || GeneralMethods.DeviceType == ConfigDeviceType.Mobile)
            {
                FilterLog(true);
            }
            else
            {
                GetLogInformations();
            }
        }

        /// <summary>
        /// Erases the device log on a background worker while a modal progress window stays open
        /// until BgLogErase_RunWorkerCompleted closes it. The password reaches the worker as its
        /// argument.
        /// </summary>
        private void BtnEraseLog_Click(object sender, RoutedEventArgs e)
        {
            if (RalsanixMessageBox.Show(
               mResourceManager.GetString("MSG_HEADER"),
               mResourceManager.GetString("MSG_ERASE_LOG"),
               MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                GeneralMethods.CursorAnimation(CursorState.Waiting);
                GeneralMethods.CursorAnimation(CursorState.UnWaiting);
                string password = GetPassword();
                GeneralMethods.CursorAnimation(CursorState.Waiting);
                if (!string.IsNullOrEmpty(password))
                {
                    System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                    worker.DoWork += new System.ComponentModel.DoWorkEventHandler(BgLogErase_DoWork);
                    worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(BgLogErase_RunWorkerCompleted);
                    // The worker starts before ShowDialog because ShowDialog blocks until pgBar is
                    // closed. pgBar is still assigned in time: the completion handler runs on this
                    // thread and can only run once the dialog's message loop pumps.
                    worker.RunWorkerAsync(password);
                    GeneralMethods.CursorAnimation(CursorState.Waiting);

                    pgBar = new Common.Infrastructure.ProgressBar
                    {
                        Owner = Application.Current.MainWindow,
                        Message = mResourceManager.GetString("MSG_ERASE")
                    };
                    pgBar.ShowDialog();
                }
                else
                {
                    // A cancelled or blank password is logged as a failure and nothing is sent to
                    // the device.
                    GeneralMethods.CursorAnimation(CursorState.UnWaiting);
                    mLoggerPlugin.Result(EnumLogLevel.FAIL,
                        ((RalsanixDevice)mDevice).Name + " " + ((RalsanixDevice)mDevice).SerialNumber + ";" +
                        mResourceManager.GetString("ERASE_LOG_LABEL") + ";" +
                        mResourceManager.GetString("FAILED") + ";" + mResourceManager.GetString("MSG_INVALID_PASSWORD"));
                }
            }
        }

        /// <summary>
        /// Exports the logs already in memory to CSV, letting the user pick the categories to
        /// include in the ExportOption dialog.
        /// </summary>
        private void BtnExportCSV_Click(object sender, RoutedEventArgs e)
        {
            // With both cached lists empty there is nothing to export, so the user is told to
            // download first.
            if (LogGeneralMethods.AllLogs.Count == 0 && LogGeneralMethods.AllMcuLogs.Count == 0)
            {
                RalsanixMessageBox.Show(
                                       mResourceManager.GetString("MSG_HEADER"),
                                       mResourceManager.GetString("MSG_DOWNLOAD_LOGS_FAIL"),
                                       MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // The three flags after the category come from license and device state. The error
                // flag needs the license and, for the standard family, the current category to be
                // Error. The relay flag needs the license, the MCU family and a non-Mobile device.
                // The developer flag needs the license and StandardMcu. With DTypeVisible true,
                // all three are false.
                ExportOption mExportOption = new ExportOption(logCategory,
                                                             !DTypeVisible && !ErrorLogLicense && (GeneralMethods.IsSubDeviceMcuCanopen(ConfigDeviceType.Ocu)
                                                                                    || GeneralMethods.IsSubDeviceMcuJ1939(ConfigDeviceType.Ocu)
                                                                                    || GeneralMethods.DeviceType == ConfigDeviceType.Mobile ||
                                                                                    (!GeneralMethods.IsSubDeviceMcuCanopen(ConfigDeviceType.Ocu)
                                                                                    && !GeneralMethods.IsSubDeviceMcuJ1939(ConfigDeviceType.Ocu)
                                                                                    && GeneralMethods.DeviceType != ConfigDeviceType.Mobile
                                                                                    && logCategory == LogCategory.Error)),
                                                             !DTypeVisible && !RelayLicense && McuVisible && DevMobileS,
                                                             !DTypeVisible && !DevLicense && StandardMcu)
                {
                    Owner = Application.Current.MainWindow
                };
                bool? result = mExportOption.ShowDialog();

                if (result == true)
                {
                    bool isSuccess = true;
                    EnumLogLevel logLevel;
                    string strMessage;

                    // Choosing error or developer entries asks for a password that the device must
                    // accept, unless the current category is already Error or Developer.
                    if (mExportOption.IsError || mExportOption.IsDeveloper)
                    {
                        if (logCategory != LogCategory.Error &&
                            logCategory != LogCategory.Developer)
                        {
                            isSuccess = false;
                            var pass = EnterPassword(true);
                            if (!string.IsNullOrEmpty(pass))
                            {
                                string strErrorMsg;
                                // The values 1 and 7 go to VerifyPassword as given, the same pair
                                // FilterLog uses. A cancelled or blank prompt leaves isSuccess
                                // false without asking the device.
                                isSuccess = mLoggerPlugin.VerifyPassword(mDevice, 1, 7, pass, out strErrorMsg);
                            }
                        }
                    }

                    strMessage = ((RalsanixDevice)mDevice).Name + " " + ((RalsanixDevice)mDevice).SerialNumber + ";" + mResourceManager.GetString("EXPORT_LOG_LABEL") + ";";

                    if (isSuccess)
                    {
                        System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                        if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            try
                            {
                                GeneralMethods.CursorAnimation(CursorState.Waiting);
                                // The family test picks which cached list is filtered and which
                                // CSV layout is written.
                                if (GeneralMethods.IsSubDeviceMcuCanopen(ConfigDeviceType.Ocu)
                                    || GeneralMethods.IsSubDeviceMcuJ1939(ConfigDeviceType.Ocu)
                                    || GeneralMethods.DeviceType == ConfigDeviceType.Mobile)
                                {
                                    LogGeneralMethods.ExportMcuLogs.Clear();
                                    // An entry is kept when it matches any chosen category.
                                    // Developer means level NA; relay means a relay code at
                                    // MessageId characters 2 to 9; error means type Critical with
                                    // a level other than NA; general means not Critical, not NA
                                    // and no relay code. FindAll returns each entry at most once,
                                    // even if it matches several categories.
                                    LogGeneralMethods.ExportMcuLogs.AddRange(
                                                            LogGeneralMethods.AllMcuLogs.FindAll(l =>
                                                            (mExportOption.IsDeveloper &&
                                                            l.Level.Equals(mResourceManager.GetString(Enum.GetName(typeof(LogLevel), LogLevel.NA)))) ||
                                                            (mExportOption.IsRelay && Relay_Code.Contains(l.MessageId.Substring(2, 8))) ||
                                                            (mExportOption.IsError && l.Type.Equals(mResourceManager.GetString(Enum.GetName(typeof(LogType), LogType.Critical))) && !l.Level.Equals(mResourceManager.GetString(Enum.GetName(typeof(LogLevel), LogLevel.NA)))) ||
                                                            (mExportOption.IsGeneral && !l.Type.Equals(mResourceManager.GetString(Enum.GetName(typeof(LogType), LogType.Critical))) && !l.Level.Equals(mResourceManager.GetString(Enum.GetName(typeof(LogLevel), LogLevel.NA))) && !Relay_Code.Contains(l.MessageId.Substring(2, 8)))));

                                    // The file name embeds the time on a 12-hour clock (hh) and
                                    // the entry count. For example 25 entries at 3:04:05 PM on 1
                                    // Feb 2024 gives Ralsanix_010224_030405_Count25.csv.
                                    CreateCsvFromMcuLogEntry(LogGeneralMethods.ExportMcuLogs, System.IO.Path.GetFullPath(folderBrowserDialog.SelectedPath + "\\Ralsanix_" + DateTime.Now.ToString("ddMMyy_hhmmss") + "_Count" + LogGeneralMethods.ExportMcuLogs.Count.ToString() + ".csv"));
                                }
                                else
                                {
                                    LogGeneralMethods.ExportLogs.Clear();
                                    // Standard-family selection. Relay keeps non-Critical entries
                                    // of the main relay subtype with payload type 0x0B. Error
                                    // keeps typed Critical entries except subtype STR_CRITICAL_3.
                                    // General keeps typed entries outside two groups: non-Critical
                                    // main relay entries whose payload type is not 0x0B, and
                                    // Critical entries other than STR_CRITICAL_3.
                                    LogGeneralMethods.ExportLogs.AddRange(LogGeneralMethods.AllLogs.FindAll(l =>
                                                (mExportOption.IsRelay && !l.LoggerType.Equals(mResourceManager.GetString(Enum.GetName(typeof(LoggerFilterType), LoggerFilterType.Critical))) && l.LoggerSubType.Equals(mResourceManager.GetString("STR_LOG_MAIN_RELAY_FUNC")) && l.PayloadType == 0x0B) ||
                                                (mExportOption.IsError && !string.IsNullOrEmpty(l.LoggerType) && l.LoggerType.Equals(mResourceManager.GetString(Enum.GetName(typeof(LoggerFilterType), LoggerFilterType.Critical))) && !l.LoggerSubType.Equals(mResourceManager.GetString("STR_CRITICAL_3"))) ||
                                                 (mExportOption.IsGeneral && !string.IsNullOrEmpty(l.LoggerType) &&
                                                    !(!l.LoggerType.Equals(mResourceManager.GetString(Enum.GetName(typeof(LoggerFilterType), LoggerFilterType.Critical))) && l.LoggerSubType.Equals(mResourceManager.GetString("STR_LOG_MAIN_RELAY_FUNC")) && l.PayloadType != 0x0B) &&
                                                    !(l.LoggerType.Equals(mResourceManager.GetString(Enum.GetName(typeof(LoggerFilterType), LoggerFilterType.Critical))) && !l.LoggerSubType.Equals(mResourceManager.GetString("STR_CRITICAL_3"))))));
                                    // CreateCsvFromLogEntry creates no file when this selection is
                                    // empty.
                                    CreateCsvFromLogEntry(LogGeneralMethods.ExportLogs, System.IO.Path.GetFullPath(folderBrowserDialog.SelectedPath + "\\Ralsanix_" + DateTime.Now.ToString("ddMMyy_hhmmss") + "_Count" + LogGeneralMethods.ExportLogs.Count.ToString() + ".csv"));
                                }
                                logLevel = EnumLogLevel.SUCCESS;
                                strMessage += mResourceManager.GetString("SUCCESS");
                                GeneralMethods.CursorAnimation(CursorState.UnWaiting);
                                RalsanixMessageBox.Show(
                                    mResourceManager.GetString("MSG_HEADER"),
                                    mResourceManager.GetString("MSG_EXPORT_SUCCESS"),
                                    MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            catch (Exception exception)
                            {
                                logLevel = EnumLogLevel.FAIL;
                                strMessage += mResourceManager.GetString("FAILED");
                                GeneralMethods.CursorAnimation(CursorState.UnWaiting);
                                RalsanixMessageBox.Show(
                                    mResourceManager.GetString("MSG_HEADER"),
                                    mResourceManager.GetString("MSG_EXPORT_ERR"),
                                    MessageBoxButton.OK, MessageBoxImage.Error);
                                mLoggerPlugin.Result(EnumLogLevel.FAIL, string.Empty, exception, true);
                            }
                            // Logged after either outcome; the catch has already logged the
                            // exception on its own line.
                            mLoggerPlugin.Result(logLevel, strMessage);
                        }
                    }
                    else
                    {
                        logLevel = EnumLogLevel.FAIL;
                        strMessage += mResourceManager.GetString("FAILED");
                        GeneralMethods.CursorAnimation(CursorState.UnWaiting);
                        RalsanixMessageBox.Show(
                            mResourceManager.GetString("MSG_HEADER"),
                            mResourceManager.GetString("MSG_EXPORT_ERR"),
                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Decodes a log file chosen from disk and writes every decoded entry to CSV, without
        /// device access. Decoding runs on a worker; the folder choice and CSV writing happen in
        /// BgLogDownloadAll_RunWorkerCompleted.
        /// </summary>
        private void BtnExportAllCSV_Click(object sender, RoutedEventArgs e)
        {
            //Falsed only if error occurs during downloading log  
            logDownload = false;
            exportPath = string.Empty;
            EnumLogLevel logLevel = EnumLogLevel.SUCCESS;
            string strMessage = string.Empty;
            if (mDevice != null)
            {
                strMessage = ((RalsanixDevice)mDevice).Name + " " + ((RalsanixDevice)mDevice).SerialNumber + ";";
            }
            strMessage += mResourceManager.GetString("GET_LOG_LABEL") + ";";
            // The file filter follows the combo box: when the enum name of the chosen type equals
            // the DEVICE_MCU resource, the bin extension resource is used, otherwise the log
            // extension resource.
            string SelectedBinExtension = (Enum.GetName(typeof(ConfigDeviceType), ((string)cmb_DeviceType.SelectedItem)
                                            .GetValueFromDescription<ConfigDeviceType>())).Equals(mResourceManager.GetString("DEVICE_MCU")) ?
                                            mResourceManager.GetString("BINFILES_TEXT") + " " + mResourceManager.GetString("EXTENSION_BIN") :
                                            mResourceManager.GetString("BINFILES_TEXT") + " " + mResourceManager.GetString("EXTENSION_LOG");

            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = SelectedBinExtension
            };

            if (System.Windows.Forms.DialogResult.OK == openFileDialog.ShowDialog())
            {
                GeneralMethods.CursorAnimation(CursorState.Waiting);
                // Same ordering as the erase flow: start the worker, then block in
                // pgBar.ShowDialog until the completion handler closes it.
                System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                worker.DoWork += new System.ComponentModel.DoWorkEventHandler(BgLogDownloadAll_DoWork);
                worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(BgLogDownloadAll_RunWorkerCompleted);
                worker.RunWorkerAsync(openFileDialog.FileName);
                GeneralMethods.CursorAnimation(CursorState.Waiting);

                pgBar = new Ralsanix.Common.Infrastructure.ProgressBar
                {
                    Owner = Application.Current.MainWindow,
                    Message = mResourceManager.GetString("MSG_DOWNLOAD")
                };
                // ShowDialog returns only after the completion handler has finished, including its
                // folder dialog and CSV write, so logDownload is final when read below.
                pgBar.ShowDialog();
                GeneralMethods.CursorAnimation(CursorState.UnWaiting);

                // Null, set when the folder choice was cancelled, matches neither branch, so
                // nothing is shown or logged.
                if (logDownload == false)
                {
                    logLevel = EnumLogLevel.FAIL;
                    strMessage += mResourceManager.GetString("FAILED");
                    RalsanixMessageBox.Show(
                        mResourceManager.GetString("MSG_HEADER"),
                        mResourceManager.GetString("MSG_LOGS_FAIL"),
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    mLoggerPlugin.Result(logLevel, strMessage);
                }
                else if (logDownload == true)
                {
                    logLevel = EnumLogLevel.SUCCESS;
                    strMessage += mResourceManager.GetString("SUCCESS");
                    RalsanixMessageBox.Show(
                        mResourceManager.GetString("MSG_HEADER"),
                        mResourceManager.GetString("MSG_LOGS_SUCCESS"),
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    mLoggerPlugin.Result(logLevel, strMessage);
                    // A second result line records where the CSV was written.
                    mLoggerPlugin.Result(logLevel, string.Format(mResourceManager.GetString("MSG_LOG_EXPORT_PATH"), exportPath));
                }
            }
        }

        /// <summary>
        /// The page size is parsed from the text of the chosen item, so the items need to hold
        /// whole numbers. dataPager can still be null while the XAML is loading, which is why it is
        /// checked.
        /// </summary>
        private void CmbPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem cmbItem = cmbPageSize.SelectedItem as ComboBoxItem;

            if (cmbItem != null && dataPager != null)
            {
                dataPager.ItemsPerPage = Convert.ToInt16(cmbItem.Content.ToString());
            }
        }

        /// <summary>
        /// Sets the device type combo box, lays out the log columns and counter titles for the
        /// device family, and fills the memory panel.
        /// </summary>
        private void BaseUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Devices including a CANopen or J1939 MCU on the OCU show their current type, and all
            // others show RadioIr. Setting the item raises CmbDeviceType_SelectionChanged, which
            // can reset the configuration when no device is selected.
            cmb_DeviceType.SelectedItem = (GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.Ocu)
                || GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.Ocu) ? GeneralMethods.DeviceType : ConfigDeviceType.RadioIr).GetDescription();

            if (GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.Ocu)
                || GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.Ocu)
                || GeneralMethods.DeviceType == ConfigDeviceType.Mobile)
            {
                // Within the MCU family, RadioIr hides sequence and level and keeps status and
                // subtype, while other types do the opposite. A width of 0 hides a column, and
                // keeping the current width leaves it as laid out.
                clSequence.Width = GeneralMethods.DeviceType != ConfigDeviceType.RadioIr ? clSequence.Width : 0;
                clLevel.Width = GeneralMethods.DeviceType != ConfigDeviceType.RadioIr ? clLevel.Width : 0;
                clStatus.Width = GeneralMethods.DeviceType == ConfigDeviceType.RadioIr ? clStatus.Width : 0;
                clSubtype.Width = GeneralMethods.DeviceType == ConfigDeviceType.RadioIr ? clSubtype.Width : 0;
                clTime.Header = GeneralMethods.DeviceType == ConfigDeviceType.RadioIr ?
                    mResourceManager.GetString("COL_UTC_DATETIME") :
                    mResourceManager.GetString("COL_UTC_TIME_MS");
                clErrorcode.Header = GeneralMethods.DeviceType == ConfigDeviceType.RadioIr ?
                    mResourceManager.GetString("COL_ERROR_CODE") :
                    mResourceManager.GetString("COL_MSG_CODE");
                GroupTitle = mResourceManager.GetString("HEADER_RELAY_STAT");
                grdDeviceData.Columns[0].Header = mResourceManager.GetString("COL_RELAY_TITLE");
                // These three flags feed the export choices built in BtnExportCSV_Click.
                StandardMcu = GeneralMethods.DeviceType != ConfigDeviceType.RadioIr;
                DevMobileS = GeneralMethods.DeviceType != ConfigDeviceType.Mobile;
                McuVisible = true;
            }
            else
            {
                clSequence.Width = 0;
                clLevel.Width = 0;
                clTime.Header = mResourceManager.GetString("COL_UTC_TIME");
                GroupTitle = mResourceManager.GetString("HEADER_SWITCH_STAT");
                grdDeviceData.Columns[0].Header = mResourceManager.GetString("COL_SWITCH_TITLE");
                // The chained assignment sets both flags false.
                StandardMcu = McuVisible = false;
            }

            // With a device, memory is read fresh for display, but existingmemory is then replaced
            // by the snapshot saved when an earlier view unloaded, if there is one.
            // GetLogInformations compares against that snapshot to judge whether the cached logs
            // are still current.
            if (!DTypeVisible)
            {
                existingmemory = GetMemoryStat();
                if (existingmemory != null)
                {
                    ShowMemoryStat(existingmemory);
                }
                if (LogGeneralMethods.ExistingMemory != null)
                {
                    existingmemory = LogGeneralMethods.ExistingMemory;
                }
            }
            else
            {
                // Offline placeholder: every size is 0, so each bar has width 0 and each label
                // reads 0 %.
                ShowMemoryStat(new LoggerData { FreeSize = 00, IsBytes = true, IsNewFw = true, IsSdCard = true, IsUpdate = true, TotalSize = 00, UsedSize = 00 });
            }
        }

        /// <summary>
        /// Saves the baseline in static state so the next instance of this view can compare against
        /// it.
        /// </summary>
        private void BaseUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            LogGeneralMethods.ExistingMemory = existingmemory;
        }

        #endregion

        #region Logger Methods

        /// <summary>
        /// GetMemoryStat method, accesses the memory stats for the device, ie total, used and free.
        /// </summary>
        /// <returns></returns>
        private LoggerData GetMemoryStat()
        {
            // Reads total, used and free memory from the device and reports the outcome. It never
            // returns null: when the plugin gives nothing, a LoggerData with all sizes 0 is
            // returned instead.
            GeneralMethods.CursorAnimation(CursorState.Waiting);
            EnumLogLevel logLevel;
            string strMessage = string.Empty;
            if (mDevice != null)
            {
                strMessage = ((RalsanixDevice)mDevice).Name + " " + ((RalsanixDevice)mDevice).SerialNumber + ";";
            }
            strMessage += mResourceManager.GetString("GET_MEMORY_STAT") + ";";
            string strErrorMsg;
            // The values 1 and 1 are passed as given, and the plugin is called even when mDevice
            // is null.
            LoggerData memInfo = mLoggerPlugin.GetLoggerData(mDevice, 1, 1, out strErrorMsg);
            if (memInfo == null)
            {
                memInfo = new LoggerData { TotalSize = 00, UsedSize = 00, FreeSize = 00 };
                logLevel = EnumLogLevel.FAIL;
                // When a device exists and the plugin gave a reason, a failure is logged twice:
                // first with that reason, then with FAILED below.
                if (mDevice != null && !string.IsNullOrEmpty(strErrorMsg))
                {
                    mLoggerPlugin.Result(logLevel, strMessage + strErrorMsg);
                }
                strMessage += mResourceManager.GetString("FAILED");
            }
            else
            {
                // Without an SD card the log controls are disabled and the user is told, but the
                // read still counts as a success and the figures are returned.
                if (memInfo.IsSdCard)
                {
                    logOperation.IsEnabled = true;
                    grpLoggers.IsEnabled = true;
                }
                else
                {
                    logOperation.IsEnabled = false;
                    grpLoggers.IsEnabled = false;
                    RalsanixMessageBox.Show(
                        mResourceManager.GetString("MSG_HEADER"),
                        mResourceManager.GetString("MSG_SD_CARD_NOT_FOUND"),
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    mLoggerPlugin.Result(EnumLogLevel.FAIL, mResourceManager.GetString("MSG_SD_CARD_NOT_FOUND"));
                }
                logLevel = EnumLogLevel.SUCCESS;
                strMessage += mResourceManager.GetString("SUCCESS");
            }
            if (mDevice != null)
            {
                mLoggerPlugin.Result(logLevel, strMessage);
            }
            GeneralMethods.CursorAnimation(CursorState.UnWaiting);
            return memInfo;
        }

        /// <summary>
        /// ShowMemoryStat method, represents the total, used and free memory size in terms of progressbar.
        /// </summary>
        /// <param name="memoryInfo"></param>
        private void ShowMemoryStat(LoggerData memoryInfo)
        {
            // Rebuilds the panel from scratch, so repeated calls replace the rows rather than
            // adding to them.
            mainGrid.RowDefinitions.Clear();
            mainGrid.Children.Clear();

            // Unit text: for devices including a CANopen or J1939 MCU on the OCU, new firmware
            // reporting in non-byte units uses the OCU unit text, and everything else the MCU one.
            // All other devices use the OCU unit text.
            string memoryHeader = GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.Ocu)
                                    || GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.Ocu) ?
                                    (memoryInfo.IsNewFw && !memoryInfo.IsBytes) ? mResourceManager.GetString("REPRESNT_OCU_MEMORY_SIZE") : mResourceManager.GetString("REPRESNT_MCU_MEMORY_SIZE")
                                    : mResourceManager.GetString("REPRESNT_OCU_MEMORY_SIZE");

            List<KeyValuePair<string, string>> memData = new List<KeyValuePair<string, string>>();
            memData.Add(new KeyValuePair<string, string>(mResourceManager.GetString("MEM_TOTAL"), memoryInfo.TotalSize.ToString() + " " + memoryHeader));
            memData.Add(new KeyValuePair<string, string>(mResourceManager.GetString("MEM_USED"), memoryInfo.UsedSize.ToString() + " " + memoryHeader));
            memData.Add(new KeyValuePair<string, string>(mResourceManager.GetString("MEM_FREE"), memoryInfo.FreeSize.ToString() + " " + memoryHeader));

            // Each of the three rows gets a bold name in column 1, the size with its unit in
            // column 2, and in column 3 a bar with a percentage label over it.
            foreach (KeyValuePair<string, string> memItm in memData)
            {
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
                Label label = new Label
                {
                    FontSize = 13,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    FontWeight = FontWeights.SemiBold,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(2)
                };
                label.Content = memItm.Key.Trim();
                mainGrid.Children.Add(label);
                // The row index is the row just added, so each pair of labels lands on its own
                // line.
                Grid.SetRow(label, mainGrid.RowDefinitions.Count - 1);
                Grid.SetColumn(label, 1);
                label = new Label
                {
                    FontSize = 13,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(2)
                };
                label.Content = memItm.Value.Trim();
                mainGrid.Children.Add(label);
                Grid.SetRow(label, mainGrid.RowDefinitions.Count - 1);
                Grid.SetColumn(label, 2);

                // 300 pixels stand for 100 %, so each percentage label is the bar width divided by
                // 3.
                float maxRectangleWidth = 300;
                Label lbl = new Label
                {
                    FontSize = 13,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(2)
                };

                Rectangle rectangle = null;
                if (memItm.Key.Equals(mResourceManager.GetString("MEM_TOTAL")))
                {
                    // The total bar is full width whenever the total is non-zero, labelled 100 %.
                    // With a zero total, both the width and the label are 0.
                    decimal totalPercentage = Math.Round(memoryInfo.TotalSize == 0 ? 0 :
                                                            (decimal)maxRectangleWidth / 3,
                                                            2);
                    rectangle = new Rectangle
                    {
                        Width = memoryInfo.TotalSize == 0 ? (double)totalPercentage : maxRectangleWidth,
                        Height = 15,
                        Fill = Brushes.Azure,
                        HorizontalAlignment = HorizontalAlignment.Left
                    };
                    lbl.Content = totalPercentage.ToString(CultureInfo.InvariantCulture) + " %";
                }
                else if (memItm.Key.Equals(mResourceManager.GetString("MEM_USED")))
                {
                    // Example: total 1000 and used 250 give 250 × 300 / 1000 = 75 pixels and a
                    // label of 25 %. A zero total gives 0 instead of dividing.
                    decimal usedPercentage = (Math.Round((decimal)(memoryInfo.TotalSize == 0 ? 0 :
                                                            memoryInfo.UsedSize * maxRectangleWidth / memoryInfo.TotalSize),
                                                            5));
                    // Widths above 270 pixels, meaning more than 90 % used, turn the bar red.
                    SolidColorBrush color = usedPercentage > (decimal)270 ? Brushes.Red : Brushes.RoyalBlue;
                    rectangle = new Rectangle
                    {
                        Width = (double)usedPercentage,
                        Height = 15,
                        Fill = color,
                        HorizontalAlignment = HorizontalAlignment.Left
                    };
                    lbl.Content = (Math.Round(usedPercentage / 3, 5)).ToString(CultureInfo.InvariantCulture) + " %";
                }
                else if (memItm.Key.Equals(mResourceManager.GetString("MEM_FREE")))
                {
                    // Example: total 1000 and free 750 give 225 pixels and a label of 75 %.
                    decimal freePercentage = (Math.Round((decimal)(memoryInfo.TotalSize == 0 ? 0 :
                                                            memoryInfo.FreeSize * maxRectangleWidth / memoryInfo.TotalSize),
                                                            5));
                    rectangle = new Rectangle
                    {
                        Width = (double)freePercentage,
                        Height = 15,
                        Fill = Brushes.ForestGreen,
                        HorizontalAlignment = HorizontalAlignment.Left
                    };
                    lbl.Content = (Math.Round(freePercentage / 3, 5)).ToString(CultureInfo.InvariantCulture) + " %";
                }

                // The bar and its label share column 3; the label is centred, so it sits over the
                // bar.
                mainGrid.Children.Add(rectangle);
                Grid.SetRow(rectangle, mainGrid.RowDefinitions.Count - 1);
                Grid.SetColumn(rectangle, 3);

                mainGrid.Children.Add(lbl);
                Grid.SetRow(lbl, mainGrid.RowDefinitions.Count - 1);
                Grid.SetColumn(lbl, 3);
            }
        }

        /// <summary>
        /// Reads an MCU log file in 1 MB chunks, passes each chunk to
        /// LogGeneralMethods.FillMcuLogEntries and collects the entries it returns. Any exception
        /// gives null with the exception text in strMessage. On success strMessage is empty, which
        /// BgLogDownloadAll_DoWork takes as success.
        /// </summary>
        public List<McuLoggerEntry> DecryptMcuLogs(string fileName, out string strMessage)
        {
            try
            {
                List<McuLoggerEntry> mcuLogEntries = new List<McuLoggerEntry>();
                strMessage = string.Empty;

                byte[] copyBytes = null;

                using (System.IO.FileStream sourceStream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    using (System.IO.FileStream fs = System.IO.File.OpenRead(fileName))
                    {
                        int bytes;
                        // A 2.5 MB file, for example, arrives as reads of 1048576, 1048576 and
                        // 524288 bytes.
                        byte[] buffer = new byte[MB_SIZE];
                        while ((bytes = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // The last read is usually shorter than the buffer, so only the bytes
                            // actually read are copied into an array of exact size before parsing.
                            byte[] lastBytes = new byte[bytes];
                            Buffer.BlockCopy(buffer, 0, lastBytes, 0, lastBytes.Length);
                            // copyBytes outlives each loop pass, so whatever the parser leaves in
                            // it is passed into the call for the next chunk.
                            mcuLogEntries.AddRange(LogGeneralMethods.FillMcuLogEntries(lastBytes, ref copyBytes));
                        }
                    }
                }
                return mcuLogEntries;
            }
            catch (Exception exception)
            {
                strMessage = exception.Message;
            }
            return null;
        }

        /// <summary>
        /// Same chunked reading as DecryptMcuLogs, parsed by FillLogEntries into LoggerEntry items;
        /// any failure gives null plus the exception text.
        /// </summary>
        public List<LoggerEntry> DecryptLogs(string fileName, out string strMessage)
        {
            try
            {
                List<LoggerEntry> logEntries = new List<LoggerEntry>();
                strMessage = string.Empty;

                byte[] copyBytes = null;

                using (System.IO.FileStream sourceStream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    using (System.IO.FileStream fs = System.IO.File.OpenRead(fileName))
                    {
                        int bytes;
                        byte[] buffer = new byte[MB_SIZE];
                        while ((bytes = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            byte[] lastBytes = new byte[bytes];
                            Buffer.BlockCopy(buffer, 0, lastBytes, 0, lastBytes.Length);
                            logEntries.AddRange(LogGeneralMethods.FillLogEntries(lastBytes, ref copyBytes));
                        }
                    }
                }
                return logEntries;
            }
            catch (Exception exception)
            {
                strMessage = exception.Message;
            }
            return null;
        }

        /// <summary>
        /// BgLogDownloadAll_DoWork method, acts as thread to decrypt the selected log file.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BgLogDownloadAll_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs on a worker thread. It decodes the file whose path came as the argument, with
            // the MCU or standard decoder chosen by the current device family, and hands the list
            // back as the result.
            string message;
            if (GeneralMethods.IsSubDeviceMcuCanopen(ConfigDeviceType.Ocu)
                || GeneralMethods.IsSubDeviceMcuJ1939(ConfigDeviceType.Ocu)
                || GeneralMethods.DeviceType == ConfigDeviceType.Mobile)
            {
                List<McuLoggerEntry> lstMcuLogs = DecryptMcuLogs(e.Argument as string, out message);
                e.Result = lstMcuLogs;
            }
            else
            {
                List<LoggerEntry> lstLog = DecryptLogs(e.Argument as string, out message);
                e.Result = lstLog;
            }
            // True only when decoding raised no exception; a readable file that yields no entries
            // still counts as success here.
            logDownload = string.IsNullOrEmpty(message);
        }

        /// <summary>
        /// BgLogDownloadAll_RunWorkerCompleted method, will be invoked when Bgworker is done with it's processing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BgLogDownloadAll_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread. Closing pgBar first lets the caller's ShowDialog return once
            // this handler has finished.
            pgBar.Close();
            GeneralMethods.CursorAnimation(CursorState.UnWaiting);
            pgBar = null;
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();

            // Pattern matching picks the branch by list type. A null or empty result matches
            // neither branch, leaving logDownload as the worker set it.
            if (e.Result is List<LoggerEntry> result && result.Count != 0)
            {
                if (System.Windows.Forms.DialogResult.OK == folderBrowserDialog.ShowDialog())
                {
                    GeneralMethods.CursorAnimation(CursorState.Waiting);
                    try
                    {
                        exportPath = System.IO.Path.GetFullPath(folderBrowserDialog.SelectedPath + "\\Ralsanix_" + DateTime.Now.ToString("ddMMyy_hhmmss")
                            + "_Count" + result.Count.ToString() + ".csv");
                        CreateCsvFromLogEntry(result, exportPath);
                        // Keeps success only if decoding succeeded; comparing with true also turns
                        // a null flag into false.
                        logDownload = logDownload == true;
                    }
                    catch (Exception exception)
                    {
                        logDownload = false;
                        mLoggerPlugin.Result(EnumLogLevel.FAIL, string.Empty, exception, true);
                    }
                }
                else
                {
                    // Cancelling the folder choice marks the run as neither success nor failure.
                    logDownload = null;
                }
            }
            else if (e.Result is List<McuLoggerEntry> lstMcuLog && lstMcuLog.Count != 0)
            {
                if (System.Windows.Forms.DialogResult.OK == folderBrowserDialog.ShowDialog())
                {
                    GeneralMethods.CursorAnimation(CursorState.Waiting);
                    try
                    {
                        exportPath = System.IO.Path.GetFullPath(folderBrowserDialog.SelectedPath + "\\Ralsanix_" + DateTime.Now.ToString("ddMMyy_hhmmss")
                            + "_Count" + lstMcuLog.Count.ToString() + ".csv");
                        CreateCsvFromMcuLogEntry(lstMcuLog, exportPath);
                        logDownload = logDownload == true;
                    }
                    catch (Exception exception)
                    {
                        logDownload = false;
                        mLoggerPlugin.Result(EnumLogLevel.FAIL, string.Empty, exception, true);
                    }
                }
                else
                {
                    logDownload = null;
                }
            }
        }

        /// <summary>
        /// BgMcuLogDownload_DoWork method, acts as thread to download the MCU logs from the device.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BgMcuLogDownload_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs on a worker thread: downloads MCU logs, replaces the cached AllMcuLogs with
            // them and pre-filters XbCbMcuLogs for the current category.
            string errorMessage;
            // Error and Developer send 0x05, other categories 0x02. The argument is the password,
            // empty for other categories, and selectedPartialLogItem is the requested partial
            // amount.
            List<McuLoggerEntry> mcuLogEntries = mLoggerPlugin.GetMcuLogs(mDevice, 1, logCategory == LogCategory.Error || logCategory == LogCategory.Developer ? (byte)0x05 : (byte)0x02, e.Argument as string, selectedPartialLogItem, out errorMessage);
            // The cache is cleared even when the download fails, so a failed download leaves no
            // earlier logs behind.
            LogGeneralMethods.AllMcuLogs.Clear();
            if (mcuLogEntries != null && mcuLogEntries.Count > 0)
            {
                LogGeneralMethods.AllMcuLogs.AddRange(mcuLogEntries);
            }
            // Error keeps Critical entries with a level other than NA, Relay keeps entries with a
            // relay code in MessageId characters 2 to 9, Developer keeps level NA, and any other
            // category keeps entries that are neither Critical nor NA.
            if (logCategory == LogCategory.Error)
            {
                LogGeneralMethods.XbCbMcuLogs = LogGeneralMethods.AllMcuLogs.FindAll(l => l.Type.Equals(mResourceManager.GetString(Enum.GetName(typeof(LogType), LogType.Critical))) && !l.Level.Equals(mResourceManager.GetString(Enum.GetName(typeof(LogLevel), LogLevel.NA))));
            }
            else if (logCategory == LogCategory.Relay)
            {
                LogGeneralMethods.XbCbMcuLogs = LogGeneralMethods.AllMcuLogs.FindAll(l => Relay_Code.Contains(l.MessageId.Substring(2, 8)));
            }
            else if (logCategory == LogCategory.Developer)
            {
                LogGeneralMethods.XbCbMcuLogs = LogGeneralMethods.AllMcuLogs.FindAll(l => l.Level.Equals(mResourceManager.GetString(Enum.GetName(typeof(LogLevel), LogLevel.NA))));
            }
            else
            {
                LogGeneralMethods.XbCbMcuLogs = LogGeneralMethods.AllMcuLogs.FindAll(l => !l.Type.Equals(mResourceManager.GetString(Enum.GetName(typeof(LogType), LogType.Critical))) && !l.Level.Equals(mResourceManager.GetString(Enum.GetName(typeof(LogLevel), LogLevel.NA))));
            }
            // Result encoding: an empty error text becomes the FAILED text, the SUCCESS text
            // becomes an empty string, and any other text is passed on. So only an empty result
            // means success.
            e.Result = (string.IsNullOrEmpty(errorMessage) ? mResourceManager.GetString("FAILED") : errorMessage.Equals(mResourceManager.GetString("SUCCESS")) ? string.Empty : errorMessage);
        }

        /// <summary>
        /// Standard-family counterpart of BgMcuLogDownload_DoWork, filling AllLogs and
        /// StandardIrLogs with the same result encoding.
        /// </summary>
        private void BgLogDownload_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            string errorMessage;
            // Here only Error sends 0x05; Developer sends 0x02, like the electrical and relay
            // categories.
            List<LoggerEntry> loggerEntries = mLoggerPlugin.GetStandardIrLogs(mDevice, 1, logCategory == LogCategory.Error ? (byte)0x05 : (byte)0x02, e.Argument as string, selectedPartialLogItem, out errorMessage);
            LogGeneralMethods.AllLogs.Clear();
            if (loggerEntries != null && loggerEntries.Count > 0)
            {
                LogGeneralMethods.AllLogs.AddRange(loggerEntries);
            }
            // Error keeps typed Critical entries except subtype STR_CRITICAL_3.
            if (logCategory == LogCategory.Error)
            {
                LogGeneralMethods.StandardIrLogs = LogGeneralMethods.AllLogs.FindAll(l => !string.IsNullOrEmpty(l.LoggerType) && l.LoggerType.Equals(mResourceManager.GetString(Enum.GetName(typeof(LoggerFilterType), LoggerFilterType.Critical))) && !l.LoggerSubType.Equals(mResourceManager.GetString("STR_CRITICAL_3")));
            }
            else if (logCategory == LogCategory.Relay)
            {
                // Relay keeps non-Critical entries of the main relay subtype whose payload type is
                // 0x0B.
                LogGeneralMethods.StandardIrLogs = LogGeneralMethods.AllLogs.FindAll(l => !l.LoggerType.Equals(mResourceManager.GetString(Enum.GetName(typeof(LoggerFilterType), LoggerFilterType.Critical))) && l.LoggerSubType.Equals(mResourceManager.GetString("STR_LOG_MAIN_RELAY_FUNC")) && l.PayloadType == 0x0B);
            }
            else
            {
                // Any other category keeps non-Critical entries that have neither the main relay
                // subtype nor payload type 0x0B, plus Critical entries of subtype STR_CRITICAL_3,
                // which therefore count as general rather than as errors.
                LogGeneralMethods.StandardIrLogs = LogGeneralMethods.AllLogs.FindAll(l => (!l.LoggerType.Equals(mResourceManager.GetString(Enum.GetName(typeof(LoggerFilterType), LoggerFilterType.Critical))) && !l.LoggerSubType.Equals(mResourceManager.GetString("STR_LOG_MAIN_RELAY_FUNC")) && l.PayloadType != 0x0B)
                                                                                                || (l.LoggerType.Equals(mResourceManager.GetString(Enum.GetName(typeof(LoggerFilterType), LoggerFilterType.Critical))) && l.LoggerSubType.Equals(mResourceManager.GetString("STR_CRITICAL_3"))));
            }
            e.Result = (string.IsNullOrEmpty(errorMessage) ? mResourceManager.GetString("FAILED") : errorMessage.Equals(mResourceManager.GetString("SUCCESS")) ? string.Empty : errorMessage);
        }

        /// <summary>
        /// BgLogDownload_RunWorkerCompleted method, will be invoked when Bgworker is done with it's processing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BgLogDownload_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Shared by both download workers; closing progressBar ends the modal wait in
            // GetLogInformations.
            progressBar.Close();
            GeneralMethods.CursorAnimation(CursorState.UnWaiting);
            // Success needs no exception and an empty result, which the worker produces only when
            // the plugin answered with the SUCCESS text. A result of FAILED or of any other
            // message gives false.
            logDownload = e.Error == null && e.Result != null && e.Result.Equals(string.Empty) ? true : false;
            progressBar = null;
        }

        /// <summary>
        /// BgLogErase_DoWork method, acts as thread to erase the logs on the device.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BgLogErase_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs on a worker thread. Success is encoded as the SUCCESS text and failure as the
            // plugin's error message.
            string strErrorMessage;
            // The values 1 and 0x03 go to EraseLogs as given; the argument is the password.
            e.Result = mLoggerPlugin.EraseLogs(mDevice, 1, 0x03, e.Argument as string, out strErrorMessage) ?
                mResourceManager.GetString("SUCCESS") : strErrorMessage;
        }

        /// <summary>
        /// BgLogErase_RunWorkerCompleted method, will be invoked when Bgworker is done with it's processing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BgLogErase_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            pgBar.Close();
            EnumLogLevel logLevel;
            string strMessage = ((RalsanixDevice)mDevice).Name + " " + ((RalsanixDevice)mDevice).SerialNumber + ";" +
                mResourceManager.GetString("ERASE_LOG_LABEL") + ";";
            GeneralMethods.CursorAnimation(CursorState.UnWaiting);
            // Only the SUCCESS text counts as success; an exception in the worker also leads to
            // the failure branch.
            if (e.Error == null && e.Result != null && e.Result.ToString().Equals(mResourceManager.GetString("SUCCESS")))
            {
                // The list is replaced and the pager rebuilt so the grid empties at once, before
                // the memory panel is read again.
                LoggerEntryItems = new List<LoggerEntryItem>();
                dataPager.ItemsSource = new ObservableCollection<object>(LoggerEntryItems);
                lstLogEntry.Items.Refresh();
                Size = 0;
                logLevel = EnumLogLevel.SUCCESS;
                strMessage += mResourceManager.GetString("SUCCESS");
                mLoggerPlugin.Result(logLevel, strMessage);
                // The fresh read becomes the new baseline that GetLogInformations compares
                // against.
                existingmemory = GetMemoryStat();
                if (existingmemory != null)
                {
                    ShowMemoryStat(existingmemory);
                }
                LogGeneralMethods.ResetLogs();
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_LOG_ERASE"),
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                logLevel = EnumLogLevel.FAIL;
                strMessage += mResourceManager.GetString("FAILED");
                // If the worker threw, its exception text is logged instead of the result.
                mLoggerPlugin.Result(logLevel, strMessage + (e.Error != null ? e.Error.Message : Convert.ToString(e.Result)));
                GeneralMethods.CursorAnimation(CursorState.UnWaiting);
                RalsanixMessageBox.Show(
                    mResourceManager.GetString("MSG_HEADER"),
                    mResourceManager.GetString("MSG_ERASE_LOG_ERR"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            pgBar = null;
        }

        /// <summary>
        /// HandleLogFields method, show and hides of columns, update header and content according to available metadata of devices.
        /// </summary>
        private void HandleLogFields()
        {
            // Widths are reset to their defaults first so columns hidden for an earlier category
            // come back; the family and category then hide what does not apply.
            clStatus.Width = 130;
            clmStatus.IsHitTestVisible = true;
            clErrorcode.Width = 130;
            clDescription.Width = 200;

            if (GeneralMethods.IsSubDeviceMcuCanopen(ConfigDeviceType.Ocu)
                || GeneralMethods.IsSubDeviceMcuJ1939(ConfigDeviceType.Ocu)
                || GeneralMethods.DeviceType == ConfigDeviceType.Mobile)
            {
                // MCU-family rows carry no status or subtype, since CreateLogEntryItemFromLogEntry
                // fills those with empty strings.
                clStatus.Width = 0;
                clSubtype.Width = 0;
            }
            else
            {
                // Standard rows have no sequence or level; relay views also hide error code and
                // description.
                clSequence.Width = 0;
                clLevel.Width = 0;
                if (logCategory == LogCategory.Relay)
                {
                    clErrorcode.Width = 0;
                    clDescription.Width = 0;
                }
            }
            // Error views hide the status column and make clmStatus ignore mouse hits.
            if (logCategory == LogCategory.Error)
            {
                clStatus.Width = 0;
                clmStatus.IsHitTestVisible = false;
            }
        }

        /// <summary>
        /// EnterPassword method, Prompts for a Password as per requirement.
        /// </summary>
        /// <param name="passwordRequired"></param>
        /// <returns></returns>
        private string EnterPassword(bool passwordRequired = false)
        {
            // Asks for a password only when forced or when the category is Error or Developer.
            // Otherwise it returns an empty string without a dialog, so callers cannot tell "not
            // asked" from "cancelled" and read the empty value through the category.
            string password = string.Empty;
            if (passwordRequired || logCategory == LogCategory.Error || logCategory == LogCategory.Developer)
            {
                // The cursor returns to normal for the dialog and is set to waiting afterwards,
                // even if the caller was not waiting.
                GeneralMethods.CursorAnimation(CursorState.UnWaiting);
                password = GetPassword();
                GeneralMethods.CursorAnimation(CursorState.Waiting);
            }

            return password;
        }

        /// <summary>
        /// FilterLog method, filters the retrived logs as per type available.
        /// </summary>
        /// <param name="needPassword"></param>
        /// <param name="password"></param>
        private void FilterLog(bool needPassword, string password = "")
        {
            // Rebuilds the grid from logs already in memory for the current category. needPassword
            // means Error and Developer must pass a password check first; a password passed in
            // skips the prompt.
            if (LogGeneralMethods.AllLogs.Count == 0 && LogGeneralMethods.AllMcuLogs.Count == 0)
            {
                RalsanixMessageBox.Show(
                    mResourceManager.GetString("MSG_HEADER"),
                    mResourceManager.GetString("MSG_DOWNLOAD_LOGS_FAIL"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                // Columns and grid are reset before filtering, so a rejected password leaves an
                // empty grid rather than the old rows.
                HandleLogFields();
                LoggerEntryItems = new List<LoggerEntryItem>();
                dataPager.ItemsSource = new ObservableCollection<object>(LoggerEntryItems);
                lstLogEntry.Items.Refresh();
                Size = 0;
                GeneralMethods.CursorAnimation(CursorState.Waiting);
                EnumLogLevel logLevel = EnumLogLevel.SUCCESS;
                string strMessage = ((RalsanixDevice)mDevice).Name + " " + ((RalsanixDevice)mDevice).SerialNumber + ";";

                // The prompt only appears for Error and Developer; for other categories
                // EnterPassword returns empty without asking.
                if (needPassword && string.IsNullOrEmpty(password))
                {
                    password = EnterPassword();
                }

                // Three outcomes follow. Error or Developer without a password falls back to
                // Electrical and shows nothing. Error or Developer with a password, or without
                // needing one, is filtered. Any other category is filtered when no password was
                // given.
                if ((logCategory == LogCategory.Error || logCategory == LogCategory.Developer) && needPassword && string.IsNullOrEmpty(password))
                {
                    logCategory = LogCategory.Electrical;
                }
                else if ((logCategory == LogCategory.Error || logCategory == LogCategory.Developer) && ((needPassword && !string.IsNullOrEmpty(password)) || !needPassword) ||
                       (logCategory != LogCategory.Error && logCategory != LogCategory.Developer && string.IsNullOrEmpty(password)))
                {
                    string errorMsg;
                    if (logCategory == LogCategory.Error || logCategory == LogCategory.Developer)
                    {
                        // When no password is needed, as in the call after a device download,
                        // verification is skipped. errorMsg is only assigned by VerifyPassword.
                        if (!needPassword || mLoggerPlugin.VerifyPassword(mDevice, 1, 7, password, out errorMsg))
                        {
                            if (GeneralMethods.IsSubDeviceMcuCanopen(ConfigDeviceType.Ocu)
                                || GeneralMethods.IsSubDeviceMcuJ1939(ConfigDeviceType.Ocu)
                                || GeneralMethods.DeviceType == ConfigDeviceType.Mobile)
                            {
                                // Error keeps Critical entries with a level other than NA;
                                // Developer keeps level NA.
                                LogGeneralMethods.XbCbMcuLogs = logCategory == LogCategory.Error ? LogGeneralMethods.AllMcuLogs.FindAll(l => l.Type.Equals(mResourceManager.GetString(Enum.GetName(typeof(LogType), LogType.Critical))) && !l.Level.Equals(mResourceManager.GetString(Enum.GetName(typeof(LogLevel), LogLevel.NA)))) : LogGeneralMethods.AllMcuLogs.FindAll(l => l.Level.Equals(mResourceManager.GetString(Enum.GetName(typeof(LogLevel), LogLevel.NA))));
                            }
                            else
                            {
                                // The standard family uses this Critical filter for both Error and
                                // Developer.
                                LogGeneralMethods.StandardIrLogs = LogGeneralMethods.AllLogs.FindAll(l => l.LoggerType.Equals(mResourceManager.GetString(Enum.GetName(typeof(LoggerFilterType), LoggerFilterType.Critical))) && !l.LoggerSubType.Equals(mResourceManager.GetString("STR_CRITICAL_3")));
                            }

                            CreateLogEntryItemFromLogEntry();
                            // When the filter finds nothing, a "no logs" text is logged. Otherwise
                            // strMessage is emptied, and the Result call below gets an empty text.
                            if (logCategory == LogCategory.Error && LogGeneralMethods.StandardIrLogs.Count == 0 && LogGeneralMethods.XbCbMcuLogs.Count == 0)
                            {
                                strMessage += mResourceManager.GetString("MSG_NO_ERROR_LOGS");
                            }
                            else if (logCategory == LogCategory.Developer && LogGeneralMethods.XbCbMcuLogs.Count == 0)
                            {
                                strMessage += mResourceManager.GetString("MSG_NO_DEV_LOGS");
                            }
                            else
                            {
                                strMessage = string.Empty;
                            }
                            logDownload = true;
                        }
                        else
                        {
                            // A rejected password falls back to Electrical and appends the
                            // plugin's reason to the message logged below.
                            logCategory = LogCategory.Electrical;
                            strMessage += errorMsg;
                            logDownload = false;
                        }
                    }
                    else
                    {
                        if (GeneralMethods.IsSubDeviceMcuCanopen(ConfigDeviceType.Ocu)
                                || GeneralMethods.IsSubDeviceMcuJ1939(ConfigDeviceType.Ocu)
                                || GeneralMethods.DeviceType == ConfigDeviceType.Mobile)
                        {
                            string devLog = Enum.GetName(typeof(LogLevel), LogLevel.NA);
                            string errLog = Enum.GetName(typeof(LogType), LogType.Critical);
                            // Relay keeps entries with a relay code; otherwise entries that are
                            // neither Critical nor NA are kept. These general entries may still
                            // carry a relay code, unlike the general choice on export.
                            LogGeneralMethods.XbCbMcuLogs = logCategory == LogCategory.Relay ? LogGeneralMethods.AllMcuLogs.FindAll(l => Relay_Code.Contains(l.MessageId.Substring(2, 8))) : LogGeneralMethods.AllMcuLogs.FindAll(l => !l.Type.Equals(mResourceManager.GetString(errLog)) && !l.Level.Equals(mResourceManager.GetString(devLog)));
                        }
                        else
                        {
                            // Same relay and general rules as BgLogDownload_DoWork.
                            LogGeneralMethods.StandardIrLogs = logCategory == LogCategory.Relay ? LogGeneralMethods.AllLogs.FindAll(l => !l.LoggerType.Equals(mResourceManager.GetString(Enum.GetName(typeof(LoggerFilterType), LoggerFilterType.Critical))) && l.LoggerSubType.Equals(mResourceManager.GetString("STR_LOG_MAIN_RELAY_FUNC")) && l.PayloadType == 0x0B) :
                                                                                                                             LogGeneralMethods.AllLogs.FindAll(l => (!l.LoggerType.Equals(mResourceManager.GetString(Enum.GetName(typeof(LoggerFilterType), LoggerFilterType.Critical))) && !l.LoggerSubType.Equals(mResourceManager.GetString("STR_LOG_MAIN_RELAY_FUNC")) && l.PayloadType != 0x0B)
                                                                                                                                                                                  || (l.LoggerType.Equals(mResourceManager.GetString(Enum.GetName(typeof(LoggerFilterType), LoggerFilterType.Critical))) && l.LoggerSubType.Equals(mResourceManager.GetString("STR_CRITICAL_3"))));
                        }
                        CreateLogEntryItemFromLogEntry();
                        // Relay views report MSG_NO_RELAY_LOGS, all others MSG_NO_LOGS;
                        // logDownload is still set to true when nothing matched.
                        if (LogGeneralMethods.StandardIrLogs.Count == 0 && LogGeneralMethods.XbCbMcuLogs.Count == 0)
                        {
                            strMessage += (logCategory == LogCategory.Relay ? mResourceManager.GetString("MSG_NO_RELAY_LOGS") : mResourceManager.GetString("MSG_NO_LOGS"));
                        }
                        else
                        {
                            strMessage = string.Empty;
                        }
                        logDownload = true;
                    }
                    GeneralMethods.CursorAnimation(CursorState.UnWaiting);
                    // Only the rejected-password path reaches this point with false; the filtered
                    // paths set true just above.
                    if (logDownload == false)
                    {
                        logLevel = EnumLogLevel.FAIL;
                        strMessage += mResourceManager.GetString("GET_LOG_LABEL") + ";" + mResourceManager.GetString("FAILED");
                        RalsanixMessageBox.Show(
                            mResourceManager.GetString("MSG_HEADER"),
                            mResourceManager.GetString("MSG_LOGS_FAIL"),
                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    mLoggerPlugin.Result(logLevel, strMessage);
                }
                GeneralMethods.CursorAnimation(CursorState.UnWaiting);
            }
        }

        /// <summary>
        /// GetLogInformations method, fetches the log information from the device.
        /// </summary>
        private void GetLogInformations()
        {
            // Downloads logs for the current category from the device, unless the cached logs can
            // be reused, then shows them through FilterLog and reports the outcome.
            GeneralMethods.CursorAnimation(CursorState.Waiting);
            // Starts as failure, so a cancelled password for Error or Developer, which skips the
            // download, is reported as failed below.
            logDownload = false;
            LoggerEntryItems = new List<LoggerEntryItem>();
            dataPager.ItemsSource = new ObservableCollection<object>(LoggerEntryItems);
            lstLogEntry.Items.Refresh();
            Size = 0;

            HandleLogFields();

            EnumLogLevel logLevel = EnumLogLevel.SUCCESS;
            string strMessage = ((RalsanixDevice)mDevice).Name + " " + ((RalsanixDevice)mDevice).SerialNumber + ";" +
                mResourceManager.GetString("GET_LOG_LABEL") + ";";

            // Only Error and Developer prompt; other categories get an empty string and always
            // pass the check below.
            string password = EnterPassword();
            Ralsanix.Interfaces.LoggerData memInfo;
            // If the password is invalid cannot download the error and developer logs
            if ((logCategory == LogCategory.Error || logCategory == LogCategory.Developer) && !string.IsNullOrEmpty(password) ||
                logCategory != LogCategory.Error && logCategory != LogCategory.Developer && string.IsNullOrEmpty(password))
            {

                // GetMemoryStat never returns null, so the null check on memInfo below always
                // passes.
                memInfo = GetMemoryStat();
                bool alreadyFiltered = false;
                // Cached logs are reused only when LogSequence is 0, some logs are cached and the
                // memory looks unchanged: for old firmware all three sizes equal the baseline, and
                // for new firmware the device reports no update. For example, a baseline with used
                // 500 and a fresh read with used 520 forces a new download.
                if (LogGeneralMethods.LogSequence == 0)
                {
                    if (LogGeneralMethods.AllLogs.Count != 0 || LogGeneralMethods.AllMcuLogs.Count != 0)
                    {
                        if (((!memInfo.IsNewFw) && (existingmemory.FreeSize == memInfo.FreeSize) &&
                            (existingmemory.TotalSize == memInfo.TotalSize) &&
                            ((existingmemory.UsedSize) == (memInfo.UsedSize)))
                            || (memInfo.IsNewFw && !memInfo.IsUpdate))
                        {
                            // Reuse path: the password already entered is passed on, so FilterLog
                            // verifies it without a second prompt and sets logDownload itself.
                            FilterLog(true, password);
                            alreadyFiltered = true;
                        }
                    }
                }

                if (!alreadyFiltered)
                {
                    LogGeneralMethods.LogSequence = 0;
                    if (memInfo != null)
                    {
                        existingmemory = memInfo;
                        ShowMemoryStat(existingmemory);
                    }
                    // The box can hold text that was not typed through the validator. For example,
                    // 250, 0 or abc fall back to 100, while 40 is used as is.
                    selectedPartialLogItem = txt_PartialLog.Text;
                    if (!int.TryParse(txt_PartialLog.Text, out int num) || num < 1 || num > 100)
                    {
                        selectedPartialLogItem = "100";
                    }
                    // The worker choice follows the family; both workers share one completion
                    // handler.
                    System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                    if (GeneralMethods.IsSubDeviceMcuCanopen(ConfigDeviceType.Ocu)
                        || GeneralMethods.IsSubDeviceMcuJ1939(ConfigDeviceType.Ocu)
                        || GeneralMethods.DeviceType == ConfigDeviceType.Mobile)
                    {
                        worker.DoWork += new System.ComponentModel.DoWorkEventHandler(BgMcuLogDownload_DoWork);
                    }
                    else
                    {
                        worker.DoWork += new System.ComponentModel.DoWorkEventHandler(BgLogDownload_DoWork);
                    }
                    worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(BgLogDownload_RunWorkerCompleted);
                    // Cleared before the worker starts, so a value left by an earlier run does not
                    // carry over.
                    GeneralMethods.CancelProcessFlag = false;
                    worker.RunWorkerAsync(password);
                    GeneralMethods.CursorAnimation(CursorState.Waiting);

                    // ProgressData(true) is shown modally and closed by
                    // BgLogDownload_RunWorkerCompleted; ShowProgress fills in ProgressValue while
                    // it is visible.
                    progressBar = new Ralsanix.Common.Infrastructure.ProgressData(true)
                    {
                        Owner = Application.Current.MainWindow,
                        Message = mResourceManager.GetString("MSG_DOWNLOAD"),
                        ProgressValue = 00
                    };
                    progressBar.ShowDialog();
                }
            }
            GeneralMethods.CursorAnimation(CursorState.UnWaiting);

            // logDownload comes either from the worker's completion handler or, on the reuse path,
            // from FilterLog.
            if (logDownload == false)
            {
                logLevel = EnumLogLevel.FAIL;
                strMessage += mResourceManager.GetString("FAILED");
                RalsanixMessageBox.Show(
                    mResourceManager.GetString("MSG_HEADER"),
                    mResourceManager.GetString("MSG_LOGS_FAIL"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (logDownload == true)
            {
                // After a successful download, FilterLog(false) builds the grid from the fresh
                // cache without asking for the password again. On the reuse path this is a second
                // filtering pass.
                if (LogGeneralMethods.AllLogs.Count != 0 || LogGeneralMethods.AllMcuLogs.Count != 0)
                {
                    FilterLog(false);
                }
                logLevel = EnumLogLevel.SUCCESS;
                strMessage += mResourceManager.GetString("SUCCESS");
                RalsanixMessageBox.Show(
                    mResourceManager.GetString("MSG_HEADER"),
                    mResourceManager.GetString("MSG_LOGS_SUCCESS"),
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            mLoggerPlugin.Result(logLevel, strMessage);
        }

        /// <summary>
        /// GetPassword method, Prompts for Password input from UI.
        /// </summary>
        /// <returns></returns>
        private string GetPassword()
        {
            // Shows the password dialog owned by the main window. It returns the answer on OK and
            // an empty string otherwise, so a blank answer and a cancel look the same to callers.
            InputDialog inputDialog = new InputDialog
            {
                Owner = Application.Current.MainWindow,
                Question = mResourceManager.GetString("LBL_PASSWORD"),
                Answer = string.Empty
            };
            inputDialog.DesignUI();
            if (inputDialog.ShowDialog() == true)
            {
                return inputDialog.Answer;
            }
            return string.Empty;
        }

        /// <summary>
        /// ExportStatToFile method, forms the Statistics Log Entries and forwards it UI write specified file path to export file.
        /// </summary>
        /// <param name="path"></param>
        private void ExportStatToFile(string path)
        {
            // Any file already at that path is overwritten.
            System.IO.File.WriteAllText(path, ExportStat());
        }

        /// <summary>
        /// ExportStat method, formats the statistics event data and returns it out.
        /// </summary>
        /// <returns></returns>
        private string ExportStat()
        {
            // Builds a two-column CSV of counters, whose first header is the current first grid
            // column title (switch or relay).
            StringBuilder sb = new StringBuilder();

            //Header
            sb.Append(grdDeviceData.Columns[0].Header).Append(',');
            sb.Append(mResourceManager.GetString("COL_USED_NUMBERS")).AppendLine();
            //Content
            foreach (TotalizerData totalizerDatum in TotalizerDataList)
            {
                sb.Append(MakeValueCsvFriendly(totalizerDatum.SwitchNo)).Append(',');
                sb.Append(MakeValueCsvFriendly(totalizerDatum.CounterValue)).AppendLine();
            }
            //Remove Last New Line
            sb.Remove((sb.Length - 1), 1).AppendLine();
            return sb.ToString();
        }

        /// <summary>
        /// MakeValueCsvFriendly method, convert a string value that is passed to this method into csv file value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string MakeValueCsvFriendly(object value)
        {
            // Null and SQL null values both give an empty field.
            if (value == null) return string.Empty;
            if (value is INullable && ((INullable)value).IsNull) return string.Empty;
            if (value is DateTime)
            {
                DateTime dt = (DateTime)value;
                // A value at exactly midnight is written as yyyy-MM-dd; any other time is written
                // as yyyy-MM-dd HH:mm:ss on a 24-hour clock.
                if (dt.TimeOfDay.TotalSeconds == 0)
                    return dt.ToString("yyyy-MM-dd");
                return dt.ToString("yyyy-MM-dd HH:mm:ss");
            }

            string output = value.ToString();
            // Fields containing a comma or double quote are wrapped in quotes with inner quotes
            // doubled, so a,"b becomes "a,""b".
            if (output.Contains(",") || output.Contains("\""))
                output = "\"" + output.Replace("\"", "\"\"") + "\"";

            return output;
        }

        /// <summary>
        /// CreateLogEntryItemFromLogEntry method, makes a collection that contains relevant Log Information that can be Presented into MDI
        /// </summary>
        private void CreateLogEntryItemFromLogEntry()
        {
            // Appends rows for the filtered list of the current family to LoggerEntryItems, which
            // callers have just replaced with an empty list. It then feeds the pager and selects
            // the first row, or null when there is none.
            if (GeneralMethods.IsSubDeviceMcuCanopen(ConfigDeviceType.Ocu)
                || GeneralMethods.IsSubDeviceMcuJ1939(ConfigDeviceType.Ocu)
                || GeneralMethods.DeviceType == ConfigDeviceType.Mobile)
            {
                if (LogGeneralMethods.XbCbMcuLogs != null && LogGeneralMethods.XbCbMcuLogs.Count != 0)
                {
                    foreach (McuLoggerEntry loggerEntry in LogGeneralMethods.XbCbMcuLogs)
                    {
                        // MCU entries get empty subtype and status and payload type 0, and their
                        // MessageId fills the error code column.
                        LoggerEntryItem logEntryItem = new LoggerEntryItem
                        {
                            RecordId = loggerEntry.RecordId,
                            SequenceId = loggerEntry.SequenceId,
                            UtcTime = loggerEntry.Timestamp,
                            LoggerType = loggerEntry.Type,
                            McuLogLevel = loggerEntry.Level,
                            LoggerSubType = string.Empty,
                            Status = string.Empty,
                            PayloadType = 0,
                            ErrorCode = loggerEntry.MessageId,
                            Description = loggerEntry.Description
                        };
                        LoggerEntryItems.Add(logEntryItem);
                    }
                }
                Size = LogGeneralMethods.XbCbMcuLogs.Count;
            }
            else
            {
                if (LogGeneralMethods.StandardIrLogs != null && LogGeneralMethods.StandardIrLogs.Count != 0)
                {
                    foreach (LoggerEntry loggerEntry in LogGeneralMethods.StandardIrLogs)
                    {
                        LoggerEntryItem logEntryItem = new LoggerEntryItem
                        {
                            ErrorCode = loggerEntry.ErrorCode,
                            Description = loggerEntry.Description,
                            LoggerType = loggerEntry.LoggerType,
                            LoggerSubType = loggerEntry.LoggerSubType,
                            Status = loggerEntry.Status,
                            UtcTime = loggerEntry.UtcTime,
                            PayloadType = loggerEntry.PayloadType
                        };
                        LoggerEntryItems.Add(logEntryItem);
                    }
                }
                Size = LogGeneralMethods.StandardIrLogs.Count;
            }

            NotifyPropertyChange("LoggerEntryItems"); //To refresh the datagrid with latest logs user selected.
            // The pager receives its own collection copied from the rows, so later additions to
            // LoggerEntryItems do not show until it is rebuilt.
            dataPager.ItemsSource = new ObservableCollection<object>(LoggerEntryItems);
            SelectedLogEntryItem = LoggerEntryItems.FirstOrDefault();
        }

        /// <summary>
        /// CreateCsvFromMcuLogEntry method, takes the incoming Log Entries to form csv format as per required.
        /// </summary>
        /// <param name="logs"></param>
        /// <param name="path"></param>
        private void CreateCsvFromMcuLogEntry(List<McuLoggerEntry> logs, string path)
        {
            // Writes a version line, a header and one row per entry to path, overwriting any
            // existing file.
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(path))
            {
                StringBuilder sb;
                sb = new StringBuilder();
                // The version comes from the AssemblyFileVersionAttribute of the assembly that
                // contains this code.
                var fileVersion =
                                        (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(),
                                                                                                    typeof(AssemblyFileVersionAttribute));
                sb.Append(mResourceManager.GetString("COL_RALSANIXLINK_VERSION") + fileVersion.Version).AppendLine();
                sb.Append(mResourceManager.GetString("COL_SEQ_ID")).Append(',');
                sb.Append(mResourceManager.GetString("COL_UTC_TIME_MS")).Append(',');
                sb.Append(mResourceManager.GetString("COL_LOGGER_LEVEL")).Append(',');
                sb.Append(mResourceManager.GetString("COL_LOGGER_TYPE")).Append(',');
                sb.Append(mResourceManager.GetString("COL_MSG_CODE")).Append(',');
                sb.Append(mResourceManager.GetString("COL_DESCRIPTION")).AppendLine();
                writer.Write(sb);
                writer.Flush();
                sb = new StringBuilder();
                foreach (McuLoggerEntry log in logs)
                {
                    // Each row is built in sb and written when the next row starts, so at most one
                    // row is held in memory; the final row is written after the loop.
                    if (!string.IsNullOrEmpty(sb.ToString()))
                    {
                        writer.Write(sb);
                        writer.Flush();
                        sb = new StringBuilder();
                    }

                    // Column order is sequence, timestamp, level, type, message id and
                    // description, matching the header above.
                    sb.Append(MakeValueCsvFriendly(log.SequenceId)).Append(',');
                    sb.Append(MakeValueCsvFriendly(log.Timestamp)).Append(',');
                    sb.Append(MakeValueCsvFriendly(log.Level)).Append(',');
                    sb.Append(MakeValueCsvFriendly(log.Type)).Append(',');
                    sb.Append(MakeValueCsvFriendly(log.MessageId)).Append(',');
                    sb.Append(MakeValueCsvFriendly(log.Description)).AppendLine();
                }
                //Remove Last New Line
                sb.Remove((sb.Length - 1), 1).AppendLine();
                writer.Write(sb);
                writer.Flush();
            }
        }

        /// <summary>
        /// Standard-family CSV with UTC time, type, subtype, status, error code and description.
        /// When the list is null or empty, nothing is written and no file is created.
        /// </summary>
        private void CreateCsvFromLogEntry(List<LoggerEntry> logs, string path)
        {
            if (logs != null && logs.Count != 0)
            {
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(path))
                {
                    StringBuilder sb;
                    //Header
                    sb = new StringBuilder();
                    var fileVersion = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(),
                                                                                                typeof(AssemblyFileVersionAttribute));
                    sb.Append(mResourceManager.GetString("COL_RALSANIXLINK_VERSION") + fileVersion.Version).AppendLine();
                    sb.Append(mResourceManager.GetString("COL_UTC_TIME")).Append(',');
                    sb.Append(mResourceManager.GetString("COL_LOGGER_TYPE")).Append(',');
                    sb.Append(mResourceManager.GetString("COL_LOGGER_SUBTYPE")).Append(',');
                    sb.Append(mResourceManager.GetString("COL_STATUS")).Append(',');
                    sb.Append(mResourceManager.GetString("COL_ERROR_CODE")).Append(',');
                    sb.Append(mResourceManager.GetString("COL_DESCRIPTION")).AppendLine();
                    //Write Header
                    writer.Write(sb);
                    writer.Flush();
                    sb = new StringBuilder();
                    foreach (LoggerEntry log in logs)
                    {
                        if (!string.IsNullOrEmpty(sb.ToString()))
                        {
                            writer.Write(sb);
                            writer.Flush();
                            sb = new StringBuilder();
                        }
                        //Content
                        sb.Append(MakeValueCsvFriendly(log.UtcTime)).Append(',');
                        sb.Append(MakeValueCsvFriendly(log.LoggerType)).Append(',');
                        sb.Append(MakeValueCsvFriendly(log.LoggerSubType)).Append(',');
                        sb.Append(MakeValueCsvFriendly(log.Status)).Append(',');
                        sb.Append(MakeValueCsvFriendly(log.ErrorCode)).Append(',');
                        sb.Append(MakeValueCsvFriendly(log.Description)).AppendLine();
                    }
                    //Remove Last New Line
                    sb.Remove((sb.Length - 1), 1).AppendLine(); writer.Write(sb);
                    writer.Flush();
                }
            }
        }

        /// <summary>
        /// Steps the log panel scale by 0.05 with a 600 ms animation and stores the target in
        /// LogGeneralMethods.zoomLog for the next view. The limit is checked before stepping: from
        /// 1.48 one more step reaches 1.53, and at 1.5 or above zooming in does nothing. Zooming
        /// out stops the same way around 0.5.
        /// </summary>
        private void ZoomInOut(bool zoom)
        {
            ScaleTransform spLogtransform = spLog.LayoutTransform as ScaleTransform;

            if (spLogtransform == null)
            {
                spLogtransform = new ScaleTransform(1, 1);
                spLog.LayoutTransform = spLogtransform;
            }

            // The same animation drives both axes, so the panel scales evenly.
            DoubleAnimation doubleAnimation = new DoubleAnimation
            {
                Duration = new Duration(TimeSpan.FromMilliseconds(600))
            };

            if (zoom)
            {
                if (spLogtransform.ScaleX < 1.5)
                {
                    // ScaleX read during a running animation gives its current animated value, so
                    // quick repeated steps build on where the animation has got to.
                    LogGeneralMethods.zoomLog = spLogtransform.ScaleX + .05;
                    doubleAnimation.To = LogGeneralMethods.zoomLog;
                    spLogtransform.BeginAnimation(ScaleTransform.ScaleXProperty, doubleAnimation);
                    spLogtransform.BeginAnimation(ScaleTransform.ScaleYProperty, doubleAnimation);
                }
            }
            else
            {
                if (spLogtransform.ScaleX > 0.5)
                {
                    LogGeneralMethods.zoomLog = spLogtransform.ScaleX - .05;
                    doubleAnimation.To = LogGeneralMethods.zoomLog;
                    spLogtransform.BeginAnimation(ScaleTransform.ScaleXProperty, doubleAnimation);
                    spLogtransform.BeginAnimation(ScaleTransform.ScaleYProperty, doubleAnimation);
                }
            }

            spLog.HorizontalAlignment = HorizontalAlignment.Center;
            spLog.VerticalAlignment = VerticalAlignment.Center;
        }

        /// <summary>
        /// Receives progress from device access through GeneralMethods.AccessDeviceCallback. It
        /// only updates the download window and ignores calls while that window is absent or
        /// hidden.
        /// </summary>
        private void ShowProgress(double percentage)
        {
            if (progressBar != null && progressBar.Visibility == Visibility.Visible)
            {
                progressBar.ProgressValue = percentage;
            }
        }

        /// <summary>
        /// Blocks typed input that is not digits, or that would leave the box holding a number
        /// outside 1 to 100. The candidate text inserts the typed text at the caret. With 10 in the
        /// box and the caret at the end, typing 5 gives 105 and is blocked; typing 0 into an empty
        /// box gives 0 and is blocked too.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
            TextBox textBox = sender as TextBox;
            string data = textBox.Text.Insert(textBox.CaretIndex, e.Text);
            if (!string.IsNullOrEmpty(data) &&
                int.TryParse(data, out int val) &&
                (val < 1 || val > 100))
            {
                e.Handled = true;
            }
        }
        #endregion
    }
}
