/*
 * Backs a settings window for the simulator. On construction it copies the current shared
 * SimuSettings values into bindable properties, and the window edits them through data binding.
 * The Save handler validates the edits and writes them back before closing. Cancel and Close
 * discard edits by closing, since nothing reaches SimuSettings until Save. IsDeveloperLog is
 * derived from the license feature list rather than loaded from or saved to the settings.
 */
using Ralsanix.Common;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public partial class SimulatorSetting : Window, INotifyPropertyChanged
    {
        bool mShowLog;
        /// <summary>
        /// Kept as text so the bound text boxes can hold unparsed input; BtnSave_Click converts it
        /// to uint.
        /// </summary>
        string mCycleTime;
        string mCycleSleepTime;
        bool mIsDeveloperLog;

        public bool ShowLog
        {
            get { return mShowLog; }
            set
            {
                if (value == mShowLog)
                    return;
                mShowLog = value;
                NotifyPropertyChange("ShowLog");
            }
        }

        public string CycleTime
        {
            get { return mCycleTime; }
            set
            {
                if (value == mCycleTime)
                    return;
                mCycleTime = value;
                NotifyPropertyChange("CycleTime");
            }
        }

        public string CycleSleepTime
        {
            get { return mCycleSleepTime; }
            set
            {
                if (value == mCycleSleepTime) return;
                mCycleSleepTime = value;
                NotifyPropertyChange("CycleSleepTime");
            }
        }

        public bool IsDeveloperLog
        {
            get { return mIsDeveloperLog; }
            set
            {
                if (value == mIsDeveloperLog)
                    return;
                mIsDeveloperLog = value;
                NotifyPropertyChange("IsDeveloperLog");
            }
        }

        public SimulatorSetting()
        {
            InitializeComponent();
            // Makes the window its own binding source, so XAML bindings resolve against ShowLog,
            // CycleTime and the other properties declared here.
            DataContext = this;
            ResourceManager rm = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", Assembly.GetExecutingAssembly());
            Loaded += SimulatorSetting_Loaded;
            ShowLog = SimuGeneralMethods.SimuSettings.ShowSimulateLogWindow;
            // A stored zero is treated as unset and shown as a default: CycleTime 0 displays "20",
            // while CycleTime 50 displays "50".
            CycleTime = SimuGeneralMethods.SimuSettings.CycleTime == 0 ? "20" : SimuGeneralMethods.SimuSettings.CycleTime.ToString();
            CycleSleepTime = SimuGeneralMethods.SimuSettings.CycleSleepTime == 0 ? "1000" : SimuGeneralMethods.SimuSettings.CycleSleepTime.ToString();
            // True only when the license feature list contains the localized text of this resource
            // key; Save never writes this value back.
            IsDeveloperLog = GeneralMethods.LicenseFeatures.Contains(rm.GetString("LBL_SHOW_SIMULATELOGWINDOW"));
        }

        private void SimulatorSetting_Loaded(object sender, RoutedEventArgs e)
        {
            // Attached once the window has loaded, so left-button presses that reach the window
            // drag it.
            this.MouseDown += SimulatorSetting_MouseDown;
        }

        private void SimulatorSetting_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The text boxes accept any text. Empty, non-digit, negative or above-uint.MaxValue
            // input leaves the window open and writes nothing.
            uint cycleTime, cycleSleepTime;
            if (!uint.TryParse(CycleTime, out cycleTime) || !uint.TryParse(CycleSleepTime, out cycleSleepTime))
                return;
            // Reached only when both parses succeed, so the three settings are written together or
            // not at all.
            SimuGeneralMethods.SimuSettings.ShowSimulateLogWindow = ShowLog;
            SimuGeneralMethods.SimuSettings.CycleTime = cycleTime;
            SimuGeneralMethods.SimuSettings.CycleSleepTime = cycleSleepTime;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region INotifyPropertyChanged Interface
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property; with no subscribers it does nothing.
        /// </summary>
        public void NotifyPropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
