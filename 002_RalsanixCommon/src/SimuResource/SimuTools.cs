/*
 * Shared helpers for the simulator tool windows. MapVariables and VariableEncoding turn mapped
 * variables into record bytes: a 16-bit position config for each mapping, followed by the encoded
 * variable reference. Other helpers drive the WPF pages: they commit and revalidate bound grids
 * and text boxes, retune a RangeValidator, and ask about saving before a tree selection changes or
 * a tool closes. SaveSimuTool writes the active tool's section back into the encrypted project
 * file.
 */
using Ralsanix.Common.ErrorProvider;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Ralsanix.Common.SimuResource
{
    public static class SimuTools
    {
        /// <summary>
        /// Chooses which project section SaveSimuTool replaces; None makes it save nothing.
        /// </summary>
        public static SimulatorTool ActiveTool;
        public static object Container;

        /// <summary>
        /// Concatenates, in list order, two config bytes plus the variable encoding for each
        /// mapping that names a variable, has a positive length and matches a simulator variable's
        /// Source. Other mappings add nothing, and an empty list yields an empty array.
        /// </summary>
        public static byte[] MapVariables(List<MappingVariable> mappingVariables)
        {
            byte[] mappedVars = new byte[] { };
            foreach (MappingVariable mappingVariable in mappingVariables)
            {
                if (!string.IsNullOrEmpty(mappingVariable.Variable) && mappingVariable.Length > 0)
                {
                    byte[] cfg = new byte[2];
                    BitArray bits = new BitArray(16);
                    // The config fields run from bit 0: length minus one in 5 bits, start bit in
                    // 3, start byte in 6, and Rev in bit 14, while bit 15 stays zero. Storing
                    // length minus one lets the 5 bits hold lengths 1 to 32.
                    GeneralMethods.SetBits(ref bits, 0, 5, mappingVariable.Length - 1);
                    GeneralMethods.SetBits(ref bits, 5, 3, mappingVariable.StartPosition.BitValue);
                    GeneralMethods.SetBits(ref bits, 8, 6, mappingVariable.StartPosition.ByteValue);
                    GeneralMethods.SetBits(ref bits, 14, 1, (uint)(mappingVariable.Rev == false ? 0 : 1));
                    // BitArray.CopyTo puts bits 0 to 7 into cfg[0] and bits 8 to 15 into cfg[1],
                    // least significant bit first.
                    bits.CopyTo(cfg, 0);

                    // A mapping whose name matches no simulator variable is dropped together with
                    // its config bytes.
                    var variable = SimuGeneralMethods.SimuVariables.FirstOrDefault(x => x.Source.Equals(mappingVariable.Variable));
                    if (variable != null)
                    {
                        List<byte> vars = VariableEncoding(variable);
                        mappedVars = SimuGeneralMethods.CombineByteArrays(new byte[][] { mappedVars, SimuGeneralMethods.CombineByteArrays(new byte[][] { cfg, vars.ToArray() }) });
                    }
                }

            }
            return mappedVars;
        }

        /// <summary>
        /// Encodes a reference to a simulator variable. The instruction type is 0 for
        /// non-subscripted variables and 1 otherwise, the data type ID comes from SimuDatatypes,
        /// and the value is the local index. SetXfType then picks one of three layouts; a null
        /// entry gives an empty list.
        /// </summary>
        public static List<byte> VariableEncoding(VariableEntry variableEntry)
        {

            if (variableEntry == null)
            {
                return new List<byte>();
            }

            Instructions instruction = new Instructions()
            {
                InstructionTypeID = variableEntry.Class == VarClass.NonSubscripted ? 0 : 1,
                DataTypeID = SimuGeneralMethods.SimuDatatypes.FirstOrDefault(x => x.DataType == variableEntry.Type).Id,
                Value = variableEntry.LocalIndex,
            };

            instruction.XFType = SimuGeneralMethods.SetXfType(SimuGeneralMethods.SimuDatatypes.FirstOrDefault(x => x.DataType == variableEntry.Type), instruction.InstructionTypeID, instruction.Value);

            List<byte> dataBytes = new List<byte>();
            List<byte> instructionBytes = new List<byte>();
            // instruction format
            switch (instruction.XFType)
            {
                // CF packs everything into one 16-bit word: 2 bits of instruction type, 4 bits of
                // data type ID and a 10-bit index, written low byte first.
                case InstructionFormatType.CF:
                    {
                        sbyte vari;
                        ushort datatype = (ushort)instruction.DataTypeID;
                        instructionBytes = SimuGeneralMethods.GetByteData(instruction.Value, datatype, out vari);
                        string vIndex;
                        // For data type ID 7 the index comes from the sbyte returned by
                        // GetByteData. A negative value widened to short prints as 16
                        // two's-complement digits, of which the low 10 are kept, so -3 becomes
                        // 1111111101.
                        if (datatype == 7)
                        {
                            string integer_string = Convert.ToString((short)vari, 2);
                            if (integer_string.Length > 10)
                            {
                                vIndex = integer_string.Substring(integer_string.Length - 10, 10);
                            }
                            else
                            {
                                vIndex = integer_string.PadLeft(10, '0');
                            }
                        }
                        else
                        {
                            // For other types the first byte from GetByteData is the index,
                            // zero-padded to 10 digits.
                            vIndex = Convert.ToString(instructionBytes[0], 2).PadLeft(10, '0');
                        }

                        string bits = Convert.ToString(instruction.InstructionTypeID, 2).PadLeft(2, '0') + Convert.ToString(instruction.DataTypeID, 2).PadLeft(4, '0') + vIndex;
                        // Example: type 0, data type 3 and index 5 give 0000110000000101, which is
                        // added as 5 and then 12.
                        dataBytes.Add(Convert.ToByte(bits.Substring(8, 8), 2));
                        dataBytes.Add(Convert.ToByte(bits.Substring(0, 8), 2));
                    }
                    break;
                // XF0 writes the data type ID byte, then a byte with the instruction type in the
                // top two bits over 111100 (60 or 124), then the value bytes from GetByteData.
                case InstructionFormatType.XF0:
                    dataBytes.Add(Convert.ToByte(instruction.DataTypeID));
                    dataBytes.Add(Convert.ToByte(Convert.ToString(instruction.InstructionTypeID, 2).PadLeft(2, '0') + '1' + '1' + '1' + '1' + '0' + '0', 2));
                    instructionBytes = SimuGeneralMethods.GetByteData(instruction.Value, (ushort)instruction.DataTypeID, out sbyte value1);
                    dataBytes.AddRange(instructionBytes);
                    break;
                // XF1 differs only in the last pattern bit, 111101, which gives 61 or 125.
                case InstructionFormatType.XF1:
                    dataBytes.Add(Convert.ToByte(instruction.DataTypeID));
                    dataBytes.Add(Convert.ToByte(Convert.ToString(instruction.InstructionTypeID, 2).PadLeft(2, '0') + '1' + '1' + '1' + '1' + '0' + '1', 2));
                    instructionBytes = SimuGeneralMethods.GetByteData(instruction.Value, (ushort)instruction.DataTypeID, out sbyte value2);
                    dataBytes.AddRange(instructionBytes);
                    break;
            }
            return dataBytes;
        }

        /// <summary>
        /// Returns an empty string first, then the Source of every variable of the named type that
        /// is non-subscripted, or transmit when isTransmit is set, or receive when isReceive is
        /// set. A type name that is not in the enum makes Enum.Parse throw.
        /// </summary>
        public static List<string> GetSimuVariables(string datatype, bool isTransmit, bool isReceive)
        {
            return (new List<string> { string.Empty }).Concat(
                    SimuGeneralMethods.SimuVariables.Where(x =>
                    x.Type == (VarDataType)Enum.Parse(typeof(VarDataType), datatype)
                    && ((isTransmit && x.Class == VarClass.Transmit) || isReceive && x.Class == VarClass.Receive || x.Class == VarClass.NonSubscripted)
                    ).Select(x => x.Source)).ToList();
        }

        /// <summary>
        /// Commits pending edits on the grid's rows, which runs their validation rules, and returns
        /// false if any commit fails.
        /// </summary>
        public static bool ValidateMappingVariables(this DataGrid dataGrid, bool selectedItem = false)
        {
            bool isTransition = true;
            // commit the edit for current datagrid item 
            if (selectedItem)
            {
                // With selectedItem set, the selected row is committed first; a selected item with
                // no generated row counts as success.
                if (dataGrid.SelectedItem != null)
                {
                    var selected = dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.SelectedItem) as DataGridRow;
                    isTransition = selected == null || selected.BindingGroup.CommitEdit();
                }
            }

            // Only rows that have a generated container are committed, and the other items are
            // skipped.
            foreach (var item in dataGrid.Items)
            {
                var row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromItem(item);
                if (row != null)
                {
                    var bindingGroup = row.BindingGroup;
                    if (!bindingGroup.CommitEdit())
                    {
                        isTransition = (isTransition == false) ? false : false;
                    }
                }
            }

            return isTransition;
        }

        /// <summary>
        /// Puts newItem where oldItem stands in items, or appends it when oldItem is null or not
        /// in the list, so a feature's item list keeps its order when an item is replaced.
        /// </summary>
        public static void ReplaceOrAdd<T>(IList<T> items, T oldItem, T newItem) where T : class
        {
            int index = oldItem == null ? -1 : items.IndexOf(oldItem);
            if (index >= 0) items[index] = newItem; else items.Add(newItem);
        }

        /// <summary>
        /// Clears Variable on each mapping whose name matches no simulator variable's Source, or
        /// whose DataType text differs from that variable's Type. Mappings with an empty name are
        /// left alone, and all changes are made in place.
        /// </summary>
        public static void RemoveInvalidMappedVariables(List<MappingVariable> mappingVariables)
        {
            if (mappingVariables == null || mappingVariables.Count == 0)
                return;

            foreach (MappingVariable mappingVariable in mappingVariables)
            {
                if (!string.IsNullOrEmpty(mappingVariable.Variable))
                {
                    var variable = SimuGeneralMethods.SimuVariables.FirstOrDefault(x => x.Source.Equals(mappingVariable.Variable));
                    if (variable != null)
                    {
                        if (variable != null)
                        {
                            if (mappingVariable.DataType.Equals(variable.Type.ToString()))
                            {
                                continue;
                            }
                        }
                    }
                    mappingVariable.Variable = string.Empty;
                }
            }
        }

        /// <summary>
        /// Reads, decrypts and deserializes the current project file, swaps in the in-memory
        /// section for the active tool, then serializes, encrypts and overwrites the file. It
        /// returns false when no tool is active, the file does not exist, deserialization yields
        /// null or any step throws.
        /// </summary>
        public static bool SaveSimuTool()
        {
            try
            {
                if (ActiveTool == SimulatorTool.None)
                    return false;

                if (!string.IsNullOrEmpty(SimuGeneralMethods.CurrentProjectFile) && File.Exists(SimuGeneralMethods.CurrentProjectFile))
                {
                    string json;
                    using (StreamReader reader = File.OpenText(SimuGeneralMethods.CurrentProjectFile))
                    {
                        json = reader.ReadToEnd();
                    }

                    json = EncoderDecoder.DecryptCipherTextToPlainText(json);

                    var projectData = new ProjectFileJson();
                    projectData = JsonConvert.DeserializeObject<ProjectFileJson>(json, GeneralMethods.JsonSerializerSettings);
                    if (projectData != null)
                    {
                        // J1939 and PROFINET both replace the whole FieldBus, so all four fieldbus
                        // lists are written from memory; RF_TELEGRAM replaces only RFTelegram.
                        switch (ActiveTool)
                        {
                            case SimulatorTool.J1939:
                            case SimulatorTool.PROFINET:
                                projectData.FieldBus = SimuGeneralMethods.FieldBus;
                                break;
                            case SimulatorTool.RF_TELEGRAM:
                                projectData.RFTelegram = SimuGeneralMethods.RFTelegram;
                                break;
                            // Any other tool leaves the sections as they were read, but the file
                            // is still rewritten and true is returned.
                            default:
                                break;
                        }

                        json = JsonConvert.SerializeObject(projectData, Newtonsoft.Json.Formatting.Indented, GeneralMethods.JsonSerializerSettings);
                        json = EncoderDecoder.EncryptPlainTextToCipherText(json);
                        File.WriteAllText(SimuGeneralMethods.CurrentProjectFile, json);
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;

            }
        }

        /// <summary>
        /// Formats the tooltip with min as {0} and max as {1}, or returns null when no format is
        /// given. It then writes both limits as text into the first RangeValidator on the Text
        /// binding. updateSource pushes the current text again so it is checked against the new
        /// range, and a box with no binding gets only the tooltip.
        /// </summary>
        public static void UpdateTextBoxRange(TextBox textBox, int min, int max, string tooltipFormat, out string tooltip, bool updateSource = true)
        {
            tooltip = null;
            if(!string.IsNullOrEmpty(tooltipFormat))
            {
                tooltip = string.Format(tooltipFormat, min.ToString(), max.ToString());
            }
            BindingExpression bindingExpClockFreq = textBox.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpClockFreq != null)
            {
                Binding binding = bindingExpClockFreq.ParentBinding;
                foreach (var val in binding.ValidationRules)
                {
                    if (val is RangeValidator rangevalidate)
                    {
                        rangevalidate.MinValue = min.ToString();
                        rangevalidate.MaxValue = max.ToString();
                        if (updateSource)
                        {
                            bindingExpClockFreq.UpdateSource();
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles a tree click so that a page change can first ask about saving. The click source
        /// is walked up the visual tree to its TreeViewItem, and clicks outside any item, or on the
        /// item already selected, are left to default handling.
        /// </summary>
        public static void HandlePageSelectionChange(TreeView treeView, MouseButtonEventArgs e, Func<MessageBoxResult> saveCallback)
        {
            // Find the TreeViewItem in the VisualTree
            DependencyObject clickedItem = e.OriginalSource as DependencyObject;
            while (clickedItem != null && !(clickedItem is TreeViewItem))
            {
                clickedItem = VisualTreeHelper.GetParent(clickedItem);
            }

            if (clickedItem is TreeViewItem treeViewItem)
            {
                // Allow action to continue if the item is already selected 
                if (treeView.SelectedItem == treeViewItem.DataContext)
                {
                    return;
                }

                // Invoke the callback to save unsaved changes
                if (saveCallback != null)
                {
                    // Unless the callback answers Cancel, the item is selected here, after the
                    // save prompt has returned. With no callback the click is not handled and the
                    // tree selects as usual.
                    MessageBoxResult saveConfirmationResult = saveCallback.Invoke();
                    if (saveConfirmationResult != MessageBoxResult.Cancel)
                    {
                        treeViewItem.IsSelected = true;
                    }
                    // The click is handled either way, so on Cancel the selection is blocked.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Returns None without asking when nothing is unsaved, and otherwise shows a Yes/No/Cancel
        /// prompt. A Yes whose save fails is turned into Cancel, so callers that stop on Cancel
        /// also stay put after a failed save.
        /// </summary>
        public static MessageBoxResult PromptSaveChanges(Func<bool> hasUnsavedChanges, Func<bool> attemptSave)
        {
            if (!hasUnsavedChanges())
            {
                return MessageBoxResult.None;
            }


            var result = RalsanixMessageBox.Show(GeneralMethods.mResourceManager.GetString("MSG_HEADER"),
                               GeneralMethods.mResourceManager.GetString("MSG_SAVE_PAGE_SIMUTOOL"),
                               MessageBoxButton.YesNoCancel, Ralsanix.Common.Infrastructure.MessageBoxImage.Question, Application.Current.MainWindow, false);
            if (result == MessageBoxResult.Yes && !attemptSave())
            {
                result = MessageBoxResult.Cancel;
            }

            return result;
        }
        /// <summary>
        /// Runs when a tool window closes. The page prompt comes first, and Cancel stops the close.
        /// The two feature lists are then compared by the SHA-256 hash of their JSON; if they
        /// differ the user is asked again, where Yes runs saveChanges and Cancel stops the close.
        /// Events are unsubscribed only when the close goes ahead.
        /// </summary>
        public static void HandleToolClosing<T>(Func<MessageBoxResult> promptSave, System.ComponentModel.CancelEventArgs cancelEventArgs, List<T> originalFeatures, List<T> currentFeatures, Action saveChanges, Action unsubscribeEvents)
        {
            // Prompt to save unsaved changes 
            if (promptSave != null)
            {
                MessageBoxResult result = promptSave.Invoke();
                if (result == MessageBoxResult.Cancel)
                {
                    cancelEventArgs.Cancel = true;
                    return;
                }
            }

            // For additional changes like moving or deleting nodes
            string originalFeaturesJsonString = JsonConvert.SerializeObject(originalFeatures, Newtonsoft.Json.Formatting.Indented, GeneralMethods.JsonSerializerSettings);
            string currentFeaturesJsonString = JsonConvert.SerializeObject(currentFeatures, Newtonsoft.Json.Formatting.Indented, GeneralMethods.JsonSerializerSettings);
            MessageBoxResult saveResult = MessageBoxResult.None;

            // Equal JSON text gives equal hashes, so any change in the content or order of the
            // lists counts as a change.
            if (!string.Equals(
                SimuGeneralMethods.ComputeSHA256Hash(originalFeaturesJsonString),
                SimuGeneralMethods.ComputeSHA256Hash(currentFeaturesJsonString),
                StringComparison.Ordinal))
            {
                saveResult = RalsanixMessageBox.Show(GeneralMethods.mResourceManager.GetString("MSG_HEADER"),
                                GeneralMethods.mResourceManager.GetString("MESSAGE_SAVE_CHANGES_SELDELIN"),
                                MessageBoxButton.YesNoCancel, Ralsanix.Common.Infrastructure.MessageBoxImage.Question, Application.Current.MainWindow, false);
            }

            if (saveResult == MessageBoxResult.Yes)
            {
                saveChanges();
            }
            else if (saveResult == MessageBoxResult.Cancel)
            {
                cancelEventArgs.Cancel = true;
                return;
            }

            // Unsubscribe events to avoid memory leaks 
            unsubscribeEvents.Invoke();
        }

        #region RF_TELEGRAM
        /// <summary>
        /// Sizes are compared with GetDatatypeSize's bit widths, so zero or anything wider is
        /// invalid: 9 for SINT exceeds 8. Types that map to 0 reject every size.
        /// </summary>
        public static bool IsInvalidSizeForDataType(uint size, string dataType)
        {
            return size <= 0 || size > GetDatatypeSize(dataType);
        }

        /// <summary>
        /// Gives 1 for BOOL and 8, 16 or 32 for the other listed types, and 0 for any other enum
        /// member. A name that is not a VarDataType member makes Enum.Parse throw.
        /// </summary>
        public static uint GetDatatypeSize(string datatype)
        {
            switch ((VarDataType)Enum.Parse(typeof(VarDataType), datatype))
            {
                case VarDataType.BOOL:
                    return 1;
                case VarDataType.SINT:
                case VarDataType.USINT:
                case VarDataType.BYTE:
                    return 8;
                case VarDataType.INT:
                case VarDataType.UINT:
                case VarDataType.WORD:
                    return 16;
                case VarDataType.DINT:
                case VarDataType.REAL:
                case VarDataType.UDINT:
                case VarDataType.DWORD:
                    return 32;
                default:
                    return 0;
            }
        }
        #endregion

        /// <summary>
        /// Pushes the box's current text to its source so its validation rules run again. A null
        /// box, or one without a Text binding, is ignored.
        /// </summary>
        public static void ValidateTextBox(TextBox textBox)
        {
            if (textBox == null) return;

            
            BindingExpression bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression != null)
            {
                bindingExpression.UpdateSource();
            }
        }
    }
}
