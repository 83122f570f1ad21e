/*
 * Shared state and helpers for the simulator plugin. CheckVarLimit counts the entries in
 * SimuGeneralMethods.SimuVariables that match a variable class and data type, and compares that
 * count with the matching maximum in the platform parameters. AddLineNumbers finds a RichTextBoxEx
 * gutter next to an editor RichTextBox by walking the editor's visual layout. It then rebuilds the
 * gutter with one bold number for each editor line. The public static flag and timing constants
 * carry no logic here and are read or changed by other classes in the plugin.
 */
using Ralsanix.Common;
using Ralsanix.Interfaces;
using System;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Media;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    ///<summary>
    /// Functions in this class are Common to all classes in this plugin
    ///</summary>
    public static class SimuCommonFunctions
    {
        #region Global Variables
        /// <summary>
        /// Mutable static shared by the whole plugin. It starts false, and its value at any moment
        /// depends on which class last wrote it.
        /// </summary>
        public static bool isColored = false;
        /// <summary>
        /// Both timing values are strings, so callers that need numbers must parse them.
        /// </summary>
        public const string CYCLE_TIME = "20";
        public const string CYCLE_SLEEP_TIME = "1000";
        #endregion

        /// <summary>
        /// Settings a new project starts with: the ones in use now.
        /// </summary>
        public static Ralsanix.Common.SimuResource.Settings GetModeSettings()
        {
            return SimuGeneralMethods.SimuSettings;
        }

        /// <summary>
        /// Returns true when the number of existing variables with this class and type has reached
        /// or passed the platform maximum, meaning no more may be added. For example, with
        /// MaxSvarOut.MaxBool = 4, three SVAR_OUT BOOL variables give 3 &gt;= 4, which is false; a
        /// fourth makes it true. The list is re-counted on each call, so the result always reflects
        /// the current SimuVariables contents.
        /// </summary>
        public static bool CheckVarLimit(VarClass varClass, VarDataType varType, SeldelinPlatformParameters platformVar)
        {
            // The data type chooses which Max field to read. Within each case the class chooses
            // the limit group: SVAR_OUT uses MaxSvarOut, UVAR uses MaxUvars, SVAR_IN uses
            // MaxSvarIn.
            switch (varType)
            {
                case VarDataType.BOOL:
                    // The ternary chain ends in false, so any class other than these three is
                    // never reported as full. The lambda filters on varType, which here equals the
                    // case value.
                    return varClass == VarClass.SVAR_OUT ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_OUT && v.Type == varType) >= platformVar.MaxSvarOut.MaxBool :
                            varClass == VarClass.UVAR ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.UVAR && v.Type == varType) >= platformVar.MaxUvars.MaxBool :
                            varClass == VarClass.SVAR_IN ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_IN && v.Type == varType) >= platformVar.MaxSvarIn.MaxBool : false;

                case VarDataType.BYTE:
                    // Same pattern as BOOL, compared against the Byte maxima of the chosen group.
                    return varClass == VarClass.SVAR_OUT ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_OUT && v.Type == varType) >= platformVar.MaxSvarOut.MaxByte :
                            varClass == VarClass.UVAR ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.UVAR && v.Type == varType) >= platformVar.MaxUvars.MaxByte :
                            varClass == VarClass.SVAR_IN ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_IN && v.Type == varType) >= platformVar.MaxSvarIn.MaxByte : false;

                case VarDataType.DINT:
                    return varClass == VarClass.SVAR_OUT ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_OUT && v.Type == varType) >= platformVar.MaxSvarOut.MaxDint :
                            varClass == VarClass.UVAR ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.UVAR && v.Type == varType) >= platformVar.MaxUvars.MaxDint :
                            varClass == VarClass.SVAR_IN ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_IN && v.Type == varType) >= platformVar.MaxSvarIn.MaxDint : false;

                case VarDataType.WORD:
                    return varClass == VarClass.SVAR_OUT ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_OUT && v.Type == varType) >= platformVar.MaxSvarOut.MaxWord :
                            varClass == VarClass.UVAR ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.UVAR && v.Type == varType) >= platformVar.MaxUvars.MaxWord :
                            varClass == VarClass.SVAR_IN ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_IN && v.Type == varType) >= platformVar.MaxSvarIn.MaxWord : false;

                case VarDataType.DWORD:
                    return varClass == VarClass.SVAR_OUT ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_OUT && v.Type == varType) >= platformVar.MaxSvarOut.MaxDword :
                            varClass == VarClass.UVAR ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.UVAR && v.Type == varType) >= platformVar.MaxUvars.MaxDword :
                            varClass == VarClass.SVAR_IN ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_IN && v.Type == varType) >= platformVar.MaxSvarIn.MaxDword : false;

                case VarDataType.INT:
                    return varClass == VarClass.SVAR_OUT ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_OUT && v.Type == varType) >= platformVar.MaxSvarOut.MaxInt :
                         varClass == VarClass.UVAR ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.UVAR && v.Type == varType) >= platformVar.MaxUvars.MaxInt :
                         varClass == VarClass.SVAR_IN ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_IN && v.Type == varType) >= platformVar.MaxSvarIn.MaxInt : false;

                case VarDataType.SINT:
                    return varClass == VarClass.SVAR_OUT ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_OUT && v.Type == varType) >= platformVar.MaxSvarOut.MaxSint :
                            varClass == VarClass.UVAR ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.UVAR && v.Type == varType) >= platformVar.MaxUvars.MaxSint :
                            varClass == VarClass.SVAR_IN ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_IN && v.Type == varType) >= platformVar.MaxSvarIn.MaxSint : false;

                case VarDataType.TIME:
                    return varClass == VarClass.SVAR_OUT ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_OUT && v.Type == varType) >= platformVar.MaxSvarOut.MaxTime :
                            varClass == VarClass.UVAR ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.UVAR && v.Type == varType) >= platformVar.MaxUvars.MaxTime :
                            varClass == VarClass.SVAR_IN ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_IN && v.Type == varType) >= platformVar.MaxSvarIn.MaxTime : false;

                case VarDataType.UDINT:
                    return varClass == VarClass.SVAR_OUT ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_OUT && v.Type == varType) >= platformVar.MaxSvarOut.MaxUdint :
                          varClass == VarClass.UVAR ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.UVAR && v.Type == varType) >= platformVar.MaxUvars.MaxUdint :
                          varClass == VarClass.SVAR_IN ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_IN && v.Type == varType) >= platformVar.MaxSvarIn.MaxUdint : false;

                case VarDataType.UINT:
                    return varClass == VarClass.SVAR_OUT ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_OUT && v.Type == varType) >= platformVar.MaxSvarOut.MaxUint :
                            varClass == VarClass.UVAR ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.UVAR && v.Type == varType) >= platformVar.MaxUvars.MaxUint :
         varClass == VarClass.SVAR_IN ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_IN && v.Type == varType) >= platformVar.MaxSvarIn.MaxUint : false;

                case VarDataType.USINT:
                    return varClass == VarClass.SVAR_OUT ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_OUT && v.Type == varType) >= platformVar.MaxSvarOut.MaxUsint :
                            varClass == VarClass.UVAR ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.UVAR && v.Type == varType) >= platformVar.MaxUvars.MaxUsint :
                            varClass == VarClass.SVAR_IN ? SimuGeneralMethods.SimuVariables.Count(v => v.Class == VarClass.SVAR_IN && v.Type == varType) >= platformVar.MaxSvarIn.MaxUsint : false;

                // Data types without a case above are never treated as limited.
                default:
                    return false;
            }
        }

        /// <summary>
        ///Method to add line numbers for seldelin editor
        /// </summary>
        /// <param name="richTextBox1">RichtextBox1</param>
        public static bool AddLineNumbers(System.Windows.Controls.RichTextBox richTextBox1)
        {
            // Any exception inside the gutter rebuild is caught and turned into a false return.
            // Layouts that do not match return true without drawing anything.
            try
            {
                RichTextBoxEx richTextBoxRowIndicator;
                // The editor must sit in a Grid whose parent Grid has at least two children, with
                // the second child being exactly RichTextBoxEx. The check compares GetType, so a
                // subclass of RichTextBoxEx would not match. Any other arrangement skips the
                // update and still reports success.
                if (richTextBox1?.Parent is System.Windows.Controls.Grid richTextBox1LayoutGrid && richTextBox1LayoutGrid?.Parent is System.Windows.Controls.Grid mainGrid
                    && mainGrid?.Children?.Count > 1 && mainGrid.Children[1].GetType() == typeof(RichTextBoxEx))
                {
                    richTextBoxRowIndicator = mainGrid.Children[1] as RichTextBoxEx;
                    // An editor with no document is treated as nothing to number, not as an error.
                    if (richTextBox1?.Document == null)
                        return true;
                }
                else
                    return true;

                if (richTextBoxRowIndicator != null)
                {
                    #region Remove Last Line (Added Empty Line While Storing and Parsing)
                    // Splits the editor's full text on Environment.NewLine and keeps empty
                    // entries, so a trailing newline produces a final empty piece. For example,
                    // "a\r\nb\r\n" becomes ["a", "b", ""].
                    string[] splittedText = new System.Windows.Documents.TextRange(richTextBox1.Document.ContentStart, richTextBox1.Document.ContentEnd)?.Text?.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                    if (splittedText == null)
                        return true;
                    // Drops that trailing empty piece from the count. In the example above
                    // lineCount is 2, not 3. An empty text "" splits to [""] and gives 0, which
                    // leaves the gutter cleared with no numbers.
                    int lineCount = splittedText[splittedText.Length - 1].Equals(string.Empty) ? splittedText.Length - 1 : splittedText.Length;
                    #endregion

                    // Adjust width of first RichtextBoxEx (line indicator) for displaying line numbers upto 4 digit numbers
                    #region Width Adjust for richTextBoxRowIndicator
                    if (lineCount <= 9)
                        richTextBoxRowIndicator.Width = 25;
                    else if (lineCount <= 99)
                        richTextBoxRowIndicator.Width = 28;
                    else if (lineCount <= 999)
                        richTextBoxRowIndicator.Width = 38;
                    else
                        richTextBoxRowIndicator.Width = 48;
                    #endregion

                    //Line number population
                    #region Paragraph Creation for richTextBoxRowIndicator
                    richTextBoxRowIndicator.Document.Blocks.Clear();
                    // BlockLineHeight makes each gutter line exactly 18.73 tall, whatever font
                    // size the runs use. The gutter was cleared just before this, so repeated
                    // calls replace the numbers instead of appending to them.
                    Paragraph para = new Paragraph
                    {
                        LineHeight = 18.73,
                        LineStackingStrategy = System.Windows.LineStackingStrategy.BlockLineHeight
                    };
                    // All numbers go into one paragraph. Each run ends in "\r\n" so every number
                    // starts its own line. The runs copy the editor's font family and size and are
                    // set to bold.
                    for (int rowNumberCount = 1; rowNumberCount <= lineCount; rowNumberCount++)
                    {
                        Run lineCountNumber = new Run()
                        {
                            Text = rowNumberCount + "\r\n",
                            FontFamily = richTextBox1.FontFamily,
                            FontSize = richTextBox1.FontSize,
                            FontWeight = System.Windows.FontWeights.Bold
                        };
                        para.Inlines.Add(lineCountNumber);
                    }
                    // The single rebuilt paragraph becomes the gutter's whole content.
                    richTextBoxRowIndicator.Document.Blocks.Add(para);
                    #endregion
                }
                // Also reached when the gutter cast yields null, which counts as success.
                return true;
            }
            catch
            {
                // The caller sees only this flag. The exception itself is discarded and not logged
                // here.
                return false;
            }
        }
    }
}
