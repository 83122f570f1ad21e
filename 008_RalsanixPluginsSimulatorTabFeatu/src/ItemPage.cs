using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Newtonsoft.Json;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Base of the plain editor pages: the controls edit Data, a copy of the stored item, and
    /// SaveData writes the copy back into the item.
    /// </summary>
    public class ItemPage : Page
    {
        protected readonly ResourceManager mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", Assembly.GetExecutingAssembly());
        protected object mItem;
        private string mSavedKey;
        private string mName;

        public object Data { get; private set; }

        /// <summary>
        /// Rebuilt from the simulation variables on every read, so the list always reflects the
        /// current variables.
        /// </summary>
        public static System.Collections.Generic.List<string> VariableNames => SimuGeneralMethods.SimuVariables.Select(v => v.Source).ToList();

        protected void Load(object item, object copy, string name, string savedKey)
        {
            mItem = item;
            Data = copy;
            mName = name;
            mSavedKey = savedKey;
            DataContext = this;
        }

        private static string Json(object value) => JsonConvert.SerializeObject(value, GeneralMethods.JsonSerializerSettings);

        /// <summary>
        /// Walks the whole logical tree, so a binding error in any nested control counts.
        /// </summary>
        private static bool HasErrors(DependencyObject element) =>
            Validation.GetHasError(element) || LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>().Any(HasErrors);

        /// <summary>
        /// A control still in error counts as a change even when the JSON of item and copy matches.
        /// </summary>
        public bool HasUnsavedChanges() => HasErrors(this) || Json(mItem) != Json(Data);

        public bool ValidateData(out string message)
        {
            // An empty message means valid; the name is quoted, e.g. 'Heartbeat'.
            message = HasErrors(this) ? string.Format(mResourceManager.GetString("ERROR_VALIDATION_FAILED"), $"'{mName}'") : string.Empty;
            return message.Length == 0;
        }

        public virtual bool SaveData()
        {
            // Nothing is written back while any control has a validation error.
            if (!ValidateData(out _))
            {
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), string.Format(mResourceManager.GetString("ERRMSG_UNABLE_SAVE_PAGE"), $"'{mName}'"),
                    MessageBoxButton.OK, MessageBoxImage.Information, Application.Current.MainWindow, false);
                return false;
            }

            // Keeps the shared type handling but replaces collections instead of appending to
            // them, so entries removed in the copy don't survive in the item.
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = GeneralMethods.JsonSerializerSettings.TypeNameHandling,
                SerializationBinder = GeneralMethods.JsonSerializerSettings.SerializationBinder,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };
            // Writes into the existing item object, so every holder of that reference sees the
            // saved values.
            JsonConvert.PopulateObject(Json(Data), mItem, settings);
            return true;
        }

        protected void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (SaveData())
            {
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString(mSavedKey),
                    MessageBoxButton.OK, MessageBoxImage.Information, Application.Current.MainWindow, false);
            }
        }
    }

    /// <summary>
    /// Shows a ByteBit start position as its "byte.bit" text.
    /// </summary>
    public class ByteBitConverter : IValueConverter
    {
        /// <summary>
        /// Anything that is no ByteBit shows as null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (value as ByteBit)?.StringValue;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return new ByteBit(value as string);
            }
            catch (Exception)
            {
                // Text that is no "byte.bit" becomes a validation error of the cell.
                return DependencyProperty.UnsetValue;
            }
        }
    }
}
