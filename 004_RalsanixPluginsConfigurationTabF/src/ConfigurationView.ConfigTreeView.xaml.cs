/*
 * Manages the tree of configuration sets in lstConfigSets and the address-mode parameter
 * selections held in FieldList. Each tree node built by AddNewNode stores its set name in its
 * tooltip and in the names of its view and delete buttons. SearchTreeView finds a node by that
 * tooltip and can detach it, which lets HandleChildTreeNode move existing nodes under a new
 * parent. The shared click handler reads the set name back from the clicked button's name to
 * either select or delete a set. For parameters, AddAddressModeParam looks at the selection state
 * of the address fields and then clears them all, adds and removes them as a group, or toggles one
 * field, calling AddRemoveParam for each change.
 */
using global::Ralsanix.Common;
using global::Ralsanix.Common.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Input;
using Ralsanix.PluginLoader;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature, IFeature, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Attaches one node per name in cfgValues under tvParent, reusing and moving any node
        /// already in lstConfigSets or building a new one, and expands the branch that holds
        /// selectItem.
        /// </summary>
        private void HandleChildTreeNode(List<string> cfgValues, TreeViewItem tvParent, string selectItem)
        {
            foreach (string current1 in cfgValues)
            {
                int level = 0;
                // The search is called with remove set, so a node that is found is detached from
                // its old parent before it is added under tvParent.
                TreeViewItem current = SearchTreeView(lstConfigSets, current1, true, ref level);
                if (level > 8)
                {
                    return;
                }
                if (current == null)
                {
                    // A name that is not yet in the tree gets a fresh node with its view and
                    // delete buttons.
                    current = AddNewNode(current1);
                }
                tvParent.Items.Add(current);
                if (current1.Equals(selectItem))
                {
                    // Expanding the whole parent subtree as well as the node makes the selected
                    // set visible when it is nested several levels down.
                    tvParent.ExpandSubtree();
                    current.IsExpanded = true;
                }
            }
        }
        /// <summary>
        /// Searches depth-first from the top-level items and returns the first node whose tooltip
        /// matches current, or null if none does. Level is set to 1 once any top-level item is
        /// visited, and the nested overload passes it on without changing it.
        /// </summary>
        private TreeViewItem SearchTreeView(TreeView treeView, string current, bool @remove, ref int level)
        {
            TreeViewItem treeViewItem = null;
            foreach (TreeViewItem treeViewItem2 in treeView.Items)
            {
                level = 1;
                // Matching compares the tooltip with the set name exactly; the
                // first node found in tree order wins.
                if (treeViewItem2.ToolTip.ToString().Equals(current))
                {
                    treeViewItem = treeViewItem2;
                    if (@remove)
                    {
                        treeView.Items.Remove(treeViewItem2);
                    }
                }
                else
                {
                    treeViewItem = SearchTreeView(treeViewItem2, current, @remove, ref level);
                }
                // Stopping at the first match also means enumeration never goes on over a
                // collection that was just changed by the removal.
                if (treeViewItem != null)
                {
                    break;
                }
            }
            return treeViewItem;
        }
		/// <summary>
		/// Reloads the parent-set combo from ConfigSetList and resets the current and default set
		/// selections.
		/// </summary>
		private void SetInitialConfig()
		{
			this.cmb_ParentConfigSet.Items.Clear();
			foreach (string item in this.ConfigSetList)
			{
				this.cmb_ParentConfigSet.Items.Add(item);
			}
			// Going through -1 before 0 makes the selection change even when index 0 was already
			// selected, so anything that reacts to that change runs again.
			this.cmb_ConfigSet.SelectedIndex = -1;
			this.cmb_ConfigSet.SelectedIndex = 0;
			if (string.IsNullOrEmpty(ConfigurationView.DefaultConfig))
			{
				this.cmb_DefaultConfigSet.SelectedIndex = 0;
			}
		}
        /// <summary>
        /// Builds a node whose header holds a view button, a delete button and the name as text.
        /// Each button is named "&lt;resource text&gt;_&lt;name&gt;", which the click handler
        /// splits again, so a set named "Set_A" with view text "View" gives the button name
        /// "View_Set_A".
        /// </summary>
        private TreeViewItem AddNewNode(string name)
        {
            StackPanel treeStackPanel = new StackPanel()
            {
                Name = "sp" + name,
                Orientation = Orientation.Horizontal,
                Background = Brushes.Transparent as Brush
            };

            Button button1 = new Button()
            {
                Name = this.mResourceManager.GetString("ACTION_VIEW") + "_" + name,
                Content = new Image()
                {
                    Source = new BitmapImage(new Uri("/Images/view.png", UriKind.RelativeOrAbsolute))
                },
                Margin = new Thickness(0.0, 0.0, 5.0, 0.0),
                Width = 25.0,
                Height = 25.0,
                ToolTip = this.mResourceManager.GetString("ACTION_VIEW")
            };
            button1.IsTabStop = false;
            button1.Click += new RoutedEventHandler(this.Btn_ViewRemoveConfigSet_Click);

            Button button2 = new Button()
            {
                Name = this.mResourceManager.GetString("ACTION_DELETE") + "_" + name,
                Content = new Image()
                {
                    Source = new BitmapImage(new Uri(DELETE_BUTTON_PATH, UriKind.RelativeOrAbsolute))
                },
                Margin = new Thickness(0.0),
                Width = 25.0,
                Height = 25.0,
                ToolTip = this.mResourceManager.GetString("ACTION_DELETE")
            };
            button2.IsTabStop = false;
            button2.Click += new RoutedEventHandler(this.Btn_ViewRemoveConfigSet_Click);

            TextBlock text1 = new TextBlock()
            {
                Name = "tb_" + name,
                Text = name,
                Margin = new Thickness(5.0)
            };

            treeStackPanel.Children.Add(button1);
            treeStackPanel.Children.Add(button2);
            treeStackPanel.Children.Add(text1);

            // SearchTreeView matches on this tooltip, so it has to stay equal to the set name.
            TreeViewItem treeViewItem = new TreeViewItem()
            {
                Header = treeStackPanel,
                ToolTip = name
            };
            treeViewItem.MouseDoubleClick += new MouseButtonEventHandler(this.TvItem_MouseDoubleClick);
            return treeViewItem;
        }
        /// <summary>
        /// Handles both node buttons: the first part of the split button name decides between
        /// delete and view, and parts one and two are joined to rebuild the set name. For example,
        /// "View_Set_A" splits into View, Set and A, which gives back "Set_A".
        /// </summary>
        private void Btn_ViewRemoveConfigSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string[] strArray = (sender as Button).Name.Split('_');
                string configSet = strArray[1] + "_" + strArray[2];
                if (strArray[0].Equals(this.mResourceManager.GetString("ACTION_DELETE")))
                {
                    // Deletion only goes ahead after the user answers Yes. Any other answer leaves
                    // the tree and the sets unchanged.
                    if (RalsanixMessageBox.Show(this.mResourceManager.GetString("MSG_HEADER"), this.mResourceManager.GetString("MSG_CLEAR_SELECTED_CONFIG_SET"), MessageBoxButton.YesNo, global::Ralsanix.Common.Infrastructure.MessageBoxImage.Question, (Window)null, false) != MessageBoxResult.Yes)
                        return;
                    List<string> lstConfigSets = new List<string>();
                    lstConfigSets.Add(configSet);
                    int level = 0;
                    // The node is found without being detached here, and it is handed to
                    // TreeItemRecursive together with a list that already holds the deleted set's
                    // own name.
                    this.TreeItemRecursive(this.SearchTreeView(this.lstConfigSets, configSet, false, ref level), ref lstConfigSets);
                    this.UpdateConfigSetAndParam(ref lstConfigSets);
                    // The tree is rebuilt after the set data is updated, and the current combo
                    // selection is then applied again as both arguments to SetSelectedConfig.
                    this.PrepareTree(configSet);
                    this.SetSelectedConfig(this.cmb_ConfigSet.SelectedItem.ToString(), this.cmb_ConfigSet.SelectedItem.ToString(), true);
                    // The master checkbox is checked only when every visible field is either
                    // selected or unselected and disabled. A null FieldList leaves it unchecked.
                    this.fieldMainCheckBox.IsChecked = new bool?(this.FieldList != null && this.FieldList.Count<ConfigFieldsItem>(c => c.IsSelected && c.Visible == Visibility.Visible || !c.IsSelected && !c.IsEnabled && c.Visible == Visibility.Visible) == this.FieldList.Count<ConfigFieldsItem>(c => c.Visible == Visibility.Visible));
                }
                else
                {
                    // createTree is cleared before the combo selection changes, so code that
                    // reacts to that change sees it as false.
                    createTree = false;
                    this.cmb_ConfigSet.SelectedItem = configSet;
                }
            }
            catch
            {
                // Any failure in either path, including a button name with fewer than three parts,
                // is reported through the plugin at high log level instead of being thrown.
                this.mConfigurationPlugin.Result(EnumLogLevel.High, this.mResourceManager.GetString("ERRMSG_CONFIG_REMOVE"), null, true);
            }
        }
        /// <summary>
        /// Appends to FieldList, without clearing it first, the fields stored in ConfigParamSet
        /// under the key current. First throws if no key matches.
        /// </summary>
        private void UpdateFieldList(string current)
        {
            foreach (ConfigFieldsItem configFieldsItem in ConfigGeneralMethods.ConfigParamSet.First<KeyValuePair<string, List<ConfigFieldsItem>>>(c => c.Key.Equals(current)).Value)
                this.FieldList.Add(configFieldsItem);
        }
        /// <summary>
        /// This overload does the recursive step for SearchTreeView on a node's children and uses
        /// the same rules: tooltip match, optional detach, first match wins.
        /// </summary>
        private TreeViewItem SearchTreeView(TreeViewItem item, string current, bool @remove, ref int level)
        {
            TreeViewItem treeViewItem = null;
            foreach (TreeViewItem treeViewItem2 in item.Items)
            {
                if (treeViewItem2.ToolTip.ToString().Equals(current))
                {
                    treeViewItem = treeViewItem2;
                    if (@remove)
                        item.Items.Remove(treeViewItem2);
                }
                else
                    treeViewItem = this.SearchTreeView(treeViewItem2, current, @remove, ref level);
                if (treeViewItem != null)
                    break;
            }
            return treeViewItem;
        }
        /// <summary>
        /// Does nothing when no field has this id. With displayReq false, the field's IsSelected is
        /// set to false, but AddRemoveParam still receives isSelect, because the expression reduces
        /// to isSelect. For example, isSelect true and displayReq false gives IsSelected false and
        /// the parameter is added.
        /// </summary>
        private void AddParameterToScreen(uint id, bool isSelect, bool displayReq = true)
        {
            if (!this.FieldList.Any<ConfigFieldsItem>(f => f.Id == id))
                return;
            this.FieldList.Find(f => f.Id == id).IsSelected = displayReq ? isSelect : displayReq;
            this.AddRemoveParam(this.FieldList.Find(f => f.Id == id), (isSelect && !displayReq) | isSelect, false, ConfigDeviceType.NONE, false);
            // The value is cleared only when displayReq is true and the field ends up unselected.
            if (!displayReq || this.FieldList.Find(f => f.Id == id).IsSelected)
                return;
            this.FieldList.Find(f => f.Id == id).Value = string.Empty;
        }
        /// <summary>
        /// Chooses one of three paths from the address fields' state, then checks again for an
        /// empty selection when the call is a single toggle, which is when allChecked is null.
        /// </summary>
        private void AddAddressModeParam(ConfigFieldsItem config, bool? allChecked = null)
        {
            List<ConfigFieldsItem> addressFields = this.GetAddressFields();
            // All address params are cleared only when nothing blocks it: either allChecked is
            // false or no field is selected, and no MCU or MAC mode group field and no visible
            // disabled field is selected.
            if ((allChecked == false || !addressFields.Any<ConfigFieldsItem>(f => f.IsSelected))
                && !addressFields.Any<ConfigFieldsItem>(f => (f.Id == MCU_GROUP_ID || f.Id == MAC_MODE_GROUP_ID) && f.IsSelected)
                && !addressFields.Any<ConfigFieldsItem>(f => !f.IsEnabled && f.IsSelected && f.Visible == Visibility.Visible))
            {
                this.AllCleanAddressModeParams(addressFields, config, false, ConfigDeviceType.NONE);
            }
            else if (addressFields.Count<ConfigFieldsItem>(c => c.IsSelected) == 1 && config.IsSelected)
            {
                // When exactly one address field is selected and it is config, the whole group is
                // rebalanced and the MAC mode value sets up Tmac. First throws if no field has
                // MAC_MODE_ID.
                this.AddRemoveAddressParams(addressFields, config);
                this.SetTmac(this.FieldList.First<ConfigFieldsItem>(f => f.Id == MAC_MODE_ID).Value);
                this.SetBsac();
            }
            else
            {
                // Otherwise config is removed with its dependents. If it is now unselected, it is
                // added back in its unselected state.
                this.AddRemoveParam(config, false, false, ConfigDeviceType.NONE, false);
                this.AddRemoveDependentConfig(config, false);
                if (!config.IsSelected)
                {
                    this.AddRemoveParam(config, true, false, ConfigDeviceType.NONE, false);
                    if (config.Id == FCFS_TIMED_RELEASE_ID)
                        this.AddParameterToScreen(FCFS_RELEASE_TIMEOUT_ID, true, config.IsSelected);
                }
                this.SetBsacTmac(config.Id);
            }
            if (!allChecked.HasValue && !addressFields.Any<ConfigFieldsItem>(f => f.IsSelected))
            {
                // The panel is swept a second time only if nothing is selected but config's child
                // panel still holds controls.
                System.Windows.Controls.WrapPanel childPanel = this.GetChildPanel(config);
                if (childPanel != null && childPanel.Children.Count > 0)
                    this.AllCleanAddressModeParams(addressFields, null, false, ConfigDeviceType.NONE);
            }
        }
        private void AddRemoveAddressParams(List<ConfigFieldsItem> lstConfig, ConfigFieldsItem config)
        {
            // When this is reached from AddAddressModeParam, exactly one field is selected, so
            // esacVisible is true there.
            bool esacVisible = false;
            if (lstConfig.Count<ConfigFieldsItem>(c => c.IsSelected) == 1)
                esacVisible = true;
            // The condition holds exactly when BsacParams has an entry whose Id differs from
            // config's, because the count test is joined with that same check.
            if (ConfigGeneralMethods.BsacParams.Exists(b => b.Id != config.Id) || lstConfig.Count<ConfigFieldsItem>(f =>
            {
                if (f.IsSelected)
                    return f.Visible == Visibility.Visible;
                return false;
            }) > 1 && ConfigGeneralMethods.BsacParams.Exists(b => b.Id != config.Id))
            {
                // Id 18 is handled only when esacVisible is true. Every other Id is handled either
                // way.
                if (config.Id != 18U || esacVisible)
                {
                    this.AddRemoveParam(config, false, false, ConfigDeviceType.NONE, false);
                    this.AddRemoveDependentConfig(config, false);
                }
            }
            // Each field in the list, including config, goes to AddRemoveAddModeParams under the
            // same Id 18 rule.
            foreach (ConfigFieldsItem config1 in lstConfig)
            {
                if (config1.Id != 18U || esacVisible)
                    this.AddRemoveAddModeParams(config1, config, esacVisible);
            }
        }
        private void AddRemoveAddModeParams(ConfigFieldsItem item, ConfigFieldsItem config, bool esacVisible)
        {
            // A different visible field with the same selection state as config is removed when
            // config is one of the BsacParams.
            if (item.Id != config.Id && item.IsSelected == config.IsSelected && item.Visible == Visibility.Visible && ConfigGeneralMethods.BsacParams.Exists(b => b.Id == config.Id))
                this.AddRemoveParam(item, false, false, ConfigDeviceType.NONE, false);
            else
            {
                // Fields that are config itself or match its selection state are left alone. Only
                // fields with the opposite selection state go on to be added.
                if (item.Id == config.Id || item.IsSelected == config.IsSelected)
                    return;
                // Such a field is added if it is visible, if it is a collapsed MCU or MAC mode
                // group field, or if it has Id 18 and esacVisible is true.
                if (item.Visible == Visibility.Visible || (item.Visible == Visibility.Collapsed && (item.Id == MCU_GROUP_ID || item.Id == MAC_MODE_GROUP_ID)) || (item.Id == 18U && esacVisible))
                    this.AddRemoveParam(item, true, false, ConfigDeviceType.NONE, false);
            }
        }
    }
}
