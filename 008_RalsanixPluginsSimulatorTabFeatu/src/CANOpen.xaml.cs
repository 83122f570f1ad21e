using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource;
using Ralsanix.Common.SimuResource.CANOpen;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using Ralsanix.Validator;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using static Ralsanix.Common.GeneralMethods;
using static Ralsanix.Common.SimuGeneralMethods;
using static Ralsanix.Common.SimuResource.SimuTools;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Interaction logic for CANOpen.xaml
    /// </summary>
    public partial class CANOpen : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Resource manager for retrieving resource strings from the Simulator resource file.
        /// </summary>
        private readonly ResourceManager mResourceManager;

        private readonly SimulatorView mSimulatorView;
        private Func<MessageBoxResult> saveCallback;
        private readonly Dictionary<Type, Func<ICANOpenFeatureItem, ICANOpenPage>> pageFactory;

        public readonly SimulatorPlugin mSimulatorPlugin;
        private ObservableCollection<CANOpenFeature> mFeatures;
        private string mGroupHeader;

        /// <summary>
        /// Initializes a new instance of the <see cref="CANOpen"/> class.
        /// <param name="simuPlugin"></param>
        /// </summary>
        public CANOpen(SimulatorPlugin simuPlugin, SimulatorView simulatorView)
        {
            InitializeComponent();

            mSimulatorPlugin = simuPlugin;
            mSimulatorView = simulatorView;

            DataContext = this;

            //Initialize the resource manager with the simulator resource file.
            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", System.Reflection.Assembly.GetExecutingAssembly());

            // The window edits a clone of the global list; FieldBus.CANOpenFeatures changes only
            // when Save assigns new clones to it.
            Features = CopyFeatures();

            // This must run after Features is assigned, because it reads Features.Count and
            // subscribes ShowPage on each feature in that collection.
            AddRequiredFeatures();

            GroupHeader = mResourceManager.GetString("HEADER_CONFIGURATION");

            copyCommand.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control));
            removeCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));

            Closing += WindowClosing;

            // Keys are base types that CreatePageFor matches by walking up each item's type chain,
            // so one entry covers every subclass.
            pageFactory = new Dictionary<Type, Func<ICANOpenFeatureItem, ICANOpenPage>>
            {
                { typeof(DeviceDescription), item => new DeviceDescriptionPage(this, item) },
                { typeof(Ralsanix.Common.SimuResource.CANOpen.CommunicationObjects), item => new CommServicesPage(this, item) },
                { typeof(Ralsanix.Common.SimuResource.CANOpen.PDO), item => new PDOPage(this, item) },
                { typeof(Ralsanix.Common.SimuResource.CANOpen.SRDO), item => new SRDOPage(this, item) }
            };
        }

        public ObservableCollection<CANOpenFeature> Features
        {
            get { return mFeatures; }
            set
            {
                // The reference comparison raises PropertyChanged only when a different collection
                // is assigned.
                if (value == mFeatures) return;
                mFeatures = value;
                NotifyPropertyChange("Features");
            }
        }

        public string GroupHeader
        {
            get { return mGroupHeader; }
            set
            {
                if (value == mGroupHeader)
                    return;
                mGroupHeader = value;
                NotifyPropertyChange("GroupHeader");
            }
        }

        /// <summary>
        /// Displays the specified page.
        /// <param name="sender"></param>
        /// </summary>
        public void ShowPage(ICANOpenFeatureItem sender)
        {
            try
            {
                // The frame and saveCallback are cleared before anything that can throw, so a
                // failed page load leaves no stale page behind and no save prompt for a page that
                // is no longer shown.
                pageContainer.Content = null;
                saveCallback = null;
                SetGroupHeader(sender);

                // A null sender leaves an empty frame under the default configuration header;
                // Erase All relies on this to drop the page of an item that no longer exists.
                if (sender == null) return;

                var page = CreatePageFor(pageFactory, sender);

                // saveCallback is rebuilt for every page and captures that page, so the
                // unsaved-changes prompt on a tree click or on closing always refers to the page
                // currently in the frame.
                if (page != null)
                {
                    pageContainer.Content = page;
                    saveCallback = () => PromptSaveChanges(page.HasUnsavedChanges, page.SaveData);
                }
            }
            catch (Exception ex)
            {
                // The first call logs the localized message, and the second logs the exception
                // itself.
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, mResourceManager.GetString("ERROR_LOAD_PAGE"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex, false);
            }
        }

        /// <summary>
        /// Handles mouse left button down event on left tree
        /// It has a check that prevents selecting an item in the tree if the current page
        /// is not successfully saved. 
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// </summary>
        private void TreeMain_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HandlePageSelectionChange(treeMain, e, saveCallback);
        }

        /// <summary>
        /// Raises CANOpenClosingEvent
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // The closing helper gets the save prompt for the current page, the global list, the
            // edited list, a save action that also writes the project file, and the unsubscribe
            // step.
            HandleToolClosing(saveCallback, e, SimuGeneralMethods.FieldBus.CANOpenFeatures, Features.ToList(), () => { Button_Save_Click(null, null); }, UnsubscribeFeatureEvents);
            mSimulatorView.SubToolDisabled = true;
        }

        /// <summary>
        /// This event handler is invoked when the context menu is about to open for a feature item in the tree view.
        /// It prevents the menu from showing copy and remove options if the selected item is not a DOs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FeatureItem1_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            TextBlock view = sender as TextBlock;
            // Setting Handled to true keeps the menu closed, so Create New and Remove All open
            // only on a DataObjects list.
            e.Handled = !(view.DataContext is DataObjects);
        }

        /// <summary>
        /// This event handler is invoked when the context menu is about to open for a feature item in the tree view.
        /// It prevents the menu from showing copy and remove options if the selected item is not a DO
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FeatureItem2_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            TextBlock view = sender as TextBlock;
            // Setting Handled to true keeps the menu closed, so Copy and Remove open only on a
            // single data object.
            e.Handled = !(view.DataContext is CO_DataObject);
        }

        /// <summary>
        /// This event handler is invoked when the user clicks the Create New option in the tree view.
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// </summary>
        private void CreateNew(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem selectedItem = sender as MenuItem;

                var frmDOCreation = new DOCreation(this, selectedItem.DataContext as ICANOpenFeatureItem);

                // DOCreation gets the DataObjects list the menu was opened on, while Copy passes a
                // single data object.
                frmDOCreation.ShowDialog();
            }
            catch (Exception ex)
            {
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, mResourceManager.GetString("ERROR_CREATE_DO_WINDOW"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex, false);
            }
        }

        /// <summary>
        /// This event handler is invoked when the user clicks the Remove All option in the tree view.
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// </summary>
        private void RemoveAll(object sender, RoutedEventArgs e)
        {
            try
            {
                // Confirmation is asked before the sender is inspected; a DataContext that is not
                // a DataObjects makes Yes a no-op.
                var response = RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MESSAGE_REMOVE_ALL_DOS"), MessageBoxButton.YesNo, MessageBoxImage.Question, this);

                MenuItem selectedItem = sender as MenuItem;

                if (response == MessageBoxResult.Yes)
                {
                    var currentItem = selectedItem.DataContext as DataObjects;
                    // The list is emptied in place, so the bound tree updates at once.
                    currentItem?.Items.Clear();
                }
            }
            catch (Exception ex)
            {
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, mResourceManager.GetString("ERROR_UNABLE_REMOVE_ALL_DO"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex, false);
            }
        }

        /// <summary>
        /// Saves CANOpen data
        /// <param name="features"></param>
        /// <param name="simuView"></param>
        /// <param name="simuPlugin"></param>
        /// <param name="resourceManager"></param>
        /// <param name="saveProjectFile"></param>
        /// </summary>
        public static void Save(List<CANOpenFeature> features, SimulatorView simuView, SimulatorPlugin simuPlugin, ResourceManager resourceManager, bool saveProjectFile)
        {
            try
            {
                for (int i = 0; i < features.Count; i++)
                {
                    // When not writing the project file while this tool is active, the features
                    // are raised with a null handler so open pages store their data before the
                    // record structure is built.
                    if (!saveProjectFile && ActiveTool == SimulatorTool.CANOpen)
                    {
                        // Raise an event so any page handle it and save their data
                        features[i].OnFeatureInitialization(null);
                    }

                    features[i].FillRecordStructure();

                    // A missing or empty record is reported, but the loop goes on and the feature
                    // is still stored in the global list.
                    if (features[i].RecordBytes == null || features[i].RecordBytes.Count == 0)
                    {
                        simuPlugin.Result(EnumLogLevel.ERROR, string.Format(resourceManager.GetString("ERROR_FAILED_RECORD_STRUCTURE_CANOPEN"), features[i].Name), null, true);
                    }
                }

                // Clones are stored so that later edits in this window do not reach the global
                // list until the next save.
                SimuGeneralMethods.FieldBus.CANOpenFeatures = features.Select(canOpenFeature => canOpenFeature.Clone<CANOpenFeature>()).ToList();

                // Without a project save, only the in-memory global list is updated.
                if (!saveProjectFile) return;

                if (simuView.CreateSaveProject())
                {
                    simuPlugin.Result(EnumLogLevel.NOTE, resourceManager.GetString("MSG_CANOPEN_DATA_SAVED"), null, true);
                }
                else
                {
                    simuPlugin.Result(EnumLogLevel.ERROR, resourceManager.GetString("ERROR_UNABLE_SAVE_CANOPEN_CONFIG_DATA"), null, true);
                }
            }
            catch (Exception ex)
            {
                simuPlugin.Result(EnumLogLevel.ERROR, resourceManager.GetString("ERROR_UNABLE_SAVE_CANOPEN"), null, true);
                simuPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex, false);
            }
        }

        /// <summary>
        /// Event handler for Save button from top menu bar
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// </summary>
        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            Save(Features.ToList(), mSimulatorView, mSimulatorPlugin, mResourceManager, true);
        }

        /// <summary>
        /// Event handler for Copy menu item from DO context menu
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// </summary>
        private void Copy(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem selectedItem = sender as MenuItem;

                var frmDOCreation = new DOCreation(this, selectedItem.DataContext as ICANOpenFeatureItem);

                frmDOCreation.ShowDialog();
            }
            catch (Exception ex)
            {
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, mResourceManager.GetString("ERROR_COPY_DO_WINDOW"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex, false);
            }
        }

        /// <summary>
        /// Event handler for Remove menu item from DO context menu
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// </summary>
        private void Remove(object sender, RoutedEventArgs e)
        {
            try
            {
                var currentItem = (sender as MenuItem).DataContext as CO_DataObject;

                // Removal goes through the parent list so the tree, which is bound to that
                // collection, drops the node.
                currentItem?.GetParent<DataObjects>().Items.Remove(currentItem);
            }
            catch (Exception ex)
            {
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, mResourceManager.GetString("ERROR_UNABLE_REMOVE_DO"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex, false);
            }
        }

        /// <summary>
        /// This event handler is invoked when the user clicks the Clear DO Lists option in the tree view.
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// </summary>
        private void Clear_PDO_Lists(object sender, RoutedEventArgs e)
        {
            try
            {

                var response = RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MESSAGE_CLEAR_DO_LISTS"), MessageBoxButton.YesNo, MessageBoxImage.Question, this);

                MenuItem selectedItem = sender as MenuItem;

                if (response == MessageBoxResult.Yes)
                {
                    var currentItem = selectedItem.DataContext as CANOpenFeature;

                    // Only DataObjects children are emptied; device description and communication
                    // services are left as they are.
                    if (currentItem != null)
                        foreach (var item in currentItem.FeatureItems)
                        {
                            (item as DataObjects)?.Items.Clear();
                        }
                }
            }
            catch (Exception ex)
            {
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, mResourceManager.GetString("ERROR_REMOVE_DO_LISTS"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex, false);
            }
        }

        /// <summary>
        /// Removes all features and their entire content (including everything inside them)
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// </summary>
        private void Button_Erase_All_Click(object sender, RoutedEventArgs e)
        {
            var messageResult = RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MESSAGE_CAN_OPEN_ERASE_ALL"), MessageBoxButton.YesNo, MessageBoxImage.Question, this);

            if (messageResult == MessageBoxResult.Yes)
            {
                // After clearing, a default feature is added again, so Features is never left
                // empty and GetNodeId's First() has an element to read.
                Features.Clear();
                AddRequiredFeatures();
                // Drops the page and its save prompt, since they belong to items that were just
                // removed.
                ShowPage(null);
            }
        }

        /// <summary>
        /// Retrieves a list of variable reference containing the current variable
        /// name.
        /// <param name="varName"></param>
        /// </summary>
        public static List<VariableReference> SearchVarReferences(string varName)
        {
            var varReferences = new List<VariableReference>();

            // With no global features, the result is an empty list, never null.
            if (SimuGeneralMethods.FieldBus?.CANOpenFeatures == null || SimuGeneralMethods.FieldBus.CANOpenFeatures?.Count == 0)
                return varReferences;

            string getLabel(CO_DataObject dataObject)
            {
                if (dataObject == null)
                    return string.Empty;
                else if (dataObject is TransmitPDO)
                    return GeneralMethods.mResourceManager.GetString("STR_TPDO");
                else if (dataObject is ReceivePDO)
                    return GeneralMethods.mResourceManager.GetString("STR_RPDO");
                else if (dataObject is SRDO)
                    return GeneralMethods.mResourceManager.GetString("STR_SRDO");

                return string.Empty;
            }

            foreach (var canOpenFeature in SimuGeneralMethods.FieldBus.CANOpenFeatures)
            {
                foreach (var featureItem in canOpenFeature.FeatureItems)
                {
                    var dataObjectsItem = featureItem as DataObjects;

                    // Only the TPDO, RPDO and SRDO lists are searched; device description and
                    // communication services are skipped.
                    if (dataObjectsItem != null && (dataObjectsItem is TransmitPDOs || dataObjectsItem is ReceivePDOs || dataObjectsItem is SRDOs))
                    {
                        foreach (var dataObject in dataObjectsItem.Items)
                        {
                            for (int i = 0; i < dataObject.CANOpenVars.Count; i++)
                            {
                                CANOpenVar item = dataObject.CANOpenVars[i];

                                // The match uses string.Equals, so it is exact and case-sensitive.
                                if (item.Variable.Equals(varName))
                                {
                                    // Index and Location point at the entry in the list of the
                                    // global features, not in a window copy. Path reads like
                                    // "CANopen -> <list name> -> TPDO 1".
                                    varReferences.Add(new VariableReference()
                                    {
                                        Path = string.Join(" -> ", new[] { "CANopen", featureItem.Name, string.Format("{0} {1}", getLabel(dataObject), dataObject.Number) }),
                                        Name = varName,
                                        Index = i,
                                        Location = dataObject.CANOpenVars
                                    });
                                }
                            }
                        }
                    }
                }
            }

            return varReferences;
        }

        /// <summary>
        /// Event methods for the copy and remove keyboard shortcuts
        /// </summary>
        #region Copy´n´Remove

        public static RoutedCommand copyCommand = new RoutedCommand();
        public static RoutedCommand removeCommand = new RoutedCommand();

        private void CopyCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // Copy is enabled only while a single data object is selected in the tree.
                e.CanExecute = treeMain.SelectedItem != null && treeMain.SelectedItem is CO_DataObject;
            }
            catch
            {
                e.CanExecute = false;
            }
        }

        private void CopyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var selectedDO = treeMain.SelectedItem as CO_DataObject;

                if (selectedDO != null)
                {
                    var frmDOCreation = new DOCreation(this, selectedDO);

                    frmDOCreation.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, mResourceManager.GetString("ERROR_COPY_DO_WINDOW"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex, false);
            }
        }

        private void RemoveCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // Remove is enabled only while a single data object is selected in the tree.
                e.CanExecute = treeMain.SelectedItem != null && treeMain.SelectedItem is CO_DataObject;
            }
            catch
            {
                e.CanExecute = false;
            }
        }

        private void RemoveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var currentItem = treeMain.SelectedItem as CO_DataObject;

                // Removal goes through the parent list so the tree, which is bound to that
                // collection, drops the node.
                currentItem?.GetParent<DataObjects>().Items.Remove(currentItem);
            }
            catch (Exception ex)
            {
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, mResourceManager.GetString("ERROR_UNABLE_REMOVE_DO"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, string.Empty, ex, false);
            }
        }

        #endregion

        /// <summary>
        /// Creates a deep copy of the global CANopen feature configuration list.
        /// </summary>
        /// <returns>
        /// Returns an ObservableCollection<CANOpenFeature> that is a deep copy of the global feature list.
        /// </returns>
        private ObservableCollection<CANOpenFeature> CopyFeatures()
        {
            var canOpenFeatures = new ObservableCollection<CANOpenFeature>();

            // Iterate through the global features and copy them into the new collection
            SimuGeneralMethods.FieldBus.CANOpenFeatures.ForEach(x => canOpenFeatures.Add(x.Clone<CANOpenFeature>()));

            return canOpenFeatures;
        }
        
        /// <summary>
        /// Ensures that the required baseline features and core objects are present in the CANopen configuration.
        /// </summary>
        private void AddRequiredFeatures()
        {
            // If there are no features, initialize and add a new default CANopen configuration
            if (Features.Count <= 0)
            {
                // A new configuration gets one default feature with all core objects, so there is
                // always a tree root and a node ID to read.
                AddFeature(mResourceManager.GetString("TITLE_CANOPEN_CONFIGURATIONS"));
            }

            // Subscribe to initialization events for all existing features
            foreach (var feature in Features)
            {
                // Subscribes ShowPage on every feature; UnsubscribeFeatureEvents undoes this when
                // the window closes.
                feature.OnFeatureInitialization(ShowPage);
            }
        }

        /// <summary>
        /// Unsubscribes from the initialization events of all currently active features.
        /// </summary>
        private void UnsubscribeFeatureEvents()
        {
            // Pairs with the subscriptions made in AddRequiredFeatures and is passed to
            // HandleToolClosing to run when the tool closes.
            foreach (var feature in Features)
                feature.OnFeatureClosing(ShowPage);
        }

        /// <summary>
        /// Sets the group header based on the menu item clicked.
        /// </summary>
        /// <param name="canOpenFeatureItem">The menu item clicked.</param>
        private void SetGroupHeader(ICANOpenFeatureItem canOpenFeatureItem)
        {
            if (canOpenFeatureItem == null)
            {
                GroupHeader = mResourceManager.GetString("HEADER_CONFIGURATION");
                return;
            }

            var featureItem = canOpenFeatureItem;
            var relatedItems = new Stack<string>();

            while (featureItem != null)
            {
                var item = featureItem.Name;

                // PDOs are shown by their localized label and number instead of their name, the
                // same form the variable search uses.
                if (featureItem is PDO pdo)
                {
                    item = string.Format("{0} {1}", GetPDOLabel(pdo), pdo.Number);
                }

                relatedItems.Push(item);
                featureItem = featureItem.Parent; // move up to the parent
            }

            // The stack turns the leaf-to-root walk into root-to-leaf order. For example, a
            // feature "Config" holding list "Transmit PDOs" with PDO number 2 gives
            // "Config.Transmit PDOs.TPDO 2".
            GroupHeader = string.Join(".", relatedItems);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Creates a concrete page (e.g., CommServicesPage) that is derived from ICANOpenPage
        /// based on the type mapping provided by the pageFactory parameter.
        /// </summary>
        /// <param name="pageFactory">A dictionary mapping CANOpenFeatureItem types to the functions that create the appropriate page.</param>
        /// <param name="sender">An object derived from ICANOpenFeatureItem used to determine the page type.</param>
        /// <returns>An instance of ICANOpenPage (e.g., CommServicesPage).</returns>
        public ICANOpenPage CreatePageFor(Dictionary<Type, Func<ICANOpenFeatureItem, ICANOpenPage>> pageFactory, ICANOpenFeatureItem sender)
        {
            if (sender == null) return null;

            var type = sender.GetType();

            while (type != null)
            {
                // The lookup walks up the base types, so a subclass without its own entry opens
                // the page registered for its nearest mapped ancestor. A TransmitPDO or
                // ReceivePDO, for example, resolves to the PDO entry and gets a PDOPage.
                if (pageFactory.TryGetValue(type, out var creator))
                    return creator(sender);

                type = type.BaseType;
            }

            // Returns null when no type in the chain is mapped; ShowPage then shows an empty frame
            // and sets no save prompt.
            return null;
        }

        /// <summary>
        /// Adds a feature and all its core objects
        /// using resources to localize each name
        /// <param name="name"></param>
        /// </summary>
        public void AddFeature(string name)
        {
            // Adds the feature with localized names
            var feature = new CANOpenFeature(name);
            feature.DeviceDescription = CreateDeviceDescription(mResourceManager.GetString("STR_DEVICE_DESCRIPTION"), feature);
            var communicationObjects = new CommunicationObjects(mResourceManager.GetString("STR_COMMUNICATION_SERVICES"), feature);
            communicationObjects.NMTStartupOptions = CreateNMTStartup(mResourceManager.GetString("STR_NMT_STARTUP_OPTIONS"), communicationObjects);
            communicationObjects.SYNC = CreateSYNC(mResourceManager.GetString("STR_SYNC"), communicationObjects);
            communicationObjects.HeartBeat = CreateHeartbeat(mResourceManager.GetString("STR_HEARTBEAT"), communicationObjects);
            communicationObjects.Emergency = CreateEmergency(mResourceManager.GetString("STR_EMERGENCY"), communicationObjects);
            communicationObjects.Timestamp = CreateTimestamp(mResourceManager.GetString("STR_TIMESTAMP"), communicationObjects);
            feature.CommunicationObjects = communicationObjects;
            feature.TransmitPDOs = new TransmitPDOs(mResourceManager.GetString("STR_TRANSMIT_PDOS"), feature);
            feature.ReceivePDOs = new ReceivePDOs(mResourceManager.GetString("STR_RECEIVE_PDOS"), feature);
            feature.SRDOs = new SRDOs(mResourceManager.GetString("STR_SRDOS"), feature);

            Features.Add(feature);
        }

        /// <summary>
        /// Creates Device Description object
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// </summary>
        public DeviceDescription CreateDeviceDescription(string name, ICANOpenFeatureItem parent)
        {
            return new DeviceDescription(name, parent)
            {
                BitRate = new KeyValuePair<byte, string>(0x04, mResourceManager.GetString("OPTION_250_KBPS")),
                NodeID = 0x01,
                VendorName = mResourceManager.GetString("DEFAULT_VENDOR_NAME"),
                VendorID = mResourceManager.GetString("DEFAULT_VENDOR_ID_CANOPEN"),
                ProductName = SimuGeneralMethods.ProjectHeaderData.DeviceType,
                OrderCode = string.Empty,
                ApplicationVersion = 0x01,
                ApplicationRevision = 0,
                FileVersion = 0x01,
                FileRevision = 0x00,
                CreatedBy = string.Empty,
                ModifiedBy = string.Empty
            };
        }

        /// <summary>
        /// Creates NMT Startup Options object
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// </summary>
        public NMTStartupOptions CreateNMTStartup(string name, ICANOpenFeatureItem parent)
        {
            return new NMTStartupOptions(name, parent);
        }

        /// <summary>
        /// Creates SYNC object
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// </summary>
        public SYNC CreateSYNC(string name, ICANOpenFeatureItem parent)
        {
            return new SYNC(name, parent)
            {
                SyncOption = GeneralMethods.mResourceManager.GetString("OPTION_CONSUMER"),
                DefaultCANIDChecked = true,
                CANID = "0x80"
            };
        }

        /// <summary>
        /// Creates Heartbeat object
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// </summary>
        public Heartbeat CreateHeartbeat(string name, ICANOpenFeatureItem parent)
        {
            return new Heartbeat(name, parent)
            {
                ProducerEnabled = true,
                HeartbeatTime = 0xC8,
                ConsumerItems = new List<HeartbeatConsumerItem>(),
            };
        }

        /// <summary>
        /// Creates Emergency object
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// </summary>
        public Emergency CreateEmergency(string name, ICANOpenFeatureItem parent)
        {
            return new Emergency(name, parent)
            {
                DefaultCANIDChecked = true,
                CANID = CANopenStructure.GetNodeIdBasedCANID("0x80", 1),
                ProducerEnabled = true,
                ConsumerItems = new List<EmergencyConsumerItem>(),
            };
        }

        /// <summary>
        /// Creates Timestamp object
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// </summary>
        public Timestamp CreateTimestamp(string name, ICANOpenFeatureItem parent)
        {
            return new Timestamp(name, parent)
            {
                DefaultCANIDChecked = true,
                CANID = "0x100"
            };
        }

        /// <summary>
        /// Creates a PDO object
        /// <param name="isTransmit"></param>
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// </summary>
        public PDO CreatePDO(bool isTransmit, string name = null, CANOpenFeatureItem parent = null)
        {
            // The cast gives both branches the common type PDO so the conditional expression
            // compiles.
            PDO pdo = isTransmit ? new TransmitPDO(name, parent) : new ReceivePDO(name, parent) as PDO;
            // A null name becomes the localized "unnamed" text, overwriting the null passed to the
            // constructor.
            pdo.Name = name ?? mResourceManager.GetString("STR_UNNAMED");
            pdo.DLC = 0x00;
            pdo.TransmissionType = isTransmit ? mResourceManager.GetString("OPTION_SYNCH_MANUFACTURER") : mResourceManager.GetString("OPTION_EVENT_DRIVEN_MANUFACTURER");
            // 0xFE is 254.
            pdo.TransTypeVal = 0xFE;
            pdo.CANOpenVars = new List<CANOpenVar>();
            // The new object opens its page in this window through ShowPage, so it is bound to
            // this window instance.
            pdo.ShowPage += ShowPage;

            return pdo;
        }

        /// <summary>
        /// Creates a SRDO object
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// </summary>
        public SRDO CreateSRDO(string name = null, CANOpenFeatureItem parent = null)
        {
            var srdo = new SRDO(name, parent);
            srdo.Name = name ?? mResourceManager.GetString("STR_UNNAMED");
            srdo.Type = new KeyValuePair<byte, string>(0x01, mResourceManager.GetString("STR_RECEIVE")); // Default is Receiver
            srdo.DLC = 0x00;  // Nothing added yet
            srdo.TransmissionType = mResourceManager.GetString("OPTION_EVENT_DRIVEN_MANUFACTURER");
            srdo.TransTypeVal = 0xFE;  // Default trasmission type (0-240 cyclic sync, 254 event driven)
            srdo.CANOpenVars = new List<CANOpenVar>();
            // The new object opens its page in this window through ShowPage, so it is bound to
            // this window instance.
            srdo.ShowPage += ShowPage;

            return srdo;
        }

        /// <summary>
        /// Returns TPDO or RPDO value
        /// <param name="pdo"></param>
        /// </summary>
        public string GetPDOLabel(PDO pdo)
        {
            return pdo is TransmitPDO ? GeneralMethods.mResourceManager.GetString("STR_TPDO") : GeneralMethods.mResourceManager.GetString("STR_RPDO");
        }

        /// <summary>
        /// Formats numeric value
        /// <param name="value"></param>
        /// <param name="format"></param>
        /// </summary>
        public string FormatNumericString(string value, string format = "F1")
        {
            // Parsing and formatting use the current culture. "3" becomes "3.0" with the default
            // F1, and text that does not parse is returned unchanged.
            if (double.TryParse(value, out double numericValue))
            {
                return numericValue.ToString(format);
            }

            return value;
        }

        /// <summary>
        /// Gets the data length code (DLC) in bytes
        /// <param name="canOpenVars"></param>
        /// </summary>
        public string GetDLC(ObservableCollection<CANOpenVar> canOpenVars)
        {
            // Each Size is summed in bits and divided by 8 as a float, so the byte count can be
            // fractional. Sizes 8, 16 and 4 give 28 / 8 = "3.5", formatted with the current
            // culture.
            return (canOpenVars.Sum(x => x.Size) / 8f).ToString();
        }

        /// <summary>
        /// Returns the value of a CAN identifier calculated with a Base ID plus the node ID
        /// <param name="baseId"></param>
        /// </summary>
        public string GetNodeIdBasedCANID(string baseId)
        {
            uint nodeId = GetNodeId();

            // Base 16 parsing accepts an optional "0x" prefix and throws FormatException on
            // anything that is not hex. For example, "0x180" with node ID 5 gives "0x185".
            uint baseCanId = Convert.ToUInt32(baseId, 16);

            uint newCANID = baseCanId + nodeId;

            return $"0x{newCANID:X}";
        }

        /// <summary>
        /// Gets selected NodeID value
        /// </summary>
        public uint GetNodeId()
        {
            // First() throws on an empty list; the constructor and Erase All both leave at least
            // one feature. The node ID always comes from the first feature.
            return Features.First().DeviceDescription.NodeID;
        }

        /// <summary>
        /// Gets default CAN Identifier based on DO section and do number
        /// <param name="mDataObject"></param>
        /// <param name="number"></param>
        /// </summary>
        public string GetBaseDOCANId(ICANOpenFeatureItem mDataObject, uint number)
        {
            // Data object numbers are 1-based. TPDO 1 is 0x180 and TPDO 2 is 0x280; RPDO 1 is
            // 0x200 and RPDO 3 is 0x400; SRDO 1 is 0x100 and SRDO 2 is 0x102.
            switch (mDataObject)
            {
                case TransmitPDOs _:
                    return $"0x{(0x180 + ((number - 1) * 0x100)):X}";

                case ReceivePDOs _:
                    return $"0x{(0x200 + ((number - 1) * 0x100)):X}";

                case SRDOs _:
                    return $"0x{(0x100 + ((number - 1) * 0x02)):X}";

                default:
                    // Any other section falls back to 0x80.
                    return $"0x{0x80:X}";
            };
        }
        
        public List<string> GetDataTypes()
        {
            // Returns names only, leaving out EX_UINT12, EX_UINT16, BOOL and STRING.
            return SimuDatatypes.Where(x => x.DataType != VarDataType.EX_UINT12 && x.DataType != VarDataType.EX_UINT16
                                         && x.DataType != VarDataType.BOOL && x.DataType != VarDataType.STRING).Select(x => x.Name).ToList();
        }
    }
}
