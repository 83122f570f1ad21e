/*
 * Colors a script in a WPF RichTextBox by which word list each word belongs to, shows a filtered
 * pop-up list of words near the caret, and shows a parameter hint while the caret sits inside a
 * call's parentheses. The pop-up ListBox and hint TextBlock are added to the parent Grid on Loaded
 * and placed by setting their margins from the caret rectangle. Typed characters go through
 * OnTextInput, which inserts them itself and handles Alt-key list modes and comment shortcuts; the
 * resulting TextChanged reaches IntelliSense, which filters every list by the word at the caret.
 * The handlers share sbLastWords, IsAssistKeyPressed, IsFunctionOpenBracket and the static
 * selected key. Every recolor goes through ApplyForegroundPropertyValue, which detaches
 * IntelliSense from TextChanged while it applies the brush.
 */
using Ralsanix.Common;
using Ralsanix.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    /// <summary>
    /// Each instance owns its own pop-up list and hint, but doubleKey, eventContinue and selected
    /// are static, so every RichTextBoxEx in the process reads and writes the same values.
    /// </summary>
    public class RichTextBoxEx : RichTextBox
    {
        #region Private Fields

        /// <summary>
        /// Set by OnPreviewKeyUp when K is released while Alt is held, so an Alt+K followed by C or
        /// U still counts after K is lifted; any later key-up overwrites it, and OnTextInput clears
        /// it whenever it inserts text.
        /// </summary>
        private static bool doubleKey = false;
        /// <summary>
        /// IntelliSense does nothing while this is false; it is cleared only around the
        /// AddLineNumbers call, so any TextChanged raised during that call returns at once.
        /// </summary>
        private static bool eventContinue = true;
        /// <summary>
        /// Supplies the KEY_* trigger strings, COMMENT_SYMBOL and the parameter labels used by the
        /// hint, all looked up by key at the time of use.
        /// </summary>
        private readonly ResourceManager mResourceManager;
        /// <summary>
        /// Holds the characters typed since an Alt trigger opened a keyed list; the keyed filters
        /// match against it as a prefix, while the AUTO filter uses currentWordAtPointer instead.
        /// </summary>
        private readonly StringBuilder sbLastWords = new StringBuilder();
        /// <summary>
        /// Created per instance and added to the parent Grid in Loaded; it starts Collapsed and is
        /// shown only by FilterAssistBoxItemsSource.
        /// </summary>
        private readonly ListBox AssistListBox = new ListBox();
        private readonly TextBlock FunctionHint = new TextBlock();
        /// <summary>
        /// True while a keyed list is open; OnTextInput then appends typed text to sbLastWords, and
        /// IntelliSense skips its AUTO filtering.
        /// </summary>
        private bool IsAssistKeyPressed;
        /// <summary>
        /// True while the hint is shown for a call; a ")" only closes the hint when this is set,
        /// and a "(" is only examined when it is clear.
        /// </summary>
        private bool IsFunctionOpenBracket;
        /// <summary>
        /// Recomputed from the caret on every IntelliSense pass; it is empty when the caret has
        /// whitespace or "(" on both sides within its run.
        /// </summary>
        private string currentWordAtPointer = string.Empty;
        /// <summary>
        /// CheckForFunctionBlock falls back to this word when the run before the caret holds only
        /// the "(", because the colored word can lie in a run of its own.
        /// </summary>
        private string lastInsertedWord;

        /// <summary>
        /// Built once in Loaded by chaining the eight lists with deferred Concat, so later changes
        /// to those same list objects show up here, but a list assigned to a property afterwards
        /// does not.
        /// </summary>
        private IEnumerable<string> RecognizedWords;

        /// <summary>
        /// The KEY_* string of the list that was last opened; the Backspace path in
        /// OnPreviewKeyDown refilters with it, and it is shared across instances.
        /// </summary>
        public static string selected = string.Empty;
        /// <summary>
        /// Passed in place of typed text to CheckForFunctionBlock and CheckForFunctionOutParam to
        /// tell them the key was Backspace, which has not yet removed its character.
        /// </summary>
        private const string BACK_KEY = "\b";
        /// <summary>
        /// Prefix of each parameter line that FilterFunctionHint writes into the hint.
        /// </summary>
        private const string BULLET_POINT = "• ";
        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Wraps AutoAddWhiteSpaceAfterTriggeredProperty, whose default value is true.
        /// </summary>
        public bool AutoAddWhiteSpaceAfterTriggered
        {
            get { return (bool)GetValue(AutoAddWhiteSpaceAfterTriggeredProperty); }
            set { SetValue(AutoAddWhiteSpaceAfterTriggeredProperty, value); }
        }

        /// <summary>
        /// Each *ContentAssistSource list feeds one filter and one color in GetWordColor;
        /// DtContentAssistSource words are painted LightSeaGreen.
        /// </summary>
        public IList<string> DtContentAssistSource
        {
            get { return (IList<string>)GetValue(DtContentAssistSourceProperty); }
            set { SetValue(DtContentAssistSourceProperty, value); }
        }

        /// <summary>
        /// Each *Triggers list gets one default gesture in Loaded, and only when the list is empty;
        /// here Alt+D.
        /// </summary>
        public IList<KeyGesture> DtContentAssistTriggers
        {
            get { return (IList<KeyGesture>)GetValue(DtContentAssistTriggersProperty); }
            set { SetValue(DtContentAssistTriggersProperty, value); }
        }

        /// <summary>
        /// GetWordColor checks this list with the upper-cased word only and paints a hit black, so
        /// its entries need to be stored in upper case to be found.
        /// </summary>
        public IList<string> OpContentAssistSource
        {
            get { return (IList<string>)GetValue(OpContentAssistSourceProperty); }
            set { SetValue(OpContentAssistSourceProperty, value); }
        }

        public IList<KeyGesture> OpContentAssistTriggers
        {
            get { return (IList<KeyGesture>)GetValue(OpContentAssistTriggersProperty); }
            set { SetValue(OpContentAssistTriggersProperty, value); }
        }

        /// <summary>
        /// Also serves as the set of call names: CheckForFunctionBlock, CheckForFunctionOutParam
        /// and UpdateFunctionHint accept a name only on an exact, case-sensitive match here, then
        /// map it to a FunctionBlock through the SimuVariables entry whose Source equals it.
        /// </summary>
        public IList<string> FvContentAssistSource
        {
            get { return (IList<string>)GetValue(FvContentAssistSourceProperty); }
            set { SetValue(FvContentAssistSourceProperty, value); }
        }

        public IList<KeyGesture> FvContentAssistTriggers
        {
            get { return (IList<KeyGesture>)GetValue(FvContentAssistTriggersProperty); }
            set { SetValue(FvContentAssistTriggersProperty, value); }
        }

        /// <summary>
        /// Cleared and refilled by FillFvOutput with the output parameter names of one function
        /// each time a "." follows a recognized name; matching words are painted DeepSkyBlue.
        /// </summary>
        public IList<string> FvOutputAssistSource
        {
            get { return (IList<string>)GetValue(FvOutputAssistSourceProperty); }
            set { SetValue(FvOutputAssistSourceProperty, value); }
        }

        /// <summary>
        /// Loaded gives this list Key.Decimal with no modifier when it is empty.
        /// </summary>
        public IList<KeyGesture> FvOutputAssistTriggers
        {
            get { return (IList<KeyGesture>)GetValue(FvOutputAssistTriggersProperty); }
            set { SetValue(FvOutputAssistTriggersProperty, value); }
        }

        /// <summary>
        /// Checked first in GetWordColor, so a word present here and in any other list is painted
        /// PaleVioletRed.
        /// </summary>
        public IList<string> UvContentAssistSource
        {
            get { return (IList<string>)GetValue(UvContentAssistSourceProperty); }
            set { SetValue(UvContentAssistSourceProperty, value); }
        }

        public IList<KeyGesture> UvContentAssistTriggers
        {
            get { return (IList<KeyGesture>)GetValue(UvContentAssistTriggersProperty); }
            set { SetValue(UvContentAssistTriggersProperty, value); }
        }

        /// <summary>
        /// Checked last in GetWordColor; a word found only here is painted DarkOrange.
        /// </summary>
        public IList<string> TagContentAssistSource
        {
            get { return (IList<string>)GetValue(TagContentAssistSourceProperty); }
            set { SetValue(TagContentAssistSourceProperty, value); }
        }

        public IList<KeyGesture> TagContentAssistTriggers
        {
            get { return (IList<KeyGesture>)GetValue(TagContentAssistTriggersProperty); }
            set { SetValue(TagContentAssistTriggersProperty, value); }
        }

        /// <summary>
        /// Words found here, and not in the Uv, Fv or FvOutput lists, are painted MediumPurple.
        /// </summary>
        public IList<string> SovContentAssistSource
        {
            get { return (IList<string>)GetValue(SovContentAssistSourceProperty); }
            set { SetValue(SovContentAssistSourceProperty, value); }
        }

        public IList<KeyGesture> SovContentAssistTriggers
        {
            get { return (IList<KeyGesture>)GetValue(SovContentAssistTriggersProperty); }
            set { SetValue(SovContentAssistTriggersProperty, value); }
        }

        /// <summary>
        /// Words found here, and not in any list checked before it, are painted Peru.
        /// </summary>
        public IList<string> SivContentAssistSource
        {
            get { return (IList<string>)GetValue(SivContentAssistSourceProperty); }
            set { SetValue(SivContentAssistSourceProperty, value); }
        }

        public IList<KeyGesture> SivContentAssistTriggers
        {
            get { return (IList<KeyGesture>)GetValue(SivContentAssistTriggersProperty); }
            set { SetValue(SivContentAssistTriggersProperty, value); }
        }
        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// The pop-up list and hint cannot be placed until a parent exists, so their setup waits
        /// for Loaded; everything that needs no parent is wired here.
        /// </summary>
        public RichTextBoxEx()
        {
            Loaded += RichTextBoxEx_Loaded;

            // The base name must match the embedded resource, otherwise the first GetString call
            // throws MissingManifestResourceException.
            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", Assembly.GetExecutingAssembly());
            DisableCommands();

            // Routes Paste through PasteCommandHandler, which pastes plain text only and then
            // renumbers and recolors.
            var pasteCommand = new CommandBinding(ApplicationCommands.Paste);
            pasteCommand.Executed += PasteCommandHandler;
            CommandBindings.Add(pasteCommand);
            // Lets Tab reach OnPreviewKeyDown, which inserts a literal tab or accepts the top list
            // item.
            AcceptsTab = true;
            TextChanged += IntelliSense;
            // Every caret move or selection change re-parses the run around the caret so the hint
            // follows the caret into and out of a call.
            SelectionChanged += (sender, e) =>
            {
                UpdateFunctionHint();
            };
        }
        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Checks the parent, fills empty trigger lists with default Alt gestures, adds the two
        /// overlays to the Grid once, builds RecognizedWords and then recolors the whole document
        /// through ResetIntelliSense.
        /// </summary>
        private void RichTextBoxEx_Loaded(object sender, RoutedEventArgs e)
        {
            // Compares exact types, so a subclass of Grid is rejected as well, and a missing
            // parent throws NullReferenceException here.
            if (Parent.GetType() != typeof(Grid))
            {
                throw new Exception("this control must be put in Grid control");
            }
            if (OpContentAssistTriggers.Count == 0)
            {
                OpContentAssistTriggers.Add(new KeyGesture(Key.P, ModifierKeys.Alt));
            }
            if (DtContentAssistTriggers.Count == 0)
            {
                DtContentAssistTriggers.Add(new KeyGesture(Key.D, ModifierKeys.Alt));
            }
            if (FvContentAssistTriggers.Count == 0)
            {
                FvContentAssistTriggers.Add(new KeyGesture(Key.F, ModifierKeys.Alt));
            }
            if (FvOutputAssistTriggers.Count == 0)
            {
                FvOutputAssistTriggers.Add(new KeyGesture(Key.Decimal));
            }
            if (UvContentAssistTriggers.Count == 0)
            {
                UvContentAssistTriggers.Add(new KeyGesture(Key.U, ModifierKeys.Alt));
            }
            if (SovContentAssistTriggers.Count == 0)
            {
                SovContentAssistTriggers.Add(new KeyGesture(Key.O, ModifierKeys.Alt));
            }
            if (SivContentAssistTriggers.Count == 0)
            {
                SivContentAssistTriggers.Add(new KeyGesture(Key.I, ModifierKeys.Alt));
            }
            if (TagContentAssistTriggers.Count == 0)
            {
                TagContentAssistTriggers.Add(new KeyGesture(Key.T, ModifierKeys.Alt));
            }
            // The Contains check keeps a second Loaded from adding the same element again, since a
            // WPF element can have only one parent.
            if (!(Parent as Grid).Children.Contains(FunctionHint))
            {
                // Left and Top alignment make the Margin set by SetTextBlockLocation act as x and
                // y offsets within the Grid cell.
                FunctionHint.Background = Brushes.LightSkyBlue;
                FunctionHint.MinWidth = 150;
                FunctionHint.MaxHeight = 400;
                FunctionHint.HorizontalAlignment = HorizontalAlignment.Left;
                FunctionHint.VerticalAlignment = VerticalAlignment.Top;
                FunctionHint.Visibility = Visibility.Collapsed;
                FunctionHint.TextWrapping = TextWrapping.Wrap;
                (Parent as Grid).Children.Add(FunctionHint);
            }

            if (!(Parent as Grid).Children.Contains(AssistListBox))
            {
                // MaxHeight 100 matches the 100 that ResetLocation subtracts when lifting the list
                // above the caret for more than four items.
                AssistListBox.MaxHeight = 100;
                AssistListBox.MinWidth = 100;
                AssistListBox.HorizontalAlignment = HorizontalAlignment.Left;
                AssistListBox.VerticalAlignment = VerticalAlignment.Top;
                AssistListBox.Visibility = Visibility.Collapsed;
                // Both double-click and the accept keys in the list's PreviewKeyDown lead to
                // InsertAssistWord.
                AssistListBox.MouseDoubleClick += AssistListBox_MouseDoubleClick;
                AssistListBox.PreviewKeyDown += AssistListBox_PreviewKeyDown;

                (Parent as Grid).Children.Add(AssistListBox);
            }

            // Same order as the AUTO filter's source, though GetWordColor applies its own order of
            // precedence.
            RecognizedWords = FvContentAssistSource.Concat(FvOutputAssistSource).Concat(UvContentAssistSource).Concat(SovContentAssistSource).Concat(SivContentAssistSource)
                .Concat(OpContentAssistSource).Concat(DtContentAssistSource).Concat(TagContentAssistSource);
            // Also moves the caret to the end of the current line and gives the control focus.
            ResetIntelliSense();
        }
        /// <summary>
        /// Runs while the list has focus: Return, Tab or Space insert the selected item and are
        /// marked handled so the list does not act on them; Escape abandons the list and its
        /// prefix.
        /// </summary>
        private void AssistListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab || e.Key == Key.Space)
            {
                InsertAssistWord();
                e.Handled = true;
            }
            else if (e.Key == Key.Back)
            {
                // Shortens the typed prefix and hands focus back to the editor; the list contents
                // are not refiltered here.
                if (sbLastWords.Length >= 1)
                {
                    sbLastWords.Remove(sbLastWords.Length - 1, 1);
                }
                Focus();
            }
            else if (e.Key == Key.Escape)
            {
                AssistListBox.Visibility = Visibility.Collapsed;
                sbLastWords.Clear();
                IsAssistKeyPressed = false;
            }
        }

        /// <summary>
        /// Inserts whichever item is selected when the list is double-clicked.
        /// </summary>
        private void AssistListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            InsertAssistWord();
        }

        /// <summary>
        /// A click in the editor abandons any open list and its prefix before normal caret
        /// handling.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            if (AssistListBox.Visibility == Visibility.Visible)
            {
                AssistListBox.Visibility = Visibility.Collapsed;
                IsAssistKeyPressed = false;
                sbLastWords.Clear();
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Replaces the whole word at the caret with the selected item, keeps any characters that
        /// followed the caret, colors the item on the current line, then always hides the list and
        /// leaves assist mode; returns true only when an item was inserted.
        /// </summary>
        private bool InsertAssistWord()
        {
            bool retVal = false;
            if (AssistListBox.SelectedIndex != -1)
            {
                // Holds the characters from the caret forward to the next whitespace or "(" within
                // the run, so they can be appended after the inserted item.
                var leftWord = new TextRange(CaretPosition, CaretPosition.GetPositionAtOffset(GetWordCharactersAfter(CaretPosition).Length)).Text;
                // Clears the word on both sides of the caret, so the item replaces the partly
                // typed word instead of being added to it.
                GetWordRangeAtPointer().Text = string.Empty;
                if (AssistListBox.SelectedItem != null)
                {
                    string newValue = AssistListBox.SelectedItem.ToString();
                    lastInsertedWord = newValue;
                    InsertText(newValue);
                    if (!string.IsNullOrEmpty(leftWord))
                    {
                        GetWordRangeAtPointer().Text = newValue + leftWord;
                    }
                    retVal = true;
                    // Limits the recolor to the caret's visual line; FindAndColorize matches the
                    // item case-insensitively on word boundaries.
                    FindAndColorize(newValue.Trim(), CaretPosition.GetLineStartPosition(0), GetEndOfCurrentLine());
                }
            }
            AssistListBox.Visibility = Visibility.Collapsed;
            sbLastWords.Clear();
            IsAssistKeyPressed = false;

            // Puts the caret at the end of the word now at the caret, so typing continues after
            // the inserted item.
            if (AssistListBox.SelectedItem != null)
            {
                CaretPosition = GetWordRangeAtPointer().End;
                CaretPosition = GetWordRangeAtPointer().End;
            }
            return retVal;
        }

        /// <summary>
        /// With Alt held, WPF reports the key in SystemKey, so e.Key would be Key.System rather
        /// than Key.K.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            doubleKey = ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt) && e.SystemKey == Key.K;
        }

        /// <summary>
        /// A read-only box swallows every key except Up, Down and F9; otherwise the list is
        /// repositioned first, Backspace updates the hint, output list or prefix, and Return, Tab,
        /// Up and Down act on the list.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (IsReadOnly && e.Key != Key.Up && e.Key != Key.Down && e.Key != Key.F9)
            {
                e.Handled = true;
                return;
            }
            SetResetListLocation();
            if (e.Key == Key.Back)
            {
                // A "/" in the word at the caret means the deletion may change a comment, so the
                // line is repainted black and recolored.
                if (currentWordAtPointer.Contains("/"))
                {
                    ResetTextColor(null, null, true);
                    ColorCurrentLine();
                }
                // CheckForFunctionOutParam runs only when CheckForFunctionBlock returns false; if
                // either one handles the Backspace, the method returns before
                // base.OnPreviewKeyDown.
                if (!CheckForFunctionBlock(BACK_KEY) && !CheckForFunctionOutParam(BACK_KEY))
                {
                    if (sbLastWords.Length > 0)
                    {
                        sbLastWords.Remove(sbLastWords.Length - 1, 1);
                        // This is a preview event, so the document still holds the character being
                        // deleted while the shortened prefix is refiltered.
                        FilterAssistBoxItemsSource(selected);
                    }
                    else
                    {
                        IsAssistKeyPressed = false;
                        sbLastWords.Clear();
                        AssistListBox.Visibility = Visibility.Collapsed;
                    }
                }
                else
                    return;
            }
            // Tab with the list hidden inserts a literal tab and is handled; Return or Tab with
            // the list visible accepts the top item; Return with the list hidden falls through to
            // base, which starts a new paragraph.
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                if (AssistListBox.Visibility == Visibility.Collapsed && e.Key == Key.Tab)
                {
                    InsertText("\t");
                    e.Handled = true;
                    if (AssistListBox.Visibility == Visibility.Visible)
                    {
                        AssistListBox.Visibility = Visibility.Collapsed;
                    }
                    ColorCurrentLine();
                }
                else
                {
                    ColorCurrentLine();
                    if (AssistListBox.Visibility == Visibility.Visible)
                    {
                        // Forces the top item, so Return or Tab from the editor always inserts the
                        // first match rather than one highlighted earlier.
                        AssistListBox.SelectedIndex = 0;
                        if (InsertAssistWord())
                        {
                            e.Handled = true;
                        }
                    }
                }
            }
            // Moving focus to the list lets Up and Down then move its selection, with its own
            // PreviewKeyDown handling the accept keys.
            if (AssistListBox.Visibility == Visibility.Visible)
            {
                if (e.Key == Key.Down || e.Key == Key.Up)
                {
                    AssistListBox.Focus();
                }
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// While SimuGeneralMethods.IsSimulationStart is true, typed text is dropped entirely,
        /// since base is not called; any exception in the body is swallowed.
        /// </summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            try
            {
                if (!SimuGeneralMethods.IsSimulationStart)
                {
                    // The Escape control character closes the list and recolors the line without
                    // being inserted.
                    if (e.Text.Equals("\u001b"))
                    {
                        AssistListBox.Visibility = Visibility.Collapsed;
                        IsAssistKeyPressed = false;
                        ColorCurrentLine();
                        return;
                    }
                    bool skipInsertion = false;
                    if ((Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt)
                    {
                        // doubleKey lets the user release K before pressing C or U; with K down or
                        // remembered and neither C nor U, the typed text is not inserted but the
                        // checks below still see it.
                        if (Keyboard.IsKeyDown(Key.K) || doubleKey)
                        {
                            if (Keyboard.IsKeyDown(Key.C))
                            {
                                CommentLineOrSelection();
                                return;
                            }
                            else if (Keyboard.IsKeyDown(Key.U))
                            {
                                UnCommentLineOrSelection();
                                return;
                            }
                            skipInsertion = true;
                        }
                    }
                    if (!skipInsertion)
                    {
                        doubleKey = false;
                        if (string.IsNullOrEmpty(Selection.Text))
                        {
                            // Inserts the text itself at the caret and moves the caret past it;
                            // base.OnTextInput is not called on this path, so the text is not
                            // inserted twice, and the checks below run with the new character
                            // already in the document.
                            var rng = new TextRange(CaretPosition, CaretPosition)
                            {
                                Text = e.TextComposition.Text
                            };

                            CaretPosition = rng.End.GetInsertionPosition(LogicalDirection.Forward);
                        }
                        else
                        {
                            // With a selection, base replaces the selection and the method
                            // returns, so no hint or list logic runs for that keystroke.
                            base.OnTextInput(e);
                            return;
                        }
                    }
                    // A "(" or ")" that CheckForFunctionBlock handles ends processing here; text
                    // it leaves unhandled continues to the assist logic.
                    if (!CheckForFunctionBlock(e.Text))
                    {
                        if (IsAssistKeyPressed == false)
                        {
                            // Returns only when the output list opened and the text equals
                            // KEY_FOUT; otherwise execution falls through to the Alt checks and
                            // the reset below.
                            if (CheckForFunctionOutParam(e.Text) && e.Text.Equals(mResourceManager.GetString("KEY_FOUT"), StringComparison.OrdinalIgnoreCase))
                            {
                                return;
                            }
                            // SystemText is filled for characters typed with Alt; each of the
                            // seven blocks matches one KEY_* resource case-insensitively, rechecks
                            // Alt, records the key in selected and opens that list unfiltered with
                            // an empty prefix.
                            if (e.SystemText.Equals(mResourceManager.GetString("KEY_FV"), StringComparison.OrdinalIgnoreCase))
                            {
                                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                                {
                                    selected = mResourceManager.GetString("KEY_FV");
                                    IsAssistKeyPressed = true;
                                    FilterAssistBoxItemsSource(selected);
                                    SetResetListLocation();
                                    return;
                                }
                            }
                            if (e.SystemText.Equals(mResourceManager.GetString("KEY_UV"), StringComparison.OrdinalIgnoreCase))
                            {
                                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                                {
                                    selected = mResourceManager.GetString("KEY_UV");
                                    IsAssistKeyPressed = true;
                                    FilterAssistBoxItemsSource(selected);
                                    SetResetListLocation();
                                    return;
                                }
                            }
                            if (e.SystemText.Equals(mResourceManager.GetString("KEY_SOV"), StringComparison.OrdinalIgnoreCase))
                            {
                                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                                {
                                    selected = mResourceManager.GetString("KEY_SOV");
                                    IsAssistKeyPressed = true;
                                    FilterAssistBoxItemsSource(selected);
                                    SetResetListLocation();
                                    return;
                                }
                            }
                            if (e.SystemText.Equals(mResourceManager.GetString("KEY_SIV"), StringComparison.OrdinalIgnoreCase))
                            {
                                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                                {
                                    selected = mResourceManager.GetString("KEY_SIV");
                                    IsAssistKeyPressed = true;
                                    FilterAssistBoxItemsSource(selected);
                                    SetResetListLocation();
                                    return;
                                }
                            }
                            if (e.SystemText.Equals(mResourceManager.GetString("KEY_OP"), StringComparison.OrdinalIgnoreCase))
                            {
                                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                                {
                                    selected = mResourceManager.GetString("KEY_OP");
                                    IsAssistKeyPressed = true;
                                    FilterAssistBoxItemsSource(selected);
                                    SetResetListLocation();
                                    return;
                                }
                            }
                            if (e.SystemText.Equals(mResourceManager.GetString("KEY_DT"), StringComparison.OrdinalIgnoreCase))
                            {
                                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                                {
                                    selected = mResourceManager.GetString("KEY_DT");
                                    IsAssistKeyPressed = true;
                                    FilterAssistBoxItemsSource(selected);
                                    SetResetListLocation();
                                    return;
                                }
                            }
                            if (e.SystemText.Equals(mResourceManager.GetString("KEY_TAGS"), StringComparison.OrdinalIgnoreCase))
                            {
                                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                                {
                                    selected = mResourceManager.GetString("KEY_TAGS");
                                    IsAssistKeyPressed = true;
                                    FilterAssistBoxItemsSource(selected);
                                    SetResetListLocation();
                                    return;
                                }
                            }
                            // Any other input outside assist mode drops the prefix, leaving the
                            // AUTO filtering in IntelliSense to drive the list.
                            sbLastWords.Clear();
                            IsAssistKeyPressed = false;
                        }

                        // Each typed character extends the prefix: after a trigger, typing "b"
                        // then "l" filters the chosen list by "BL" in upper case, so it keeps
                        // items such as "Blk1".
                        if (IsAssistKeyPressed == true)
                        {
                            sbLastWords.Append(e.Text);
                            FilterAssistBoxItemsSource(selected);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// If the clipboard holds an image the paste is ignored; otherwise the clipboard is
        /// rewritten as plain text before pasting, so formatted content arrives without its
        /// formatting.
        /// </summary>
        private void PasteCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            if (!Clipboard.ContainsImage())
            {
                Clipboard.SetText(Clipboard.GetText());
                this.Paste();
                // After pasting, line numbers are added and ResetIntelliSense recolors the whole
                // document and moves the caret to the end of the current line.
                SimuCommonFunctions.AddLineNumbers(this);
                ResetIntelliSense();
            }
        }

        /// <summary>
        /// Handles TextChanged: it is gated by eventContinue, the simulation and tab flags and
        /// SimuCommonFunctions.isColored, then detects pastes, recolors the edited line, paints
        /// comments green and refreshes the AUTO list from the word at the caret.
        /// </summary>
        private void IntelliSense(object sender, TextChangedEventArgs args)
        {
            if (eventContinue)
            {
                // Runs when either the simulation has not started or no tab switch is in progress.
                if (SimuGeneralMethods.IsSimulationStart == false || SimuGeneralMethods.switchTab == false)
                {
                    if (!SimuCommonFunctions.isColored)
                    {
                        // Counted as a paste when there are two changes, or one change that
                        // removed at least 4 symbols; typing a letter gives one change with
                        // RemovedLength 0, while replacing a 5-character selection gives
                        // RemovedLength 5.
                        var isPaste = args != null && args.Changes != null &&
                            (args.Changes.Count == 2 || (args.Changes.Count == 1 && args.Changes.ElementAt(0).RemovedLength >= 4));
                        if (isPaste)
                        {
                            eventContinue = false;
                            SimuCommonFunctions.AddLineNumbers(sender as RichTextBox);
                        }
                        // Restored whether or not the paste path ran, so later edits are processed
                        // again.
                        eventContinue = true;
                        currentWordAtPointer = GetWordAtPointer(CaretPosition);
                        if (SimuGeneralMethods.switchTab == false && !IsAssistKeyPressed)
                        {
                            if (currentWordAtPointer.Length >= 1)
                            {
                                TextPointer Start = CaretPosition.GetLineStartPosition(0);
                                TextPointer End = GetEndOfCurrentLine();
                                TextRange currentLine = new TextRange(Start, End);
                                // Escape characters that reached the document are stripped from
                                // the line; assigning Text changes the document again.
                                if (currentLine.Text.Contains('\u001b'))
                                {
                                    currentLine.Text = currentLine.Text.Replace("\u001b", "");
                                }
                                if (args != null && args.Changes != null)
                                {
                                    // The line is repainted black and recolored only when it has
                                    // no "//", and either no changes are reported or a single
                                    // change removed text, as a Backspace does with RemovedLength
                                    // 1.
                                    if (args.Changes.Count == 0 || !currentLine.Text.Contains("//"))
                                    {
                                        if (args.Changes.Count == 0 || (args.Changes.Count == 1 && args.Changes.ElementAt(0).RemovedLength != 0))
                                        {
                                            ResetTextColor(null, null, true);
                                            ColorCurrentLine();
                                        }
                                    }
                                }
                                // On a line with "//", green is applied from one character past
                                // the index of the first "//" to the end of the line.
                                if (args != null && args.Changes != null && args.Changes.Count != 0 && currentLine.Text.Contains("//"))
                                {
                                    var cRange = new TextRange(Start.GetPositionAtOffset(currentLine.Text.IndexOf("//") + 1), End);
                                    ApplyForegroundPropertyValue(cRange, Brushes.Green);
                                }
                                // The AUTO list is skipped after a paste and when the run text
                                // before the caret contains "//", so comment text does not raise
                                // suggestions.
                                if (!isPaste && !CaretPosition.GetTextInRun(LogicalDirection.Backward).Contains("//"))
                                {
                                    FilterAssistBoxItemsSource("AUTO");
                                }
                                SetResetListLocation();
                                return;
                            }
                            else
                            {
                                // An empty word at the caret hides the list; the assist state is
                                // left as it is.
                                AssistListBox.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Focuses the editor and inserts the text into the run at the caret; for a tab, the caret
        /// is first replaced by a pointer at the same place with Forward direction.
        /// </summary>
        public void InsertText(string text)
        {
            Focus();
            if (text.Equals("\t"))
            {
                CaretPosition = CaretPosition.GetPositionAtOffset(0, LogicalDirection.Forward);
            }
            CaretPosition.InsertTextInRun(text);
        }

        /// <summary>
        /// Picks the source by key: each KEY_* key filters its own list by sbLastWords, and "AUTO"
        /// filters all eight lists by currentWordAtPointer, each with an upper-cased StartsWith; it
        /// then shows, hides and colors according to the result.
        /// </summary>
        private void FilterAssistBoxItemsSource(string key)
        {
            IEnumerable<string> filteredItems = null;
            // Used only by the AUTO branch, with the same list order as RecognizedWords.
            IEnumerable<string> items = FvContentAssistSource.Concat(FvOutputAssistSource).Concat(UvContentAssistSource).Concat(SovContentAssistSource).Concat(SivContentAssistSource)
               .Concat(OpContentAssistSource).Concat(DtContentAssistSource).Concat(TagContentAssistSource);

            if (key.Equals(mResourceManager.GetString("KEY_FV"), StringComparison.OrdinalIgnoreCase))
            {
                // The Where queries are deferred, so each Count() and ElementAt below re-runs the
                // query against the prefix held at that moment.
                filteredItems = FvContentAssistSource.Where(s => s.ToUpper().StartsWith(sbLastWords.ToString().ToUpper()));
            }
            else if (key.Equals(mResourceManager.GetString("KEY_FOUT"), StringComparison.OrdinalIgnoreCase))
            {
                filteredItems = FvOutputAssistSource.Where(s => s.ToUpper().StartsWith(sbLastWords.ToString().ToUpper()));
            }
            else if (key.Equals(mResourceManager.GetString("KEY_UV"), StringComparison.OrdinalIgnoreCase))
            {
                filteredItems = UvContentAssistSource.Where(s => s.ToUpper().StartsWith(sbLastWords.ToString().ToUpper()));
            }
            else if (key.Equals(mResourceManager.GetString("KEY_SOV"), StringComparison.OrdinalIgnoreCase))
            {
                filteredItems = SovContentAssistSource.Where(s => s.ToUpper().StartsWith(sbLastWords.ToString().ToUpper()));
            }
            else if (key.Equals(mResourceManager.GetString("KEY_SIV"), StringComparison.OrdinalIgnoreCase))
            {
                filteredItems = SivContentAssistSource.Where(s => s.ToUpper().StartsWith(sbLastWords.ToString().ToUpper()));
            }
            else if (key.Equals(mResourceManager.GetString("KEY_OP"), StringComparison.OrdinalIgnoreCase))
            {
                filteredItems = OpContentAssistSource.Where(s => s.ToUpper().StartsWith(sbLastWords.ToString().ToUpper()));
            }
            else if (key.Equals(mResourceManager.GetString("KEY_DT"), StringComparison.OrdinalIgnoreCase))
            {
                filteredItems = DtContentAssistSource.Where(s => s.ToUpper().StartsWith(sbLastWords.ToString().ToUpper()));
            }
            else if (key.Equals(mResourceManager.GetString("KEY_TAGS"), StringComparison.OrdinalIgnoreCase))
            {
                filteredItems = TagContentAssistSource.Where(s => s.ToUpper().StartsWith(sbLastWords.ToString().ToUpper()));
            }
            else if (key.Equals("AUTO", StringComparison.OrdinalIgnoreCase))
            {
                filteredItems = items.Where(s => s.ToUpper().StartsWith(currentWordAtPointer.ToUpper()));
            }
            // Preselecting index 0 is what Return or Tab in OnPreviewKeyDown and the list's own
            // accept keys act on.
            AssistListBox.ItemsSource = filteredItems;
            AssistListBox.SelectedIndex = 0;
            // Hides the list when nothing matches, or when the single match equals the upper-cased
            // word: the word "blk1" with the sole match "BLK1" hides the list and colors the word,
            // whereas the match "Blk1" keeps it shown.
            if (filteredItems.Count() == 0 || (filteredItems.Count() == 1 && currentWordAtPointer.ToUpper().Equals(filteredItems.ElementAt(0))))
            {
                if (filteredItems.Count() > 0)
                {
                    ColorizeWords(null, null, false, true);
                }
                AssistListBox.Visibility = Visibility.Collapsed;
                // With an empty prefix assist mode ends; with a non-empty prefix it stays on while
                // the list is hidden, so further typing keeps filtering.
                if (sbLastWords.Length == 0)
                {
                    IsAssistKeyPressed = false;
                    return;
                }
            }
            else
            {
                // A top item equal to the word, case-sensitively, colors the word at once;
                // otherwise the partial word is painted black while the list is shown.
                if (AssistListBox.SelectedItem.ToString().Equals(currentWordAtPointer))
                {
                    ColorizeWords(null, null, false, true);
                }
                else
                {
                    ApplyForegroundPropertyValue(GetWordRangeAtPointer(), Brushes.Black);
                }
                AssistListBox.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Finds the function by exact name in SimuFunctions and writes one line per parameter as
        /// "• name - type"; every line after the first in each group gets a leading tab, so inputs
        /// A and B give "• A - T1\n\t• B - T2\n" after the initial tab.
        /// </summary>
        private void FilterFunctionHint(string fnName)
        {
            var item = SimuGeneralMethods.SimuFunctions.Find(f => f.Name.Equals(fnName));
            string inputParams = string.Empty;
            foreach (var param in item.InputParam)
            {
                if (!string.IsNullOrEmpty(inputParams))
                {
                    inputParams += '\t';
                }
                inputParams += BULLET_POINT + param.Name + " - " + param.Type.ToString() + '\n';
            }
            string outputParams = string.Empty;
            foreach (var param in item.OutputParam)
            {
                if (!string.IsNullOrEmpty(outputParams))
                {
                    outputParams += '\t';
                }
                outputParams += BULLET_POINT + param.Name + " - " + param.Type.ToString() + '\n';
            }
            // Layout is a blank line, the PARAM_INPUT label, a tab and the input lines, then the
            // PARAM_OUTPUT label, a tab and the output lines.
            FunctionHint.Text = $"\n  {mResourceManager.GetString("PARAM_INPUT")}\n\t{inputParams}\n  {mResourceManager.GetString("PARAM_OUTPUT")}\n\t{outputParams}";
        }

        /// <summary>
        /// Places the hint at the same caret-based point that SetResetListLocation uses for the
        /// list.
        /// </summary>
        private void SetResetTextBlockLocation()
        {
            double left = 0;
            double top = 0;
            ResetLocation(ref left, ref top);
            SetTextBlockLocation(left, top);
        }

        /// <summary>
        /// Called on key-down and after each filter so the list follows the caret.
        /// </summary>
        private void SetResetListLocation()
        {
            double left = 0;
            double top = 0;
            ResetLocation(ref left, ref top);
            SetListBoxLocation(left, top);
        }

        /// <summary>
        /// Derives the overlay's top-left from the caret's character rectangle plus the control's
        /// padding: with X = 40, Y = 60 and no padding, left is 45 and top 80, and with X = 2, Y =
        /// 10 both are clamped to 5 and 20.
        /// </summary>
        private void ResetLocation(ref double left, ref double top)
        {
            var rect = CaretPosition.GetCharacterRect(LogicalDirection.Forward);
            left = rect.X >= 5 ? rect.X + 5 : 5;
            top = rect.Y >= 20 ? rect.Y + 20 : 20;
            left += Padding.Left;
            top += Padding.Top;

            // When the hit test finds nothing of the list at the caret point, the list moves 5
            // more to the right and, if top is at least 100, is lifted 25 per item for up to four
            // items or 100 for more; with top 180 and 3 items it becomes 105.
            if (VisualTreeHelper.HitTest(AssistListBox, rect.Location) == null)
            {
                left += 5;
                // Uses the count of whatever items the list holds at the time of the call, which
                // on key-down is still the previous filter's result.
                top = top >= 100 ? top - (AssistListBox.Items.Count <= 4 ? (AssistListBox.Items.Count * 25) : 100) : top;
            }
        }

        private void SetListBoxLocation(double left, double top)
        {
            // SetCurrentValue changes the margin without removing any binding or local value set
            // on it.
            AssistListBox.SetCurrentValue(MarginProperty, new Thickness(left, top, 0, 0));
        }

        private void SetTextBlockLocation(double left, double top)
        {
            FunctionHint.SetCurrentValue(MarginProperty, new Thickness(left, top, 0, 0));
        }

        /// <summary>
        /// Shows the hint when "(" follows, or a Backspace keeps the caret inside, a recognized
        /// call, and hides it on ")" or when a Backspace leaves no recognized call; returns true
        /// whenever it showed or hid the hint.
        /// </summary>
        private bool CheckForFunctionBlock(string text)
        {
            if ((text.Equals("(") && IsFunctionOpenBracket == false) ||
                (text.Equals(BACK_KEY)))
            {
                // GetTextInRun sees only the current text run, and spaces are removed, so "Blk1 ("
                // is read as "Blk1(".
                string backText = CaretPosition.GetTextInRun(LogicalDirection.Backward).Replace(" ", "").Trim();
                string forwardText = CaretPosition.GetTextInRun(LogicalDirection.Forward).Replace(" ", "").Trim();

                string fnName = string.Empty;

                // The character about to be deleted is dropped first: with run text "Blk1(a",
                // Backspace leaves "Blk1(", which has one "(" and no ")", so the name is "Blk1"
                // provided no ")" follows the caret.
                if (text.Equals(BACK_KEY) && !string.IsNullOrEmpty(backText))
                {
                    backText = backText.Substring(0, backText.Length - 1);
                    // If only "(" is left, the word is taken from lastInsertedWord, since the run
                    // holds nothing else.
                    if (backText.Trim().Equals("("))
                    {
                        backText = lastInsertedWord + '(';
                    }
                    
                    // A split into exactly two parts means exactly one "(" before the caret, and a
                    // forward split of length 1 means no ")" after it.
                    if (backText.Split('(').Length == 2 && !backText.Contains(')') && forwardText.Split(')').Length == 1)
                    {
                        fnName = backText.Split('(')[0];
                    }
                }
                else if (forwardText.Split(')').Length == 1 && !string.IsNullOrEmpty(backText))
                {
                    fnName = backText.Substring(0, backText.Length - 1);
                    if(string.IsNullOrEmpty(fnName))
                    {
                        fnName = lastInsertedWord;
                    }
                }

                // Only an exact, case-sensitive entry in FvContentAssistSource counts as a call
                // name; it is then mapped to the FunctionBlock of the SimuVariables entry whose
                // Source equals it.
                if (FvContentAssistSource.Any(f => f.Equals(fnName)))
                {
                    fnName = SimuGeneralMethods.SimuVariables.Find(f => f.Source.Equals(fnName)).FunctionBlock;

                    SetResetTextBlockLocation();
                    FilterFunctionHint(fnName);

                    FunctionHint.Visibility = Visibility.Visible;
                    IsFunctionOpenBracket = true;
                    return true;
                }
                else
                {
                    // An unrecognized name closes an open hint and reports the key as handled;
                    // with no hint open it returns false.
                    if (IsFunctionOpenBracket == true)
                    {
                        FunctionHint.Visibility = Visibility.Collapsed;
                        IsFunctionOpenBracket = false;
                        return true;
                    }
                }
            }
            else if (text.Equals(")") && IsFunctionOpenBracket == true)
            {
                FunctionHint.Visibility = Visibility.Collapsed;
                IsFunctionOpenBracket = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// On "." after a recognized name, or a Backspace that brings the caret back next to such a
        /// ".", opens the output-parameter list for that call and returns true.
        /// </summary>
        private bool CheckForFunctionOutParam(string text)
        {
            if (text.Equals("." ) || text.Equals(BACK_KEY) )
            {
                // Takes the last space-separated piece of the run text before the caret.
                string backText = CaretPosition.GetTextInRun(LogicalDirection.Backward).Split(' ').ElementAt(CaretPosition.GetTextInRun(LogicalDirection.Backward).Split(' ').Length - 1);
                string fnName = string.Empty;
                // && binds tighter than ||, so this reads as a non-empty piece on "." or a piece
                // of at least 2 characters on Backspace.
                if (backText.Length > 0 && !text.Equals(BACK_KEY) || (backText.Length > 1 && text.Equals(BACK_KEY)))
                {
                    // On Backspace the name counts only when the character before the one being
                    // deleted is "."; for "Blk1.Q" that is index 4, giving "Blk1".
                    if (text.Equals(BACK_KEY) && !backText.Substring(backText.Length - 2, 1).Equals("."))
                    {
                        fnName = string.Empty;
                    }
                    else
                    {
                        // On "." the dot is already in the document, so "Blk1." gives "Blk1"; on
                        // Backspace two characters are dropped.
                        fnName = backText.Substring(0, backText.Length - (text.Equals(BACK_KEY) ? 2 : 1));
                    }
                }
                else if (text.Equals(BACK_KEY) && CaretPosition.GetTextInRun(LogicalDirection.Backward).Split(' ').Length > 1)
                {
                    var leftText = CaretPosition.GetTextInRun(LogicalDirection.Backward).Split(' ').ElementAt(CaretPosition.GetTextInRun(LogicalDirection.Backward).Split(' ').Length - 2);
                    if (!string.IsNullOrEmpty(leftText) && leftText.Substring(leftText.Length - 1, 1).Equals("."))
                    {
                        fnName = leftText.Substring(0, leftText.Length - 1);
                    }
                    else
                    {
                        fnName = string.Empty;
                    }
                }
                // On a match, assist mode switches to the output list under KEY_FOUT, with the
                // list refilled before it is filtered.
                if (FvContentAssistSource.Any(f => f.Equals(fnName)))
                {
                    fnName = SimuGeneralMethods.SimuVariables.Find(f => f.Source.Equals(fnName)).FunctionBlock;

                    selected = mResourceManager.GetString("KEY_FOUT");
                    IsAssistKeyPressed = true;
                    FillFvOutput(fnName);
                    FilterAssistBoxItemsSource(selected);
                    SetResetListLocation();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces the contents of FvOutputAssistSource with the output parameter names of the
        /// named function; First throws InvalidOperationException when no function has that name.
        /// </summary>
        private void FillFvOutput(string fnName)
        {
            FvOutputAssistSource.Clear();
            var item = SimuGeneralMethods.SimuFunctions.First(f => f.Name.Equals(fnName));
            foreach (var param in item.OutputParam)
            {
                FvOutputAssistSource.Add(param.Name);
            }
        }

        /// <summary>
        /// Runs on every selection change, reading the run around the caret the way
        /// CheckForFunctionBlock reads it on Backspace, but without dropping a character; the caret
        /// inside "Blk1(a" shows the hint, and one after "Blk1(a)" hides it.
        /// </summary>
        private void UpdateFunctionHint()
        {
            string backText = CaretPosition.GetTextInRun(LogicalDirection.Backward).Replace(" ", "").Trim();
            string forwardText = CaretPosition.GetTextInRun(LogicalDirection.Forward).Replace(" ", "").Trim();

            if (backText.Split('(').Length == 2 && !backText.Contains(')') && forwardText.Split(')').Length == 1)
            {
                string fnName = backText.Split('(')[0];

                if (FvContentAssistSource.Any(f => f.Equals(fnName)))
                {
                    fnName = SimuGeneralMethods.SimuVariables.Find(f => f.Source.Equals(fnName)).FunctionBlock;

                    SetResetTextBlockLocation();
                    FilterFunctionHint(fnName);

                    FunctionHint.Visibility = Visibility.Visible;
                    IsFunctionOpenBracket = true;
                    return;
                }
            }
            FunctionHint.Visibility = Visibility.Collapsed;
            IsFunctionOpenBracket = false;
        }

        /// <summary>
        /// Prefixes COMMENT_SYMBOL to each non-blank line of the selection, or to the current line,
        /// that does not already start with it, then paints the result green.
        /// </summary>
        private void CommentLineOrSelection()
        {
            if (!Selection.IsEmpty)
            {
                // A selection of 3 lines splits into 3 entries that are rejoined below with
                // Environment.NewLine.
                var lines = Selection.Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                for (var i = 0; i < lines.Length; i++)
                {
                    // StartsWith is checked on the raw line, so a line with leading spaces before
                    // an existing symbol receives another one.
                    if (!string.IsNullOrWhiteSpace(lines[i]) && !lines[i].StartsWith(mResourceManager.GetString("COMMENT_SYMBOL")))
                    {
                        lines[i] = mResourceManager.GetString("COMMENT_SYMBOL") + lines[i];
                    }
                }

                // Split always returns at least one entry, so Aggregate has an element to start
                // from.
                var updatedLine = lines.Aggregate((s1, s2) => s1 + Environment.NewLine + s2);
                Selection.Text = updatedLine;
                ApplyForegroundPropertyValue(Selection, Brushes.Green);
            }
            else
            {
                var rng = new TextRange(CaretPosition.GetLineStartPosition(0), GetEndOfCurrentLine());
                if (!string.IsNullOrWhiteSpace(rng.Text) && !rng.Text.StartsWith(mResourceManager.GetString("COMMENT_SYMBOL")))
                {
                    rng.Text = mResourceManager.GetString("COMMENT_SYMBOL") + rng.Text;
                    ApplyForegroundPropertyValue(rng, Brushes.Green);
                }
            }
        }

        /// <summary>
        /// Strips every leading '/' from lines starting with COMMENT_SYMBOL, so "///a/b" becomes
        /// "a/b", then recolors the affected text.
        /// </summary>
        private void UnCommentLineOrSelection()
        {
            if (!Selection.IsEmpty)
            {
                var lines = Selection.Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                for (var i = 0; i < lines.Length; i++)
                {
                    if (!string.IsNullOrWhiteSpace(lines[i]) && lines[i].StartsWith(mResourceManager.GetString("COMMENT_SYMBOL")))
                    {
                        lines[i] = lines[i].TrimStart('/');
                    }
                }

                var updatedLine = lines.Aggregate((s1, s2) => s1 + Environment.NewLine + s2);
                Selection.Text = updatedLine;
                // The selection is painted black word by word first, so words left in no list stay
                // black once ColorizeWords applies the list colors.
                ResetTextColor(Selection.Start, Selection.End);
                ColorizeWords(Selection.Start, Selection.End, true);
            }
            else
            {
                // With no selection only the caret's line is examined, and a blank line is left
                // untouched.
                var rng = new TextRange(CaretPosition.GetLineStartPosition(0), GetEndOfCurrentLine());
                if (!string.IsNullOrWhiteSpace(rng.Text))
                {
                    if (rng.Text.StartsWith(mResourceManager.GetString("COMMENT_SYMBOL")))
                    {
                        rng.Text = rng.Text.TrimStart('/');
                        ResetTextColor(null, null, true);
                        ColorCurrentLine();
                    }
                }
            }
        }

        /// <summary>
        /// Binds Ctrl+B, Ctrl+I, Ctrl+U, Ctrl+E, Ctrl+R and the Ctrl gestures on Oem6 and Oem4 to
        /// NotACommand, so RichTextBox's built-in formatting shortcuts on these keys have no
        /// effect.
        /// </summary>
        private void DisableCommands()
        {
            var cutBinding = new KeyBinding(ApplicationCommands.NotACommand, Key.B, ModifierKeys.Control);
            var copyBinding = new KeyBinding(ApplicationCommands.NotACommand, Key.I, ModifierKeys.Control);
            var underlineBinding = new KeyBinding(ApplicationCommands.NotACommand, Key.U, ModifierKeys.Control);
            var centerBinding = new KeyBinding(ApplicationCommands.NotACommand, Key.E, ModifierKeys.Control);
            var rightBinding = new KeyBinding(ApplicationCommands.NotACommand, Key.R, ModifierKeys.Control);
            var closingBradBinding = new KeyBinding(ApplicationCommands.NotACommand, Key.Oem6, ModifierKeys.Control);
            var openBradBinding = new KeyBinding(ApplicationCommands.NotACommand, Key.Oem4, ModifierKeys.Control);


            InputBindings.AddRange(new List<KeyBinding> {
                cutBinding, copyBinding, underlineBinding, centerBinding, rightBinding, closingBradBinding, openBradBinding
            });
        }

        /// <summary>
        /// Joins the characters before and after the pointer within its run, stopping at whitespace
        /// or "("; with run text "x := Blk1(" and the caret after "Bl", the result is "Blk1".
        /// </summary>
        private string GetWordAtPointer(TextPointer textPointer)
        {
            return string.Join(string.Empty, GetWordCharactersBefore(textPointer), GetWordCharactersAfter(textPointer));
        }

        /// <summary>
        /// The range spans the same characters GetWordAtPointer returns; both ends come from the
        /// caret's own run, so the offsets count characters only.
        /// </summary>
        private TextRange GetWordRangeAtPointer()
        {
            var Start = CaretPosition;
            var stEnd = CaretPosition;

            var stPointer = Start.GetPositionAtOffset(-GetWordCharactersBefore(CaretPosition).Length);
            stEnd = stEnd.GetPositionAtOffset(GetWordCharactersAfter(CaretPosition).Length);
            return new TextRange(stPointer, stEnd);
        }

        /// <summary>
        /// Reverses the run text so TakeWhile can scan backwards from the pointer, then restores
        /// the original order.
        /// </summary>
        private string GetWordCharactersBefore(TextPointer textPointer)
        {
            var charactersInRun = textPointer.GetTextInRun(LogicalDirection.Backward);
            var reverseCharactersInRun = charactersInRun.Reverse();
            var indexOfFirstNonWordChar = reverseCharactersInRun.TakeWhile(c => !char.IsWhiteSpace(c) && !c.Equals('(')).ToArray().Reverse();
            return new string(indexOfFirstNonWordChar.ToArray());
        }

        private string GetWordCharactersAfter(TextPointer textPointer)
        {
            var charactersInRun = textPointer.GetTextInRun(LogicalDirection.Forward);
            var indexOfFirstNonWordChar = charactersInRun.TakeWhile(c => !char.IsWhiteSpace(c) && !c.Equals('('));
            return new string(indexOfFirstNonWordChar.ToArray());
        }

        /// <summary>
        /// Detaches IntelliSense while applying the brush so the formatting change does not rerun
        /// it; when the range contains "//", it is narrowed to start at the first "//", so only the
        /// comment part receives the brush.
        /// </summary>
        private void ApplyForegroundPropertyValue(TextRange tRange, Brush value)
        {
            TextChanged -= IntelliSense;
            if (tRange.Text.Contains("//"))
            {
                var count = 0;
                while (!tRange.Text.StartsWith("//"))
                {
                    // count caps the narrowing at 21 steps.
                    if (count > 20)
                    {
                        break;
                    }
                    tRange = new TextRange(tRange.Start.GetPositionAtOffset(tRange.Text.IndexOf("//")), tRange.End);
                    count++;
                }
            }
            tRange.ApplyPropertyValue(TextElement.ForegroundProperty, value);
            TextChanged += IntelliSense;
        }

        /// <summary>
        /// With currentWord set and a word at the caret, colors just that word by its list; with
        /// allWords, colors every distinct word in the range and then repaints every comment in the
        /// document; with neither, it does nothing.
        /// </summary>
        private void ColorizeWords(TextPointer StartPointer, TextPointer EndPointer, bool allWords = false, bool currentWord = false)
        {
            if (currentWord && !string.IsNullOrEmpty(currentWordAtPointer))
            {
                ApplyForegroundPropertyValue(GetWordRangeAtPointer(), GetWordColor(GetWordRangeAtPointer().Text));
                return;
            }
            if (allWords)
            {
                // Separators padded with spaces split only when spaces surround them, so "a:=b MOD
                // c;" yields "a", "b" and "c", while "MODx" stays one word.
                var separator = new[] { "(", ")", ":=", ";", ",", "+", "-", "*", "/", " MOD ",
                    "=", "<>", "<", "<=", ">", ">=", " NOT ", " AND ", " XOR ", " OR ", " SHL ", " SHR ", " ROL ", " ROR ",
                    " IF ", " ELSE ", " ELSIF ", " END_IF ", "\r", "\n", "\t", " ",
                    " ANY_TO_BOOL ", " ANY_TO_USINT ", " ANY_TO_BYTE ", " ANY_TO_UINT ", " ANY_TO_WORD ",
                    " ANY_TO_UDINT ", " ANY_TO_DWORD ", " ANY_TO_SINT ", " ANY_TO_INT ", " ANY_TO_DINT ", "."
                };

                var myWords = new TextRange(StartPointer, EndPointer).Text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                // The HashSet drops exact duplicates so each distinct word is scanned once;
                // FindAndColorize then matches it case-insensitively, so "a" and "A" are both
                // scanned.
                var uniqueWords = new HashSet<string>(myWords).ToArray();

                foreach (var myString in uniqueWords)
                {
                    FindAndColorize(myString.Trim(), StartPointer, EndPointer);
                }
                // Covers the whole document, not only the range, so comment text colored by a word
                // pass is turned green again.
                ColorizeComments();
            }
        }

        /// <summary>
        /// Paints each block green from its first "//" to its end, iterating a snapshot of
        /// Document.Blocks; isColored is raised during each call and checked by IntelliSense.
        /// </summary>
        private void ColorizeComments()
        {
            foreach (var myblock in new List<Block>(Document.Blocks))
            {
                var rangeScript = new TextRange(myblock.ContentStart, myblock.ContentEnd);

                if (rangeScript.Text.Contains("//"))
                {
                    var cRange = new TextRange(rangeScript.Start.GetPositionAtOffset(rangeScript.Text.IndexOf("//")), rangeScript.End);

                    SimuCommonFunctions.isColored = true;
                    ApplyForegroundPropertyValue(cRange, Brushes.Green);
                    SimuCommonFunctions.isColored = false;
                }
            }
        }

        /// <summary>
        /// A word counts as recognized when any list holds it as typed or upper-cased, and its
        /// color then comes from the first list, in the order Uv, Fv, FvOutput, Sov, Siv, Op, Dt,
        /// Tag, that holds it as typed, except Op, which is checked with the upper-cased word.
        /// </summary>
        private Brush GetWordColor(string word)
        {
            if (RecognizedWords != null)
            {
                // A word recognized only through its upper-cased form in a list other than Op
                // falls through to black: "abc", with "ABC" in the Uv list, ends black.
                if (RecognizedWords.Contains(word) || RecognizedWords.Contains(word.ToUpper()))
                {
                    if (UvContentAssistSource.Contains(word))
                    {
                        return Brushes.PaleVioletRed;
                    }
                    else if (FvContentAssistSource.Contains(word))
                    {
                        return Brushes.Olive;
                    }
                    else if (FvOutputAssistSource.Contains(word))
                    {
                        return Brushes.DeepSkyBlue;
                    }
                    else if (SovContentAssistSource.Contains(word))
                    {
                        return Brushes.MediumPurple;
                    }
                    else if (SivContentAssistSource.Contains(word))
                    {
                        return Brushes.Peru;
                    }
                    else if (OpContentAssistSource.Contains(word.ToUpper()))
                    {
                        return Brushes.Black;
                    }
                    else if (DtContentAssistSource.Contains(word))
                    {
                        return Brushes.LightSeaGreen;
                    }
                    else if (TagContentAssistSource.Contains(word))
                    {
                        return Brushes.DarkOrange;
                    }
                }
            }
            return Brushes.Black;
        }

        /// <summary>
        /// Walks every context position from StartPointer to EndPointer and, in each text run,
        /// paints each case-insensitive whole-word match of the pattern with GetWordColor's brush;
        /// any exception ends the pass silently.
        /// </summary>
        private void FindAndColorize(string pattern, TextPointer StartPointer, TextPointer EndPointer)
        {
            // A null pattern becomes empty, which gives "\b\b"; its matches are zero-length, so
            // the empty-text check below skips them.
            if (string.IsNullOrEmpty(pattern))
            {
                pattern = string.Empty;
            }

            var stPointer = StartPointer;
            TextRange tRange;

            try
            {
                pattern = "\\b" + pattern + "\\b";
                while (stPointer?.CompareTo(EndPointer) <= 0)
                {
                    if (stPointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                    {
                        var match = Regex.Matches(stPointer.GetTextInRun(LogicalDirection.Forward), pattern, RegexOptions.IgnoreCase);
                        foreach (Match m in match)
                        {
                            var startIndex = m.Index;
                            var length = m.Length;
                            var startPointer = stPointer.GetPositionAtOffset(startIndex);
                            var endPointer = startPointer.GetPositionAtOffset(length);

                            // Only run text before the match is examined, so "x" in "// x" is
                            // skipped but "x" in "y // x" is not; in the ColorizeWords path
                            // ColorizeComments repaints that part green afterwards.
                            if (!startPointer.GetTextInRun(LogicalDirection.Backward).StartsWith("//"))
                            {
                                tRange = new TextRange(startPointer, endPointer);
                                if (!string.IsNullOrEmpty(tRange.Text))
                                {
                                    SimuCommonFunctions.isColored = true;
                                    ApplyForegroundPropertyValue(tRange, GetWordColor(tRange.Text));
                                    SimuCommonFunctions.isColored = false;
                                }
                            }
                        }
                    }
                    // Steps to the next element boundary; the loop ends once the pointer passes
                    // EndPointer, or at the document end, where GetNextContextPosition returns
                    // null.
                    stPointer = stPointer.GetNextContextPosition(LogicalDirection.Forward);
                }
            }
            catch { }
        }

        /// <summary>
        /// Hides the list, focuses the control, moves the caret to the end of its line and recolors
        /// the whole document; Loaded and PasteCommandHandler call it.
        /// </summary>
        public void ResetIntelliSense()
        {
            if (AssistListBox.Visibility == Visibility.Visible)
            {
                AssistListBox.Visibility = Visibility.Collapsed;
            }
            Focus();
            CaretPosition = GetEndOfCurrentLine();
            ColorizeWords(Document.ContentStart, Document.ContentEnd, true);
        }

        /// <summary>
        /// With currentLine set, paints the caret's line black unless it contains "//"; otherwise
        /// paints each run of word characters between Start and End black.
        /// </summary>
        private void ResetTextColor(TextPointer Start, TextPointer End, bool currentLine = false)
        {
            if (currentLine)
            {
                TextRange lineRange = new TextRange(CaretPosition.GetLineStartPosition(0), GetEndOfCurrentLine());
                if (!lineRange.Text.Contains("//"))
                {
                    ApplyForegroundPropertyValue(lineRange, Brushes.Black);
                }
            }
            else
            {
                TextPointer stPointer = Start;
                bool isCommentLine = false;
                while (stPointer?.CompareTo(End) <= 0)
                {
                    if (stPointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                    {
                        // \w+ covers letters, digits and underscore, so operators, punctuation and
                        // slashes keep their current color.
                        var match = Regex.Matches(stPointer.GetTextInRun(LogicalDirection.Forward), @"(\w+)");
                        foreach (Match m in match)
                        {
                            var startIndex = m.Index;
                            var length = m.Length;
                            var startPointer = stPointer.GetPositionAtOffset(startIndex);
                            var endPointer = startPointer.GetPositionAtOffset(length);

                            TextRange tRange = new TextRange(startPointer, endPointer);

                            if (tRange.Text.Contains("//"))
                            {
                                isCommentLine = true;
                            }
                            else if (tRange.Text.Contains(";"))
                            {
                                isCommentLine = false;
                            }
                            if (!isCommentLine)
                            {
                                ApplyForegroundPropertyValue(tRange, Brushes.Black);
                            }
                        }
                    }
                    stPointer = stPointer.GetNextContextPosition(LogicalDirection.Forward);
                }
            }
        }

        /// <summary>
        /// Recolors the caret's visual line with all list colors, then repaints comments across the
        /// document.
        /// </summary>
        private void ColorCurrentLine()
        {
            ColorizeWords(CaretPosition.GetLineStartPosition(0), GetEndOfCurrentLine(), true);
        }

        /// <summary>
        /// Returns the start of the next visual line, or the document end on the last line, moved
        /// back to an insertion position so the result still lies on the current line; a wrapped
        /// paragraph therefore gives only the caret's wrapped line.
        /// </summary>
        internal TextPointer GetEndOfCurrentLine()
        {
            return (CaretPosition.GetLineStartPosition(1) ?? CaretPosition.DocumentEnd).GetInsertionPosition(LogicalDirection.Backward);
        }

        #endregion Private Methods

        #region Public Dependency Properties

        /// <summary>
        /// Not read by any method of this class; its default is true.
        /// </summary>
        public static readonly DependencyProperty AutoAddWhiteSpaceAfterTriggeredProperty = DependencyProperty.Register(
            "AutoAddWhiteSpaceAfterTriggered", typeof(bool), typeof(RichTextBoxEx),
            new UIPropertyMetadata(true));

        /// <summary>
        /// The default List in each registration is created once and shared by every RichTextBoxEx
        /// that does not set its own value, so Loaded's trigger additions and FillFvOutput's
        /// changes affect all such instances.
        /// </summary>
        public static readonly DependencyProperty DtContentAssistSourceProperty = DependencyProperty.Register(
            "DtContentAssistSource", typeof(IList<string>), typeof(RichTextBoxEx),
            new UIPropertyMetadata(new List<string>()));

        public static readonly DependencyProperty DtContentAssistTriggersProperty = DependencyProperty.Register(
            "DtContentAssistTriggers", typeof(IList<KeyGesture>), typeof(RichTextBoxEx),
            new UIPropertyMetadata(new List<KeyGesture>()));

        public static readonly DependencyProperty OpContentAssistSourceProperty = DependencyProperty.Register(
            "OpContentAssistSource", typeof(IList<string>), typeof(RichTextBoxEx),
            new UIPropertyMetadata(new List<string>()));

        public static readonly DependencyProperty OpContentAssistTriggersProperty = DependencyProperty.Register(
            "OpContentAssistTriggers", typeof(IList<KeyGesture>), typeof(RichTextBoxEx),
            new UIPropertyMetadata(new List<KeyGesture>()));

        public static readonly DependencyProperty FvContentAssistSourceProperty = DependencyProperty.Register(
            "FvContentAssistSource", typeof(IList<string>), typeof(RichTextBoxEx),
            new UIPropertyMetadata(new List<string>()));

        public static readonly DependencyProperty FvContentAssistTriggersProperty = DependencyProperty.Register(
            "FvContentAssistTriggers", typeof(IList<KeyGesture>), typeof(RichTextBoxEx),
            new UIPropertyMetadata(new List<KeyGesture>()));

        public static readonly DependencyProperty FvOutputAssistSourceProperty = DependencyProperty.Register(
            "FvOutputAssistSource", typeof(IList<string>), typeof(RichTextBoxEx),
            new UIPropertyMetadata(new List<string>()));

        public static readonly DependencyProperty FvOutputAssistTriggersProperty = DependencyProperty.Register(
            "FvOutputAssistTriggers", typeof(IList<KeyGesture>), typeof(RichTextBoxEx),
            new UIPropertyMetadata(new List<KeyGesture>()));

        public static readonly DependencyProperty UvContentAssistSourceProperty = DependencyProperty.Register(
            "UvContentAssistSource", typeof(IList<string>), typeof(RichTextBoxEx),
            new UIPropertyMetadata(new List<string>()));

        public static readonly DependencyProperty UvContentAssistTriggersProperty = DependencyProperty.Register(
            "UvContentAssistTriggers", typeof(IList<KeyGesture>), typeof(RichTextBoxEx),
            new UIPropertyMetadata(new List<KeyGesture>()));

        public static readonly DependencyProperty TagContentAssistSourceProperty = DependencyProperty.Register(
            "TagContentAssistSource", typeof(IList<string>), typeof(RichTextBoxEx),
            new UIPropertyMetadata(new List<string>()));

        public static readonly DependencyProperty TagContentAssistTriggersProperty = DependencyProperty.Register(
            "TagContentAssistTriggers", typeof(IList<KeyGesture>), typeof(RichTextBoxEx),
            new UIPropertyMetadata(new List<KeyGesture>()));

        public static readonly DependencyProperty SovContentAssistSourceProperty = DependencyProperty.Register(
            "SovContentAssistSource", typeof(IList<string>), typeof(RichTextBoxEx),
            new UIPropertyMetadata(new List<string>()));

        public static readonly DependencyProperty SovContentAssistTriggersProperty = DependencyProperty.Register(
            "SovContentAssistTriggers", typeof(IList<KeyGesture>), typeof(RichTextBoxEx),
            new UIPropertyMetadata(new List<KeyGesture>()));

        public static readonly DependencyProperty SivContentAssistSourceProperty = DependencyProperty.Register(
            "SivContentAssistSource", typeof(IList<string>), typeof(RichTextBoxEx),
            new UIPropertyMetadata(new List<string>()));

        public static readonly DependencyProperty SivContentAssistTriggersProperty = DependencyProperty.Register(
            "SivContentAssistTriggers", typeof(IList<KeyGesture>), typeof(RichTextBoxEx),
            new UIPropertyMetadata(new List<KeyGesture>()));

        #endregion Public Dependency Properties
    }
}
