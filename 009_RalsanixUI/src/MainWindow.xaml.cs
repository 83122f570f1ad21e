using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Ralsanix.Common;
using Ralsanix.Device;
using Ralsanix.PluginLoader;
using Ralsanix.UI.Controller;
using Ralsanix.UI.Model;
using Ralsanix.UI.Resources;
using Ralsanix.UI.Views;

namespace Ralsanix.UI
{
    /// <summary>
    /// The host window: loads the plug-ins from the features folder and shows their group buttons
    /// and tabs, lists the devices and hands the selected one to the plug-ins, and shows the log.
    /// </summary>
    public partial class MainWindow : Window, IPluginHost, IRalsanixObserver
    {
        private readonly RalsanixController mController;
        private readonly PluginManager mPluginManager = new PluginManager();
        private readonly List<SelectedDeviceChangedNotificationHandler> mObservers = new List<SelectedDeviceChangedNotificationHandler>();
        private Model.Device mSelectedDevice;

        public ObservableCollection<LogEventArgs> Logs { get; } = new ObservableCollection<LogEventArgs>();

        public ObservableCollection<Model.Device> Devices { get; } = new ObservableCollection<Model.Device>();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = this;
            mController = new RalsanixController(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            mController.ReadLicense();
            LoadPlugins();
            mController.ScanDevices();
        }

        /// <summary>
        /// Drops the plug-ins' group buttons, tabs and observers, then creates and registers the
        /// plug-ins afresh: their views read the selected device and the licence when created.
        /// </summary>
        private void LoadPlugins()
        {
            ribbon.Children.Clear();
            while (tabFeatures.Items.Count > 1)
            {
                tabFeatures.Items.RemoveAt(1);
            }
            mObservers.Clear();
            AddButtonGroup(this, new NewButtonGroupEventArgs(new DeviceGroupHeader()));
            mPluginManager.LoadPlugins(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RalsanixUI.PLUGIN_NAMESPACE), this);
            foreach (IGroupHeader header in mPluginManager.GroupHeaders)
            {
                AddButtonGroup(this, new NewButtonGroupEventArgs(header));
            }
            if (mPluginManager.LoadErrors > 0)
            {
                Log(EnumLogLevel.Error, string.Format(RalsanixUI.PLUGIN_LOAD_ERROR, mPluginManager.LoadErrors), null, true);
            }
            Log(EnumLogLevel.Info, string.Format(RalsanixUI.LOAD_SUCCESSFULL, mPluginManager.Plugins.Count), null, true);
            tabHome.IsSelected = true;
        }

        /// <summary>
        /// Connects the selected device, which sets the device state the plug-ins read, registers
        /// the plug-ins again so their views take it, and notifies every observer.
        /// </summary>
        private void SelectDevice(Model.Device device)
        {
            string strMessage = string.Empty;
            mSelectedDevice?.RalsanixDevice.Disconnect(mSelectedDevice.SerialNumber, out strMessage);
            GeneralMethods.CurrentDeviceInfo = null;
            GeneralMethods.SelectedDeviceId = string.Empty;
            // Logs and simulation data of the previous device are dropped, as the views are.
            GeneralMethods.ResetDevice(false);
            mSelectedDevice = device;
            if (device != null)
            {
                if (device.RalsanixDevice.Connect(device.SerialNumber, false, out strMessage))
                {
                    Log(EnumLogLevel.Info, device.Name + " " + device.SerialNumber + ";" + RalsanixUI.STR_CONN_SUCCESSFUL, null, true);
                }
                else
                {
                    Log(EnumLogLevel.Error, device.Name + " " + device.SerialNumber + ";" + RalsanixUI.DEVICE_CONNECTION_ERROR + ";" + strMessage, null, true);
                    mSelectedDevice = null;
                }
            }
            lstDeviceInfo.ItemsSource = mSelectedDevice?.RalsanixDevice.GetInformationsEx(out strMessage);
            LoadPlugins();
            foreach (SelectedDeviceChangedNotificationHandler handler in mObservers.ToList())
            {
                handler();
            }
        }

        #region IPluginHost

        public void AddFeature(ITabItemFeature feature)
        {
            if (feature.CanProcess(mSelectedDevice?.RalsanixDevice))
            {
                AddTabItemFeature(this, new NewTabItemFeatureEventArgs(feature.TabFeatureItem));
            }
        }

        public void AttachSelectedDeviceChangedObserver(SelectedDeviceChangedNotificationHandler handler)
        {
            mObservers.Add(handler);
        }

        public RalsanixDevice GiveSelectedDevice()
        {
            return mSelectedDevice?.RalsanixDevice;
        }

        public void Log(EnumLogLevel level, string data, Exception ex, bool displayRequired)
        {
            mController.Log(level, data, ex, displayRequired);
        }

        #endregion

        #region IRalsanixObserver

        /// <summary>
        /// No plug-in offers buttons (every ButtonFeatureList stays null).
        /// </summary>
        public void AddButtonFeature(object sender, NewButtonFeatureEventArgs args)
        {
        }

        public void AddTabItemFeature(object sender, NewTabItemFeatureEventArgs args)
        {
            tabFeatures.Items.Add(args.TabItem);
        }

        public void AddButtonGroup(object sender, NewButtonGroupEventArgs args)
        {
            Button button = new Button
            {
                Margin = new Thickness(2),
                Padding = new Thickness(6, 2, 6, 2),
                Tag = args.Header,
                Content = new StackPanel
                {
                    Children =
                    {
                        new Image { Source = args.Header.ImagePath, Width = 32, Height = 32 },
                        new TextBlock { Text = args.Header.GroupHeaderName }
                    }
                }
            };
            button.Click += GroupButton_Click;
            ribbon.Children.Add(button);
        }

        public void DeviceInformationsUpdate(object sender, RalsanixDeviceEventArgs ralsanixDeviceEventArgs)
        {
            // Devices report changes from the plug-ins' worker threads too.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!Devices.Any(d => d.RalsanixDevice == ralsanixDeviceEventArgs.RalsanixDevice))
                {
                    Devices.Add(new Model.Device(ralsanixDeviceEventArgs.RalsanixDevice));
                }
                lstDevices.Items.Refresh();
                if (mSelectedDevice?.RalsanixDevice == ralsanixDeviceEventArgs.RalsanixDevice)
                {
                    lstDeviceInfo.ItemsSource = mSelectedDevice.RalsanixDevice.GetInformationsEx(out string strMessage);
                }
            }));
        }

        public void RemoveDeviceUpdation(object sender, RalsanixDeviceEventArgs ralsanixDeviceEventArgs)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Model.Device device = Devices.FirstOrDefault(d => d.RalsanixDevice == ralsanixDeviceEventArgs.RalsanixDevice);
                if (device != null)
                {
                    Devices.Remove(device);
                }
            }));
        }

        public void ResultUpdate(object sender, LogEventArgs logEventArgs)
        {
            Logs.Add(logEventArgs);
        }

        #endregion

        /// <summary>
        /// A group button shows the first tab of the plug-in that came with its header.
        /// </summary>
        private void GroupButton_Click(object sender, RoutedEventArgs e)
        {
            Assembly assembly = ((Button)sender).Tag.GetType().Assembly;
            IPlugin plugin = mPluginManager.Plugins.FirstOrDefault(p => p.GetType().Assembly == assembly);
            (plugin?.TabItemFeatureList.FirstOrDefault()?.TabFeatureItem ?? tabHome).IsSelected = true;
        }

        private void LstDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A refresh of the list keeps the selection: only a new selection connects.
            if (!ReferenceEquals(lstDevices.SelectedItem, mSelectedDevice))
            {
                SelectDevice(lstDevices.SelectedItem as Model.Device);
            }
        }

        private void BtnScan_Click(object sender, RoutedEventArgs e)
        {
            mController.ScanDevices();
        }

        private void MnuLicense_Click(object sender, RoutedEventArgs e)
        {
            new LicenseRegister { Owner = this, Controller = mController }.ShowDialog();
            // A licence registered or loaded in the dialog takes effect at once.
            mController.ReadLicense();
            LoadPlugins();
        }

        private void MnuQuit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
