/*
 * A progress window whose bar, percentage label, message and cancel button are bound to its own
 * properties. Setting ProgressValue also rewrites PercentageText, so callers only set the number.
 * The cancel button sets GeneralMethods.CancelProcessFlag, a shared static flag, and the mouse
 * handlers switch the cursor between arrow and busy depending on that flag and on the progress
 * value.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Ralsanix.Common.Infrastructure
{
    public partial class ProgressData : Window, INotifyPropertyChanged
    {
        #region mMembers
        private double mProgressValue;
        private string mPercentageText;
        private string mMessage;
        private bool mCancelButtonVisibility;
        #endregion

        #region mProperties
        public double ProgressValue
        {
            get { return mProgressValue; }
            set
            {
                mProgressValue = value;
                // The "0" format rounds to a whole number, so 42.6 shows as "43%".
                PercentageText = value.ToString("0") + "%";
                NotifyPropertyChanged("ProgressValue");
            }
        }
        public string PercentageText
        {
            get { return mPercentageText; }
            set
            {
                mPercentageText = value;
                NotifyPropertyChanged("PercentageText");
            }
        }
        public string Message
        {
            get { return mMessage; }
            set
            {
                mMessage = value;
                NotifyPropertyChanged("Message");
            }
        }
        public bool CancelButtonVisibility
        {
            get { return mCancelButtonVisibility; }
            set
            {
                mCancelButtonVisibility = value;
                NotifyPropertyChanged("CancelButtonVisibility");
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="cancelEnabled"></param>
        public ProgressData(bool cancelEnabled)
        {
            InitializeComponent();
            DataContext = this;
        
            // Set after DataContext so the binding receives the change notification.
            CancelButtonVisibility = cancelEnabled;
        }
        #endregion

        #region Event Handles
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {            
            // The window only raises the shared flag; it neither closes itself nor clears the
            // flag.
            GeneralMethods.CancelProcessFlag = true;
            // Shows the arrow at once so the cursor does not stay busy after a cancel request.
            GeneralMethods.CursorAnimation(CursorState.Arrow);
        }

        private void CancelBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            GeneralMethods.CursorAnimation(CursorState.Arrow);
        }

        private void CancelBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            // The busy cursor returns only while work is unfinished and not cancelled; the
            // comparison is exact, so 99.9 still counts as unfinished.
            if (ProgressValue != 100d && !GeneralMethods.CancelProcessFlag)
                GeneralMethods.CursorAnimation(CursorState.Busy);
            else
                GeneralMethods.CursorAnimation(CursorState.Arrow);
        }
        #endregion

        #region Methods
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // Skipped when nothing is bound yet, for example during InitializeComponent.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
