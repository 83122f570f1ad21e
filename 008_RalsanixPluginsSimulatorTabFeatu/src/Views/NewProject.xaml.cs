/*
 * Collects the settings for a new simulator project in a WPF window and writes the project file.
 * Browsing for an encrypted system variable file decrypts and deserializes it, checks its device
 * type against the connected device when GeneralMethods.BluetoothLeDevice is set, selects that
 * type in the combo box and fills SelectedPath with a per-device output folder. Create reads the
 * same file again on a worker thread and fills SimuGeneralMethods.ProjectHeaderData and
 * SimuVariables. It then serializes a ProjectInfo under SelectedPath and hands the project to the
 * SimulatorView. The window is its own DataContext, and its properties raise PropertyChanged
 * through NotifyPropertyChange.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Ralsanix.Plugins.SimulatorTabFeature.Views
{
    /// <summary>
    /// Interaction logic for NewProject.xaml
    /// </summary>
    public partial class NewProject : Window, INotifyPropertyChanged
    {
        #region Properties
        private string mProjectName = string.Empty;
        public string ProjectName
        {
            get => mProjectName;
            set
            {
                // A null value or an unchanged value is ignored, so no PropertyChanged event fires
                // and bound controls are not refreshed needlessly.
                if (value == null || value.Equals(mProjectName)) return;

                mProjectName = value;
                NotifyPropertyChange("ProjectName");
            }
        }

        private string mFwVersion = string.Empty;
        public string FwVersion
        {
            get => mFwVersion;
            set
            {
                // Same guard as ProjectName: null is dropped and an equal value raises no
                // notification.
                if (value == null || value.Equals(mFwVersion)) return;

                mFwVersion = value;
                NotifyPropertyChange("FwVersion");
            }
        }

        /// <summary>
        /// Builds a new list on every read. Distinct drops enum members that share one numeric
        /// value, the four listed members are left out, and each remaining member is shown by its
        /// description text rather than its name.
        /// </summary>
        public List<string> DeviceTypesList
        {
            get
            {
                List<string> deviceTypeList = new List<string>();

                foreach (ConfigDeviceType item in Enum.GetValues(typeof(ConfigDeviceType)).Cast<ConfigDeviceType>().Distinct())
                {
                    if (item != ConfigDeviceType.CBMCU7 && item != ConfigDeviceType.CBMCU4 &&
                        item != ConfigDeviceType.CBMCU3PR0 && item != ConfigDeviceType.CBMCU3PR1)
                    {
                        deviceTypeList.Add(item.GetDescription());
                    }
                }
                return deviceTypeList;
            }
        }

        private string mSelectedPath = string.Empty;
        public string SelectedPath
        {
            get => mSelectedPath;
            set
            {
                // Null and unchanged paths are ignored, so clearing the path must use
                // string.Empty, as the failure branch below does.
                if (value == null || value.Equals(mSelectedPath)) return;

                mSelectedPath = value;

                NotifyPropertyChange("SelectedPath");
            }
        }

        private string mBrowseSysVar_FileName = string.Empty;
        public string Browse_SysVar_Filename
        {
            get { return mBrowseSysVar_FileName; }
            set
            {
                // Unlike the other setters, this one accepts null and compares with the string
                // inequality operator before notifying.
                if (mBrowseSysVar_FileName != value)
                {
                    mBrowseSysVar_FileName = value;
                    NotifyPropertyChange("Browse_SysVar_Filename");
                }
            }
        }

        #endregion
        private readonly ResourceManager mResourceManager;
        /// <summary>
        /// Replaced with a fresh list on each Validate call and holds that call's distinct error
        /// messages.
        /// </summary>
        private List<string> lstErrorMessages;
        private readonly SimulatorPlugin mSimulatorPlugin;
        private readonly SimulatorView mSimulatorView;

        public NewProject(SimulatorPlugin simuPlugin, SimulatorView simulatorView)
        {
            // InitializeComponent must run first so that the named controls, such as
            // CmbBoxDeviceType, exist before they are used below.
            InitializeComponent();
            // Binding to the window itself lets the XAML bindings resolve to ProjectName,
            // FwVersion, SelectedPath and Browse_SysVar_Filename.
            DataContext = this;
            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource",
                    Assembly.GetExecutingAssembly());

            // Starts with the first combo box entry selected until a system variable file chooses
            // the matching device.
            CmbBoxDeviceType.SelectedIndex = 0;
            mSimulatorPlugin = simuPlugin;
            mSimulatorView = simulatorView;
        }

        #region Events
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BrowseFileLocationButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            // If the folder dialog is cancelled, SelectedPath keeps its previous value.
            if (System.Windows.Forms.DialogResult.OK == dialog.ShowDialog())
            {
                SelectedPath = dialog.SelectedPath;
            }
        }

        private void SysVarBrowseFileLocationButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = mResourceManager.GetString("ENCRYPTED_FILE") + " "
                       + mResourceManager.GetString("ENCRYPTED_EXTENSION"),
            };

            if (System.Windows.Forms.DialogResult.OK == dialog.ShowDialog())
            {
                // The file name is stored before the file is read, so it stays set even if loading
                // fails. CreateButton_Click reads the file again from this property.
                Browse_SysVar_Filename = dialog.FileName;
                try
                {
                    // The busy cursor is reset in the finally block on every path, including the
                    // early return when the device check fails.
                    GeneralMethods.CursorAnimation(CursorState.Busy);
                    string fileContent = File.ReadAllText(Browse_SysVar_Filename);
                    var decryptedContent = EncoderDecoder.DecryptCipherTextToPlainText(fileContent);

                    SysVariableJson sysVarJson = JsonConvert.DeserializeObject<SysVariableJson>(decryptedContent);

                    // The name is matched ignoring case. If parsing fails, deviceToSim keeps
                    // default(ConfigDeviceType), which the checks below treat as an unmatched
                    // type.
                    Enum.TryParse(sysVarJson.DeviceType, true, out ConfigDeviceType deviceToSim);

                    var success = true;

                    //Check if system variable file is compatible with device type
                    if (GeneralMethods.BluetoothLeDevice != null)
                    {
                        // For the device families tested here, a file type that could not be
                        // parsed is still accepted when the connected device's enum name begins
                        // with the file's DeviceType text, ignoring case. The connected type is
                        // then used. A parsed type must equal the connected type exactly.
                        if (GeneralMethods.IsDeviceCbmcuCanopen(default(ConfigDeviceType)) ||
                        GeneralMethods.IsDeviceCbmcuJ1939(default(ConfigDeviceType)) ||
                        GeneralMethods.IsDeviceXbmcu(default(ConfigDeviceType)) ||
                        GeneralMethods.DeviceType == ConfigDeviceType.XBMCU)
                        {
                            if (deviceToSim == default(ConfigDeviceType))
                            {
                                if (!Enum.GetName(typeof(ConfigDeviceType),
                                    GeneralMethods.DeviceType).StartsWith(sysVarJson.DeviceType,
                                    StringComparison.OrdinalIgnoreCase))
                                    success = false;
                                else deviceToSim = GeneralMethods.DeviceType;
                            }
                            else if (deviceToSim != GeneralMethods.DeviceType)
                                success = false;
                        }
                        else if (deviceToSim != GeneralMethods.DeviceType)
                        {
                            success = false;
                        }
                    }
                    else if (deviceToSim == default(ConfigDeviceType))
                    {
                        success = false;
                    }

                    if (!success)
                    {
                        // On failure the output path is cleared and the view's controls are
                        // disabled. The file name and combo box selection are left unchanged.
                        SelectedPath = string.Empty;
                        mSimulatorPlugin.Result(EnumLogLevel.Fatal, mResourceManager.GetString("ERRMSG_FAIL_LOAD_SYS_VAR"));
                        mSimulatorView.EnableDisableUIElements(false);
                        return;
                    }

                    // The combo box holds description strings, so the type is selected by its
                    // description, the same form that CreateButton_Click converts back.
                    CmbBoxDeviceType.SelectedItem = deviceToSim.GetDescription();

                    // The output folder is the parent of the entry assembly's directory plus
                    // RalsanixLink_Simulator and the enum name. For example, an executable in
                    // ...\App\bin gives ...\App\RalsanixLink_Simulator\XBMCU.
                    SelectedPath = Directory.GetParent(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)) + @"\RalsanixLink_Simulator\" + Enum.GetName(typeof(ConfigDeviceType), deviceToSim);

                    // The per-device folder is created on first use so that the Create step can
                    // build its Projects subfolder beneath it.
                    if (!Directory.Exists(SelectedPath))
                    {
                        Directory.CreateDirectory(SelectedPath);
                    }
                }
                catch (Exception ex)
                {
                    // Reached when reading, decrypting or deserializing fails, and also when
                    // deserialization yields null and DeviceType is then read from it. The error
                    // is logged twice: once as a message and once with the exception.
                    mSimulatorPlugin.Result(EnumLogLevel.Fatal, mResourceManager.GetString("ERRMSG_FAIL_LOAD_SYS_VAR"));
                    mSimulatorPlugin.Result(EnumLogLevel.Fatal, string.Empty, ex, false);

                    mSimulatorView.EnableDisableUIElements(false);
                }
                finally
                {
                    GeneralMethods.CursorAnimation(CursorState.Ready);
                }
            }
        }

        private void TextBoxFileLocation_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Scrolls by an estimated 5 units per character so that the end of the path stays
            // visible. For example, a 40-character path scrolls to offset 200.
            TextBoxFileLocation.ScrollToHorizontalOffset((SelectedPath.Length) * 5);
        }

        private void TextBoxSystemVariableFileLocation_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same scroll estimate as the folder box, applied to the length of the chosen file
            // name.
            TextBoxSystemVariableFileLocation.ScrollToHorizontalOffset((Browse_SysVar_Filename.Length) * 5);
        }

        private async void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            // The selected text is a description, so the member is found by its description.
            var selectedDeviceType = CmbBoxDeviceType.SelectedItem.ToString().GetValueFromDescription<ConfigDeviceType>();
            var deviceType = Enum.GetName(typeof(ConfigDeviceType), selectedDeviceType);
            // The current project is reset before loading, so earlier project state is gone even
            // if the load below fails.
            mSimulatorView.ResetProject();

            try
            {
                // File reading, decryption and the variable loop run on a thread-pool thread.
                // Message boxes raised from this loop therefore go through the dispatcher to reach
                // the UI thread.
                await Task.Run(() =>
                {
                    string fileContent = File.ReadAllText(Browse_SysVar_Filename);
                    var decryptedContent = EncoderDecoder.DecryptCipherTextToPlainText(fileContent);

                    SysVariableJson sysVarJson = JsonConvert.DeserializeObject<SysVariableJson>(decryptedContent);

                    // The header takes the file and Seldelin versions from the file, and the name
                    // and firmware version from the bound properties. It uses the enum name rather
                    // than the description for DeviceType.
                    SimuGeneralMethods.ProjectHeaderData = new ProjectHeaderData
                    {
                        ProjVersion = sysVarJson.FileVersion,
                        ProjectId = 1, // Currently, there is no usage of id, so adding 1 by default
                        ProjectName = ProjectName,
                        FwVersion = FwVersion,
                        DeviceType = deviceType,
                        SvarFilePath = Browse_SysVar_Filename,
                        SeldelinVersion = sysVarJson.SeldelinVersion
                    };

                    // Each entry becomes a VariableEntry. Enum.Parse on Type and UserAccess throws
                    // for an unknown name, and that exception ends in the catch below. A Class
                    // other than the input key, compared ignoring case, becomes Output.
                    foreach (var item in sysVarJson.SysVar)
                    {
                        VariableEntry tempVar = new VariableEntry
                        {
                            LocalIndex = item.Index,
                            Source = item.Name.ToUpper(),
                            Type = (VarDataType)Enum.Parse(typeof(VarDataType), item.Type),
                            Comment = item.Description,
                            UserAccess = (SvarAccessType)Enum.Parse(typeof(SvarAccessType), item.UserAccess),
                            Class = item.Class.Equals(mResourceManager.GetString("JSONFILE_KEY_INPUT"), StringComparison.OrdinalIgnoreCase) ?
                                                  VarClass.Input : VarClass.Output,
                        };
                
                        // A false result from CheckVarLimit lets the variable through. A true
                        // result shows the limit message and stops the loop.
                        if (!SimuCommonFunctions.CheckVarLimit(tempVar.Class, tempVar.Type, sysVarJson.PlatformParams))
                        {
                            // Names are uppercased above, so two entries that differ only in
                            // letter case count as duplicates. Only the first is added; the second
                            // shows an error and stops the loop.
                            if (!SimuGeneralMethods.SimuVariables.Any(v => v.Source.Equals(tempVar.Source)))
                            {
                                SimuGeneralMethods.SimuVariables.Add(tempVar);
                            }
                            else
                            {
                                // With no WPF Application, as in some test hosts, the message is
                                // skipped, but the loop still stops.
                                if (Application.Current != null)
                                {
                                    Application.Current.Dispatcher.Invoke(() =>
                                    {
                                        RalsanixMessageBox.Show(
                                        mResourceManager.GetString("MSG_HEADER"),
                                        string.Format(mResourceManager.GetString("ERRMSG_FAIL_LOAD_SYS_VAR"), tempVar.Type, tempVar.Class), MessageBoxButton.OK, Ralsanix.Common.Infrastructure.MessageBoxImage.Error,
                                        this);
                                        mSimulatorPlugin.Result(EnumLogLevel.Fatal, string.Format(mResourceManager.GetString("ERRMSG_FAIL_LOAD_SYS_VAR"), tempVar.Type, tempVar.Class));
                                    });
                                }

                                // Stopping keeps the variables already added, and the project is
                                // still written with them.
                                break;
                            }
                        }
                        else
                        {

                            // Same dispatcher path as the duplicate case, but it shows the
                            // variable-limit message instead.
                            if (Application.Current != null)
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                            {
                                RalsanixMessageBox.Show(
                                            mResourceManager.GetString("MSG_HEADER"),
                                            string.Format(mResourceManager.GetString("ERRMSG_VARIABLE_LIMIT"), tempVar.Type, tempVar.Class), MessageBoxButton.OK, Ralsanix.Common.Infrastructure.MessageBoxImage.Error,
                                            this);
                                mSimulatorPlugin.Result(EnumLogLevel.Fatal, string.Format(mResourceManager.GetString("ERRMSG_FAIL_LOAD_SYS_VAR"), tempVar.Type, tempVar.Class));
                            });
                            }
                            break;
                        }
                    }

                    // Platform parameters are stored even when the loop stopped early.
                    SimuGeneralMethods.PlatformParameters = sysVarJson.PlatformParams;

                });
            }
            catch (Exception ex)
            {
                // A missing or unreadable system variable file is reported like a failed browse,
                // and the dialog stays open.
                mSimulatorPlugin.Result(EnumLogLevel.Fatal, mResourceManager.GetString("ERRMSG_FAIL_LOAD_SYS_VAR"));
                mSimulatorPlugin.Result(EnumLogLevel.Fatal, string.Empty, ex, false);
                // Returning here leaves the project reset by ResetProject without writing any
                // file.
                return;
            }

            // The error-simulation state is reset before ProjectInfo captures
            // ErrSimCommonInstance, so the new project starts from that reset state.
            ErrSim.ErrSimCommon.ResetErrSim();

            // For example, SelectedPath C:\Sim\X with ProjectName P1 gives the folder
            // C:\Sim\X\Projects\P1 and then the file C:\Sim\X\Projects\P1\P1.json.
            var ProjectFilePath = SelectedPath + @"\Projects\" + ProjectName;
            if (!Directory.Exists(ProjectFilePath))
            {
                Directory.CreateDirectory(ProjectFilePath);
            }
            ProjectFilePath += @"\" + ProjectName + ".json";

            var bestAvailableSettings = SimuCommonFunctions.GetModeSettings();

            ProjectInfo projInfo = new ProjectInfo
            {
                ProjectHeader = SimuGeneralMethods.ProjectHeaderData,
                Variables = SimuGeneralMethods.SimuVariables,
                SimuSettings = bestAvailableSettings,
                SignalConfiguration = new SignalConfig(),
                ErrSimCommonInstance = ErrSim.ErrSimCommon.ErrSimCommonInstance,

                Settings = new SettingsDetails
                {
                    Active = mResourceManager.GetString("INACTIVE"),
                    DebugLog = mResourceManager.GetString("OFF"),
                    Hold = mResourceManager.GetString("OFF") + "," + mResourceManager.GetString("ZER0"),
                    Safe = mResourceManager.GetString("OFF") + "," + mResourceManager.GetString("ZER0")
                },

                CalibrationData = new List<CalibrationVar>(),
                Version = mResourceManager.GetString("SIM_FILE_VERSION")
            };

            // DeviceType was produced by Enum.GetName above, so this parse gets back the selected
            // member. ICON keeps the SignalConfig from the initializer and sets three fields. Any
            // other type gets a new SignalConfig with four fields set.
            if ((ConfigDeviceType)Enum.Parse(typeof(ConfigDeviceType), SimuGeneralMethods.ProjectHeaderData.DeviceType) == ConfigDeviceType.ICON)
            {
                projInfo.SignalConfiguration.Active = mResourceManager.GetString("ZER0");
                projInfo.SignalConfiguration.Safe = mResourceManager.GetString("ZER0");
                projInfo.SignalConfiguration.Hold = mResourceManager.GetString("ZER0");
            }
            else
            {
                projInfo.SignalConfiguration = new SignalConfig
                {
                    Active = mResourceManager.GetString("OFF"),
                    DebugLog = mResourceManager.GetString("OFF"),
                    Hold = mResourceManager.GetString("OFF"),
                    Safe = mResourceManager.GetString("OFF")
                };
            }

            // DefaultValueHandling.Include writes fields that hold default values as well, so
            // every field appears in the project file.
            var fileAllContents = JsonConvert.SerializeObject(projInfo, Formatting.None, new JsonSerializerSettings
            {
                ObjectCreationHandling = ObjectCreationHandling.Reuse,
                DefaultValueHandling = DefaultValueHandling.Include
            });

            await Task.Run(() =>
            {
                // File.CreateText overwrites any existing file with this name. Disposing the
                // writer flushes the content before the task completes.
                using (StreamWriter outputFile = File.CreateText(ProjectFilePath))
                {
                    outputFile.Write(fileAllContents);
                }
            });

            // The new project is opened and saved in the project file format Save and Open use.
            mSimulatorView.ProjectOpened(SelectedPath + @"\" + ProjectName + mResourceManager.GetString("SELDELIN_EXNTESION_SINGLE"));
            // Called after ProjectOpened, so it acts on the project just opened.
            mSimulatorView.CreateSaveProject();

            // The dialog closes only after the files have been written.
            Close();
        }

        /// <summary>
        /// Returns true without checking anything when parent is not visible. Otherwise it runs
        /// every rule of every binding found on visible, enabled elements. Each failing binding is
        /// marked invalid so WPF shows its error state, and distinct messages are collected in
        /// lstErrorMessages.
        /// </summary>
        private bool Validate(UIElement parent)
        {
            var isValid = true;

            lstErrorMessages = new List<string>();

            // Hidden elements are also skipped inside the callback, so a hidden child of a visible
            // parent is not checked.
            if (parent.Visibility == Visibility.Visible)
            {
                FindBindingsRecursively(parent, delegate (FrameworkElement element, Binding binding, DependencyProperty dp)
                {
                    foreach (ValidationRule rule in binding.ValidationRules)
                    {
                        if (element.Visibility == Visibility.Visible && element.IsEnabled)
                        {
                            ValidationResult res = rule.Validate(element.GetValue(dp), CultureInfo.CurrentUICulture);
                            if (!res.IsValid)
                            {
                                if (isValid)
                                {
                                    isValid = false;
                                }
                                BindingExpression bindingExpression = element.GetBindingExpression(dp);
                                ValidationError ve = new ValidationError(rule, bindingExpression, res.ErrorContent, null);
                                // MarkInvalid attaches the error to the binding expression, so the
                                // element's validation error template appears without the value
                                // being pushed again.
                                Validation.MarkInvalid(bindingExpression, ve);

                                if (res.ErrorContent != null)
                                {
                                    var message = res.ErrorContent.ToString();
                                    // Several fields may fail with the same text; each message is
                                    // kept once.
                                    if (!lstErrorMessages.Contains(message))
                                    {
                                        lstErrorMessages.Add(message);
                                    }
                                }
                            }
                        }
                    }
                });
            }

            return isValid;
        }

        /// <summary>
        /// Receives each bound dependency property found during the tree walk, along with the
        /// element that owns it and its Binding.
        /// </summary>
        private delegate void FoundBindingCallbackDelegate(FrameworkElement element, Binding binding, DependencyProperty dp);

        /// <summary>
        /// Uses reflection over the public static fields and properties of the element's type,
        /// including inherited ones, to find DependencyProperty identifiers. For each identifier
        /// that has a Binding on this element, it calls the callback when the element is a
        /// FrameworkElement. It then walks the logical children.
        /// </summary>
        private void FindBindingsRecursively(DependencyObject element, FoundBindingCallbackDelegate callbackDelegate)
        {
            foreach (MemberInfo memberInfo in element.GetType().GetMembers(BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public))
            {
                DependencyProperty dp = null;
                if (memberInfo.MemberType == MemberTypes.Field)
                {
                    FieldInfo fieldInfo = (FieldInfo)memberInfo;
                    if (typeof(DependencyProperty).IsAssignableFrom(fieldInfo.FieldType))
                    {
                        dp = (DependencyProperty)fieldInfo.GetValue(element);
                    }
                }
                else if (memberInfo.MemberType == MemberTypes.Property)
                {
                    PropertyInfo propertyInfo = (PropertyInfo)memberInfo;
                    if (typeof(DependencyProperty).IsAssignableFrom(propertyInfo.PropertyType))
                    {
                        dp = (DependencyProperty)propertyInfo.GetValue(element, null);
                    }
                }

                if (dp != null)
                {
                    // GetBinding returns null both for unbound properties and for properties bound
                    // in other ways, such as MultiBinding, so only plain Binding objects are
                    // checked.
                    Binding b = BindingOperations.GetBinding(element, dp);
                    if (b != null)
                    {
                        if (element is FrameworkElement fe)
                        {
                            callbackDelegate(fe, b, dp);
                        }
                    }
                }
            }

            // Only framework elements and framework content elements are descended into. Logical
            // children that are not DependencyObjects, such as plain text, are skipped below.
            if (element is FrameworkElement || element is FrameworkContentElement)
            {
                foreach (object child in LogicalTreeHelper.GetChildren(element))
                {
                    if (child is DependencyObject depChild)
                    {
                        FindBindingsRecursively(depChild, callbackDelegate);
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Notify a property change
        /// </summary>
        /// <param name="propertyName">property name to notify</param>
        public void NotifyPropertyChange(string propertyName)
        {
            // The null-conditional call makes raising the event a no-op when nothing is
            // subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// PropertyChanged event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
