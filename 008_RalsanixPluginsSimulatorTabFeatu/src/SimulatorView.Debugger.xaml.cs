/*
 * Runs the simulator's step debugger over two program tabs: index 0 of tabDynamic holds the setup
 * program and index 1 the main program. Breakpoints exist only as line backgrounds in each tab's
 * RichTextBox. The enabled or disabled breakpoint brush marks a breakpoint, orange marks one just
 * hit, yellow marks the current line and white marks none. The menu handlers repaint lines and
 * then refresh the menu flags through EnableDisableDebuggerMenu. A step fills progLines and
 * singleStepData, FindBreakpoint turns the lines ahead into expression counts,
 * ExecuteSeldelinInstructions passes them to mValidateservice.SimulateProgram, and HighlightLine
 * then moves the highlight, all sharing currentSimuLine, breakpoints and static flags on
 * SimuGeneralMethods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using Ralsanix.Validator;
using ValidationResult = Ralsanix.Validator.ValidationResult;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Interaction logic for SimulatorView.xaml
    /// </summary>
    public partial class SimulatorView : BaseUserControl, ITabItemFeature
    {
        #region Property Region

        /// <summary>
        /// Each of these flag properties returns early when the value is unchanged, so
        /// NotifyPropertyChange fires only on a real change. The name string passed must match the
        /// property name for bindings to react.
        /// </summary>
        public bool EthernetEnabled
        {
            get { return mEthernetEnabled; }

            set
            {
                if (value == this.mEthernetEnabled)
                {
                    return;
                }

                this.mEthernetEnabled = value;
                base.NotifyPropertyChange("EthernetEnabled");
            }
        }

        public bool CANBUSEnabled
        {
            get { return this.mCanbusEnabled; }

            set
            {
                if (value == this.mCanbusEnabled)
                {
                    return;
                }

                this.mCanbusEnabled = value;
                base.NotifyPropertyChange("CANBUSEnabled");
            }
        }


        public bool J1939Enabled
        {
            get { return this.mJ1939Enabled; }

            set
            {
                if (value == this.mJ1939Enabled)
                {
                    return;
                }

                this.mJ1939Enabled = value;
                base.NotifyPropertyChange("J1939Enabled");
            }
        }

        public bool CANOpenEnabled
        {
            get { return this.mCANOpenEnabled; }

            set
            {
                if (value == this.mCANOpenEnabled)
                {
                    return;
                }

                this.mCANOpenEnabled = value;
                base.NotifyPropertyChange("CANOpenEnabled");
            }
        }

        public bool ProfinetEnabled
        {
            get { return this.mProfinetEnabled; }

            set
            {
                if (value == mProfinetEnabled)
                {
                    return;
                }

                this.mProfinetEnabled = value;
                base.NotifyPropertyChange("ProfinetEnabled");
            }
        }

        public bool EthernetIPEnabled
        {
            get { return this.mEthernetIPEnabled; }

            set
            {
                if (value == mEthernetIPEnabled)
                {
                    return;
                }

                this.mEthernetIPEnabled = value;
                base.NotifyPropertyChange("EthernetIPEnabled");
            }
        }

        #endregion Property Region

        #region Step-1
        /// <summary>
        /// Next Step Debug Button Event.
        /// </summary>
        /// <param name="sender">The Sender.</param>
        /// <param name="e">Event Argument.</param>
        private void NextStepItem_Click(object sender, RoutedEventArgs e)
        {
            // isSingleStep is the field HighlightLine reads. The static IsSingleStepClick is
            // checked by HighlightLine in its branch for disabled breakpoints.
            isSingleStep = true;
            SimuGeneralMethods.IsSingleStepClick = true;
            // On the setup tab, control moves to the main tab when the setup has no step data,
            // when no cycle has run and there are no lines, or when more than one cycle has run.
            // For example, CycleCounter "3" parses to 3, which is greater than 1. Because
            // SwitchTab sets SelectedIndex to 1, the check below then takes the main-tab branch.
            if (tabDynamic.SelectedIndex == 0)
            {
                FillProgLines();
                if ((singleStepData != null && singleStepData.Count == 0)
                    || ((string.IsNullOrEmpty(CycleCounter) || CycleCounter.Equals("0")) && progLines.Count == 0)
                    || (!string.IsNullOrEmpty(CycleCounter) && long.Parse(CycleCounter) > 1))
                {
                    SwitchTab(Tabs.MAIN);
                    SimuGeneralMethods.SimulationState = true;
                    SimuGeneralMethods.IsSimulationStart = true;
                    Simulate.isSetupExecuted = true;
                }

                // Clear the prog lines
                progLines.Clear();
            }

            IsFromDebugger = true;
            if (!isFromContinue)
            {
                // Fill the Prog Lines. These are the lines of the current tab
                if (tabDynamic.SelectedIndex == 1)
                {
                    FillProgLines();
                    FillSingleStepData();
                    isSetupOnly = false;
                    FindBreakpoint(execOnlySingleCycleBreakpoint: false);
                    if (singleStepData.Count > currentSimuLine)
                    {
                        // Key of the current entry is that line's expression count and Value is
                        // its index; they are passed as mainCount and pNxtStepId. The setup branch
                        // passes the count as setupCnt instead.
                        ExecuteSeldelinInstructions(UpdateUiCallback, IsFromDebugger, true, isSingleStep, 0, singleStepData.ElementAt(currentSimuLine).Key, singleStepData.ElementAt(currentSimuLine).Value);
                    }
                }
                else
                {
                    // When this branch follows the setup-tab block above, progLines has just been
                    // cleared and is not refilled. FindBreakpoint then skips its loop and only
                    // resets setupCnt, programCount and prevInd to zero.
                    Simulate.isSetupExecuted = false;
                    FillSingleStepData();
                    isSetupOnly = true;
                    FindBreakpoint(execOnlySingleCycleBreakpoint: false);
                    if (singleStepData.Count > currentSimuLine)
                    {
                        // Guarded because ElementAt throws past the end of the list, as on an
                        // empty list when the setup program has no expressions.
                        ExecuteSeldelinInstructions(UpdateUiCallback, IsFromDebugger, true, isSingleStep, singleStepData.ElementAt(currentSimuLine).Key, 0, singleStepData.ElementAt(currentSimuLine).Value, isSetupOnly);
                    }
                    Simulate.isSetupExecuted = false;
                }
            }
            else
            {
                if (singleStepData.Count == 0)
                    FillSingleStepData();
                // Refilled only when empty. If it is still too short after refilling, nothing
                // is run.
                if (singleStepData.Count > currentSimuLine)
                {
                    // After a continue, the call runs as a later cycle (isFirstCycle false) with
                    // the count passed as mainCount, whichever tab is selected.
                    ExecuteSeldelinInstructions(UpdateUiCallback, IsFromDebugger, false, isSingleStep, 0, singleStepData.ElementAt(currentSimuLine).Key, singleStepData.ElementAt(currentSimuLine).Value);
                }
            }
        }
        #endregion Step-1

        #region Step-2
        /// <summary>
        /// Toggle a Break Point on the current line.
        /// </summary>
        /// <param name="sender">The Sender.</param>
        /// <param name="e">Event Argument.</param>
        private void NewBreakPointItem_Click(object sender, RoutedEventArgs e)
        {
            // SwitchTab returns true only when it actually moved from the setup tab to the main
            // tab. In that case the first block of the main document is toggled instead of the
            // caret's line.
            bool crossSwitch = false;
            if (SwitchTab(Tabs.MAIN))
            {
                crossSwitch = true;
            }
            var richTextBox = FindRichTextBox(tabDynamic.SelectedItem as TabItem);

            if (richTextBox != null)
            {
                TextRange rangeOfText;

                if (crossSwitch)
                {
                    rangeOfText = new TextRange(richTextBox.Document.Blocks.FirstBlock.ContentStart, richTextBox.Document.Blocks.FirstBlock.ContentEnd);
                }
                else
                {
                    rangeOfText = new TextRange(richTextBox.CaretPosition.GetLineStartPosition(0), richTextBox.GetEndOfCurrentLine());
                }

                // Blank lines and lines starting with "//" never become breakpoints.
                if (string.IsNullOrWhiteSpace(rangeOfText.Text) || rangeOfText.Text.StartsWith("//"))
                {
                    return;
                }

                // The brushes are compared by reference, so only lines painted with these exact
                // brush objects count as breakpoints. A range whose background varies yields
                // DependencyProperty.UnsetValue and is treated as a new breakpoint. Toggling off
                // restores black on white; toggling on paints the enabled brush with white text.
                if (rangeOfText.GetPropertyValue(TextElement.BackgroundProperty) == brush_Breakpoint_Enabled || rangeOfText.GetPropertyValue(TextElement.BackgroundProperty) == brush_Breakpoint_Disabled)
                {
                    rangeOfText.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.White);
                    rangeOfText.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Black);
                }
                else
                {
                    SimuGeneralMethods.switchTab = true;
                    rangeOfText.ApplyPropertyValue(TextElement.BackgroundProperty, brush_Breakpoint_Enabled);
                    rangeOfText.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.White);
                    SimuGeneralMethods.switchTab = false;
                }

                FillBreakPoints();
                // Case 2 turns on Delete All and Disable All once a breakpoint has been toggled.
                EnableDisableDebuggerMenu(2);
            }
        }
        #endregion Step-2

        #region Step-3

        /// <summary>
        /// Enable Breakpoints. Highlight with the enabled breakpoint color.
        /// </summary>
        /// <param name="sender">The Sender.</param>
        /// <param name="e">Event Argument.</param>
        private void EnableAllBreakPointItem_Click(object sender, RoutedEventArgs e)
        {
            // Only lines painted with the disabled brush change, and each is reset to white before
            // the enabled brush is applied. The menu update and the clearing of
            // IsBreakPointDisable happen even when no RichTextBox is found.
            var lines = GetLines();
            if (lines != null)
            {
                foreach (Block block in lines)
                {
                    var currentLine = new TextRange(block.ContentStart, block.ContentEnd);
                    if (!string.IsNullOrEmpty(currentLine.Text) && currentLine.GetPropertyValue(TextElement.BackgroundProperty) == brush_Breakpoint_Disabled)
                    {
                        SimuGeneralMethods.switchTab = true;
                        currentLine.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.White);
                        currentLine.ApplyPropertyValue(TextElement.BackgroundProperty, brush_Breakpoint_Enabled);
                        SimuGeneralMethods.switchTab = false;
                    }
                }
            }

            EnableDisableDebuggerMenu(7);
            SimuGeneralMethods.IsBreakPointDisable = false;
        }
        #endregion Step-3

        #region Step-4

        /// <summary>
        /// Disable Breakpoints. Highlight with the disabled breakpoint color.
        /// </summary>
        /// <param name="sender">The Sender.</param>
        /// <param name="e">Event Argument.</param>
        private void DisableAllBreakPointItem_Click(object sender, RoutedEventArgs e)
        {
            // Enabled breakpoints and orange ones (a breakpoint currently hit) are repainted with
            // the disabled brush.
            var lines = GetLines();
            if (lines != null)
            {
                foreach (Block block in lines)
                {
                    var currentLine = new TextRange(block.ContentStart, block.ContentEnd);
                    if (!string.IsNullOrWhiteSpace(currentLine.Text))
                    {
                        if (currentLine.GetPropertyValue(TextElement.BackgroundProperty) == brush_Breakpoint_Enabled || Brushes.Orange.Equals(currentLine.GetPropertyValue(TextElement.BackgroundProperty)))
                        {
                            SimuGeneralMethods.switchTab = true;

                            currentLine.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.White);
                            currentLine.ApplyPropertyValue(TextElement.BackgroundProperty, brush_Breakpoint_Disabled);

                            SimuGeneralMethods.switchTab = false;
                        }
                    }
                }

                // FindBreakpoint and HighlightLine check IsBreakPointDisable before stopping at or
                // painting a hit. It is set only when a document was found, and stepping mode is
                // switched off with it.
                SimuGeneralMethods.IsBreakPointDisable = true;
                isSingleStep = false;
            }

            // Case 6 leaves Delete All and Enable All on and turns Disable All off.
            EnableDisableDebuggerMenu(6);
        }
        #endregion Step-4

        #region Step-5

        /// <summary>
        /// Delete ALL BreakPoints. Highlight to white, foreground to Black.
        /// </summary>
        /// <param name="sender">The Sender.</param>
        /// <param name="e">Event Argument.</param>
        private void DeleteAllBreakPointItem_Click(object sender, RoutedEventArgs e)
        {
            var lines = GetLines();
            if (lines != null)
            {
                // Lines in any of the three breakpoint colors are collected first and then reset
                // to black on white in a second pass.
                List<TextRange> currentline = new List<TextRange>();
                foreach (Block block in lines)
                {
                    var currentLine = new TextRange(block.ContentStart, block.ContentEnd);

                    if (!string.IsNullOrWhiteSpace(currentLine.Text))
                    {
                        if (currentLine.GetPropertyValue(TextElement.BackgroundProperty) == brush_Breakpoint_Enabled || Brushes.Orange.Equals(currentLine.GetPropertyValue(TextElement.BackgroundProperty)) || currentLine.GetPropertyValue(TextElement.BackgroundProperty) == brush_Breakpoint_Disabled)
                        {
                            currentline.Add(currentLine);
                        }
                    }
                }
                if (currentline != null)
                {
                    for (int k = 0; k < currentline.Count; k++)
                    {
                        if (currentline[k].GetPropertyValue(TextElement.BackgroundProperty) != Brushes.White)
                        {
                            SimuGeneralMethods.switchTab = true;

                            currentline[k].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.White);
                            currentline[k].ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Black);

                            SimuGeneralMethods.switchTab = false;
                        }
                    }
                }

                // The breakpoint list, the disabled flag and finalbreakpoint are reset only when a
                // document was found. Case 5 turns off Delete All, Disable All and Enable All.
                breakpoints.Clear();
                EnableDisableDebuggerMenu(5);
                SimuGeneralMethods.IsBreakPointDisable = false;
                finalbreakpoint = 0;
            }
        }
        #endregion Step-5

        /// <summary>
        /// Returns the block collection of the selected tab's RichTextBox, or null when the tab has
        /// none. The callers treat each block as one program line.
        /// </summary>
        private BlockCollection GetLines()
        {
            var richTextBox = FindRichTextBox(tabDynamic.SelectedItem as TabItem);
            if (richTextBox != null)
            {
                return richTextBox.Document.Blocks;
            }

            return null;
        }

        /// <summary>
        /// Selects the requested tab and returns true only when the selection really changed. Setup
        /// moves index 1 to 0 and MAIN moves index 0 to 1; any other index is left alone and the
        /// method returns false.
        /// </summary>
        private bool SwitchTab(Tabs tab)
        {
            bool isTabSwitch = false;

            if (tab == Tabs.Setup)
            {
                if (tabDynamic.SelectedIndex == 1)
                {
                    tabDynamic.SelectedIndex = 0;
                    isTabSwitch = true;
                }
            }
            else if (tab == Tabs.MAIN)
            {
                if (tabDynamic.SelectedIndex == 0)
                {
                    tabDynamic.SelectedIndex = 1;
                    isTabSwitch = true;
                }
            }
            return isTabSwitch;
        }


        #region StepDebugger

        /// <summary>
        /// Continue Debugger.
        /// </summary>
        /// <param name="sender">The Sender.</param>
        /// <param name="e">Event Argument.</param>
        private void ContinueDebug_Click(object sender, RoutedEventArgs e, bool singleClicked = false)
        {
            // Resumes from the values FindBreakpoint last stored in setupCnt, programCount and
            // prevInd. IsFromDebugger is forced true when breakpoints exist and otherwise keeps
            // its earlier value. The setup-only flag is passed as false.
            ContinueDebug = false;
            if (breakpoints.Count > 0)
            {
                IsFromDebugger = true;
            }

            ExecuteSeldelinInstructions(UpdateUiCallback, IsFromDebugger, firstCycle, isSingleStep, setupCnt, programCount, prevInd, false, singleClicked);
        }

        /// <summary>
        /// Execute Seldelin Instructions on Dynamic Tab.
        /// </summary>
        /// <param name="callback">The Callback.</param>
        /// <param name="isFromDebugger">The IsFromDebugger.</param>
        /// <param name="isFirstCycle">The IsFirstCycle.</param>
        /// <param name="isSingleStep">The IsSingleStep.</param>
        /// <param name="setupCnt">The Setup Count.</param>
        /// <param name="mainCount">The Main Count.</param>
        /// <param name="pNxtStepId">The Next Step Id.</param>
        /// <param name="isSetupOnly">The IsSetupOnly.</param>
        /// <param name="singleClicked">The SingleClicked.</param>
        private void ExecuteSeldelinInstructions(Action<ValidationResult> callback, bool isFromDebugger = false,
            bool isFirstCycle = false, bool isSingleStep = false, ushort setupCnt = 0, ushort mainCount = 0, ushort pNxtStepId = 0, bool isSetupOnly = false, bool singleClicked = false)
        {
            // Dispatcher.Invoke receives an async lambda, so it returns once SimulateProgram is
            // awaited, and the rest runs on the UI thread after the simulation finishes.
            // isFromContinue here is the field, not a parameter. A nonzero setupCnt or a continue
            // marks the simulation as running before the call.
            Dispatcher.Invoke(async () =>
            {
                // Updated for Continue Button
                if (setupCnt != 0)
                {
                    SimuGeneralMethods.IsSimulationStart = true;
                    SimuGeneralMethods.SimulationState = true;
                }

                if (isFromContinue)
                {
                    SimuGeneralMethods.SimulationState = true;
                }
                ValidationResult res = await mValidateservice.SimulateProgram(UpdateUiCallback, isFromDebugger,
                    isFirstCycle, isSingleStep, setupCnt, mainCount, pNxtStepId, isSetupOnly, isFromContinue, singleClicked);
                // On success, a run that is not single-step paints the first line yellow. With
                // breakpoints, or after a continue, SimulationState is set to false.
                if (res.Isvalid)
                {
                    if (!isSingleStep)
                    {
                        SimuGeneralMethods.switchTab = true;
                        HighlightLine();
                        SimuGeneralMethods.switchTab = false;
                    }


                    if (isFromContinue || breakpoints.Count > 0)
                    {
                        SimuGeneralMethods.SimulationState = false;
                    }

                    if (res.Isvalid)
                    {
                        SimuGeneralMethods.switchTab = true;
                        // A setup-only step goes through the switchtoMain path of HighlightLine,
                        // so the highlight can pass from the end of the setup program into the
                        // main tab.
                        if (isSingleStep)
                        {
                            if (isSetupOnly)
                                HighlightLine(tabChanged: true, switchtoMain: true);
                            else
                                HighlightLine(tabChanged: true, switchtoMain: false);
                        }
                        if (breakpoints.Count > 0)
                        {
                            AllowSimulationPause = false;
                            SimuContinueDebug = true;
                        }
                        SimuGeneralMethods.switchTab = false;
                        // Re-enables the editor of the selected tab after each successful run.
                        FindRichTextBox(tabDynamic.SelectedItem as TabItem).IsEnabled = true;
                    }
                }
                else
                {
                    // On failure the result is shown, and debugging is stopped through the stop
                    // handler, called with a null sender and null arguments.
                    UpdateResultOnUI(res, false, true);
                    StopDebugMenuItem_Click(null, null);
                }
            });
        }

        #endregion StepDebugger

        #region Highlight

        /// <summary>
        /// Moves the line highlight after a run, using simuLines, breakpoints and currentSimuLine.
        /// It reads the field isSingleStep, and outside single-step mode it only paints the first
        /// line yellow.
        /// </summary>
        private void HighlightLine(bool tabChanged = false, bool switchtoMain = false)
        {
            if (!isSingleStep)
            {
                if (simuLines.Count > 0)
                {
                    SimuGeneralMethods.switchTab = true;
                    this.simuLines[0].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Yellow);
                    SimuGeneralMethods.switchTab = false;
                }
                return;
            }

            // A non-negative CurrentSimulineFromSeldelin is the line the simulator reports, and it
            // overrides the local counter. A value of -1 means no line was reported, and the
            // counter then advances by itself further down.
            if (SimuGeneralMethods.CurrentSimulineFromSeldelin >= 0)
            {
                currentSimuLine = SimuGeneralMethods.CurrentSimulineFromSeldelin;
            }

            if (switchtoMain)
            {
                if (simuLines.Count > 0)
                {
                    currentSimuLine = currentSimuLine + 1;
                    if (currentSimuLine == simuLines.Count)
                    {
                        if (!breakpoints.Contains(simuLines.Count - 1))
                        {
                            this.simuLines[currentSimuLine - 1].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.White);
                        }
                        else
                        {
                            this.simuLines[simuLines.Count - 1].ApplyPropertyValue(TextElement.BackgroundProperty, brush_Breakpoint_Enabled);
                        }

                        if (SwitchTab(Tabs.MAIN))
                        {
                            currentSimuLine = 0;
                            SimuGeneralMethods.switchTab = true;
                            this.simuLines[currentSimuLine].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Yellow);
                            SimuGeneralMethods.switchTab = false;
                        }
                    }
                }
                this.simuLines[currentSimuLine].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Yellow);
                // The previous line goes back to white unless it holds a breakpoint, whose color
                // must stay.
                if (currentSimuLine > 0 && !breakpoints.Contains(currentSimuLine - 1))
                {
                    this.simuLines[currentSimuLine - 1].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.White);
                }
                return;
            }

            if (simuLines.Count > 0)
            {
                if (!setCurrentSimuLine)
                {
                    if (breakpoints.Contains(0))
                    {
                        setCurrentSimuLine = true;
                    }
                }

                // Each breakpoint is visited in turn. The one on the current line turns orange and
                // disarms the flag; otherwise the reported line is painted yellow, or the
                // breakpoint is repainted with the enabled brush and the flag is rearmed. The
                // flag's final value therefore depends on the last breakpoint visited, and this
                // path returns without advancing currentSimuLine.
                if (setCurrentSimuLine && breakpoints.Count > 0)
                {
                    foreach (var breakpoint in breakpoints)
                    {
                        if (breakpoint == currentSimuLine && !SimuGeneralMethods.IsBreakPointDisable)
                        {
                            SimuGeneralMethods.switchTab = true;
                            this.simuLines[breakpoint].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Orange);
                            SimuGeneralMethods.switchTab = false;
                            setCurrentSimuLine = false;
                        }
                        else if (SimuGeneralMethods.CurrentSimulineFromSeldelin >= 0)
                        {
                            SimuGeneralMethods.switchTab = true;
                            this.simuLines[currentSimuLine].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Yellow);
                            SimuGeneralMethods.switchTab = false;
                        }
                        else if (!SimuGeneralMethods.IsBreakPointDisable)
                        {
                            this.simuLines[breakpoint].ApplyPropertyValue(TextElement.BackgroundProperty, brush_Breakpoint_Enabled);
                            setCurrentSimuLine = true;
                        }
                        else
                        {
                            if (SimuGeneralMethods.IsBreakPointDisable && !SimuGeneralMethods.IsSingleStepClick && singleClicked)
                            {
                                SimuGeneralMethods.switchTab = true;
                                this.simuLines[0].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Yellow);
                                SimuGeneralMethods.switchTab = false;
                                return;
                            }
                            this.simuLines[breakpoint].ApplyPropertyValue(TextElement.BackgroundProperty, brush_Breakpoint_Enabled);
                            setCurrentSimuLine = true;
                        }
                    }
                    return;
                }

                if (breakpoints.Contains(currentSimuLine))
                {
                    this.simuLines[currentSimuLine].ApplyPropertyValue(TextElement.BackgroundProperty, brush_Breakpoint_Enabled);
                }

                // Without a reported line and without a tab change, the counter advances one line
                // per step.
                if (!tabChanged && SimuGeneralMethods.CurrentSimulineFromSeldelin == -1)
                {
                    currentSimuLine++;
                }

                if (currentSimuLine == simuLines.Count - 1)
                {
                    Simulate.cycleTime += SimuGeneralMethods.SimuSettings.CycleTime;
                    SimuGeneralMethods.UpdateCountsCallback();
                }

                if (currentSimuLine == simuLines.Count && SimuGeneralMethods.CurrentSimulineFromSeldelin == -1)
                {
                    this.simuLines[currentSimuLine - 1].ApplyPropertyValue(TextElement.BackgroundProperty,
                           breakpoints.Contains(simuLines.Count - 1) ? brush_Breakpoint_Enabled : Brushes.White);
                    currentSimuLine = 0;
                }

                if (breakpoints.Contains(currentSimuLine) && !SimuGeneralMethods.IsBreakPointDisable)
                {
                    this.simuLines[currentSimuLine].ApplyPropertyValue(TextElement.BackgroundProperty, brush_Breakpoint_Enabled);
                    SimuGeneralMethods.switchTab = true;
                    this.simuLines[currentSimuLine].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Orange);
                    SimuGeneralMethods.switchTab = false;
                }
                else
                {
                    SimuGeneralMethods.switchTab = true;
                    if (SimuGeneralMethods.IsBreakPointDisable && singleClicked && SimuGeneralMethods.CurrentSimulineFromSeldelin == -1)
                    {
                        this.simuLines[0].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Yellow);
                        SimuGeneralMethods.switchTab = false;
                        return;
                    }
                    this.simuLines[currentSimuLine].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Yellow);
                    SimuGeneralMethods.switchTab = false;
                }

                // The line just left returns to white unless a breakpoint lives there.
                if (currentSimuLine > 0 && !breakpoints.Contains(currentSimuLine - 1))
                {
                    SimuGeneralMethods.switchTab = true;
                    this.simuLines[currentSimuLine - 1].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.White);
                    SimuGeneralMethods.switchTab = false;
                }
            }
        }

        /// <summary>
        /// Toggles the yellow highlight of a program line after skipping forward past comment
        /// lines. It acts only while progLines has lines and the simulation is not running, or
        /// after a stop. A null or white background becomes yellow and anything else becomes white.
        /// A background that is not a SolidColorBrush makes the cast throw, and any exception is
        /// logged at error level through the plugin.
        /// </summary>
        private void ToggleHighlightLineByIndex(int index)
        {
            try
            {
                var nextLine = CheckForCommentedLineInHighlight(index);
                if ((progLines.Count > 0 && SimuGeneralMethods.SimulationState != true) || SimulationStop == true)
                {
                    if (nextLine != null)
                    {
                        index = nextLine.Value;

                        if (progLines[index].GetPropertyValue(TextElement.BackgroundProperty) == null ||
                            ((SolidColorBrush)progLines[index].GetPropertyValue(TextElement.BackgroundProperty)).Color.Equals(Color.FromRgb(255, 255, 255))
                        )
                        {
                            progLines[index].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Yellow);
                        }
                        else
                        {
                            progLines[index].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.White);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex, false);
            }
        }

        /// <summary>
        /// Returns the first index at or after index whose line does not start with "//", or null
        /// when only comment lines remain. For lines "//a", "//b" and "x" with index 0, it returns
        /// 2.
        /// </summary>
        private int? CheckForCommentedLineInHighlight(int index)
        {
            while (index < progLines.Count && progLines[index].Text.StartsWith("//"))
            {
                index++;
            }

            return index < progLines.Count ? (int?)index : null;
        }

        /// <summary>
        /// Rebuilds singleStepData for the selected tab: one entry per RPN expression list of
        /// program 0 for the setup tab or program 1 for the main tab. Each entry is keyed by the
        /// number of items in that list, with the list index as value. Validation runs only when
        /// valResult is null, so a stored result is reused. The data stays empty when the result is
        /// invalid or the list is null, and counts above 65535 wrap in the ushort cast.
        /// </summary>
        private void FillSingleStepData()
        {
            singleStepData.Clear();

            if (valResult == null)
            {
                valResult = mValidateservice.ValidatePrograms();
            }
            if (valResult.Isvalid)
            {
                if (tabDynamic.SelectedIndex == 0)
                {
                    if (SimuGeneralMethods.SimuPrograms[0].RPNExpressionList != null)
                    {
                        for (ushort i = 0; i < SimuGeneralMethods.SimuPrograms[0].RPNExpressionList.Count; i++)
                        {
                            KeyValuePair<ushort, ushort> keyValue = new KeyValuePair<ushort, ushort>((ushort)SimuGeneralMethods.SimuPrograms[0].RPNExpressionList[i].Count, i);
                            singleStepData.Add(keyValue);
                        }
                    }
                }
                else
                {
                    if (SimuGeneralMethods.SimuPrograms[1].RPNExpressionList != null)
                    {
                        for (ushort i = 0; i < SimuGeneralMethods.SimuPrograms[1].RPNExpressionList.Count; i++)
                        {
                            KeyValuePair<ushort, ushort> keyValue = new KeyValuePair<ushort, ushort>((ushort)SimuGeneralMethods.SimuPrograms[1].RPNExpressionList[i].Count, i);
                            singleStepData.Add(keyValue);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Scans forward from currentSimuLine to the next enabled breakpoint, summing the
        /// expression counts of the lines passed into setupCnt or programCount (by tab) and into
        /// prevInd. The scan stops at the end of progLines or at the first comment line. On a
        /// breakpoint it moves currentSimuLine there and raises NextStepDebug and
        /// setCurrentSimuLine. skipCurrent ignores a breakpoint only on the first line visited.
        /// </summary>
        private void FindBreakpoint(bool skipCurrent = false, bool execOnlySingleCycleBreakpoint = false)
        {
            // Any exception is caught and ignored, leaving the fields as far as they had been
            // updated.
            try
            {
                programCount = 0;
                setupCnt = 0;
                prevInd = 0;

                for (int i = currentSimuLine; i < progLines.Count && !progLines[i].Text.StartsWith("//"); i++)
                {
                    if (breakpoints.Contains(i) && !skipCurrent && !SimuGeneralMethods.IsBreakPointDisable)
                    {
                        NextStepDebug = true;
                        setCurrentSimuLine = true;
                        currentSimuLine = i;
                        break;
                    }

                    skipCurrent = false;

                    if (breakpoints.Contains(i) && i != currentSimuLine && !SimuGeneralMethods.IsBreakPointDisable)
                    {
                        if (tabDynamic.SelectedIndex == 0)
                        {
                            setupCnt += 0;
                        }
                        else
                        {
                            programCount += 0;
                        }
                    }
                    else if (singleStepData.Count > 0 && singleStepData.Count > i)
                    {
                        if (tabDynamic.SelectedIndex == 0)
                            setupCnt += singleStepData.ElementAt(i).Key;
                        else
                            programCount += singleStepData.ElementAt(i).Key;
                        prevInd += (ushort)(singleStepData.ElementAt(i).Key + i);
                    }
                    if (!SimuGeneralMethods.IsBreakPointDisable)
                    {
                        if (breakpoints.Count > 0 && i == progLines.Count - 1 && i != finalbreakpoint && currentSimuLine != 0 && SimuGeneralMethods.IsSimulationStart)
                        {
                            i = -1;
                        }
                    }
                }
            }

            catch
            {
            }
        }
        #endregion Highlight

        private void UpdateCycleCounts()
        {
            // Reads the output value of the APP_NUM_EXE_CYCLE simulator variable as text.
            // CycleCounter becomes null when no such variable exists, which NextStepItem_Click
            // treats like an empty counter.
            CycleCounter = SimuGeneralMethods.SimuVariables
                .Where(s => s.Source.Equals("APP_NUM_EXE_CYCLE"))
                .Select(s => Convert.ToString(s.OutputValue))
                .FirstOrDefault();
        }

        #region DebuggerMethods

        /// <summary>
        /// Enable or disable the debugger menu items.
        /// </summary>
        /// <param name="caseDebugger">The debugger menu case.</param>
        public void EnableDisableDebuggerMenu(int caseDebugger)
        {
            // Each case sets the menu flags for one debugger event, and an unknown value changes
            // nothing. Case 1 only turns flags on and never clears them. Case 4 recomputes Delete
            // All and Disable All from whether breakpoints exist, and Enable All from
            // IsBreakPointDisable.
            switch (caseDebugger)
            {
                case 1:
                    if (breakpoints != null && breakpoints.Count > 0)
                    {
                        DeleteAllBreakPoint = true;
                        DisableAllBreakPoint = true;

                        if (SimuGeneralMethods.IsBreakPointDisable)
                        {
                            EnableAllBreakPoint = true;
                        }
                    }
                    NewBreakPoint = true;
                    break;
                case 2:
                    DeleteAllBreakPoint = true;
                    DisableAllBreakPoint = true;
                    break;
                case 3:
                    if (DeleteAllBreakPoint)
                    {
                        DeleteAllBreakPoint = true;
                    }
                    break;
                case 4:
                    NewBreakPoint = true;
                    if (DeleteAllBreakPoint)
                    {
                        DeleteAllBreakPoint = false;
                        DisableAllBreakPoint = false;
                    }
                    if (breakpoints != null && breakpoints.Count > 0)
                    {
                        DeleteAllBreakPoint = true;
                        DisableAllBreakPoint = true;
                    }
                    if (SimuGeneralMethods.IsBreakPointDisable)
                    {
                        EnableAllBreakPoint = true;
                    }
                    else
                    {
                        EnableAllBreakPoint = false;
                    }
                    break;
                case 5:
                    DeleteAllBreakPoint = false;
                    DisableAllBreakPoint = false;
                    EnableAllBreakPoint = false;
                    break;
                // Disable All uses this case: deleting and re-enabling stay available, but
                // disabling again does not.
                case 6:
                    DeleteAllBreakPoint = true;
                    DisableAllBreakPoint = false;
                    EnableAllBreakPoint = true;
                    NewBreakPoint = true;
                    break;
                // Enable All uses this case, the mirror of case 6: disabling and deleting stay
                // available, and enabling again is turned off.
                case 7:
                    DeleteAllBreakPoint = true;
                    DisableAllBreakPoint = true;
                    EnableAllBreakPoint = false;
                    NewBreakPoint = true;
                    break;
            }
        }


        #endregion DebuggerMethods
    }
}
