/*
 * A WPF `UserControl` base that adds property-change notification and on-demand validation of
 * bound controls. `Validate` and `ClearValidation` walk the logical tree through
 * `FindBindingsRecursively`. For each element, it uses reflection to find public static
 * `DependencyProperty` fields and properties, looks up their `Binding`, and passes bound
 * `FrameworkElement`s to a callback that runs the binding's `ValidationRules`. `Validate` marks
 * failing bindings invalid and gathers distinct error messages. `ClearValidation` removes the
 * invalid state from failing bindings under this control's `Parent`. `ValidateListItems` walks the
 * visual tree via `FindVisualChildren` and forces `TextBox` and `ComboBox` values back to their
 * sources, then reads `Validation.HasError`.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.ComponentModel;
using System.Reflection;

namespace Ralsanix.Common.Infrastructure
{
    public class BaseUserControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Distinct error messages from the most recent `Validate` call; each call replaces the
        /// list with a new one.
        /// </summary>
        private List<String> lstErrorMessages;

        /// <param name="propertyName"></param>
        public void NotifyPropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <param name="parent"></param>
        public bool Validate(UIElement parent)
        {
            bool isValid = true;

            lstErrorMessages = new List<string>();

            // If the root element is not `Visible`, no binding is checked and `Validate` returns
            // true.
            if ((parent.Visibility == System.Windows.Visibility.Visible))
            {
                FindBindingsRecursively(parent, delegate(FrameworkElement element, Binding binding, DependencyProperty dp)
                {
                    foreach (ValidationRule vr in binding.ValidationRules)
                    {
                        // Hidden or disabled elements are skipped, so their rules can never make
                        // the result false.
                        if (element.Visibility == Visibility.Visible && element.IsEnabled)
                        {
                            // The rule sees the current value of the dependency property on the
                            // element, not the value in the binding source.
                            ValidationResult result = vr.Validate(element.GetValue(dp), CultureInfo.CurrentUICulture);
                            if (!result.IsValid)
                            {
                                if (isValid)
                                    isValid = false;

                                BindingExpression bindingExpression = element.GetBindingExpression(dp);
                                ValidationError error = new ValidationError(vr, bindingExpression, result.ErrorContent, null);
                                // `MarkInvalid` sets `Validation.HasError` on the element, so the
                                // error shows as if the binding had failed during a normal update.
                                System.Windows.Controls.Validation.MarkInvalid(bindingExpression, error);
                                if (result.ErrorContent != null)
                                {
                                    string message = result.ErrorContent.ToString();
                                    // Repeated messages are stored once; two fields failing with
                                    // the same text produce a single entry.
                                    if (!lstErrorMessages.Contains(message))
                                        lstErrorMessages.Add(message);
                                }
                            }
                        }
                    }
                });
            }

            return isValid;
        }

        private void FindBindingsRecursively(DependencyObject element, FoundBindingCallbackDelegate callbackDelegate)
        {
            // `FlattenHierarchy` adds static members declared on base types, so an element's own
            // properties and those inherited from `FrameworkElement` are all examined.
            MemberInfo[] members = element.GetType().GetMembers(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            foreach (MemberInfo member in members)
            {
                DependencyProperty dp = null;
                if (member.MemberType == MemberTypes.Field)
                {
                    FieldInfo field = (FieldInfo)member;
                    if (typeof(DependencyProperty).IsAssignableFrom(field.FieldType))
                    {
                        // For a static field the instance argument is ignored; the call returns
                        // the shared `DependencyProperty` identifier.
                        dp = (DependencyProperty)field.GetValue(element);
                    }
                }
                else if (member.MemberType == MemberTypes.Property)
                {
                    PropertyInfo prop = (PropertyInfo)member;
                    if (typeof(DependencyProperty).IsAssignableFrom(prop.PropertyType))
                    {
                        dp = (DependencyProperty)prop.GetValue(element, null);
                    }
                }
                if (dp != null)
                {
                    Binding binding = BindingOperations.GetBinding(element, dp);
                    if (binding != null)
                    {
                        // Bindings found on a `FrameworkContentElement` are not passed on, because
                        // the callback needs a `FrameworkElement`.
                        FrameworkElement frameworkElement = element as FrameworkElement;
                        if (frameworkElement != null)
                        {
                            callbackDelegate(frameworkElement, binding, dp);
                        }
                    }
                }
            }
            // Recursion follows logical children only, so elements created by control templates
            // are not reached.
            if ((element is FrameworkElement) || (element is FrameworkContentElement))
            {
                foreach (object child in LogicalTreeHelper.GetChildren(element))
                {
                    DependencyObject depChild = child as DependencyObject;
                    if (depChild != null)
                    {
                        FindBindingsRecursively(depChild, callbackDelegate);
                    }
                }
            }
        }

        private delegate void FoundBindingCallbackDelegate(FrameworkElement element, Binding binding, DependencyProperty dp);

        public void ClearValidation()
        {
            UIElement parentElement = this.Parent as UIElement;
            // Runs when a `Parent` exists and is either not a `UIElement` or is `Visible`; the
            // walk starts at the parent, so sibling controls are cleared too.
            if (this.Parent != null && (parentElement == null || parentElement.Visibility == System.Windows.Visibility.Visible))
            {
                FindBindingsRecursively(this.Parent, delegate(FrameworkElement element, Binding binding, DependencyProperty dp)
                {
                    foreach (var vr in binding.ValidationRules)
                    {
                        if (element != null)
                        {
                            var result = vr.Validate(element.GetValue(dp), CultureInfo.CurrentUICulture);
                            // Only bindings whose rules fail against the current value are
                            // cleared.
                            if (!result.IsValid)
                            {
                                System.Windows.Controls.Validation.ClearInvalid(element.GetBindingExpression(dp));
                            }
                        }
                    }
                });
            }
        }

        /// <typeparam name="T"></typeparam>
        /// <param name="depObj"></param>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                // Depth-first traversal: each matching child is yielded before any of its own
                // descendants.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    var child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // Recursion continues into every child, whether or not it is of type `T`.
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <param name="depObj"></param>
        public static bool ValidateListItems(DependencyObject depObj)
        {
            bool isValid = true;
            foreach (FrameworkElement child in FindVisualChildren<FrameworkElement>(depObj))
            {
                DependencyProperty dp = null;

                // `TextBox` values are checked through `Text`, and `ComboBox` values through
                // `SelectedItem`; other element types are ignored.
                if (child is TextBox && child.Visibility == System.Windows.Visibility.Visible && child.IsEnabled)
                {
                    dp = TextBox.TextProperty;
                }
                if (child is ComboBox && child.Visibility == System.Windows.Visibility.Visible && child.IsEnabled)
                {
                    dp = Selector.SelectedItemProperty;

                    if (dp == null)
                        dp = Selector.SelectedIndexProperty;
                }

                if (dp != null && child.GetBindingExpression(dp) != null)
                {
                    // `UpdateSource` pushes the current value through the binding, which runs its
                    // validation rules and updates the element's error state.
                    child.GetBindingExpression(dp).UpdateSource();
                    // `HasError` reports any error on the element, not only one from this binding.
                    if (System.Windows.Controls.Validation.GetHasError(child))
                    {

                        isValid = false;
                    }
                }
            }
            return isValid;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
