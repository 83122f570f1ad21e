/*
 * Edits one Timestamp feature item of a CANOpen setup through WPF bindings, with the page as its
 * own DataContext and INotifyPropertyChanged telling the view about each change. The constructor
 * copies the item's values into the bindable properties. SaveData writes them back onto the item.
 * HasUnsavedChanges writes them onto a clone and compares the JSON of the two. ValidateData runs
 * the binding rules under mainGrid. The producer and consumer flags clear each other, so at most
 * one of them ends up true.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Ralsanix.Common;
using Ralsanix.Common.SimuResource;
using Ralsanix.Common.SimuResource.CANOpen;
using Ralsanix.PluginLoader;
using Newtonsoft.Json;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Interaction logic for TimestampPage.xaml
    /// </summary>
    public partial class TimestampPage : ICANOpenPage, System.ComponentModel.INotifyPropertyChanged
    {
        #region Private Fields
        private readonly ResourceManager mResourceManager;
        private readonly CANOpen mCANOpen;
        /// <summary>
        /// The edited item; only MapData casts it to Timestamp, and if it is some other type,
        /// loading and saving leave everything untouched.
        /// </summary>
        private ICANOpenFeatureItem mTimestamp;
        /// <summary>
        /// Rebuilt empty on each Validate call and filled with the distinct texts of failed rules.
        /// </summary>
        private List<string> lstErrorMessages;
        private string mCANID;
        private bool mOption29bit;
        private bool mDefaultCANIDChecked;
        private bool mProducerEnabled;
        private bool mConsumerEnabled;
        #endregion Private Fields

        #region Public Properties
        /// <summary>
        /// Every setter here returns early when the value is unchanged; this also ends the chain
        /// when the producer and consumer setters call each other.
        /// </summary>
        public string CANID
        {
            get { return mCANID; }
            set
            {
                if (value == mCANID)
                {
                    return;
                }
                mCANID = value;
                NotifyPropertyChange(nameof(CANID));
            }
        }

        public bool Option29bit
        {
            get { return mOption29bit; }
            set
            {
                if (value == mOption29bit)
                {
                    return;
                }
                mOption29bit = value;
                NotifyPropertyChange(nameof(Option29bit));
            }
        }

        /// <summary>
        /// Checking the box overwrites CANID with "0x100" before the flag is raised; unchecking
        /// keeps the current CANID.
        /// </summary>
        public bool DefaultCANIDChecked
        {
            get { return mDefaultCANIDChecked; }
            set
            {
                if (value == mDefaultCANIDChecked)
                {
                    return;
                }
                if (value)
                {
                    CANID = "0x100";
                }
                mDefaultCANIDChecked = value;
                NotifyPropertyChange(nameof(DefaultCANIDChecked));
            }
        }

        /// <summary>
        /// Any change to the producer flag first clears the consumer flag. Setting the producer to
        /// true while the consumer is true gives producer true and consumer false. When the
        /// consumer setter runs inside this one, it sees the producer still false, so the chain
        /// stops there.
        /// </summary>
        public bool ProducerEnabled
        {
            get { return mProducerEnabled; }
            set
            {
                if (value == mProducerEnabled)
                {
                    return;
                }
                if (ConsumerEnabled)
                {
                    ConsumerEnabled = false;
                }
                mProducerEnabled = value;
                NotifyPropertyChange(nameof(ProducerEnabled));
            }
        }

        /// <summary>
        /// Mirror of the producer rule: any change first clears the producer flag, so the two are
        /// never both true after a setter returns.
        /// </summary>
        public bool ConsumerEnabled
        {
            get { return mConsumerEnabled; }
            set
            {
                if (value == mConsumerEnabled)
                {
                    return;
                }
                if (ProducerEnabled)
                {
                    ProducerEnabled = false;
                }
                mConsumerEnabled = value;
                NotifyPropertyChange(nameof(ConsumerEnabled));
            }
        }
        #endregion Public Properties

        #region Constructors
        /// <summary>
        /// The page's own ResourceManager supplies only its error texts.
        /// </summary>
        public TimestampPage(CANOpen canOpen, ICANOpenFeatureItem timestamp)
        {
            InitializeComponent();
            DataContext = this;
            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", Assembly.GetExecutingAssembly());
            mCANOpen = canOpen;
            mTimestamp = timestamp;

            MapData(mTimestamp as Timestamp, true);
        }
        #endregion Constructors

        #region Private Methods
        /// <summary>
        /// toUI true loads the item into the properties; false writes the properties onto the given
        /// object.
        /// </summary>
        private void MapData(Timestamp timestamp, bool toUI)
        {
            if (timestamp == null)
            {
                return;
            }
            if (toUI)
            {
                CANID = timestamp.CANID;
                Option29bit = timestamp.Option29bit;
                // The checkbox is set after CANID, so a checked box replaces the loaded CANID with
                // "0x100". Consumer is set after producer, so stored data with both true loads as
                // consumer only.
                DefaultCANIDChecked = timestamp.DefaultCANIDChecked;
                ProducerEnabled = timestamp.ProducerEnabled;
                ConsumerEnabled = timestamp.ConsumerEnabled;
            }
            else
            {
                timestamp.CANID = CANID;
                timestamp.Option29bit = Option29bit;
                timestamp.DefaultCANIDChecked = DefaultCANIDChecked;
                timestamp.ProducerEnabled = ProducerEnabled;
                timestamp.ConsumerEnabled = ConsumerEnabled;
            }
        }

        /// <summary>
        /// A parent that is not visible is reported valid without any rule being checked.
        /// </summary>
        private bool Validate(UIElement parent)
        {
            var isValid = true;
            lstErrorMessages = new List<string>();

            if (parent.Visibility == Visibility.Visible)
            {
                // Runs every rule of each binding found, but skips elements that are hidden or
                // disabled.
                FindBindingsRecursively(parent, (element, binding, dp) =>
                                                {
                                                    foreach (var rule in binding.ValidationRules)
                                                    {
                                                        if (element.Visibility == Visibility.Visible && element.IsEnabled)
                                                        {
                                                            var result = rule.Validate(element.GetValue(dp), System.Globalization.CultureInfo.CurrentUICulture);
                                                            if (!result.IsValid)
                                                            {
                                                                // isValid is captured by the lambda and only goes
                                                                // from true to false, so any single failure makes
                                                                // the result false.
                                                                if (isValid)
                                                                {
                                                                    isValid = false;
                                                                }
                                                                var expression = element.GetBindingExpression(dp);
                                                                var validationError = new ValidationError(rule, expression, result.ErrorContent, null);
                                                                // Marks the binding invalid by hand so the view
                                                                // shows the error, even though the rule ran outside
                                                                // a binding update.
                                                                Validation.MarkInvalid(expression, validationError);
                                                                if (result.ErrorContent != null)
                                                                {
                                                                    var message = result.ErrorContent.ToString();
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
        /// Finds recursively the <see cref="System.Windows.Data.Binding"/>.
        /// </summary>
        /// <param name="element">The <see cref="DependencyObject"/>.</param>
        /// <param name="callbackDelegate">The <see cref="FoundBindingCallbackDelegate"/>.</param>
        private void FindBindingsRecursively(DependencyObject element, FoundBindingCallbackDelegate callbackDelegate)
        {
            // find dependency properties and check for binding
            foreach (MemberInfo mi in element.GetType().GetMembers(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy))
            {
                // Public static fields and properties of type DependencyProperty, inherited ones
                // included, are checked for a Binding on this element; reading a static member
                // ignores the instance.
                DependencyProperty dp = null;

                if (mi.MemberType == MemberTypes.Field)
                {
                    FieldInfo fi = (FieldInfo)mi;

                    if (typeof(DependencyProperty).IsAssignableFrom(fi.FieldType))
                    {
                        dp = (DependencyProperty)fi.GetValue(element);
                    }
                }
                else if (mi.MemberType == MemberTypes.Property)
                {
                    PropertyInfo pi = (PropertyInfo)mi;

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
                        // Only a FrameworkElement goes to the callback; other elements are still
                        // walked for children further down.
                        var fe = element as FrameworkElement;
                        if (fe != null)
                        {
                            callbackDelegate(fe, binding, dp);
                        }
                    }
                }
            }
            // Walks the logical tree, so elements that exist only inside control templates are not
            // visited.
            if ((element is FrameworkElement) || (element is FrameworkContentElement))
            {
                foreach (var child in LogicalTreeHelper.GetChildren(element))
                {
                    if (child is DependencyObject dependencyObject)
                    {
                        FindBindingsRecursively(dependencyObject, callbackDelegate);
                    }
                }
            }
        }
        #endregion

        #region IData Members
        /// <summary>
        /// Save data called when Button save clicked
        /// </summary>
        public bool SaveData()
        {
            try
            {
                // If the item is not a Timestamp, MapData does nothing and the save still reports
                // success.
                var timestamp = mTimestamp as Timestamp;
                MapData(timestamp, false);
            }
            catch (Exception ex)
            {
                // On failure, a message shown to the user and a separate entry with the exception
                // are logged, and false is returned.
                mCANOpen.mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_UNABLE_SAVE_TIMESTAMP_PAGE"), displayRequired: true);
                mCANOpen.mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks if there are unsaved changes to data.
        /// </summary>
        /// <returns>True if there are changes, false otherwise</returns>
        public bool HasUnsavedChanges()
        {
            // The current item is serialized first, and the UI values go only onto the clone, so
            // the check leaves the stored item unchanged.
            var oldJson = JsonConvert.SerializeObject(mTimestamp, Formatting.Indented, GeneralMethods.JsonSerializerSettings);
            var timestamp = mTimestamp.Clone<Timestamp>();
            MapData(timestamp, false);
            var newJson = JsonConvert.SerializeObject(timestamp, Formatting.Indented, GeneralMethods.JsonSerializerSettings);

            // Hashing both JSON texts and comparing the hashes ordinally gives true when any
            // mapped value differs, e.g. a producer flag changed from false to true.
            return !string.Equals(SimuGeneralMethods.ComputeSHA256Hash(oldJson), SimuGeneralMethods.ComputeSHA256Hash(newJson), StringComparison.Ordinal);
        }

        /// <summary>
        /// Called when any tab is closing
        /// </summary>
        public bool ValidateData(out string message)
        {
            message = string.Empty;
            // Validation always starts at mainGrid; the message puts the item's name in single
            // quotes into the resource format string.
            if (!Validate(mainGrid))
            {
                message = string.Format(mResourceManager.GetString("ERROR_VALIDATION_FAILED"), $"'{mTimestamp.Name}'");
                return false;
            }
            return true;
        }
        #endregion

        #region INPC
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChange(string propertyName)
        {
            // Copying the delegate to a local keeps it from turning null between the check and the
            // call if a handler is removed at the same time.
            var handler = PropertyChanged;
            handler?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion INPC

        #region Delegates
        /// <summary>
        /// Callback delegate called when a <see cref="Binding"/> has been found.
        /// </summary>
        /// <param name="element">The <see cref="FrameworkElement"/>.</param>
        /// <param name="binding">The <see cref="Binding"/>.</param>
        /// <param name="dp">The <see cref="DependencyProperty"/>.</param>
        private delegate void FoundBindingCallbackDelegate(FrameworkElement element, Binding binding, DependencyProperty dp);
        #endregion Delegates
    }
}
