/*
 * Builds a page that hosts one sub-page per communication object of the given CANOpen feature
 * item, picking each sub-page's constructor by the object's type and exposing the results as the
 * bindable Services collection. Saving runs in two passes: every sub-page is validated first, and
 * the first failure is revealed and reported; only when all pass is each sub-page saved. The
 * unsaved-changes check treats an invalid sub-page as unsaved. The page's own validation walks the
 * logical tree under mainGrid by reflection and runs the binding validation rules of visible,
 * enabled elements.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource.CANOpen;
using System.Globalization;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public partial class CommServicesPage : Page, INotifyPropertyChanged, ICANOpenPage
    {

        #region Private Declarations
        private ResourceManager mResourceManager;
        private ICANOpenFeatureItem mCommServices;
        /// <summary>
        /// Distinct error texts gathered by Validate; the list is replaced with a new one on every
        /// call.
        /// </summary>
        private List<string> lstErrorMessages;
        private CANOpen mCANOpen;

        private delegate void FoundBindingCallbackDelegate(FrameworkElement element, Binding binding, DependencyProperty dp);
        /// <summary>
        /// Maps a concrete feature item type to a function that builds its page with the shared
        /// CANOpen instance; it is handed to CreatePageFor for each communication object.
        /// </summary>
        private Dictionary<Type, Func<ICANOpenFeatureItem, ICANOpenPage>> pageFactory;
        #endregion
        #region Properties
        public ObservableCollection<CommunicationService> Services
        {
            get { return mServices; }
            set
            {
                // Assigning the same instance raises no PropertyChanged.
                if (value == mServices) return;
                mServices = value;
                NotifyPropertyChange("Services");
            }
        }
        private ObservableCollection<CommunicationService> mServices = new ObservableCollection<CommunicationService>();

        #endregion
        #region Constructor
        public CommServicesPage(CANOpen canOpen, ICANOpenFeatureItem commServices)
        {
            InitializeComponent();

            // Makes XAML bindings on this page resolve against its own properties, such as
            // Services.
            DataContext = this;
            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", System.Reflection.Assembly.GetExecutingAssembly());
            mCANOpen = canOpen;
            mCommServices = commServices;

            pageFactory = new Dictionary<Type, Func<ICANOpenFeatureItem, ICANOpenPage>>()
            {
                { typeof(NMTStartupOptions), x => new NMTStartupPage(canOpen, x) },
                { typeof(SYNC), x => new SYNCPage(canOpen, x) },
                { typeof(Heartbeat), x => new HeartbeatPage(canOpen, x) },
                { typeof(Emergency), x => new EmergencyPage(canOpen, x) },
                { typeof(Timestamp), x => new TimestampPage(canOpen, x) },
            };
            // The cast requires commServices to be a CommunicationObjects; any other item type
            // throws InvalidCastException here.
            foreach (CommunicationObject cs in ((CommunicationObjects)commServices).Services)
                Services.Add(new CommunicationService()
                {
                    Title = cs.Name,
                    ContentPage = canOpen.CreatePageFor(pageFactory, cs)
                });
        }

        #endregion
        #region Event Handler

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
        }


        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            // Reset shows the page again through CANOpen, passing the same feature item this page
            // was built from.
            this.mCANOpen.ShowPage(this.mCommServices);
        }

        private void CheckBox_Visibility_Click(object sender, RoutedEventArgs e)
        {
            // Assumes the sender is a CheckBox whose IsChecked is not null; a null IsChecked makes
            // .Value throw.
            CheckBox header = sender as CheckBox;
            foreach (CommunicationService item in Services)
            {
                item.IsVisible = header.IsChecked.Value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true when no rule fails; a parent that is not Visible is skipped and counts as
        /// valid.
        /// </summary>
        private bool Validate(UIElement parent)
        {
            bool isValid = true;
            lstErrorMessages = new List<string>();

            if (parent.Visibility == Visibility.Visible)
            {
                FindBindingsRecursively(parent, (element, binding, dp) =>
                {
                    foreach (System.Windows.Controls.ValidationRule vr in binding.ValidationRules)
                    {
                        // Hidden or disabled elements are skipped, so their rules never fail
                        // validation.
                        if (((element as UIElement).Visibility == Visibility.Visible && (element as UIElement).IsEnabled))
                        {
                           
                            // Checks the value currently held by the target property, not the
                            // bound source value.
                            ValidationResult vResult = vr.Validate(element.GetValue(dp), CultureInfo.CurrentUICulture);
                            if (!vResult.IsValid)
                            {
                                if (isValid == true)
                                    isValid = false;

                                BindingExpression expression = element.GetBindingExpression(dp);
                                var error = new ValidationError(vr, expression, vResult.ErrorContent, null);
                                // Marking the binding invalid makes WPF show its error template on
                                // that element.
                                Validation.MarkInvalid(expression, error);

                                if (vResult.ErrorContent != null)
                                {
                                    string txt = vResult.ErrorContent.ToString();

                                    // Two fields failing with the same text add one entry, not
                                    // two.
                                    if (!lstErrorMessages.Contains(txt))
                                        lstErrorMessages.Add(txt);
                                }
                            }
                        }
                    }
                });//End - FindBindingsRecursively
            }//End -  If Visible

            return isValid;
        } // End - Validate

        /// <summary>
        /// Finds bound dependency properties by reflection: each public static field or property of
        /// DependencyProperty type, inherited ones included through FlattenHierarchy, is tested on
        /// this element, and then the method recurses into the logical children.
        /// </summary>
        private void FindBindingsRecursively(DependencyObject element, FoundBindingCallbackDelegate callbackDelegate)
        {
            BindingFlags flags = BindingFlags.Static | BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy;
            MemberInfo[] members = element.GetType().GetMembers(flags);

            foreach (MemberInfo member in members)
            {
                DependencyProperty dp = null;

                if (member.MemberType == MemberTypes.Field)
                {
                    FieldInfo field = (FieldInfo)member;
                    if (typeof(DependencyProperty).IsAssignableFrom(field.FieldType))
                    {
                        // The field is static, so the instance passed to GetValue is ignored.
                        dp = (DependencyProperty)field.GetValue(element);
                    }
                }
                else if (member.MemberType == MemberTypes.Property)
                {
                    PropertyInfo field = (PropertyInfo)member;
                    if (typeof(DependencyProperty).IsAssignableFrom(field.PropertyType))
                    {
                        dp = (DependencyProperty)field.GetValue(element, null);
                    }
                }

                if (dp != null)
                {
                    // GetBinding returns null when the property has no binding or holds a
                    // non-Binding such as a MultiBinding, so those properties are skipped.
                    Binding propBinding = BindingOperations.GetBinding(element, dp);
                    if (propBinding != null)
                    {
                        // Only FrameworkElements reach the callback; FrameworkContentElements are
                        // still searched for children below.
                        FrameworkElement el = element as FrameworkElement;
                        if (el != null)
                        {
                            callbackDelegate(el, propBinding, dp);
                        }
                    }
                }
            }
            // Walks the logical tree, so parts created only in the visual tree, such as control
            // templates, are not visited.
            if (element is System.Windows.FrameworkElement || element is System.Windows.FrameworkContentElement)
            {
                foreach (Object child in LogicalTreeHelper.GetChildren(element))
                {
                    DependencyObject depObjChild = child as DependencyObject;
                    if (depObjChild != null)
                    {
                        FindBindingsRecursively(depObjChild, callbackDelegate);
                    }
                }
            }
        }

        #endregion

        

        #region ICANOpenPage Member
        /// <summary>
        /// Validates all sub-pages before saving any, so a validation failure leaves every sub-page
        /// unsaved.
        /// </summary>
        public bool SaveData()
        {
            foreach (CommunicationService service in Services)
            {
                string message;
                if (service.ContentPage.ValidateData(out message) == false)
                {
                    // Makes the failing service visible so the user can see the invalid sub-page
                    // behind the message.
                    service.IsVisible = true;
                    // The error text is the format string filled with the quoted feature name,
                    // then a new line, the reason label and the sub-page's own message.
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                         String.Format(mResourceManager.GetString("ERRMSG_UNABLE_SAVE_PAGE"), "'" + this.mCommServices.Name + "'") +
                        	Environment.NewLine + mResourceManager.GetString("STR_REASON") + message,
                        MessageBoxButton.OK,
                        Ralsanix.Common.Infrastructure.MessageBoxImage.Error, System.Windows.Application.Current.MainWindow);

                    return false;
                }
            }
                
            // Reached only when every sub-page validated; the return values of the sub-pages'
            // SaveData are not checked.
            foreach (CommunicationService service in Services)
            {
             
                service.ContentPage.SaveData();
            }

                
            // A success message is shown once after all sub-pages have been saved.
            RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                mResourceManager.GetString("MSG_COMM_SERVICES_SAVED"),
                MessageBoxButton.OK,
                Ralsanix.Common.Infrastructure.MessageBoxImage.Information, System.Windows.Application.Current.MainWindow);
            
            return true;
        }


        /// <summary>
        /// Stops at the first sub-page that is invalid or changed; with three services where the
        /// second fails validation, it returns true without checking the third.
        /// </summary>
        public bool HasUnsavedChanges()
        {
            foreach (CommunicationService service in Services)
            {
                string message;

                if (service.ContentPage.ValidateData(out message))
                {
                    if (service.ContentPage.HasUnsavedChanges())
                        return true;
                }
                else
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The message stays empty whatever the result; only the boolean from Validate reports
        /// failure.
        /// </summary>
        public bool ValidateData(out string message)
        {
            message = string.Empty;

            return Validate(mainGrid);
        }
        #endregion

        #region Implementation of the INotifyPropertyChanged interface

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        public void NotifyPropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
