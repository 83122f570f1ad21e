/*
 * A WPF dialog that asks one question and collects either a secret (through one of two password
 * boxes) or plain text, binding to its own Question and Answer properties. DesignUI must run after
 * Question is set: it compares Question with resource strings and decides which input control is
 * visible, and the OK button and Return key read the answer from that visible control. The dialog
 * closes with a true result only when Answer is non-empty and no element in mainGrid has a binding
 * validation error. Numeric input can be filtered to digits, control characters and Separator.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using System.Resources;
using System.Reflection;

namespace Ralsanix.Common.Infrastructure
{
    /// <summary>
    /// Interaction logic for InputDialog.xaml
    /// </summary>
    public partial class InputDialog : Window, INotifyPropertyChanged
    {
        #region mMember Declaration
        private string mQuestion = string.Empty;
        private string mAnswer = string.Empty;
        /// <summary>
        /// Extra character accepted by the numeric input filter alongside digits and control
        /// characters.
        /// </summary>
        public char Separator { get; set; }
        #endregion mMember Declaration
        #region mProperties
        public string Question
        {
            get
            {
                return mQuestion;
            }
            set
            {
                // A null or unchanged value is ignored, so no PropertyChanged event is raised for
                // it.
                if (value == null || value.Equals(mQuestion))
                {
                    return;
                }
                mQuestion = value;
                this.NotifyPropertyChange("Question");
            }
        }
        public string Answer
        {
            get
            {
                return mAnswer;
            }
            set
            {
                // Assigning null leaves the previous answer in place rather than clearing it.
                if (value == null || value.Equals(mAnswer))
                {
                    return;
                }
                mAnswer = value;
                this.NotifyPropertyChange("Answer");
            }
        }
        #endregion mProperties
        #region Constructor
        public InputDialog()
        {
            InitializeComponent();
            // XAML bindings resolve against this dialog's own properties, such as Question and
            // Answer.
            this.DataContext = this;
        }
        #endregion Constructor
        #region Event Handlers
        private void BtnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            // The text box's binding already holds a plain-text answer.
            if (txtText.Visibility != Visibility.Visible)
            {
                // Password boxes have no bindable text, so the answer is copied from whichever one
                // DesignUI made visible: txtPassword for a password, otherwise txtAnswer.
                Answer = txtPassword.Visibility == Visibility.Visible ? txtPassword.Password : txtAnswer.Password;
            }
            if (string.IsNullOrEmpty(this.Answer))
            {
                // An empty answer leaves the dialog open.
                e.Handled = false;
                return;
            }
            //Validate all the bindings on the window
            if (!this.HasValidationError(this.mainGrid))
            {
                // Setting DialogResult closes a dialog opened with ShowDialog and makes that call
                // return true.
                this.DialogResult = true;
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Runs on key input in a password box and copies its current Password into Answer on every
        /// key.
        /// </summary>
        private void TxtAnswer_PasswordChanged(object sender, KeyEventArgs e)
        {
            if (sender is PasswordBox box)
            {
                Answer = box.Password;
            }
            if (e.Key == Key.Return)
            {
                // Return moves focus to OK even when the answer is empty, so the dialog stays open
                // in that case.
                this.btnDialogOk.Focus();
            }

            if (e.Key == Key.Return && !string.IsNullOrEmpty(this.Answer))
            {
                //Validate all the bindings on the window
                if (!this.HasValidationError(this.mainGrid))
                {
                    this.DialogResult = true;
                }
            }
        }
        private void NumericTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !this.TextBoxTextAllowed(e.Text);
        }
        #endregion Event Handlers
        #region Methods
        /// <summary>
        /// Modify the UI based on the question
        /// </summary>
        public void DesignUI()
        {
            // Question must equal the LBL_PASSWORD or LBL_PIN text for the current UI culture to
            // ask for a secret; any other question asks for plain text, so set Question before
            // calling this.
            ResourceManager res_man = new ResourceManager("Ralsanix.Common.Resources.CommonResources", Assembly.GetExecutingAssembly());
            // The password question shows txtPassword; the PIN question shows txtAnswer; anything
            // else shows the plain-text box with its text selected.
            if (this.Question.Equals(res_man.GetString("LBL_PASSWORD")))
            {
                this.txtPassword.Visibility = Visibility.Visible;
                this.txtAnswer.Visibility = Visibility.Collapsed;
                this.txtPassword.Focus();
            }
            else if (this.Question.Equals(res_man.GetString("LBL_PIN")))
            {
                this.txtPassword.Visibility = Visibility.Collapsed;
                this.txtAnswer.Visibility = Visibility.Visible;
                this.txtAnswer.Focus();
            }
            else
            {
                this.txtPassword.Visibility = Visibility.Collapsed;
                this.txtAnswer.Visibility = Visibility.Collapsed;
                this.txtText.Visibility = Visibility.Visible;
                this.txtText.SelectAll();
                this.txtText.Focus();
            }
        }
        private bool TextBoxTextAllowed(string inputText)
        {
            // Every character must pass, so pasting "12" is accepted but "1a" is rejected; an
            // empty string passes because it has no characters to test.
            return Array.TrueForAll<Char>(inputText.ToCharArray(),
               delegate (Char c) { return Char.IsDigit(c) || Char.IsControl(c) || c == this.Separator; });
        }
        /// <summary>
        /// True when the element or any element below it has a binding validation error.
        /// </summary>
        private bool HasValidationError(DependencyObject node)
        {
            // Depth-first walk of the visual tree that returns on the first element reporting an
            // error.
            if (Validation.GetHasError(node))
            {
                return true;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
            {
                if (this.HasValidationError(VisualTreeHelper.GetChild(node, i)))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion Methods
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChange(string propertyName)
        {
            // Raises the event only when a handler is attached, which the bindings set up through
            // DataContext.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged Members
    }
}
