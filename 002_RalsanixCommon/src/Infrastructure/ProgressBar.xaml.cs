/*
 * A window showing a message beside a waiting animation. The animation starts as soon as the
 * window is constructed, and Message updates reach the XAML through bindings on the window itself.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;

namespace Ralsanix.Common.Infrastructure
{
    /// <summary>
    /// Interaction logic for ProgressBar.xaml
    /// </summary>
    public partial class ProgressBar : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Message to show
        /// </summary>
        private string mMessage;

        public string Message
        {
            get { return mMessage; }
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                mMessage = value;
                NotifyPropertyChanged("Message");
            }
        }

        public ProgressBar()
        {
            this.InitializeComponent();
            DataContext = this;
            ((Storyboard)grdWait.Resources["waitingAnimation"]).Begin(this, true);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            // Copying the handler first means a listener removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
