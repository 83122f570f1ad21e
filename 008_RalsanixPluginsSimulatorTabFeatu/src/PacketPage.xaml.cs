/*
 * Shows an editor page for one EthernetIP packet of an EthernetIPConfig, covering the CRC flag,
 * the packet length and a grid of variable mappings. The constructor copies the packet's values
 * into the page's properties and works on clones of its variables. Edits therefore stay in the
 * page until SaveData validates them and writes fresh clones back to the packet. Validation
 * combines the WPF binding rules found under mainGrid with the grid's ValidateMappingVariables,
 * which reruns when the CRC flag, the data length or a combo selection changes. A shared
 * EthernetIPValidationArgs object is published through SimuTools.Container and kept in step with
 * the CRC and transmit flags. HasUnsavedChanges compares SHA-256 hashes of the stored packet's
 * JSON and of a copy holding the page's values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource.EthernetIP;
using Ralsanix.PluginLoader;
using Ralsanix.Common.SimuResource;
using Ralsanix.Interfaces;
using Newtonsoft.Json;
using Brushes = System.Windows.Media.Brushes;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public partial class PacketPage : Page, INotifyPropertyChanged
    {
        #region Private Members

        private readonly ResourceManager mResourceManager;
        private readonly EthernetIPConfig mEthernetIPConfig;
        private IPacket mContext;
        private List<string> lstErrorMessages;

        /// <summary>
        /// One instance per page. The constructor publishes it through SimuTools.Container, and the
        /// CrcCalculation and IsTransmit setters update its flags, so any reader of that container
        /// sees this page's current state.
        /// </summary>
        private readonly EthernetIPValidationArgs ethernetIPValidationArgs = new EthernetIPValidationArgs();
        
        private bool mCrcCalculation;
        /// <summary>
        /// Filled by FillPacketLengthOptions with keys 1 to 4 for the 8, 16, 32 and 64 byte labels.
        /// </summary>
        private Dictionary<byte, string> mPacketLengthOptions = new Dictionary<byte, string>();

        private KeyValuePair<byte, string> mPacketLength;
        private ObservableCollection<EthernetIPVar> mEthernetIPVars;

        private List<string> mDataTypes;

        private bool mIsTransmit;
        private bool mIsReceive;
        private uint mDataLength;

        /// <summary>
        /// Starts true; RefreshSaveButtonState makes it depend on whether the grid holds any
        /// variables.
        /// </summary>
        private bool mSaveEnabled = true;

        #endregion

        #region Public Members

        public bool CrcCalculation
        {
            get { return mCrcCalculation; }
            set
            {
                if (value == mCrcCalculation)
                {
                    return;
                }

                mCrcCalculation = value;
                // The shared flag is updated before the mapping check runs, so that check sees the
                // new CRC setting.
                ethernetIPValidationArgs.IsCrcCalculationEnabled = mCrcCalculation;
                dataGridEthernetIPVars.ValidateMappingVariables(false);

                NotifyPropertyChange("CrcCalculation");
            }
        }

        public Dictionary<byte, string> PacketLengthOptions
        {
            get { return mPacketLengthOptions; }
            set
            {
                if (value == mPacketLengthOptions)
                {
                    return;
                }

                mPacketLengthOptions = value;
                NotifyPropertyChange("PacketLengthOptions");
            }
        }

        public KeyValuePair<byte, string> PacketLength
        {
            get { return mPacketLength; }
            // With no equality guard, every assignment, even of the same pair, recomputes
            // DataLength and raises the notification.
            set
            {
                mPacketLength = value;
                // The length is the first run of digits in the option's label; a label such as "32
                // Byte" gives 32. A label with no digits makes uint.Parse throw a FormatException.
                DataLength = uint.Parse(Regex.Match(mPacketLength.Value, @"\d+").Value);

                NotifyPropertyChange("PacketLength");
            }
        }

        public ObservableCollection<EthernetIPVar> EthernetIPVars
        {
            get { return mEthernetIPVars; }
            set
            {
                if (value == mEthernetIPVars)
                {
                    return;
                }

                mEthernetIPVars = value;
                NotifyPropertyChange("EthernetIPVars");
            }
        }

        public List<string> DataTypes
        {
            get { return mDataTypes; }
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

        public bool IsTransmit
        {
            get { return mIsTransmit; }
            set
            {
                // IsReceive is set to the opposite value before the equality guard, so the two
                // flags stay opposite even when IsTransmit is set to its current value. At
                // construction, setting IsTransmit to false still switches IsReceive to true.
                IsReceive = !value;

                if (value == mIsTransmit)
                {
                    return;
                }

                mIsTransmit = value;
                ethernetIPValidationArgs.IsTransmitPacket = mIsTransmit;
                NotifyPropertyChange("IsTransmit");
            }
        }

        public bool IsReceive
        {
            get { return mIsReceive; }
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

        public uint DataLength
        {
            get { return mDataLength; }
            set
            {
                if (value == mDataLength)
                {
                    return;
                }

                mDataLength = value;
                // The mapping variables are checked again against the new length after listeners
                // have been told of it.
                NotifyPropertyChange("DataLength");
                dataGridEthernetIPVars.ValidateMappingVariables(false);
            }
        }

        public bool SaveEnabled
        {
            get { return mSaveEnabled; }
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

        #region Constructor

        /// <summary>
        /// The order matters. InitializeComponent must come first because the CRC and length
        /// setters that FillData triggers use the data grid. The direction flags are set before
        /// FillData, and the shared validation args are published last, once they hold this
        /// packet's flags.
        /// </summary>
        public PacketPage(EthernetIPConfig ethernetIPConfig, IPacket context)
        {
            InitializeComponent();
            DataContext = this;

            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource",
                System.Reflection.Assembly.GetExecutingAssembly());

            mEthernetIPConfig = ethernetIPConfig;
            mContext = context;

            // Any packet that is not a TransmitPacket is treated as a receive packet.
            IsTransmit = mContext is TransmitPacket;

            FillPacketLengthOptions();
            // The two checksum types are left out of the selectable data types.
            DataTypes = SimuGeneralMethods.SimuDatatypes
                .Where(x => x.DataType != VarDataType.ChecksumCRC && x.DataType != VarDataType.ChecksumXOR)
                .Select(x => x.Name).ToList();

            FillData();
            SimuTools.Container = ethernetIPValidationArgs;
        }

        #endregion

        #region Button Clicks

        private void Button_Add_EthernetIPVar_Click(object sender, RoutedEventArgs e)
        {
            var ethernetIPVar = new EthernetIPVar();
            // The new empty row is selected so that Remove and Description act on it straight
            // away.
            EthernetIPVars.Add(ethernetIPVar);
            dataGridEthernetIPVars.SelectedItem = ethernetIPVar;
        }

        private void Button_Remove_EthernetIPVar_Click(object sender, RoutedEventArgs e)
        {
            var ethernetIPVar = dataGridEthernetIPVars.SelectedItem as EthernetIPVar;
            if (ethernetIPVar != null)
            {
                // Removing mapping
                EthernetIPVars.Remove(ethernetIPVar);
                // Items can be null, so the refresh is skipped in that case.
                dataGridEthernetIPVars.Items?.Refresh();
            }
        }

        #endregion

        #region GUI_VIEWMODEL Functions

        // Update Rev field of the clicked row with Checkbox state
        private void RevCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var checkbox = sender as CheckBox;

                if (checkbox != null)
                {
                    var ethernetIPVar = checkbox.DataContext as EthernetIPVar;
                    if (ethernetIPVar != null)
                    {
                        // IsChecked.Value throws when a three-state box is indeterminate; the
                        // exception is caught and logged below.
                        ethernetIPVar.Rev = checkbox.IsChecked.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors in these grid handlers are logged through the plugin's Result instead of
                // being rethrown into the WPF event loop.
                mEthernetIPConfig.mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
            }
        }

        private void VarComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var varComboBox = sender as ComboBox;

                if (varComboBox != null)
                {
                    // Fill Variable Combo options
                    var ethernetIPVar = varComboBox.DataContext as EthernetIPVar;
                    if (ethernetIPVar != null)
                    {
                        // The variable choices depend on the row's data type and on whether the
                        // packet transmits or receives.
                        varComboBox.ItemsSource = SimuTools.GetSimuVariables(ethernetIPVar.DataType, IsTransmit, IsReceive);
                        dataGridEthernetIPVars.ValidateMappingVariables(true);
                    }
                }
            }
            catch (Exception ex)
            {
                mEthernetIPConfig.mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
            }
        }

        private void DataTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var varComboBox = sender as ComboBox;

                if (varComboBox?.DataContext is EthernetIPVar rowItem)
                {
                    // ContainerFromItem returns null for a row whose container has not been
                    // generated, and then no combo is updated.
                    var ethernetIPVar = dataGridEthernetIPVars.ItemContainerGenerator.ContainerFromItem(rowItem);
                    if (ethernetIPVar != null)
                    {
                        // Update SimuVariable Field Options
                        var cmbVarName = ethernetIPVar.FindChild<ComboBox>("cmbVariables");
                        // The options are rebuilt from the data type just selected. A null
                        // SelectedItem throws here, and the exception is logged.
                        cmbVarName.ItemsSource = SimuTools.GetSimuVariables(varComboBox.SelectedItem.ToString(),
                            IsTransmit, IsReceive); ;
                        dataGridEthernetIPVars.ValidateMappingVariables(true);
                    }
                }
            }
            catch (Exception ex)
            {
                mEthernetIPConfig.mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
            }
        }

        private void VariableComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                dataGridEthernetIPVars.ValidateMappingVariables(true);
            }
            catch (Exception ex)
            {
                mEthernetIPConfig.mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
            }
        }

        private void Button_Description_Click(object sender, RoutedEventArgs e)
        {
            var selectedVariable = dataGridEthernetIPVars.SelectedItem as EthernetIPVar;

            if (selectedVariable != null)
            {
                var txtVarDescription = new TextBox
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    TextWrapping = TextWrapping.Wrap,
                    AcceptsReturn = true,
                    AcceptsTab = true,
                    Template = SimuGeneralMethods.CreateTextBoxCustomTemplate(),
                    DataContext = selectedVariable
                };

                // The text box is bound to the selected row object, which is one of the page's
                // clones, so description edits reach the packet only through SaveData.
                var dsBinding = new System.Windows.Data.Binding("Description");
                txtVarDescription.SetBinding(TextBox.TextProperty, dsBinding);

                var winDescription = new Window
                {
                    Width = 800,
                    Height = 450,
                    Title = mResourceManager.GetString("HEADER_DESCRIPTION"),
                    ResizeMode = ResizeMode.NoResize,
                    Topmost = true,
                    Content = txtVarDescription
                };

                // The description window is modal, so the page waits until it closes.
                winDescription.ShowDialog();
            }
        }

        #endregion

        #region Save/Reset

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            // Reset hands the unchanged stored packet to the config's ShowPage. Nothing the page
            // edited has touched mContext before a successful save.
            mEthernetIPConfig.ShowPage(mContext);
        }

        #endregion

        #region Private Methods

        private void FillData()
        {
            // These go through the property setters, so the shared args, DataLength and the
            // mapping check all update.
            CrcCalculation = mContext.CrcCalculation;
            PacketLength = mContext.PacketLength;

            // The grid edits deep clones, so changes stay off the stored packet until saved; a
            // packet with no variables gives an empty collection.
            EthernetIPVars = mContext.EthernetIPVars.Count() > 0 ?
                new ObservableCollection<EthernetIPVar>(mContext.EthernetIPVars.Select(ethernetIPVar => (EthernetIPVar)ethernetIPVar.Clone())) :
                new ObservableCollection<EthernetIPVar>();
        }

        private void FillPacketLengthOptions()
        {
            // The byte keys 1 to 4 are what PacketLength stores; the label text is what DataLength
            // is parsed from.
            PacketLengthOptions = new Dictionary<byte, string>
            {
                {1, mResourceManager.GetString("OPTION_8_BYTE") },
                {2, mResourceManager.GetString("OPTION_16_BYTE") },
                {3, mResourceManager.GetString("OPTION_32_BYTE") },
                {4, mResourceManager.GetString("OPTION_64_BYTE") }
            };
        }

        private void RefreshSaveButtonState()
        {
            SaveEnabled = EthernetIPVars.Count > 0;
        }

        #endregion

        #region Validation Methods

        /// <summary>
        /// Runs the binding rules of visible, enabled elements under parent, marks each failure on
        /// its binding and collects distinct messages. It returns false if any rule failed, and
        /// true without checking when parent is hidden.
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
                    // blocks a save.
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
                            Validation.MarkInvalid(bindingExpression, validationError);

                            if (isRuleValid.ErrorContent != null)
                            {
                                var strMessage = isRuleValid.ErrorContent.ToString();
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
        /// Reflects over the element type's public static DependencyProperty fields and properties,
        /// including inherited ones. It calls the callback for each bound property of a
        /// FrameworkElement, then recurses through logical children only.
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

            if (element is FrameworkElement || element is FrameworkContentElement)
            {
                // Iterate children
                foreach (var el in LogicalTreeHelper.GetChildren(element))
                {
                    // Logical children that are not DependencyObjects, such as strings, carry no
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

        #region General Methods

        /// <summary>
        /// Returns true only when both checks pass and the values are written to the packet. On
        /// invalid input it warns, naming the packet in quotes, and returns false. Because of
        /// short-circuiting, the grid mapping check does not run when binding validation has
        /// already failed.
        /// </summary>
        public bool SaveData()
        {
            try
            {
                if (!Validate(mainGrid) || !dataGridEthernetIPVars.ValidateMappingVariables(false))
                {
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                        string.Format(mResourceManager.GetString("ERRMSG_UNABLE_SAVE_PAGE"), "'" + mContext.Name + "'"),
                        MessageBoxButton.OK, MessageBoxImage.Warning,
                        Application.Current.MainWindow, false);

                    return false;
                }

                mContext.CrcCalculation = CrcCalculation;
                mContext.PacketLength = PacketLength;
                // The values are cloned again so that later edits in the page do not change the
                // saved packet.
                mContext.EthernetIPVars = EthernetIPVars.Select(ethernetIPVar => (EthernetIPVar)ethernetIPVar.Clone()).ToList();

                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                        mResourceManager.GetString("MSG_PACKET_DATA_SAVED"),
                        MessageBoxButton.OK, MessageBoxImage.Information,
                        Application.Current.MainWindow);
            }
            catch (Exception ex)
            {
                // Any exception logs the localized save-error message first, then the exception
                // details, and the save reports false.
                mEthernetIPConfig.mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_SAVE_PACKET_DATA"), null, true);
                mEthernetIPConfig.mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reports unsaved changes whenever binding validation fails; note that Validate also marks
        /// the failing fields as a side effect. Otherwise it clones the stored packet and replaces
        /// only the CRC flag, packet length and variables with the page's values. The two JSON
        /// texts are then compared by SHA-256 hash, so any difference in those three values counts
        /// as a change.
        /// </summary>
        public bool HasUnsavedChanges()
        {
            if (!Validate(mainGrid))
            {
                return true;
            }

            var contextJson = JsonConvert.SerializeObject(mContext, Formatting.Indented, GeneralMethods.JsonSerializerSettings);

            // Cloning the stored packet keeps every field the page does not edit the same in both
            // serialized texts.
            var cloneContext = mContext.Clone() as IPacket;
            cloneContext.CrcCalculation = CrcCalculation;
            cloneContext.PacketLength = PacketLength;
            cloneContext.EthernetIPVars = EthernetIPVars.Select(ethernetIPVar => (EthernetIPVar)ethernetIPVar.Clone()).ToList();
            var viewModelJson = JsonConvert.SerializeObject(cloneContext, Formatting.Indented, GeneralMethods.JsonSerializerSettings);

            // The hex hashes are compared ordinally; identical JSON gives identical hashes and
            // therefore no unsaved changes.
            return !string.Equals(SimuGeneralMethods.ComputeSHA256Hash(contextJson), SimuGeneralMethods.ComputeSHA256Hash(viewModelJson), StringComparison.Ordinal);
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
