/*
 * Runs the simulator tab's debug cycle and keeps the editor's line highlighting in step with it.
 * The button and menu handlers choose a path. With breakpoints, they hand off to
 * ContinueDebug_Click. Without breakpoints, they run a whole cycle through ExecuteSingleCycle or
 * directly through mValidateservice.SimulateProgram, then show the result and stop on failure.
 * StopDebugMenuItem_Click undoes all of this: it restores each tab's document, resets the flags
 * and repaints the breakpoint lines. FillProgLines, FillSimuLines and FillBreakPoints number only
 * non-blank lines that do not start with "//", so an index in breakpoints addresses the same line
 * in progLines and simuLines. Document edits are wrapped in switchTab = true/false pairs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Button = System.Windows.Controls.Button;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using static Ralsanix.Common.SimuGeneralMethods;
using Application = System.Windows.Application;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using Keyboard = System.Windows.Input.Keyboard;
using MessageBox = System.Windows.MessageBox;
using RichTextBox = System.Windows.Controls.RichTextBox;
using TextBox = System.Windows.Controls.TextBox;
using TreeView = System.Windows.Controls.TreeView;
using UserControl = System.Windows.Controls.UserControl;
using Ralsanix.Validator;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Provides an implementation of a Tab Item View to be displayed by the Simulator Plugin allowing the Simulator Program Dialog
    /// to be loaded within the Tab Container.
    /// </summary>
    /// <seealso cref="UserControl"/>
    /// <see cref="ITabItemFeature"/>
    public partial class SimulatorView : BaseUserControl, ITabItemFeature
    {
        #region private members

        /// <summary>
        /// Background for an active breakpoint line. FillBreakPoints recognises a breakpoint by
        /// comparing a line's background against this exact instance, so other code painting
        /// breakpoints must reuse this field rather than a new blue brush.
        /// </summary>
        private readonly SolidColorBrush brush_Breakpoint_Enabled = new SolidColorBrush(Colors.Blue);
        /// <summary>
        /// Background for breakpoint lines while IsBreakPointDisable is set. FillBreakPoints does
        /// not count a line with this background as a breakpoint.
        /// </summary>
        private readonly SolidColorBrush brush_Breakpoint_Disabled = new SolidColorBrush(Colors.Red);
        /// <summary>
        /// Index into simuLines of the line painted yellow after a continue cycle. It is reset to 0
        /// when there are no breakpoints and again on stop.
        /// </summary>
        private int currentSimuLine = 0;
        /// <summary>
        /// Passed unchanged to every SimulateProgram call, together with setupCnt and prevInd.
        /// </summary>
        private ushort programCount = 30;
        private ushort setupCnt;
        private ushort prevInd = 0;
        private bool isSingleStep = false;
        private bool isSetupOnly;
        private bool mIsFromDebugger;
        private bool setCurrentSimuLine;
        /// <summary>
        /// Cleared back to 0 by ClearAllValues when debugging stops.
        /// </summary>
        private int finalbreakpoint = 0;
        private bool setupExecuted = false;
        /// <summary>
        /// Result of the SimulateProgram call made when a started simulation is reloaded in
        /// ExecuteSingleCycle.
        /// </summary>
        Validator.ValidationResult valResult = null;
        internal bool singleClicked;
        private bool mJ1939Enabled;
        private bool mCANOpenEnabled;
        private bool mProfinetEnabled;
        private bool mEthernetIPEnabled;

        private readonly string mName;
        private readonly ResourceManager mResourceManager;
        private readonly SimulatorPlugin mSimulatorPlugin;
        private readonly ValidateService mValidateservice;
        private static double ZoomSimu;
        /// <summary>
        /// Replaced with an empty dictionary at the start of each first cycle.
        /// </summary>
        Dictionary<string, FlowDocument> tempDoc = new Dictionary<string, FlowDocument>();
        private bool mAllowSimulation;
        private bool mAllowSimulationPause;
        private bool mSimulationStop;
        private bool mDebugStop;
        private bool mProgramExist;
        private bool mLogExist;
        private List<VariableItem> mVariableItems;
        private bool mIsDeveloperHex;
        private string mCycleCounter;
        private bool mWatchEnabled;
        private bool mContinueDebug;
        private bool mCycleRunDebug;
        private bool mSingleCycleRun;
        private bool mSimuContinueDebug;
        private bool mNextStepDebug;
        private bool mNewBreakPoint;
        private bool mEnableAllBreakPoint;
        private bool mDisableAllBreakPoint;
        private bool mDeleteAllBreakPoint;
        private string mErrorOutputData;
        private string mWarnOutputData;
        private string mSyntaxValid;
        #endregion
        #region public members
        public bool isFromContinue = false;
        #endregion

        /// <summary>
        /// Passed to every SimulateProgram call. It is set true before each run and cleared by
        /// OnDebuggingStop.
        /// </summary>
        public bool IsFromDebugger
        {
            get { return mIsFromDebugger; }
            set
            {
                // Notifies only on a real change, so repeated sets of true during a debug session
                // raise no extra PropertyChanged events.
                if (value == mIsFromDebugger) return;
                mIsFromDebugger = value;
                NotifyPropertyChange("IsFromDebugger");
            }
        }

        #region public methods

        /// <summary>
        ///  Method to fill/update the lines and breakpoints collection whenever the text is changed inside simulator or breakpoints
        /// </summary>
        private void OnSimuTextChanged()
        {
            // The flag stays raised for both steps, because both repaint document ranges.
            // FillSimuLines must run first: InsertBreakPointsInSimulation indexes simuLines by
            // breakpoint number, and the ranges must belong to the current document.
            switchTab = true;
            FillSimuLines();
            InsertBreakPointsInSimulation();
            switchTab = false;
        }

        /// <summary>
        /// Method to execute one cycle based on the parameters
        /// </summary>
        /// <param name="isFirstCycle">Flag to execute the single cycle execution</param>
        /// <param name="isSingleStep">Flag indicating whether the cycle is executed step by step</param>
        /// <param name="singleClicked">Flag indicating whether the single cycle button was clicked</param>
        private async void ExecuteSingleCycle(
            bool isFirstCycle = true,
            bool isSingleStep = false,
            bool singleClicked = false)
        {
            // This method is async void, so callers cannot await it or see its failures. Any
            // exception is logged at Debug level in the catch below, and the finally block still
            // runs, including after the early returns.
            try
            {
                // load program only in the first cycle or ContinueDebug
                if (isFirstCycle)
                {

                    // A first cycle clears the previous run's output text and log flag before
                    // anything is validated.
                    tempDoc = new Dictionary<string, FlowDocument>();
                    OpenTabsIfNot();
                    WarnOutputData = string.Empty;
                    ErrorOutputData = string.Empty;
                    LogExist = false;
                    if (tabDynamic.SelectedItem != null)
                    {
                        RichTextBoxEx rtx = FindRichTextBox(tabDynamic.SelectedItem as System.Windows.Controls.TabItem);
                        // The simulation is already marked as started, so this is a restart. The
                        // tab's document is restored from the program whose Name equals the tab
                        // header, or replaced with an empty document if no program matches. After
                        // that the program is simulated again.
                        if (SimuGeneralMethods.IsSimulationStart && rtx != null)
                        {
                            SimuGeneralMethods.IsSimulationStart = false;
                            OnSimulationChanged();
                            var prg = SimuGeneralMethods.SimuPrograms?.FirstOrDefault(x =>
                                        x.Name.Equals((tabDynamic.SelectedItem as TabItem)?.Header?.ToString()));
                            rtx.IsEnabled = true;
                            rtx.Document = prg?.Document ?? new FlowDocument();

                                rtx.ResetIntelliSense();

                                valResult = await mValidateservice.SimulateProgram(UpdateUiCallback, IsFromDebugger, isFirstCycle, isSingleStep, setupCnt, programCount, prevInd, false, false, singleClicked);

                                // On a failed run the result is shown and the stop handler resets
                                // the whole debug state, so the caller must not expect the started
                                // flags to survive.
                                if (!valResult.Isvalid)
                                {
                                    UpdateResultOnUI(valResult, false, true);
                                    StopDebugMenuItem_Click(null, null);
                                    return;
                                }

                            
                        }
                        else // Else will be for first time execution
                        {
                            // This is the first start: all programs are validated without
                            // simulating them. Only a valid result sets the started and state
                            // flags.
                            var programList = ValidatePrograms(false);
                            if (programList != null && programList.Isvalid)
                            {
                                SimuGeneralMethods.IsSimulationStart = true;
                                SimuGeneralMethods.SimulationState = true;
                                AllowSimulationPause = true;
                                // The flag stays true unless some program has non-whitespace text.
                                // For example, with programs holding "  " and "x=1", it becomes
                                // false and no message appears. When every program is blank, the
                                // message is shown but the run still goes on.
                                bool emptyValue = true;

                                foreach (var prg in SimuGeneralMethods.SimuPrograms)
                                {
                                    if (prg.Document != null)
                                    {
                                        var startpoint = prg.Document.ContentStart;
                                        var endpoint = prg.Document.ContentEnd;
                                        var txtrange = new TextRange(startpoint, endpoint).Text;
                                        if (!string.IsNullOrEmpty(txtrange.Trim()))
                                            emptyValue = false;
                                    }
                                }
                                if (emptyValue)
                                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_EMPTY_PROGRAMS"), MessageBoxButton.OK, Ralsanix.Common.Infrastructure.MessageBoxImage.None, Application.Current.MainWindow, false);

                                // With the log window setting on, only the log window is opened on
                                // this path, and no cycle is simulated here.
                                if (SimuGeneralMethods.SimuSettings.ShowSimulateLogWindow)
                                {
                                    //Displaying Log window only one time
                                    OpenLogWindow();
                                }
                                else
                                {
                                    // The first cycle is run here. On success the current line is
                                    // highlighted and the flags switch to continue mode.
                                    // firstCycle is cleared so that the next call takes the
                                    // non-first branch below.
                                    IsFromDebugger = true;

                                        programList = await mValidateservice.SimulateProgram(UpdateUiCallback, IsFromDebugger, isFirstCycle, isSingleStep, setupCnt, programCount, prevInd, false, false, singleClicked);
                                        if (!programList.Isvalid)
                                        {
                                            UpdateResultOnUI(programList, false, true);
                                            StopDebugMenuItem_Click(null, null);
                                            return;
                                        }

                                    switchTab = true;
                                    HighlightLine(false, false);
                                    switchTab = false;
                                    ContinueDebug = true;
                                    AllowSimulationPause = false;
                                    firstCycle = false;
                                    switchTab = true;
                                }
                            }
                            else
                            {
                                // Validation failed. The log flag is set and the method returns,
                                // and the finally block still toggles the tabs.
                                LogExist = true;
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // A later cycle runs the program again without reloading documents. The result
                    // is always shown, and an invalid result also stops debugging.
                    IsFromDebugger = true;
                    var results = new Validator.ValidationResult();

                        results = await mValidateservice.SimulateProgram(UpdateUiCallback, IsFromDebugger, isFirstCycle, isSingleStep, setupCnt, programCount, prevInd, false, false, singleClicked);
                        UpdateResultOnUI(results, false, true);
                        if (!results.Isvalid)
                        {
                            StopDebugMenuItem_Click(null, null);
                        }
                }
            }
            catch (Exception ex)
            {
                mSimulatorPlugin.Result(EnumLogLevel.Debug, string.Empty, ex, false);
            }
            finally
            {
                // Selecting tab 0 and then tab 1 forces the main tab to be selected anew, and its
                // editor is re-enabled. Single-step runs skip this so that the step position is
                // kept.
                if (!isSingleStep)
                {
                    tabDynamic.SelectedIndex = 0;
                    tabDynamic.SelectedIndex = 1;
                    FindRichTextBox(tabDynamic.SelectedItem as System.Windows.Controls.TabItem).IsEnabled = true;
                }
            }
        }

        #region public events

        /// <summary>
        /// Runs one cycle, or continues to the next breakpoint. isFromContinue and the breakpoint
        /// count pick the path. singleClicked is set true and passed to every run this method
        /// triggers.
        /// </summary>
        private async void BtnSingleCycleContinue_Click(object sender, RoutedEventArgs e)
        {
            IsSingleStepClick = false;
            // In single-step mode the first cycle has already been prepared, so the next run is
            // not treated as a first cycle that reloads programs.
            if (isSingleStep && firstCycle) firstCycle = false;
            singleClicked = true;
            if (breakpoints.Count == 0)
            {
                currentSimuLine = 0;
            }
            // Not continuing from an earlier stop: the line lists, single-step data, simu lines
            // and breakpoint colours are rebuilt from the current documents before breakpoints are
            // searched.
            if (!isFromContinue)
            {
                if (tabDynamic.SelectedIndex != 1) SwitchTab(Tabs.MAIN);
                FillProgLines();
                FillSingleStepData();
                OnSimuTextChanged();
                FindBreakpoint(true, true);
                if (breakpoints.Count > 0)
                {
                    // If single-stepping was already under way, the simulation is marked as
                    // started with setup done, so ContinueDebug_Click resumes rather than starting
                    // over.
                    if (isSingleStep)
                    {
                        SimulationState = true;
                        SimuGeneralMethods.IsSimulationStart = true;
                        Simulate.isSetupExecuted = true;
                    }
                    isSingleStep = true;
                    ContinueDebug_Click(null, null, singleClicked);
                }
                else if (breakpoints.Count == 0)
                {
                    isSingleStep = false;
                    // ExecuteSingleCycle is not awaited. The highlight is queued through the
                    // dispatcher at ContextIdle priority, so it waits for pending higher-priority
                    // dispatcher work.
                    ExecuteSingleCycle(firstCycle, isSingleStep, singleClicked);
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // highlights the breakpoint
                        HighlightLine(true);
                    }),
               DispatcherPriority.ContextIdle);
                }
                else
                {
                    isSingleStep = true;
                    FindBreakpoint(false, false);
                    ExecuteSingleCycle(firstCycle, isSingleStep, singleClicked);
                }
            }
            else
            {
                // Continuing after an earlier cycle with breakpoints set: the next breakpoint is
                // found and execution resumes there.
                if (!firstCycle && breakpoints.Count > 0)
                {
                    isSingleStep = true;
                    FindBreakpoint(true);
                    ContinueDebug_Click(null, null, singleClicked);
                }
                else if (breakpoints.Count == 0)
                {
                    isSingleStep = false;
                    SimuGeneralMethods.IsSimulationStart = true;
                    SimulationState = true;
                    IsFromDebugger = true;

                    var results = new Validator.ValidationResult();

                        // With no breakpoints, a whole cycle is run directly as a non-first cycle
                        // with a previous index of 0. isFromContinue is passed, unlike in
                        // ExecuteSingleCycle.
                        results = await mValidateservice.SimulateProgram(UpdateUiCallback, IsFromDebugger, false, isSingleStep, setupCnt, programCount, 0, false, isFromContinue, singleClicked);
                        UpdateResultOnUI(results, false, true);
                        if (!results.Isvalid)
                        {
                            StopDebugMenuItem_Click(null, null);
                        }

                    // The current simu line is painted yellow before and after the tab toggle, so
                    // the highlight is applied to the ranges of the reselected main tab too.
                    if (simuLines.Count > 0)
                    {
                        switchTab = true;
                        simuLines[currentSimuLine].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Yellow);
                        switchTab = false;
                    }
                    tabDynamic.SelectedIndex = 0;

                    tabDynamic.SelectedIndex = 1;
                    if (simuLines.Count > 0)
                    {
                        switchTab = true;
                        simuLines[currentSimuLine].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Yellow);
                        switchTab = false;
                    }
                    // Clearing SimulationState to null after a completed continue cycle matches
                    // what the stop handler sets.
                    SimulationState = null;
                    FindRichTextBox(tabDynamic.SelectedItem as System.Windows.Controls.TabItem).IsEnabled = true;
                }
                else
                {
                    // The remaining case is the first cycle with breakpoints. The simulation is
                    // marked started, and execution continues to the first breakpoint found.
                    SimuGeneralMethods.IsSimulationStart = true;
                    SimulationState = true;
                    FindBreakpoint(false);
                    isSingleStep = true;
                    ContinueDebug_Click(null, null, singleClicked);
                }
            }
        }


        #endregion

        #region events for Menu items in Simu
        /// <summary>
        /// Runs when simulation is allowed, or when a simu continue is pending. All step and
        /// continue flags are reset so that BtnSimulate_Click starts a plain continuous run.
        /// </summary>
        private void RunMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (AllowSimulation || (!AllowSimulation && SimuContinueDebug))
            {
                SimuGeneralMethods.IsSimulationStart = false;
                ContinueDebug = true;
                CycleRunDebug = false;
                SimuContinueDebug = false;
                SingleCycleRun = false;
                NextStepDebug = false;
                isFromContinue = false;
                BtnSimulate_Click(null, null);
            }
        }

        /// <summary>
        /// Also called with null arguments from ExecuteSingleCycle and the continue handler when a
        /// run fails. The steps come in order: reset the simulator, restore the documents of both
        /// tabs, reset the debug flags and counters, then repaint breakpoints on tab 1.
        /// </summary>
        private void StopDebugMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Simulate.ResetProgram();
            SimulationState = null;
            AllowSimulationPause = false;
            SimuGeneralMethods.IsSimulationStart = false;

            OnSimulationChanged();
            //code to reset the simuCode in left panel
            var rtx = FindRichTextBox(tabDynamic.SelectedItem as System.Windows.Controls.TabItem);
            // The currently selected tab gets its program's document back by matching the program
            // Name to the tab header. If no program matches, an empty document is used.
            var prg = SimuGeneralMethods.SimuPrograms?.FirstOrDefault(x =>
                    x.Name.Equals((tabDynamic.SelectedItem as TabItem)?.Header?.ToString()));
            rtx.IsEnabled = true;
            rtx.IsReadOnly = false;
            SimuGeneralMethods.switchTab = true;
            // The document is assigned through the dispatcher at Normal priority while switchTab
            // is raised. The flag is lowered right after Invoke returns.
            Dispatcher.Invoke(() => rtx.Document = prg?.Document ?? new FlowDocument(),
                DispatcherPriority.Normal);
            SimuGeneralMethods.switchTab = false;


                rtx.ResetIntelliSense();
            //switch to progLines and update highlighting
            FillProgLines();

            //switch to mainEditorBox and update highlighting
            tabDynamic.SelectedIndex = 0;

            //code to reset the simuCode in middle panel
            rtx = FindRichTextBox(tabDynamic.SelectedItem as System.Windows.Controls.TabItem);
            // Tab 0 is restored the same way as the previously selected tab. FillProgLines is then
            // called again, so progLines holds ranges of the newly assigned document.
            prg = SimuGeneralMethods.SimuPrograms?.FirstOrDefault(x =>
                x.Name.Equals((tabDynamic.SelectedItem as TabItem)?.Header?.ToString()));
            rtx.IsEnabled = true;
            rtx.IsReadOnly = false;
            SimuGeneralMethods.switchTab = true;
            Dispatcher.Invoke(() => rtx.Document = prg?.Document ?? new FlowDocument(),
                DispatcherPriority.Normal);
            SimuGeneralMethods.switchTab = false;


                rtx.ResetIntelliSense();
            tabDynamic.SelectedIndex = 0;
            FillProgLines();

            // Tab 0 was just selected, so every program line there is reset to a white background.
            if (tabDynamic.SelectedIndex == 0)
            {
                foreach (TextRange tr in progLines)
                {
                    tr.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.White);
                }

            }


            OnDebuggingStop();

            EnableDisableOnSimuStart(true);
            lblCycleCount.Visibility = Visibility.Hidden;
            tbCycleCount.Visibility = Visibility.Hidden;
            // The cycle counter and cycle time are reset at Send priority, which runs them ahead
            // of other queued dispatcher work.
            Dispatcher.Invoke(new Action(() =>
            {
                CycleCounter = "0";
                Simulate.cycleTime = 0;
            }),
               DispatcherPriority.Send);
            // The debug menu is set to state 4 after a stop. The meaning of the value is defined
            // in EnableDisableDebuggerMenu.
            EnableDisableDebuggerMenu(4);
            IsSingleStepClick = false;
            SimuContinueDebug = false;
            // Breakpoints are repainted on tab 1 after progLines is refilled from it. When
            // breakpoints are enabled but none exist, every line turns white. When they are
            // disabled, stored breakpoints are shown red.
            tabDynamic.SelectedIndex = 1;
            FillProgLines();
            var lines = GetLines();
            if (!IsBreakPointDisable)
            {
                if (lines != null && breakpoints != null && breakpoints.Count > 0)
                {
                    foreach (int index in breakpoints)
                    {
                        switchTab = true;
                        progLines[index].ApplyPropertyValue(TextElement.BackgroundProperty, brush_Breakpoint_Enabled);
                        switchTab = false;
                    }

                }
                else
                {
                    foreach (TextRange tr in progLines)
                    {
                        switchTab = true;
                        tr.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.White);
                        switchTab = false;
                    }
                }
            }
            else
            {
                if (lines != null && breakpoints != null && breakpoints.Count > 0)
                {
                    foreach (int index in breakpoints)
                    {
                        switchTab = true;
                        // The line is first painted white and then red, leaving the
                        // disabled-breakpoint colour on each stored breakpoint.
                        progLines[index].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.White);
                        progLines[index]
                            .ApplyPropertyValue(TextElement.BackgroundProperty, brush_Breakpoint_Disabled);
                        switchTab = false;
                    }

                }
            }
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Method to reset the simulation corresponding to debugging
        /// </summary>
        private void OnDebuggingStop()
        {
            // Returns the debug flags to their idle values. firstCycle set to true makes the next
            // ExecuteSingleCycle reload and validate the programs, and AllowSimulation set to true
            // re-enables starting a run.
            IsFromDebugger = false;
            ContinueDebug = false;
            CycleRunDebug = true;
            AllowSimulation = true;
            SingleCycleRun = false;
            NextStepDebug = false;
            firstCycle = true;
            setupExecuted = false;
            isFromContinue = false;
            currentSimuLine = 0;
            WatchEnabled = false;
            isSingleStep = false;
            Simulate.isSetupExecuted = false;
            ClearAllValues();
            // The watch grid is bound to a new collection built from the items of
            // activeWatchVariables.
            dgWatchVariable.ItemsSource = new ObservableCollection<VariableItem>(activeWatchVariables);
        }
        /// <summary>
        /// Method to reset the simulator plugin
        /// </summary>
        private void ClearAllValues()
        {
            // The ClearAll_Click handler is called with null sender and arguments, so it must not
            // depend on either.
            ClearAll_Click(null, null);
            singleStepData.Clear();
            finalbreakpoint = 0;
        }
        #endregion

        /// <summary>
        /// Method to Fill Simulation lines form mainEditBox
        /// </summary>
        private void FillSimuLines()
        {
            // simuLines is emptied even when GetLines returns null, and in that case it stays
            // empty.
            BlockCollection lines = GetLines();
            simuLines.Clear();
            if (lines != null)
                foreach (var item in lines)
                {
                    var textLine = new TextRange(item.ContentStart, item.ContentEnd);
                    // Whitespace-only lines and lines whose text begins with "//" are skipped. The
                    // check has no trim, so "  // x" is kept as a code line. This must match
                    // FillProgLines and FillBreakPoints, or breakpoint indexes would point at the
                    // wrong range.
                    if (!(string.IsNullOrWhiteSpace(textLine.Text) || textLine.Text.StartsWith("//")))
                    {
                        simuLines.Add(textLine);
                    }
                }
        }

        /// <summary>
        /// Method to fill program lines from mainEdit
        /// </summary>
        private void FillProgLines()
        {
            // progLines is rebuilt from scratch each time, so ranges taken before a document was
            // replaced are dropped.
            BlockCollection lines = GetLines();
            progLines.Clear();
            if (lines != null)
                foreach (var item in lines)
                {
                    var textLine = new TextRange(item.ContentStart, item.ContentEnd);
                    // Same filter as FillSimuLines. For the lines "a", "", "// c", "d", progLines
                    // gets the ranges for "a" and "d" at indexes 0 and 1.
                    if (!(string.IsNullOrWhiteSpace(textLine.Text) ||
                          textLine.Text.StartsWith("//")  ))
                    {
                        progLines.Add(textLine);
                    }
                }
        }

        /// <summary>
        /// Method to fill break points from mainEdit
        /// </summary>
        private void FillBreakPoints()
        {
            var lines = GetLines();
            // While breakpoints are disabled, the list is not cleared. Stored indexes survive, and
            // matching lines are only added if missing.
            if (!IsBreakPointDisable)
            {
                breakpoints.Clear();
            }
            if (lines != null)
            {
                // Numbering starts at -1 so the first code line is 0. As in FillProgLines,
                // comment and whitespace-only lines are skipped, so for the same lines "a",
                // "// x", "b", b gets index 1 here and in progLines.
                var lineNumber = -1;
                foreach (var item in lines)
                {
                    var textLine = new TextRange(item.ContentStart, item.ContentEnd);

                    if (!(string.IsNullOrWhiteSpace(textLine.Text) || textLine.Text.StartsWith("//")))
                    {
                        lineNumber += 1;
                        // Only lines with a background value are checked. A line counts as a
                        // breakpoint if its background is the enabled-brush instance itself,
                        // compared by reference, or if it equals the Orange brush. Red, white and
                        // yellow lines are not counted.
                        if (textLine.GetPropertyValue(TextElement.BackgroundProperty) != null)
                        {
                            if (textLine.GetPropertyValue(TextElement.BackgroundProperty) == brush_Breakpoint_Enabled ||
                                textLine.GetPropertyValue(TextElement.BackgroundProperty).Equals(Brushes.Orange))
                            {
                                // The Contains check keeps each line index in the list at most
                                // once.
                                if (!breakpoints.Contains(lineNumber))
                                    breakpoints.Add(lineNumber);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method to update colours of breakpoint in simu window
        /// </summary>
        private void InsertBreakPointsInSimulation()
        {
            // Breakpoint indexes address simuLines, so FillSimuLines must have run against the
            // same document first. Painting only happens while tab 1 is selected.
            if (breakpoints.Count > 0 && !IsBreakPointDisable)
            {
                foreach (var index in breakpoints)
                {
                    if (tabDynamic.SelectedIndex == 1)
                    {
                        switchTab = true;
                        simuLines[index].ApplyPropertyValue(TextElement.BackgroundProperty, brush_Breakpoint_Enabled);
                        simuLines[index].ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.White);
                        switchTab = false;
                    }
                }
            }
            else
            {
                // This branch also runs when the list is empty, and then it paints nothing.
                // Otherwise the breakpoints are disabled and are shown red with white text.
                foreach (var index in breakpoints)
                {
                    if (tabDynamic.SelectedIndex == 1)
                    {
                        switchTab = true;
                        simuLines[index].ApplyPropertyValue(TextElement.BackgroundProperty, brush_Breakpoint_Disabled);
                        simuLines[index].ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.White);
                        switchTab = false;
                    }
                }
            }
        }
        #endregion
    }
}
