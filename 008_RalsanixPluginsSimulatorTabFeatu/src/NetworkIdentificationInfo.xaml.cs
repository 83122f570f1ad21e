/*
 * Lets the user edit a network identification record in a WPF page and save it back. The
 * constructor copies the record's fields into bindable properties, and the page binds to them
 * through DataContext = this. Each setter raises PropertyChanged only when the value really
 * changes. SaveData validates every visible, enabled bound control under mainGrid, writes the
 * edited values back to the record, and reports the outcome in a message box. HasUnsavedChanges
 * compares JSON hashes of the record and of a clone that carries the edited values, and BtnReset
 * hands the record back to its ProfinetConfig's ShowPage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource.Profinet;
using Ralsanix.PluginLoader;
using Newtonsoft.Json;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Interaction logic for NetworkIdentificationInfo.xaml
    /// </summary>
    public partial class NetworkIdentificationInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Looks up localized strings from the named resource base in this assembly; used for the
        /// product options, message box texts and log messages.
        /// </summary>
        private readonly ResourceManager mResourceManager;
        /// <summary>
        /// Owning configuration; its ShowPage is called on reset, and its mSimulatorPlugin receives
        /// error logs when saving fails.
        /// </summary>
        private readonly ProfinetConfig mProfinetConfig;
        /// <summary>
        /// The record being edited; it is read in FillData and written only by SaveData after
        /// validation passes, so edits stay in this control until then.
        /// </summary>
        private NetworkIdentification mNetworkIdentification;
        /// <summary>
        /// Rebuilt on every Validate call; it holds each distinct error text from that run once.
        /// </summary>
        private List<string> lstErrorMessages;

        #region Properties

        private string mVendorName;
        public string VendorName
        {
            get => mVendorName;
            set
            {
                // Returning early on an equal value means no PropertyChanged is raised, so bound
                // controls are not refreshed needlessly; every string property below follows this
                // pattern.
                if (value == mVendorName) { return; }
                mVendorName = value;
                NotifyPropertyChange(nameof(VendorName));
            }
        }

        private string mVendorID;
        public string VendorID
        {
            get => mVendorID;
            set
            {
                if (value == mVendorID) { return; }
                mVendorID = value;
                NotifyPropertyChange(nameof(VendorID));
            }
        }

        private string mDeviceID;
        public string DeviceID
        {
            get => mDeviceID;
            set
            {
                if (value == mDeviceID) { return; }
                mDeviceID = value;
                NotifyPropertyChange(nameof(DeviceID));
            }
        }

        private List<string> mProductOptions;
        public List<string> ProductOptions
        {
            get => mProductOptions;
            set
            {
                // Equals on two lists compares references, so assigning a new list with the same
                // items still raises PropertyChanged.
                if (Equals(value, mProductOptions)) { return; }
                mProductOptions = value;
                NotifyPropertyChange(nameof(ProductOptions));
            }
        }

        private string mProductName;
        public string ProductName
        {
            get => mProductName;
            set
            {
                if (value == mProductName) { return; }
                mProductName = value;
                NotifyPropertyChange(nameof(ProductName));
            }
        }

        private string mOrderCode;
        public string OrderCode
        {
            get => mOrderCode;
            set
            {
                if (value == mOrderCode) { return; }
                mOrderCode = value;
                NotifyPropertyChange(nameof(OrderCode));
            }
        }

        /// <summary>
        /// Being a ushort, the value is limited to 0 to 65535; FileVersion and FileRevision are
        /// bytes, limited to 0 to 255.
        /// </summary>
        private ushort mApplicationRevision;
        public ushort ApplicationRevision
        {
            get => mApplicationRevision;
            set
            {
                if (value == mApplicationRevision) { return; }
                mApplicationRevision = value;
                NotifyPropertyChange(nameof(ApplicationRevision));
            }
        }

        private byte mFileVersion;
        public byte FileVersion
        {
            get => mFileVersion;
            set
            {
                if (value == mFileVersion) { return; }
                mFileVersion = value;
                NotifyPropertyChange(nameof(FileVersion));
            }
        }

        private byte mFileRevision;
        public byte FileRevision
        {
            get => mFileRevision;
            set
            {
                if (value == mFileRevision) { return; }
                mFileRevision = value;
                NotifyPropertyChange(nameof(FileRevision));
            }
        }

        private string mCreatedBy;
        public string CreatedBy
        {
            get => mCreatedBy;
            set
            {
                if (value == mCreatedBy) { return; }
                mCreatedBy = value;
                NotifyPropertyChange(nameof(CreatedBy));
            }
        }

        private string mModifiedBy;
        public string ModifiedBy
        {
            get => mModifiedBy;
            set
            {
                if (value == mModifiedBy) { return; }
                mModifiedBy = value;
                NotifyPropertyChange(nameof(ModifiedBy));
            }
        }

        private string mAdditionalInfo;
        public string AdditionalInfo
        {
            get => mAdditionalInfo;
            set
            {
                if (value == mAdditionalInfo) { return; }
                mAdditionalInfo = value;
                NotifyPropertyChange(nameof(AdditionalInfo));
            }
        }

        #endregion Properties

        /// <summary>
        /// networkIdentification must not be null, because FillData dereferences it straight away.
        /// </summary>
        public NetworkIdentificationInfo(ProfinetConfig profinetConfig, NetworkIdentification networkIdentification)
        {
            // InitializeComponent must run first so mainGrid and the bound controls exist before
            // the data is loaded.
            InitializeComponent();

            DataContext = this;

            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", Assembly.GetExecutingAssembly());

            mProfinetConfig = profinetConfig;
            mNetworkIdentification = networkIdentification;

            // Must follow creation of mResourceManager, which it reads; FillData then pushes each
            // record value through the setters to the bound controls.
            FillProductOptions();
            FillData();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            // Edits live only in this control's properties until SaveData copies them, so the
            // record passed here still holds the last saved values.
            mProfinetConfig.ShowPage(mNetworkIdentification);
        }

        //----------------------------
        // Methods
        //----------------------------

        private void FillData()
        {
            VendorName = mNetworkIdentification.VendorName;
            VendorID = mNetworkIdentification.VendorID;
            DeviceID = mNetworkIdentification.DeviceID;
            ProductName = mNetworkIdentification.ProductName;
            OrderCode = mNetworkIdentification.OrderCode;
            ApplicationRevision = mNetworkIdentification.ApplicationRevision;
            FileVersion = mNetworkIdentification.FileVersion;
            FileRevision = mNetworkIdentification.FileRevision;
            CreatedBy = mNetworkIdentification.CreatedBy;
            ModifiedBy = mNetworkIdentification.ModifiedBy;
            AdditionalInfo = mNetworkIdentification.AdditionalInfo;
        }

        private void FillProductOptions()
        {
            // Two localized entries in this order; GetString yields null for a key missing from
            // the resources.
            ProductOptions = new List<string>
            {
                mResourceManager.GetString("DEVICE_CBMCU"),
                mResourceManager.GetString("DEVICE_XBMCU"),
            };
        }

        /// <summary>
        /// Returns false if any bound validation rule fails. Each failing element is marked through
        /// Validation.MarkInvalid so its error template shows. For example, two text boxes failing
        /// with the same message give isValid false and one entry in lstErrorMessages.
        /// </summary>
        private bool Validate(UIElement parent)
        {
            bool isValid = true;

            lstErrorMessages = new List<string>();

            // When the parent itself is not visible, nothing is checked and the method returns
            // true.
            if (parent.Visibility == Visibility.Visible)
            {
                FindBindingsRecursively(parent, (element, binding, dp) =>
                {
                    foreach (var rule in binding.ValidationRules)
                    {
                        // Only the element's own Visibility value is read here; the tree walk
                        // itself does not stop at hidden containers.
                        if (element.Visibility == Visibility.Visible && element.IsEnabled)
                        {
                            // Validate
                            var result = rule.Validate(element.GetValue(dp), CultureInfo.CurrentUICulture);
                            if (!result.IsValid)
                            {
                                if (isValid)
                                {
                                    // First invalid element
                                    isValid = false;
                                }

                                // Fake binding expression and call method to show validation error template
                                var expression = element.GetBindingExpression(dp);
                                // Building a ValidationError around the real binding expression
                                // lets MarkInvalid set Validation.HasError and show the error
                                // template, as a binding update would.
                                var validationError = new ValidationError(rule, expression, result.ErrorContent, null);
                                Validation.MarkInvalid(expression, validationError);

                                if (result.ErrorContent != null)
                                {
                                    var errorMessageValue = result.ErrorContent.ToString();
                                    // Keeps each message once, however many controls report it.
                                    if (!lstErrorMessages.Contains(errorMessageValue))
                                    {
                                        lstErrorMessages.Add(errorMessageValue);
                                    }
                                }
                            }
                        }
                    }
                });
            }

            return isValid;
        }

        /// <summary>
        /// Finds bindable properties by reflection: public static fields and properties of
        /// DependencyProperty type, including inherited ones such as TextBox.TextProperty. It calls
        /// the callback for each one that has a Binding on this element, then recurses into logical
        /// children.
        /// </summary>
        private void FindBindingsRecursively(DependencyObject element, FoundBindingCallbackDelegate callbackDelegate)
        {
            var members = element.GetType().GetMembers(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            foreach (var member in members)
            {
                DependencyProperty dp = null;

                if (member.MemberType == MemberTypes.Field)
                {
                    var fi = (FieldInfo)member;
                    if (typeof(DependencyProperty).IsAssignableFrom(fi.FieldType))
                    {
                        // The field is static, so the element passed as instance is ignored.
                        dp = (DependencyProperty)fi.GetValue(element);
                    }
                }
                else if (member.MemberType == MemberTypes.Property)
                {
                    var pi = (PropertyInfo)member;
                    if (typeof(DependencyProperty).IsAssignableFrom(pi.PropertyType))
                    {
                        dp = (DependencyProperty)pi.GetValue(element, null);
                    }
                }

                if (dp != null)
                {
                    // GetBinding returns only a plain Binding, so properties bound by MultiBinding
                    // or PriorityBinding are not reported.
                    var binding = BindingOperations.GetBinding(element, dp);
                    if (binding != null)
                    {
                        // FrameworkContentElements are still walked below, but their own bindings
                        // never reach the callback.
                        if (element is FrameworkElement frameworkElement)
                        {
                            callbackDelegate(frameworkElement, binding, dp);
                        }
                    }
                }
            }

            if (element is FrameworkElement || element is FrameworkContentElement)
            {
                foreach (var childElement in LogicalTreeHelper.GetChildren(element))
                {
                    // Logical children can be plain objects such as strings, which are skipped.
                    if (childElement is DependencyObject depChildElement)
                    {
                        FindBindingsRecursively(depChildElement, callbackDelegate);
                    }
                }
            }
        }

        private delegate void FoundBindingCallbackDelegate(FrameworkElement element, Binding binding, DependencyProperty dp);

        /// <summary>
        /// Returns false, leaving the record untouched, when validation fails. Otherwise it copies
        /// all eleven fields, confirms the save, and returns true. Any exception is logged and
        /// yields false; fields assigned before the throw stay assigned.
        /// </summary>
        public bool SaveData()
        {
            try
            {
                if (!Validate(mainGrid))
                {
                    // The record's Name, wrapped in single quotes, is substituted for the format's
                    // first placeholder.
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                                           string.Format(mResourceManager.GetString("ERRMSG_UNABLE_SAVE_PAGE"), $"'{mNetworkIdentification.Name}'"),
                                           MessageBoxButton.OK,
                                           MessageBoxImage.Warning,
                                           Application.Current.MainWindow);

                    return false;
                }

                mNetworkIdentification.VendorName = VendorName;
                mNetworkIdentification.VendorID = VendorID;
                mNetworkIdentification.DeviceID = DeviceID;
                mNetworkIdentification.ProductName = ProductName;
                mNetworkIdentification.OrderCode = OrderCode;
                mNetworkIdentification.ApplicationRevision = ApplicationRevision;
                mNetworkIdentification.FileVersion = FileVersion;
                mNetworkIdentification.FileRevision = FileRevision;
                mNetworkIdentification.CreatedBy = CreatedBy;
                mNetworkIdentification.ModifiedBy = ModifiedBy;
                mNetworkIdentification.AdditionalInfo = AdditionalInfo;

                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                                       mResourceManager.GetString("MSG_NETWORK_IDENTIFICATION_INFO_SAVED"),
                                       MessageBoxButton.OK,
                                       MessageBoxImage.Information,
                                       Application.Current.MainWindow);
            }
            catch (Exception ex)
            {
                // Logs the localized failure message first, then a second entry carrying the
                // exception with an empty message.
                mProfinetConfig.mSimulatorPlugin.Result(EnumLogLevel.ERROR, mResourceManager.GetString("ERROR_UNABLE_SAVE_NETWORK_IDENTIFICATION"), null, true);
                mProfinetConfig.mSimulatorPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Invalid input counts as unsaved. Because Validate runs here, calling this also marks
        /// invalid controls in the UI.
        /// </summary>
        public bool HasUnsavedChanges()
        {
            if (!Validate(mainGrid)) { return true; }

            // Serialized before any values are overlaid, so this JSON reflects the last saved
            // state.
            var json = JsonConvert.SerializeObject(mNetworkIdentification, Formatting.Indented, GeneralMethods.JsonSerializerSettings);
            // Relies on Clone returning a NetworkIdentification, so the record itself stays
            // unchanged while edits are overlaid.
            var clone = mNetworkIdentification.Clone() as NetworkIdentification;

            clone.VendorName = VendorName;
            clone.VendorID = VendorID;
            clone.DeviceID = DeviceID;
            clone.ProductName = ProductName;
            clone.OrderCode = OrderCode;
            clone.ApplicationRevision = ApplicationRevision;
            clone.FileVersion = FileVersion;
            clone.FileRevision = FileRevision;
            clone.CreatedBy = CreatedBy;
            clone.ModifiedBy = ModifiedBy;
            clone.AdditionalInfo = AdditionalInfo;

            // Both sides use the same settings and formatting, so only real field differences
            // change the text. For example, editing only VendorName changes one JSON line, so the
            // hashes differ and the result is true.
            var cloneJson = JsonConvert.SerializeObject(clone, Formatting.Indented, GeneralMethods.JsonSerializerSettings);

            // Hash strings are compared ordinally; equal hashes mean no pending edits.
            return !string.Equals(SimuGeneralMethods.ComputeSHA256Hash(json), SimuGeneralMethods.ComputeSHA256Hash(cloneJson), StringComparison.Ordinal);
        }

        //----------------------------
        // Events
        //----------------------------

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null-conditional call makes raising the event harmless when nothing has subscribed
        /// yet, as during construction.
        /// </summary>
        public void NotifyPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
