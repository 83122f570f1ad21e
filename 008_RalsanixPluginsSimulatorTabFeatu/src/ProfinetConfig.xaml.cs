namespace Ralsanix.Plugins.SimulatorTabFeature;
using Ralsanix.Common.SimuResource;
using Ralsanix.Common.SimuResource.Profinet;
using Ralsanix.PluginLoader;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Ralsanix.Common;

/// <summary>
/// Interaction logic for ProfinetConfig.xaml
/// </summary>
public partial class ProfinetConfig : Window, INotifyPropertyChanged
{
    /// <summary>
    /// The window edits clones of the shared features; the shared list changes only when Save runs.
    /// </summary>
    private readonly ResourceManager mResourceManager;
    private readonly SimulatorView mSimulatorView;
    /// <summary>
    /// Set by ShowPage for editable pages, null otherwise; used when the selection changes or the
    /// window closes.
    /// </summary>
    private Func<MessageBoxResult> saveCallback;

    public readonly SimulatorPlugin mSimulatorPlugin;

    private ObservableCollection<ProfinetConfigFeature> mFeatures;
    public ObservableCollection<ProfinetConfigFeature> Features
    {
        get => mFeatures;
        set
        {
            // Assigning the same value raises no change notification.
            if (value == mFeatures) return;
            mFeatures = value;
            NotifyPropertyChange();
        }
    }

    private string mGroupHeader;
    public string GroupHeader
    {
        get => mGroupHeader;
        set
        {
            if (value == mGroupHeader) return;
            mGroupHeader = value;
            NotifyPropertyChange();
        }
    }

    public ProfinetConfig(SimulatorPlugin simuPlugin, SimulatorView simulatorView)
    {
        InitializeComponent();
        mSimulatorPlugin = simuPlugin;
        mSimulatorView = simulatorView;

        DataContext = this;
        mResourceManager = new("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", System.Reflection.Assembly.GetExecutingAssembly());

        Features = new ObservableCollection<ProfinetConfigFeature>();
        // Works on clones, so closing without saving leaves the shared configuration unchanged; a
        // null list starts empty.
        SimuGeneralMethods.FieldBus.ProfinetConfigFeatures?.ForEach(x => Features.Add(x.Clone() as ProfinetConfigFeature));
        AddRequiredFeatures();
        GroupHeader = mResourceManager.GetString("HEADER_CONFIGURATION");
        Closing += WindowClosing;
    }

    private void AddRequiredFeatures()
    {
        // Taken before the default is added: loaded clones get their Parent links set again below,
        // a fresh default feature keeps the links its constructors got.
        bool haveFeatures = Features.Count > 0;

        if (!haveFeatures)
        {
            AddFeature(mResourceManager.GetString("HEADER_PROFINET_CONFIGURATIONS"));
        }

        // Every feature, its two parts and each transmit or receive packet report selection
        // through ShowPage; UnsubscribeFeatureEvents must mirror this list.
        foreach (ProfinetConfigFeature feature in Features)
        {
            if (haveFeatures)
            {
                feature.NetworkIdentification.Parent = feature;
                feature.ProfinetPacketMapping.Parent = feature;
            }

            feature.ShowPage += ShowPage;
            feature.NetworkIdentification.ShowPage += ShowPage;
            feature.ProfinetPacketMapping.ShowPage += ShowPage;

            foreach (IPacket packet in feature.ProfinetPacketMapping.Packets)
            {
                if (packet is TransmitPacket transmitPacket)
                {
                    if (haveFeatures) transmitPacket.Parent = feature.ProfinetPacketMapping;
                    transmitPacket.ShowPage += ShowPage;
                }
                else if (packet is ReceivePacket receivePacket)
                {
                    if (haveFeatures) receivePacket.Parent = feature.ProfinetPacketMapping;
                    receivePacket.ShowPage += ShowPage;
                }
            }
        }
    }

    /// <summary>
    /// Undoes the subscriptions of AddRequiredFeatures; runs when the window closes.
    /// </summary>
    private void UnsubscribeFeatureEvents()
    {
        foreach (ProfinetConfigFeature feature in Features)
        {
            feature.ShowPage -= ShowPage;
            feature.NetworkIdentification.ShowPage -= ShowPage;
            feature.ProfinetPacketMapping.ShowPage -= ShowPage;

            foreach (IPacket packet in feature.ProfinetPacketMapping.Packets)
            {
                if (packet is TransmitPacket transmitPacket) transmitPacket.ShowPage -= ShowPage;
                else if (packet is ReceivePacket receivePacket) receivePacket.ShowPage -= ShowPage;
            }
        }
    }

    /// <summary>
    /// Searches the saved shared configuration, as EthernetIPConfig.SearchVarReferences does.
    /// </summary>
    public static List<VariableReference> SearchVarReferences(string varName)
    {
        // Reads only the saved shared features, not unsaved edits in an open window; an empty list
        // when none are saved.
        var results = new List<VariableReference>();

        if (SimuGeneralMethods.FieldBus?.ProfinetConfigFeatures == null)
        {
            return results;
        }

        foreach (ProfinetConfigFeature feature in SimuGeneralMethods.FieldBus.ProfinetConfigFeatures)
        {
            foreach (IPacket packet in feature.ProfinetPacketMapping.Packets)
            {
                for (int i = 0; i < packet.ProfinetVars.Count; i++)
                {
                    if (packet.ProfinetVars[i].Variable.Equals(varName))
                    {
                        // Location and Index together point at the match; the path reads e.g.
                        // "Profinet -> Input" for a packet named Input.
                        results.Add(new VariableReference
                        {
                            Path = string.Join(" -> ", new string[] { "Profinet", packet.Name }),
                            Name = varName,
                            Index = i,
                            Location = packet.ProfinetVars
                        });
                    }
                }
            }
        }

        return results;
    }

    public void AddFeature(string name)
    {
        // A new feature gets default identification values and one transmit and one receive
        // packet.
        ProfinetConfigFeature feature = new(name);

        feature.NetworkIdentification = new NetworkIdentification(mResourceManager.GetString("STR_NETWORK_IDENTIFICATION"), feature)
        {
            VendorName = mResourceManager.GetString("DEFAULT_VENDOR_NAME"),
            VendorID = mResourceManager.GetString("DEFAULT_VENDOR_ID"),
            DeviceID = mResourceManager.GetString("DEFAUT_DEVICE_ID"),
            ProductName = mResourceManager.GetString("DEVICE_XBMCU"),
            OrderCode = mResourceManager.GetString("DEFAULT_ORDER_CODE"),
            ApplicationRevision = 1,
            FileVersion = 1,
            FileRevision = 3,
            CreatedBy = string.Empty,
            ModifiedBy = string.Empty
        };

        var mapping = new ProfinetPacketMapping(mResourceManager.GetString("STR_PROFINET_PACKET_MAPPING"), feature);
        // Both packets start with length key 4, labelled with the 64-byte option text.
        mapping.AddPacket(new TransmitPacket(mResourceManager.GetString("STR_TRANSMIT_PACKET"), mapping)
        {
            PacketLength = new KeyValuePair<byte, string>(4, mResourceManager.GetString("OPTION_64_BYTE"))
        });
        mapping.AddPacket(new ReceivePacket(mResourceManager.GetString("STR_RECEIVE_PACKET"), mapping)
        {
            PacketLength = new KeyValuePair<byte, string>(4, mResourceManager.GetString("OPTION_64_BYTE"))
        });
        feature.ProfinetPacketMapping = mapping;
        Features.Add(feature);
    }

    public void ShowPage(object sender)
    {
        try
        {
            // Cleared first, so a selection without an editor page, or one that fails, leaves no
            // stale page or save callback.
            pageContainer.Content = null;
            saveCallback = null;

            // Null returns to the top-level configuration header.
            if (sender is null)
            {
                GroupHeader = mResourceManager.GetString("HEADER_CONFIGURATION");
            }
            else if (sender is ProfinetConfigFeature configFeature)
            {
                GroupHeader = configFeature.Name;
            }
            else if (sender is NetworkIdentification networkIdentification)
            {
                GroupHeader = networkIdentification.Name;
                NetworkIdentificationInfo netIDPage = new(this, networkIdentification);
                pageContainer.Content = netIDPage;
                // The callback stays in place for the next selection change or for closing the
                // window.
                saveCallback = () => SimuTools.PromptSaveChanges(netIDPage.HasUnsavedChanges, netIDPage.SaveData);
            }
            else if (sender is ProfinetPacketMapping packetMapping)
            {
                GroupHeader = packetMapping.Name;
            }
            else if (sender is IPacket packet)
            {
                GroupHeader = packet.Name;
                PacketInfo packetInfo = new(this, packet);
                pageContainer.Content = packetInfo;
                saveCallback = () => SimuTools.PromptSaveChanges(packetInfo.HasUnsavedChanges, packetInfo.SaveData);
            }
        }
        catch (Exception ex)
        {
            mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_LOAD_PAGE"), null, true);
            mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
        }
    }

    private void TreeMain_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Passes the current page's save callback, which is null when no editable page is open.
        SimuTools.HandlePageSelectionChange(treeMain, e, saveCallback);
    }

    /// <summary>
    /// Save current configurations to project file and disk.
    /// </summary>
    public static void Save(List<ProfinetConfigFeature> features, SimulatorView simuView, SimulatorPlugin simuPlugin, ResourceManager resourceManager, bool saveProjectFile)
    {
        try
        {
            foreach (var feature in features)
            {
                // A feature without record bytes is logged, but the save still goes on.
                feature.FillRecordStructure();

                if (feature.RecordBytes == null || feature.RecordBytes.Count == 0)
                {
                    simuPlugin.Result(EnumLogLevel.Error, string.Format(resourceManager.GetString("ERROR_FAILED_RECORD_STRUCTURE_PROFINET"), feature.Name), null, true);
                }
            }

            // Stores clones, so later edits in the window reach the shared configuration only on
            // the next save.
            SimuGeneralMethods.FieldBus.ProfinetConfigFeatures = features.Select(feature => (ProfinetConfigFeature)feature.Clone()).ToList();

            // Without saveProjectFile only the in-memory shared configuration changes.
            if (!saveProjectFile)
            {
                return;
            }

            if (simuView.CreateSaveProject())
            {
                simuPlugin.Result(EnumLogLevel.Info, resourceManager.GetString("MSG_PROFINET_DATA_SAVED"), null, true);
            }
            else
            {
                simuPlugin.Result(EnumLogLevel.Error, resourceManager.GetString("ERRMSG_FAIL_SAVE_PROJECT"), null, true);
            }
        }
        catch (Exception ex)
        {
            simuPlugin.Result(EnumLogLevel.Error, resourceManager.GetString("ERRMSG_FAIL_SAVE_PROJECT"), null, true);
            simuPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
        }
    }

    private void Button_Save_Click(object sender, RoutedEventArgs e)
    {
        Save(Features.ToList(), mSimulatorView, mSimulatorPlugin, mResourceManager, true);
    }

    private void WindowClosing(object sender, CancelEventArgs e)
    {
        // The save action is Button_Save_Click, so saving from the close prompt also writes the
        // project file.
        SimuTools.HandleToolClosing(saveCallback, e, SimuGeneralMethods.FieldBus.ProfinetConfigFeatures, Features.ToList(), () => Button_Save_Click(null, null), UnsubscribeFeatureEvents);
        // Runs whether or not the closing was cancelled above.
        mSimulatorView.SubToolDisabled = true;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    public void NotifyPropertyChange([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
