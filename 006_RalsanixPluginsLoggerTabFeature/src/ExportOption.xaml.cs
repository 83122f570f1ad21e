using Ralsanix.Common.Infrastructure;
using Ralsanix.Plugins.LoggerTabFeature.Resources;
using System.Windows;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.LoggerTabFeature
{
    /// <summary>
    /// Asks which log categories go into the CSV export; a category not enabled cannot be chosen.
    /// </summary>
    public partial class ExportOption : Window
    {
        public ExportOption(LogCategory current, bool errorEnabled, bool relayEnabled, bool developerEnabled)
        {
            InitializeComponent();
            chkError.IsEnabled = errorEnabled;
            chkRelay.IsEnabled = relayEnabled;
            chkDeveloper.IsEnabled = developerEnabled;
            // The category on screen is offered checked.
            chkGeneral.IsChecked = current == LogCategory.Electrical;
            chkError.IsChecked = errorEnabled && current == LogCategory.Error;
            chkRelay.IsChecked = relayEnabled && current == LogCategory.Relay;
            chkDeveloper.IsChecked = developerEnabled && current == LogCategory.Developer;
        }

        public bool IsGeneral => chkGeneral.IsChecked == true;
        public bool IsError => chkError.IsChecked == true;
        public bool IsRelay => chkRelay.IsChecked == true;
        public bool IsDeveloper => chkDeveloper.IsChecked == true;

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (!IsGeneral && !IsError && !IsRelay && !IsDeveloper)
            {
                RalsanixMessageBox.Show(LoggerResource.MSG_HEADER, LoggerResource.WARN_EXPORT_LOG, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            DialogResult = true;
        }
    }
}
