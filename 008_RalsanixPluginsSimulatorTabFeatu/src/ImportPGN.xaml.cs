/*
 * A WPF dialog that lets the user pick a PGN from a library file and add a copy of it to the
 * transmit or receive list passed in as the context. The constructor works out the direction from
 * the context's type and fills the library combo box from the files in the library folder.
 * Choosing a library loads its PGNs on a BackgroundWorker while a modal progress bar is shown, and
 * completion binds a filtered view of the cached PGNs to the grid. Selecting a PGN sets which
 * address fields can be edited. OK validates the bound controls, clones the PGN, fills in its
 * addresses and adds it, closing the window only when the add reports no error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource;
using Ralsanix.Common.SimuResource.J1939;
using static System.String;
using static System.StringComparison;
using BindingFlags = System.Reflection.BindingFlags;
using Binding = System.Windows.Data.Binding;
using ProgressBar = Ralsanix.Common.Infrastructure.ProgressBar;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Interaction logic for ImportPGN.xaml
    /// </summary>
    public partial class ImportPGN : INotifyPropertyChanged
    {
        /// <summary>
        /// Every user-facing string, format and file filter is looked up by key from the
        /// SimulatorResource resources embedded in this assembly.
        /// </summary>
        private readonly ResourceManager mResourceManager;
        private readonly J1939 mJ1939;
        /// <summary>
        /// The TransmitPGNs or ReceivePGNs collection that the imported PGN is added to; its
        /// runtime type chooses transmit or receive behaviour throughout the dialog.
        /// </summary>
        private object mContext;
        /// <summary>
        /// Created each time a library load starts and closed by BgWorker_RunWorkerCompleted, so
        /// those two handlers share this field.
        /// </summary>
        private ProgressBar pgBar;
        /// <summary>
        /// Replaced with a new list on each Validate call and holds each distinct validation
        /// message once.
        /// </summary>
        private List<string> lstErrorMessages;
        private ICollectionView mPGNsCollectionView;

        private bool mIsTransmit;
        private bool mIsReceive;
        private bool mAny;
        private bool mAnyEnabled;
        private string mFilterText;
        private bool mDestinationAddressEnabled;
        private bool mSourceAddressEnabled;
        private string mSourceAddressRangeMsg;
        private string mDestinationAddress;
        private string mSourceAddress;
        private bool mLibraryLabelVisible;
        private string mLibraryLabelText;

        public ICollectionView PGNsCollectionView
        {
            get => mPGNsCollectionView;
            set
            {
                if (value == mPGNsCollectionView) return;
                mPGNsCollectionView = value;
                NotifyPropertyChange("PGNsCollectionView");
            }
        }

        public bool IsTransmit
        {
            get => mIsTransmit;
            set
            {
                // IsReceive is set before the early return, so the two flags stay opposite even
                // when IsTransmit is assigned its current value; for a receive context the
                // constructor's IsTransmit = false leaves mIsTransmit unchanged but still sets
                // IsReceive to true.
                IsReceive = !value;
                if (value == mIsTransmit) return;
                mIsTransmit = value;
                NotifyPropertyChange("IsTransmit");
            }
        }

        public bool IsReceive
        {
            get => mIsReceive;
            set
            {
                if (value == mIsReceive) return;
                mIsReceive = value;
                NotifyPropertyChange("IsReceive");
            }
        }

        public bool Any
        {
            get => mAny;
            set
            {
                if (value == mAny) return;
                mAny = value;
                NotifyPropertyChange("Any");
            }
        }

        public bool AnyEnabled
        {
            get => mAnyEnabled;
            set
            {
                if (value == mAnyEnabled) return;
                mAnyEnabled = value;
                NotifyPropertyChange("AnyEnabled");
            }
        }

        public string FilterText
        {
            get => mFilterText;
            set
            {
                if (value == mFilterText) return;
                mFilterText = value;
                // Reassigning Filter makes the view re-run PGNFilter, which reads FilterText, so
                // the field has to be updated first.
                PGNsCollectionView.Filter = PGNFilter;
                NotifyPropertyChange("FilterText");
            }
        }

        public bool DestinationAddressEnabled
        {
            get => mDestinationAddressEnabled;
            set
            {
                if (value == mDestinationAddressEnabled) return;
                mDestinationAddressEnabled = value;
                NotifyPropertyChange("DestinationAddressEnabled");
            }
        }

        public bool SourceAddressEnabled
        {
            get => mSourceAddressEnabled;
            set
            {
                if (value == mSourceAddressEnabled) return;
                mSourceAddressEnabled = value;
                NotifyPropertyChange("SourceAddressEnabled");
            }
        }

        public string SourceAddressRangeMsg
        {
            get => mSourceAddressRangeMsg;
            set
            {
                if (value == mSourceAddressRangeMsg) return;
                mSourceAddressRangeMsg = value;
                NotifyPropertyChange("SourceAddressRangeMsg");
            }
        }

        public string DestinationAddress
        {
            get => mDestinationAddress;
            set
            {
                if (value == mDestinationAddress) return;
                mDestinationAddress = value;
                NotifyPropertyChange("DestinationAddress");
            }
        }

        public string SourceAddress
        {
            get => mSourceAddress;
            set
            {
                if (value == mSourceAddress) return;
                mSourceAddress = value;
                NotifyPropertyChange("SourceAddress");
            }
        }

        public bool LibraryLabelVisible
        {
            get => mLibraryLabelVisible;
            set
            {
                if (value == mLibraryLabelVisible) return;
                mLibraryLabelVisible = value;
                NotifyPropertyChange("LibraryLabelVisible");
            }
        }

        public string LibraryLabelText
        {
            get => mLibraryLabelText;
            set
            {
                if (value == mLibraryLabelText) return;
                mLibraryLabelText = value;
                NotifyPropertyChange("LibraryLabelText");
            }
        }

        public ImportPGN(J1939 j1939, object context)
        {
            InitializeComponent();
            // The XAML bindings resolve against the properties of this window, which is why every
            // setter raises PropertyChanged.
            DataContext = this;

            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource",
                Assembly.GetExecutingAssembly());

            //Assigning the contect having the details about the TabItem (transmit/receive) selected 
            mJ1939 = j1939;
            mContext = context;

            // Any context that is not a TransmitPGNs is treated as receive.
            IsTransmit = mContext is TransmitPGNs;
            // The initial range message is formatted with the full byte range, 0 to 255; selecting
            // a transmit PGN may narrow it later.
            SourceAddressRangeMsg = Format(mResourceManager.GetString("INFOMSG_J1939_SA"), byte.MinValue.ToString(),
                byte.MaxValue.ToString());
            Title = mJ1939.GetWindowName(mResourceManager.GetString("TITLE_IMPORT_PGN"), IsTransmit);

            // This must follow InitializeComponent because it fills cmbLibrary, and selecting the
            // first entry there can start a load before the window is shown.
            AddLibraryOptions();
        }

        private void CmbLibrary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Calling the load library on background thread.
            if (cmbLibrary.SelectedItem == null)
                return;
            var bgWorker = new BackgroundWorker();
            bgWorker.DoWork += BgWorker_DoWork;
            bgWorker.RunWorkerCompleted += BgWorker_RunWorkerCompleted;
            // The argument is the library name, which is the file name without its extension as
            // added by AddLibraryOptions.
            bgWorker.RunWorkerAsync(cmbLibrary.SelectedItem.ToString());

            //Displaying the ProgressBar streight away from the starting the BgWorker
            Window owner = this;
            // While the window is not yet loaded, as during construction, it cannot own a dialog,
            // so mJ1939 is used as the owner instead. The worker is started before ShowDialog
            // because ShowDialog blocks until RunWorkerCompleted closes the bar.
            pgBar = new ProgressBar {Owner = IsLoaded ? owner : mJ1939, Message = mResourceManager.GetString("MSG_LOADING_PGNS")};
            pgBar.ShowDialog();
        }

        /// <summary>
        /// An empty filter passes every item and a non-IPGN item never passes. Name and hex number
        /// are matched as case-insensitive substrings, and the decimal number is matched as a plain
        /// substring of its string form; for example, filter "61" matches a PGN whose NumberDecimal
        /// is 61444.
        /// </summary>
        private bool PGNFilter(object obj)
        {
            if (IsNullOrEmpty(FilterText)) return true;
            if (!(obj is IPGN pgn)) return false;
            if (pgn.Name.IndexOf(FilterText, OrdinalIgnoreCase) >= 0 ||
                pgn.NumberDecimal.ToString().Contains(FilterText) ||
                pgn.NumberHex.IndexOf(FilterText, OrdinalIgnoreCase) >= 0)
                return true;
            return false;
        }

        private void DatagridPGNs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!(sender is DataGrid datagrid)) return;
                if (datagrid.SelectedItem == null) return;
                if (datagrid.SelectedItem is IPGN pgn)
                {
                    switch (pgn)
                    {
                        case TransmitPGN p:
                        {
                            // When IsBroadcast returns true, the destination field is enabled and
                            // blanked for user entry; otherwise it is disabled and preset to the
                            // STR_255_BROADCAST resource text.
                            DestinationAddressEnabled = mJ1939.IsBroadcast(p.NumberDecimal);
                            DestinationAddress = DestinationAddressEnabled ? Empty : mResourceManager.GetString("STR_255_BROADCAST");

                            //Source Address
                            if (mContext is TransmitPGNs transmitPGNs && transmitPGNs.Parent.DeviceDescription.MultiSourceAddress)
                            {
                                SourceAddressEnabled = true;
                                SimuTools.UpdateTextBoxRange(txtSourceAddress, 1, 253, mResourceManager.GetString("INFOMSG_J1939_SA"), out var infoMsg);
                                SourceAddressRangeMsg = infoMsg;
                            }
                            else SourceAddress = 0.ToString();

                            break;
                        }
                        // Receive PGNs always allow a source address: the Any checkbox is made
                        // usable and unchecked, and the address is cleared for the user to fill
                        // in.
                        case ReceivePGN _:
                            SourceAddressEnabled = true;
                            AnyEnabled = true;
                            Any = false;
                            SourceAddress = Empty;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged through the plugin instead of being thrown into the WPF event
                // loop.
                mJ1939.mSimulatorPlugin.Result(Ralsanix.PluginLoader.EnumLogLevel.Error, Empty, ex, false);
            }
        }

        private void CheckBoxAny_Click(object sender, RoutedEventArgs e)
        {
            var ck = sender as CheckBox;
            // When Any is checked, the source field is disabled and filled with the STR_255
            // resource text; when it is unchecked, the field is enabled and cleared.
            SourceAddressEnabled = !ck.IsChecked.Value;
            SourceAddress = SourceAddressEnabled ? Empty : mResourceManager.GetString("STR_255");
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stops before any import if a visible, enabled bound control fails one of its
                // validation rules.
                if (!Validate(mainGrid)) return;

                var errMsg = Empty;

                //Perform all action to import data.
                if (!(datagridPGNs.SelectedItem is IPGN pgn))
                {
                    //It should not happen but doesn't hurt to have extra checking here.
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                        mResourceManager.GetString("ERRMSG_SELECT_PGN"), MessageBoxButton.OK, MessageBoxImage.Error,
                        Application.Current.MainWindow);
                    return;
                }

                switch (mContext)
                {
                    case TransmitPGNs transmit:
                        {
                            if (!(pgn is TransmitPGN pgn1)) break;
                            // The parent and addresses are set on the clone returned by ClonePGN,
                            // not on the library list entry shown in the grid.
                            var clonedPGN = mJ1939.ClonePGN(pgn1) as TransmitPGN;
                            clonedPGN.Parent = transmit;
                            clonedPGN.DestinationAddress = mJ1939.ExtractAddress(DestinationAddress);
                            // The source address is copied only when the field is editable;
                            // otherwise the clone keeps the value it got from ClonePGN.
                            if(SourceAddressEnabled)
                                clonedPGN.SourceAddress = mJ1939.ExtractAddress(SourceAddress);
                            errMsg = transmit.AddPGN(clonedPGN);
                            break;
                        }
                    case ReceivePGNs receive:
                        if (!(pgn is ReceivePGN pgn2)) break;
                        var clonedRcPGN = mJ1939.ClonePGN(pgn2) as ReceivePGN;
                        clonedRcPGN.Parent = receive;
                        // For receive, the source address is always taken from the text, including
                        // the STR_255 text set when Any is checked.
                        clonedRcPGN.SourceAddress = mJ1939.ExtractAddress(SourceAddress);
                        errMsg = receive.AddPGN(clonedRcPGN);
                        break;
                }

                // AddPGN returns an error text, where empty means success. On failure the dialog
                // stays open with the user's entries so they can be corrected.
                if (!IsNullOrEmpty(errMsg))
                {
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), errMsg, MessageBoxButton.OK,
                        MessageBoxImage.Error, Application.Current.MainWindow);
                }
                else
                {
                    Close();
                }
            }
            catch (Exception exception)
            {
                // The first call reports a resource message and the second passes the exception
                // itself.
                mJ1939.mSimulatorPlugin.Result(Ralsanix.PluginLoader.EnumLogLevel.Error, mResourceManager.GetString("ERROR_UNABLE_IMPORT_PGN"), null, true);
                mJ1939.mSimulatorPlugin.Result(Ralsanix.PluginLoader.EnumLogLevel.Error, Empty, exception, false);
            }
        }
        
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// e.Result is the string returned by GetPGNsFromLibrary. An empty string means the
        /// library's PGNs are now in PGNLibraryCache under the combo box's current name.
        /// </summary>
        private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            pgBar.Close();

            if (IsNullOrEmpty(e.Result.ToString()))
            {
                // The grid shows either the library's transmit list or its receive list, depending
                // on the dialog's direction.
                PGNsCollectionView = IsTransmit
                    ? CollectionViewSource.GetDefaultView(
                        mJ1939.PGNLibraryCache[cmbLibrary.SelectedItem.ToString()].LibraryTransmitPGNs)
                    : CollectionViewSource.GetDefaultView(
                        mJ1939.PGNLibraryCache[cmbLibrary.SelectedItem.ToString()].LibraryReceivePGNs);

                var ver = mJ1939.PGNLibraryCache[cmbLibrary.SelectedItem.ToString()].Version;
                LibraryLabelText = !IsNullOrEmpty(ver) ? Format(mResourceManager.GetString("STR_SAE_LIBRARY_VERSION"), ver) : Empty;
                // The version label is shown only when the cached library has a version string.
                LibraryLabelVisible = !IsNullOrEmpty(ver);

                //if the filter text is available, then first clear the filter text and reapply the filter again.

                if (!IsNullOrEmpty(FilterText))
                    FilterText = Empty;
                else PGNsCollectionView.Filter = PGNFilter;
            }
            else
            {
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), e.Result.ToString(), MessageBoxButton.OK,
                    MessageBoxImage.Error, Application.Current.MainWindow);

                // The result is compared with the exact formatted message to choose the recovery.
                // For a missing library the combo box is rebuilt from disk, and the Clear call
                // fires a selection change with no item, which returns early. For a failed PGN
                // read the grid is emptied. Any other error leaves the previous view in place.
                if (e.Result.ToString().Equals(Format(mResourceManager.GetString("ERROR_LIBRARY_NOT_FOUND"),
                    mJ1939.GetPGNLibraryPath())))
                {
                    cmbLibrary.Items.Clear();
                    AddLibraryOptions();
                }
                else if (e.Result.ToString().Equals(mResourceManager.GetString("ERROR_GETTING_PGNS")))
                {
                    PGNsCollectionView = null;
                }
            }
        }

        private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread, so it only calls into mJ1939 and touches no controls.
            e.Result = mJ1939.GetPGNsFromLibrary(e.Argument.ToString());
        }

        #region Private Methodss

        private void AddLibraryOptions()
        {
            // Lists the files in the library folder that match the EXTENSION_FILTER_ENC pattern.
            var pgnLibraryFiles = Directory.GetFiles(mJ1939.GetPGNLibraryPath(), mResourceManager.GetString("EXTENSION_FILTER_ENC"));
            if (pgnLibraryFiles.Length > 0)
            {
                foreach (var pgnLibraryFile in pgnLibraryFiles)
                    cmbLibrary.Items.Add(Path.GetFileNameWithoutExtension(pgnLibraryFile));

                // The first entry is selected only when nothing is selected yet; that selection is
                // what triggers the first library load.
                if (cmbLibrary.SelectedItem == null)
                    cmbLibrary.SelectedIndex = 0;
            }
            else
            {
                // With no library files the dialog reports the folder path and closes itself.
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                    Format(mResourceManager.GetString("ERROR_LIBRARY_NOT_FOUND"), mJ1939.GetPGNLibraryPath()), MessageBoxButton.OK,
                    MessageBoxImage.Error, Application.Current.MainWindow);
                Close();
            }
        }
        #endregion

        #region Validation of the Controls i.e. SA, DA, CA, Data field etc.

        /// <summary>
        /// Runs every validation rule on the bindings found under parent. Each failing binding is
        /// marked invalid so WPF shows its error state, and the method returns false if any rule
        /// fails. When parent is not visible, nothing is checked and it returns true.
        /// </summary>
        private bool Validate(UIElement parent)
        {
            var isValid = true;
            lstErrorMessages = new List<string>();

            if (parent.Visibility == Visibility.Visible)
            {
                FindBindingsRecursively(parent, delegate(FrameworkElement element, Binding binding, DependencyProperty dp)
                {
                    foreach (var rule in binding.ValidationRules)
                    {
                        // Bindings on hidden or disabled controls are skipped, so fields such as a
                        // disabled source address never block OK.
                        if (element.Visibility != Visibility.Visible || !element.IsEnabled) continue;
                        var result = rule.Validate(element.GetValue(dp), CultureInfo.CurrentUICulture);
                        if (result.IsValid) continue;
                        // isValid is captured by the lambda, so one failure anywhere makes the
                        // whole result false.
                        if (isValid) isValid = false;
                        var expr = element.GetBindingExpression(dp);

                        var error = new ValidationError(rule, expr, result.ErrorContent, null);
                        Validation.MarkInvalid(expr, error);
                        // A failure with no ErrorContent still marks the control invalid but adds
                        // no message.
                        if (result.ErrorContent == null) continue;
                        var msg = result.ErrorContent.ToString();
                        if (!lstErrorMessages.Contains(msg))
                            lstErrorMessages.Add(msg);
                    }
                });
            }

            return isValid;
        }

        /// <summary>
        /// Finds the dependency properties of element through reflection over the public static
        /// fields and properties of its type and base types. For each one that holds a Binding, the
        /// callback is invoked, but only when element is a FrameworkElement. It then recurses
        /// through the logical tree.
        /// </summary>
        private void FindBindingsRecursively(DependencyObject element, FoundBindingCallbackDelegate callbackDelegate)
        {
            var memberInfos = element.GetType().GetMembers(BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Static);
            foreach (var member in memberInfos)
            {
                DependencyProperty prop = null;
                if (member.MemberType == MemberTypes.Field)
                {
                    var memberField = (FieldInfo) member;
                    if (typeof(DependencyProperty).IsAssignableFrom(memberField.FieldType))
                    {
                        prop = (DependencyProperty) memberField.GetValue(element);
                    }
                }
                else if (member.MemberType == MemberTypes.Property)
                {
                    //NOTE: This only works on CLR Properties for which there is a Dependency Property defined for the property name in the XAML,
                    //      not the other way around, it won't find them for some reason.
                    var memberProperty = (PropertyInfo) member;
                    if (typeof(DependencyProperty).IsAssignableFrom(memberProperty.PropertyType))
                    {
                        prop = (DependencyProperty) memberProperty.GetValue(element, null);
                    }
                }

                if (prop == null) continue;
                // GetBinding returns only a plain Binding, so properties bound through other
                // binding kinds are not reported.
                var dpbinding = BindingOperations.GetBinding(element, prop);
                if (dpbinding == null) continue;

                if (!(element is FrameworkElement dependencyObject)) continue;
                callbackDelegate(dependencyObject, dpbinding, prop);
            }

            // Only FrameworkElement and FrameworkContentElement children are walked; children that
            // are not DependencyObjects, such as plain strings, are skipped below.
            if (!(element is FrameworkElement) && !(element is FrameworkContentElement)) return;
            foreach (var child in LogicalTreeHelper.GetChildren(element))
            {
                if (!(child is DependencyObject dependencyElement)) continue;
                FindBindingsRecursively(dependencyElement, callbackDelegate);
            }
        }

        /// <summary>
		/// Delegate that is called when a binding is found.
		/// </summary>
		/// <param name="element">The element that the binding is on.</param>
		/// <param name="binding">The binding that was found.</param>
		/// <param name="dp">The dependency property that the binding was bound to.</param>
		private delegate void FoundBindingCallbackDelegate(FrameworkElement element, Binding binding, DependencyProperty dp);
        #endregion
        
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name passed in must match the bound property's name exactly, or bindings to that
        /// property will not refresh.
        /// </summary>
        public void NotifyPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
