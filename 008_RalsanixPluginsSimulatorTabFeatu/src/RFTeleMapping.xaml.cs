/*
 * A WPF window that edits a working copy of the global RF telegram mapping features and writes
 * them back on save. The constructor clones the shared feature list into Features. It adds a
 * default feature when that list is empty, then subscribes ShowPage to the ShowPage event of every
 * feature and of both its telegrams. ShowPage swaps the displayed page and, for telegram pages,
 * arms saveCallback with an unsaved-changes prompt. Tree clicks and window closing hand that
 * callback to shared helpers, and closing also unsubscribes the events. The static Save rebuilds
 * record bytes, replaces the global list with clones and can write the project file.
 */
using Ralsanix.Common;
using Ralsanix.Common.SimuResource;
using Ralsanix.PluginLoader;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Input;
using static Ralsanix.Common.SimuGeneralMethods;
using static Ralsanix.Common.SimuResource.SimuTools;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public partial class RFTeleMapping : Window, INotifyPropertyChanged
    {
        private readonly ResourceManager mResourceManager;
        private readonly SimulatorView mSimulatorView;
        /// <summary>
        /// Null while no telegram page is shown; otherwise it asks whether to save the open page,
        /// and it is set only in ShowPage.
        /// </summary>
        private Func<MessageBoxResult> saveCallback;
        public readonly SimulatorPlugin mSimulatorPlugin;
        private ObservableCollection<RFTeleMappingFeature> mFeatures;
        private string mGroupHeader;
        public ObservableCollection<RFTeleMappingFeature> Features
        {
            get { return mFeatures; }
            set
            {
                // Reference comparison, so only assigning a different collection instance raises
                // the change notification.
                if (value == mFeatures) return;
                mFeatures = value;
                NotifyPropertyChange("Features");
            }
        }
        public string GroupHeader
        {
            get { return mGroupHeader; }
            set
            {
                if (value == mGroupHeader) return;
                mGroupHeader = value;
                NotifyPropertyChange("GroupHeader");
            }
        }
        public RFTeleMapping(SimulatorPlugin simuPlugin, SimulatorView simulatorView)
        {
            InitializeComponent();
            mSimulatorPlugin = simuPlugin;
            mSimulatorView = simulatorView;
            // Bindings in the XAML resolve Features and GroupHeader against this window itself.
            DataContext = this;
            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", Assembly.GetExecutingAssembly());
            // Features must be set before AddRequiredFeatures, which counts and iterates it. Edits
            // go to clones, so the global list stays unchanged until Save.
            Features = CopyFeatures();
            AddRequiredFeatures();
            GroupHeader = mResourceManager.GetString("HEADER_CONFIGURATION");
            Closing += WindowClosing;
        }
        private ObservableCollection<RFTeleMappingFeature> CopyFeatures()
        {
            ObservableCollection<RFTeleMappingFeature> features = new ObservableCollection<RFTeleMappingFeature>();
            SimuGeneralMethods.RFTelegram.RFTeleMappingFeatures.ForEach(x => features.Add(x.Clone() as RFTeleMappingFeature));
            return features;
        }

        private void AddRequiredFeatures()
        {
            // Captured before AddRFTeleFeature may add a default feature, so Parent links are
            // reassigned only for features that came from the cloned list.
            bool hasPresetFeatures = Features.Count > 0;
            if (!hasPresetFeatures)
            {
                mSimulatorView.AddRFTeleFeature(mResourceManager.GetString("HEADER_RF_TELEGRAM_MAPPING"), Features);

            }
            foreach (RFTeleMappingFeature feature in Features)
            {
                if (hasPresetFeatures)
                {
                    // Points each telegram of a cloned feature back at the clone that now owns it.
                    feature.TransmitTelegram.Parent = feature;
                    feature.ReceiveTegram.Parent = feature;
                }
                feature.ShowPage += ShowPage;
                feature.TransmitTelegram.ShowPage += ShowPage;
                feature.ReceiveTegram.ShowPage += ShowPage;
            }
        }
        /// <summary>
        /// Exact mirror of the subscriptions made in AddRequiredFeatures; passed to
        /// HandleToolClosing so it runs as the window closes.
        /// </summary>
        private void UnsubscribeFeatureEvents()
        {
            foreach (RFTeleMappingFeature feature in Features)
            {
                feature.ShowPage -= ShowPage;
                feature.TransmitTelegram.ShowPage -= ShowPage;
                feature.ReceiveTegram.ShowPage -= ShowPage;
            }
        }

        public static List<VariableReference> SearchVarReferences(string varName)
        {
            List<VariableReference> variableReferences = new List<VariableReference>();
            if (SimuGeneralMethods.RFTelegram == null || SimuGeneralMethods.RFTelegram.RFTeleMappingFeatures?.Count == 0) return variableReferences;

            // Each exact name match yields one reference with Path "RF Telegram -> <item name>"
            // and the variable's position in TeleVars. For example, TeleVars [A, B, A] searched
            // for "A" gives indexes 0 and 2.
            foreach (var feature in SimuGeneralMethods.RFTelegram.RFTeleMappingFeatures)
                foreach (var tele in feature.FeatureItems)
                    for (int index = 0; index < tele.TeleVars.Count; index++)
                        if (tele.TeleVars[index].Variable.Equals(varName)) // Exact match
                            variableReferences.Add(new VariableReference
                            {
                                Path = String.Join(VariableReference.PathSeparator, new[] { "RF Telegram", tele.Name }),
                                Name = varName,
                                Index = index,
                                Location = tele.TeleVars
                            });
            return variableReferences;
        }
        /// <summary>
        /// A null sender resets to the configuration header with no page. A feature shows only its
        /// name, while a telegram item opens an RFTelegramInfo page. Any other sender type leaves
        /// everything unchanged.
        /// </summary>
        public void ShowPage(object sender)
        {
            try
            {
                if (sender == null)
                {
                    pageContainer.Content = null;
                    saveCallback = null;
                    GroupHeader = mResourceManager.GetString("HEADER_CONFIGURATION");
                    return;
                }

                if (sender is RFTeleMappingFeature)
                {
                    GroupHeader = (sender as RFTeleMappingFeature).Name;
                    pageContainer.Content = null;
                    saveCallback = null;
                }
                else if (sender is IRFTeleMappingFeatureItem)
                {
                    RFTelegramInfo rftelegramInfo = new RFTelegramInfo(this, sender as IRFTeleMappingFeatureItem);
                    pageContainer.Content = rftelegramInfo;
                    GroupHeader = (sender as IRFTeleMappingFeatureItem).Name;
                    // The lambda captures this page instance, so a later prompt checks and saves
                    // exactly the page being left.
                    saveCallback = () => { return SimuTools.PromptSaveChanges(rftelegramInfo.HasUnsavedChanges, rftelegramInfo.SaveData); };
                }
            }
            catch (Exception err)
            {
                // Each failure is logged twice: first a user-facing message with the flag true,
                // then the exception itself with an empty message and the flag false.
                mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_LOAD_PAGE"), null, true);
                mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, err, false);
            }
        }

        private void TreeMain_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The helper receives the current saveCallback so it can prompt about unsaved telegram
            // changes before the tree selection moves.
            SimuTools.HandlePageSelectionChange(treeMain, e, saveCallback);
        }
        public static void Save(List<RFTeleMappingFeature> features, SimulatorView simuView, SimulatorPlugin simuPlugin, ResourceManager resourceManager, bool saveProjectFile)
        {
            try
            {
                for (int index = 0; index < features.Count; index++)
                {
                    // Each feature builds its record bytes first. A null or empty result is logged
                    // with the feature's name, but the loop and the save continue.
                    features[index].FillRecordStructure();
                    if (features[index].RecordBytes == null || features[index].RecordBytes.Count == 0)
                        simuPlugin.Result(EnumLogLevel.Error, string.Format(resourceManager.GetString("ERROR_FAILED_RECORD_STRUCTURE_RF_TELEGRAM"), features[index].Name), null, true);
                }
                // Stores clones, so further edits in the window do not alter the saved global
                // data.
                SimuGeneralMethods.RFTelegram.RFTeleMappingFeatures = features.Select(rfTeleMappingFeature => rfTeleMappingFeature.Clone() as RFTeleMappingFeature).ToList();
                // With false, only the in-memory global data is updated and no project file is
                // written.
                if (!saveProjectFile) return;

                if (simuView.CreateSaveProject())
                    simuPlugin.Result(EnumLogLevel.Information, resourceManager.GetString("MSG_RF_TELEGRAM_DATA_SAVED"), null, true);
                else
                    simuPlugin.Result(EnumLogLevel.Error, resourceManager.GetString("ERROR_UNABLE_SAVE_RF_TELE_MAPPING_DATA"), null, true);
            }
            catch (Exception err)
            {
                simuPlugin.Result(EnumLogLevel.Error, resourceManager.GetString("ERROR_UNABLE_SAVE_RF_TELE_MAPPING_DATA"), null, true);
                simuPlugin.Result(EnumLogLevel.Error, string.Empty, err, false);
            }
        }
        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            // The button path always writes the project file as well.
            Save(Features.ToList(), mSimulatorView, mSimulatorPlugin, mResourceManager, saveProjectFile: true);
        }
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // The helper receives the saved list and the current working copy together with save
            // and unsubscribe actions, and it can cancel the close through e. SubToolDisabled is
            // set after it returns.
            HandleToolClosing(saveCallback, e, SimuGeneralMethods.RFTelegram.RFTeleMappingFeatures, Features.ToList(), () => Button_Save_Click(null, null), UnsubscribeFeatureEvents);
            mSimulatorView.SubToolDisabled = true;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// One search hit, pointing at a single slot in a list so the caller can show it by Path or
    /// delete it.
    /// </summary>
    public class VariableReference
    {
        public string Path { get; set; }
        public const string PathSeparator = " -> ";
        public string Name { get; set; }
        public int Index { get; set; }
        public IList Location { get; set; }

        public void Remove()
        {
            // Deletes by the stored position, so it hits the intended variable only while Location
            // still holds that element at Index.
            Location.RemoveAt(Index);
        }
    }
}
