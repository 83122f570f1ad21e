/*
 * Holds the simulator tab's bindable state, builds the tab's UI in the constructor, and handles
 * the program tree, open program tabs and the debugger variable list. Properties notify bindings
 * only on real changes, and the constructor sets up zoom, the tree's view model, both context
 * menus and the static simulation callbacks. Double-clicking a program name in the tree opens a
 * tab for it or selects the tab already open. Closing a tab compares the tab's editor text with
 * the stored program document and asks before dropping edits. The list openTabs is shared by these
 * paths, and tabDynamic is rebound to it after each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource;
using Ralsanix.Device;
using Ralsanix.Interfaces;
using Ralsanix.Plugins.SimulatorTabFeature.Views;
using Ralsanix.PluginLoader;
using Ralsanix.Validator;
using Ralsanix.Validator.Operands;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Interaction logic for SimulatorView.xaml
    /// </summary>
    public partial class SimulatorView : ITabItemFeature
	{
		private readonly List<TextRange> simuLines = new List<TextRange>();
		private readonly List<TextRange> progLines = new List<TextRange>();
		private readonly List<int> breakpoints = new List<int>();

		bool firstCycle = true;
		private List<KeyValuePair<ushort, ushort>> singleStepData = new List<KeyValuePair<ushort, ushort>>();

		private bool mEthernetEnabled = true;
		private bool mCanbusEnabled = true;

		/// <summary>
		/// Items of the program tree's context menu; PrgTreeview_Loaded enables them according to
		/// the kind of node selected.
		/// </summary>
		private readonly MenuItem    smAdd          = new MenuItem();
		private readonly MenuItem    smUpdate       = new MenuItem();
		private readonly MenuItem    smRemove       = new MenuItem();
		private readonly MenuItem    smRemoveAll    = new MenuItem();
		private readonly ContextMenu prgContextMenu = new ContextMenu();

		/// <summary>
		/// Items of the tab context menu, added to tabContextMenu in the constructor.
		/// </summary>
		private readonly MenuItem    tabClose       = new MenuItem();
		private readonly MenuItem    tabCloseOthers = new MenuItem();
		private readonly MenuItem    tabCloseAll    = new MenuItem();
		private readonly ContextMenu tabContextMenu = new ContextMenu();

		/// <summary>
		/// The open program tabs, used as tabDynamic's DataContext; a plain List raises no change
		/// events, so the code sets DataContext to null and back after changes to make the tab
		/// control read the list again.
		/// </summary>
		private readonly List<TabItem> openTabs           = new List<TabItem>();
		private readonly List<string>  watchVariables     = new List<string>();
		/// <summary>
		/// Filled lazily by FillWatchVariables on the first VarCombo load; holds plain variable
		/// sources and "instance.output" names for block results.
		/// </summary>
		private readonly List<string>  debuggerVariables = new List<string>();
		private List<VariableItem>     activeWatchVariables = new List<VariableItem>();

		private bool mProjectLoad       = true;
		private bool mSubToolDisabled   = true;
		private bool mRfTelegramLicense = true;
		private bool mFieldbusLicense   = true;

		#region Properties

		/// <summary>
		/// Wrapper over a dependency property; the getter casts, so any value stored in the
		/// property must be a List&lt;KeyGesture&gt; or null.
		/// </summary>
		public List<KeyGesture> TagContentAssistTriggers
		{
			get { return (List<KeyGesture>) GetValue(TagContentAssistTriggersProperty); }
			set { SetValue(TagContentAssistTriggersProperty, value); }
		}

		public List<string> SovContentAssistSource
		{
			get { return (List<string>) GetValue(SovContentAssistSourceProperty); }
			set { SetValue(SovContentAssistSourceProperty, value); }
		}

		public List<KeyGesture> SovContentAssistTriggers
		{
			get { return (List<KeyGesture>) GetValue(SovContentAssistTriggersProperty); }
			set { SetValue(SovContentAssistTriggersProperty, value); }
		}

		public List<string> SivContentAssistSource
		{
			get { return (List<string>) GetValue(SivContentAssistSourceProperty); }
			set { SetValue(SivContentAssistSourceProperty, value); }
		}

		public List<KeyGesture> SivContentAssistTriggers
		{
			get { return (List<KeyGesture>) GetValue(SivContentAssistTriggersProperty); }
			set { SetValue(SivContentAssistTriggersProperty, value); }
		}

		/// <summary>
		/// Like the setters below, this returns early when the value is unchanged, so
		/// NotifyPropertyChange fires only on a real change.
		/// </summary>
		public bool AllowSimulation
		{
			get { return mAllowSimulation; }
			set
			{
				if (value == mAllowSimulation) return;
				mAllowSimulation = value;
				NotifyPropertyChange(nameof(AllowSimulation));
			}
		}

		public bool AllowSimulationPause
		{
			get { return mAllowSimulationPause; }
			set
			{
				if (value == mAllowSimulationPause) return;
				mAllowSimulationPause = value;
				NotifyPropertyChange(nameof(AllowSimulationPause));
			}
		}

		public bool ProjectLoad
		{
			get { return mProjectLoad; }
			set
			{
				if (value == mProjectLoad) return;
				mProjectLoad = value;
				NotifyPropertyChange(nameof(ProjectLoad));
			}
		}

		public bool SimulationStop
		{
			get { return mSimulationStop; }
			set
			{
				if (value == mSimulationStop) return;
				mSimulationStop = value;
				NotifyPropertyChange(nameof(SimulationStop));
			}
		}

		public bool DebugStop
		{
			get { return mDebugStop; }
			set
			{
				if (value == mDebugStop) return;
				mDebugStop = value;
				NotifyPropertyChange(nameof(DebugStop));
			}
		}

		public bool ProgramExist
		{
			get { return mProgramExist; }
			set
			{
				if (value == mProgramExist) return;
				mProgramExist = value;
				NotifyPropertyChange(nameof(ProgramExist));
			}
		}

		public bool LogExist
		{
			get { return mLogExist; }
			set
			{
				if (value == mLogExist) return;
				mLogExist = value;
				NotifyPropertyChange(nameof(LogExist));
			}
		}

		/// <summary>
		/// The check is reference equality, so changing the current list in place and assigning it
		/// again raises no notification; bindings refresh only when a different list instance is
		/// assigned.
		/// </summary>
		public List<VariableItem> VariableItems
		{
			get { return mVariableItems; }
			set
			{
				if (value == mVariableItems) return;
				mVariableItems = value;
				NotifyPropertyChange(nameof(VariableItems));
			}
		}

		public bool IsDeveloperHex
		{
			get { return mIsDeveloperHex; }
			set
			{
				if (value == mIsDeveloperHex) return;
				mIsDeveloperHex = value;
				NotifyPropertyChange(nameof(IsDeveloperHex));
			}
		}

		public string CycleCounter
		{
			get { return mCycleCounter; }
			set
			{
				if (value == mCycleCounter) return;
				mCycleCounter = value;
				NotifyPropertyChange(nameof(CycleCounter));
			}
		}

		public bool WatchEnabled
		{
			get { return mWatchEnabled; }
			set
			{
				if (value == mWatchEnabled) return;
				mWatchEnabled = value;
				NotifyPropertyChange(nameof(WatchEnabled));
			}
		}

		public bool ContinueDebug
		{
			get { return mContinueDebug; }
			set
			{
				if (value == mContinueDebug) return;
				mContinueDebug = value;
				NotifyPropertyChange(nameof(ContinueDebug));
			}
		}

		public bool CycleRunDebug
		{
			get { return mCycleRunDebug; }
			set
			{
				if (value == mCycleRunDebug) return;
				mCycleRunDebug = value;
				NotifyPropertyChange(nameof(CycleRunDebug));
			}
		}

		public bool SingleCycleRun
		{
			get { return mSingleCycleRun; }
			set
			{
				if (value == mSingleCycleRun) return;
				mSingleCycleRun = value;
				NotifyPropertyChange(nameof(SingleCycleRun));
			}
		}

		public bool SimuContinueDebug
		{
			get { return mSimuContinueDebug; }
			set
			{
				if (value == mSimuContinueDebug) return;
				mSimuContinueDebug = value;
				NotifyPropertyChange(nameof(SimuContinueDebug));
			}
		}

		public bool NextStepDebug
		{
			get { return mNextStepDebug; }
			set
			{
				if (value == mNextStepDebug) return;
				mNextStepDebug = value;
				NotifyPropertyChange(nameof(NextStepDebug));
			}
		}

		public bool NewBreakPoint
		{
			get { return mNewBreakPoint; }
			set
			{
				if (value == mNewBreakPoint) return;
				mNewBreakPoint = value;
				NotifyPropertyChange(nameof(NewBreakPoint));
			}
		}

		public bool EnableAllBreakPoint
		{
			get { return mEnableAllBreakPoint; }
			set
			{
				if (value == mEnableAllBreakPoint) return;
				mEnableAllBreakPoint = value;
				NotifyPropertyChange(nameof(EnableAllBreakPoint));
			}
		}

		public bool DisableAllBreakPoint
		{
			get { return mDisableAllBreakPoint; }
			set
			{
				if (value == mDisableAllBreakPoint) return;
				mDisableAllBreakPoint = value;
				NotifyPropertyChange(nameof(DisableAllBreakPoint));
			}
		}

		public bool DeleteAllBreakPoint
		{
			get { return mDeleteAllBreakPoint; }
			set
			{
				if (value == mDeleteAllBreakPoint) return;
				mDeleteAllBreakPoint = value;
				NotifyPropertyChange(nameof(DeleteAllBreakPoint));
			}
		}

		public string ErrorOutputData
		{
			get { return mErrorOutputData; }
			set
			{
				if (value == mErrorOutputData) return;
				mErrorOutputData = value;
				NotifyPropertyChange(nameof(ErrorOutputData));
			}
		}

		public string WarnOutputData
		{
			get { return mWarnOutputData; }
			set
			{
				if (value == mWarnOutputData) return;
				mWarnOutputData = value;
				NotifyPropertyChange(nameof(WarnOutputData));
			}
		}

		public string SyntaxValid
		{
			get { return mSyntaxValid; }
			set
			{
				if (value == mSyntaxValid) return;
				mSyntaxValid = value;
				NotifyPropertyChange(nameof(SyntaxValid));
			}
		}

		/// <summary>
		/// Turning the flag on also resets the active simulator tool to None before notifying, so
		/// bound controls never see a disabled tool set still active.
		/// </summary>
		public bool SubToolDisabled
		{
			get { return mSubToolDisabled; }
			set
			{
				if (value == mSubToolDisabled) return;
				mSubToolDisabled = value;
				if (mSubToolDisabled)
				{
					SimuTools.ActiveTool = SimulatorTool.None;
				}
				NotifyPropertyChange(nameof(SubToolDisabled));
			}
		}

		public bool RfTelegramLicense
		{
			get { return mRfTelegramLicense; }
			set
			{
				if (value == mRfTelegramLicense) return;
				mRfTelegramLicense = value;
				NotifyPropertyChange(nameof(RfTelegramLicense));
			}
		}

		public bool FieldbusLicense
		{
			get { return mFieldbusLicense; }
			set
			{
				if (value == mFieldbusLicense) return;
				mFieldbusLicense = value;
				NotifyPropertyChange(nameof(FieldbusLicense));
			}
		}

		#endregion


		/// <summary>
		/// Steps depend on order: the name is read before it becomes the tab header,
		/// InitializeComponent must run before mainPanel, treeProjectStruct or tabDynamic are
		/// touched, and DataContext = this lets the XAML bindings reach the properties above.
		/// </summary>
		public SimulatorView(SimulatorPlugin simulatorPlugin, ResourceManager resourceManager)
		{
			mResourceManager       = resourceManager;
			mName                  = mResourceManager.GetString("SIMULATOR_FEATURE_NAME");
			TabFeatureItem         = new TabItem { Header = mName, Content = this, IsSelected = true };
			mSimulatorPlugin       = simulatorPlugin;
			mValidateservice       = new ValidateService(new FileValidator());

			InitializeComponent();
			DataContext = this;

			SimuGeneralMethods.IsSimulationStart = false;

			// A nonzero ZoomSimu is applied as the scale; otherwise the scale is derived from the
			// primary screen size.
			if (ZoomSimu != 0.0)
			{
				var scale = mainPanel.LayoutTransform as ScaleTransform;
				if (scale == null)
				{
					scale                    = new ScaleTransform(1.0, 1.0);
					mainPanel.LayoutTransform = scale;
				}

				// An animation on ScaleX or ScaleY would override the values set below, so any
				// running animation is removed first.
				if (scale.HasAnimatedProperties)
				{
					scale.BeginAnimation (ScaleTransform.ScaleXProperty, null);
					scale.BeginAnimation (ScaleTransform.ScaleYProperty, null);
				}

				scale.ScaleX = ZoomSimu;
				scale.ScaleY = ZoomSimu;
			}
			else
			{
				var screenWidth  = (int) SystemParameters.PrimaryScreenWidth;
				var screenHeight = (int) SystemParameters.PrimaryScreenHeight;

				// The scale is the screen size relative to 1920x1080 minus 0.1; for example
				// 1920x1080 gives 0.9 on both axes, 2560x1440 gives about 1.233, and 1366x768
				// gives about 0.61 on both.
				mainPanel.LayoutTransform = new ScaleTransform((screenWidth / 1920.00 - 0.1), (screenHeight / 1080.00 - 0.1));
			}

			mainPanel.HorizontalAlignment      = HorizontalAlignment.Center;
			mainPanel.VerticalAlignment        = VerticalAlignment.Center;

			FillDataTypes();
			FillOperators();
			FillFnBlocks();

			var prgRoot = new ProgramGroup
			{
				Name             = mResourceManager.GetString("TREE_NODE_PROGRAM")
			};

			// The tree starts with one root group for programs; RemovePrograms is passed to the
			// view model as its removal callback.
			var vm = new BaseViewModel(new[] { prgRoot }, RemovePrograms);

			treeProjectStruct.DataContext = vm;
			// Passing true as the last argument makes these handlers run even when a tree item has
			// already marked the mouse event handled.
			treeProjectStruct.AddHandler(MouseLeftButtonDownEvent,            new MouseButtonEventHandler (TreeProjectStruct_MouseLeftButtonDown),        true);
			treeProjectStruct.AddHandler(PreviewMouseRightButtonDownEvent,    new MouseButtonEventHandler (TreeProjectStruct_PreviewMouseRightButtonDownEvent),        true);
			treeProjectStruct.AddHandler(MouseRightButtonUpEvent,             new MouseButtonEventHandler (TreeProjectStruct_MouseRightButtonUp), true);
			treeProjectStruct.AddHandler(Control.MouseDoubleClickEvent,       new MouseButtonEventHandler (TreeProjectStruct_MouseDoubleClick), true);

			smAdd.    Header   = mResourceManager.GetString("MENU_NEW_PROGRAM");
			smAdd.    Click   += SmAdd_Click;

			smRemove. Header   = mResourceManager.GetString("MENU_DELETE_PROGRAM");
			smRemove. Click   += SmRemove_Click;

			smUpdate. Header   = mResourceManager.GetString("MENU_UPDATE_PROGRAM");
			smUpdate. Click   += SmUpdate_Click;

			smRemoveAll.Header  = mResourceManager.GetString("MENU_DELETE_ALL_PROGRAM");
			smRemoveAll.Click  += SmRemoveAll_Click;

			// The menu's Loaded event runs as it opens, so its items are enabled for the node
			// selected at that moment.
			prgContextMenu.Loaded += PrgTreeview_Loaded;
			prgContextMenu.Items.Add(smAdd);
			prgContextMenu.Items.Add(smUpdate);
			prgContextMenu.Items.Add(smRemove);
			prgContextMenu.Items.Add(smRemoveAll);
			treeProjectStruct.ContextMenu = prgContextMenu;

            tabClose.Header = mResourceManager.GetString("MENU_CLOSE_PROGRAM");
			tabClose.Click += TabClose_Click;

            tabCloseOthers.Header  = mResourceManager.GetString("MENU_CLOSE_OTHERS_PROGRAM");
			tabCloseOthers.Click  += TabCloseOthers_Click;

            tabCloseAll.Header = mResourceManager.GetString("MENU_CLOSE_ALL_PROGRAM");
			tabCloseAll.Click += TabCloseAll_Click;

			tabContextMenu.Items.Add(tabClose);
			tabContextMenu.Items.Add(tabCloseOthers);
			tabContextMenu.Items.Add(tabCloseAll);
			tabDynamic.PreviewMouseRightButtonDown +=TabDynamic_PreviewMouseRightButtonDown;

			OperandHelper.UpdateIndexAndSetValue();

			// With a project file already set, the UI is enabled and its program tabs are opened
			// right away.
			if (!String.IsNullOrEmpty(SimuGeneralMethods.CurrentProjectFile))
			{
				EnableDisableUIElements(true);
                OpenTabsIfNot();

            }

			// Both brushes are the same red; only the opacity tells an enabled breakpoint from a
			// disabled one.
			brush_Breakpoint_Enabled  = new SolidColorBrush{ Color   = Color.FromRgb(255, 0, 0), Opacity  = 1.0};
            brush_Breakpoint_Disabled = new SolidColorBrush{ Color   = Color.FromRgb(255, 0, 0), Opacity  = 0.2};
			// The ObservableCollection is built from a copy of activeWatchVariables' current
			// items, so later changes to that list do not reach the grid unless ItemsSource is
			// replaced.
			dgWatchVariable.ItemsSource = new ObservableCollection<VariableItem>(activeWatchVariables);
            // The cycle count handler is added with +=, while SaveCallback is assigned with =,
            // which replaces any handler set before.
            SimuGeneralMethods.UpdateCountsCallback += UpdateCycleCounts;
            SimuGeneralMethods.SaveCallback = SaveCallbackHandler;
        }

		/// <summary>
		/// Picks the enabled items by the run-time type name of the selected node: a group allows
		/// add and delete-all, a program allows update and delete. With no selection all four are
		/// disabled; any other type name leaves the items as they were.
		/// </summary>
		private void PrgTreeview_Loaded(object sender, RoutedEventArgs e)
		{
			if (treeProjectStruct.SelectedItem == null)
			{
				smAdd.      IsEnabled = false;
				smUpdate.   IsEnabled = false;
				smRemove.   IsEnabled = false;
				smRemoveAll.IsEnabled = false;
			}
			else
			{
				var treeViewModelObjType = treeProjectStruct.SelectedItem.GetType().Name;

				switch (treeViewModelObjType)
				{
					case "ProgramGroupViewModel":
						smAdd.      IsEnabled = true;
						smUpdate.   IsEnabled = false;
						smRemoveAll.IsEnabled = true;
						smRemove.   IsEnabled = false;
						break;
					case "ProgramViewModel":
						smAdd.      IsEnabled = false;
						smUpdate.   IsEnabled = true;
						smRemoveAll.IsEnabled = false;
						smRemove.   IsEnabled = true;
						break;
				}
			}
		}

		/// <summary>
		/// Tabs and programs are matched by name: the clicked TextBlock's text is compared with tab
		/// headers and program names. An open tab is only selected; otherwise a tab is created for
		/// the program with that name, if one exists.
		/// </summary>
		private void TreeProjectStruct_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (e.OriginalSource is TextBlock)
			{
				var alreadyExists = openTabs.Exists(t => t.Header.Equals((e.OriginalSource as TextBlock).Text));

				if (!alreadyExists)
				{
					var prg = SimuGeneralMethods.SimuPrograms.Find(t => t.Name.Equals((e.OriginalSource as TextBlock).Text));
					if (prg != null)
					{
						// Clearing DataContext before AddTabItem and assigning openTabs again
						// afterwards makes the tab control read the list again before the new tab
						// is selected.
						tabDynamic.DataContext = null;
						var tabItem = AddTabItem(prg);
						tabDynamic.DataContext = openTabs;
						tabDynamic.SelectedItem = tabItem;
					}
				}
				else
				{
					var tabItem             = openTabs.Find(t => t.Header.Equals((e.OriginalSource as TextBlock).Text));
					tabDynamic.SelectedItem = tabItem;
				}
			}
		}

		private void Expander_Expanded (object sender, RoutedEventArgs e)
		{
			mainGrid.BringIntoView();
		}

		/// <summary>
		/// Keeps one Variable window: each open Variable window is restored if minimized, activated
		/// and made topmost. A new window is created only when none is found, and
		/// OnSimulationChange is called on it after Show.
		/// </summary>
		private void TreeViewItemVariable_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			bool isAlreadyOpen = false;
			
			foreach (Window window in Application.Current.Windows)
			{
				if (window is Variable)
				{
					isAlreadyOpen = true;

					if (window.WindowState == WindowState.Minimized)
					{
						window.WindowState = WindowState.Normal;
					}
				    window.Activate();
				    window.Topmost = true;
				    window.Focus();
				}
			}

			if (!isAlreadyOpen)
			{
			    Variable variable = new Variable(mSimulatorPlugin);
			    variable.Show();
			    variable.OnSimulationChange();
            }
		}

		private void TreeProjectStruct_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// Walks up from the clicked element to its TreeViewItem and focuses it; in WPF focusing a
		/// tree item selects it, so the context menu then works on the node under the mouse.
		/// </summary>
		private void TreeProjectStruct_PreviewMouseRightButtonDownEvent(object sender, MouseButtonEventArgs e)
		{
			var treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);

            if (treeViewItem != null)
			{
				treeViewItem.Focus();
				e.Handled = true;
			}
		}

		private void TreeProjectStruct_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
        }

		/// <summary>
		/// Recurses through generated containers and gives each one the program context menu.
		/// ContainerFromItem returns null for items with no generated container, for example
		/// children of a collapsed node, and those are skipped.
		/// </summary>
		private void ExpandSubContainers(ItemsControl parentContainer)
		{
			foreach (var childObj in parentContainer.Items)
			{
				if (parentContainer.ItemContainerGenerator.ContainerFromItem(childObj) is TreeViewItem childContainer)
				{
					childContainer.ContextMenu = prgContextMenu;

					if (childContainer.Items.Count > 0)
					{
						ExpandSubContainers(childContainer);
					}
				}
			}
		}

		/// <summary>
		/// Returns the nearest TreeViewItem at or above source in the visual tree, or null when
		/// source is null or no such ancestor exists.
		/// </summary>
		private TreeViewItem VisualUpwardSearch(DependencyObject source)
		{
			while (source != null && !(source is TreeViewItem))
			{
				source = VisualTreeHelper.GetParent(source);
			}

			return source as TreeViewItem;
		}

        private TabItem VisualUpwardSearchTab(DependencyObject source)
		{
			while(source != null && !(source is TabItem))
				source = VisualTreeHelper.GetParent(source);

            return source as TabItem;
		}

		#region Surrounding Events

		private void TabCloseAll_Click(object sender, RoutedEventArgs e)
		{
            // The method loops over a copy, because CloseTab removes entries from openTabs during
            // the loop. A tab the user cancels stays open.
            List<TabItem> originalList = new List<TabItem>(openTabs);

            // Selecting the first tab before each close matches the index 0 passed to CloseTab,
            // which keeps the first remaining tab selected, or none once the list is empty.
            tabDynamic.SelectedIndex = 0;
            foreach (TabItem tabItem in originalList)
            {
                CloseTab(tabItem, 0);
                tabDynamic.SelectedIndex = 0;
            }

			tabDynamic.DataContext = null;
			tabDynamic.DataContext = openTabs;
		}

		/// <summary>
		/// Closes every tab but the selected one; index counts kept tabs so far. Example: tabs A,
		/// B, C with B selected: A closes (index 0), B is kept (index 1), C closes, and
		/// SelectedIndex 1 leaves B selected.
		/// </summary>
		private void TabCloseOthers_Click(object sender, RoutedEventArgs e)
		{
            int index = 0;
            TabItem curTabItem = tabDynamic.SelectedItem as TabItem;

            List<TabItem> originalList = new List<TabItem>(openTabs);

            tabDynamic.SelectedIndex = 0;
            foreach (TabItem tabItem in originalList)
            {
                if (tabItem != curTabItem)
                {
                    CloseTab(tabItem, 0);
                    tabDynamic.SelectedIndex = index;
                }
                else
                    index++;

                tabDynamic.SelectedIndex = index;
            }
        }

		private void TabClose_Click(object sender, RoutedEventArgs e)
        {
			// Passes the selected index so CloseTab can select a neighbouring tab afterwards.
			CloseTab((tabDynamic.SelectedItem as TabItem), tabDynamic.SelectedIndex);
        }

        /// <summary>
        /// Compares the plain text of the tab's RichTextBox with the stored document of the program
        /// whose name matches the header. Equal text closes at once. Otherwise Yes stores the tab's
        /// FlowDocument in the program and closes, No closes without saving, and Cancel leaves the
        /// tab open.
        /// </summary>
        private void CloseTab(TabItem tabItem, int ind)
        {
            var richText = FindRichTextBox(tabItem);
            var richTextContent = new TextRange(richText.Document.ContentStart, richText.Document.ContentEnd).Text;

            var programDocument = SimuGeneralMethods.SimuPrograms.Find(p => p.Name.Equals(tabItem.Header)).Document;
            var programDocumentContent = new TextRange(programDocument.ContentStart, programDocument.ContentEnd).Text;

            bool closeTab = false;
            if (!programDocumentContent.Equals(richTextContent))
            {
                var result = RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_SAVE_CLOSE"), MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);

                if (result == MessageBoxResult.Yes)
                {
                    closeTab = true;
                    SimuGeneralMethods.SimuPrograms.Find(p => p.Name.Equals(tabItem.Header)).Document = richText.Document;
                }
                else if (result == MessageBoxResult.No)
                {
                    closeTab = true;
                }
            }
            else
            {
                closeTab = true;
			}

			if (closeTab)
			{
				openTabs.Remove(tabItem);
				tabDynamic.DataContext = null;
				tabDynamic.DataContext = openTabs;
				// Picks the selection after removal: none left gives -1, ind 0 gives 0, a removed
				// last tab selects the new last one, and otherwise the tab that moved into ind.
				// Example: with three tabs, closing index 2 leaves two and selects 1.
				tabDynamic.SelectedIndex = openTabs.Count == 0 ? -1 : (ind == 0 ? 0 : openTabs.Count == ind ? ind - 1 : ind); ;
            }
        }

		#endregion


		#region Treeview apis

		/// <summary>
		/// Returns false for every program; this is the callback handed to BaseViewModel in the
		/// constructor.
		/// </summary>
		public bool RemovePrograms(Program prg)
		{
			return false;
		}

		public TabItem TabFeatureItem { get; }

		/// <summary>
		/// The view is enabled when no Bluetooth LE device is set, the device type is Quad, or
		/// either MCU sub-device check passes. The three license flags are set from whether the
		/// license feature list contains the matching resource strings.
		/// </summary>
		public void SelectedDeviceChanged()
		{
			IsEnabled =
				GeneralMethods.BluetoothLeDevice                  == null                   ||
				GeneralMethods.DeviceType                         == ConfigDeviceType.Quad  ||
				GeneralMethods.IsSubDeviceMcuCanopen(ConfigDeviceType.RenesasMCU)           ||
				GeneralMethods.IsSubDeviceMcuJ1939  (ConfigDeviceType.RenesasMCU);

			IsDeveloperHex              = GeneralMethods.LicenseFeatures.Contains(mResourceManager.GetString("FEATURE_HEX_FILE"));
			FieldbusLicense             = GeneralMethods.LicenseFeatures.Contains(mResourceManager.GetString("HEADER_FIELDBUS"));
			RfTelegramLicense			= GeneralMethods.LicenseFeatures.Contains(mResourceManager.GetString("HEADER_RF_TELEGRAM"));
        }

        public bool CanProcess(RalsanixDevice ralsanixDevice)
        {
            return true;
        }

		#endregion


		#region Helper Functions

		/// <summary>
		/// Depth-first search: each child is tested, then its own subtree, before the next sibling.
		/// Returns the first match, or null for a null start or when nothing matches.
		/// </summary>
		public static T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
		{
			if (depObj == null) return null;

			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
			{
				var child = VisualTreeHelper.GetChild(depObj, i);

				var result = (child as T) ?? GetChildOfType<T>(child);
				if (result != null)
				{ 
					return result;
				}
			}

			return null;
		}

		/// <summary>
		/// Variables whose source is in watchVariables are skipped. A block return variable becomes
		/// one entry per output parameter of its function instance; for example, source T1 with
		/// outputs Q and ET adds "T1.Q" and "T1.ET". First throws if no function has that instance
		/// name.
		/// </summary>
		private void FillWatchVariables()
		{
			foreach (var item in SimuGeneralMethods.SimuVariables)
			{
				if (watchVariables.Contains(item.Source))
					continue;

				if (item.Class == VarClass.BlockReturnType)
				{
					var fb = SimuGeneralMethods.SimuFunctions.First(t => t.Instance == item.Source);
					foreach (var param in fb.OutputParam)
					{
						var txt = $"{item.Source}.{param.Name}";
						debuggerVariables.Add(txt);
					}
				}
				else
				{
					debuggerVariables.Add(item.Source);
				}
			}
		}

		/// <summary>
		/// The list is filled only while empty, so every combo that loads later shares the same
		/// list; the drop-down is closed before the source is assigned.
		/// </summary>
		private void VarCombo_Loaded(object sender, RoutedEventArgs e)
		{
			var varCombo = (ComboBox) sender;

			if (debuggerVariables == null || debuggerVariables.Count == 0)
			{
				FillWatchVariables();
			}

			varCombo.IsDropDownOpen = false;
			varCombo.ItemsSource    = debuggerVariables;
		}

		/// <summary>
		/// Deferred LINQ query: sorting by LocalIndex before filtering and grouping keeps the
		/// entries inside each type group in LocalIndex order, and groups appear in the order their
		/// type first occurs.
		/// </summary>
		private IEnumerable<IGrouping<VarDataType, VariableEntry>> GetVariableInfo(string var)
		{
			return SimuGeneralMethods.SimuVariables
				.OrderBy  (o => o.LocalIndex)
				.Where    (s => s.Source.Equals(var))
				.GroupBy  (type => type.Type);
		}
        #endregion
    }
}
