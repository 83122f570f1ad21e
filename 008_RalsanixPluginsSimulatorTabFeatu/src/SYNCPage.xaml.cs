/*
 * Edits one SYNC feature item of a CANOpen setup through WPF bindings, with the page as its own
 * DataContext and INotifyPropertyChanged telling the view about each change. The constructor
 * builds the option list and then copies the item's values into the bindable properties. SaveData
 * copies those properties back onto the item. HasUnsavedChanges does the same copy onto a clone
 * and compares the JSON of the two. ValidateData runs the validation rules of every binding under
 * mainGrid. Several setters fill in or clear other properties, so the order in which MapData
 * assigns them changes what ends up stored.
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
    /// Interaction logic for SYNCPage.xaml
    /// </summary>
    public partial class SYNCPage : ICANOpenPage, System.ComponentModel.INotifyPropertyChanged
    {
        #region Private Fields
        private readonly ResourceManager mResourceManager;
        private readonly CANOpen mCANOpen;
        /// <summary>
        /// The edited item; only MapData casts it to SYNC, and if it is some other type, loading
        /// and saving both leave everything untouched.
        /// </summary>
        private ICANOpenFeatureItem mSYNCPage;
        /// <summary>
        /// Rebuilt empty on each Validate call and filled with the distinct error texts of the
        /// rules that failed.
        /// </summary>
        private List<string> lstErrorMessages;
        private string mCANID;
        private bool mOption29bit;
        /// <summary>
        /// Holds the period as returned by FormatNumericString with the "F3" format, or empty when
        /// the period checkbox is cleared.
        /// </summary>
        private string mCyclePeriod;
        private string mSyncCounter;
        private bool mDefaultCANIDChecked;
        private bool mCyclePeriodChecked;
        private bool mSyncCounterChecked;
        private bool mCyclePeriodEnabled;
        /// <summary>
        /// Filled once by FillSyncOptions in the constructor; SyncOption is compared against these
        /// same resource strings.
        /// </summary>
        private List<string> mSyncOptions;
        private string mSyncOption;
        private bool mGridVisible;
        #endregion Private Fields

        #region Public Properties
        /// <summary>
        /// Every setter here returns early when the value is unchanged, so no PropertyChanged fires
        /// for a no-op assignment and setters that set one another cannot keep firing.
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

        public string CyclePeriod
        {
            get { return mCyclePeriod; }
            set
            {
                // The check compares the incoming text with the stored, already formatted text, so
                // a new value is always formatted before it is stored.
                if (value == mCyclePeriod)
                {
                    return;
                }
                // set to three decimal places
                mCyclePeriod = mCANOpen.FormatNumericString(value, "F3");
                NotifyPropertyChange(nameof(CyclePeriod));
            }
        }

        public string SyncCounter
        {
            get { return mSyncCounter; }
            set
            {
                if (value == mSyncCounter)
                {
                    return;
                }
                mSyncCounter = value;
                NotifyPropertyChange(nameof(SyncCounter));
            }
        }

        /// <summary>
        /// Checking the box overwrites CANID with "0x80" before the flag itself is raised;
        /// unchecking keeps whatever CANID was there.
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
                    CANID = "0x80";
                }
                mDefaultCANIDChecked = value;
                NotifyPropertyChange(nameof(DefaultCANIDChecked));
            }
        }

        /// <summary>
        /// Unchecking clears the period; checking fills an empty period with a default chosen by
        /// SyncOption, e.g. producer gives "100" and consumer "300". With any other option, the
        /// period stays empty.
        /// </summary>
        public bool CyclePeriodChecked
        {
            get { return mCyclePeriodChecked; }
            set
            {
                if (value == mCyclePeriodChecked)
                {
                    return;
                }
                if (!value)
                {
                    CyclePeriod = string.Empty;
                }
                else
                {
                    if (string.IsNullOrEmpty(CyclePeriod))
                    {
                        if (string.Equals(SyncOption, GeneralMethods.mResourceManager.GetString("OPTION_PRODUCER")))
                        {
                            CyclePeriod = "100";
                        }
                        else if (string.Equals(SyncOption, GeneralMethods.mResourceManager.GetString("OPTION_CONSUMER")))
                        {
                            CyclePeriod = "300";
                        }
                    }
                }
                // The period is changed before the flag is stored, so the view gets the new period
                // first and the flag change second.
                mCyclePeriodChecked = value;
                NotifyPropertyChange(nameof(CyclePeriodChecked));
            }
        }

        /// <summary>
        /// Same pattern as the period checkbox: unchecking clears the counter, and checking an
        /// empty counter sets it to "2".
        /// </summary>
        public bool SyncCounterChecked
        {
            get { return mSyncCounterChecked; }
            set
            {
                if (value == mSyncCounterChecked)
                {
                    return;
                }
                if (!value)
                {
                    SyncCounter = string.Empty;
                }
                else
                {
                    if (string.IsNullOrEmpty(SyncCounter))
                    {
                        SyncCounter = "2";
                    }
                }
                mSyncCounterChecked = value;
                NotifyPropertyChange(nameof(SyncCounterChecked));
            }
        }

        /// <summary>
        /// Set only by the selection handler: false for producer, true for consumer; choosing "not
        /// used" keeps the last value.
        /// </summary>
        public bool CyclePeriodEnabled
        {
            get { return mCyclePeriodEnabled; }
            set
            {
                if (value == mCyclePeriodEnabled)
                {
                    return;
                }
                mCyclePeriodEnabled = value;
                NotifyPropertyChange(nameof(CyclePeriodEnabled));
            }
        }

        public List<string> SyncOptions
        {
            get { return mSyncOptions; }
            set
            {
                if (value == mSyncOptions)
                {
                    return;
                }
                mSyncOptions = value;
                NotifyPropertyChange(nameof(SyncOptions));
            }
        }

        public string SyncOption
        {
            get { return mSyncOption; }
            set
            {
                if (value == mSyncOption)
                {
                    return;
                }
                mSyncOption = value;
                NotifyPropertyChange(nameof(SyncOption));
            }
        }

        public bool GridVisible
        {
            get { return mGridVisible; }
            set
            {
                if (value == mGridVisible)
                {
                    return;
                }
                mGridVisible = value;
                NotifyPropertyChange(nameof(GridVisible));
            }
        }
        #endregion Public Properties

        #region Constructors
        /// <summary>
        /// FillSyncOptions must run before MapData so the loaded SyncOption can match an entry in
        /// the list the ComboBox shows. This page's own ResourceManager supplies only its error
        /// texts, while the option labels come from GeneralMethods.mResourceManager.
        /// </summary>
        public SYNCPage(CANOpen canOpen, ICANOpenFeatureItem syncPage)
        {
            InitializeComponent();
            DataContext = this;
            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", Assembly.GetExecutingAssembly());
            mCANOpen = canOpen;
            mSYNCPage = syncPage;

            FillSyncOptions();
            MapData(mSYNCPage as SYNC, true);
        }

        /// <summary>
        /// Hides the grid only for the "not used" option. Producer locks the period control and
        /// forces the period checkbox on, which through its setter gives an empty period the value
        /// "100". Consumer unlocks the control but leaves the checkbox as it is.
        /// </summary>
        private void ComboBox_SyncOption_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GridVisible = !SyncOption.Equals(GeneralMethods.mResourceManager.GetString("OPTION_NOT_USED"));

            if (SyncOption.Equals(GeneralMethods.mResourceManager.GetString("OPTION_PRODUCER")))
            {
                CyclePeriodEnabled = false;
                CyclePeriodChecked = true;
            }
            else if (SyncOption.Equals(GeneralMethods.mResourceManager.GetString("OPTION_CONSUMER")))
            {
                CyclePeriodEnabled = true;
            }
        }
        #endregion Constructors

        #region Private Methods
        /// <summary>
        /// toUI true loads the item into the properties; false writes the properties onto the given
        /// object.
        /// </summary>
        private void MapData(SYNC sync, bool toUI)
        {
            if (sync == null)
            {
                return;
            }
            if (toUI)
            {
                // Values come before their checkboxes, so a stored period is already in place when
                // CyclePeriodChecked is set and does not get a default. SyncOption comes last, so
                // when a checkbox is set during loading, SyncOption still holds its previous
                // value. For example, on first load SyncOption is unset, so a checked period with
                // an empty value stays empty.
                CANID = sync.CANID;
                Option29bit = sync.Option29bit;
                CyclePeriod = sync.CyclePeriod;
                SyncCounter = sync.SyncCounter;
                DefaultCANIDChecked = sync.DefaultCANIDChecked;
                CyclePeriodChecked = sync.CyclePeriodChecked;
                SyncCounterChecked = sync.SyncCounterChecked;
                SyncOption = sync.SyncOption;
            }
            else
            {
                sync.CANID = CANID;
                sync.Option29bit = Option29bit;
                sync.CyclePeriod = CyclePeriod;
                sync.SyncCounter = SyncCounter;
                sync.DefaultCANIDChecked = DefaultCANIDChecked;
                sync.CyclePeriodChecked = CyclePeriodChecked;
                sync.SyncCounterChecked = SyncCounterChecked;
                sync.SyncOption = SyncOption;
            }
        }

        /// <summary>
        /// The list order (producer, consumer, not used) is the order the ComboBox shows.
        /// </summary>
        private void FillSyncOptions()
        {
            SyncOptions = new List<string>
                {
                    GeneralMethods.mResourceManager.GetString("OPTION_PRODUCER"),
                    GeneralMethods.mResourceManager.GetString("OPTION_CONSUMER"),
                    GeneralMethods.mResourceManager.GetString("OPTION_NOT_USED"),
                };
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
                // Invoked for each bound dependency property in the tree, and runs every rule of
                // that binding. Elements that are hidden or disabled are skipped.
                FindBindingsRecursively(parent, (element, binding, dp) =>
                                                {
                                                    foreach (var rule in binding.ValidationRules)
                                                    {
                                                        if (element.Visibility == Visibility.Visible && element.IsEnabled)
                                                        {
                                                            // Each rule gets the target property's current value
                                                            // and the current UI culture.
                                                            var result = rule.Validate(element.GetValue(dp), System.Globalization.CultureInfo.CurrentUICulture);
                                                            if (!result.IsValid)
                                                            {
                                                                // isValid is captured by the lambda and can only go
                                                                // from true to false, so one failing rule makes the
                                                                // whole result false.
                                                                if (isValid)
                                                                {
                                                                    isValid = false;
                                                                }
                                                                var expression = element.GetBindingExpression(dp);
                                                                var validationError = new ValidationError(rule, expression, result.ErrorContent, null);
                                                                // Marks the binding invalid so the view shows the
                                                                // error, even though the rule ran here and not
                                                                // during a normal binding update.
                                                                Validation.MarkInvalid(expression, validationError);
                                                                if (result.ErrorContent != null)
                                                                {
                                                                    var message = result.ErrorContent.ToString();
                                                                    // Keeps each message once even when several fields
                                                                    // fail with the same text.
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
                // The reflection above lists public static fields and properties, inherited ones
                // included, and only those of type DependencyProperty are kept (e.g.
                // TextBox.TextProperty). Reading a static member ignores the element passed in.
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

                // Only properties that have a Binding are reported, and only for FrameworkElement;
                // a FrameworkContentElement is not passed to the callback, but its children are
                // still walked.
                if (dp != null)
                {
                    var binding = BindingOperations.GetBinding(element, dp);
                    if (binding != null)
                    {
                        var fe = element as FrameworkElement;
                        if (fe != null)
                        {
                            callbackDelegate(fe, binding, dp);
                        }
                    }
                }
            }
            // Walks the logical tree, so parts that exist only in control templates are not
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
            // If the item is not a SYNC, MapData does nothing and the method still returns true.
            try
            {
                var sync = mSYNCPage as SYNC;
                MapData(sync, false);
            }
            catch (Exception ex)
            {
                // On failure, two entries are logged: one shown to the user with the page's error
                // text, and one carrying the exception.
                mCANOpen.mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_UNABLE_SAVE_SYNC_PAGE"), displayRequired: true);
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
            // The current item is serialized before it is cloned, and the UI values are written
            // only onto the clone, so the check never changes the stored item.
            var oldJson = JsonConvert.SerializeObject(mSYNCPage, Formatting.Indented, GeneralMethods.JsonSerializerSettings);
            var sync = mSYNCPage.Clone<SYNC>(); 
            MapData(sync, false);
            var newJson = JsonConvert.SerializeObject(sync, Formatting.Indented, GeneralMethods.JsonSerializerSettings);
            
            // Hashing both JSON texts and comparing the hashes ordinally gives true when any
            // mapped property differs, e.g. a CANID changed from "0x80" to "0x81".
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
                message = string.Format(mResourceManager.GetString("ERROR_VALIDATION_FAILED"), $"'{mSYNCPage.Name}'");
                return false;
            }
            return true;
        }
        #endregion

        #region INPC
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChange(string propertyName)
        {
            // Copying the delegate to a local keeps it from turning null between the null check
            // and the call if a handler is removed at the same time.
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
