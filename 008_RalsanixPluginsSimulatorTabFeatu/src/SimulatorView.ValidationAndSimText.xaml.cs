/*
 * Validates the programs held in the simulator's editor tabs, turns validation and hex-generation
 * results into warning and error text, saves the project file, and renders a program as coloured
 * simulated text that shows live values. The button handlers and CreateSaveProject call
 * ValidatePrograms first. It copies the selected tab's document into the shared program list in
 * SimuGeneralMethods before calling the validation service. Hex generation runs only when that
 * result is valid. PrepareSimulatedText reads the same shared variable list to place a bracketed
 * value after each known variable, tag or function parameter. The content-assist properties at the
 * end read and write their lists through GetValue and SetValue.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using Ralsanix.Plugins.SimulatorTabFeature.Views;
using Ralsanix.Validator;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Application = System.Windows.Application;
using Control = System.Windows.Controls.Control;
using ListBox = System.Windows.Controls.ListBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using MessageBox = System.Windows.MessageBox;
using RichTextBox = System.Windows.Controls.RichTextBox;
using TextBox = System.Windows.Controls.TextBox;
using ValidationResult = Ralsanix.Validator.ValidationResult;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Interaction logic for SimulatorView.xaml
    /// </summary>
    public partial class SimulatorView : BaseUserControl, ITabItemFeature
    {
        #region Events post validation

        /// <summary>
        /// Each open application window is visited in turn. A Variable window is told about the
        /// change. For any other window, while the simulation runs, the active watch variables are
        /// recomputed. The watch grid is refreshed once for every window in the collection,
        /// whichever branch ran.
        /// </summary>
        private void OnSimulationChanged()
        {
            foreach (var window in Application.Current.Windows)
            {
                var watchvariableview = window as Variable;
                if (watchvariableview != null)
                {
                    watchvariableview.OnSimulationChange();
                }

                //Refresh watch variable values during simulation running mode
                else if (SimuGeneralMethods.IsSimulationStart)
                {
                    foreach (var item in activeWatchVariables)
                    {
                        // A dotted source is looked up by its full name among the output
                        // parameters of the program at index 1 of SimuPrograms. A plain source is
                        // matched against the simulated variables, and its value is left unchanged
                        // when no variable matches.
                        if (item.Source.Contains("."))
                        {
                            item.OutPutValue = SimuGeneralMethods.SimuPrograms[1].FunctionOutParams.First(x => x.Name.Equals(item.Source)).Value;
                        }
                        else
                        {
                            var result = SimuGeneralMethods.SimuVariables.FirstOrDefault(x => x.Source.Equals(item.Source));
                            if (result != null)
                            {
                                item.OutPutValue = result.OutputValue;
                            }
                        }
                    }
                }

                dgWatchVariable.Items.Refresh();
            }
        }

        #endregion Events post validation


        #region Actions post validation

        private void BtnHexFileGenerate_Click(object sender, RoutedEventArgs e)
        {
            // The message starts with the resource text plus ';'. Later steps append SUCCESS,
            // FAILED or the first validation error, so one log line carries both the action and
            // its outcome.
            string message = mResourceManager.GetString("MSG_SAVE_HEX_PROGRAM_DATA") + ";";
            try
            {
                tempDoc = new Dictionary<string, FlowDocument>(); ;
                OpenTabsIfNot();
                WarnOutputData = string.Empty;
                ErrorOutputData = string.Empty;
                LogExist = false;
                EnumLogLevel logtype;
                // Without a selected tab no dialog is shown, and FAILED is logged at once.
                if (tabDynamic.SelectedItem != null)
                {
                    // The working directory is saved here and restored after the dialog, because a
                    // Windows Forms file dialog can change it.
                    var curDir = Environment.CurrentDirectory;

                    var dialog = new System.Windows.Forms.SaveFileDialog
                    {
                        AddExtension = true,
                        Filter = $"{mResourceManager.GetString("HEXFILES_TEXT")} (*.hex)|*.hex"
                    };

                    // Cancelling the dialog logs nothing. The directory is still restored below.
                    if (System.Windows.Forms.DialogResult.OK == dialog.ShowDialog())
                    {
                        GeneralMethods.CursorAnimation(CursorState.WAIT);
                        //Validate & Generate records.
                        // The hex file is generated only after validation succeeds.
                        ValidationResult result = ValidatePrograms();
                        if (result != null && result.Isvalid)
                        {
                            // The hex is written to the chosen file, and its result replaces the
                            // validation result, so the check below covers both steps.
                            result = mValidateservice.GenerateHex(dialog.FileName);
                        }


                        // Success needs a non-null, valid result from both validation and
                        // generation. A null result, which ValidatePrograms returns when no
                        // program has content, falls to the else branch and appends FAILED.
                        if (result != null && result.Isvalid)
                        {
                            message = message + mResourceManager.GetString("SUCCESS");
                            logtype = EnumLogLevel.INFO;
                        }
                        else
                        {
                            // As in BtnValidateSyntax_Click and CreateSaveProject, SimulationState
                            // is set to true before the failed result is passed to
                            // UpdateResultOnUI.
                            SimuGeneralMethods.SimulationState = true;
                            UpdateResultOnUI(result);
                            if (result?.Isvalid == false)
                            {
                                // An invalid result without error messages appends nothing after
                                // the ';'.
                                if (result.ErrorMessages != null && result.ErrorMessages.Count > 0)
                                {
                                    message = message + result.ErrorMessages[0].ToString();
                                }  
                            }
                            else
                            {
                                message = message + mResourceManager.GetString("FAILED");
                            }

                            logtype = EnumLogLevel.ERROR;
                        }

                        // Exactly one outcome is logged for each confirmed dialog.
                        mSimulatorPlugin.Result(logtype, message);
                    }

                    Environment.CurrentDirectory = curDir;
                }
                else
                {
                    message = message + mResourceManager.GetString("FAILED");
                    mSimulatorPlugin.Result(EnumLogLevel.ERROR, message);
                }
            }
            catch (Exception ipException)
            {
                // On an exception, the exception itself is logged first and the FAILED message
                // after it.
                message = message + mResourceManager.GetString("FAILED");
                var log = EnumLogLevel.ERROR;
                mSimulatorPlugin.Result(log, string.Empty, ipException, false);
                mSimulatorPlugin.Result(log, message);
            }
            finally
            {
                // The cursor is reset on every path, including a cancelled dialog and an
                // exception.
                GeneralMethods.CursorAnimation(CursorState.ARROW);
            }
        }

        /// <summary>
        /// Validation here passes true, so empty main and setup programs produce a warning.
        /// GenerateHex is then called with an empty file name, and its result is used only to show
        /// errors. Nothing is logged on success: the outcome appears through the WarnOutputData,
        /// ErrorOutputData and SyntaxValid values that ValidatePrograms sets.
        /// </summary>
        private void BtnValidateSyntax_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ValidationResult result = ValidatePrograms(true);
                if (result != null && result.Isvalid)
                {
                    result = mValidateservice.GenerateHex(string.Empty);
                    if (result != null && !result.Isvalid)
                    {
                        SimuGeneralMethods.SimulationState = true;
                        UpdateResultOnUI(result);
                    }
                }
            }
            catch (Exception ipException)
            {
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, string.Empty, ipException, false);
            }
        }

        /// <summary>
        /// Validate programs
        /// </summary>
        private ValidationResult ValidatePrograms(bool emptyProgramWarning = false)
        {
            // The programs are validated from the project, also when their tabs were closed.
            OpenTabsIfNot();
            // Null is returned when there are no tabs, and also when no program has document
            // blocks. Every caller treats null as "not valid".
            if(tabDynamic != null && tabDynamic.Items.Count > 0)
            {
                WarnOutputData = string.Empty;
                ErrorOutputData = string.Empty;
                SyntaxValid = string.Empty;
                //Program editor & main program
                //If editor tab opened, should research editor for content
                //If editor tab is closed, then current content should be retained in Main programs
                foreach (var item in tabDynamic.Items)
                {
                    // Only the selected tab's editor content is copied into its program record.
                    // Other existing programs keep the document they already hold.
                    var tab = item as TabItem;
                    if (tab != null)
                    {
                        //Getting current opened tab 
                        var richTextBox = FindRichTextBox(tab);

                        //Determining existing opened tabs
                        var program = SimuGeneralMethods.SimuPrograms?.FirstOrDefault(x => x.Name.Equals(tab?.Header?.ToString()));

                        //If Already present -> Update the FlowDocument in existing program record
                        if (program != null)
                        {
                            //Save the Flow Document to proper record
                            if (tabDynamic.SelectedItem == tab)
                            {
                                program.Document = richTextBox.Document;
                            }
                        }
                        //If Not present -> Simply add FlowDocument to list of programs
                        else
                        {
                            //Check program list is not empty, so that record can be added
                            if (SimuGeneralMethods.SimuPrograms == null)
                            {
                                SimuGeneralMethods.SimuPrograms = new List<Program>();
                            }

                            // A tab with no matching program gets a new MAIN record with no
                            // Document. Its Id is the tab index cast to byte, so an index of 256
                            // would become Id 0. The name falls back to "Program" plus the index
                            // when the header is null.
                            SimuGeneralMethods.SimuPrograms.Add(new Program
                            {
                                Id = (byte)(tabDynamic.Items.IndexOf(tab)),
                                Type = ProgramType.MAIN,
                                Name = tab?.Header?.ToString() ??
                                                String.Format(@"Program{0}", tabDynamic.Items.IndexOf(tab))
                            });
                        }
                    }
                }
                // All returns true on an empty list, so an empty program list also leads to null
                // and LogExist false.
                if (SimuGeneralMethods.SimuPrograms.All(x => x.Document?.Blocks == null))
                {
                    LogExist = false;
                    return null;
                }
                GeneralMethods.CursorAnimation(CursorState.WAIT);

                // The wait cursor covers only the service call and is reset right after it, not in
                // a finally block.
                var result = mValidateservice.ValidatePrograms();
                // A fresh parser is built for each validation. It is passed to GenerateRecords,
                // and its validation result and warnings are read back afterwards.
                var parserService = new Parser();

                GeneralMethods.CursorAnimation(CursorState.ARROW);

                if (result != null)
                {
                    // The label is the enum name followed by " : ", for example "WARNING : ", and
                    // it prefixes every warning line.
                    var warnLabel = string.Format("{0} : ", Enum.GetName(typeof(EnumLogLevel), EnumLogLevel.WARNING));
                    LogExist = !result.Isvalid;
                    // Error messages are joined by newlines, and a null list gives an empty
                    // string.
                    ErrorOutputData = result.Isvalid ? string.Empty : string.Join("\n", result.ErrorMessages ?? new List<string>());
                    SyntaxValid = result.Isvalid ?  mResourceManager.GetString("VERIFIED_SUCCESS") : string.Empty;
                    // The empty-program warning needs both markers in ResultMessage: the
                    // upper-cased main-program node name followed by the empty-program text, and
                    // the same for the setup program. It does not change Isvalid.
                    if (emptyProgramWarning && result.ResultMessage != null
                        && result.ResultMessage.Contains(mResourceManager.GetString("TREE_NODE_MAIN_PROGRAM").ToUpper() + mResourceManager.GetString("EMPTY_PROGRAM"))
                        && result.ResultMessage.Contains(mResourceManager.GetString("TREE_NODE_SETUP_PROGRAM").ToUpper() + mResourceManager.GetString("EMPTY_PROGRAM")))
                    {
                        WarnOutputData = warnLabel + mResourceManager.GetString("MSG_EMPTY_PROGRAMS");
                        LogExist = true;
                    }
                    // Records are generated even when validation already failed. A failed
                    // generation forces Isvalid false, clears the success text, and appends the
                    // parser's errors after a newline.
                    if (!mValidateservice.GenerateRecords(parserService))
                    {
                        result.Isvalid = false;
                        LogExist = true;
                        ErrorOutputData = ErrorOutputData + "\n" + (parserService.validationResult?.Isvalid == false ? string.Join("\n", parserService.validationResult.ErrorMessages ?? new List<string>()) : string.Empty);
                        SyntaxValid = string.Empty;
                    }

                    if (parserService != null)
                    {
                        if (parserService.Warnings?.Count > 0)
                        {
                            // Each parser warning gets the warning label and its own line. A
                            // leading newline separates the warnings from any empty-program
                            // warning set above.
                            WarnOutputData = WarnOutputData + "\n" + string.Join("\n", parserService.Warnings.Select(x => warnLabel + x));
                            LogExist = true;
                        }
                    }
                }

                return result;
            }

            return null;
            
        }

        #endregion Actions post validation


        #region Simulated code text structure

        /// <summary>
        /// Splits the document text into lines and builds one paragraph per line. A line starting
        /// with "//" is all green. Any other line is split into code and a green comment tail at
        /// the first "//". When the line mentions a simulated variable, its code part is split into
        /// tokens by the given pattern. Each matched token is followed by a grey "[value]" lamp. A
        /// token like "Name.3" whose part before the dot names a variable gets a TRUE/FALSE lamp
        /// for that bit.
        /// </summary>
        private FlowDocument PrepareSimulatedText(FlowDocument document, string regx, List<Parameter> fnParams)
        {
            FlowDocument returnDocument = new FlowDocument();
            // A null document gives an empty FlowDocument rather than null, so callers can always
            // assign the result.
            if (document == null)
            {
                return returnDocument;
            }

            string text = new TextRange(document.ContentStart, document.ContentEnd).Text;
            try
            {
                string[] lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                for (int index = 0; index < lines.Length; index++)
                {
                    string line = lines[index];
                    Paragraph paragraph = new Paragraph();
                    //Comment Lines should be in green color
                    if (line.StartsWith("//"))
                    {
                        var lineRun = new Run
                        {
                            Text = line,
                            Background = new SolidColorBrush(Colors.White),
                            Foreground = new SolidColorBrush(Colors.Green)
                        };
                        paragraph.Inlines.Add(lineRun);
                        returnDocument.Blocks.Add(paragraph);
                    }
                    else
                    {
                        // The test is a substring match over the whole line, comment included. A
                        // variable named "Run" therefore also qualifies a line containing
                        // "Runner", and the per-token check below decides what gets a lamp.
                        if (SimuGeneralMethods.SimuVariables.Any(x => line.Contains(x.Source) || (! string.IsNullOrEmpty(x.Tag) && line.Contains(x.Tag))))
                        {
                            var partialText = line;
                            var postText = string.Empty;
                            if (line.Contains("//"))
                            {
                                partialText = line.Substring(0, line.IndexOf("//"));
                                postText = line.Substring(line.IndexOf("//"));
                            }

                            // The dot alternative is removed from the pattern, so a dotted token
                            // such as "Flags.3" stays whole and can reach the bit-lamp branch
                            // below.
                            Regex wWordsRegex = new Regex(regx.Replace("[.]{1}|", ""));
                            foreach (var token in wWordsRegex.Split(partialText).ToList())
                            {
                                bool isSimulationTag = false;
                                // A token equal to a tag is looked up only by tag. The source
                                // lookup is not tried for it.
                                if (!string.IsNullOrWhiteSpace(token) && SimuGeneralMethods.SimuVariables.Any (x => !string.IsNullOrEmpty(x.Tag) && token.Trim().Equals(x.Tag)))
                                {
                                    isSimulationTag = true;
                                }

                                // Constant-class variables are excluded, so a constant's name gets
                                // no lamp and falls through to the plain or dotted handling below.
                                var hasSimVar = isSimulationTag ? SimuGeneralMethods.SimuVariables.FirstOrDefault(x => !string.IsNullOrEmpty(x.Tag) && token.Trim().Equals(x.Tag) && x.Class != VarClass.Constant) : SimuGeneralMethods.SimuVariables.FirstOrDefault(x => token.Trim().Equals(x.Source) && x.Class != VarClass.Constant);
                                // A function parameter with the token's name gets a lamp even when
                                // no simulated variable matches it.
                                if ((hasSimVar != null && (token.Trim().Equals(hasSimVar.Source.Trim()) || token.Trim().Equals(hasSimVar.Tag?.Trim()))) || (fnParams != null && fnParams.Any(f => f.Name.Equals(token.Trim()))))
                                {
                                    string tokenName;
                                    string tokenValue;
                                    // A function parameter takes priority over a simulated
                                    // variable with the same name, and its value is shown instead.
                                    if (fnParams != null && fnParams.Any(f => f.Name.Equals(token.Trim())))
                                    {
                                        var fnParam = fnParams.First(f => f.Name.Equals(token.Trim()));
                                        tokenName = fnParam.Name;
                                        tokenValue = Convert.ToString(fnParam.Value);
                                    }
                                    else
                                    {
                                        tokenName = isSimulationTag ? hasSimVar.Tag : hasSimVar.Source;
                                        tokenValue = Convert.ToString(hasSimVar.OutputValue);
                                    }

                                    //Create localState run
                                    var localState = new Run
                                    {
                                        Text = tokenName,
                                        Background = new SolidColorBrush(Colors.White),
                                        Foreground = new SolidColorBrush(Colors.Black)
                                    };

                                    paragraph.Inlines.Add(localState);

                                    //Create Lamp
                                    // Using valueConverter is not possible, since access to Simulated Text Document is not possible from code behind
                                    var lamp = new Run
                                    {
                                        Text = "  [" + tokenValue + "]  ",
                                        Background = new SolidColorBrush(Colors.LightGray),
                                        Foreground = new SolidColorBrush(Colors.DarkRed)
                                    };

                                    paragraph.Inlines.Add(lamp);

                                    //Create outPutRemains
                                    var outPutRemains = new Run
                                    {
                                        Text = token.Replace(tokenName, ""),
                                        Background = new SolidColorBrush(Colors.White),
                                        Foreground = new SolidColorBrush(Colors.Black)
                                    };

                                    paragraph.Inlines.Add(outPutRemains);
                                }
                                else
                                {
                                    if (token.Contains(".") && token.Split('.').Count() >= 2)
                                    {
                                        // The part before the first dot must equal a variable's
                                        // source or a non-empty tag. Otherwise the dotted token is
                                        // shown as plain text.
                                        if (SimuGeneralMethods.SimuVariables.Any(x => x.Source.Equals(token.Split('.')[0].Trim())) || SimuGeneralMethods.SimuVariables.Any(x => !string.IsNullOrEmpty(x.Tag) && x.Tag.Equals(token.Split('.')[0].Trim())))
                                        {
                                            // As for a whole token, a tag match on the part
                                            // before the dot comes before a source match.
                                            hasSimVar = SimuGeneralMethods.SimuVariables.FirstOrDefault(x => token.Split('.')[0].Trim().Equals(x.Tag)) ??
                                                SimuGeneralMethods.SimuVariables.First(x => token.Split('.')[0].Trim().Equals(x.Source));
                                            // The whole dotted token is printed. A lamp follows
                                            // only when the bit number and the variable's output
                                            // value both parse as integers.
                                            var localState = new Run
                                            {
                                                Text = token,
                                                Background = new SolidColorBrush(Colors.White),
                                                Foreground = new SolidColorBrush(Colors.Black)
                                            };

                                            paragraph.Inlines.Add(localState);

                                            if (int.TryParse(token.Split('.')[1].Trim(), out var bitNo) && int.TryParse(hasSimVar.OutputValue.ToString(), out var value))
                                            {
                                                // The value is written as a 32-character binary
                                                // string, and bit 0 is its last character. For value
                                                // 5, the string ends "0101", so bit 0 gives TRUE and
                                                // bit 1 gives FALSE. A negative value already has 32
                                                // digits, so no padding is added.
                                                var binary = Convert.ToString(value, 2).PadLeft(32, '0');
                                                //Create Lamp
                                                // Using valueConverter is not possible, since access to Simulated Text Document is not possible from code behind
                                                var lamp = new Run
                                                {
                                                    Text = "  [" + binary[binary.Length - bitNo - 1].Equals('1').ToString().ToUpper() + "]  ",
                                                    Background = new SolidColorBrush(Colors.LightGray),
                                                    Foreground = new SolidColorBrush(Colors.DarkRed)
                                                };
                                                paragraph.Inlines.Add(lamp);
                                            }
                                        }
                                        else
                                        {
                                            var hasTokenName = new Run
                                            {
                                                Text = token,
                                                Background = new SolidColorBrush(Colors.White),
                                                Foreground = new SolidColorBrush(Colors.Black)
                                            };

                                            paragraph.Inlines.Add(hasTokenName);
                                        }
                                    }
                                    else
                                    {
                                        // A token with no known name and no dot is copied
                                        // unchanged in black.
                                        var hasNotToken = new Run
                                        {
                                            Text = token,
                                            Background = new SolidColorBrush(Colors.White),
                                            Foreground = new SolidColorBrush(Colors.Black)
                                        };

                                        paragraph.Inlines.Add(hasNotToken);
                                    }
                                }
                            }

                            //Set Post text tokens in green
                            if (!string.IsNullOrEmpty(postText))
                            {
                                var postTextRun = new Run
                                {
                                    Text = postText,
                                    Background = new SolidColorBrush(Colors.White),
                                    Foreground = new SolidColorBrush(Colors.Green)
                                };

                                paragraph.Inlines.Add(postTextRun);
                            }
                        }
                        else
                        {
                            // A line with no simulated variable is shown as one black run for the
                            // code and a green run for any comment tail.
                            var partialText = line;
                            var postText = string.Empty;
                            if (line.Contains("//"))
                            {
                                partialText = line.Substring(0, line.IndexOf("//"));
                                postText = line.Substring(line.IndexOf("//"));
                            }

                            var hasNotToken = new Run
                            {
                                Text = partialText,
                                Background = new SolidColorBrush(Colors.White),
                                Foreground = new SolidColorBrush(Colors.Black)
                            };

                            paragraph.Inlines.Add(hasNotToken);

                            if (!string.IsNullOrEmpty(postText))
                            {
                                //Set Post text tokens in green
                                var postTextRun = new Run
                                {
                                    Text = postText,
                                    Background = new SolidColorBrush(Colors.White),
                                    Foreground = new SolidColorBrush(Colors.Green)
                                };

                                paragraph.Inlines.Add(postTextRun);
                            }
                        }
                        returnDocument.Blocks.Add(paragraph);
                    }
                }
            }
            catch (Exception ipRException)
            {
                // On an exception the error is logged and the paragraphs built so far are
                // returned. The document stops at the failing line.
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, string.Empty, ipRException, false);
            }

            return returnDocument;
        }


        #endregion Simulated code text structure


        #region All General Events, Methods

        /// <summary>
        /// Concatenates the arrays in argument order. For example {1,2} and {3} give {1,2,3}, and
        /// no arrays give an empty array.
        /// </summary>
        public static byte[] CombineByteArrays(params byte[][] arrays) => arrays.SelectMany(x => x).ToArray();

        /// <summary>
        /// Shows the stored document of the program whose name equals the selected tab's header in
        /// that tab's editor. A program without a document clears the editor instead.
        /// </summary>
        internal void UpdateProgramInOpenedTab()
        {
            if (tabDynamic.SelectedItem != null)
            {
                var openedTab = FindRichTextBox(tabDynamic.SelectedItem as TabItem);
                var program = SimuGeneralMethods.SimuPrograms?.FirstOrDefault(x => x.Name.Equals((tabDynamic.SelectedItem as TabItem)?.Header?.ToString()));
                if (program.Document != null)
                {
                    openedTab.Document = program.Document;
                }
                else
                {
                    openedTab.Document.Blocks.Clear();
                }
            }
        }

        /// <summary>
        /// ProjectLoad is set to true whatever the flag. The other switches follow the flag, except
        /// that DebugStop is only ever turned off here, never on.
        /// </summary>
        internal void EnableDisableUIElements(bool flag)
        {
            ProjectLoad = true;
            AllowSimulation = flag;
            ProgramExist = flag;
            CycleRunDebug = flag;
            SimulationStop = flag;

            if (!flag)
            {
                DebugStop = flag;
            }
        }

        /// <summary>
        /// Create and Save Project
        /// </summary>
        internal bool CreateSaveProject()
        {
            try
            {
                GeneralMethods.CursorAnimation(CursorState.WAIT);
                SaveAllSimuTools();
                var result = ValidatePrograms(); 
                if (result != null && result.Isvalid)
                {
                    result = mValidateservice.GenerateHex(string.Empty);
                    if (result != null && !result.Isvalid)
                    {
                        SimuGeneralMethods.SimulationState = true;
                        UpdateResultOnUI(result);
                    }
                }

                // A null result, meaning no program had content, clears the stored hex just like
                // an invalid one, so a saved project never keeps hex from an earlier valid state.
                if (result == null || !result.Isvalid)
                {
                    SimuGeneralMethods.SimuHex = string.Empty;
                }


                // The project structure is serialized as indented JSON and encrypted to text
                // before it is written.
                var programs = JsonConvert.SerializeObject(SimuGeneralMethods.CreateProjectFileStructure(), Formatting.Indented, GeneralMethods.JsonSerializerSettings);
                programs = Ralsanix.Common.EncoderDecoder.EncryptPlainTextToCipherText(programs);
                // The hash is taken over the encrypted text, which is the exact string written to
                // disk on the next line.
                SimuGeneralMethods.LastSavedFileHash = SimuGeneralMethods.ComputeSHA256Hash(programs); 
                File.WriteAllText(SimuGeneralMethods.CurrentProjectFile, programs);
                GeneralMethods.CursorAnimation(CursorState.ARROW);
                mSimulatorPlugin.Result(EnumLogLevel.INFO, mResourceManager.GetString("MSG_PROJECT_SAVED"));
                return true;
            }
            catch (Exception e)
            {
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, mResourceManager.GetString("ERRMSG_FAIL_SAVE_PROJECT"));
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, string.Empty, e, false);
                return false;
            }
            finally
            {
                GeneralMethods.CursorAnimation(CursorState.ARROW);
            }
        }

        /// <summary>
        /// Returns None without asking when there is no current project file, the file no longer
        /// exists, or there are no unsaved changes. Otherwise the user's Yes, No or Cancel is
        /// returned, so the caller can stop on Cancel. Yes saves first through BtnSave_Click with
        /// null arguments.
        /// </summary>
        internal MessageBoxResult SaveCallbackHandler(string message)
        {
            if (string.IsNullOrEmpty(SimuGeneralMethods.CurrentProjectFile) || !File.Exists(SimuGeneralMethods.CurrentProjectFile) || ! SimuGeneralMethods.HasUnsavedChanges())
                return MessageBoxResult.None;

            GeneralMethods.CursorAnimation(CursorState.ARROW);
            var isSave = RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), message, MessageBoxButton.YesNoCancel, Ralsanix.Common.Infrastructure.MessageBoxImage.Question, System.Windows.Application.Current.MainWindow);
            if (isSave == MessageBoxResult.Yes)
            {
                BtnSave_Click(null, null);
            }

            return isSave;
        }

        /// <summary>
        /// With the default false, project loading and simulation stop are disabled and debug stop
        /// is enabled. True reverses all three.
        /// </summary>
        private void EnableDisableOnSimuStart(bool isEnabled = false)
        {
            ProjectLoad = isEnabled;
            SimulationStop = isEnabled;
            DebugStop = !isEnabled;
        }

        #endregion All General Events, Methods


        #region Content assist

        /// <summary>
        /// Each content-assist source list is paired with the key gestures that open it. Tag has a
        /// source list only. Each getter casts the stored dependency-property value to its list
        /// type.
        /// </summary>
        public List<string> DtContentAssistSource
        {
            get { return (List<string>)GetValue(DtContentAssistSourceProperty); }
            set { SetValue(DtContentAssistSourceProperty, value); }
        }
        public List<System.Windows.Input.KeyGesture> DtContentAssistTriggers
        {
            get { return (List<System.Windows.Input.KeyGesture>)GetValue(DtContentAssistTriggersProperty); }
            set { SetValue(DtContentAssistTriggersProperty, value); }
        }

        public List<string> OpContentAssistSource
        {
            get { return (List<string>)GetValue(OpContentAssistSourceProperty); }
            set { SetValue(OpContentAssistSourceProperty, value); }
        }
        public List<System.Windows.Input.KeyGesture> OpContentAssistTriggers
        {
            get { return (List<System.Windows.Input.KeyGesture>)GetValue(OpContentAssistTriggersProperty); }
            set { SetValue(OpContentAssistTriggersProperty, value); }
        }

        public List<string> FvContentAssistSource
        {
            get { return (List<string>)GetValue(FvContentAssistSourceProperty); }
            set { SetValue(FvContentAssistSourceProperty, value); }
        }
        public List<System.Windows.Input.KeyGesture> FvContentAssistTriggers
        {
            get { return (List<System.Windows.Input.KeyGesture>)GetValue(FvContentAssistTriggersProperty); }
            set { SetValue(FvContentAssistTriggersProperty, value); }
        }

        public List<string> FvOutputAssistSource
        {
            get { return (List<string>)GetValue(FvOutputAssistSourceProperty); }
            set { SetValue(FvOutputAssistSourceProperty, value); }
        }
        public List<System.Windows.Input.KeyGesture> FvOutputAssistTriggers
        {
            get { return (List<System.Windows.Input.KeyGesture>)GetValue(FvOutputAssistTriggersProperty); }
            set { SetValue(FvOutputAssistTriggersProperty, value); }
        }

        public List<string> UvContentAssistSource
        {
            get { return (List<string>)GetValue(UvContentAssistSourceProperty); }
            set { SetValue(UvContentAssistSourceProperty, value); }
        }
        public List<System.Windows.Input.KeyGesture> UvContentAssistTriggers
        {
            get { return (List<System.Windows.Input.KeyGesture>)GetValue(UvContentAssistTriggersProperty); }
            set { SetValue(UvContentAssistTriggersProperty, value); }
        }

        public List<string> TagContentAssistSource
        {
            get { return (List<string>)GetValue(TagContentAssistSourceProperty); }
            set { SetValue(TagContentAssistSourceProperty, value); }
        }

        #endregion Content assist
    }
}
