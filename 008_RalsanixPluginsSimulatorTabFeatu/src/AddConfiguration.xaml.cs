/*
 * Shows a dialog that takes a configuration name and adds it as a new feature of the J1939 object
 * passed to the constructor. The window is its own data context, so XAML bindings read and write
 * ConfigurationName, and PropertyChanged keeps them in step. Add first runs the binding validation
 * rules found under mainGrid. It then rejects a name already used by an existing feature, ignoring
 * case. Only when both checks pass does it call AddFeature and close; Cancel closes without
 * changing anything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource;
using System.ComponentModel;
using Ralsanix.Common.SimuResource.J1939;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public partial class AddConfiguration : Window, INotifyPropertyChanged
    {
        #region Private Members

        /// <summary>
        /// Gives localized captions and messages from the SimulatorResource table embedded in the
        /// executing assembly.
        /// </summary>
        private readonly ResourceManager mResourceManager;
        private readonly J1939 mJ1939;
        /// <summary>
        /// Each Validate call replaces this list and fills it with the distinct error texts of the
        /// rules that failed.
        /// </summary>
        private List<string> lstErrorMessages;

        private string mConfigurationName;

        #endregion

        #region Public Members
		
		public string ConfigurationName
        {
            get { return mConfigurationName; }
            set
            {
                // Skips the change notification when a binding writes back the value the property
                // already holds.
                if (value == mConfigurationName)
                {
                    return;
                }

                mConfigurationName = value;
                NotifyPropertyChange("ConfigurationName");
            }
        }

        #endregion

        #region Constructor

        public AddConfiguration(J1939 j1939)
        {
            InitializeComponent();
            // Must be set for the XAML bindings to resolve ConfigurationName against this window.
            DataContext = this;

            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource",
                System.Reflection.Assembly.GetExecutingAssembly());

            mJ1939 = j1939;
        }

        #endregion

        #region GUI Functions

        private void Button_Add_Click(object sender, RoutedEventArgs e)
        {
            // Rule validation runs before the duplicate check, so invalid fields are marked in the
            // UI and the feature list is not searched.
            if(!Validate(mainGrid))
            {
                return;
            }

            // Both names are upper-cased before comparing, so "Engine" and "ENGINE" count as the
            // same. On a match the dialog stays open so the user can pick another name.
            if(mJ1939.Features.Any(x => x.Name.ToUpper().Equals(ConfigurationName.ToUpper())))
            {
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                        mResourceManager.GetString("MESSAGE_CONFIG_EXIST"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Information,
                        this);
                return;
            }

            // The window closes only after the feature has been added, never on a rejected name.
            mJ1939.AddFeature(ConfigurationName);
            Close();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region Validation Method

        /// <summary>
        /// Runs every validation rule of each binding on visible, enabled elements under parent and
        /// tests it against the element's current property value. Each failure is marked on its
        /// binding so WPF shows its error template. Returns false if any rule failed, and true at
        /// once when parent itself is not visible.
        /// </summary>
        private bool Validate(UIElement parent)
        {
            var isValid = true;
            lstErrorMessages = new List<string>();

            if (parent.Visibility != Visibility.Visible)
            {
                return isValid;
            }

            FindBindingsRecursively(parent, (element, binding, dp) =>
            {
                foreach (var rule in binding.ValidationRules)
                {
                    // Hidden or disabled fields are skipped, so input the user cannot reach never
                    // blocks the Add.
                    if (element.Visibility == Visibility.Visible && element.IsEnabled)
                    {
                        var isRuleValid = rule.Validate(element.GetValue(dp), CultureInfo.CurrentUICulture);

                        if (!isRuleValid.IsValid)
                        {
                            if (isValid)
                            {
                                isValid = false;
                            }

                            var bindingExpression = element.GetBindingExpression(dp);
                            var validationError = new ValidationError(rule, bindingExpression, isRuleValid.ErrorContent, null);
                            // MarkInvalid attaches the error to the binding so the field is shown
                            // as invalid, even though no value was pushed through the binding.
                            Validation.MarkInvalid(bindingExpression, validationError);

                            if (isRuleValid.ErrorContent != null)
                            {
                                var strMessage = isRuleValid.ErrorContent.ToString();
                                // A message repeated by several rules or fields is stored once.
                                if (!lstErrorMessages.Contains(strMessage))
                                {
                                    lstErrorMessages.Add(strMessage);
                                }
                            }
                        }
                    }
                }
            });

            return isValid;
        }

        delegate void FoundBindingCallbackDelegate(FrameworkElement element, Binding binding, DependencyProperty dp);

        /// <summary>
        /// Uses reflection to find each public static DependencyProperty field or property on the
        /// element's type, including inherited ones through FlattenHierarchy. For each such
        /// property that has a Binding on this element, it calls the callback, but only for
        /// FrameworkElements. It then recurses into logical children, so elements that exist only
        /// in templates or the visual tree are never visited.
        /// </summary>
        private void FindBindingsRecursively(DependencyObject element, FoundBindingCallbackDelegate callbackDelegate)
        {
            foreach (var memberInfo in element.GetType()
                .GetMembers(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy))
            {
                DependencyProperty dp = null;
                if (memberInfo.MemberType == System.Reflection.MemberTypes.Field)
                {
                    var fi = (System.Reflection.FieldInfo)memberInfo;
                    if (typeof(DependencyProperty).IsAssignableFrom(fi.FieldType))
                    {
                        // The field is static, so the element argument plays no part in reading
                        // the DependencyProperty object.
                        dp = (DependencyProperty)fi.GetValue(element);
                    }
                }
                else if (memberInfo.MemberType == System.Reflection.MemberTypes.Property)
                {
                    var pi = (System.Reflection.PropertyInfo)memberInfo;
                    if (typeof(DependencyProperty).IsAssignableFrom(pi.PropertyType))
                    {
                        dp = (DependencyProperty)pi.GetValue(element, null);
                    }
                }

                if (dp != null)
                {
                    var binding = BindingOperations.GetBinding(element, dp);
                    if (binding != null)
                    {
                        var frameworkElement = element as FrameworkElement;
                        if (frameworkElement != null)
                        {
                            callbackDelegate(frameworkElement, binding, dp);
                        }
                    }
                }
            }

            // FrameworkContentElements are walked for their children, although the callback itself
            // fires only for FrameworkElements.
            if (element is FrameworkElement || element is FrameworkContentElement)
            {
                // Iterate children
                foreach (var el in LogicalTreeHelper.GetChildren(element))
                {
                    // Logical children can be plain objects such as strings, which have no
                    // bindings and are skipped.
                    var depElement = el as DependencyObject;
                    if (depElement != null)
                    {
                        FindBindingsRecursively(depElement, callbackDelegate);
                    }
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChange(string propertyName)
        {
            // The null-conditional call makes raising the event a no-op when nothing is
            // subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
