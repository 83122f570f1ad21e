using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Ralsanix.Common.Infrastructure {
  /// <summary>
  ///   Interaktionslogik für RalsanixMessageBox.xaml
  /// </summary>
  public partial class RalsanixMessageBox : Window {
    /// <summary>
    /// Holds the one open dialog; each display replaces it, so the class serves a single modal box
    /// at a time.
    /// </summary>
    private static RalsanixMessageBox mMessageBox;

    private RalsanixMessageBox() {
      InitializeComponent();
      DataContext = this;
    }

    /// <summary>
    /// Shared across all calls and reset before each display, so a box closed without a button
    /// returns Cancel where the box offers Cancel, else No.
    /// </summary>
    private static MessageBoxResult mResult = MessageBoxResult.No;

    /// <summary>
    ///   Button_s the click.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
    private void Button_Click(object sender, RoutedEventArgs e) {
      // Stays None only if the sender is none of the known buttons.
      var result = MessageBoxResult.None;
      if (sender == btnOk) {
        result = MessageBoxResult.OK;
      } else if (sender == btnYes) {
        result = MessageBoxResult.Yes;
      } else if (sender == btnNo) {
        result = MessageBoxResult.No;
      } else if (sender == btnAccept) {
        // Accept and Deny map onto Yes and No, so callers of the warning layout test for the same
        // results as a YesNo box.
        result = MessageBoxResult.Yes;
      } else if (sender == btnDeny) {
        result = MessageBoxResult.No;
      } else if (sender == btnCancel) {
        result = MessageBoxResult.Cancel;
      }

      // HandleMessageBox closes the static instance itself and returns false; Close here runs only
      // when no instance is tracked.
      if (HandleMessageBox(result)) {
        Close();
      }
    }

    /// <summary>
    ///   Shows the specified caption.
    /// </summary>
    /// <param name="caption">The caption.</param>
    /// <param name="text">The text.</param>
    /// <param name="button">The button.</param>
    /// <param name="image">The image.</param>
    /// <param name="wnd">The WND.</param>
    /// <param name="warning">if set to <c>true</c> [warning].</param>
    /// <returns></returns>
    public static MessageBoxResult Show(string caption, string text, MessageBoxButton button, MessageBoxImage image, Window wnd = null, bool warning = false) {
      // ShowDialog blocks until the box is closed, so mResult already holds this call's answer
      // when it is read.
      DisplayMessageBox(caption, text, button, image, warning, false, wnd);
      return mResult;
    }

    /// <summary>
    ///   Shows the specified caption.
    /// </summary>
    /// <param name="caption">The caption.</param>
    /// <param name="text">The text.</param>
    /// <param name="button">The button.</param>
    /// <param name="image">The image.</param>
    /// <param name="wnd">The WND.</param>
    /// <param name="rememberResult">
    ///   if set to <c>true</c> [remember result].
    /// </param>
    /// <param name="warning">if set to <c>true</c> [warning].</param>
    /// <param name="remember">if set to <c>true</c> [remember].</param>
    /// <returns></returns>
    public static MessageBoxResult Show(string caption, string text, MessageBoxButton button, MessageBoxImage image, Window wnd,
      out bool rememberResult, bool warning = false, bool remember = false) {
      // The checkbox is shown only when remember is true; otherwise rememberResult reports its
      // unchecked state.
      DisplayMessageBox(caption, text, button, image, warning, remember, wnd);
      rememberResult = mRememberChoiceResult;
      return mResult;
    }

    /// <summary>
    /// Static, so it carries the last dialog's checkbox state into the next call until a button
    /// overwrites it.
    /// </summary>
    private static bool mRememberChoiceResult = false;

    /// <summary>
    ///   Displays the message box.
    /// </summary>
    /// <param name="caption">The caption.</param>
    /// <param name="text">The text.</param>
    /// <param name="button">The button.</param>
    /// <param name="image">The image.</param>
    /// <param name="warning">if set to <c>true</c> [warning].</param>
    /// <param name="remember">if set to <c>true</c> [remember].</param>
    /// <param name="wnd">The WND.</param>
    private static void DisplayMessageBox(string caption, string text, MessageBoxButton button, MessageBoxImage image,
      bool warning, bool remember, Window wnd = null) {
      mResult = (button == MessageBoxButton.YesNoCancel || button == MessageBoxButton.OKCancel) ? MessageBoxResult.Cancel : MessageBoxResult.No;
          // A fresh window is built each time; with no owner given it is centred on the
          // application's main window.
          mMessageBox = new RalsanixMessageBox {
              Owner = wnd ?? Application.Current.MainWindow,
              txtMsg = {Text = text},
              MessageTitle = {Text = caption}
          };
      // Buttons and image must be set before ShowDialog, which blocks until the dialog closes.
      SetVisibilityOfButtons(button, warning, remember);
      SetImageOfMessageBox(image);
      mMessageBox.ShowDialog();
    }

    /// <summary>
    ///   Handles the message box.
    /// </summary>
    /// <param name="result">The result.</param>
    /// <returns></returns>
    private static bool HandleMessageBox(MessageBoxResult result) {
      // Stored before closing so Show can read it once ShowDialog returns.
      mResult = result;
      if (mMessageBox == null) {
        return true;
      }
      // IsChecked is a nullable bool; the cast assumes the checkbox is never in the indeterminate
      // state.
      mRememberChoiceResult = (bool) mMessageBox.checkBoxRemember.IsChecked;
      mMessageBox.Close();
      // Cleared so a second call for the same window sees no instance and closes through
      // Button_Click instead.
      mMessageBox = null;
      return false;
    }

    /// <summary>
    ///   Sets the visibility of buttons.
    /// </summary>
    /// <param name="button">The button.</param>
    /// <param name="warning">if set to <c>true</c> [warning].</param>
    /// <param name="remember">if set to <c>true</c> [remember].</param>
    private static void SetVisibilityOfButtons(MessageBoxButton button, bool warning, bool remember = false) {
      // Hidden rather than Collapsed keeps the space of hidden buttons, so the visible ones stay
      // in their positions.
      switch (button) {
        case MessageBoxButton.OK:
          mMessageBox.btnCancel.Visibility = Visibility.Hidden;
          mMessageBox.btnNo.Visibility = Visibility.Hidden;
          mMessageBox.btnYes.Visibility = Visibility.Hidden;
          mMessageBox.btnAccept.Visibility = Visibility.Hidden;
          mMessageBox.btnDeny.Visibility = Visibility.Hidden;
          mMessageBox.btnOk.Focus();
          break;
        case MessageBoxButton.OKCancel:
          mMessageBox.btnNo.Visibility = Visibility.Hidden;
          mMessageBox.btnYes.Visibility = Visibility.Hidden;
          mMessageBox.btnAccept.Visibility = Visibility.Hidden;
          mMessageBox.btnDeny.Visibility = Visibility.Hidden;
          mMessageBox.btnCancel.Focus();
          break;
        case MessageBoxButton.YesNo:
          // In warning mode the YesNo choice is offered as Accept and Deny instead of Yes and No.
          if (warning) {
            mMessageBox.btnNo.Visibility = Visibility.Hidden;
            mMessageBox.btnYes.Visibility = Visibility.Hidden;
            mMessageBox.btnOk.Visibility = Visibility.Hidden;
            mMessageBox.btnCancel.Visibility = Visibility.Hidden;
            mMessageBox.btnAccept.Focus();
          } else {
            mMessageBox.btnOk.Visibility = Visibility.Hidden;
            mMessageBox.btnCancel.Visibility = Visibility.Hidden;
            mMessageBox.btnAccept.Visibility = Visibility.Hidden;
            mMessageBox.btnDeny.Visibility = Visibility.Hidden;
            // The default focus goes to the non-committing button, so pressing Enter does not
            // confirm by accident.
            mMessageBox.btnNo.Focus();
          }
          break;
        // Cancel is left visible together with Yes and No.
        case MessageBoxButton.YesNoCancel:
          mMessageBox.btnAccept.Visibility = Visibility.Hidden;
          mMessageBox.btnDeny.Visibility = Visibility.Hidden;
          mMessageBox.btnOk.Visibility = Visibility.Hidden;
          mMessageBox.btnCancel.Focus();
          break;
      }
      if (!remember) {
        mMessageBox.checkBoxRemember.Visibility = Visibility.Hidden;
      }
    }

    /// <summary>
    ///   Sets the image of message box.
    /// </summary>
    /// <param name="image">The image.</param>
    private static void SetImageOfMessageBox(MessageBoxImage image) {
      switch (image) {
        case MessageBoxImage.Warning:
          mMessageBox.SetImage("Warning.png");
          break;
        case MessageBoxImage.Question:
          mMessageBox.SetImage("Question.png");
          break;
        case MessageBoxImage.Information:
        case MessageBoxImage.Success:
          mMessageBox.SetImage("Information.png");
          break;
        case MessageBoxImage.Error:
          mMessageBox.SetImage("Error.png");
          break;
        default:
        // Any other image value, including None, hides the icon instead of loading a file.
        mMessageBox.img.Visibility = Visibility.Hidden;
          break;
      }
    }

    /// <summary>
    ///   Sets the image.
    /// </summary>
    /// <param name="imageName">Name of the image.</param>
    private void SetImage(string imageName) {
      // The path is relative to the application, so the image files must exist under its Images
      // folder.
      var uri = new Uri(string.Format("/Images/{0}", imageName), UriKind.RelativeOrAbsolute);
      img.Source = new BitmapImage(uri);
    }
  }
}
