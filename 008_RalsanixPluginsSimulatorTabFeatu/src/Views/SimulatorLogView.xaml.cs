/*
 * Shows simulator log lines: each message from Simulate.OnLogReceived is appended to the LogText
 * rich text box on the window's dispatcher, in red when it starts with "ERROR" and in white
 * otherwise. The window subscribes to that static event once it has loaded and unsubscribes when
 * it closes, and it raises its own static OnLoadLogWindow on load. It also handles its own
 * minimize, maximize/restore, close and mouse drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;

using Ralsanix.Validator;


namespace Ralsanix.Plugins.SimulatorTabFeature.Views
{
    /// <summary>
    /// Interaction logic for SimulatorLogView.xaml
    /// </summary>
    public partial class SimulatorLogView : Window, INotifyPropertyChanged
    {
        public delegate void ValueChangedEventHandler(object Sender);
        /// <summary>
        /// The event is static, so listeners can subscribe without a window instance; it is raised
        /// with a null sender each time a log window loads.
        /// </summary>
        public static event ValueChangedEventHandler OnLoadLogWindow;
        public SimulatorLogView()
        {
            InitializeComponent();
            LogText.Document = new FlowDocument();
            Loaded += SimulatorLogView_Loaded;
            // Unsubscribing on close stops the static Simulate event from holding and calling into
            // a closed window.
            Closed += (s, e) => Simulate.OnLogReceived -= Simulate_OnLogReceived;

        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void BtnMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }
            else
            {
                // Restoring also shrinks the window to its minimum size.
                Width = MinWidth;
                Height = MinHeight;
                this.WindowState = System.Windows.WindowState.Normal;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SimulatorLogView_Loaded(object sender, RoutedEventArgs e)
        {
            this.MouseDown += SimulatorSetting_MouseDown;            
            Simulate.OnLogReceived += Simulate_OnLogReceived;
            OnLoadLogWindow?.Invoke(null);
        }

        private void SimulatorSetting_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        private void Simulate_OnLogReceived(object Sender)
        {
            try
            {
                // All document changes are queued on the window's dispatcher at Send priority, so
                // the rich text box is touched only from its own thread.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    var brush = new SolidColorBrush(Colors.White);
                    if ((Sender as string).StartsWith("ERROR"))
                    {
                        brush = new SolidColorBrush(Colors.Red);
                    }

                    var textRange = new TextRange(LogText.Document.ContentStart, LogText.Document.ContentEnd);
                    // A newline is prepended only when the log already has text, so the first line
                    // has no leading blank line.
                    if (String.IsNullOrEmpty(textRange.Text))
                    {
                        AppendText(LogText, (Sender as string) ?? String.Empty , brush);
                    }
                    else
                    {
                        AppendText(LogText, Environment.NewLine + (Sender as string), brush);
                    }
                    
                }), System.Windows.Threading.DispatcherPriority.Send);
            }
            catch (Exception)
            {

            }
        }
        private void OnSimulationChanged()
        {
            // Calls OnSimulationChange on every open Variable window in the application.
            foreach (Window window in Application.Current.Windows)
            {
                var variableView = window as Variable;
                if (variableView != null)
                {
                    variableView.OnSimulationChange();
                }
            }
        }

        /// <summary>
        /// Inserts at the document end and colors only the inserted range, so earlier lines keep
        /// their own colors.
        /// </summary>
        public static void AppendText(RichTextBox box, string text, SolidColorBrush color)
        {
            var tr = new TextRange(box.Document.ContentEnd, box.Document.ContentEnd);
            tr.Text = text;
            tr.ApplyPropertyValue(TextElement.ForegroundProperty, color);
        }
    }
}
