/*
 * Code-behind for a WPF window that lists the simulator's variables and lets the user add, edit,
 * delete, sort, page and bulk-select them, and load or save them as encrypted JSON files. The
 * shared list SimuGeneralMethods.SimuVariables holds the real data. Every change is made there
 * first; then AeVarWindow_Closing rebuilds the VariableItems view list from it and RefreshList
 * rebinds the pager. Adding and editing go through a modal AddEditVariable dialog whose Closing
 * event starts that same rebuild. File loads read, decrypt and deserialize on a worker task, send
 * prompts back to the UI thread through the Dispatcher, and merge entries by upper-cased name.
 * OnSimulationChange switches the window between edit mode and simulation mode.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using Ralsanix.Plugins.SimulatorTabFeature.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.SimulatorTabFeature.Views
{
    /// <summary>
    /// Interaction logic for Variable.xaml
    /// </summary>
    public partial class Variable : Window, INotifyPropertyChanged
    {
        #region public Event
        /// <summary>
        /// Raised through NotifyPropertyChange. The constructor sets DataContext to this window, so
        /// XAML bindings to the properties below listen to this event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChange(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region public Properties
        /// <summary>
        /// The setter only compares references, so assigning a new list raises the notification but
        /// Add or Clear on the current list does not. That is why RefreshList rebinds the pager
        /// explicitly after each rebuild.
        /// </summary>
        public List<VariableItem> VariableItems {
            get
            {
                return this.mVariableItems;
            }
            set
            {
                if (value == this.mVariableItems) return;
                this.mVariableItems = value;
                this.NotifyPropertyChange("VariableItems");
            }
        }

        /// <summary>
        /// Local copy of SimuGeneralMethods.IsSimulationStart, set in OnSimulationChange so that
        /// bindings to this window see the change.
        /// </summary>
        public bool IsSimulationStart
        {
            get
            {
                return this.isSimulationStart;
            }
            set
            {
                if (value == this.isSimulationStart)
                {
                    return;
                }
                this.isSimulationStart = value;
                this.NotifyPropertyChange("IsSimulationStart");
            }
        }
        /// <summary>
        /// Holds the chosen system-variable file path only while a load runs. BtnLoad_Click sets it
        /// from the dialog and resets it to null in its finally block.
        /// </summary>
        public string Browse_Filename
        {
            get
            {
                return m_browseFileName;
            }
            set
            {
                if (m_browseFileName != value)
                {
                    m_browseFileName = value;
                    NotifyPropertyChange("Browse_Filename");
                }
            }
        }

        /// <summary>
        /// User-variable counterpart of Browse_Filename, set and cleared by btnLoadUVar_Click.
        /// </summary>
        public string Browse_Filename_Uvar
        {
            get
            {
                return m_browseFileNameUvar;
            }
            set
            {
                if (m_browseFileNameUvar != value)
                {
                    m_browseFileNameUvar = value;
                    NotifyPropertyChange("Browse_Filename_Uvar");
                }
            }
        }

        /// <summary>
        /// Target path of a user-variable save, set and cleared by btnSaveUvar_Click.
        /// </summary>
        public string Browse_Filename_Save_Uvar
        {
            get
            {
                return m_browseSaveFileNameUvar;
            }
            set
            {
                if (m_browseSaveFileNameUvar != value)
                {
                    m_browseSaveFileNameUvar = value;
                    NotifyPropertyChange("Browse_Filename_Save_Uvar");
                }
            }
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// Reads the localized strings from the SimulatorResource resources of this assembly:
        /// message texts, dialog filters, column header text and the JSON class key all come from
        /// here.
        /// </summary>
        private readonly ResourceManager mResourceManager;
        private OpenFileDialog browseDialog;
        private OpenFileDialog browseDialogUvar;
        private SaveFileDialog saveFileDialog;
        private string m_browseFileName;
        private string m_browseFileNameUvar;
        private string m_browseSaveFileNameUvar;
        private readonly SimulatorPlugin mSimulatorPlugin;
        /// <summary>
        /// Header clicked last, kept so its sort arrow can be removed and a second click on the
        /// same header can reverse the direction.
        /// </summary>
        private GridViewColumnHeader ListViewSortColumn = null;
        /// <summary>
        /// Arrow shown on ListViewSortColumn. It is non-null whenever ListViewSortColumn is
        /// non-null, because both are assigned together.
        /// </summary>
        private SortAdorner ListViewSortAdorner = null;
        private List<VariableItem> mVariableItems;
        /// <summary>
        /// Rows whose checkbox is ticked. Delete-selected works on this list, and when it becomes
        /// empty the row buttons are re-enabled. RefreshList clears it.
        /// </summary>
        List<VariableItem> SelectedVariables = new List<VariableItem>();
        private bool isSimulationStart;
        #endregion

        /// <summary>
        /// Builds the window for the given plugin, which is used only for logging through Result.
        /// </summary>
        public Variable(SimulatorPlugin simuPlugin)
        {
            this.InitializeComponent();
            this.mSimulatorPlugin = simuPlugin;
            this.DataContext = this;
            this.mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", Assembly.GetExecutingAssembly());
            // Calling the Closing handler with null arguments serves here and in the other
            // handlers as a plain rebuild of VariableItems from SimuVariables. It must come after
            // InitializeComponent, because RefreshList touches dataPager, lstVariable and
            // SelectAllVariables.
            this.AeVarWindow_Closing(null, null);
        }

        /// <summary>
        /// Scales the scroll area by the ratio of the main window's current height to its
        /// MaxHeight. For example, ActualHeight 600, MaxHeight 1200 and a scrollviewer MaxHeight of
        /// 800 give a height of 400. Any exception, such as having no main window, is swallowed and
        /// the height stays as it was.
        /// </summary>
        private void Scrollviewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                grpVariable.Focus();
                scrollviewer.Height = System.Windows.Application.Current.MainWindow.ActualHeight / System.Windows.Application.Current.MainWindow.MaxHeight * scrollviewer.MaxHeight;
            }
            catch
            {

            }
        }

        /// <summary>
        /// With either Shift key held, the wheel scrolls sideways one line per event: a positive
        /// Delta (wheel pushed away) goes left, and a negative one goes right. Without Shift, this
        /// handler does nothing.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (e.Delta > 0)
                    scrollviewer.LineLeft();
                else
                    scrollviewer.LineRight();
            }
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // A null item makes AddEditVariable create a new variable. The Closing hook rebuilds
            // the list whether the dialog was confirmed or cancelled.
            AddEditVariable window = new AddEditVariable(null) { Owner = this };
            window.Closing += new System.ComponentModel.CancelEventHandler(this.AeVarWindow_Closing);
            window.ShowDialog();
        }

        /// <summary>
        /// Replaces VariableItems with a fresh list copied from SimuVariables, so the setter
        /// notifies bindings. Value is copied only for initialized entries; others show null.
        /// UserAccess is not copied, which is why the edit paths look it up again before opening
        /// the dialog.
        /// </summary>
        private void AeVarWindow_Closing(object sender, CancelEventArgs e)
        {
            this.VariableItems = new List<VariableItem>();
            foreach (VariableEntry variable in SimuGeneralMethods.SimuVariables)
            {
                this.VariableItems.Add(new VariableItem
                {
                    Source = variable.Source,
                    Tag = variable.Tag,
                    Type = variable.Type,
                    FunctionBlock = variable.FunctionBlock,
                    Scope = variable.Scope,
                    Class = variable.Class,
                    Comment = variable.Comment,
                    Value = variable.IsInitialized ? variable.Value : null,
                    OutPutValue = variable.OutputValue,
                    DisplayValue = variable.DisplayValue
                });
            }
            // Rebinds the pager to the new list and resets the checkbox selection.
            this.RefreshList();
        }

        /// <summary>
        /// Each row's Edit button carries its ListViewItem as CommandParameter, and that item's
        /// Content is the row's VariableItem.
        /// </summary>
        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = ((sender as Button).CommandParameter as ListViewItem).Content;
                VariableItem variableItem = (item as VariableItem);
                if (variableItem == null) return;

                // First throws if no shared entry has this Source. The exception is caught below
                // and reported as an edit failure.
                variableItem.UserAccess = SimuGeneralMethods.SimuVariables.First(v => v.Source.Equals(variableItem.Source)).UserAccess;

                AddEditVariable window = new AddEditVariable(variableItem) { Owner = this };
                window.Closing += new System.ComponentModel.CancelEventHandler(this.AeVarWindow_Closing);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                // The localized failure text is logged first, then the exception itself with empty
                // text.
                this.mSimulatorPlugin.Result(EnumLogLevel.errLog, this.mResourceManager.GetString("ERRMSG_FAIL_EDIT"), null, true);
                this.mSimulatorPlugin.Result(EnumLogLevel.errLog, string.Empty, ex);
            }
        }
        /// <summary>
        /// Deletes one variable after confirmation. It first looks up references to the name in the
        /// fieldbus and mapping configurations.
        /// </summary>
        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = ((sender as Button).CommandParameter as ListViewItem).Content;
                VariableItem variableItem = (item as VariableItem);
                if (variableItem == null) return;
                // Entries are matched by Source using case-sensitive Equals. Loaded names are
                // upper-cased, so a file name and an existing lower-case name count as different
                // variables.
                if (VariableItems.Any(v => v.Source.Equals(variableItem.Source)))
                {
                    bool hasRefs;
                    List<VariableReference> varRefs = GetVariableReferences(variableItem.Source, out hasRefs);
                    // With references, the question lists up to five of their paths (see
                    // BuildReferencesMessage). Without them, a plain delete question is shown.
                    string deleteMsg = hasRefs ? BuildReferencesMessage(varRefs, this.mResourceManager) : this.mResourceManager.GetString("QUE_DELETE_VAR");
                    if (RalsanixMessageBox.Show(this.mResourceManager.GetString("MSG_HEADER"), deleteMsg, MessageBoxButton.YesNo, MessageBoxImage.Question, this) == MessageBoxResult.Yes)
                    {
                        if (hasRefs)
                        {
                            // References are removed before the variable itself, and only after
                            // the user answers Yes.
                            RemoveAllReferences(varRefs);
                        }
                        SimuGeneralMethods.SimuVariables.Remove(SimuGeneralMethods.SimuVariables.First(v => v.Source.Equals(variableItem.Source)));
                        // Rebuilds the view list, so the deleted row disappears and the selection
                        // resets.
                        this.AeVarWindow_Closing(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                this.mSimulatorPlugin.Result(EnumLogLevel.errLog, string.Empty, ex);
            }
        }

        /// <summary>
        /// Adds the row's item to SelectedVariables. The Checked event fires only on a change from
        /// unchecked to checked, so one row is not added twice by repeated ticks.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = ((sender as CheckBox).CommandParameter as ListViewItem).Content;
                VariableItem variableItem = (item as VariableItem);
                if (variableItem == null) return;
                if (VariableItems.Any(v => v.Source.Equals(variableItem.Source)))
                {
                    SelectedVariables.Add(variableItem);
                }
                // While anything is selected, every Button in the list's visual tree is disabled
                // and made invisible, so per-row Edit and Delete cannot act during a bulk
                // selection.
                foreach (var button in lstVariable.FindVisualChildren<Button>())
                {
                    button.IsEnabled = false;
                    button.Opacity = 0;
                }
            }
            catch (Exception ex)
            {
                this.mSimulatorPlugin.Result(EnumLogLevel.errLog, string.Empty, ex);
            }

        }
        /// <summary>
        /// Removes the row's item from the selection. Example: tick two rows (count 2) and untick
        /// one (count 1), and the buttons stay hidden; untick the second (count 0) and they come
        /// back.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = ((sender as CheckBox).CommandParameter as ListViewItem).Content;
                VariableItem variableItem = (item as VariableItem);
                if (variableItem == null) return;
                if (this.VariableItems.Any(v => v.Source.Equals(variableItem.Source)))
                {
                    this.SelectedVariables.Remove(variableItem);
                }
                if (this.SelectedVariables.Count == 0)
                {
                    foreach (var button in this.lstVariable.FindVisualChildren<Button>())
                    {
                        button.IsEnabled = true;
                        button.Opacity = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                this.mSimulatorPlugin.Result(EnumLogLevel.errLog, string.Empty, ex);
            }
        }
        /// <summary>
        /// Ticks every checkbox found in lstVariable's visual tree. Each one whose state changes
        /// fires CheckBox_Checked, which fills SelectedVariables.
        /// </summary>
        private void SelectAllVariables_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var checkBox in lstVariable.FindVisualChildren<CheckBox>())
            {
                checkBox.IsChecked = true;
            }
        }
        /// <summary>
        /// Unticks every checkbox in the list. The CheckBox_Unchecked calls that follow empty
        /// SelectedVariables, and the last one restores the row buttons.
        /// </summary>
        private void SelectAllVariables_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (var checkBox in lstVariable.FindVisualChildren<CheckBox>())
            {
                checkBox.IsChecked = false;
            }
        }
        private void ButtonDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            // Asks only when the list has rows. No reference lookup runs on this path; the shared
            // list is cleared directly.
            if (VariableItems.Count > 0 && RalsanixMessageBox.Show(this.mResourceManager.GetString("MSG_HEADER"), this.mResourceManager.GetString("QUE_DELETE_VAR_ALL"), MessageBoxButton.YesNo, MessageBoxImage.Question, this) == MessageBoxResult.Yes)
            {
                // Clears the shared list first and then the view list, before the rebuild replaces
                // VariableItems anyway.
                SimuGeneralMethods.SimuVariables.Clear();
                VariableItems.Clear();
                this.AeVarWindow_Closing(null, null);
            }
        }
        private void BtnDeleteSelected_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no row is ticked. Otherwise it removes each selected entry from
            // the shared list, matched by Source.
            if (SelectedVariables.Count > 0 && RalsanixMessageBox.Show(this.mResourceManager.GetString("MSG_HEADER"), this.mResourceManager.GetString("QUE_DELETE_SELECTED_VAR"), MessageBoxButton.YesNo, MessageBoxImage.Question, this) == MessageBoxResult.Yes)
            {
                foreach (var variable in SelectedVariables)
                {
                    SimuGeneralMethods.SimuVariables.Remove(SimuGeneralMethods.SimuVariables.First(v => v.Source.Equals(variable.Source)));
                }
                // Clearing before unticking the header box means that, if the header was ticked,
                // the Unchecked handlers this triggers find an empty selection and re-enable the
                // row buttons.
                SelectedVariables.Clear();
                SelectAllVariables.IsChecked = false;
                this.AeVarWindow_Closing(null, null);
            }
        }
        /// <summary>
        /// Loads system variables from an encrypted JSON file and merges them into SimuVariables.
        /// The cursor, file path and dialog are reset in finally whatever the outcome.
        /// </summary>
        private async void BtnLoad_Click(object sender, RoutedEventArgs e)
        {
            this.browseDialog = new OpenFileDialog { Filter = $"{this.mResourceManager.GetString("ENCRYPTED_FILE")} {this.mResourceManager.GetString("ENCRYPTED_EXTENSION")}" };
            if (System.Windows.Forms.DialogResult.OK == this.browseDialog.ShowDialog())
            {
                this.Browse_Filename = this.browseDialog.FileName;
                // If the chosen file no longer exists, an error is shown and nothing is loaded.
                if (!File.Exists(this.Browse_Filename))
                {
                    RalsanixMessageBox.Show(this.mResourceManager.GetString("MSG_HEADER"), this.mResourceManager.GetString("ERR_FILE_NOT_EXISTS"), MessageBoxButton.OK, MessageBoxImage.Error, this);
                    return;
                }
                string fileContent = null;
                string decryptedContent = null;

                // The worker closure captures these two locals, so they carry over from one
                // duplicate to the next. Once the user ticks the remember option, later duplicates
                // reuse the last answer without another prompt.
                var msgBoxResult = MessageBoxResult.None;
                bool msgBoxRememberChoice = false;

                try
                {
                    // The wait cursor is set on the UI thread before the work moves to a pool
                    // thread.
                    GeneralMethods.CursorAnimation(CursorState.Wait);
                    // Runs read, decrypt, deserialize and merge off the UI thread. Each
                    // Dispatcher.Invoke inside blocks the worker until its UI action, such as a
                    // dialog, finishes, so prompts appear one at a time in file order.
                    await Task.Run(() =>
                    {
                        fileContent = File.ReadAllText(Browse_Filename);
                        decryptedContent = EncoderDecoder.DecryptCipherTextToPlainText(fileContent); ;
                        SysVariableJson obj = JsonConvert.DeserializeObject<SysVariableJson>(decryptedContent);
                        // The file must be for the project's device type. The return below leaves
                        // only the lambda, so the rebuild and needInit after the await still run.
                        if (!obj.DeviceType.Equals(SimuGeneralMethods.ProjectHeaderData.DeviceType))
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                GeneralMethods.CursorAnimation(CursorState.Arrow);
                                RalsanixMessageBox.Show(this.mResourceManager.GetString("MSG_HEADER"), this.mResourceManager.GetString("ERRMSG_DEVICE_TYPE_MISMATCH"), MessageBoxButton.OK, MessageBoxImage.Error, Application.Current.MainWindow);
                                this.mSimulatorPlugin.Result(EnumLogLevel.errLog, this.mResourceManager.GetString("ERRMSG_FAIL_LOAD_SYS_VAR"), null, true);
                            });
                            return;
                        }
                        // Header versions and the file path are taken from the file before the
                        // SysVar check, so they are replaced even when the file has no variable
                        // list.
                        SimuGeneralMethods.ProjectHeaderData.FwVersion = obj.FwVersion;
                        SimuGeneralMethods.ProjectHeaderData.SeldelinVersion = obj.SeldelinVersion;
                        SimuGeneralMethods.ProjectHeaderData.ProjVersion = obj.FileVersion;
                        SimuGeneralMethods.ProjectHeaderData.SvarFilePath = this.Browse_Filename;

                        if (obj?.SysVar == null)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                GeneralMethods.CursorAnimation(CursorState.Arrow);
                                RalsanixMessageBox.Show(this.mResourceManager.GetString("MSG_HEADER"), this.mResourceManager.GetString("WARN_MSG_SVAR_MISMATCH"), MessageBoxButton.OK, MessageBoxImage.Error, this);
                            });
                            return;
                        }

                        // Names are upper-cased into Source. Type and UserAccess go through
                        // Enum.Parse, which throws on an unknown name; the exception reaches the
                        // catch below, and entries merged before it stay in SimuVariables.
                        foreach (var sVariable in obj.SysVar)
                        {
                            // Class is input when the file's class matches the JSONFILE_KEY_INPUT
                            // resource string, ignoring case; any other value becomes output.
                            VariableEntry tempVar = new VariableEntry()
                            {
                                LocalIndex = sVariable.Index,
                                Source = sVariable.Name.ToUpper(),
                                Type = (VarDataType)Enum.Parse(typeof(VarDataType), sVariable.Type),
                                Comment = sVariable.Description,
                                UserAccess = (SvarAccessType)Enum.Parse(typeof(SvarAccessType), sVariable.UserAccess),
                                Class = sVariable.Class.Equals($"{this.mResourceManager.GetString("JSONFILE_KEY_INPUT")}", StringComparison.OrdinalIgnoreCase) ? VarClass.input : VarClass.output
                            };
                            // When CheckVarLimit returns false the entry is added or merged. When
                            // it returns true, an error naming its type and class is shown and the
                            // entry is skipped.
                            if (!SimuCommonFunctions.CheckVarLimit(tempVar.Class, tempVar.Type, obj.PlatformParams))
                            {
                                // A name that is not yet present is added as a new entry; an
                                // existing name leads to the overwrite question.
                                if (!SimuGeneralMethods.SimuVariables.Any(v => v.Source.Equals(tempVar.Source)))
                                {
                                    SimuGeneralMethods.SimuVariables.Add(tempVar);
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        // The cursor becomes an arrow while the dialog is open and
                                        // goes back to wait afterwards, because the loop
                                        // continues.
                                        if (!msgBoxRememberChoice)
                                        {
                                            GeneralMethods.CursorAnimation(CursorState.Arrow);
                                            msgBoxResult = RalsanixMessageBox.Show(this.mResourceManager.GetString("MSG_HEADER"),
                                                                          this.mResourceManager.GetString("TREE_NODE_VARIABLE") +" " + tempVar.Source + " " + this.mResourceManager.GetString("MSG_ALREADY_EXIST") + "\n" + this.mResourceManager.GetString("MSG_OVERRIDE"),
                                                                          MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                                          this, out msgBoxRememberChoice, false, true);
                                            GeneralMethods.CursorAnimation(CursorState.Wait);
                                        }

                                        // With Yes, the existing object is updated in place, so
                                        // fields not set here keep their current values. With No,
                                        // or with a remembered No, the file entry is dropped.
                                        if (msgBoxResult == MessageBoxResult.Yes)
                                        {
                                            var variable = SimuGeneralMethods.SimuVariables.First(v => v.Source.Equals(tempVar.Source));
                                            variable.LocalIndex = sVariable.Index;
                                            variable.Source = sVariable.Name.ToUpper();
                                            variable.Type = (VarDataType)Enum.Parse(typeof(VarDataType), sVariable.Type);
                                            variable.Comment = sVariable.Description;
                                            variable.UserAccess = (SvarAccessType)Enum.Parse(typeof(SvarAccessType), sVariable.UserAccess);
                                            variable.Class = sVariable.Class.Equals($"{this.mResourceManager.GetString("JSONFILE_KEY_INPUT")}", StringComparison.OrdinalIgnoreCase) ? VarClass.input : VarClass.output;
                                        }
                                    });
                                }
                            }
                            else
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    RalsanixMessageBox.Show(this.mResourceManager.GetString("MSG_HEADER"), string.Format(this.mResourceManager.GetString("ERRMSG_VARIABLE_LIMIT"), tempVar.Type, tempVar.Class),
                                        MessageBoxButton.OK, MessageBoxImage.Error, this);
                                });
                            }
                        }
                        // Platform parameters from the file replace the shared ones once all
                        // entries have been processed.
                        SimuGeneralMethods.PlatformParameters = obj.PlatformParams;

                    });
                    // Back on the UI thread after the await: the view is rebuilt and needInit is
                    // set.
                    this.AeVarWindow_Closing(null, null);
                    SimuGeneralMethods.needInit = true;
                }
                catch (Exception ex)
                {
                    // Exceptions thrown inside Task.Run, such as parse errors, come back through
                    // the await and are logged here.
                    this.mSimulatorPlugin.Result(EnumLogLevel.errLog, this.mResourceManager.GetString("ERRMSG_FAIL_LOAD_SYS_VAR"), null, true);
                    this.mSimulatorPlugin.Result(EnumLogLevel.errLog, string.Empty, ex);
                }
                finally
                {
                    GeneralMethods.CursorAnimation(CursorState.Arrow);
                    this.browseDialog = null;
                    this.Browse_Filename = null;
                }
            }
        }

        /// <summary>
        /// Scrolls the path box by about five units per character so the end of a long path shows.
        /// For example, an 80-character path gives an offset of 400.
        /// </summary>
        private void Txt_FilePath_TextChanged(object sender, TextChangedEventArgs e)
        {
            txtBoxBrowse.ScrollToHorizontalOffset(txtBoxBrowse.Text.Length * 5);
        }

        /// <summary>
        /// Sets the pager's page size from the chosen item's text. The null checks cover
        /// SelectionChanged firing while the window is still loading and dataPager is not yet
        /// assigned. Convert.ToInt16 throws on text that is not a number in range.
        /// </summary>
        private void CmbPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem cbi = cmbPageSize.SelectedItem as ComboBoxItem;
            if (cbi != null && dataPager != null)
            {
                dataPager.ItemsPerPage = Convert.ToInt16(cbi.Content.ToString());
            }
        }

        /// <summary>
        /// Double-clicking a row depends on the simulation state. While it runs, only
        /// function-class rows react, and they open FunctionOutputParam. When it is stopped, any
        /// row opens the same edit dialog as the Edit button.
        /// </summary>
        private void OnGridRowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var item = ((sender as ListViewItem).Content);
                VariableItem variableItem = (item as VariableItem);
                if (variableItem == null) return;
                if (SimuGeneralMethods.IsSimulationStart && variableItem.Class == VarClass.function)
                {
                    new FunctionOutputParam(variableItem) { Owner = this }.ShowDialog();
                }
                else if (!SimuGeneralMethods.IsSimulationStart)
                {
                    // UserAccess is copied from the shared entry because the rebuilt VariableItem
                    // does not carry it. First throws if the name is missing, and the catch logs
                    // that.
                    variableItem.UserAccess = SimuGeneralMethods.SimuVariables.First(v => v.Source.Equals(variableItem.Source)).UserAccess;

                    AddEditVariable window = new AddEditVariable(variableItem);
                    window.Closing += new System.ComponentModel.CancelEventHandler(this.AeVarWindow_Closing);
                    window.Owner = this;
                    window.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                this.mSimulatorPlugin.Result(EnumLogLevel.errLog, string.Empty, ex);
            }
        }

        /// <summary>
        /// Sorts by the VariableItem property whose name is in the header's Tag. It reads the
        /// values by reflection into a new collection for the pager, so VariableItems keeps its
        /// order and the next RefreshList shows the unsorted order again.
        /// </summary>
        private void LstVariableColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var columnHeader = sender as GridViewColumnHeader;
                string sortBy = columnHeader.Tag.ToString();
                if (ListViewSortColumn != null)
                {
                    // Removes the previous arrow and any sort descriptions before a new arrow is
                    // added.
                    AdornerLayer.GetAdornerLayer(ListViewSortColumn).Remove(ListViewSortAdorner);
                    lstVariable.Items.SortDescriptions.Clear();
                }

                // Example: the first click on a header sorts ascending, a second click on it sorts
                // descending, and a third sorts ascending again. Clicking a different header
                // always starts ascending.
                ListSortDirection newDir = ListSortDirection.Ascending;
                if (ListViewSortColumn == columnHeader && ListViewSortAdorner.Direction == newDir)
                    newDir = ListSortDirection.Descending;

                ListViewSortColumn = columnHeader;
                ListViewSortAdorner = new SortAdorner(ListViewSortColumn, newDir);
                AdornerLayer.GetAdornerLayer(ListViewSortColumn).Add(ListViewSortAdorner);

                if (newDir == ListSortDirection.Ascending)
                    dataPager.ItemsSource = new ObservableCollection<object>(VariableItems.OrderBy(x => x.GetType().GetProperty(sortBy).GetValue(x, null)));
                else
                    dataPager.ItemsSource = new ObservableCollection<object>(VariableItems.OrderByDescending(x => x.GetType().GetProperty(sortBy).GetValue(x, null)));
            }
            catch (Exception ex)
            {
                this.mSimulatorPlugin.Result(EnumLogLevel.errLog, string.Empty, ex);
            }
        }

        /// <summary>
        /// The output value box turns red whenever its text changes, including changes from
        /// bindings.
        /// </summary>
        private void OutputValueTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            (sender as TextBox).Foreground = Brushes.Red;
        }

        /// <summary>
        /// Loads user variables the same way BtnLoad_Click loads system variables. The differences
        /// are the error texts, a separate check for an empty list, Class parsed directly as a
        /// VarClass name, and UVarAccess also set when an entry is overwritten.
        /// </summary>
        private async void btnLoadUVar_Click(object sender, RoutedEventArgs e)
        {
            this.browseDialogUvar = new OpenFileDialog { Filter = $"{this.mResourceManager.GetString("ENCRYPTED_FILE")} {this.mResourceManager.GetString("ENCRYPTED_EXTENSION")}" };
            if (System.Windows.Forms.DialogResult.OK == browseDialogUvar.ShowDialog())
            {

                this.Browse_Filename_Uvar = this.browseDialogUvar.FileName;
                if (!File.Exists(Browse_Filename_Uvar))
                {
                    RalsanixMessageBox.Show(this.mResourceManager.GetString("MSG_HEADER"), this.mResourceManager.GetString("ERR_FILE_NOT_EXISTS"), MessageBoxButton.OK, MessageBoxImage.Error, this);
                    return;
                }
                string fileContent = null;
                string decryptedContent = null;

                var msgBoxResult = MessageBoxResult.None;
                bool msgBoxRememberChoice = false;

                try
                {
                    GeneralMethods.CursorAnimation(CursorState.Wait);
                    await Task.Run(() =>
                    {
                        fileContent = File.ReadAllText(Browse_Filename_Uvar);
                        decryptedContent = EncoderDecoder.DecryptCipherTextToPlainText(fileContent); ;
                        UsrVariableJson obj = JsonConvert.DeserializeObject<UsrVariableJson>(decryptedContent);
                        if (!obj.DeviceType.Equals(SimuGeneralMethods.ProjectHeaderData.DeviceType))
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                GeneralMethods.CursorAnimation(CursorState.Arrow);
                                RalsanixMessageBox.Show(this.mResourceManager.GetString("MSG_HEADER"), this.mResourceManager.GetString("ERRMSG_DEVICE_TYPE_UVAR_MISMATCH"), MessageBoxButton.OK, MessageBoxImage.Error, Application.Current.MainWindow);
                                this.mSimulatorPlugin.Result(EnumLogLevel.errLog, this.mResourceManager.GetString("ERRMSG_FAIL_LOAD_USR_VAR"), null, true);
                            });
                            return;
                        }
                        SimuGeneralMethods.ProjectHeaderData.FwVersion = obj.FwVersion;
                        SimuGeneralMethods.ProjectHeaderData.SeldelinVersion = obj.SeldelinVersion;
                        SimuGeneralMethods.ProjectHeaderData.ProjVersion = obj.FileVersion;
                        // The user-variable file path is stored in the same SvarFilePath field the
                        // system-variable load uses.
                        SimuGeneralMethods.ProjectHeaderData.SvarFilePath = this.Browse_Filename_Uvar;

                        if (obj?.UsrVar == null)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                GeneralMethods.CursorAnimation(CursorState.Arrow);
                                RalsanixMessageBox.Show(this.mResourceManager.GetString("MSG_HEADER"), this.mResourceManager.GetString("WARN_MSG_UVAR_MISMATCH"), MessageBoxButton.OK, MessageBoxImage.Error, this);
                            });
                            return;
                        }
                        // A file with zero user variables shows an information message and merges
                        // nothing, but the header values above have already been replaced.
                        if (obj.UsrVar.Count == 0)
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                GeneralMethods.CursorAnimation(CursorState.Arrow);
                                RalsanixMessageBox.Show(this.mResourceManager.GetString("MSG_HEADER"), this.mResourceManager.GetString("ERR_MSG_NOUVAR"), MessageBoxButton.OK, MessageBoxImage.Information, this);
                            });
                            return;
                        }
                        foreach (var uVariable in obj.UsrVar)
                        {
                            // Enum.Parse here needs the file's class, type and access text to
                            // match enum names exactly; otherwise it throws and the load is
                            // reported as failed.
                            VariableEntry tempVar = new VariableEntry()
                            {
                                LocalIndex = uVariable.Index,
                                Source = uVariable.Name.ToUpper(),
                                Type = (VarDataType)Enum.Parse(typeof(VarDataType), uVariable.Type),
                                Comment = uVariable.Description,
                                UserAccess = (SvarAccessType)Enum.Parse(typeof(SvarAccessType), uVariable.UserAccess),
                                Class = (VarClass)Enum.Parse(typeof(VarClass), uVariable.Class),
                            };
                            // The same limit rule as for system variables applies: on false the
                            // entry is merged, on true it is skipped with an error.
                            if (!SimuCommonFunctions.CheckVarLimit(tempVar.Class, tempVar.Type, obj.PlatformParams))
                            {
                                if (!SimuGeneralMethods.SimuVariables.Any(v => v.Source.Equals(tempVar.Source)))
                                {
                                    SimuGeneralMethods.SimuVariables.Add(tempVar);
                                }
                                else
                                {
                                    // Duplicate handling matches the system-variable load,
                                    // including the remembered answer.
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        if (!msgBoxRememberChoice)
                                        {
                                            GeneralMethods.CursorAnimation(CursorState.Arrow);
                                            msgBoxResult = RalsanixMessageBox.Show(this.mResourceManager.GetString("MSG_HEADER"),
                                                                          this.mResourceManager.GetString("TREE_NODE_VARIABLE") +" " + tempVar.Source + " " + this.mResourceManager.GetString("MSG_ALREADY_EXIST") + "\n" + this.mResourceManager.GetString("MSG_OVERRIDE"),
                                                                          MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                                          this, out msgBoxRememberChoice, false, true);
                                            GeneralMethods.CursorAnimation(CursorState.Wait);
                                        }

                                        if (msgBoxResult == MessageBoxResult.Yes)
                                        {
                                            var variable = SimuGeneralMethods.SimuVariables.First(v => v.Source.Equals(tempVar.Source));
                                            variable.LocalIndex = uVariable.Index;
                                            variable.Source = uVariable.Name.ToUpper();
                                            variable.Type = (VarDataType)Enum.Parse(typeof(VarDataType), uVariable.Type);
                                            variable.Comment = uVariable.Description;
                                            // On overwrite, access and class are taken from the
                                            // file, as for a new entry.
                                            variable.UVarAccess = (SvarAccessType)Enum.Parse(typeof(SvarAccessType), uVariable.UserAccess);
                                            variable.UserAccess = (SvarAccessType)Enum.Parse(typeof(SvarAccessType), uVariable.UserAccess);
                                            variable.Class = (VarClass)Enum.Parse(typeof(VarClass), uVariable.Class);
                                        }
                                    });
                                }
                            }
                            else
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    RalsanixMessageBox.Show(this.mResourceManager.GetString("MSG_HEADER"), string.Format(this.mResourceManager.GetString("ERRMSG_VARIABLE_LIMIT"), tempVar.Type, tempVar.Class),
                                          MessageBoxButton.OK, MessageBoxImage.Error, this);
                                });
                            }
                        }
                        // Platform parameters from the file replace the shared ones after the
                        // loop.
                        SimuGeneralMethods.PlatformParameters = obj.PlatformParams;
                    });
                    // Back on the UI thread, the view is rebuilt and needInit is set, even when
                    // the worker returned early.
                    this.AeVarWindow_Closing(null, null);
                    SimuGeneralMethods.needInit = true;
                }
                catch (Exception ex)
                {
                    this.mSimulatorPlugin.Result(EnumLogLevel.errLog, this.mResourceManager.GetString("ERRMSG_FAIL_LOAD_USR_VAR"), null, true);
                    this.mSimulatorPlugin.Result(EnumLogLevel.errLog, string.Empty, ex);
                }
                finally
                {
                    GeneralMethods.CursorAnimation(CursorState.Arrow);
                    this.browseDialogUvar = null;
                    this.Browse_Filename_Uvar = null;
                }
            }
        }

        /// <summary>
        /// Writes the user-class variables, together with the project header and platform
        /// parameters, as indented JSON, then encrypts it and writes it to the chosen file,
        /// replacing its contents.
        /// </summary>
        private void btnSaveUvar_Click(object sender, RoutedEventArgs e)
        {
            this.saveFileDialog = new SaveFileDialog { Filter = $"{this.mResourceManager.GetString("ENCRYPTED_FILE")} {this.mResourceManager.GetString("ENCRYPTED_EXTENSION")}" };
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.Browse_Filename_Save_Uvar = this.saveFileDialog.FileName;
                try
                {
                    GeneralMethods.CursorAnimation(CursorState.Wait);
                    var varList = SimuGeneralMethods.SimuVariables.ToList();
                    // Index is renumbered from 0 over the user-class entries only, in
                    // SimuVariables order. For example, with entries A (input), B (user) and C
                    // (user), B gets 0 and C gets 1.
                    var uVarList = SimuGeneralMethods.SimuVariables.Where(v => v.Class == VarClass.uservariable).Select((v, index) => new UsrVariable { Index = index, Name = v.Source, Description = v.Comment, Type = v.Type.ToString(), Class = v.Class.ToString(), UserAccess = v.UserAccess.ToString() }).ToList();
                    string encryptedString = EncoderDecoder.EncryptPlainTextToCipherText(JsonConvert.SerializeObject(new UsrVariableJson
                    {
                        DeviceType = SimuGeneralMethods.ProjectHeaderData.DeviceType,
                        FwVersion = SimuGeneralMethods.ProjectHeaderData.FwVersion,
                        FileVersion = SimuGeneralMethods.ProjectHeaderData.ProjVersion,
                        SeldelinVersion = SimuGeneralMethods.ProjectHeaderData.SeldelinVersion,
                        PlatformParams = SimuGeneralMethods.PlatformParameters,
                        UsrVar = uVarList
                    }, Formatting.Indented));
                    File.WriteAllText(saveFileDialog.FileName, encryptedString);
                    // The success message appears only after WriteAllText has returned without an
                    // exception.
                    RalsanixMessageBox.Show(this.mResourceManager.GetString("MSG_HEADER"), this.mResourceManager.GetString("STR_SAVE_UVAR_SUCCESS"), MessageBoxButton.OK, MessageBoxImage.Success);
                    this.mSimulatorPlugin.Result(EnumLogLevel.infoLog, this.mResourceManager.GetString("STR_SAVE_UVAR_SUCCESS"), null, true);
                }
                catch (Exception ex)
                {
                    // Any failure while encrypting or writing is reported as a user-variable save
                    // failure.
                    this.mSimulatorPlugin.Result(EnumLogLevel.errLog, this.mResourceManager.GetString("ERRMSG_FAIL_SAVE_USR_VAR"), null, true);
                    this.mSimulatorPlugin.Result(EnumLogLevel.errLog, string.Empty, ex);
                }
                finally
                {
                    GeneralMethods.CursorAnimation(CursorState.Arrow);
                    this.saveFileDialog = null;
                    this.Browse_Filename_Save_Uvar = null;
                }
            }
        }

        /// <summary>
        /// Builds the delete question for a referenced variable. It lists at most five reference
        /// paths, one per line, with a null path shown as an empty line. For example, eight
        /// references list five paths, then the MSG_PATTERN_VAR_REFS_MORE text with a remaining
        /// count of 3, and the outer pattern receives the total of 8.
        /// </summary>
        public static string BuildReferencesMessage(List<VariableReference> varRefs, ResourceManager resourceManager)
        {
            int messageCount = Math.Min(5, varRefs.Count);
            string pathOutput = string.Join(Environment.NewLine, varRefs.Take(messageCount).Select(r => r.Path ?? ""));
            if (varRefs.Count > 5)
            {
                pathOutput += String.Format(resourceManager.GetString("MSG_PATTERN_VAR_REFS_MORE"), Environment.NewLine, varRefs.Count - 5);
            }
            return String.Format(resourceManager.GetString("MSG_PATTERN_VAR_REFS"), Environment.NewLine, Environment.NewLine, varRefs.Count, Environment.NewLine, pathOutput);
        }

        /// <summary>
        /// Combines the references to varName from five configuration searches, in the order
        /// written. hasRefs is true when at least one reference is found.
        /// </summary>
        public static List<VariableReference> GetVariableReferences(string varName, out bool hasRefs)
        {
            List<VariableReference> varRefs = J1939.SearchVarReferences(varName)
                .Concat(CANOpen.SearchVarReferences(varName))
                .Concat(ProfinetConfig.SearchVarReferences(varName))
                .Concat(EthernetIPConfig.SearchVarReferences(varName))
                .Concat(RFTeleMapping.SearchVarReferences(varName))
                .ToList();
            hasRefs = varRefs != null && varRefs.Count > 0;
            return varRefs;
        }

        /// <summary>
        /// Removes references one location at a time. Within a location it goes from the highest
        /// Index down, so positions still waiting to be removed do not shift.
        /// </summary>
        public static void RemoveAllReferences(List<VariableReference> varRefs)
        {
            // Example: with indices 2 and 5 in one list, removing 5 first leaves 2 in place;
            // removing 2 first would move the second reference to 4 before its own removal.
            foreach (var cs in varRefs.GroupBy(v => v.Location))
            {
                foreach (var r in cs.OrderByDescending(v => v.Index))
                {
                    // remove last item first, so that index stays correct
                    r.Remove();
                }
            }
        }

        /// <summary>
        /// Binds the pager to a new collection copied from VariableItems, so later changes to
        /// VariableItems do not reach the pager until the next call. Any active sort order is lost.
        /// </summary>
        private void RefreshList()
        {
            dataPager.ItemsSource = new ObservableCollection<object>(VariableItems);
            lstVariable.Items.Refresh();
            // Unticking the header box may start SelectAllVariables_Unchecked; the selection list
            // is cleared right after anyway.
            this.SelectAllVariables.IsChecked = false;
            SelectedVariables.Clear();
        }
        /// <summary>
        /// Called when the simulation starts or stops. It switches the window between read-only
        /// simulation mode and edit mode.
        /// </summary>
        internal void OnSimulationChange()
        {
            IsSimulationStart = SimuGeneralMethods.IsSimulationStart;
            // The output column comes from a XAML resource; the Contains checks below compare it
            // with the columns already in the grid.
            var newColumn = mainGrid.TryFindResource("gridViewOutputColumnResource") as GridViewColumn;
            if (IsSimulationStart)
            {
                // A width of 0 hides the Edit and Delete columns, and turning off hit testing
                // blocks clicks on Add and Delete All.
                clEdit.Width = 0;
                clDelete.Width = 0;
                btnAdd.IsHitTestVisible = false;
                btnDeleteAll.IsHitTestVisible = false;
                if (!grdView.Columns.Contains(newColumn) || IsSimulationStart)
                {
                    // The output column goes right after the column whose header equals the
                    // localized initial-value text. If no header matches, the column is not added.
                    var column = grdView.Columns.FirstOrDefault(x => x.Header?.ToString().Equals($"{this.mResourceManager.GetString("HEADER_INITIAL_VALUE")}") == true);
                    // Copies each shared entry's current OutputValue into the row with the same
                    // Source; rows without a match are skipped.
                    foreach (var item in SimuGeneralMethods.SimuVariables)
                    {
                        VariableItem value = VariableItems.FirstOrDefault(x => x.Source.Equals(item.Source));
                        if (value != null) { value.OutPutValue = item.OutputValue; }
                    }
                    if (column != null && !grdView.Columns.Contains(newColumn))
                    {
                        // Example: with the initial-value column at index 4, the output column is
                        // inserted at index 5.
                        grdView.Columns.Insert(grdView.Columns.IndexOf(column) + 1, newColumn);
                    }
                }
            }
            else
            {
                // Leaving simulation mode restores both action columns to width 30, re-enables Add
                // and Delete All, and removes the output column if it is present.
                clEdit.Width = 30;
                clDelete.Width = 30;
                btnAdd.IsHitTestVisible = true;
                btnDeleteAll.IsHitTestVisible = true;
                if (grdView.Columns.Contains(newColumn))
                {
                    grdView.Columns.Remove(newColumn);
                }
            }
        }
    }
}
