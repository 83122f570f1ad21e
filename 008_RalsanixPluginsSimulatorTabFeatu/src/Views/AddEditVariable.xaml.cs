/*
 * Implements a WPF dialog that adds a simulator variable or edits an existing one. The window is
 * its own DataContext, so the properties below feed the bindings through PropertyChanged. The
 * constructor fills the class, data type and function lists from enums and SimuGeneralMethods, and
 * copies in the values of a passed VariableItem. The selection handlers switch between the
 * function and data type fields and keep UserAccess and DisplayValue consistent. The Add/Update
 * click checks the bindings' validation rules, then the tag and source rules and the instance
 * limits, and finally either changes the matching VariableEntry or adds a new one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Ralsanix.Validator.Operands;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.SimulatorTabFeature.Views
{
    public partial class AddEditVariable : INotifyPropertyChanged
    {
        /// <summary>
        /// Resolves every header and error text shown in the message boxes, by key.
        /// </summary>
        private readonly ResourceManager mResourceManager;

        #region -

        /// <summary>
        /// These enable flags start true. The constructor turns the class and type ones off only
        /// for Global and Constant items, and the value type flag only for Constant items.
        /// </summary>
        private bool mBoolValueTypeEnabled = true;
        private bool mTxtValueEnabled = true;
        private bool mCmbVarClassEnabled = true;
        private bool mCmbVarTypeEnabled = true;
        /// <summary>
        /// Rebuilt on each Validate call and holding each distinct ErrorContent text once.
        /// </summary>
        private List<string> lstErrorMessages;
        private List<string> mCmbVariableFunSource = new List<string>();
        private List<VarDataType> mCmbVariableTypeSource = new List<VarDataType>();
        /// <summary>
        /// True only while an existing item is being loaded, from the constructor until
        /// Window_Loaded. While it is set, the two selection handlers neither reset the type
        /// selection nor clear DisplayValue, so the loaded values survive.
        /// </summary>
        private bool isLoaded;
        private List<KeyValue> mCmbVariableClassSource = new List<KeyValue>();

        /// <summary>
        /// True when the constructor got no item. It enables the duplicate-source and tag-collision
        /// checks that apply only to new variables.
        /// </summary>
        public bool NewVar
        {
            get => mNewVar;
            set
            {
                // Each setter returns on an unchanged value, so PropertyChanged fires only on a
                // real change.
                if (value == mNewVar)
                {
                    return;
                }

                mNewVar = value;
                NotifyPropertyChange("NewVar");
            }
        }

        private bool mNewVar;

        public bool TagEnabled
        {
            get => mTagEnabled;
            set
            {
                if (value == mTagEnabled)
                {
                    return;
                }

                mTagEnabled = value;
                NotifyPropertyChange("TagEnabled");
            }
        }
        private bool mTagEnabled;

        public bool BoolValueTypeEnabled 
        {
            get => mBoolValueTypeEnabled;
            set
            {
                if (value == mBoolValueTypeEnabled)
                {
                    return;
                }

                mBoolValueTypeEnabled = value;
                NotifyPropertyChange("BoolValueTypeEnabled");
            }
        }

        public bool TxtValueEnabled
        {
            get => mTxtValueEnabled;
            set
            {
                if (value == mTxtValueEnabled)
                {
                    return;
                }

                mTxtValueEnabled = value;
                NotifyPropertyChange("TxtValueEnabled");
            }
        }

        public bool CmbVarClassEnabled
        {
            get => mCmbVarClassEnabled;
            set
            {
                if (value == mCmbVarClassEnabled)
                {
                    return;
                }

                mCmbVarClassEnabled = value;
                NotifyPropertyChange("CmbVarClassEnabled");
            }
        }

        public bool CmbVarTypeEnabled
        {
            get => mCmbVarTypeEnabled;
            set
            {
                if (value == mCmbVarTypeEnabled)
                {
                    return;
                }

                mCmbVarTypeEnabled = value;
                NotifyPropertyChange("CmbVarTypeEnabled");
            }
        }

        /// <summary>
        /// The list setters compare references, so Add on the current list raises no notification;
        /// only assigning another list instance does.
        /// </summary>
        public List<string> CmbVariableFunSource
        {
            get => mCmbVariableFunSource;
            set
            {
                if (value == mCmbVariableFunSource)
                {
                    return;
                }

                mCmbVariableFunSource = value;
                NotifyPropertyChange("CmbVariableFunSource");
            }
        }

        public List<VarDataType> CmbVariableTypeSource
        {
            get => mCmbVariableTypeSource;
            set
            {
                if (value == mCmbVariableTypeSource)
                {
                    return;
                }

                mCmbVariableTypeSource = value;
                NotifyPropertyChange("CmbVariableTypeSource");
            }
        }

        public List<KeyValue> CmbVariableClassSource
        {
            get => mCmbVariableClassSource;
            set
            {
                if (value == mCmbVariableClassSource)
                {
                    return;
                }

                mCmbVariableClassSource = value;
                NotifyPropertyChange("CmbVariableClassSource");
            }
        }

        public string Source
        {
            get => mSource;
            set
            {
                // Null is ignored, so these string properties never become null and Source.Trim()
                // in the click handler is always safe to call. For example, an item with a null
                // Tag leaves VarTag at its initial empty string.
                if (value == null || value.Equals(mSource))
                {
                    return;
                }

                mSource = value;
                NotifyPropertyChange("Source");
            }
        }

        private string mSource = string.Empty;

        public string VarTag
        {
            get => mTag;
            set
            {
                if (value == null || value.Equals(mTag))
                {
                    return;
                }

                mTag = value;
                NotifyPropertyChange("VarTag");
            }
        }

        private string mTag = string.Empty;

        public string Scope
        {
            get => mScope;
            set
            {
                if (value == null || value.Equals(mScope))
                {
                    return;
                }

                mScope = value;
                NotifyPropertyChange("Scope");
            }
        }

        private string mScope = string.Empty;

        public string Comment
        {
            get => mComment;
            set
            {
                if (value == null || value.Equals(mComment))
                {
                    return;
                }

                mComment = value;
                NotifyPropertyChange("Comment");
            }
        }

        private string mComment = string.Empty;

        public object DisplayValue
        {
            get => mdisplayValue;
            set
            {
                // The comparison uses object references, so two boxed copies of the same number
                // count as different and still raise a notification.
                if (value == mdisplayValue)
                {
                    return;
                }

                mdisplayValue = value;
                NotifyPropertyChange("DisplayValue");
            }
        }

        private object mdisplayValue;

        #endregion

        /// <summary>
        /// The setter resets TxtValueEnabled even when the value is unchanged, so assigning the
        /// current access again still brings the value box in line: ReadWrite enables it and any
        /// other access disables it.
        /// </summary>
        public SvarAccessType UserAccess
        {
            get => mUserAccess;
            set
            {
                if (value == mUserAccess)
                {
                    TxtValueEnabled = this.UserAccess == SvarAccessType.ReadWrite ? true : false ;
                    return;
                }

                mUserAccess = value;
                NotifyPropertyChange("UserAccess");
                TxtValueEnabled = this.UserAccess == SvarAccessType.ReadWrite ? true : false; 
            }
        }

        private Ralsanix.Interfaces.SvarAccessType mUserAccess;

        /// <summary>
        /// A null item opens the dialog in add mode. Any other item opens it in edit mode with that
        /// item's values copied in.
        /// </summary>
        public AddEditVariable(VariableItem item = null)
        {
            InitializeComponent();
            this.DataContext = this;
            mResourceManager = new ResourceManager("Ralsanix.Plugins.SimulatorTabFeature.Resources.SimulatorResource", Assembly.GetExecutingAssembly());
            int classIndex = 0;

            // The handler is attached before the class list and selection are set, so the
            // SelectedIndex assignment further down runs it once and applies the field visibility
            // and UserAccess for the initial class.
            CmbVariableClass.SelectionChanged += CmbVariableClass_SelectionChanged;   

            // Distinct drops enum members that share a numeric value, so each class appears only
            // once.
            foreach (VarClass varClass in Enum.GetValues(typeof(VarClass)).Cast<VarClass>().Distinct())
            {
                if (item == null)
                {
                    // In add mode, Constant and Global are never offered.
                    if (varClass != VarClass.Constant && varClass != VarClass.Global)
                    {
                        CmbVariableClassSource.Add(new KeyValue()
                        {
                            value = Convert.ToInt16(varClass),
                            key = varClass.GetDescription()
                        });
                    }
                }
                else
                {
                    // A Discrete or FunctionBlockInstance item is offered every class except
                    // Constant and Global. A Constant or Global item is offered only its own
                    // class, which locks it. An item of any other class adds nothing here.
                    if (((item.Class == VarClass.Discrete || item.Class == VarClass.FunctionBlockInstance) 
                        && (varClass != VarClass.Constant && varClass != VarClass.Global))
                        || ((item.Class == VarClass.Constant || item.Class == VarClass.Global) 
                        && (item.Class.Equals(varClass))))
                    {
                        CmbVariableClassSource.Add(new KeyValue()
                        {
                            value = Convert.ToInt16(varClass),
                            key = varClass.GetDescription()
                        });
                    }

                    // The item's class, when it qualifies, was added just above, so Count - 1 is
                    // its position. For example, if it is the third entry added, Count is 3 and
                    // classIndex becomes 2.
                    if (item != null && item.Class.Equals(varClass))
                    {
                        classIndex = CmbVariableClassSource.Count - 1;
                    }
                }
            }

            // The function list holds the names of all entries in
            // SimuGeneralMethods.SimuFunctions. A FunctionBlockInstance stores one of these names.
            CmbVariableFunSource =
                SimuGeneralMethods.SimuFunctions.Select(x => x.Name).ToList();

            // Undefined, CharArray and Coil are never offered. Coil is set automatically for
            // function block instances.
            foreach (VarDataType type in Enum.GetValues(typeof(VarDataType)).Cast<VarDataType>().Distinct())
            {
                switch (type)
                {
                    case VarDataType.Undefined:
                    case VarDataType.CharArray:
                    case VarDataType.Coil:
                        break;

                    default:
                        CmbVariableTypeSource.Add(type);
                        break;
                }
            }

            // Each entry shows its description text, while SelectedValue carries the Int16 of the
            // enum. Enum.Parse later turns that numeric string back into a VarClass.
            CmbVariableClass.DisplayMemberPath = "key";
            CmbVariableClass.SelectedValuePath = "value";

            if (item == null)
            {
                isLoaded = false;
                NewVar = true;
                // classIndex is still 0 in add mode, so this selects the first offered data type.
                CmbVariableType.SelectedIndex = classIndex;
                // New variables start ReadWrite, which also enables the value text box through the
                // UserAccess setter.
                UserAccess = SvarAccessType.ReadWrite;
            }
            else
            {
                isLoaded = true;
                NewVar = false;
                Source = item.Source;
                VarTag = item.Tag;
                Scope = item.Scope;
                Comment = item.Comment;
                DisplayValue = item.DisplayValue;
                // Discrete items are always opened as ReadWrite, whatever access they carry.
                UserAccess = item.Class == VarClass.Discrete ? SvarAccessType.ReadWrite : item.UserAccess;
                // The type is selected before its SelectionChanged handler is attached further
                // down, so loading it does not clear DisplayValue.
                CmbVariableType.SelectedItem = item.Type;
                CmbFunction.SelectedItem = item.FunctionBlock;
            }


            // This runs CmbVariableClass_SelectionChanged. In edit mode isLoaded is still true, so
            // the loaded type is kept. However, a FunctionBlockInstance item gets UserAccess
            // ReadDenied here, overriding the access copied above.
            CmbVariableClass.SelectedIndex = classIndex;
            txtSource.Focus();
            // The handler is attached only after the initial values are in place. OnClosing
            // detaches it again.
            CmbVariableType.SelectionChanged += CmbVariableType_SelectionChanged;
            // Global and Constant items keep their class and type fixed and allow the tag to be
            // edited. Constant items also have the value type switch disabled.
            if (item != null && item.Class == VarClass.Global)
            {
                CmbVarClassEnabled = false;
                CmbVarTypeEnabled = false;
                TagEnabled = true;
            }
            else if (item != null && item.Class == VarClass.Constant)
            {
                CmbVarClassEnabled = false;
                CmbVarTypeEnabled = false;
                BoolValueTypeEnabled = false;
                TagEnabled = true;
            }
        }

        /// <summary>
        /// Clearing isLoaded ends the loading phase. From then on, class and type changes reset the
        /// type selection and DisplayValue.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            isLoaded = false;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The checks run in a fixed order and each failure returns after its message: binding
        /// rules, then tag spacing and collisions, then source spacing, then the new-variable
        /// duplicates. Only after that is the entry updated or added.
        /// </summary>
        private void BtnAddUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Any failing rule on a visible, enabled bound control stops here, and Validate has
            // already marked those controls invalid.
            if (Validate(mainGrid) == false)
                return;

            // The tag rules apply only when a tag is entered; an empty tag skips them all.
            if (string.IsNullOrEmpty(this.VarTag) == false)
            {
                // Because of the Trim, only inner spaces are rejected: "ab c" fails, while " abc "
                // passes this check. Tabs are not tested here.
                if (VarTag.Trim().Contains(' '))
                {
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("ERRMSG_WHITESPACE_NOT_ALLOWED_TAG"), MessageBoxButton.OK, MessageBoxImage.Warning, this);
                    return;
                }
                // A tag may not equal any variable's Source, ignoring case. In edit mode this
                // includes the variable's own source.
                if (SimuGeneralMethods.SimuVariables.Any(v => v.Source.ToUpper().Equals(VarTag.ToUpper())))
                {
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("ERRMSG_SAME_SOURCE_EXIST_TAG"), MessageBoxButton.OK, MessageBoxImage.Warning, this);
                    return;
                }

                // A tag may not repeat another variable's tag. A match on a variable with the same
                // Source as this dialog is allowed, so an edited variable keeps its own tag.
                if (SimuGeneralMethods.SimuVariables.Any(v => string.IsNullOrEmpty(v.Tag) == false && v.Tag.ToUpper().Equals(VarTag.ToUpper()) && v.Source.ToUpper().Equals(Source.ToUpper()) == false))
                {
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("ERRMSG_SAME_TAG_EXIST"), MessageBoxButton.OK, MessageBoxImage.Warning, this);
                    return;
                }
            }

            // The source is checked the same way as the tag: only spaces between other characters
            // are rejected.
            if (Source.Trim().Contains(' '))
            {
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("ERRMSG_WHITESPACE_NOT_ALlOWED"), MessageBoxButton.OK, MessageBoxImage.Warning, this);
                return;
            }

            // A new variable's source may not equal any existing tag, ignoring case.
            if (NewVar && SimuGeneralMethods.SimuVariables.Any(v => string.IsNullOrEmpty(v.Tag) == false && v.Tag.ToUpper().Equals(Source.ToUpper())))
            {
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("ERRMSG_SAME_TAG_EXIST"), MessageBoxButton.OK, MessageBoxImage.Warning, this);
                return;
            }

            // A new variable whose source already exists is rejected. Otherwise a source that
            // matches an entry takes the update branch, and a source that matches none, even with
            // NewVar false, takes the add branch.
            if (NewVar && SimuGeneralMethods.SimuVariables.Any(v => v.Source.ToUpper().Equals(Source.ToUpper())))
            {
                RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("ERRMSG_FAIL_ADD_UPDATE"), MessageBoxButton.OK, MessageBoxImage.Warning, this);
                return;
            }
            else if (SimuGeneralMethods.SimuVariables.Any(v => v.Source.ToUpper().Equals(Source.ToUpper()))) // Updating existing Variable
            {
                // With no type selected, for example while the function block view has index -1,
                // Undefined is used.
                VarDataType dataType = CmbVariableType.SelectedItem != null ? (VarDataType)CmbVariableType.SelectedItem : VarDataType.Undefined;
                VariableEntry updatedVar = SimuGeneralMethods.SimuVariables.First(v => v.Source.ToUpper().Equals(Source.ToUpper()));
                // SelectedValue is the Int16 stored in the KeyValue, and Enum.Parse accepts its
                // numeric string.
                VarClass modifiedClass = (VarClass)Enum.Parse(typeof(VarClass), CmbVariableClass.SelectedValue.ToString());
                // A function block instance is always stored as Coil, so a change to or from that
                // class also counts as a type change below.
                VarDataType dtype = modifiedClass == VarClass.FunctionBlockInstance ? VarDataType.Coil : dataType;
                // A function block instance is allowed while fewer than MaxFbInstancesPerType
                // other variables already instance the same block. With a maximum of 4, three existing
                // instances allow one more and four do not. Other classes are allowed only when
                // CheckVarLimit returns false for that class and type.
                bool withinLimit = (modifiedClass == VarClass.FunctionBlockInstance && SimuGeneralMethods.SimuVariables.Count(v => v != updatedVar && v.Class == modifiedClass && v.FunctionBlock.Equals(CmbFunction.SelectedItem.ToString())) < SimuGeneralMethods.PlatformParameters.MaxFbInstancesPerType)
                    || (modifiedClass != VarClass.FunctionBlockInstance && !SimuCommonFunctions.CheckVarLimit(modifiedClass, dataType, SimuGeneralMethods.PlatformParameters));
                // Changing the class or the effective type offers to remove every reference to the
                // variable, and No leaves the variable untouched. With Yes the references are
                // removed here, and only when the limit check above accepts the edit.
                if (withinLimit && (modifiedClass != updatedVar.Class || dtype != updatedVar.Type))
                {
                    bool hasReference;
                    // The out flag reports whether any references were found, and the list holds
                    // the references to show and possibly remove.
                    List<VariableReference> referenceVariables = Variable.GetVariableReferences(updatedVar.Source, out hasReference);
                    if (hasReference)
                    {
                        // The message lists the found references, and answering No returns without
                        // saving anything.
                        string message = Variable.BuildReferencesMessage(referenceVariables, mResourceManager);
                        if (RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), message, MessageBoxButton.YesNo, MessageBoxImage.Question, this) == MessageBoxResult.Yes)
                            Variable.RemoveAllReferences(referenceVariables);
                        else
                            return;
                    }
                }

                // If the limit rejects the edit, the entry is not touched at all, even when
                // references were already checked above.
                if (withinLimit)
                {
                    // The tag is copied even when it is empty, which clears a previously set tag.
                    updatedVar.Tag = VarTag;
                    updatedVar.Class = modifiedClass;

                    // FunctionBlock is written only for function block instances. Moving to
                    // another class keeps the old name on the entry.
                    if (updatedVar.Class == VarClass.FunctionBlockInstance)
                        updatedVar.FunctionBlock = CmbFunction.SelectedItem.ToString();

                    updatedVar.Type = dtype;
                    updatedVar.Scope = this.Scope;
                    updatedVar.Comment = this.Comment;
                    updatedVar.DisplayValue = this.DisplayValue;
                    updatedVar.UserAccess = this.UserAccess;
                    // A null DisplayValue or one whose text is empty marks the entry
                    // uninitialised; anything else marks it initialised.
                    updatedVar.IsInitialized = string.IsNullOrEmpty(this.DisplayValue?.ToString()) == false ? true : false;
                    // Runs after the entry has changed and before the window closes.
                    OperandHelper.UpdateIndexAndSetValue();
                    this.Close();
                }
                else
                {
                    // The format receives the entry's stored Type and Class as {0} and {1}.
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                        string.Format(mResourceManager.GetString("ERRMSG_VARIABLE_LIMIT"), updatedVar.Type, updatedVar.Class), MessageBoxButton.OK, MessageBoxImage.Warning, this);
                }
            }
            else // New Variable
            {
                // The source is trimmed when stored, so a trailing space typed in the box is not
                // saved.
                VariableEntry tempVar = new VariableEntry
                {
                    Source = Source.Trim(),
                    Tag = VarTag,
                    Scope = this.Scope,
                    Class = (VarClass)Enum.Parse(typeof(VarClass), CmbVariableClass.SelectedValue.ToString()),
                    Comment = this.Comment,
                    DisplayValue = this.DisplayValue,
                    UserAccess = this.UserAccess,
                    IsInitialized = string.IsNullOrEmpty(this.DisplayValue?.ToString()) == false ? true : false
                };

                // A function block instance takes its name from the function list and the fixed
                // Coil type. Other classes take the selected data type.
                if (tempVar.Class == VarClass.FunctionBlockInstance)
                {
                    tempVar.FunctionBlock = CmbFunction.SelectedItem.ToString();
                    tempVar.Type = VarDataType.Coil;
                }
                else
                {
                    tempVar.Type = (VarDataType)CmbVariableType.SelectedItem;
                }

                // Since the new entry is not in the list yet, every existing instance of the same
                // block counts. With a maximum of 4, three instances allow this one and four
                // reject it. Other classes need CheckVarLimit to return false.
                if ((tempVar.Class == VarClass.FunctionBlockInstance && SimuGeneralMethods.SimuVariables.Count(v => v.Class == tempVar.Class && v.FunctionBlock.Equals(tempVar.FunctionBlock)) < SimuGeneralMethods.PlatformParameters.MaxFbInstancesPerType) || (tempVar.Class != VarClass.FunctionBlockInstance && !SimuCommonFunctions.CheckVarLimit(tempVar.Class, tempVar.Type, SimuGeneralMethods.PlatformParameters)))
                {
                    // The entry is added only after the limit check passes, and the same index
                    // update as in the edit path follows.
                    SimuGeneralMethods.SimuVariables.Add(tempVar);
                    OperandHelper.UpdateIndexAndSetValue();
                    this.Close();
                }
                else
                {
                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), string.Format(mResourceManager.GetString("ERRMSG_VARIABLE_LIMIT"), tempVar.Type, tempVar.Class), MessageBoxButton.OK, MessageBoxImage.Warning, this);
                }
            }
        }

        /// <summary>
        /// Switches between the function and data type fields and keeps UserAccess in line with the
        /// chosen class.
        /// </summary>
        private void CmbVariableClass_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((VarClass)Enum.Parse(typeof(VarClass), CmbVariableClass.SelectedValue.ToString()) == VarClass.FunctionBlockInstance)
            {
                lblFunction.Visibility = CmbFunction.Visibility = Visibility.Visible;
                lblDatatype.Visibility = CmbVariableType.Visibility = Visibility.Collapsed;

                // Outside loading, the hidden type selection is cleared, which leaves the type
                // handler to clear DisplayValue.
                if (!isLoaded)
                    CmbVariableType.SelectedIndex = -1;
                // ReadDenied also disables the value text box through the UserAccess setter.
                UserAccess = SvarAccessType.ReadDenied;
            }
            else
            {
                lblFunction.Visibility = CmbFunction.Visibility = Visibility.Collapsed;
                lblDatatype.Visibility = CmbVariableType.Visibility = Visibility.Visible;

                // Index 0 selects the first offered data type whenever the type field becomes
                // visible again.
                if (!isLoaded)
                    CmbVariableType.SelectedIndex = 0;

                // Discrete forces ReadWrite. Other classes keep their access, but reassigning it
                // still brings TxtValueEnabled up to date.
                UserAccess = (VarClass)Enum.Parse(typeof(VarClass), CmbVariableClass.SelectedValue.ToString()) == VarClass.Discrete ? SvarAccessType.ReadWrite : UserAccess;
            }
        }

        /// <summary>
        /// Outside loading, a new type clears the value, so a value typed for the old type is not
        /// kept.
        /// </summary>
        private void CmbVariableType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!isLoaded)
                DisplayValue = null;
        }

        /// <summary>
        /// Removes characters that are not allowed in a source name: a leading digit, whitespace,
        /// control and surrogate characters, separators, symbols and punctuation. The underscore is
        /// always kept.
        /// </summary>
        private void TxtSource_TextChanged(object sender, TextChangedEventArgs e)
        {
            int index = 0;
            string temp = txtSource.Text;

            foreach (var letter in txtSource.Text.ToCharArray())
            {
                if (letter != '_')
                {
                    // index counts positions in the original text. Replace removes every
                    // occurrence of the character, so "1a1" loses both ones and becomes "a".
                    if ((index == 0 && char.IsDigit(letter)) || char.IsWhiteSpace(letter) || char.IsControl(letter) || char.IsHighSurrogate(letter) || char.IsLowSurrogate(letter) || char.IsSeparator(letter) || char.IsSurrogate(letter) || char.IsSymbol(letter) || char.IsPunctuation(letter))
                    {
                        temp = temp.Replace(letter.ToString(), "");
                    }
                }
                index += 1;
            }

            // Setting Text raises TextChanged again, so the filter runs until nothing changes. For
            // example, "12" becomes "2" and then "", because the 2 is now the leading digit.
            txtSource.Text = temp;
            txtSource.Focus();
            // Moves the selection start to the caret position after the text has been rewritten.
            txtSource.SelectionStart = txtSource.CaretIndex;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Detaching the handler here matches the attachment at the end of the constructor.
            CmbVariableType.SelectionChanged-= CmbVariableType_SelectionChanged;
        }

        /// <summary>
        /// methods to inspect bindings and their states
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        private bool Validate(UIElement parent)
        {
            // When the parent is not visible nothing is checked and the result is true.
            bool isValid = true;
            lstErrorMessages = new List<string>();

            if (parent.Visibility == Visibility.Visible)
            {
                FindBindingsRecursively(parent, delegate (FrameworkElement element, Binding binding, DependencyProperty dp)
                {
                    foreach (ValidationRule rule in binding.ValidationRules)
                    {
                        // Hidden or disabled controls are skipped, so rules on the collapsed
                        // function or type field cannot block saving.
                        if (element.Visibility == Visibility.Visible && element.IsEnabled == true)
                        {
                            // The rule is run against the control's current property value, not
                            // against the bound source.
                            var boundResult = rule.Validate(element.GetValue(dp), CultureInfo.CurrentUICulture);
                            if (boundResult.IsValid == false)
                            {
                                if (isValid)
                                    isValid = false;

                                BindingExpression expression = element.GetBindingExpression(dp);
                                ValidationError error = new ValidationError(rule, expression, boundResult.ErrorContent, null);
                                // Marking the binding invalid makes WPF show the error on that
                                // control, and it also records the error for Validation.GetErrors.
                                Validation.MarkInvalid(expression, error);

                                if (boundResult.ErrorContent != null)
                                {
                                    var message = boundResult.ErrorContent.ToString();
                                    if (lstErrorMessages.Contains(message) == false)
                                        lstErrorMessages.Add(message);
                                }
                            }
                        }
                    }
                });
            }
            return isValid;
        }

        /// <summary>
        /// The callback receives each bound element, its Binding and the bound property in turn.
        /// </summary>
        private delegate void FoundBindingCallbackDelegate(FrameworkElement element, Binding binding, DependencyProperty dp);

        /// <summary>
        /// Looks up the public static DependencyProperty fields and properties of the element's
        /// type, including inherited ones, and passes each property that has a Binding to the
        /// callback. GetBinding returns only plain Binding objects, so multi and priority bindings
        /// are not visited.
        /// </summary>
        private void FindBindingsRecursively(DependencyObject element, FoundBindingCallbackDelegate callbackDelegate)
        {
            // Verify public DependencyProperty fields of element.
            foreach (MemberInfo memberInfo in element.GetType().GetMembers(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy))
            {
                DependencyProperty dp = null;
                if (memberInfo.MemberType == MemberTypes.Field)
                {
                    var fieldInfo = (FieldInfo)memberInfo;
                    if (typeof(DependencyProperty).IsAssignableFrom(fieldInfo.FieldType))
                        dp = (DependencyProperty)fieldInfo.GetValue(element);
                }
                else if (memberInfo.MemberType == MemberTypes.Property)
                {
                    var propertyInfo = (PropertyInfo)memberInfo;
                    if (typeof(DependencyProperty).IsAssignableFrom(propertyInfo.PropertyType))
                        dp = (DependencyProperty)propertyInfo.GetValue(element, null);
                }

                if (dp != null)
                {
                    var binding = BindingOperations.GetBinding(element, dp);
                    if (binding != null)
                    {
                        var fe = element as FrameworkElement;
                        if (fe != null)
                            callbackDelegate(fe, binding, dp);
                    }
                }
            }
            // Recursion follows the logical tree only, and only through FrameworkElement and
            // FrameworkContentElement. Children that are not DependencyObjects, such as plain
            // strings, are skipped.
            if (element is FrameworkElement || element is FrameworkContentElement)
            {
                foreach (object obj in LogicalTreeHelper.GetChildren(element))
                {
                    var child = obj as DependencyObject;
                    if (child != null)
                        FindBindingsRecursively(child, callbackDelegate);

                }
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Event implemented from INotifyPropertyChanged Interface to support data binding notification
        /// from a command handler to the xaml
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// method to raise property changed event as required
        /// </summary>
        /// <param name="propertyName"></param>
        public void NotifyPropertyChange(string propertyName)
        {
            // The null check avoids raising the event when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion -

    }
}
