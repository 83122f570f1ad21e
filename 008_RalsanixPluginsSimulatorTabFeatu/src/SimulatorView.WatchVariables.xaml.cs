/*
 * Manages the simulator's watch grid, where the user picks a variable name in an editable combo
 * box on each row and types new values into a value cell. Three shared collections carry the
 * state: debuggerVariables holds names still offered for picking, watchVariables holds names
 * already watched, and activeWatchVariables holds one VariableItem per grid row. Adding or
 * replacing a row moves a name from the first list to the second, and removing a row moves it
 * back. After each change the grid is rebound to a fresh ObservableCollection copy of
 * activeWatchVariables, so rows are addressed by the grid's SelectedIndex. Pressing Return in a
 * name cell holding an available name sets the combo box selection, which runs the selection
 * handler that adds or replaces the row; Return in a value cell checks the text against the
 * variable's type and sends it to the simulation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using Ralsanix.Validator;
using EnumLogLevel = Ralsanix.PluginLoader.EnumLogLevel;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;
using ValidationResult = Ralsanix.Validator.ValidationResult;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public partial class SimulatorView : BaseUserControl, ITabItemFeature
    {
        /// <summary>
        /// Change Watch Variable Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rebuilds the combo box's item list on every text change. Empty or whitespace text
            // restores the full list of unwatched names and closes the drop-down, while any other
            // text keeps only the names that start with it.
            try
            {
                var comboBox = (ComboBox)sender;
                // PART_EditableTextBox is the text box inside an editable ComboBox template; it is
                // needed here only to move the caret.
                var textBox = (TextBox)comboBox.Template.FindName("PART_EditableTextBox", comboBox);
                if (string.IsNullOrWhiteSpace(comboBox.Text))
                {
                    comboBox.IsDropDownOpen = false;
                    comboBox.ItemsSource = debuggerVariables;
                }
                else
                {
                    comboBox.IsDropDownOpen = true;
                    // Puts the caret after the last character with nothing selected, so the next
                    // keystroke appends to the typed text instead of replacing a selection.
                    textBox.Select(textBox.Text.Length, 0);
                    // ToLower on both sides makes the prefix match case-insensitive: typing "tim"
                    // keeps "Timer1" and "TIME_A" but drops "XTimer".
                    comboBox.ItemsSource = debuggerVariables
                       .Where(variable => variable.ToLower().StartsWith(comboBox.Text.ToLower()))
                       .ToList();
                    // Closing the drop-down when nothing matches keeps an empty list from staying
                    // open.
                    if (comboBox.Items.Count == 0)
                    {
                        comboBox.IsDropDownOpen = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a sender that is not a ComboBox with that template part, is
                // shown in a message box rather than propagated.
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), ex.Message,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Runs when a name is chosen in a row's combo box, either by clicking an entry or when
        /// Watch_ComboBox_PreviewKeyDown sets SelectedItem.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            try
            {
                // A name that is already watched, or a selection on any grid row but the last,
                // replaces the row at the grid's SelectedIndex; only a new name chosen on the last
                // row is appended. When SelectedItem is null, the ?. chain yields null,
                // Contains(null) is false, and the called method ignores the empty name.
                if (watchVariables.Contains(comboBox.SelectedItem?.ToString().Trim()) ||
                    dgWatchVariable.SelectedIndex != dgWatchVariable.Items.Count - 1)
                {
                    UpdateWatchVariable(comboBox.SelectedItem?.ToString());
                }
                else
                {
                    AddVariableToWatch(comboBox.SelectedItem?.ToString());
                }

                // The grid is bound to a fresh copy of activeWatchVariables, so its row indexes
                // match that list's indexes, which UpdateWatchVariable and the key handlers rely
                // on.
                dgWatchVariable.ItemsSource = new ObservableCollection<VariableItem>(activeWatchVariables);
                dgWatchVariable.Items.Refresh();
            }
            catch (Exception ex)
            {
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), ex.Message,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        ///  Add Variable in watch
        /// </summary>
        /// <param name="variable"></param>
        /// <returns></returns>
        private bool AddVariableToWatch(string variable)
        {
            // Returns true only when a row was appended; it returns false for null or empty input,
            // for an instance output name that matches nothing, or after a caught exception.
            bool result = false;
            try
            {
                if (!string.IsNullOrEmpty(variable))
                {
                    // The name is trimmed here and compared with trimmed Source values, so padding
                    // on either side does not stop a match.
                    variable = variable.Trim();
                    var selectedVariable =
                       SimuGeneralMethods.SimuVariables.FirstOrDefault(t => t.Source.Trim() == variable);
                    // These are instance variables, meaning variables with no Tag whose function
                    // type is flagged InstanceVariable. Their output parameters can be watched
                    // under the name "instance.output", for example "Timer1.Q". A variable whose Type
                    // has no matching entry in SimuFunctions is not an instance variable.
                    var funcs = SimuGeneralMethods.SimuVariables.FindAll(t => ((t.Tag == null)
                       && SimuGeneralMethods.SimuFunctions.FirstOrDefault(y => y.Type == t.Type)?.InstanceVariable == true));
                    // Instance outputs are searched only when the name is not a plain variable.
                    // For each instance, the candidate string is built as its Source, a dot and
                    // the name of each OutputParam entry of its function type, and it is compared
                    // exactly, case included.
                    if (selectedVariable == null && funcs.Count > 0)
                    {
                        foreach (var function in funcs)
                        {
                            foreach (var op in SimuGeneralMethods.SimuFunctions.FirstOrDefault(f => f.Type == function.Type).OutputParam)
                            {
                                if (string.Format("{0}.{1}", function.Source, op.Name) == variable)
                                {
                                    // The new row takes its type from the output parameter and its
                                    // OutPutValue from the first entry of
                                    // SimuPrograms[1].FunctionOutParams with the same DataType;
                                    // Value, Comment and DisplayValue stay null.
                                    activeWatchVariables.Add(new VariableItem
                                    {
                                        Source = function.Source + "." + op.Name,
                                        Tag = null,
                                        Type = op.Type,
                                        FunctionBlock = null,
                                        Scope = null,
                                        UserAccess = function.UserAccess,
                                        Class = function.Class,
                                        Comment = null,
                                        Value = null,
                                        OutPutValue = SimuGeneralMethods.SimuPrograms[1].FunctionOutParams.First(f => f.DataType == op.DataType).Value,
                                        DisplayValue = null
                                    });
                                    // Moving the name from debuggerVariables to watchVariables
                                    // takes it off the pick list, so the same name is not offered
                                    // for another row.
                                    watchVariables.Add(variable);
                                    debuggerVariables.Remove(variable);
                                    result = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A plain variable's fields are copied into a new VariableItem. Value is
                        // copied only when IsInitialized is true; otherwise the row holds null.
                        activeWatchVariables.Add(new VariableItem
                        {
                            Source = selectedVariable.Source,
                            Tag = selectedVariable.Tag,
                            Type = selectedVariable.Type,
                            FunctionBlock = selectedVariable.FunctionBlock,
                            UserAccess = selectedVariable.UserAccess,
                            Scope = selectedVariable.Scope,
                            Class = selectedVariable.Class,
                            Comment = selectedVariable.Comment,
                            Value = selectedVariable.IsInitialized ? selectedVariable.Value : null,
                            OutPutValue = selectedVariable.OutputValue,
                            DisplayValue = selectedVariable.DisplayValue,
                        });
                        watchVariables.Add(variable);
                        debuggerVariables.Remove(variable);
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), ex.Message,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return result;
        }
        /// <summary>
        /// Watch Variable Names Update
        /// </summary>
        /// <param name="variable"></param>
        private bool UpdateWatchVariable(string variable)
        {
            // Works like AddVariableToWatch but overwrites the row at the grid's SelectedIndex
            // instead of appending; it returns true only when that row was replaced.
            bool result = false;
            try
            {
                if (!string.IsNullOrEmpty(variable))
                {
                    variable = variable.Trim();
                    var selectedVariable =
                       SimuGeneralMethods.SimuVariables.FirstOrDefault(t => t.Source.Trim() == variable);
                    var funcs = SimuGeneralMethods.SimuVariables.FindAll(t => ((t.Tag == null)
                        && SimuGeneralMethods.SimuFunctions.FirstOrDefault(y => y.Type == t.Type)?.InstanceVariable == true));
                    if (selectedVariable == null && funcs.Count > 0)
                    {
                        foreach (var function in funcs)
                        {
                            foreach (var op in SimuGeneralMethods.SimuFunctions.FirstOrDefault(f => f.Type == function.Type).OutputParam)
                            {
                                if (string.Format("{0}.{1}", function.Source, op.Name) == variable)
                                {
                                    // The old row's name must be moved back to debuggerVariables
                                    // before the row is overwritten, because its Source is read
                                    // from that same index.
                                    watchVariables.Remove(activeWatchVariables[dgWatchVariable.SelectedIndex].Source);
                                    debuggerVariables.Add(activeWatchVariables[dgWatchVariable.SelectedIndex].Source);
                                    activeWatchVariables[dgWatchVariable.SelectedIndex] = new VariableItem
                                    {
                                        Source = function.Source + "." + op.Name,
                                        Tag = null,
                                        Type = op.Type,
                                        FunctionBlock = null,
                                        Scope = null,
                                        UserAccess = function.UserAccess,
                                        Class = function.Class,
                                        Comment = null,
                                        Value = null,
                                        OutPutValue = SimuGeneralMethods.SimuPrograms[1].FunctionOutParams.First(f => f.DataType == op.DataType).Value,
                                        DisplayValue = null
                                    };
                                    // If the chosen name equals the replaced one, say "A", then
                                    // "A" is removed and re-added in watchVariables and added and
                                    // removed again in debuggerVariables, leaving both lists as
                                    // they were.
                                    watchVariables.Add(variable);
                                    debuggerVariables.Remove(variable);
                                    result = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Same order as in the instance branch: free the old name first, then
                        // replace the row.
                        watchVariables.Remove(activeWatchVariables[dgWatchVariable.SelectedIndex].Source);
                        debuggerVariables.Add(activeWatchVariables[dgWatchVariable.SelectedIndex].Source);
                        activeWatchVariables[dgWatchVariable.SelectedIndex] = new VariableItem
                        {
                            Source = selectedVariable.Source,
                            Tag = selectedVariable.Tag,
                            Type = selectedVariable.Type,
                            FunctionBlock = selectedVariable.FunctionBlock,
                            UserAccess = selectedVariable.UserAccess,
                            Scope = selectedVariable.Scope,
                            Class = selectedVariable.Class,
                            Comment = selectedVariable.Comment,
                            Value = selectedVariable.IsInitialized ? selectedVariable.Value : null,
                            OutPutValue = selectedVariable.OutputValue,
                            DisplayValue = selectedVariable.DisplayValue,
                        };
                        watchVariables.Add(variable);
                        debuggerVariables.Remove(variable);
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), ex.Message,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return result;
        }

        /// <summary>
        ///  Watch VALUE TextBox KeyDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Watch_Value_TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var tb = (TextBox)sender;
            try
            {
                // Only Return commits a value; other keys pass through to the text box unchanged.
                if (e.Key == Key.Return)
                {
                    ClearErrorOnUI();
                    VariableItem selectedVariable = null;
                    // The value applies to the grid's selected row. With no VariableItem selected,
                    // an error is logged and the typed text is cleared.
                    if (dgWatchVariable.SelectedItem is VariableItem varItem)
                    {
                        selectedVariable = varItem;
                    }
                    else
                    {
                        mSimulatorPlugin.Result(EnumLogLevel.Error,
                            mResourceManager.GetString("ERROR_SELECT_VARIABLE"), null, true);
                        tb.Text = string.Empty;
                        return;
                    }
                    if (selectedVariable != null)
                    {
                        // correctType is set to true when the text does not parse as the
                        // variable's type, and that rejects the value. CHAR and BYTE accept 0 to
                        // 255, WORD and UINT 0 to 65535, DWORD and ULONG 0 to 4294967295, SINT
                        // -128 to 127, INT -32768 to 32767, and DINT the Int32 range; BOOL needs
                        // "true" or "false" in any letter case. For example, "300" for a BYTE
                        // fails byte.TryParse and is rejected. Other types are not checked here.
                        var correctType = false;
                        if (selectedVariable.Type == VarDataType.BOOL && !bool.TryParse(tb.Text, out var _))
                        {
                            correctType = true;
                        }
                        else if (selectedVariable.Type == VarDataType.CHAR && !byte.TryParse(tb.Text, out var _))
                        {
                            correctType = true;
                        }
                        else if (selectedVariable.Type == VarDataType.WORD && !ushort.TryParse(tb.Text, out var _))
                        {
                            correctType = true;
                        }
                        else if (selectedVariable.Type == VarDataType.DWORD && !uint.TryParse(tb.Text, out var _))
                        {
                            correctType = true;
                        }
                        else if (selectedVariable.Type == VarDataType.BYTE && !byte.TryParse(tb.Text, out var _))
                        {
                            correctType = true;
                        }
                        else if (selectedVariable.Type == VarDataType.UINT && !ushort.TryParse(tb.Text, out var _))
                        {
                            correctType = true;
                        }
                        else if (selectedVariable.Type == VarDataType.ULONG && !uint.TryParse(tb.Text, out var _))
                        {
                            correctType = true;
                        }
                        else if (selectedVariable.Type == VarDataType.SINT && !sbyte.TryParse(tb.Text, out var _))
                        {
                            correctType = true;
                        }
                        else if (selectedVariable.Type == VarDataType.INT && !short.TryParse(tb.Text, out var _))
                        {
                            correctType = true;
                        }
                        else if (selectedVariable.Type == VarDataType.DINT && !int.TryParse(tb.Text, out var _))
                        {
                            correctType = true;
                        }
                        if (correctType)
                        {
                            mSimulatorPlugin.Result(EnumLogLevel.Error, string.Format(
                                    mResourceManager.GetString("ERROR_INVALID_TYPE"),
                                    selectedVariable.Source, selectedVariable.Type.ToString()),
                                null, true);
                            // Clearing the text leaves the cell empty after a rejected value, and
                            // nothing is sent to the simulation.
                            tb.Text = string.Empty;
                            return;
                        }
                    }

                    if (selectedVariable != null)
                    {
                        // GetVariableInfo returns groups of matches; only the first item of the
                        // first group supplies the class, type and local index used below.
                        var tempWatchVariableInfo = GetVariableInfo(selectedVariable.Source);
                        if (tempWatchVariableInfo.Count() > 0)
                        {
                            var scope = tempWatchVariableInfo.First().Select(x => x.Class.ToString());
                            var type = tempWatchVariableInfo.First().Select(x => x.Type);
                            var localindex = tempWatchVariableInfo.First().Select(x => (ushort)x.LocalIndex);
                            ValidationResult result = null;
                            // Classes are compared by their string names. SIMULATION_INPUT and
                            // SIMULATION_OUTPUT differ only in the second flag passed to
                            // SetVarValue, and any other class leaves result null.
                            if (scope.First().ToString().Equals(VarClass.SIMULATION_INPUT.ToString()))
                            {
                                result = Simulate.SetVarValue(true, false, localindex.First(), tb.Text, type.First());
                            }
                            else if (scope.First().ToString().Equals(VarClass.SIMULATION_OUTPUT.ToString()))
                            {
                                result = Simulate.SetVarValue(true, true, localindex.First(), tb.Text, type.First());
                                // Every cycle sends a system input's DisplayValue first
                                // (Simulate.SetVariableOutput), so the new value is kept there.
                                if (result.Isvalid)
                                {
                                    // BOOL values are stored as a parsed bool and all others as
                                    // the raw text. bool.Parse cannot fail here, because BOOL text
                                    // already passed bool.TryParse above.
                                    tempWatchVariableInfo.First().First().DisplayValue = type.First() == VarDataType.BOOL ? bool.Parse(tb.Text) : (object)tb.Text;
                                }
                            }

                            // A null result means the variable is neither a user variable nor a
                            // system input, so nothing was sent and no error is shown.
                            if (result != null && !result.Isvalid)
                            {
                                // UpdateResultOnUI runs with SimulationState set to true, and the
                                // earlier state is restored afterwards, so showing the error
                                // leaves the simulation state as it was.
                                var simState = SimuGeneralMethods.SimulationState;
                                SimuGeneralMethods.SimulationState = true;
                                UpdateResultOnUI(result, false, false);
                                SimuGeneralMethods.SimulationState = simState;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the cell is cleared, a localized message is logged, and the
                // exception itself is logged in a second call.
                tb.Text = string.Empty;
                mSimulatorPlugin.Result(EnumLogLevel.Error,
                    mResourceManager.GetString("ERROR_WATCH"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex, false);
            }
        }

        /// <summary>
        /// Watch Name Cell TextBox KeyDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Watch_ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            // The name is read before the try so the catch can reset the text. It is trimmed so
            // spaces around a typed name do not stop the exact, case-sensitive lookup in
            // debuggerVariables.
            var keyVariable = comboBox.Text.Trim();
            try
            {
                if (e.Key == Key.Return)
                {
                    // When the name is among the combo box's items, setting SelectedItem to an
                    // available name fires ComboBox_SelectionChanged, which adds or replaces the
                    // row. An empty, unknown or already watched name instead restores the current
                    // row's Source as the text.
                    if (!string.IsNullOrEmpty(keyVariable) && debuggerVariables.Contains(keyVariable))
                    {
                        comboBox.SelectedItem = keyVariable;
                    }
                    else
                    {
                        comboBox.Text = activeWatchVariables[dgWatchVariable.SelectedIndex].Source;
                    }
                }
                else if (e.Key == Key.Delete)
                {
                    // Delete removes the selected row. Its name returns to debuggerVariables
                    // first, because RemoveAt discards the row the name is read from.
                    debuggerVariables.Add(activeWatchVariables[dgWatchVariable.SelectedIndex].Source);
                    watchVariables.Remove(activeWatchVariables[dgWatchVariable.SelectedIndex].Source);
                    activeWatchVariables.RemoveAt(dgWatchVariable.SelectedIndex);
                    // Resetting ItemsSource drops any prefix filter left by ComboBox_TextChanged.
                    comboBox.ItemsSource = debuggerVariables;
                    dgWatchVariable.ItemsSource = new ObservableCollection<VariableItem>(activeWatchVariables);
                }
            }
            catch (Exception ex)
            {
                comboBox.Text = string.Empty;
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), ex.Message,
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        
        /// <summary>
        /// Clear ALL  Watch List Variable Selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing happens when no variable is watched, so the confirmation is not shown
                // either.
                if (watchVariables.Count > 0)
                {
                    MessageBoxResult result = MessageBoxResult.Yes;
                    // A null sender means the call came from code rather than a click; the
                    // confirmation is then skipped and the answer is taken as Yes.
                    if (sender != null)
                    {
                        result = RalsanixMessageBox.Show(
                            mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_WATCH_DELETE"),
                            MessageBoxButton.YesNo, MessageBoxImage.Question);
                    }
                    if (result == MessageBoxResult.Yes)
                    {
                        // All three lists are emptied, including the pick list of unwatched names,
                        // and the grid is rebound to the now empty list.
                        debuggerVariables.Clear();
                        watchVariables.Clear();
                        activeWatchVariables.Clear();
                        dgWatchVariable.ItemsSource = new ObservableCollection<VariableItem>(activeWatchVariables);
                    }
                }
            }
            catch (Exception ex)
            {
                mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_WATCH_DELETE"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex, false);
            }
        }
    }
}
