/*
 * This window edits a working copy of the Ethernet/IP configuration held in
 * SimuGeneralMethods.FieldBus. The constructor clones the stored features and creates a default
 * feature when none exist. It then subscribes ShowPage to the ShowPage events of each feature, its
 * network identification, its packet mapping and its transmit and receive packets. Selecting a
 * tree node goes through ShowPage, which swaps the page in pageContainer and sets saveCallback so
 * unsaved page edits can be prompted for before the selection changes or the window closes. Saving
 * clones the edited list back into the shared field bus and can also write the project file.
 */
namespace Ralsanix.Plugins.SimulatorTabFeature;
using Ralsanix.Common.SimuResource;
using Ralsanix.Common.SimuResource.EthernetIP;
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
/// Interaction logic for EthernetIPConfig.xaml
/// </summary>
public partial class EthernetIPConfig : Window, INotifyPropertyChanged
{
    private readonly ResourceManager mResourceManager;
    private readonly SimulatorView mSimulatorView;
    /// <summary>
    /// Holds a save prompt only while a network identification page or a packet page is shown. It
    /// is null for every other selection, so the tree and closing handlers have no page to prompt
    /// for.
    /// </summary>
    private Func<MessageBoxResult> saveCallback;

    /// <summary>
    /// Plugin used here to report info and error messages.
    /// </summary>
    public readonly SimulatorPlugin mSimulatorPlugin;

    private ObservableCollection<EthernetIPConfigFeature> mFeatures;
    public ObservableCollection<EthernetIPConfigFeature> Features
    {
        get => mFeatures;
        set
        {
            // The reference check skips the notification when the same collection is assigned
            // again.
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
            // The equality check skips a redundant PropertyChanged when the header text is
            // unchanged.
            if (value == mGroupHeader) return;
            mGroupHeader = value;
            NotifyPropertyChange();
        }
    }

    public EthernetIPConfig(SimulatorPlugin simuPlugin, SimulatorView simulatorView)
    {
        InitializeComponent();
        mSimulatorPlugin = simuPlugin;
        mSimulatorView = simulatorView;

        // Makes the window its own binding source, so the XAML can bind to Features and
        // GroupHeader.
        DataContext = this;
        mResourceManager = new("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", System.Reflection.Assembly.GetExecutingAssembly());

        // Features must be set before AddRequiredFeatures, which reads it and may add a default
        // feature to it. The working copy is cloned, so edits do not reach the stored
        // configuration until Save runs.
        Features = CopyFeatures();
        AddRequiredFeatures();
        GroupHeader = mResourceManager.GetString("HEADER_CONFIGURATION");
        Closing += WindowClosing;
    }

    private ObservableCollection<EthernetIPConfigFeature> CopyFeatures()
    {
        var copiedFeatures = new ObservableCollection<EthernetIPConfigFeature>();
        SimuGeneralMethods.FieldBus.EthernetIPConfigFeatures.ForEach(x => copiedFeatures.Add(x.Clone() as EthernetIPConfigFeature));
        return copiedFeatures;
    }

    private void AddRequiredFeatures()
    {
        // Captured before the default feature is added. A feature built by AddFeature already gets
        // its parents from the constructors, so parent links are reassigned only for cloned
        // features, where they are pointed at the copied objects.
        bool haveFeatures = Features.Count > 0;

        if (!haveFeatures)
        {
            AddFeature(mResourceManager.GetString("HEADER_ETHERNETIP_CONFIGURATIONS"));
        }

        // Every node that can appear in the tree gets ShowPage, so clicking any of them reaches
        // the page switch. UnsubscribeFeatureEvents must remove this same set of handlers.
        foreach (EthernetIPConfigFeature feature in Features)
        {
            if (haveFeatures)
            {
                feature.NetworkIdentification.Parent = feature;
                feature.EthernetIPPacketMapping.Parent = feature;
            }

            feature.ShowPage += ShowPage;
            feature.NetworkIdentification.ShowPage += ShowPage;
            feature.EthernetIPPacketMapping.ShowPage += ShowPage;

            // A packet that is neither a TransmitPacket nor a ReceivePacket gets no parent update
            // and no handler.
            foreach (IPacket packet in feature.EthernetIPPacketMapping.Packets)
            {
                if (packet is TransmitPacket transmitPacket)
                {
                    if (haveFeatures)
                    {
                        transmitPacket.Parent = feature.EthernetIPPacketMapping;
                    }

                    transmitPacket.ShowPage += ShowPage;
                }
                else if (packet is ReceivePacket receivePacket)
                {
                    if (haveFeatures)
                    {
                        receivePacket.Parent = feature.EthernetIPPacketMapping;
                    }

                    receivePacket.ShowPage += ShowPage;
                }
            }
        }
    }

    /// <summary>
    /// Mirrors the subscriptions made in AddRequiredFeatures. Removing a handler that was never
    /// added is a no-op in C#.
    /// </summary>
    private void UnsubscribeFeatureEvents()
    {
        foreach (EthernetIPConfigFeature feature in Features)
        {
            feature.ShowPage -= ShowPage;
            feature.NetworkIdentification.ShowPage -= ShowPage;
            feature.EthernetIPPacketMapping.ShowPage -= ShowPage;

            foreach (IPacket packet in feature.EthernetIPPacketMapping.Packets)
            {
                if (packet is TransmitPacket transmitPacket)
                {
                    transmitPacket.ShowPage -= ShowPage;
                }
                else if (packet is ReceivePacket receivePacket)
                {
                    receivePacket.ShowPage -= ShowPage;
                }
            }
        }
    }

    /// <summary>
    /// Searches the stored configuration, not any window's working copy. Each matching variable
    /// yields one reference whose path is "Ethernet/IP -&gt; " plus the packet name, together with
    /// its index in that packet's variable list. For example, vars [A, B, A] in packet "Tx" with
    /// varName A give two references, at indexes 0 and 2.
    /// </summary>
    public static List<VariableReference> SearchVarReferences(string varName)
    {
        var results = new List<VariableReference>();

        // A missing field bus, a null feature list or an empty feature list all return an empty
        // list.
        if (SimuGeneralMethods.FieldBus?.EthernetIPConfigFeatures == null || SimuGeneralMethods.FieldBus.EthernetIPConfigFeatures?.Count == 0)
        {
            return results;
        }

        foreach (EthernetIPConfigFeature feature in SimuGeneralMethods.FieldBus.EthernetIPConfigFeatures)
        {
            foreach (IPacket packet in feature.EthernetIPPacketMapping.Packets)
            {
                for (int i = 0; i < packet.EthernetIPVars.Count; i++)
                {
                    if (packet.EthernetIPVars[i].Variable.Equals(varName))
                    {
                        results.Add(new VariableReference
                        {
                            Path = string.Join(" -> ", new string[] { @"Ethernet/IP", packet.Name }),
                            Name = varName,
                            Index = i,
                            Location = packet.EthernetIPVars
                        });
                    }
                }
            }
        }

        return results;
    }

    /// <summary>
    /// Builds a feature with default child nodes and appends it to Features. The
    /// ObservableCollection then tells the bound tree about the new item.
    /// </summary>
    public void AddFeature(string name)
    {
        EthernetIPConfigFeature feature = new(name);

        feature.NetworkIdentification = CreateNetworkIdentification(mResourceManager.GetString("STR_NETWORK_IDENTIFICATION"), feature);
        feature.EthernetIPPacketMapping = CreateEthernetIPPacketMapping(mResourceManager.GetString("STR_ETHERNETIP_PACKET_MAPPING"), feature);
        Features.Add(feature);
    }

    public NetworkIdentification CreateNetworkIdentification(string name, EthernetIPConfigFeature parent)
    {
        // String defaults come from the resource file, the revision numbers are fixed at 1, 1 and
        // 3, and both author fields start empty.
        return new NetworkIdentification(name, parent)
        {
            SerialNumber = mResourceManager.GetString("DEFAULT_SERIAL_NUMBER"),
            VendorID = mResourceManager.GetString("DEFAULT_ETHERNETIP_VENDOR_ID"),
            DeviceType = mResourceManager.GetString("DEFAULT_DEVICE_TYPE"),
            ProductName = mResourceManager.GetString("DEVICE_XBMCU_ETHERNETIP"),
            ProductCode = mResourceManager.GetString("DEFAULT_PRODUCT_CODE"),
            ApplicationRevision = 1,
            FileVersion = 1,
            FileRevision = 3,
            CreatedBy = string.Empty,
            ModifiedBy = string.Empty
        };
    }

    public EthernetIPPacketMapping CreateEthernetIPPacketMapping(string name, EthernetIPConfigFeature parent)
    {
        EthernetIPPacketMapping EthernetIPPacketMapping = new EthernetIPPacketMapping(name, parent);
        // Every new mapping starts with one transmit packet and one receive packet, and both use
        // the same initial length option.
        EthernetIPPacketMapping.AddPacket(new TransmitPacket(mResourceManager.GetString("STR_TRANSMIT_PACKET"), EthernetIPPacketMapping)
        {
            PacketLength = new KeyValuePair<byte, string>(4, mResourceManager.GetString("OPTION_64_BYTE"))
        });
        EthernetIPPacketMapping.AddPacket(new ReceivePacket(mResourceManager.GetString("STR_RECEIVE_PACKET"), EthernetIPPacketMapping)
        {
            PacketLength = new KeyValuePair<byte, string>(4, mResourceManager.GetString("OPTION_64_BYTE"))
        });
        return EthernetIPPacketMapping;
    }

    /// <summary>
    /// Dispatches on the sender's runtime type. Only network identification and packet nodes get an
    /// editor page and a save callback. Null, feature and mapping selections clear the page, and
    /// null also restores the default header. A sender of any other type leaves the page, header
    /// and callback unchanged.
    /// </summary>
    public void ShowPage(object sender)
    {
        try
        {
            if (sender is null)
            {
                pageContainer.Content = null;
                saveCallback = null;
                GroupHeader = mResourceManager.GetString("HEADER_CONFIGURATION");
            }
            else if (sender is EthernetIPConfigFeature configFeature)
            {
                GroupHeader = configFeature.Name;
                pageContainer.Content = null;
                saveCallback = null;
            }
            else if (sender is NetworkIdentification networkIdentification)
            {
                GroupHeader = networkIdentification.Name;
                NetworkIdentificationPage netIDPage = new(this, networkIdentification);
                pageContainer.Content = netIDPage;
                // The lambda captures this page instance, so a later prompt checks and saves the
                // page that is currently shown.
                saveCallback = () => SimuTools.PromptSaveChanges(netIDPage.HasUnsavedChanges, netIDPage.SaveData);
            }
            else if (sender is EthernetIPPacketMapping EthernetIPPacketMapping)
            {
                GroupHeader = EthernetIPPacketMapping.Name;
                pageContainer.Content = null;
                saveCallback = null;
            }
            else if (sender is IPacket packet)
            {
                GroupHeader = packet.Name;
                PacketPage packetInfo = new PacketPage(this, packet);
                pageContainer.Content = packetInfo;
                saveCallback = () => SimuTools.PromptSaveChanges(packetInfo.HasUnsavedChanges, packetInfo.SaveData);
            }
        }
        catch (Exception ex)
        {
            // The user-facing message and the exception details are reported as two separate log
            // entries.
            mSimulatorPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERROR_LOAD_PAGE"), null, true);
            mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
        }
    }

    private void TreeMain_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Passes the current saveCallback so that pending edits on the shown page can be handled
        // before the tree selection changes.
        SimuTools.HandlePageSelectionChange(treeMain, e, saveCallback);
    }

    /// <summary>
    /// Save current configurations to project file and disk.
    /// </summary>
    public static void Save(List<EthernetIPConfigFeature> features, SimulatorView simuView, SimulatorPlugin simuPlugin, ResourceManager resourceManager, bool saveProjectFile)
    {
        try
        {
            // Each feature rebuilds its record bytes first. A null or empty result is reported,
            // but the loop and the save carry on.
            for (int i = 0; i < features.Count; i++)
            {
                features[i].FillRecordStructure();

                if (features[i].RecordBytes == null || features[i].RecordBytes.Count == 0)
                {
                    simuPlugin.Result(EnumLogLevel.Error, string.Format(resourceManager.GetString("ERROR_FAILED_RECORD_STRUCTURE_PROFINET"), features[i].Name), null, true);
                }
            }

            // Clones the features so the stored configuration does not share objects with the
            // caller's list, and later edits stay local until the next save.
            SimuGeneralMethods.FieldBus.EthernetIPConfigFeatures = features.Select(ethernetIPConfigFeature => (EthernetIPConfigFeature)ethernetIPConfigFeature.Clone()).ToList();

            // With saveProjectFile false, only the in-memory field bus configuration is replaced.
            if (!saveProjectFile)
            {
                return;
            }

            // The boolean returned by CreateSaveProject decides whether the success message or the
            // error message is logged.
            if (simuView.CreateSaveProject())
            {
                simuPlugin.Result(EnumLogLevel.Info, resourceManager.GetString("MSG_ETHERNETIP_DATA_SAVED"), null, true);
            }
            else
            {
                simuPlugin.Result(EnumLogLevel.Error, resourceManager.GetString("ERROR_UNABLE_SAVE_ETHERNETIP_CONFIG_DATA"), null, true);
            }
        }
        catch (Exception ex)
        {
            // Any exception from the fill, clone or project write ends up here. If the failure
            // happens after the shared list was replaced, that replacement stays in place.
            simuPlugin.Result(EnumLogLevel.Error, resourceManager.GetString("ERROR_UNABLE_SAVE_ETHERNETIP_CONFIG_DATA"), null, true);
            simuPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
        }
    }

    private void Button_Save_Click(object sender, RoutedEventArgs e)
    {
        // A save button click always writes the project file as well.
        Save(Features.ToList(), mSimulatorView, mSimulatorPlugin, mResourceManager, true);
    }

    private void WindowClosing(object sender, CancelEventArgs e)
    {
        // Hands the closing logic the current page prompt, the stored and edited feature lists, a
        // save action and the unsubscribe routine.
        SimuTools.HandleToolClosing(saveCallback, e, SimuGeneralMethods.FieldBus.EthernetIPConfigFeatures, Features.ToList(), () => Button_Save_Click(null, null), UnsubscribeFeatureEvents);
        // Runs on every Closing event, after the closing handler returns.
        mSimulatorView.SubToolDisabled = true;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// CallerMemberName fills in the calling property's name, so setters can call this method
    /// without arguments.
    /// </summary>
    public void NotifyPropertyChange([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
