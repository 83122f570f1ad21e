/*
 * An editor page for one Profinet packet. The constructor binds the view to itself and loads a
 * working copy of the packet's CRC flag, length choice and cloned variable list. It also hands its
 * ProfinetValidationArgs to SimuTools as shared state. Property setters raise PropertyChanged, and
 * the CRC and data-length setters rerun SimuTools.ValidateMappingVariables over the grid. SaveData
 * checks bindings under mainGrid and the variable mappings before it copies cloned values back
 * into the packet. HasUnsavedChanges compares SHA-256 hashes of the JSON for the stored packet and
 * for a clone that carries the edited values.
 */
namespace Ralsanix.Plugins.SimulatorTabFeature
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Markup;
    using Ralsanix.Common;
    using Ralsanix.Common.Infrastructure;
    using Ralsanix.Common.SimuResource;
    using Ralsanix.Common.SimuResource.Profinet;
    using Ralsanix.Interfaces;
    using Ralsanix.PluginLoader;
    using Newtonsoft.Json;
    using Button = System.Windows.Controls.Button;
    using CheckBox = System.Windows.Controls.CheckBox;
    using ComboBox = System.Windows.Controls.ComboBox;
    using DataGrid = System.Windows.Controls.DataGrid;
    using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;
    using Window = System.Windows.Window;

    public partial class PacketInfo : INotifyPropertyChanged
    {
        private readonly ResourceManager mResourceManager;
        private readonly ProfinetConfig mProfinetConfig;
        /// <summary>
        /// Shared with SimuTools through SimuTools.Container in the constructor; the CrcCalculation
        /// and IsTransmit setters keep its flags current so mapping validation sees the page's
        /// state.
        /// </summary>
        private readonly ProfinetValidationArgs profinetValidationArgs = new ProfinetValidationArgs();
        /// <summary>
        /// The packet being edited. FillData reads it, and only SaveData writes back to it, so grid
        /// edits stay local until a save.
        /// </summary>
        private IPacket mContext;
        /// <summary>
        /// Rebuilt on every Validate call; holds each distinct error text from that pass once.
        /// </summary>
        private List<string> lstErrorMessages;
        private bool mCrcCalculation;
        /// <summary>
        /// Keys 1 to 4, each mapped to a localized length label by FillPacketLengthOptions.
        /// </summary>
        private Dictionary<byte, string> mPacketLengthOptions = new Dictionary<byte, string>();
        private KeyValuePair<byte, string> mPacketLength;
        private ObservableCollection<ProfinetVar> mProfinetVars;
        private List<string> mDataTypes;
        private bool mIsTransmit;
        private bool mIsReceive;
        /// <summary>
        /// Derived from the digits in the selected PacketLength label, not set directly by
        /// FillData.
        /// </summary>
        private uint mDataLength;
        private bool mSaveEnabled = true;

        /// <summary>
        /// InitializeComponent must run first because FillData's CrcCalculation and PacketLength
        /// setters revalidate dataGridProfinetVars. IsTransmit is set before FillData so the
        /// validation flags already match the packet's direction.
        /// </summary>
        public PacketInfo(ProfinetConfig profinetConfig, IPacket context)
        {
            // This call is required by the designer.
            InitializeComponent();

            DataContext = this;

            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", Assembly.GetExecutingAssembly());
            mProfinetConfig = profinetConfig;

            mContext = context;
            // For a non-transmit packet, false equals the default field value, so the setter
            // returns early; it has already set IsReceive to true by then.
            IsTransmit = mContext is TransmitPacket;
            FillPacketLengthOptions();
            // CRC16 and CRC32 are left out, so no grid row can be given a checksum type.
            DataTypes = SimuGeneralMethods.SimuDatatypes.Where(x => x.DataType != VarDataType.CRC16 && x.DataType != VarDataType.CRC32).Select(x => x.Name).ToList();
            FillData();

            SimuTools.Container = profinetValidationArgs;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A real change updates the shared validation flag and then revalidates every grid row,
        /// because the mapping check reads that flag.
        /// </summary>
        public bool CrcCalculation
        {
            get => mCrcCalculation;
            set
            {
                if (value == mCrcCalculation)
                {
                    return;
                }

                mCrcCalculation = value;
                profinetValidationArgs.IsCrcCalculationEnabled = mCrcCalculation;
                SimuTools.ValidateMappingVariables(dataGridProfinetVars, false);
                NotifyPropertyChange(nameof(CrcCalculation));
            }
        }

        public Dictionary<byte, string> PacketLengthOptions
        {
            get => mPacketLengthOptions;
            set
            {
                if (value == mPacketLengthOptions)
                {
                    return;
                }

                mPacketLengthOptions = value;
                NotifyPropertyChange(nameof(PacketLengthOptions));
            }
        }

        /// <summary>
        /// There is no equality guard, so every assignment reparses DataLength. A label whose first
        /// run of digits is 32 gives 32. A label with no digits makes uint.Parse throw
        /// FormatException, and a null label makes Regex.Match throw.
        /// </summary>
        public KeyValuePair<byte, string> PacketLength
        {
            get => mPacketLength;
            set
            {
                mPacketLength = value;
                DataLength = uint.Parse(Regex.Match(mPacketLength.Value, @"\d+").Value, CultureInfo.InvariantCulture);
                NotifyPropertyChange("PacketLength");
            }
        }

        public ObservableCollection<ProfinetVar> ProfinetVars
        {
            get => mProfinetVars;
            set
            {
                if (value == mProfinetVars)
                {
                    return;
                }

                mProfinetVars = value;
                NotifyPropertyChange(nameof(ProfinetVars));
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
                NotifyPropertyChange(nameof(DataTypes));
            }
        }

        /// <summary>
        /// IsReceive is assigned before the early return, so it stays the complement even when the
        /// value is unchanged. Only a real change reaches the validation flag and the notification.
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
                profinetValidationArgs.IsTransmitPacket = mIsTransmit;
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

        /// <summary>
        /// Notifies first, then revalidates the grid, because the mapping check depends on the new
        /// length.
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
                SimuTools.ValidateMappingVariables(dataGridProfinetVars, false);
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

        /// <summary>
        /// Public so outside callers can raise notifications; with no subscribers the
        /// null-conditional makes it a no-op.
        /// </summary>
        public void NotifyPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The new row is appended to the working collection and then selected, so Remove or
        /// Description act on it straight away.
        /// </summary>
        private void Button_Add_ProfinetVar_Click(object sender, RoutedEventArgs e)
        {
            ProfinetVar profinetVar = new ProfinetVar();
            ProfinetVars.Add(profinetVar);

            dataGridProfinetVars.SelectedItem = profinetVar;
        }

        /// <summary>
        /// Does nothing unless a ProfinetVar row is selected; the items view is refreshed after the
        /// removal.
        /// </summary>
        private void Button_Remove_ProfinetVar_Click(object sender, RoutedEventArgs e)
        {
            if (dataGridProfinetVars.SelectedItem is ProfinetVar profinetVar)
            {
                ProfinetVars.Remove(profinetVar);
                dataGridProfinetVars.Items?.Refresh();
            }
        }

        /// <summary>
        /// Copies the checkbox state to its row item. An indeterminate checkbox makes
        /// IsChecked.Value throw InvalidOperationException; the catch logs it through the simulator
        /// plugin.
        /// </summary>
        private void RevCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox revCheckBox = sender as CheckBox;
                if (revCheckBox != null)
                {
                    ProfinetVar profinetVar = revCheckBox.DataContext as ProfinetVar;
                    if (profinetVar != null)
                    {
                        profinetVar.Rev = revCheckBox.IsChecked.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                mProfinetConfig.mSimulatorPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex);
            }
        }

        /// <summary>
        /// Each variable combo box gets its choices when it loads, filtered by its row's data type
        /// and the packet direction. The grid is then revalidated with the second argument set to
        /// true.
        /// </summary>
        private void VarComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ComboBox varComboBox = sender as ComboBox;
                if (varComboBox != null)
                {
                    ProfinetVar profinetVar = varComboBox.DataContext as ProfinetVar;
                    if (profinetVar != null)
                    {
                        varComboBox.ItemsSource = SimuTools.GetSimuVariables(profinetVar.DataType, IsTransmit, IsReceive);
                        SimuTools.ValidateMappingVariables(dataGridProfinetVars, true);
                    }
                }
            }
            catch (Exception ex)
            {
                mProfinetConfig.mSimulatorPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex);
            }
        }

        /// <summary>
        /// ContainerFromItem returns null for a row that has no generated container, and then
        /// nothing is updated. Otherwise the row's cmbVariables list is reloaded for the newly
        /// selected type name.
        /// </summary>
        private void DataTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cmbDataType = sender as ComboBox;

                if (cmbDataType?.DataContext is ProfinetVar rowItem)
                {
                    DependencyObject row = dataGridProfinetVars.ItemContainerGenerator.ContainerFromItem(rowItem);
                    if (row != null)
                    {
                        ComboBox cmbVariables = row.FindChild<ComboBox>("cmbVariables");
                        cmbVariables.ItemsSource = SimuTools.GetSimuVariables(cmbDataType.SelectedItem.ToString(), IsTransmit, IsReceive);
                        SimuTools.ValidateMappingVariables(dataGridProfinetVars, true);
                    }
                }
            }
            catch (Exception ex)
            {
                mProfinetConfig.mSimulatorPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex);
            }
        }

        /// <summary>
        /// Any change of mapped variable reruns the grid-wide mapping check so row errors stay
        /// current.
        /// </summary>
        private void VariableComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                SimuTools.ValidateMappingVariables(dataGridProfinetVars, true);
            }
            catch (Exception ex)
            {
                mProfinetConfig.mSimulatorPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex);
            }
        }

        /// <summary>
        /// Opens a modal, topmost, fixed-size 800x450 editor for the selected row's Description.
        /// The binding writes into the working clone, so the packet changes only when SaveData
        /// runs.
        /// </summary>
        private void Button_Description_Click(object sender, RoutedEventArgs e)
        {
            ProfinetVar profinetVar = dataGridProfinetVars.SelectedItem as ProfinetVar;

            if (profinetVar != null)
            {
                var txtBox = new TextBox
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    TextWrapping = TextWrapping.Wrap,
                    AcceptsReturn = true,
                    AcceptsTab = true,
                    Template = SimuGeneralMethods.CreateTextBoxCustomTemplate(),
                    DataContext = profinetVar
                };

                // A Binding without an explicit Mode on TextBox.Text is two-way by default, so
                // typed text flows back to Description.
                var binding = new Binding
                {
                    Path = new PropertyPath("Description")
                };

                txtBox.SetBinding(TextBox.TextProperty, binding);

                var window = new Window
                {
                    Width = 800,
                    Height = 450,
                    Title = mResourceManager.GetString("HEADER_DESCRIPTION"),
                    ResizeMode = ResizeMode.NoResize,
                    Topmost = true,
                    Content = txtBox
                };

                window.ShowDialog();
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveData();
        }

        /// <summary>
        /// Calls ShowPage on the owning config with the same packet instead of resetting fields
        /// here.
        /// </summary>
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            mProfinetConfig.ShowPage(mContext);
        }

        /// <summary>
        /// Each variable is cloned so grid edits never touch the packet's own objects. An empty
        /// source list still yields a fresh, empty collection.
        /// </summary>
        private void FillData()
        {
            CrcCalculation = mContext.CrcCalculation;
            PacketLength = mContext.PacketLength;
            ProfinetVars = mContext.ProfinetVars.Count() > 0 ? new ObservableCollection<ProfinetVar>(mContext.ProfinetVars.Select(profinetVar => (ProfinetVar)profinetVar.Clone())) : new ObservableCollection<ProfinetVar>();
        }

        private void FillPacketLengthOptions()
        {
            // The keys are the byte values stored in the packet's PacketLength, and each value is
            // a resource label.
            PacketLengthOptions = new Dictionary<byte, string>
            {
                { 1, mResourceManager.GetString("OPTION_8_BYTE") },
                { 2, mResourceManager.GetString("OPTION_16_BYTE") },
                { 3, mResourceManager.GetString("OPTION_32_BYTE") },
                { 4, mResourceManager.GetString("OPTION_64_BYTE") }
            };
        }

        /// <summary>
        /// Save is enabled only while the grid holds at least one row.
        /// </summary>
        private void RefreshSaveButtonState()
        {
            SaveEnabled = ProfinetVars.Count > 0;
        }

        /// <summary>
        /// Returns true without checking anything when the parent is not visible. Otherwise it
        /// checks every rule on every binding found beneath the parent, skipping hidden or disabled
        /// elements. It does not stop at the first failure, so every bad field is marked.
        /// </summary>
        private bool Validate(UIElement parent)
        {
            var isValid = true;
            lstErrorMessages = new List<string>();

            if (parent.Visibility == Visibility.Visible)
            {
                FindBindingsRecursively(parent, (FrameworkElement element, Binding binding, DependencyProperty dp) =>
                {
                    foreach (ValidationRule validationRule in binding.ValidationRules)
                    {
                        if (element.Visibility == Visibility.Visible && element.IsEnabled)
                        {
                            // The rule checks the element's current property value directly,
                            // without pushing it through the binding.
                            ValidationResult validationResult = validationRule.Validate(element.GetValue(dp), CultureInfo.CurrentUICulture);
                            if (!validationResult.IsValid)
                            {
                                if (isValid)
                                {
                                    isValid = false;
                                }

                                BindingExpression bindingExpression = element.GetBindingExpression(dp);
                                var error = new ValidationError(validationRule, bindingExpression, validationResult.ErrorContent, null);
                                // Marking the binding invalid is what makes WPF show the error on
                                // that control, even though no value was updated.
                                Validation.MarkInvalid(bindingExpression, error);

                                if (validationResult.ErrorContent != null)
                                {
                                    var errorMessage = validationResult.ErrorContent.ToString();

                                    // The same message from several fields is stored only once.
                                    if (!lstErrorMessages.Contains(errorMessage))
                                    {
                                        lstErrorMessages.Add(errorMessage);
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
        /// Callback invoked once per bound dependency property found during the tree walk.
        /// </summary>
        private delegate void FoundBindingCallbackDelegate(FrameworkElement element, Binding binding, DependencyProperty dp);

        /// <summary>
        /// Reflects over the public static fields and properties of the element's type, including
        /// inherited ones through FlattenHierarchy. Members whose type is DependencyProperty are
        /// taken as property identifiers, and the Binding on each is handed to the callback. Only
        /// properties declared on the element's own type or its base types are found this way.
        /// </summary>
        private void FindBindingsRecursively(DependencyObject element, FoundBindingCallbackDelegate callbackDelegate)
        {
            foreach (MemberInfo member in element.GetType().GetMembers(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy))
            {
                DependencyProperty dp = null;
                if (member.MemberType == MemberTypes.Field)
                {
                    if (typeof(DependencyProperty).IsAssignableFrom(((FieldInfo)member).FieldType))
                    {
                        dp = (DependencyProperty)((FieldInfo)member).GetValue(element);
                    }
                }
                else if (member.MemberType == MemberTypes.Property)
                {
                    if (typeof(DependencyProperty).IsAssignableFrom(((PropertyInfo)member).PropertyType))
                    {
                        dp = (DependencyProperty)((PropertyInfo)member).GetValue(element, null);
                    }
                }
                if (dp != null)
                {
                    Binding binding = BindingOperations.GetBinding(element, dp);
                    // The callback needs a FrameworkElement for Visibility, IsEnabled and
                    // GetBindingExpression, so bindings on other element kinds are skipped.
                    if (binding != null && element is FrameworkElement frameworkElement)
                    {
                        callbackDelegate(frameworkElement, binding, dp);
                    }
                }
            }

            // Recursion follows the logical tree only, and only through framework elements and
            // framework content elements.
            if (element is FrameworkElement || element is FrameworkContentElement)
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

        /// <summary>
        /// Because of the || short-circuit, the mapping check runs only when binding validation
        /// passes. Either failure shows a message naming the packet and returns false without
        /// writing anything.
        /// </summary>
        public bool SaveData()
        {
            try
            {
                if (!Validate(mainGrid) || !SimuTools.ValidateMappingVariables(dataGridProfinetVars, false))
                {
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), string.Format(mResourceManager.GetString("ERRMSG_UNABLE_SAVE_PAGE"), $"'{mContext.Name}'"), MessageBoxButton.OK, MessageBoxImage.Exclamation, Application.Current.MainWindow);
                    return false;
                }

                mContext.CrcCalculation = CrcCalculation;
                mContext.PacketLength = PacketLength;
                // Storing clones keeps the packet independent of the grid rows, which stay
                // editable after the save.
                mContext.ProfinetVars = ProfinetVars.Select(profinetVar => (ProfinetVar)profinetVar.Clone()).ToList();

                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_PACKET_DATA_SAVED"), MessageBoxButton.OK, MessageBoxImage.Information, Application.Current.MainWindow);
            }
            catch (Exception ex)
            {
                // A failed save is reported twice: once with a localized message and once with the
                // exception itself.
                mProfinetConfig.mSimulatorPlugin.Result(EnumLogLevel.ERROR, mResourceManager.GetString("ERROR_SAVE_PACKET_DATA"), null, true);
                mProfinetConfig.mSimulatorPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex);

                return false;
            }

            return true;
        }

        /// <summary>
        /// An invalid form always counts as unsaved. Otherwise the edited values go onto a clone of
        /// the packet, so the stored packet is left untouched while the two are compared.
        /// </summary>
        public bool HasUnsavedChanges()
        {
            if (!Validate(mainGrid))
            {
                return true;
            }

            // Both sides are serialized with the same settings, so any difference in the
            // serialized output counts as a change, including a different order of the variables.
            var contextHash = JsonConvert.SerializeObject(mContext, Formatting.Indented, GeneralMethods.JsonSerializerSettings);

            var updatedPacket = (IPacket)mContext.Clone();
            updatedPacket.CrcCalculation = CrcCalculation;
            updatedPacket.PacketLength = PacketLength;
            updatedPacket.ProfinetVars = ProfinetVars.Select(profinetVar => (ProfinetVar)profinetVar.Clone()).ToList();

            var updatedContextHash = JsonConvert.SerializeObject(updatedPacket, Formatting.Indented, GeneralMethods.JsonSerializerSettings);

            // Hashes are compared with an ordinal string comparison, so any difference in the JSON
            // text gives true.
            return !string.Equals(contextHash.ComputeSHA256Hash(), updatedContextHash.ComputeSHA256Hash(), StringComparison.Ordinal);
        }
    }
}
