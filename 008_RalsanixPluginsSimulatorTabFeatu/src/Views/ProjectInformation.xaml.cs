/*
 * Shows a window with the current project's header details (name, firmware version, the
 * SeldelinVersion value, device type, project file and system-variable file paths) and lets the
 * user edit the name and firmware version in place. The window is its own binding source: each
 * property setter raises PropertyChanged, and the values are seeded from the shared
 * SimuGeneralMethods.ProjectHeaderData and CurrentProjectFile. An edit button toggles between idle
 * and editing by its Opacity. The second press validates the bound controls in mainGrid, writes
 * the new value into the shared header data and saves through SimulatorView.CreateSaveProject. For
 * a name change, that press also renames the project file to match.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
namespace Ralsanix.Plugins.SimulatorTabFeature.Views
{
    /// <summary>
    /// Interaction logic for ProjectInformation.xaml
    /// </summary>
    public partial class ProjectInformation : Window, INotifyPropertyChanged
    {
        #region Public Members

        /// <summary>
        /// The setter ignores null or an unchanged value, so no PropertyChanged is raised and the
        /// field keeps its previous text; every string property here uses the same guard except
        /// DeviceType.
        /// </summary>
        public string ProjectName
        {
            get
            {
                return mProjectName;
            }
            set
            {
                if (value == null || value.Equals(mProjectName))
                    return;
                mProjectName = value;
                NotifyPropertyChange(nameof(ProjectName));
            }
        }

        public string FwVersion
        {
            get
            {
                return mFwVersion;
            }
            set
            {
                if (value == null || value.Equals(mFwVersion))
                    return;
                mFwVersion = value;
                NotifyPropertyChange(nameof(FwVersion));
            }
        }

        public string SeldelinVersion
        {
            get
            {
                return mSeldelinVersion;
            }
            set
            {
                if (value == null || value.Equals(mSeldelinVersion))
                    return;
                mSeldelinVersion = value;
                NotifyPropertyChange(nameof(SeldelinVersion));
            }
        }

        public string DeviceType
        {
            get
            {
                return mDeviceType;
            }
            set
            {
                // Unlike the other string setters, null is accepted here, so a null device type
                // from the header data is stored and reported.
                if (value == mDeviceType)
                    return;
                mDeviceType = value;
                NotifyPropertyChange(nameof(DeviceType));
            }
        }

        public string FileLocation
        {
            get
            {
                return mFileLocation;
            }
            set
            {
                if (value == null || value.Equals(mFileLocation))
                    return;

                mFileLocation = value;
                NotifyPropertyChange(nameof(FileLocation));
            }
        }

        public string SysVarFileLocation
        {
            get { return mSysVarFileLocation; }
            set
            {
                if (value == null || value.Equals(mSysVarFileLocation))
                    return;

                mSysVarFileLocation = value;
                NotifyPropertyChange(nameof(SysVarFileLocation));
            }
        }

        /// <summary>
        /// Set true while the project name is in edit mode, and false when that edit is saved or
        /// cancelled.
        /// </summary>
        public bool ProjNameEnable
        {
            get
            {
                return mProjNameEnable;
            }
            set
            {
                if (value == mProjNameEnable)
                    return;
                mProjNameEnable = value;
                NotifyPropertyChange(nameof(ProjNameEnable));
            }
        }
        #endregion

        #region Private Members
        private string mProjectName = string.Empty;
        private string mFwVersion = string.Empty;
        private string mSeldelinVersion = string.Empty;
        private string mDeviceType = string.Empty;
        private string mFileLocation = string.Empty;
        private string mSysVarFileLocation = string.Empty;
        private bool mProjNameEnable = false;

        private readonly ResourceManager mResourceManager;
        private readonly SimulatorPlugin mSimulatorPlugin;
        private readonly SimulatorView mSimulatorView;
        /// <summary>
        /// Holds the distinct error messages from the last Validate call; every call replaces it
        /// with a new list.
        /// </summary>
        private List<string> lstErrorMessages;
        #endregion

        #region Constructor
        /// <summary>
        /// DataContext is set to the window itself after InitializeComponent so the XAML bindings
        /// resolve against these properties; the property assignments that follow then raise
        /// PropertyChanged for those bindings.
        /// </summary>
        public ProjectInformation(SimulatorPlugin simulatorPlugin, ResourceManager resourceManager, SimulatorView simulatorView)
        {
            mResourceManager = resourceManager;
            mSimulatorPlugin = simulatorPlugin;
            mSimulatorView = simulatorView;
            InitializeComponent();
            DataContext = this;

            ProjectName = SimuGeneralMethods.ProjectHeaderData.ProjectName;
            FwVersion = SimuGeneralMethods.ProjectHeaderData.FwVersion;
            SeldelinVersion = SimuGeneralMethods.ProjectHeaderData.SeldelinVersion;
            // When the stored device type text parses as a ConfigDeviceType, its description is
            // shown; otherwise the raw stored text is shown unchanged.
            if (Enum.TryParse(SimuGeneralMethods.ProjectHeaderData.DeviceType, out ConfigDeviceType configDeviceType))
            {
                DeviceType = configDeviceType.GetDescription();
            }
            else
            {
                DeviceType = SimuGeneralMethods.ProjectHeaderData.DeviceType;
            }
            FileLocation = SimuGeneralMethods.CurrentProjectFile;
            SysVarFileLocation = SimuGeneralMethods.ProjectHeaderData.SvarFilePath;

            // FindResource throws if no resource has this key, and a resource that is not a Style
            // leaves Style null.
            Style = FindResource("CommonInformationWindow") as Style;
        }
        #endregion

        private void BtnCloseX_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Return commits the edit by running the edit-button handler with that button as sender;
        /// because the button sits at .9 opacity while editing, that call takes the save branch.
        /// Escape restores the name from the shared header data and leaves edit mode without
        /// saving.
        /// </summary>
        private void TxtBoxName_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                BtnEditName_Click(btnEditName, null);
            }
            else if (e.Key == Key.Escape)
            {
                ProjectName = SimuGeneralMethods.ProjectHeaderData.ProjectName;
                btnEditName.Opacity = 1;
                ProjNameEnable = false;
            }
        }

        /// <summary>
        /// Uses the same commit and cancel keys as the name box, but here edit mode is left by
        /// disabling txtBoxVersion directly.
        /// </summary>
        private void TxtBoxVersion_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                BtnEditVersion_Click(btnEditVersion, null);
            }
            if (e.Key == Key.Escape)
            {
                FwVersion = SimuGeneralMethods.ProjectHeaderData.FwVersion;
                btnEditVersion.Opacity = 1;
                txtBoxVersion.IsEnabled = false;
            }
        }

        /// <summary>
        /// Opacity doubles as the edit-state flag. At 1 the window is idle, so a press enters
        /// editing (.9) and moves the caret to the end of the name; at any other value a press
        /// commits.
        /// </summary>
        private void BtnEditName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = sender as Button;
                if (btn != null)
                {
                    if (btn.Opacity == 1)
                    {
                        btn.Opacity = .9;
                        ProjNameEnable = true;
                        txtBoxName.CaretIndex = txtBoxName.Text.Length;
                        txtBoxName.Focus();
                    }
                    else
                    {
                        // If any bound rule in mainGrid fails, the window stays in edit mode with
                        // the failing controls marked invalid.
                        if (!Validate(mainGrid))
                            return;
                        // The header is updated before saving so that CreateSaveProject writes the
                        // new name; if the save fails, both the bound property and the header go
                        // back to previousValue.
                        string previousValue = SimuGeneralMethods.ProjectHeaderData.ProjectName;
                        SimuGeneralMethods.ProjectHeaderData.ProjectName = ProjectName;
                        if (mSimulatorView.CreateSaveProject())
                        {
                            // The new path keeps the current file's folder and combines the new
                            // name with the extension resource string; for example, a project in
                            // folder P renamed to Alpha moves to P\Alpha followed by that
                            // extension.
                            string newFileName = Directory.GetParent(SimuGeneralMethods.CurrentProjectFile).FullName + "\\" + ProjectName + mResourceManager.GetString("SELDELIN_EXNTESION_SINGLE");
                            try
                            {
                                // FileLocation and CurrentProjectFile switch to the new path only
                                // after the move succeeds; if the move throws, an error is
                                // reported and both keep the old path.
                                File.Move(FileLocation, newFileName);
                                FileLocation = newFileName;
                                SimuGeneralMethods.CurrentProjectFile = newFileName;
                            }
                            catch
                            {
                                mSimulatorPlugin.Result(EnumLogLevel.ERROR, mResourceManager.GetString("ERRMSG_EDIT_PROJECT_NAME_FAIL"), null, true);
                            }
                            finally
                            {
                                // The cursor is reset to the default whether or not the move
                                // worked.
                                GeneralMethods.CursorAnimation(CursorState.Default);
                            }
                        }
                        else
                        {
                            ProjectName = previousValue;
                            SimuGeneralMethods.ProjectHeaderData.ProjectName = previousValue;
                        }
                        // Runs after either outcome of the save, returning the button and the text
                        // box to the idle state.
                        btn.Opacity = 1;
                        ProjNameEnable = false;
                    }
                }
            }
            catch
            {
                // Any other exception during the edit is reported as an error through the plugin's
                // Result call.
                mSimulatorPlugin.Result(EnumLogLevel.ERROR, mResourceManager.GetString("ERRMSG_EDIT_PROJECT_FAIL"), null, true);
            }
        }

        /// <summary>
        /// Follows the same two-press flow as the name edit, but only the firmware version is saved
        /// and no file is renamed.
        /// </summary>
        private void BtnEditVersion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = sender as Button;
                if (btn != null)
                {
                    if (btn.Opacity == 1)
                    {
                        btn.Opacity = .9;
                        txtBoxVersion.IsEnabled = true;
                        txtBoxVersion.CaretIndex = txtBoxVersion.Text.Length;
                        txtBoxVersion.Focus();
                    }
                    else
                    {
                        if (!Validate(mainGrid))
                            return;
                        string previousValue = SimuGeneralMethods.ProjectHeaderData.FwVersion;
                        SimuGeneralMethods.ProjectHeaderData.FwVersion = FwVersion;
                        // A failed save restores the previous version in both the bound property
                        // and the shared header.
                        if (!mSimulatorView.CreateSaveProject())
                        {
                            FwVersion = previousValue;
                            SimuGeneralMethods.ProjectHeaderData.FwVersion = previousValue;
                        }
                        btn.Opacity = 1;
                        txtBoxVersion.IsEnabled = false;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs every ValidationRule of every binding under parent against the control's current
        /// value, but only for controls that are visible and enabled; a hidden parent counts as
        /// valid without any checks. Each failing binding is marked with Validation.MarkInvalid,
        /// and distinct error texts are gathered in lstErrorMessages. Checking continues after the
        /// first failure, so every invalid control gets marked before false is returned.
        /// </summary>
        private bool Validate(UIElement parent)
        {
            bool isValid = true;
            lstErrorMessages = new List<string>();
            if (parent.Visibility == Visibility.Visible)
            {
                FindBindingsRecursively(parent, (element, binding, dp) =>
                {
                    foreach (ValidationRule rule in binding.ValidationRules)
                    {
                        if (element.Visibility == Visibility.Visible && element.IsEnabled)
                        {
                            // The rule sees the value currently held by the dependency property,
                            // using the current UI culture.
                            ValidationResult result = rule.Validate(element.GetValue(dp), CultureInfo.CurrentUICulture);
                            if (!result.IsValid)
                            {
                                if (isValid)
                                    isValid = false;
                                BindingExpression bindingExp = element.GetBindingExpression(dp);
                                ValidationError validationError = new ValidationError(rule, bindingExp, result.ErrorContent, null);
                                Validation.MarkInvalid(bindingExp, validationError);
                                if (result.ErrorContent != null)
                                {
                                    string Validform = result.ErrorContent.ToString();
                                    if (!lstErrorMessages.Contains(Validform)) lstErrorMessages.Add(Validform);
                                }
                            }
                        }
                    }
                }
            );
            }
            return isValid;
        }
        /// <summary>
        /// Finds the bound dependency properties of element by reflecting over its public static
        /// fields and properties of type DependencyProperty, inherited ones included through
        /// FlattenHierarchy, and then recurses through the logical tree.
        /// </summary>
        private void FindBindingsRecursively(DependencyObject element, FoundBindingCallbackDelegate callbackDelegate)
        {
            foreach (var member in element.GetType().GetMembers(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy))
            {
                DependencyProperty dp = null;
                if (member.MemberType == MemberTypes.Field)
                {
                    var info = (FieldInfo)member;
                    if (typeof(DependencyProperty).IsAssignableFrom(info.FieldType))
                        dp = (DependencyProperty)info.GetValue(element);
                }
                else if (member.MemberType == MemberTypes.Property)
                {
                    var info = (PropertyInfo)member;
                    if (typeof(DependencyProperty).IsAssignableFrom(info.PropertyType))
                        dp = (DependencyProperty)info.GetValue(element, null);
                }
                if (dp != null)
                {
                    // GetBinding returns only a plain Binding, so properties bound with other
                    // binding types are skipped.
                    Binding bind = BindingOperations.GetBinding(element, dp);
                    if (bind != null)
                    {
                        // Only FrameworkElement owners are reported, since the callback reads
                        // their Visibility and IsEnabled.
                        FrameworkElement frameworkElement = element as FrameworkElement;
                        if (frameworkElement != null)
                            callbackDelegate(frameworkElement, bind, dp);
                    }
                }
            }
            // Logical children are visited only for framework elements, and children that are not
            // DependencyObjects, such as plain text content, are skipped.
            if ((element is FrameworkElement) || (element is FrameworkContentElement))
            {
                foreach (object obj in LogicalTreeHelper.GetChildren(element))
                {
                    DependencyObject depend = obj as DependencyObject;
                    if (depend != null)
                        FindBindingsRecursively(depend, callbackDelegate);
                }
            }
        }

        private delegate void FoundBindingCallbackDelegate(FrameworkElement element, Binding binding, DependencyProperty dp);

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property and does nothing when there are no
        /// subscribers.
        /// </summary>
        public void NotifyPropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
