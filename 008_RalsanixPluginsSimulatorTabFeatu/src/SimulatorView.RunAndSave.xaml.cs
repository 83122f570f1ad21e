/*
 * Handles the simulator tab's input, tab switching, saving and run/pause control. Keyboard
 * shortcuts, mouse-wheel gestures and toolbar clicks all go to the same click handlers, which are
 * called with null arguments when no button is involved. Programs live in
 * SimuGeneralMethods.SimuPrograms and are matched to tabs by header text. On a tab switch, a
 * program's FlowDocument moves between its Program object, the tempDoc cache and the single
 * RichTextBoxEx of the tab. Starting, pausing and continuing a simulation are coordinated through
 * shared flags such as SimulationState (true running, false paused, null stopped or failed),
 * IsSimulationStart, isFromContinue and the debug flags, so the order in which they are set
 * matters.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource;
using Ralsanix.Device;
using Ralsanix.Plugins.SimulatorTabFeature.Views;
using Ralsanix.Validator;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;
using ValidationResult = Ralsanix.Validator.ValidationResult;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Interaction logic for SimulatorView.xaml
    /// </summary>
    public partial class SimulatorView : BaseUserControl
    {
        /// <summary>
        /// Scales the scroll viewer's height by how far the main window is expanded relative to its
        /// maximum height; any exception thrown here is swallowed.
        /// </summary>
        private void Scrollviewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                this.grpSimulator.Focus();
                // Example: ActualHeight 540 and MaxHeight 1080 give a ratio of 0.5, so a scroll
                // viewer MaxHeight of 800 yields a Height of 400.
                this.scrollviewer.Height = (Application.Current.MainWindow.ActualHeight / Application.Current.MainWindow.MaxHeight) * this.scrollviewer.MaxHeight;
            }
            catch { }
        }
        /// <summary>
        /// With either Shift key held, the wheel scrolls the view horizontally instead of
        /// vertically.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // A positive Delta means the wheel was turned away from the user, which moves the
                // view one line to the left.
                if (e.Delta > 0)
                {
                    scrollviewer.LineLeft();
                }
                else
                {
                    scrollviewer.LineRight();
                }
            }
        }
        /// <summary>
        /// Ctrl plus the wheel zooms: a positive Delta zooms in and a negative Delta zooms out. A
        /// Delta of zero, or a wheel turn without Ctrl, does nothing.
        /// </summary>
        private void MainPanel_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ZoomInOut(true);
                }
            }
            else if (e.Delta < 0)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ZoomInOut(false);
                }
            }
        }
        /// <summary>
        /// Central keyboard shortcut router. Every shortcut is ignored unless SubToolDisabled is
        /// true. Debugger keys also need a project file to be open, while Ctrl+P, Ctrl+O and
        /// Ctrl+plus/minus only need SubToolDisabled.
        /// </summary>
        private void MainPanel_KeyDown(object sender, KeyEventArgs e)
        {
            if (!SubToolDisabled)
            {
                return;
            }
            if (SimuGeneralMethods.CurrentProjectFile != null)
            {
                if (e.Key == Key.F5)
                {
                    // F5 runs the next cycle while a cycle-by-cycle debug run is active; otherwise
                    // it toggles run/pause through the same handler as the button.
                    if (CycleRunDebug)
                    {
                        RunMenuItem_Click(null, null);
                    }
                    else
                    {
                        BtnSimulatePause_Click(null, null);
                    }
                }
                // WPF reports F10 as a system key, so its value comes in SystemKey rather than
                // Key; it only continues a single cycle while SingleCycleRun is set.
                if (e.SystemKey == Key.F10 && SingleCycleRun)
                {
                    BtnSingleCycleContinue_Click(null, null);
                }
                if (e.Key == Key.F6)
                {
                    StopDebugMenuItem_Click(null, null);
                }
                if (e.Key == Key.F7)
                {
                    BtnValidateSyntax_Click(null, null);
                }
                // F11 steps only when execution came from the debugger.
                if (e.Key == Key.F11 && IsFromDebugger)
                {
                    NextStepItem_Click(null, null);
                }
                if (e.Key == Key.F9)
                {
                    NewBreakPointItem_Click(null, null);
                }
            }
            // The project shortcuts sit outside the project-file check because they create or open
            // a project.
            if (e.Key == Key.P)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    BtnNewProject_Click(null, null);
                }
            }
            if (e.Key == Key.O)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    BtnOpenProj_Click(null, null);
                }
            }
            // Both the main-keyboard and the numeric-keypad plus and minus keys are accepted for
            // zoom.
            if (e.Key == Key.OemPlus || e.Key == Key.Add)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ZoomInOut(true);
                }
            }
            if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ZoomInOut(false);
                }
            }
        }
        /// <summary>
        /// Closing every tab on unload releases the tab documents when the view leaves the visual
        /// tree.
        /// </summary>
        private void Simulator_Unloaded(object sender, RoutedEventArgs e)
        {
            TabCloseAll_Click(null, null);
        }
        /// <summary>
        /// Re-initialises the text source and IntelliSense trigger each time an editor gains focus.
        /// The keyboard-focus and mouse-capture handlers below forward here, so any way of entering
        /// the editor sets them up again.
        /// </summary>
        private void RichTextBoxEx_GotFocus(object sender, RoutedEventArgs e)
        {
            InitRichTextBoxSource();
            InitRichTextBoxIntellisenseTrigger();
        }
        private void RichTextBoxEx_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            RichTextBoxEx_GotFocus(null, null);
        }
        private void RichTextBoxEx_GotMouseCapture(object sender, MouseEventArgs e)
        {
            RichTextBoxEx_GotFocus(null, null);
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, line numbers are rebuilt when there are
        /// exactly two changes, or when there is a single change that removed exactly 4 characters.
        /// The rebuild is skipped while SimuCommonFunctions.isColored is set.
        /// </summary>
        private void RichTextBoxEx_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.Changes.Count == 2 || e.Changes.Count == 1 && e.Changes.ElementAt(0).RemovedLength == 4)
            {
                if (!SimuCommonFunctions.isColored)
                {
                    AddLineNumbers(sender as RichTextBox);
                }
            }
        }
        /// <summary>
        /// Open menu on right button click 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabDynamic_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element to its enclosing TabItem; a right-click outside
            // any tab header leaves the event unhandled.
            TabItem sourcedTabItem = VisualUpwardSearchTab(e.OriginalSource as DependencyObject);
            if (sourcedTabItem != null)
            {
                sourcedTabItem.Focus();
                // Marking the event handled stops further routing of this right-click once the tab
                // has taken focus.
                e.Handled = true;
            }
        }
        /// <summary>
        /// Moves documents between tabs and programs whenever the selected tab changes. The tab
        /// being left gives up its document first, then the newly selected tab is filled according
        /// to the simulation state.
        /// </summary>
        private void TabDynamic_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Program simuProg;
                if (e.RemovedItems?.Count > 0 && e.RemovedItems[0] is TabItem)
                {
                    simuProg = SimuGeneralMethods.SimuPrograms?.FirstOrDefault(x => x.Name.Equals((e.RemovedItems[0] as TabItem)?.Header?.ToString()));
                    if (simuProg != null)
                    {
                        if (!SimuGeneralMethods.IsSimulationStart)
                        {
                            // The edited document is written back to the program only when no
                            // simulation is running, because during a simulation the box shows
                            // rendered simulation text.
                            simuProg.Document = FindRichTextBox((e.RemovedItems[0] as TabItem)).Document;
                        }
                        // Giving the old box a fresh empty document detaches the program's
                        // FlowDocument, since a WPF FlowDocument can be hosted by only one
                        // RichTextBox at a time.
                        FindRichTextBox((e.RemovedItems[0] as TabItem)).Document = new FlowDocument();
                    }
                }
                if (!(tabDynamic.SelectedItem is TabItem)) return;
                RichTextBoxEx richTextBox = FindRichTextBox((tabDynamic.SelectedItem as TabItem));
                // While a watch is active the editor is read-only, but the caret stays visible for
                // navigation.
                richTextBox.IsReadOnly = WatchEnabled;
                richTextBox.IsReadOnlyCaretVisible = WatchEnabled;
                simuProg = SimuGeneralMethods.SimuPrograms?.FirstOrDefault(x => x.Name.Equals((tabDynamic.SelectedItem as TabItem)?.Header?.ToString()));
                if (SimuGeneralMethods.IsSimulationStart)
                {
                    // switchTab is raised around programmatic document swaps and lowered
                    // afterwards, so code that checks it can tell these swaps apart from user
                    // edits.
                    SimuGeneralMethods.switchTab = true;
                    // With no breakpoints, the plain program document is shown unless the
                    // simulation is paused (state false); a paused simulation shows rendered text.
                    // With breakpoints the rule flips, and rendered text is shown only while the
                    // state is true. Rendered text is built from the tempDoc copy when one is
                    // cached, otherwise from the program's own document.
                    richTextBox.Document = breakpoints.Count == 0 ? SimuGeneralMethods.SimulationState != false ? simuProg.Document ?? new FlowDocument() : PrepareSimulatedText(this.tempDoc.ContainsKey(simuProg.Name) ? this.tempDoc[simuProg.Name] : simuProg.Document, simuProg?.TokenRegexPattern, simuProg?.FunctionOutParams) : SimuGeneralMethods.SimulationState != true ? simuProg.Document ?? new FlowDocument() : PrepareSimulatedText(this.tempDoc.ContainsKey(simuProg.Name) ? this.tempDoc[simuProg.Name] : simuProg.Document, simuProg?.TokenRegexPattern, simuProg?.FunctionOutParams);
                    if (IsFromDebugger)
                    {
                        OnSimulationChanged();
                        // The first document seen for each program name is cached in tempDoc, and
                        // later renders always start from that cached copy.
                        if (!tempDoc.ContainsKey(simuProg.Name))
                        {
                            tempDoc.Add(simuProg.Name, richTextBox.Document);
                        }
                        richTextBox.Document = PrepareSimulatedText(tempDoc[simuProg.Name], simuProg?.TokenRegexPattern, simuProg?.FunctionOutParams);
                        // Only the main program tab, identified by its localised name, carries the
                        // executed lines and breakpoint markers, so those are rebuilt only for it.
                        if (simuProg.Name.Equals(mResourceManager.GetString("TREE_NODE_MAIN_PROGRAM")))
                        {
                            FillSimuLines();
                            InsertBreakPointsInSimulation();
                            if (isSingleStep == false && breakpoints.Count > 0)
                            {
                                HighlightLine(true);
                            }
                        }
                    }
                    SimuGeneralMethods.switchTab = false;
                }
                else
                {
                    richTextBox.IsEnabled = true;
                    // If the box already holds text, that text is kept as the program's document;
                    // an empty box is instead loaded from the program, or from a new empty
                    // document, and IntelliSense is reset.
                    if (new TextRange(richTextBox.Document.ContentEnd, richTextBox.Document.ContentStart).Text.Length > 0)
                    {
                        simuProg.Document = richTextBox.Document;
                    }
                    else
                    {
                        SimuGeneralMethods.switchTab = true;
                        richTextBox.Document = simuProg.Document ?? new FlowDocument();
                        richTextBox.ResetIntelliSense();
                        SimuGeneralMethods.switchTab = false;
                    }
                }
            }
            catch (Exception ex)
            {
                mSimulatorPlugin.Result(PluginLoader.EnumLogLevel.ERROR, string.Empty, ex);
            }
        }

        /// <summary>
        /// Opens the settings dialog modally, owned by the window that hosts this control.
        /// </summary>
        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            var settings = new SimulatorSetting
            {
                Owner = Window.GetWindow(this)
            };
            settings.ShowDialog();
        }

        private void BtnProjectInfo_Click(object sender, RoutedEventArgs e)
        {
            var projectInfo = new ProjectInformation(mSimulatorPlugin, mResourceManager, this)
            {
                Owner = Window.GetWindow(this)
            };
            projectInfo.ShowDialog();
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var about = new About(mResourceManager)
            {
                Owner = Window.GetWindow(this)
            };
            about.ShowDialog();
        }

        /// <summary>
        /// Creates a new project
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNewProject_Click(object sender, RoutedEventArgs e)
        {
            // All open tabs are closed before the new-project dialog appears, so documents of the
            // previous project are not left in tabs.
            TabCloseAll_Click(null, null);
            var newprojectView = new NewProject(mSimulatorPlugin, this)
            {
                Owner = Application.Current.MainWindow
            };
            newprojectView.ShowDialog();
        }
        /// <summary>
        /// Save the project in specified file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            CreateSaveProject();
        }
        /// <summary>
        /// Save all simulated tools under Simulator
        /// </summary>
        private void SaveAllSimuTools()
        {
            // Only runs when the active tool is the Ralsanix simulator. Each fieldbus feature list
            // is saved only when it exists and has at least one entry.
            if (SimuTools.ActiveTool != SimulatorTool.RalsanixSimulator)
            {
                return;
            }
            FieldBus fieldBus = SimuGeneralMethods.FieldBus;
            if (fieldBus != null)
            {
                if (fieldBus.J1939Features?.Count > 0)
                {
                    J1939.Save(fieldBus.J1939Features, this, mSimulatorPlugin, mResourceManager, false);
                }
                if (fieldBus.CANOpenFeatures?.Count > 0)
                {
                    CANOpen.Save(fieldBus.CANOpenFeatures, this, mSimulatorPlugin, mResourceManager, false);
                }
                if (fieldBus.ProfinetConfigFeatures?.Count > 0)
                {
                    ProfinetConfig.Save(fieldBus.ProfinetConfigFeatures, this, mSimulatorPlugin, mResourceManager, false);
                }
                if (fieldBus.EthernetIPConfigFeatures?.Count > 0)
                {
                    EthernetIPConfig.Save(fieldBus.EthernetIPConfigFeatures, this, mSimulatorPlugin, mResourceManager, false);
                }
                // The RF telegram mappings come from a separate object, but they are only reached
                // when a FieldBus exists.
                List<RFTeleMappingFeature> rfTelegram = SimuGeneralMethods.RFTelegram?.RFTeleMappingFeatures;
                if (rfTelegram?.Count > 0)
                {
                    RFTeleMapping.Save(rfTelegram, this, mSimulatorPlugin, mResourceManager, false);
                }
            }
        }
        /// <summary>
        /// Save As Click in Main menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSave_As_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog starts in a RalsanixLink_Simulator folder under the parent of the
                // directory that holds the running executable.
                WinForms.SaveFileDialog saveFileDialog = new WinForms.SaveFileDialog
                {
                    InitialDirectory = Directory.GetParent(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location))?.ToString() + "\\RalsanixLink_Simulator\\",
                    AddExtension = true,
                    Filter = $"{mResourceManager.GetString("SELDELIN_FILE")} {mResourceManager.GetString("SELDELIN_FILE_EXTENSION")}"
                };
                if (WinForms.DialogResult.OK == saveFileDialog.ShowDialog())
                {
                    // The project name without extension may be at most 31 characters. For
                    // example, a 32-character name is rejected with a message and nothing is
                    // written.
                    if (Path.GetFileNameWithoutExtension(saveFileDialog.FileName).Length <= 31)
                    {
                        SimuGeneralMethods.CurrentProjectFile = saveFileDialog.FileName;
                        SimuGeneralMethods.ProjectHeaderData.ProjectName = Path.GetFileNameWithoutExtension(saveFileDialog.FileName);
                        // File.CreateText creates the file, or empties an existing one, so
                        // CreateSaveProject starts from an empty file under the new name.
                        File.CreateText(saveFileDialog.FileName).Close();
                        CreateSaveProject();
                    }
                    else
                    {
                        mSimulatorPlugin.Result(PluginLoader.EnumLogLevel.ERROR, mResourceManager.GetString("INFOMSG_PROJECTNAME_LENGTH"), displayRequired: true);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is reported twice: a localised message shown to the user, and the
                // exception itself for the log.
                mSimulatorPlugin.Result(PluginLoader.EnumLogLevel.ERROR, mResourceManager.GetString("ERRMSG_FAIL_SAVE_PROJECT"), displayRequired: true);
                mSimulatorPlugin.Result(PluginLoader.EnumLogLevel.ERROR, string.Empty, ex);
            }
        }
        /// <summary>
        /// Function to continue the simulation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSimulatePause_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between pausing a running simulation and continuing a paused one. F5 calls
            // it with a null sender, in which case no tooltip is checked.
            SimuGeneralMethods.IsSingleStepClick = false;
            var clickedSender = sender as Button;
            if (sender is Button button)
            {
                clickedSender = (Button)sender;
            }
            // When the selected tab index is not 1, the view switches to the main tab before the
            // simulation state changes.
            if (tabDynamic.SelectedIndex != 1)
            {
                SwitchTab(Tabs.MAIN);
            }
            // Clicking the button while it shows the pause tooltip forces the pause path below,
            // whatever isFromContinue held.
            if (clickedSender != null && clickedSender.ToolTip.ToString().Equals(mResourceManager.GetString("FEATURE_PAUSE")))
            {
                isFromContinue = false;
            }
            // Continue path: debug flags are cleared and single-step data is rebuilt before
            // execution resumes.
            if (isFromContinue)
            {
                CycleRunDebug = false;
                IsFromDebugger = false;
                singleStepData.Clear();
                FillSingleStepData();
                SimuGeneralMethods.SimulationState = true;
                AllowSimulationPause = true;
                SimuContinueDebug = false;
                FindBreakpoint(true);
                // With active breakpoints, execution is handed to the breakpoint debugger in
                // single-step mode and this method returns. Without them, instructions run here
                // only if singleClicked is set.
                if (breakpoints.Count > 0 && !SimuGeneralMethods.IsBreakPointDisable)
                {
                    isSingleStep = true;
                    Simulate.isSetupExecuted = true;
                    FillSingleStepData();
                    ContinueDebug_Click(null, null);
                    return;
                }
                else
                {
                    SingleCycleRun = false;
                    NextStepDebug = false;
                    if (singleClicked)
                        ExecuteSeldelinInstructions(UpdateUiCallback, this.IsFromDebugger, true, isSingleStep, programCount, prevInd);
                }
                isFromContinue = false;

            }
            else
            {
                // A running simulation (state true) is paused. The flags set here make the next
                // call take the continue path.
                if (SimuGeneralMethods.SimulationState == true)
                {
                    AllowSimulationPause = false;
                    SimuGeneralMethods.SimulationState = false;
                    SingleCycleRun = true;
                    NextStepDebug = true;
                    isFromContinue = true;
                    SimuContinueDebug = true;
                    SimuGeneralMethods.switchTab = true;
                    if (simuLines != null && simuLines.Count > 0)
                    {
                        // Marks the first simulated line in yellow as the current position;
                        // switchTab keeps this formatting change from counting as an edit.
                        simuLines[0].ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Yellow);
                    }
                    SimuGeneralMethods.switchTab = false;
                    if (clickedSender != null)
                    {
                        // The resume-continuous-cycle tooltip continues straight away and returns
                        // before the debugger menu is updated.
                        if (clickedSender.ToolTip.ToString().Equals(mResourceManager.GetString("TOOLTIP_RESUME_CONT_CYCLE")))
                        {
                            ContinueRun();
                            return;
                        }
                    }
                }
                else
                {
                    // A paused or stopped simulation (state false or null) is resumed directly.
                    CycleRunDebug = false;
                    ContinueRun();
                }
                EnableDisableDebuggerMenu(3);
            }
        }
        /// <summary>
        /// Resumes continuous execution. Program lines, single-step data and breakpoints are loaded
        /// only on the first call, and setupExecuted guards that.
        /// </summary>
        private void ContinueRun()
        {
            if (!setupExecuted)
            {
                FillProgLines();
                FillSingleStepData();
                FillBreakPoints();
                setupExecuted = true;
            }
            AllowSimulationPause = true;
            SimuGeneralMethods.SimulationState = true;
            SingleCycleRun = false;
            NextStepDebug = false;
            SimuContinueDebug = false;
            CycleRunDebug = false;
            IsFromDebugger = false;
            // Single-step data is rebuilt here if an earlier pause or stop emptied it.
            if (singleStepData.Count == 0)
            {
                FillSingleStepData();
            }
            FindBreakpoint(true);
            // Enabled breakpoints route execution through the debugger; isFromContinue is set
            // afterwards so a later toggle continues instead of pausing.
            if (breakpoints.Count > 0 && !SimuGeneralMethods.IsBreakPointDisable)
            {
                isSingleStep = true;
                FillSingleStepData();
                Simulate.isSetupExecuted = true;
                ContinueDebug_Click(null, null);
                isFromContinue = true;
            }
            else
            {
                ExecuteSeldelinInstructions(UpdateUiCallback, this.IsFromDebugger, true, isSingleStep, programCount, prevInd);
            }
            // IsSimulationStart is set on both paths, so tab switches from now on treat the
            // documents as simulation output.
            SimuGeneralMethods.IsSimulationStart = true;
        }
        /// <summary>
        /// Simulate the code click here
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSimulate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validation runs first; hex generation is attempted only when validation passes.
                ValidationResult validationResult = ValidatePrograms(false);
                if (validationResult != null && validationResult.Isvalid)
                {
                    validationResult = mValidateservice.GenerateHex("");
                    if (validationResult != null && !validationResult.Isvalid)
                    {
                        // SimulationState is set to true before reporting because UpdateResultOnUI
                        // does nothing while the state is null; the invalid result then resets the
                        // state to null.
                        SimuGeneralMethods.SimulationState = true;
                        UpdateResultOnUI(validationResult);
                        return;
                    }
                }

                //Set click event to no single step 
                SimuGeneralMethods.IsSingleStepClick = false;

                // A null sender (a call not made from a button) starts even when validation
                // failed. A button click needs a valid result from hex generation, or from
                // validation if hex generation was not attempted.
                if (sender == null || validationResult?.Isvalid == true)
                {
                    // Disable the unwanted tools
                    EnableDisableOnSimuStart(false);

                    //Make debugging symbols visible
                    lblCycleCount.Visibility = Visibility.Visible;
                    tbCycleCount.Visibility = Visibility.Visible;

                    if (sender == null)
                    {
                        DebugStop = false;
                    }

                    AllowSimulation = false;

                    // The cache of pre-simulation documents is renewed for every run, so tab
                    // switches render from this run's documents.
                    tempDoc = new Dictionary<string, FlowDocument>();
                    OpenTabsIfNot();

                    //Clear Error Message

                    WarnOutputData = string.Empty;
                    ErrorOutputData = string.Empty;
                    LogExist = false;

                    //Set cycle time and sleep time to default value
                    SimuGeneralMethods.SimuSettings.CycleTime = uint.Parse(SimuGeneralMethods.SimuSettings.CycleTime == 0 ? "20" : SimuGeneralMethods.SimuSettings.CycleTime.ToString());
                    SimuGeneralMethods.SimuSettings.CycleSleepTime = uint.Parse(SimuGeneralMethods.SimuSettings.CycleSleepTime == 0 ? "1000" : SimuGeneralMethods.SimuSettings.CycleSleepTime.ToString());

                    // Nothing is prepared for simulation unless some tab is selected.
                    if (tabDynamic.SelectedItem != null) //To check whether any tab is selected for simulation 
                    {
                        SwitchTab(Tabs.SETUP);
                        RichTextBoxEx richTextBox = FindRichTextBox((tabDynamic.SelectedItem as TabItem));
                        richTextBox.IsReadOnly = true;
                        richTextBox.IsReadOnlyCaretVisible = true;

                        //Fill program lines and single step data
                        FillProgLines();
                        FillSingleStepData();
                        ToggleHighlightLineByIndex(0);
                        WatchEnabled = true;
                        // These three flags take the previous DebugStop value before DebugStop
                        // becomes true. A call with a null sender resets DebugStop to false above,
                        // so all three become false.
                        SingleCycleRun = DebugStop;
                        NextStepDebug = DebugStop;
                        SimuContinueDebug = DebugStop;
                        DebugStop = true;
                        // The program actually runs only when ContinueDebug is set; otherwise the
                        // view is left prepared with the first line highlighted.
                        if (ContinueDebug)
                        {
                            if (tabDynamic.SelectedIndex != 1)
                            {
                                SwitchTab(Tabs.MAIN);
                            }
                            RunProgAsync();
                        }
                    }
                }
                else
                {
                    LogExist = true;
                }

                EnableDisableDebuggerMenu(1);
            }
            catch (Exception ex)
            {
                mSimulatorPlugin.Result(PluginLoader.EnumLogLevel.ERROR, string.Empty, ex);
            }
        }

        /// <summary>
        /// Run our Program
        /// </summary>

        private async Task RunProgAsync()
        {
            SimuGeneralMethods.IsSimulationStart = true;
            SimuGeneralMethods.SimulationState = true;
            AllowSimulationPause = true;
            if (!VerifyEmptyProgram())
            {
                if (SimuGeneralMethods.SimuSettings.ShowSimulateLogWindow)
                {
                    OpenLogWindow();
                }
                else
                {
                    ValidationResult result = new ValidationResult();
                    result = await mValidateservice.SimulateProgram(UpdateUiCallback, false, false, false, 0, 0, 0);
                    UpdateResultOnUI(result);
                }
            }
        }

        /// <summary>
        /// Returns true only when at least one standard program has a document and every such
        /// document is blank after trimming. Projects with no standard document count as not empty,
        /// and no message is shown for them.
        /// </summary>
        private bool VerifyEmptyProgram()
        {
            bool result = false;
            foreach (var item in SimuGeneralMethods.SimuPrograms)
            {
                if (item.Type == ProgramType.Standard && item.Document != null)
                {
                    var start = item.Document.ContentStart;
                    var end = item.Document.ContentEnd;
                    // The project counts as empty only when every standard program that has a
                    // document is empty; the first one with text ends the search.
                    result = string.IsNullOrEmpty(new TextRange(start, end).Text.Trim());
                    if (!result)
                        break;
                }
            }
            if (result)
            {
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_EMPTY_PROGRAMS"),
                        MessageBoxButton.OK, MessageBoxImage.Information, Application.Current.MainWindow, false);
            }
            return result;
        }

        /// <summary>
        /// Open plugin Log window to view console logs
        /// </summary>
        private void OpenLogWindow()
        {
            // The static load event is subscribed before the window is created so its load
            // notification starts the simulation.
            SimulatorLogView.OnLoadLogWindow += SimulatorLogView_OnLoadLogWindow;
            var logWindow = new SimulatorLogView();
            logWindow.Closing += new CancelEventHandler(SimulateLogView_Closing);
            logWindow.Owner = Window.GetWindow(this);
            logWindow.ShowDialog();
        }

        private void SimulateLogView_Closing(object sender, CancelEventArgs e)
        {
            // Unsubscribing on close keeps the static event from piling up handlers, which would
            // otherwise start one extra simulation per earlier opening of the window.
            SimulatorLogView.OnLoadLogWindow -= SimulatorLogView_OnLoadLogWindow;
        }

        private void SimulatorLogView_OnLoadLogWindow(object Sender)
        {
            // BeginInvoke queues the simulation on the UI dispatcher, so the log window can finish
            // loading before the program runs.
            Dispatcher.BeginInvoke(new Action(async () =>
            {
                ValidationResult result = await mValidateservice.SimulateProgram(UpdateUiCallback, false, false, false, 0, 0, 0);
                UpdateResultOnUI(result);
            }));
        }

        /// <summary>
        /// Callback given to the validator's simulation calls; it always reports as a running
        /// simulation and passes the current debugger origin.
        /// </summary>
        public void UpdateUiCallback(ValidationResult res)
        {
            UpdateResultOnUI(res, true, this.IsFromDebugger);
        }
        private void ClearErrorOnUI()
        {
            // Uses Dispatcher.Invoke so the output fields can be cleared from a non-UI thread.
            Dispatcher.Invoke(new Action(() =>
            {
                WarnOutputData = string.Empty;
                ErrorOutputData = string.Empty;
                SyntaxValid = string.Empty;
                LogExist = false;
            }));
        }

        /// <summary>
        /// Shows a simulation or validation result. Nothing happens while SimulationState is null,
        /// so after one failure later results are ignored until a new run sets the state again.
        /// </summary>
        private void UpdateResultOnUI(ValidationResult res, bool isSimuStart = false, bool isFromDebugger = false)
        {
            if (SimuGeneralMethods.SimulationState != null)
            {
                Dispatcher.Invoke(new Action(() =>
            {
                if (res != null)
                {
                    // Error messages are joined one per line; a null message list yields an empty
                    // string, and a valid result clears the errors and shows the success text.
                    ErrorOutputData = (res.Isvalid) ? String.Empty : String.Join("\n", res.ErrorMessages ?? new List<string>());
                    SyntaxValid = res.Isvalid ? mResourceManager.GetString("VERIFIED_SUCCESS") : string.Empty;
                }
            }), DispatcherPriority.Send);

                if (res != null && res.Isvalid)
                {
                    // The rendering work is queued at Background priority, after the Send-priority
                    // error update above.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        var rt = FindRichTextBox((tabDynamic.SelectedItem as TabItem));
                        OnSimulationChanged();

                        Program prog = SimuGeneralMethods.SimuPrograms?.FirstOrDefault(x => x.Name.Equals((tabDynamic.SelectedItem as TabItem)?.Header?.ToString()));
                        // The selected program's original document is cached once per run. The
                        // program keeps pointing at that cached copy while the box shows the
                        // rendered version of it.
                        if (!tempDoc.ContainsKey(prog.Name))
                        {
                            tempDoc.Add(prog.Name, rt.Document);
                        }
                        prog.Document = tempDoc[prog.Name];
                        SimuGeneralMethods.switchTab = true;
                        rt.Document = PrepareSimulatedText(tempDoc[prog.Name], prog?.TokenRegexPattern, prog?.FunctionOutParams);
                        SimuGeneralMethods.switchTab = false;
                        OnSimuTextChanged();
                        SimuGeneralMethods.UpdateCountsCallback();
                    }), DispatcherPriority.Background);
                }
                else
                {
                    // An invalid or null result stops the simulation: the state goes to null and
                    // IsSimulationStart takes the caller's flag.
                    LogExist = true;
                    SimuGeneralMethods.IsSimulationStart = isSimuStart;
                    SimuGeneralMethods.SimulationState = null;
                }
            }
        }

        /// <summary>
        /// Appends each received log message to the error output on its own line and clears
        /// warnings. A sender that is not a string adds nothing when the output is empty; otherwise
        /// it adds a bare line break. Example: output "A" plus message "B" gives "A\nB".
        /// </summary>
        private void Simulate_OnLogReceived(object Sender)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                WarnOutputData = string.Empty;
                ErrorOutputData = !String.IsNullOrEmpty(ErrorOutputData)
                        ? ErrorOutputData + "\n" + (Sender as string)
                        : (Sender as string) ?? string.Empty;
            }), DispatcherPriority.Send);
        }
        #region Support Funtions
        /// <summary>
        /// Opens default tabs only when the tab control has no items and the openTabs list exists
        /// and is empty. A null openTabs list opens nothing.
        /// </summary>
        private void OpenTabsIfNot()
        {
            if (!(tabDynamic.Items?.Count > 0))//No tab opened 
            {
                if (openTabs?.Count == 0)
                {
                    LogExist = false;
                    //Open Main Program tab by default for simulation
                    foreach (Program prog in SimuGeneralMethods.SimuPrograms.Where(t => t.Id == DEFAULT_PROGRAM_ID).ToList())
                    {
                        if (prog != null)
                        {
                            // The DataContext is detached while the tab is added and then rebound
                            // to openTabs, so the binding picks up the changed list.
                            tabDynamic.DataContext = null;
                            TabItem tbItem = AddTabItem(prog);
                            tabDynamic.DataContext = openTabs;
                            if (tbItem != null)
                            {
                                tabDynamic.SelectedItem = tbItem;
                            }
                        }
                    }
                    // Finally selects the first open tab, replacing the selection made in the
                    // loop.
                    tabDynamic.SelectedItem = openTabs?.FirstOrDefault();
                }
            }
        }
        #endregion
    }
}
