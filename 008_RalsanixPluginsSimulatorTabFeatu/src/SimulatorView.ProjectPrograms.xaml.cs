using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using Newtonsoft.Json;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Common.SimuResource;
using Ralsanix.PluginLoader;
using WinForms = System.Windows.Forms;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public partial class SimulatorView
    {
        /// <summary>
        /// Programs with Id 1 are the setup and main programs every project has: they are kept.
        /// </summary>
        private const byte DEFAULT_PROGRAM_ID = 1;

        private void BtnOpenProj_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new WinForms.OpenFileDialog
            {
                Filter = $"{mResourceManager.GetString("SELDELIN_FILE")} {mResourceManager.GetString("SELDELIN_FILE_EXTENSION")}"
            };
            // A cancelled dialog leaves the open project as it is.
            if (dialog.ShowDialog() != WinForms.DialogResult.OK) return;

            try
            {
                var cipherText = File.ReadAllText(dialog.FileName);
                // An empty or whitespace-only file gives null without decrypting, and so does JSON
                // "null". Both are reported before ResetSimuData, so the open project stays
                // loaded.
                var project = string.IsNullOrWhiteSpace(cipherText) ? null :
                    JsonConvert.DeserializeObject<ProjectFileJson>(EncoderDecoder.DecryptCipherTextToPlainText(cipherText), GeneralMethods.JsonSerializerSettings);
                if (project == null)
                {
                    mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERRMSG_EMPTY_OPEN_PROJECT"), null, true);
                    return;
                }

                // Reset first: AddRange appends, so without it the previous project's variables
                // and programs would stay in the lists.
                SimuGeneralMethods.ResetSimuData();
                SimuGeneralMethods.ProjectHeaderData = project.ProjectHeaderData;
                SimuGeneralMethods.PlatformParameters = project.PlatformParams;
                SimuGeneralMethods.SimuVariables.AddRange(project.SimuVariables);
                SimuGeneralMethods.SimuSettings = project.SimuSettings;
                SimuGeneralMethods.SimuPrograms.AddRange(project.SimuPrograms);
                SimuGeneralMethods.FieldBus = project.FieldBus;
                SimuGeneralMethods.RFTelegram = project.RFTelegram;
                SimuGeneralMethods.SimuHex = project.SimuHexData;
                SimuGeneralMethods.UpdateSimuProgramData(out _);
                // A program saved empty has no text to rebuild its document from.
                SimuGeneralMethods.SimuPrograms.ForEach(p => p.Document ??= new FlowDocument());

                ProjectOpened(dialog.FileName);
                // The hash is of the file text as read, that is the cipher text, not the decrypted
                // JSON.
                SimuGeneralMethods.LastSavedFileHash = SimuGeneralMethods.ComputeSHA256Hash(cipherText);
                mSimulatorPlugin.Result(EnumLogLevel.INFO, mResourceManager.GetString("MSG_PROJECT_LOADED"));
            }
            catch (Exception ex)
            {
                // A failure after ResetSimuData leaves the data partly filled, and ProjectOpened
                // is not called.
                mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERRMSG_FAIL_OPEN_PROJECT"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex, false);
            }
        }

        /// <summary>
        /// Empties the project data for a new project: the setup and main programs, nothing else.
        /// </summary>
        internal void ResetProject()
        {
            SimuGeneralMethods.ResetSimuData();
            // The setup and main programs both have Id 1 and differ only by Type. The remove
            // handlers skip Id 1, so both always stay.
            SimuGeneralMethods.SimuPrograms.Add(new Program { Id = DEFAULT_PROGRAM_ID, Name = mResourceManager.GetString("TREE_NODE_SETUP_PROGRAM"), Type = ProgramType.setup, Document = new FlowDocument() });
            SimuGeneralMethods.SimuPrograms.Add(new Program { Id = DEFAULT_PROGRAM_ID, Name = mResourceManager.GetString("TREE_NODE_MAIN_PROGRAM"), Type = ProgramType.main, Document = new FlowDocument() });
        }

        /// <summary>
        /// Makes the project in SimuGeneralMethods the open one: fresh editor tabs and tree, UI enabled.
        /// </summary>
        internal void ProjectOpened(string projectFile)
        {
            SimuGeneralMethods.CurrentProjectFile = projectFile;
            // The engine gets the project's platform parameters before its next build or run.
            SimuGeneralMethods.needInit = true;
            openTabs.Clear();
            // Setting the same list again would not change DataContext. Clearing it first makes
            // the tab control rebind to the current contents of openTabs.
            tabDynamic.DataContext = null;
            tabDynamic.DataContext = openTabs;
            RefreshProgramTree();
            EnableDisableUIElements(true);
            OpenTabsIfNot();
        }

        private void RefreshProgramTree()
        {
            foreach (var group in ((BaseViewModel)treeProjectStruct.DataContext).ProgramGroups)
            {
                group.RefreshExpandedGroups();
            }
        }

        /// <summary>
        /// Asks for a program name; null when cancelled or when the name is not usable.
        /// </summary>
        private string AskProgramName(string current)
        {
            var dialog = new InputDialog
            {
                Owner = Window.GetWindow(this),
                Title = mResourceManager.GetString("MSG_HEADER"),
                Question = mResourceManager.GetString("INFOMSG_PROGRAM_NAME"),
                Answer = current
            };
            dialog.DesignUI();
            if (dialog.ShowDialog() != true) return null;
            // Surrounding spaces are dropped, so " Main " is taken as "Main".
            var name = dialog.Answer.Trim();
            // An empty or unchanged name returns null without a message. Next, the name must match
            // the pattern: "Main_2" passes, "2Main" and "My Prog" fail. The duplicate test ignores
            // case, so a rename that changes only letter case matches the program itself and is
            // refused.
            if (name.Length == 0 || name == current) return null;

            // The name becomes the WPF Name of the program's tab and editor.
            if (!Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$") ||
                SimuGeneralMethods.SimuPrograms.Any(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), $"{name} {mResourceManager.GetString("MSG_ALREADY_EXIST")}\n{mResourceManager.GetString("INFOMSG_PROGRAM_NAME")}",
                    MessageBoxButton.OK, MessageBoxImage.Error, Window.GetWindow(this));
                return null;
            }
            return name;
        }

        private void SmAdd_Click(object sender, RoutedEventArgs e)
        {
            var name = AskProgramName(string.Empty);
            if (name == null) return;

            // Max throws on an empty program list.
            SimuGeneralMethods.SimuPrograms.Add(new Program
            {
                Id = (byte)(SimuGeneralMethods.SimuPrograms.Max(p => (int)p.Id) + 1),
                Name = name,
                Type = ProgramType.main,
                Document = new FlowDocument()
            });
            RefreshProgramTree();
        }

        private void SmUpdate_Click(object sender, RoutedEventArgs e)
        {
            var program = SimuGeneralMethods.SimuPrograms.Find(FindProgramAddEntry);
            var name = program == null ? null : AskProgramName(program.Name);
            // Also returns when no program matched the predicate.
            if (name == null) return;

            var tab = openTabs.Find(FindTabUpdateVar);
            if (tab != null)
            {
                var rtb = FindRichTextBox(tab);
                // The Header must follow the program name, because RemoveProgram finds a program's
                // tab by its Header.
                tab.Header = name;
                tab.Name = name;
                rtb.Name = mResourceManager.GetString("RICHTEXT_PREFIX") + name;
            }
            program.Name = name;
            RefreshProgramTree();
        }

        private void SmRemove_Click(object sender, RoutedEventArgs e)
        {
            var program = SimuGeneralMethods.SimuPrograms.Find(FindProgramAddEntry);
            // Programs with Id 1 are never removed. For them, and when none matched, no
            // confirmation is asked.
            if (program == null || program.Id == DEFAULT_PROGRAM_ID ||
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_CONFIRM_DELETE"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question, Window.GetWindow(this)) != MessageBoxResult.Yes) return;

            RemoveProgram(program);
            RefreshProgramTree();
        }

        private void SmRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            if (RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("MSG_CONFIRM_DELETE_ALL"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question, Window.GetWindow(this)) != MessageBoxResult.Yes) return;

            // ToList copies the list first, because RemoveProgram removes from SimuPrograms, and
            // changing a List while enumerating it throws.
            SimuGeneralMethods.SimuPrograms.Where(p => p.Id != DEFAULT_PROGRAM_ID).ToList().ForEach(RemoveProgram);
            RefreshProgramTree();
        }

        private void RemoveProgram(Program program)
        {
            // Matched by Header against the name; a tab whose Header differs from the program name
            // stays open.
            var tab = openTabs.Find(t => t.Header.Equals(program.Name));
            if (tab != null)
            {
                openTabs.Remove(tab);
                // Rebind so that the tab control drops the removed tab; see ProjectOpened.
                tabDynamic.DataContext = null;
                tabDynamic.DataContext = openTabs;
            }
            SimuGeneralMethods.SimuPrograms.Remove(program);
        }
    }
}
