/*
 * Edits the identification fields of one NetworkIdentification model and writes them back only
 * after validation passes. The constructor copies the model into change-notifying properties that
 * the XAML binds to through DataContext. SaveData and HasUnsavedChanges both first walk the
 * bindings under mainGrid and run each binding's validation rules. SaveData then copies the page
 * values back into the model. HasUnsavedChanges compares SHA-256 hashes of the model's JSON before
 * and after overlaying the page values.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource.EthernetIP;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MessageBox = Ralsanix.Common.Infrastructure.RalsanixMessageBox;
using EnumMsgImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public partial class NetworkIdentificationPage : INotifyPropertyChanged
    {
        #region Public Properties

        private string mSerialNumber;
        /// <summary>
        /// Each setter returns early when the value is equal, so PropertyChanged is raised only on
        /// a real change. For strings, == compares contents.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return mSerialNumber;
            }
            set
            {
                if (value == mSerialNumber) return;

                mSerialNumber = value;

                NotifyPropertyChange("SerialNumber");
            }
        }

        private string mVendorID;
        public string VendorID
        {
            get
            {
                return mVendorID;
            }
            set
            {
                if (value == mVendorID) return;

                mVendorID = value;

                NotifyPropertyChange("VendorID");
            }
        }

        private string mDeviceType;
        public string DeviceType
        {
            get
            {
                return mDeviceType;
            }
            set
            {
                if (value == mDeviceType) return;

                mDeviceType = value;

                NotifyPropertyChange("DeviceType");
            }
        }

        private List<string> mProductOptions;
        public List<string> ProductOptions
        {
            get
            {
                return mProductOptions;
            }
            set
            {
                // For a List, == compares references, so assigning a new list with the same items
                // still raises PropertyChanged.
                if (value == mProductOptions) return;

                mProductOptions = value;

                NotifyPropertyChange("ProductOptions");
            }
        }

        private string mProductName;
        public string ProductName
        {
            get
            {
                return mProductName;
            }
            set
            {
                if (value == mProductName) return;

                mProductName = value;

                NotifyPropertyChange("ProductName");
            }
        }

        private string mProductCode;
        public string ProductCode
        {
            get
            {
                return mProductCode;
            }
            set
            {
                if (value == mProductCode) return;

                mProductCode = value;

                NotifyPropertyChange("ProductCode");
            }
        }

        /// <summary>
        /// Being a ushort, the revision is limited to 0..65535. FileVersion and FileRevision are
        /// bytes, limited to 0..255.
        /// </summary>
        private ushort mApplicationRevision;
        public ushort ApplicationRevision
        {
            get
            {
                return mApplicationRevision;
            }
            set
            {
                if (value == mApplicationRevision) return;

                mApplicationRevision = value;

                NotifyPropertyChange("ApplicationRevision");
            }
        }

        private byte mFileVersion;
        public byte FileVersion
        {
            get
            {
                return mFileVersion;
            }
            set
            {
                if (value == mFileVersion) return;

                mFileVersion = value;

                NotifyPropertyChange("FileVersion");
            }
        }

        private byte mFileRevision;
        public byte FileRevision
        {
            get
            {
                return mFileRevision;
            }
            set
            {
                if (value == mFileRevision) return;

                mFileRevision = value;

                NotifyPropertyChange("FileRevision");
            }
        }

        private string mCreatedBy;
        public string CreatedBy
        {
            get
            {
                return mCreatedBy;
            }
            set
            {
                if (value == mCreatedBy) return;

                mCreatedBy = value;

                NotifyPropertyChange("CreatedBy");
            }
        }

        private string mModifiedBy;
        public string ModifiedBy
        {
            get
            {
                return mModifiedBy;
            }
            set
            {
                if (value == mModifiedBy) return;

                mModifiedBy = value;

                NotifyPropertyChange("ModifiedBy");
            }
        }

        private string mAdditionalInfo;
        public string AdditionalInfo
        {
            get
            {
                return mAdditionalInfo;
            }
            set
            {
                if (value == mAdditionalInfo) return;

                mAdditionalInfo = value;

                NotifyPropertyChange("AdditionalInfo");
            }
        }

        #endregion

        #region Private Variables

        /// <summary>
        /// Looks up localized texts by key. A missing key yields null.
        /// </summary>
        readonly ResourceManager mResourceManager;
        /// <summary>
        /// Owner of this page. It is used to redisplay the page on reset and to reach the plugin
        /// for error logging.
        /// </summary>
        readonly EthernetIPConfig mEthernetIPConfig;
        /// <summary>
        /// The model being edited. It is changed only by SaveData, after validation succeeds.
        /// </summary>
        NetworkIdentification mNetworkIdentification;
        /// <summary>
        /// Replaced with a new list on every Validate call. It holds each distinct error message
        /// once.
        /// </summary>
        List<string> lstErrorMessages;

        #endregion

        #region Constructor

        /// <summary>
        /// The order matters. The resource manager must exist before FillProductOptions reads
        /// strings from it. DataContext is set before FillData, so the values FillData assigns
        /// reach the bound controls through PropertyChanged.
        /// </summary>
        public NetworkIdentificationPage(EthernetIPConfig ethernetIPConfig, NetworkIdentification networkIdentification)
        {
            InitializeComponent();

            DataContext = this;

            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", Assembly.GetExecutingAssembly());

            mEthernetIPConfig = ethernetIPConfig;
            mNetworkIdentification = networkIdentification;

            FillProductOptions();

            FillData();
        }

        #endregion

        #region Event Handler

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
        }

        /// <summary>
        /// Passes the unchanged model back to ShowPage and copies nothing. Edits not yet saved are
        /// never written to the model.
        /// </summary>
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            mEthernetIPConfig.ShowPage(mNetworkIdentification);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each assignment goes through the property setter, so bound controls refresh.
        /// ProductOptions is not part of the model and is filled separately.
        /// </summary>
        private void FillData()
        {
            //Load Network Identification properties
            SerialNumber = mNetworkIdentification.SerialNumber;
            VendorID = mNetworkIdentification.VendorID;
            DeviceType = mNetworkIdentification.DeviceType;
            ProductName = mNetworkIdentification.ProductName;
            ProductCode = mNetworkIdentification.ProductCode;
            ApplicationRevision = mNetworkIdentification.ApplicationRevision;
            FileVersion = mNetworkIdentification.FileVersion;
            FileRevision = mNetworkIdentification.FileRevision;
            CreatedBy = mNetworkIdentification.CreatedBy;
            ModifiedBy = mNetworkIdentification.ModifiedBy;
            AdditionalInfo = mNetworkIdentification.AdditionalInfo;
        }

        private void FillProductOptions()
        {
            // The combo choices come only from the two resource keys. If a key is missing, the
            // list holds a null entry in its place.
            ProductOptions = new List<string>()
            {
                mResourceManager.GetString("DEVICE_CBMCU"),
                mResourceManager.GetString("DEVICE_XBMCU"),
            };
        }

        /// <summary>
        /// Returns true with an empty message list when parent is not visible. Otherwise it runs
        /// every rule of every binding found on visible, enabled elements. Each element is checked
        /// against its own Visibility only, so a visible control inside a collapsed container is
        /// still validated.
        /// </summary>
        private bool Validate(UIElement parent)
        {
            bool isValid = true;

            lstErrorMessages = new List<string>();

            if (parent.Visibility == Visibility.Visible)
            {
                FindBindingsRecursively(parent,
                (FrameworkElement element, Binding binding, DependencyProperty dp) =>
                {
                    foreach (var rule in binding.ValidationRules)
                    {
                        if (element.Visibility == Visibility.Visible && element.IsEnabled)
                        {
                            // The rule receives the target property's current value as the control
                            // holds it, such as the raw text of a TextBox.
                            var result = rule.Validate(element.GetValue(dp), CultureInfo.CurrentUICulture);

                            if (!result.IsValid)
                            {
                                // The flag only ever goes from true to false. The loop keeps
                                // running, so every failing field is marked, not just the first.
                                if (isValid) isValid = false;

                                var bindingExpression = element.GetBindingExpression(dp);
                                var validationError = new ValidationError(
                                            rule, bindingExpression, result.ErrorContent, null);

                                // Marking the binding invalid makes WPF show its error state on
                                // the control, just as a failed update from the control would.
                                Validation.MarkInvalid(bindingExpression, validationError);

                                if (result.ErrorContent != null)
                                {
                                    string message = result.ErrorContent.ToString();
                                    // Two fields failing with the same message add it once. For
                                    // example, two empty required fields that share one message
                                    // give a single entry.
                                    if (!lstErrorMessages.Contains(message))
                                    {
                                        lstErrorMessages.Add(message);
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
        /// Called once per bound dependency property that FindBindingsRecursively finds on a
        /// FrameworkElement.
        /// </summary>
        private delegate void FoundBindingCallbackDelegate(FrameworkElement element, Binding binding, DependencyProperty dp);

        private void FindBindingsRecursively(DependencyObject element, FoundBindingCallbackDelegate callbackDelegate)
        {
            // Reflects the public static members of the element's runtime type, inherited ones
            // included, to find its XxxProperty identifiers. Attached properties declared on other
            // types are not members of this type, so they are not found here.
            foreach (MemberInfo memberInfo in element.GetType().GetMembers(BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public))
            {
                DependencyProperty dp = null;

                if (memberInfo.MemberType == MemberTypes.Field)
                {
                    var fieldInfo = (FieldInfo)memberInfo;

                    if (typeof(DependencyProperty).IsAssignableFrom(fieldInfo.FieldType))
                    {
                        // The field is static, so the instance argument passed to GetValue does
                        // not change the result.
                        dp = (DependencyProperty)fieldInfo.GetValue(element);
                    }
                }

                if (memberInfo.MemberType == MemberTypes.Property)
                {
                    var propertyInfo = (PropertyInfo)memberInfo;

                    if (typeof(DependencyProperty).IsAssignableFrom(propertyInfo.PropertyType))
                    {
                        dp = (DependencyProperty)propertyInfo.GetValue(element, null);
                    }
                }

                if (dp != null)
                {
                    // GetBinding returns a plain Binding only. Properties bound with MultiBinding
                    // or PriorityBinding yield null and are skipped.
                    Binding binding = BindingOperations.GetBinding(element, dp);

                    if (binding != null)
                    {
                        // Bindings on a FrameworkContentElement are found, but they are not passed
                        // to the callback. Its children are still visited below.
                        if (element is FrameworkElement frameworkElement)
                        {
                            callbackDelegate(frameworkElement, binding, dp);
                        }
                    }
                }
            }

            // The walk follows the logical tree, so elements created only inside control templates
            // are not visited.
            if (element is FrameworkElement || element is FrameworkContentElement)
            {
                foreach (object obj in LogicalTreeHelper.GetChildren(element))
                {
                    var dependencyObject = obj as DependencyObject;

                    if (dependencyObject != null)
                    {
                        FindBindingsRecursively(dependencyObject, callbackDelegate);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false and leaves the model untouched when validation fails. The message shown
        /// names the model in quotes. On success it copies all eleven fields and shows a success
        /// message.
        /// </summary>
        public bool SaveData()
        {
            try
            {
                if (!Validate(mainGrid))
                {
                    // The shown message names the page and gives no detail; the collected
                    // validation messages are not displayed here.
                    MessageBox.Show(
                    mResourceManager.GetString("MSG_HEADER"),
                    string.Format(mResourceManager.GetString("ERRMSG_UNABLE_SAVE_PAGE"), "'" + mNetworkIdentification.Name + "'"),
                    MessageBoxButton.OK,
                    EnumMsgImage.Information, Application.Current.MainWindow, false);

                    return false;
                }

                //Network Identification
                mNetworkIdentification.SerialNumber = SerialNumber;
                // Any exception during these assignments leaves the fields already assigned in
                // place, and the method returns false.
                mNetworkIdentification.VendorID = VendorID;
                mNetworkIdentification.DeviceType = DeviceType;
                mNetworkIdentification.ProductName = ProductName;
                mNetworkIdentification.ProductCode = ProductCode;
                mNetworkIdentification.ApplicationRevision = ApplicationRevision;
                mNetworkIdentification.FileVersion = FileVersion;
                mNetworkIdentification.FileRevision = FileRevision;
                mNetworkIdentification.CreatedBy = CreatedBy;
                mNetworkIdentification.ModifiedBy = ModifiedBy;
                mNetworkIdentification.AdditionalInfo = AdditionalInfo;

                MessageBox.Show(
                    mResourceManager.GetString("MSG_HEADER"),
                    mResourceManager.GetString("MSG_NETWORK_IDENTIFICATION_INFO_SAVED"),
                    MessageBoxButton.OK,
                    EnumMsgImage.Success, Application.Current.MainWindow, false);
            }
            catch (Exception exc)
            {
                // The failure is logged as two entries: first the localized message, then the
                // exception itself with empty text.
                mEthernetIPConfig.mSimulatorPlugin.Result(PluginLoader.EnumLogLevel.Error, mResourceManager.GetString("ERROR_UNABLE_SAVE_NETWORK_IDENTIFICATION"), null, true);
                mEthernetIPConfig.mSimulatorPlugin.Result(PluginLoader.EnumLogLevel.Error, string.Empty, exc, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Input that fails validation counts as unsaved, so the method returns true without
        /// comparing anything. This call also marks the failing controls invalid on screen.
        /// </summary>
        public bool HasUnsavedChanges()
        {
            if(!Validate(mainGrid)) return true;

            //Serialize old network identification values
            string oldNetworkIdentificationDataToPage = JsonConvert.SerializeObject(mNetworkIdentification, Formatting.Indented,
                GeneralMethods.JsonSerializerSettings);

            // Serialize changed network identification values
            NetworkIdentification newNetworkIdentificationDataToPage = mNetworkIdentification.Clone() as NetworkIdentification;

            //Network Identification
            newNetworkIdentificationDataToPage.SerialNumber = SerialNumber;
            newNetworkIdentificationDataToPage.VendorID = VendorID;
            newNetworkIdentificationDataToPage.DeviceType = DeviceType;
            newNetworkIdentificationDataToPage.ProductName = ProductName;
            newNetworkIdentificationDataToPage.ProductCode = ProductCode;
            newNetworkIdentificationDataToPage.ApplicationRevision = ApplicationRevision;
            newNetworkIdentificationDataToPage.FileVersion = FileVersion;
            newNetworkIdentificationDataToPage.FileRevision = FileRevision;
            newNetworkIdentificationDataToPage.CreatedBy = CreatedBy;
            newNetworkIdentificationDataToPage.ModifiedBy = ModifiedBy;
            newNetworkIdentificationDataToPage.AdditionalInfo = AdditionalInfo;

            string newNetworkIdentificationDataToPageJsonString = JsonConvert.SerializeObject(newNetworkIdentificationDataToPage, Formatting.Indented,
                GeneralMethods.JsonSerializerSettings);

            // Both texts are serialized with the same settings and formatting, so equal data gives
            // identical hashes. For example, model SerialNumber "A1" and page value "A2" give
            // different JSON, different hashes, and a result of true.
            return !string.Equals(SimuGeneralMethods.ComputeSHA256Hash(oldNetworkIdentificationDataToPage),
                SimuGeneralMethods.ComputeSHA256Hash(newNetworkIdentificationDataToPageJsonString), StringComparison.Ordinal);
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name must match a property name exactly, or bound controls will not refresh. Every
        /// setter above passes its own name as a literal string.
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
