/*
 * Edits one RF telegram mapping item in a WPF page: its telegram format, data length and list of
 * telegram variables. The constructor takes the owning RFTeleMapping and the item. It sets the
 * transmit or receive direction from whether the item is a TransmitTelegram, builds the format
 * choices for that direction and copies the item's values into bindable properties, cloning each
 * variable so grid edits stay local. SaveData writes clones back only after binding validation
 * over mainGrid and SimuTools.ValidateMappingVariables both pass. HasUnsavedChanges compares
 * hashes of the item and of a patched clone, and Reset asks RFTeleMapping to show the page again
 * for the same item.
 */
using Ralsanix.Common;
using Ralsanix.Common.ErrorProvider;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public partial class RFTelegramInfo : Page, INotifyPropertyChanged
    {
        #region Public Events

        /// <summary>
        /// Raised by NotifyPropertyChange from each property setter, and only when the stored value
        /// actually changes, so bindings refresh without redundant notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private Fields

        /// <summary>
        /// Reads this plugin's SimulatorResource strings for messages and tooltips; format names
        /// come from GeneralMethods.mResourceManager instead.
        /// </summary>
        private readonly ResourceManager mResourceManager;
        /// <summary>
        /// Starts true; RefreshSaveButtonState sets it from the variable count.
        /// </summary>
        private bool mSaveEnabled = true;
        private readonly RFTeleMapping mRFTeleMapping;
        /// <summary>
        /// The item being edited; the page only writes into it from SaveData after validation
        /// succeeds.
        /// </summary>
        private IRFTeleMappingFeatureItem mContext;
        /// <summary>
        /// Recreated by each Validate call and holds each distinct error text once.
        /// </summary>
        private List<string> lstErrorMessages;
        /// <summary>
        /// Working clones of the item's variables, so grid edits never reach mContext directly.
        /// </summary>
        private ObservableCollection<TeleVar> mTeleVars;
        private List<string> mDataTypes;
        private bool mIsTransmit;
        private bool mIsReceive;
        private List<string> mTeleFormatOptions;
        private string mTeleFormat;
        private string mDataLengthRangeMsg;
        private uint mDataLength;

        #endregion

        #region Public Properties

        /// <summary>
        /// Replacing the whole collection raises a change here; adding or removing rows relies on
        /// ObservableCollection's own notifications.
        /// </summary>
        public ObservableCollection<TeleVar> TeleVars
        {
            get => mTeleVars;
            set
            {
                if (value == mTeleVars)
                {
                    return;
                }

                mTeleVars = value;
                NotifyPropertyChange("TeleVars");
            }
        }

        public List<string> DataTypes
        {
            get => mDataTypes;
            set
            {
                if (value == mDataTypes)
                {
                    return;
                }

                mDataTypes = value;
                NotifyPropertyChange("DataTypes");
            }
        }

        /// <summary>
        /// The setter sets IsReceive to the opposite before the equality check, so the pair stays
        /// in sync even on an unchanged value: a receive item sets IsTransmit = false, the early
        /// return fires because mIsTransmit is already false, yet IsReceive has already become
        /// true.
        /// </summary>
        public bool IsTransmit
        {
            get => mIsTransmit;
            set
            {
                IsReceive = !value;
                if (value == mIsTransmit)
                {
                    return;
                }

                mIsTransmit = value;
                NotifyPropertyChange("IsTransmit");
            }
        }

        public bool IsReceive
        {
            get => mIsReceive;
            set
            {
                if (value == mIsReceive)
                {
                    return;
                }

                mIsReceive = value;
                NotifyPropertyChange("IsReceive");
            }
        }

        public List<string> TeleFormatOptions
        {
            get => mTeleFormatOptions;
            set
            {
                if (value == mTeleFormatOptions)
                {
                    return;
                }

                mTeleFormatOptions = value;
                NotifyPropertyChange("TeleFormatOptions");
            }
        }

        public string TeleFormat
        {
            get => mTeleFormat;
            set
            {
                if (value == mTeleFormat)
                {
                    return;
                }

                mTeleFormat = value;
                NotifyPropertyChange("TeleFormat");
            }
        }

        public string DataLengthRangeMsg
        {
            get => mDataLengthRangeMsg;
            set
            {
                if (value == mDataLengthRangeMsg)
                {
                    return;
                }

                mDataLengthRangeMsg = value;
                NotifyPropertyChange("DataLengthRangeMsg");
            }
        }

        /// <summary>
        /// Every real change also re-runs the grid's variable mapping validation, so this setter
        /// needs dataGridTeleVars to exist already.
        /// </summary>
        public uint DataLength
        {
            get => mDataLength;
            set
            {
                if (value == mDataLength)
                {
                    return;
                }

                mDataLength = value;
                NotifyPropertyChange("DataLength");
                SimuTools.ValidateMappingVariables(dataGridTeleVars, false);
            }
        }

        public bool SaveEnabled
        {
            get => mSaveEnabled;
            set
            {
                if (value == mSaveEnabled)
                {
                    return;
                }

                mSaveEnabled = value;
                NotifyPropertyChange("SaveEnabled");
            }
        }

        #endregion

        #region Public Constructors

        /// <summary>
        /// Order matters: InitializeComponent must run before FillData because the DataLength
        /// setter touches dataGridTeleVars, and IsTransmit must be set before
        /// FillTelegramFormatOptions, which branches on it. BOOL and USER_DEFINED data types are
        /// left out of the data type choices.
        /// </summary>
        public RFTelegramInfo(RFTeleMapping rfTeleMapping, IRFTeleMappingFeatureItem context)
        {
            InitializeComponent();
            DataContext = this;
            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource",
                                                   Assembly.GetExecutingAssembly());

            mRFTeleMapping = rfTeleMapping;
            mContext = context;
            IsTransmit = mContext is TransmitTelegram;
            FillTelegramFormatOptions();
            DataTypes = SimuGeneralMethods.SimuDatatypes.Where(x => x.DataType != VarDataType.BOOL &&
                                                                    x.DataType != VarDataType.USER_DEFINED).Select(x => x.Name).ToList();

            FillData();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// A format change alters the allowed data length range, so the range tooltip and validator
        /// are recomputed here.
        /// </summary>
        private void ComboBox_TeleFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetDataLengthRange();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
        }

        /// <summary>
        /// Discards edits by asking RFTeleMapping to show the page again for the same item; because
        /// the page only edited clones, the item still holds its last saved values.
        /// </summary>
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            mRFTeleMapping.ShowPage(mContext);
        }

        /// <summary>
        /// The new row is selected so the Remove and Description buttons act on it straight away.
        /// </summary>
        private void Button_Add_TeleVar_Click(object sender, RoutedEventArgs e)
        {
            var teleVar = new TeleVar();
            TeleVars.Add(teleVar);
            dataGridTeleVars.SelectedItem = teleVar;
        }

        /// <summary>
        /// Does nothing when no row is selected; the explicit Refresh redraws the grid after the
        /// removal.
        /// </summary>
        private void Button_Remove_TeleVar_Click(object sender, RoutedEventArgs e)
        {
            if (dataGridTeleVars.SelectedItem is TeleVar teleVar)
            {
                TeleVars.Remove(teleVar);
                dataGridTeleVars.Items?.Refresh();
            }
        }

        /// <summary>
        /// Each row's variable combo is filled when it loads, filtered by that row's data type and
        /// the page's direction, then the whole grid is revalidated; failures are logged, not
        /// thrown.
        /// </summary>
        private void VarComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is ComboBox cb)
                {
                    if (cb.DataContext is TeleVar teleVar)
                    {
                        cb.ItemsSource = SimuTools.GetSimuVariables(teleVar.DataType, IsTransmit, IsReceive);
                        SimuTools.ValidateMappingVariables(dataGridTeleVars, true);
                    }
                }
            }
            catch (Exception ex)
            {
                mRFTeleMapping.mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex, false);
            }
        }

        private void DataTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var cb = sender as ComboBox;
                if (cb?.DataContext is TeleVar rowItem)
                {
                    // Only the edited row's variable list is refreshed. The combo is found by
                    // the name cmbVariables inside that row's container, and a row without a
                    // container is skipped. Any exception is logged instead of thrown.
                    var selectedItemObj = dataGridTeleVars.ItemContainerGenerator.ContainerFromItem(rowItem);
                    if (selectedItemObj != null)
                    {
                        var variablesComboBox = GeneralMethods.FindChild<ComboBox>(selectedItemObj, "cmbVariables");
                        variablesComboBox.ItemsSource = SimuTools.GetSimuVariables(cb.SelectedItem.ToString(), IsTransmit, IsReceive);
                        SimuTools.ValidateMappingVariables(dataGridTeleVars, true);
                    }
                }
            }
            catch (Exception ex)
            {
                mRFTeleMapping.mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex, false);
            }
        }

        /// <summary>
        /// Picking a variable can change the validity of other rows, so the whole grid is
        /// revalidated rather than just this row.
        /// </summary>
        private void VariableComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                SimuTools.ValidateMappingVariables(dataGridTeleVars, true);
            }
            catch (Exception ex)
            {
                mRFTeleMapping.mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex, false);
            }
        }

        /// <summary>
        /// Opens a modal, fixed-size window whose text box is bound to Description on the selected
        /// row; the text goes into that row's clone in TeleVars and reaches the item only through
        /// SaveData. Nothing opens when no row is selected.
        /// </summary>
        private void Button_Description_Click(object sender, RoutedEventArgs e)
        {
            if (dataGridTeleVars.SelectedItem is TeleVar selItem)
            {
                var mTxtBox = new TextBox
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    TextWrapping = TextWrapping.Wrap, AcceptsReturn = true,
                    AcceptsTab = true,
                    Template = SimuGeneralMethods.CreateTextBoxCustomTemplate(),
                    DataContext = selItem
                };

                var txtTeleVarDescriptionBinding = new Binding("Description");
                mTxtBox.SetBinding(TextBox.TextProperty, txtTeleVarDescriptionBinding);

                var win = new Window
                {
                    Width = 800,
                    Height = 450,
                    Title = mResourceManager.GetString("HEADER_DESCRIPTION"),
                    ResizeMode = ResizeMode.NoResize,
                    Topmost = true,
                    Content = mTxtBox
                };

                win.ShowDialog();
            }
        }

        private void RevCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is CheckBox cb)
                {
                    if (cb.DataContext is TeleVar teleVar)
                    {
                        // The Rev checkbox binding is OneWay, so this handler is what writes the
                        // value into the clicked row.
                        teleVar.Rev = cb.IsChecked.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                mRFTeleMapping.mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex, false);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Standard IR is always the first choice; transmit items add only CC_F0, while receive
        /// items add CC_2F and CC_4F.
        /// </summary>
        private void FillTelegramFormatOptions()
        {
            TeleFormatOptions = new List<string>
            {
                GeneralMethods.mResourceManager.GetString("TELE_FORMAT_STANDARD_IR")
            };

            if (IsTransmit)
            {
                TeleFormatOptions.Add(GeneralMethods.mResourceManager.GetString("TELE_FORMAT_CC_F0"));
            }
            else
            {
                TeleFormatOptions.Add(GeneralMethods.mResourceManager.GetString("TELE_FORMAT_CC_2F"));
                TeleFormatOptions.Add(GeneralMethods.mResourceManager.GetString("TELE_FORMAT_CC_4F"));
            }
        }

        /// <summary>
        /// An item with a null or empty format falls back to Standard IR. Variables are cloned one
        /// by one, so the grid edits copies and the item keeps its values until SaveData.
        /// </summary>
        private void FillData()
        {
            TeleFormat = string.IsNullOrEmpty(mContext.TeleFormat) ?
                GeneralMethods.mResourceManager.GetString("TELE_FORMAT_STANDARD_IR") :
                mContext.TeleFormat;

            DataLength = mContext.DataLength;
            TeleVars = mContext.TeleVars.Count() > 0 ?
                                new ObservableCollection<TeleVar>(mContext.TeleVars.Select(teleVar => (TeleVar)teleVar.Clone())) :
                                new ObservableCollection<TeleVar>();
        }

        /// <summary>
        /// Save is enabled only while at least one variable row exists, for example 0 rows gives
        /// false and 1 row gives true.
        /// </summary>
        private void RefreshSaveButtonState()
        {
            SaveEnabled = TeleVars.Count > 0;
        }

        /// <summary>
        /// Gets min and max for the current format, formats them into the tooltip, and updates the
        /// first RangeValidator on txtDatalength's Text binding. The loop breaks after that first
        /// match, so any later RangeValidator keeps its old limits.
        /// </summary>
        private void SetDataLengthRange()
        {
            SimuGeneralMethods.GetRFTeleRanges(TeleFormat, out var min, out var max);
            DataLengthRangeMsg = string.Format(mResourceManager.GetString("TOOLTIP_TELEGRAM_DATALENGTH"), min, max);

            var bindingExpression = txtDatalength.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression != null)
            {
                foreach (var rules in bindingExpression.ParentBinding.ValidationRules)
                {
                    if (rules is RangeValidator rangeValidator)
                    {
                        rangeValidator.MinValue = min.ToString();
                        rangeValidator.MaxValue = max.ToString();
                        // Pushes the current text through the rules again, so a length that was
                        // valid under the old range but falls outside the new one is flagged at
                        // once.
                        bindingExpression.UpdateSource();
                        break;
                    }
                }
            }
        }

        #endregion

        #region Validator Helpers
        /// <summary>
        /// Walks the logical tree below parent and runs every validation rule on each bound
        /// property of visible, enabled elements. Each failure is marked with
        /// Validation.MarkInvalid so the error template shows, and its message is collected once. A
        /// hidden parent skips all checks and returns true.
        /// </summary>
        private bool Validate(UIElement parent)
        {
            var isValid = true;
            lstErrorMessages = new List<string>();
            if (parent.Visibility == Visibility.Visible)
            {
                FindBindingsRecursively(parent, (element, binding, dp) =>
                {
                    foreach (var rule in binding.ValidationRules)
                    {
                        if (element.Visibility == Visibility.Visible && element.IsEnabled == true)
                        {
                            // Rules receive the target property's current value, not the source
                            // value, and are evaluated with the current UI culture.
                            var result = rule.Validate(element.GetValue(dp), System.Globalization.CultureInfo.CurrentUICulture);
                            if (!result.IsValid)
                            {
                                if (isValid)
                                    isValid = false;
                                var bindingExpression = element.GetBindingExpression(dp);
                                var validationError = new ValidationError(rule, bindingExpression, result.ErrorContent, null);
                                Validation.MarkInvalid(bindingExpression, validationError);
                                if (result.ErrorContent != null)
                                {
                                    var errorMessage = result.ErrorContent.ToString();
                                    if (!lstErrorMessages.Contains(errorMessage))
                                        lstErrorMessages.Add(errorMessage);
                                }
                            }
                        }
                    }
                });
            }
            return isValid;
        }

        /// <summary>
        /// Called once for each bound dependency property that FindBindingsRecursively finds on a
        /// FrameworkElement.
        /// </summary>
        private delegate void FoundBindingCallbackDelegate(FrameworkElement element, Binding binding, DependencyProperty dp);

        /// <summary>
        /// Finds dependency properties by reflection over public static fields and properties,
        /// inherited ones included through FlattenHierarchy, so registrations such as
        /// TextBox.TextProperty from base classes are covered. Only plain Binding objects are
        /// reported, and only FrameworkElements reach the callback. It then recurses through
        /// logical children and skips any child that is not a DependencyObject.
        /// </summary>
        private void FindBindingsRecursively(DependencyObject element, FoundBindingCallbackDelegate callbackDelegate)
        {
            foreach (var memberInfo in element.GetType().GetMembers(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy))
            {
                DependencyProperty dependencyPropertyValue = null;
                if (memberInfo.MemberType == MemberTypes.Field)
                {
                    var fieldInfo = (FieldInfo)memberInfo;
                    if (typeof(DependencyProperty).IsAssignableFrom(fieldInfo.FieldType))
                    {
                        dependencyPropertyValue = (DependencyProperty)fieldInfo.GetValue(element);
                    }
                }
                else if (memberInfo.MemberType == MemberTypes.Property)
                {
                    var propertyInfo = (PropertyInfo)memberInfo;
                    if (typeof(DependencyProperty).IsAssignableFrom(propertyInfo.PropertyType))
                    {
                        dependencyPropertyValue = (DependencyProperty)propertyInfo.GetValue(element, null);
                    }
                }

                if (dependencyPropertyValue != null)
                {
                    var binding = BindingOperations.GetBinding(element, dependencyPropertyValue);
                    if (binding != null)
                    {
                        if (element is FrameworkElement fe)
                        {
                            callbackDelegate(fe, binding, dependencyPropertyValue);
                        }
                    }
                }
            }

            if ((element is FrameworkElement) || (element is FrameworkContentElement))
            {
                foreach (var child in LogicalTreeHelper.GetChildren(element))
                {
                    if (child is DependencyObject subElement)
                    {
                        FindBindingsRecursively(subElement, callbackDelegate);
                    }
                }
            }
        }

        #endregion

        #region Public Helpers
        /// <summary>
        /// Returns false and shows a warning naming the item when validation fails; returns true
        /// after writing the page's values into the item and confirming. Any exception is logged
        /// twice, once as a user-facing message and once with the exception itself, and the method
        /// returns false.
        /// </summary>
        public bool SaveData()
        {
            try
            {
                // The || short-circuits, so the variable mapping check only runs when every
                // binding rule has passed.
                if (!Validate(mainGrid) || !SimuTools.ValidateMappingVariables(dataGridTeleVars, false))
                {
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                                           string.Format(mResourceManager.GetString("ERRMSG_UNABLE_SAVE_PAGE"), $"'{mContext.Name}'"),
                                           MessageBoxButton.OK,
                                           Ralsanix.Common.Infrastructure.MessageBoxImage.Warning,
                                           Application.Current.MainWindow,
                                           false);
                    return false;
                }

                mContext.TeleFormat = TeleFormat;
                mContext.DataLength = DataLength;
                // Cloning again keeps the item and the page from sharing TeleVar instances, so
                // later page edits cannot change saved data.
                mContext.TeleVars = TeleVars.Select(teleVar => (TeleVar)teleVar.Clone()).ToList();

                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                                       mResourceManager.GetString("MSG_TELEGRAM_DATA_SAVED"),
                                       MessageBoxButton.OK,
                                       Ralsanix.Common.Infrastructure.MessageBoxImage.Information,
                                       Application.Current.MainWindow,
                                       false);
            }
            catch (Exception e)
            {
                mRFTeleMapping.mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_SAVE_TELEGRAM_DATA"), null, true);
                mRFTeleMapping.mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, e, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// An invalid page counts as unsaved, and Validate marks the failing fields as a side
        /// effect. Otherwise the item and a clone patched with the page's format, length and
        /// variables are serialized with the same settings and their SHA-256 hashes are compared
        /// ordinally, so any serialized difference, including variable order or a description,
        /// reports a change.
        /// </summary>
        public bool HasUnsavedChanges()
        {
            if (!Validate(mainGrid))
            {
                return true;
            }

            var objectStr = JsonConvert.SerializeObject(mContext, Formatting.Indented, GeneralMethods.JsonSerializerSettings);
            var objectCopy = mContext.Clone() as IRFTeleMappingFeatureItem;

            objectCopy.TeleFormat = TeleFormat;
            objectCopy.DataLength = DataLength;
            objectCopy.TeleVars = TeleVars.Select(teleVar => teleVar.Clone() as TeleVar).ToList();
            var objectCopyStr = JsonConvert.SerializeObject(objectCopy, Formatting.Indented, GeneralMethods.JsonSerializerSettings);

            return !string.Equals(SimuGeneralMethods.ComputeSHA256Hash(objectStr),
                                  SimuGeneralMethods.ComputeSHA256Hash(objectCopyStr),
                                  StringComparison.Ordinal);
        }
        #endregion

        /// <summary>
        /// Raises PropertyChanged for the given name and does nothing when no one has subscribed.
        /// </summary>
        public void NotifyPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
