namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Media;
    using Ralsanix.Common;
    using Ralsanix.Common.Infrastructure;
    using Ralsanix.PluginLoader;

    /// <summary>
    /// Interaction logic for ConfigurationView user control
    /// </summary>
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature, IFeature
    {
        /// <summary>
        /// Adds controls in UI
        /// </summary>
        /// <param name="wPanel">Wrap panel in which the controls to be added</param>
        /// <param name="config">Configuration instance to be displayed in UI</param>
        /// <param name="updatedLength">Updated length of the parameter</param>
        /// <param name="repeatCounter">Repeat count to display proper headers</param>
        /// <param name="isGroup">Flag to identify parameter is group or not</param>
        /// <param name="subConfigId">LCD LS sub configuration id</param>
        private void AddToUI(WrapPanel wPanel, ConfigFieldsItem config, uint updatedLength = 0, uint repeatCounter = 0, bool isGroup = false, string subConfigId = "")
        {
            // Everything below runs inside this try so that a failure, such as a First call
            // finding no matching field or a Parse call meeting a non-numeric value, is logged by
            // the catch block under the field's name and the method returns normally instead of
            // throwing.
            try
            {
                // The field is skipped in two cases. First, when it is an LCD status
                // sub-configuration whose parent entry in FieldList (matched on the id in
                // subConfigId) is disabled. Second, when it is not such a sub-configuration and is
                // itself collapsed and disabled and is not the notes field. So LCD status children
                // follow their parent's enabled flag rather than their own visibility. Example:
                // subConfigId empty, Visible Collapsed, IsEnabled false, Id not NOTES_ID, so the
                // method returns.
                if ((!string.IsNullOrEmpty(subConfigId) && ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id.ToString().Equals(subConfigId)) && !FieldList.First(
                     f => f.Id.ToString().Equals(subConfigId)).IsEnabled) || (string.IsNullOrEmpty(subConfigId) ||
                    !string.IsNullOrEmpty(subConfigId) && !ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id.ToString().Equals(subConfigId))) && (config.Visible == Visibility.Collapsed && !config.IsEnabled && config.Id != NOTES_ID))
                {
                    // Returning here creates nothing and changes no visibility, so any controls
                    // built for this field by an earlier call stay in their current state.
                    return;
                }

                // wrapPanel is the panel that finally receives the field's own controls; it is
                // looked up here for the label search and assigned again later, once the host
                // group or panel is sure to exist.
                WrapPanel wrapPanel = null;
                // subGroup is the sub-type GroupBox, filled in only when the field's master type
                // has more than one sub type.
                GroupBox subGroup = null;
                // The suffix gets a leading UNDERSCORE so the control names read prefix + id + "_"
                // + sub id; example: id 6 with sub id "1001" gives a suffix of "_1001". Later
                // checks call subConfigId.Substring(1) to strip this underscore before comparing
                // against LcdStatusParams ids.
                subConfigId = string.IsNullOrEmpty(subConfigId) ? subConfigId : UNDERSCORE + subConfigId;
                // All control names below are built the same way, as a resource prefix plus the
                // field id plus the suffix. They must stay identical between calls, because
                // showing the controls again depends on FindChild finding them under exactly these
                // names.
                string lbl = mResourceManager.GetString(CTRL_KEY) + config.Id.ToString() + subConfigId;
                string switchctrl = mResourceManager.GetString(CTRL_SWITCH) + config.Id.ToString() + subConfigId;
                string digit = mResourceManager.GetString(CTRL_DIGIT_VALUE) + config.Id.ToString() + subConfigId;
                string ctrl = mResourceManager.GetString(CTRL_VALUE) + config.Id.ToString() + subConfigId;
                string hexValue = mResourceManager.GetString(CTRL_HEX_VALUE) + config.Id.ToString() + subConfigId;
                string msr = mResourceManager.GetString(CTRL_MEASURE) + config.Id.ToString() + subConfigId;
                string btn = mResourceManager.GetString(CTRL_BUTTON) + config.Id.ToString() + subConfigId;
                // chklbl is only a stem; each bit checkbox appends UNDERSCORE and its bit number,
                // and iterative instances also add the instance number.
                string chklbl = mResourceManager.GetString(CTRL_CB_KEY) + config.Id.ToString() + subConfigId;
                // The description name is used for the Bluetooth warning image and the range
                // information icon, both of which sit next to the field's main control.
                string description = mResourceManager.GetString(CTRL_DESCRIPTION) + config.Id.ToString() + subConfigId;
                string subTypeName = string.Empty;
                string panelName = string.Empty;
                // subTypeCount decides the layout. For the LCD status master type it counts every
                // LCD status field. For any other master type it counts the fields of the same
                // master type whose SubType differs from this one. A non-zero count puts the field
                // into a GroupBox per sub type; zero puts it into a flat panel keyed by display
                // group. Example: if every field of a master type shares one SubType, the count is
                // 0 and the layout is flat.
                var subTypeCount = config.MasterType.Equals(mResourceManager.GetString(TAB_LCD_STATUS)) ? FieldList.Count(c => c.MasterType.Equals(mResourceManager.GetString(TAB_LCD_STATUS)))
                    : FieldList.Count(
                        c => c.MasterType.Equals(config.MasterType)
                             && !c.SubType.Equals(config.SubType));
                // Only multi-sub-type layouts use a named GroupBox, so only they need the sub-type
                // name.
                if (subTypeCount > 0)
                {
                    // A non-empty subTypeName later makes the method create the GroupBox if it
                    // does not yet exist.
                    subTypeName = config.SubType;

                    // Reset sub type to avoid an additional empty panel for sac/switch and switch configurations
                    if (ConfigGeneralMethods.SacSwitchParams.Exists(c => c.Id == config.Id) || (config.ControlType == ConfigControlType.Switch && config.DataType == ConfigDataType.Enum))
                    {
                        // Clearing both values sends SAC/switch parameters and switch enum fields
                        // down the flat-panel path later on, so they never get a sub-type GroupBox
                        // of their own.
                        subTypeName = string.Empty;
                        // With the count at zero, the panel selection further down uses the
                        // display-group panel instead of the group panel.
                        subTypeCount = 0;
                    }

                    // pattern.Replace removes the parts matched by pattern from the master and sub
                    // type strings, so the result can serve as a registered element name. This
                    // exact form, without the WRAP_INITIAL format, is the GroupBox name used again
                    // when the group is created.
                    panelName = pattern.Replace(config.MasterType, string.Empty) + UNDERSCORE + pattern.Replace(config.SubType, string.Empty);
                    // FindName searches the name scope that RegisterName filled on earlier calls,
                    // so a GroupBox created by a previous field of the same sub type is found
                    // here.
                    subGroup = wPanel.FindName(panelName) as GroupBox;
                    if (subGroup != null)
                    {
                        // The inner panel's name is the group name passed through the WRAP_INITIAL
                        // format string, the same way it is named when created further down.
                        panelName = string.Format(mResourceManager.GetString(WRAP_INITIAL), pattern.Replace(config.MasterType, string.Empty) + UNDERSCORE + pattern.Replace(config.SubType, string.Empty));
                        // GetGroupPanel returns the wrap panel inside the existing group; it is
                        // used here only so that a label created on an earlier call can be found.
                        wrapPanel = GetGroupPanel(config.MasterType, subGroup.Name, panelName);
                    }
                }
                else
                {
                    // Flat layouts add the display group to the key, so fields of one sub type but
                    // different display groups land in separate panels.
                    panelName = string.Format(mResourceManager.GetString(WRAP_INITIAL), pattern.Replace(config.MasterType, string.Empty) + UNDERSCORE + pattern.Replace(config.SubType, string.Empty) + UNDERSCORE + pattern.Replace(config.DisplayGroup, string.Empty));
                    wrapPanel = GetMultiPanel(config.MasterType, panelName);
                }

                // A non-zero updatedLength replaces the field's DisplayLength on the shared config
                // object. This changes the switch row count, the text box MaxLength and the
                // default numeric ranges computed further down, and it stays in effect for later
                // calls; zero keeps the current length.
                if (updatedLength != ZERO_VALUE)
                {
                    config.DisplayLength = updatedLength;
                }

                // One binding per call ties the chosen control to config.Value in both directions.
                // Each branch appends its validation rules to this object before handing it to
                // SetBinding. The channel field and field 2 push each keystroke to the source;
                // every other field updates only when its control loses focus.
                Binding bindingObj = new Binding
                {
                    Path = new PropertyPath("Value"),
                    Source = config,
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = config.Id == CHANNEL_ID || config.Id == 2 ? UpdateSourceTrigger.PropertyChanged : UpdateSourceTrigger.LostFocus
                };

                // tmpCount is the number of 8-bit rows and tmpThickness the right margin that pads
                // the last row. Both are set in the header block below and reused when the switch
                // checkbox rows are built.
                uint tmpCount = ZERO_VALUE;
                uint tmpThickness = ZERO_VALUE;
                // margin is reassigned for every header label and checkbox, giving each element
                // its own spacing.
                Thickness margin = new Thickness(ZERO_VALUE);
                // lblName stays null for iterative fields, which get numbered instance labels
                // instead of a single field label.
                TextBlock lblName = null;
                if (!config.Iteration)
                {
                    // An existing label means this field was shown before; it is made visible
                    // again instead of being built a second time.
                    lblName = GeneralMethods.FindChild<TextBlock>(wrapPanel, lbl);
                    if (lblName != null)
                    {
                        lblName.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Field 590 gets an empty label text unless it is shown as part of a
                        // group.
                        var text = config.Id == 590 && !isGroup ? string.Empty : config.Name;

                        // Use the display name when available
                        if (config.Id == 20 || config.Id == 21)
                        {
                            // An empty DisplayName keeps the plain Name as the label text.
                            if (!string.IsNullOrEmpty(config.DisplayName))
                            {
                                text = config.DisplayName;
                            }
                        }

                        // The label is only built here; it is attached to the wrap panel further
                        // down, after a BSAC field's companion switch has been added, so that the
                        // switch comes first in the panel.
                        lblName = new TextBlock
                        {
                            Name = lbl,
                            Text = text,
                            Width = 190,
                            Height = 22,
                            FontSize = 13,
                            Margin = new Thickness(50, 5, 0, 5)
                        };

                        // Switch enum labels are narrower than the default 190 so that the bit
                        // checkboxes fit on the same row.
                        if (config.ControlType == ConfigControlType.Switch && config.DataType == ConfigDataType.Enum)
                        {
                            // BSAC labels get a 52-wide column with tighter margins, leaving room
                            // for the decimal digit box that BSAC fields add next to the hex
                            // value.
                            lblName.Margin = ConfigGeneralMethods.BsacParams.Exists(
                                c => c.Id == config.Id) ? new Thickness(10, 7, 5, 3) : new Thickness(30, 5, 0, 5);
                            lblName.Width = ConfigGeneralMethods.BsacParams.Exists(c => c.Id == config.Id)
                                ? 52
                                : 135;
                        }

                        // Hidden, unlike Collapsed, keeps the label's space in the layout, so the
                        // columns of field 580 stay aligned with the other switch rows.
                        if (config.Id == 580)
                        {
                            lblName.Visibility = Visibility.Hidden;
                        }
                    }

                    if (config.ControlType == ConfigControlType.Switch && config.DataType == ConfigDataType.Enum)
                    {
                        // The row count is DisplayLength divided by 8, rounded up. Example:
                        // DisplayLength 12 gives 12 / 8 = 1 with a remainder of 4, so tmpCount
                        // becomes 2.
                        tmpCount = config.DisplayLength / 8;
                        tmpCount = config.DisplayLength % 8 == ZERO_VALUE
                                 ? tmpCount
                                 : ++tmpCount;
                        // Fewer rows need a larger right margin on the final element, so that the
                        // wrap panel breaks the line right after it. One row uses 564, two use
                        // 381, three use 198, and four or more fall to the default.
                        switch (tmpCount)
                        {
                            case 1:
                                tmpThickness = 564;
                                break;
                            case 2:
                                tmpThickness = 381;
                                break;
                            case 3:
                                tmpThickness = 198;
                                break;
                            default:
                                tmpThickness = TSP_ID;
                                break;
                        }

                        // The bit-number header is built only when no other selected, visible
                        // switch enum field of the same master type (other than this field and the
                        // MCU group) exists, or when this field is the MCU group. This keeps to
                        // one header row per master type, plus a separate header for the MCU
                        // group.
                        if (!FieldList.Exists(f => f.IsSelected && f.Visible == Visibility.Visible && f.MasterType.Equals(config.MasterType) && f.Id != config.Id && f.Id != MCU_GROUP_ID && f.ControlType == ConfigControlType.Switch && f.DataType == ConfigDataType.Enum) || config.Id == MCU_GROUP_ID)
                        {
                            // Fields shown as part of a group never build this header.
                            if (!isGroup)
                            {
                                string wrapInitial;
                                // The MCU group's border name also carries its sub type, so its
                                // header is kept apart from the relay or switch header of the same
                                // master type.
                                string brdName = mResourceManager.GetString(CTRL_BORDER) + UNDERSCORE + pattern.Replace(config.MasterType, string.Empty) + (config.Id == MCU_GROUP_ID ? UNDERSCORE + pattern.Replace(config.SubType, string.Empty) : string.Empty);
                                Border subBorder = GeneralMethods.FindChild<Border>(wPanel, brdName);
                                if (subBorder != null)
                                {
                                    // An existing header border follows the current field's
                                    // selection state.
                                    subBorder.Visibility = config.IsSelected ? Visibility.Visible : Visibility.Collapsed;
                                }
                                else
                                {
                                    subBorder = new Border
                                    {
                                        Background = Brushes.SkyBlue,
                                        BorderBrush = Brushes.AliceBlue,
                                        BorderThickness = new Thickness(1),
                                        Name = brdName
                                    };
                                    // The border goes into the outer panel wPanel, not into the
                                    // field's wrap panel, so it sits above the field rows as a
                                    // full-width strip.
                                    wPanel.Children.Add(subBorder);
                                    // Registering the name lets later calls find this border again
                                    // by name.
                                    wPanel.RegisterName(subBorder.Name, subBorder);
                                    if (!config.IsSelected)
                                    {
                                        subBorder.Visibility = Visibility.Collapsed;
                                    }
                                }

                                // The panel inside the border is named by passing the border name
                                // through WRAP_INITIAL.
                                wrapInitial = string.Format(mResourceManager.GetString(WRAP_INITIAL), brdName);
                                WrapPanel subPanel = GeneralMethods.FindChild<WrapPanel>(subBorder, wrapInitial);
                                // The test is on the border's Child rather than on subPanel, so a
                                // border that already has content is treated as holding this panel
                                // and is made visible.
                                if (subBorder.Child != null)
                                {
                                    subPanel.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    // A new border gets a new wrap panel, and both are registered
                                    // so the next call takes the branch that only shows them
                                    // again.
                                    subPanel = AddWrapPanel(wrapInitial);
                                    if (subPanel != null)
                                    {
                                        subBorder.Child = subPanel;
                                        subBorder.RegisterName(subPanel.Name, subPanel);
                                    }

                                    if (!config.IsSelected)
                                    {
                                        // The panel follows the field's selection state; the
                                        // border was collapsed the same way above.
                                        subPanel.Visibility = Visibility.Collapsed;
                                    }
                                }

                                // The caption's name depends on the device: if an ErmMcu CANopen
                                // or J1939 sub-device is present it uses the group, relay or
                                // digital outputs resource (relay for every field except 580 and
                                // the MCU group); otherwise it uses the switch resource. The name
                                // ends with the master type.
                                wrapInitial = (GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.ErmMcu) ||
                                               GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.ErmMcu)
                                                   ? config.Id == MCU_GROUP_ID
                                                         ? mResourceManager.GetString("LBL_GROUP").Replace(' ', '_')
                                                         : config.Id != 580 ? mResourceManager.GetString("LBL_RELAY") : pattern.Replace(mResourceManager.GetString("LBL_DIG_OUTPUTS"), string.Empty)
                                                   : mResourceManager.GetString("LBL_SWITCH")) + UNDERSCORE + pattern.Replace(config.MasterType, string.Empty);
                                // The caption name is looked up inside the header panel, so one
                                // caption exists per header.
                                TextBlock subTextBlock = GeneralMethods.FindChild<TextBlock>(subPanel, wrapInitial);
                                if (subTextBlock != null)
                                {
                                    subTextBlock.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    var lblMapping = string.Empty;
                                    // The caption text follows the same device choice as the name
                                    // above, except that BSAC fields get an empty caption.
                                    lblMapping = GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.ErmMcu) ||
                                                 GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.ErmMcu)
                                                     ? config.Id == MCU_GROUP_ID
                                                             ? mResourceManager.GetString("LBL_GROUP")
                                                             : ConfigGeneralMethods.BsacParams.Exists(
                                                                 b => b.Id == config.Id)
                                                                 ? string.Empty
                                                                 : config.Id != 580 ? mResourceManager.GetString("LBL_RELAY") : mResourceManager.GetString("LBL_DIG_OUTPUTS")
                                                     : mResourceManager.GetString("LBL_SWITCH");
                                    subTextBlock = new TextBlock
                                    {
                                        Name = wrapInitial,
                                        Text = lblMapping,
                                        Height = 22,
                                        FontSize = 13,
                                        FontWeight = FontWeights.Bold
                                    };

                                    // BSAC captions use a fixed 135-wide column. All other
                                    // captions copy the field label's margin and width so the
                                    // header lines up with the label column of the rows below;
                                    // lblName is always set here because this block runs only for
                                    // non-iterative fields.
                                    subTextBlock.Margin = ConfigGeneralMethods.BsacParams.Exists(
                                                              c => c.Id == config.Id)
                                                              ? new Thickness(30, 5, 0, 5)
                                                              : lblName.Margin;
                                    subTextBlock.Width = ConfigGeneralMethods.BsacParams.Exists(
                                                             c => c.Id == config.Id)
                                                             ? 135
                                                             : lblName.Width;

                                    // The caption is the first child of the header panel, so the
                                    // bit numbers added next appear after it.
                                    subPanel.Children.Add(subTextBlock);
                                    subPanel.RegisterName(subTextBlock.Name, subTextBlock);
                                    if (!config.IsSelected)
                                    {
                                        subTextBlock.Visibility = Visibility.Collapsed;
                                    }
                                }

                                // The header counts down from the highest bit number to 1,
                                // matching the checkbox rows, which are also built from the
                                // highest bit down. Example with tmpCount 2: label 16 gets a left
                                // margin of 115, labels 15 to 9 get 0, label 8 gets 15 to mark the
                                // byte boundary, and label 1 carries the right padding of 381.
                                for (uint ctr = tmpCount * 8; ctr >= 1; ctr--)
                                {
                                    int cnt = 115; // Switch label margin using wrap panel
                                    // Only the first, highest-numbered label gets the large left
                                    // offset; every later label gets 0, or 15 at a byte boundary.
                                    if (ctr != (tmpCount * 8))
                                    {
                                        cnt = ctr % 8 == ZERO_VALUE && config.Id != MCU_GROUP_ID ? 15 : 0;
                                    }
                                    else
                                    {
                                        // The MCU group shifts its first label 15 further right,
                                        // to 130.
                                        cnt = config.Id == MCU_GROUP_ID ? cnt + 15 : cnt;
                                    }

                                    // Only bit 1 carries tmpThickness on its right side, which
                                    // ends the header row.
                                    margin = ctr == 1 ? new Thickness(cnt, 5, tmpThickness, 5) : new Thickness(cnt, 5, 0, 5);

                                    // Bit-label names are the switch prefix plus master type, plus
                                    // the sub type for the MCU group, plus the bit number, so two
                                    // switch fields of one master type share the same header
                                    // labels.
                                    wrapInitial = mResourceManager.GetString(CTRL_SWITCH) + pattern.Replace(config.MasterType, string.Empty) + (config.Id == MCU_GROUP_ID ? UNDERSCORE + pattern.Replace(config.SubType, string.Empty) : string.Empty) + UNDERSCORE + ctr.ToString();
                                    var subTextBox = GeneralMethods.FindChild<TextBox>(subPanel, wrapInitial);
                                    if (subTextBox != null)
                                    {
                                        subTextBox.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        subTextBox = new TextBox
                                        {
                                            Name = wrapInitial,
                                            Text = (config.Id == MCU_GROUP_ID ? (ctr - 1).ToString() : ctr.ToString()),
                                            Margin = margin,
                                            Width = 21,
                                            Height = 22,
                                            FontSize = 12,
                                            IsEnabled = false
                                        };

                                        // Labels are disabled text boxes rather than text blocks,
                                        // so they take the same width and height as the checkboxes
                                        // below them.
                                        subPanel.Children.Add(subTextBox);
                                        subPanel.RegisterName(subTextBox.Name, subTextBox);
                                        if (!config.IsSelected)
                                        {
                                            subTextBox.Visibility = Visibility.Collapsed;
                                        }
                                    }

                                    // Hidden, rather than Collapsed, keeps the slot of a
                                    // non-configurable MCU group bit, so the other labels stay
                                    // above their checkboxes.
                                    if (config.Id == MCU_GROUP_ID && NonConfig_GroupList.Contains(ctr))
                                    {
                                        subTextBox.Visibility = Visibility.Hidden;
                                    }
                                }
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(subTypeName))
                {
                    // Sub group control Initialization
                    panelName = pattern.Replace(config.MasterType, string.Empty) + UNDERSCORE + pattern.Replace(config.SubType, string.Empty);
                    subGroup = wPanel.FindName(panelName) as GroupBox;
                    if (subGroup != null)
                    {
                        // An existing sub-type group is shown again when this field is the PTX
                        // time field within a group, when it is the MAC mode group field and is
                        // selected, or when any selected, visible field shares its master and sub
                        // type. Otherwise the group keeps its current visibility.
                        if ((config.Id == PTX_TIME_ID && isGroup) || ((config.Id == MAC_MODE_GROUP_ID && config.IsSelected) || FieldList.Any(
                             c => c.IsSelected && c.Visible == Visibility.Visible && c.MasterType.Equals(config.MasterType) && c.SubType.Equals(config.SubType))))
                        {
                            subGroup.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // The sub type that contains field 17 gets the address-mode header and the
                        // subGroupAddress style; other sub types use their own name and the
                        // subGroup style. First throws when FieldList has no field 17, and the
                        // catch block then logs the failure.
                        subGroup = new GroupBox
                        {
                            Header = subTypeName.Equals(FieldList.First(c => c.Id == 17).SubType) ? mResourceManager.GetString(HEADER_ADDRESS_MODE) : subTypeName,
                            Name = panelName,
                            Width = 1015,
                            Style = FindResource(subTypeName.Equals(FieldList.First(c => c.Id == 17).SubType) ? "subGroupAddress" : "subGroup") as Style
                        };

                        // The group is registered under panelName, the same name the lookups above
                        // search for.
                        wPanel.Children.Add(subGroup);
                        wPanel.RegisterName(subGroup.Name, subGroup);
                        // Groups stay visible while shown as part of a group or when their
                        // creating field is selected; a later selected field of the same sub type
                        // shows them again through the check above.
                        if (!isGroup && !config.IsSelected)
                        {
                            subGroup.Visibility = Visibility.Collapsed;
                        }
                    }
                }

                if (subTypeCount > 0)
                {
                    // From here on wrapPanel points at the panel that will receive the controls,
                    // replacing the earlier lookup, which was used only for the label search.
                    string wrapInitial = string.Format(mResourceManager.GetString(WRAP_INITIAL), pattern.Replace(config.MasterType, string.Empty) + UNDERSCORE + pattern.Replace(config.SubType, string.Empty));
                    if (subGroup != null)
                    {
                        // An existing inner panel is shown again under the same rule as the group
                        // itself, without the MAC mode special case.
                        wrapPanel = GetGroupPanel(config.MasterType, subGroup.Name, wrapInitial);
                        if (wrapPanel != null)
                        {
                            if ((config.Id == PTX_TIME_ID && isGroup) || FieldList.Any(c => c.IsSelected && c.Visible == Visibility.Visible && c.MasterType.Equals(config.MasterType) && c.SubType.Equals(config.SubType)))
                            {
                                wrapPanel.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            // A GroupBox holds a single Content, so the wrap panel becomes that
                            // content and every field of the sub type is added into it.
                            wrapPanel = AddWrapPanel(wrapInitial);
                            if (wrapPanel != null)
                            {
                                // Attach and register control names in UI
                                subGroup.Content = wrapPanel;
                                subGroup.RegisterName(wrapPanel.Name, wrapPanel);
                                if (!isGroup && !config.IsSelected)
                                {
                                    wrapPanel.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                    }
                }
                else
                {
                    string wrapInitial = string.Format(mResourceManager.GetString(WRAP_INITIAL), pattern.Replace(config.MasterType, string.Empty) + UNDERSCORE + pattern.Replace(config.SubType, string.Empty) + UNDERSCORE + pattern.Replace(config.DisplayGroup, string.Empty));
                    // Iterative fields get their panel built or shown only during the initial
                    // load; later calls for them just look the panel up.
                    if ((config.Iteration && isLoad) || !config.Iteration)
                    {
                        wrapPanel = GetMultiPanel(config.MasterType, wrapInitial);
                        if (wrapPanel != null)
                        {
                            // A non-iterative field shows an existing panel when it is the
                            // selected MCU group or when any selected, visible field shares its
                            // master type and display group.
                            if (!config.Iteration && ((config.Id == MCU_GROUP_ID && config.IsSelected) || FieldList.Any(c => c.IsSelected && c.Visible == Visibility.Visible && c.MasterType.Equals(config.MasterType) && c.DisplayGroup.Equals(config.DisplayGroup))))
                            {
                                wrapPanel.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            wrapPanel = AddWrapPanel(wrapInitial);
                            if (wrapPanel != null)
                            {
                                // Attach and register control names in UI
                                wPanel.Children.Add(wrapPanel);
                                wPanel.RegisterName(wrapPanel.Name, wrapPanel);
                                if (!isGroup && !config.IsSelected)
                                {
                                    wrapPanel.Visibility = Visibility.Collapsed;
                                }
                            }
                        }
                    }
                    else
                    {
                        // After the load has run, the panel of an iterative field already exists,
                        // so it is only looked up.
                        wrapPanel = GetMultiPanel(config.MasterType, wrapInitial);
                    }
                }

                // Add Controls in UI
                if (!config.Iteration)
                {
                    // BSAC is special case - Add the corresponding switch during the iteration
                    if (ConfigGeneralMethods.BsacParams.Exists(c => c.Id == config.Id))
                    {
                        // The companion switch is only added for OCU sub-devices or RowTxt
                        // devices.
                        if (GeneralMethods.IsSubDeviceIncludeOCU() || GeneralMethods.DeviceType == ConfigDeviceType.RowTxt)
                        {
                            uint sacSwId;
                            // SacAndSwitchParams maps a BSAC field id to the id of its switch
                            // field; without an entry nothing is added.
                            if (ConfigGeneralMethods.SacAndSwitchParams.TryGetValue(config.Id, out sacSwId))
                            {
                                var switchParam = FieldList.First(c => c.Id == sacSwId);
                                // The switch copies the BSAC field's selection and is forced
                                // enabled, so the recursive call does not skip it at its
                                // visibility check.
                                switchParam.IsSelected = config.IsSelected;
                                switchParam.IsEnabled = true;
                                // The recursive call runs before this field's own label is
                                // attached, so the switch's controls come before the BSAC label in
                                // the panel.
                                AddToUI(wPanel, switchParam, updatedLength, repeatCounter, isGroup, subConfigId);
                            }
                        }
                    }

                    // Searching again here covers a label the earlier search missed because it ran
                    // against a different panel.
                    if (GeneralMethods.FindChild<TextBlock>(wrapPanel, lbl) != null)
                    {
                        lblName = GeneralMethods.FindChild<TextBlock>(wrapPanel, lbl);
                        lblName.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // A newly built label becomes the first control of this field's row in the
                        // wrap panel.
                        wrapPanel.Children.Add(lblName);
                        wrapPanel.RegisterName(lblName.Name, lblName);
                    }

                    // Outside a group, an unselected field's label is collapsed even though the
                    // label was just found or added.
                    if (!isGroup && !config.IsSelected)
                    {
                        lblName.Visibility = Visibility.Collapsed;
                    }

                    // SAC/switch parameters never show their own label; this runs after the
                    // selection rule so it always wins.
                    lblName.Visibility = ConfigGeneralMethods.SacSwitchParams.Exists(c => c.Id == config.Id) ? Visibility.Collapsed : lblName.Visibility;
                }

                if (config.ControlType == ConfigControlType.TextBox)
                {
                    // The extra hex text box is built only for the top-level channel field, not
                    // for channel entries of a sub-configuration.
                    if (config.Id == CHANNEL_ID && string.IsNullOrEmpty(subConfigId))
                    {
                        var hexValueCtrl = GeneralMethods.FindChild<TextBox>(wrapPanel, hexValue);
                        if (hexValueCtrl != null)
                        {
                            hexValueCtrl.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            hexValueCtrl = new TextBox
                            {
                                Name = hexValue,
                                Width = 150,
                                Height = 22,
                                FontSize = 13,
                                Margin = new Thickness(15, 5, 5, 5)
                            };

                            // HexValue_LostFocus is attached to the hex box itself; the hex box
                            // has no binding to config.
                            hexValueCtrl.LostFocus += HexValue_LostFocus;

                            // The hex box's Text is bound to itself, so the validation rules below
                            // run when focus leaves the box without writing any value into the
                            // configuration model.
                            Binding hexBindingObj = new Binding
                            {
                                Path = new PropertyPath("Text"),
                                Source = hexValueCtrl,
                                Mode = BindingMode.TwoWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                            };

                            hexBindingObj.ValidationRules.Add(new Ralsanix.Common.RequiredValidationRule() { ErrorMessage = mResourceManager.GetString("ERRMSG_EMPTY_VALUE") });

                            // A range of 0 to 0 means none was configured, so the full unsigned
                            // range of DisplayLength bytes is used. Example: DisplayLength 2 gives
                            // 2^16 - 1 = 65535.
                            if (config.MinValue == ZERO_VALUE && config.MaxValue == ZERO_VALUE)
                            {
                                config.MinValue = ZERO_VALUE;
                                config.MaxValue = (uint)(Math.Pow(2, 8 * config.DisplayLength) - 1);
                            }

                            // The limits are shown in hexadecimal for the range rule and the
                            // tooltip.
                            string minVal = config.MinValue.ToString("X");
                            string maxVal = config.MaxValue.ToString("X");
                            // A leading zero makes each limit an even number of digits, i.e. whole
                            // bytes. Example: 4095 formats as "FFF" and becomes "0FFF", while 255
                            // stays "FF".
                            minVal = (minVal.Length % 2 != 0 ? "0" : string.Empty) + minVal;
                            maxVal = (maxVal.Length % 2 != 0 ? "0" : string.Empty) + maxVal;
                            hexBindingObj.ValidationRules.Add(new Ralsanix.Common.HexRangeValidationRule { ErrorMessage = string.Format(mResourceManager.GetString(PARAM_HEX_RANGE), minVal, maxVal), MinValue = minVal, MaxValue = maxVal });
                            hexValueCtrl.ToolTip = string.Format(mResourceManager.GetString(PARAM_HEX_RANGE), minVal, maxVal);
                            // The hex box is visible only when field 705 exists, has a value, and
                            // that value equals the legacy mode option.
                            hexValueCtrl.Visibility = FieldList.Any(
                                f => f.Id == 705) && !string.IsNullOrEmpty(FieldList.First(
                                     f => f.Id == 705).Value) && FieldList.First(
                                         f => f.Id == 705).Value.Equals(mResourceManager.GetString("OPTION_LEGACY_MODE")) ? Visibility.Visible : Visibility.Collapsed;
                            hexValueCtrl.SetBinding(TextBox.TextProperty, hexBindingObj);

                            wrapPanel.Children.Add(hexValueCtrl);
                            wrapPanel.RegisterName(hexValueCtrl.Name, hexValueCtrl);
                            // The selection rule is applied after the legacy-mode check, so it can
                            // still collapse the box.
                            if (!isGroup && !config.IsSelected)
                            {
                                hexValueCtrl.Visibility = Visibility.Collapsed;
                            }

                            // The current decimal value is shown as hex with an even number of
                            // digits, and an empty value shows "00". Example: "10" formats as "A"
                            // and is shown as "0A"; a value that is not a long makes Parse throw,
                            // and the catch block logs it.
                            hexValueCtrl.Text = string.IsNullOrEmpty(config.Value) ? "00" : long.Parse(config.Value).ToString("X").Length % 2 != 0 ? "0" + long.Parse(config.Value).ToString("X") : long.Parse(config.Value).ToString("X");
                        }
                    }

                    string valueStr = ctrl;
                    // The main value box is shared by every text box field; when it already
                    // exists, its handlers and rules from the first call are kept and it is only
                    // shown.
                    var tvalue = GeneralMethods.FindChild<TextBox>(wrapPanel, valueStr);
                    if (tvalue != null)
                    {
                        tvalue.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        tvalue = new TextBox
                        {
                            Name = valueStr,
                            Width = 150,
                            Height = 22,
                            FontSize = 13,
                            Margin = new Thickness(15, 5, 5, 5)
                        };

                        // Attach change events for special fields
                        if (string.IsNullOrEmpty(subConfigId) || !ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id.ToString().Equals(subConfigId.Substring(1))))
                        {
                            if (config.Id == (uint)DataIdentifiers.Frequency)
                            {
                                // The frequency field reacts on each text change, refreshes the
                                // channel data and the legacy code, and validates the frequency
                                // format.
                                tvalue.TextChanged += Tvalue_TextChanged;
                                SetChannelData();
                                SetLegacyCode();
                                bindingObj.ValidationRules.Add(new Ralsanix.Common.ErrorProvider.FrequencyValidationRule { ErrorMessage = mResourceManager.GetString("ERRMSG_INVALID_FREQUENCY") });
                            }
                            else if (config.Id == (uint)DataIdentifiers.Power)
                            {
                                // Only the channel data is refreshed for the power field; it gets
                                // no change handler of its own.
                                SetChannelData();
                            }
                            else if (config.Id == CHANNEL_ID || config.Id == 20 || config.Id == 17 || config.Id == STARTUP_AUTO_RESYNC_ID || config.Id == PTX_SWITCH_ID)
                            {
                                // These fields share the TextChanged handler.
                                tvalue.TextChanged += Tvalue_TextChanged;
                            }

                            if (config.Id == 21 || config.Id == 528 || config.Id == PTX_SWITCH_ID)
                            {
                                // Fields 21, 528 and the PTX switch also react when focus leaves
                                // the box; the PTX switch therefore gets both handlers.
                                tvalue.LostFocus += Tvalue_LostFocus;
                            }
                        }

                        // Add validation rules on text box values
                        if (config.DataType == ConfigDataType.String)
                        {
                            // String fields limit typing to the field's MaxLength.
                            tvalue.MaxLength = (int)config.MaxLength;

                            if (!string.IsNullOrEmpty(subConfigId) && ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id.ToString().Equals(subConfigId.Substring(1))))
                            {
                                // Inside an LCD status channel, field 17 is forced to "0" and is
                                // hidden together with its label, so it is never edited there.
                                if (config.Id == 17)
                                {
                                    config.Value = "0";
                                    tvalue.IsEnabled = false;
                                    tvalue.Visibility = Visibility.Collapsed;
                                    lblName.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    // Other LCD status strings pass typed characters through
                                    // Tvalue_PreviewTextInput before they reach the box.
                                    tvalue.PreviewTextInput += Tvalue_PreviewTextInput;
                                }
                            }
                            else
                            {
                                // An empty string is filled with DEFAULT_MAC, except for the
                                // configuration name, which stays empty and is then caught by the
                                // required rule added below.
                                config.Value = string.IsNullOrEmpty(config.Value) ? (config.Id == CONFIG_NAME_ID ? "" : DEFAULT_MAC) : config.Value;

                                if (config.Id != CONFIG_NAME_ID)
                                {
                                    // Every string field other than the configuration name is
                                    // treated as an address: typing is upper-cased, the MAC
                                    // address rule applies, and Tmac_LostFocus runs on leaving the
                                    // box.
                                    tvalue.CharacterCasing = CharacterCasing.Upper;
                                    bindingObj.ValidationRules.Add(new Ralsanix.Common.MacAddressValidationRule { ErrorMessage = mResourceManager.GetString("ERRMSG_ALPHA_NUMERIC_VALUE") });
                                    tvalue.LostFocus += Tmac_LostFocus;
                                }
                                else if (config.Id == CONFIG_NAME_ID)
                                {
                                    bindingObj.ValidationRules.Add(new Ralsanix.Common.ConfigNameValidationRule { ErrorMessage = mResourceManager.GetString("ERRMSG_INVALID_CONFIG_NAME") });
                                }
                            }
                        }
                        else if (config.DataType == ConfigDataType.Hex)
                        {
                            // Each byte needs two hex digits, and every field except 17 also has
                            // room for the "0x" prefix. Example: DisplayLength 2 gives a limit of
                            // 4 for field 17 and 6 for other fields.
                            int tMaxLength = (int)config.DisplayLength * 2;
                            tvalue.MaxLength = config.Id == 17 ? tMaxLength : tMaxLength + 2;

                            if (string.IsNullOrEmpty(config.Value))
                            {
                                // An empty value is zero-filled to the full width. Example:
                                // MaxLength 6 gives "0x0000", and for field 17 with MaxLength 4 it
                                // gives "0000".
                                config.Value = config.Id == 17 ? string.Empty.PadRight(tvalue.MaxLength, '0') : "0x".PadRight(tvalue.MaxLength, '0');
                            }
                            else
                            {
                                if (config.Value.Length <= tvalue.MaxLength)
                                {
                                    // A shorter value is padded with zeros on the right. Example:
                                    // "0x12" with MaxLength 6 becomes "0x1200".
                                    config.Value = config.Value.PadRight(tvalue.MaxLength, '0');
                                }
                                else
                                {
                                    if (config.Value.Length > tvalue.MaxLength)
                                    {
                                        // A longer value keeps only the four characters after the
                                        // first two. Example: "0x123456" becomes "0x1234" for a
                                        // field other than 17.
                                        config.Value = config.Id == 17 ? config.Value.Substring(2, 4) : "0x" + config.Value.Substring(2, 4);
                                    }
                                }
                            }

                            // The box shows the normalized value straight away; the binding
                            // attached further down keeps it tied to config.Value.
                            tvalue.Text = config.Value;
                            if (config.Id == 17)
                            {
                                tvalue.CharacterCasing = CharacterCasing.Upper;
                                // Field 17 takes hex digits without a prefix, and exactly Length *
                                // 2 of them. Example: Length 2 requires exactly 4 digits.
                                bindingObj.ValidationRules.Add(new Ralsanix.Common.HexWithoutPrefixValidationRule { ErrorMessage = mResourceManager.GetString("ERRMSG_MA_HEX_VALUE") });
                                bindingObj.ValidationRules.Add(new Ralsanix.Common.ErrorProvider.LengthValidator { ErrorMessage = string.Format(mResourceManager.GetString("ERRMSG_INVALID_LENGTH"), (config.Length * 2).ToString()), MinLength = (config.Length * 2).ToString(), MaxLength = (config.Length * 2).ToString(), ValidationType = Ralsanix.Common.ErrorProvider.LengthValidator.DataType.Hex });

                                // The master address mode (field MA_MODE_ID) controls field 17; if
                                // that field is missing or empty, the box stays editable.
                                string value = FieldList.Exists(f => f.Id == MA_MODE_ID) ? FieldList.First(f => f.Id == MA_MODE_ID).Value : string.Empty;
                                if (!string.IsNullOrEmpty(value))
                                {
                                    // Set auto address when the address mode is auto and disable user input
                                    tvalue.Text = config.Value = value.Equals(mResourceManager.GetString("OPTION_AUTO_MAC")) && (string.IsNullOrEmpty(config.Value) || config.Value.Equals("0000")) ? "0000" : tvalue.Text;
                                    tvalue.IsEnabled = !value.Equals(mResourceManager.GetString("OPTION_AUTO_MAC"));
                                }
                            }
                            else
                            {
                                // All other hex fields accept prefixed hex through
                                // HexValidationRule.
                                bindingObj.ValidationRules.Add(new Ralsanix.Common.HexValidationRule { ErrorMessage = mResourceManager.GetString("ERRMSG_HEX_VALUE") });
                            }
                        }
                        else if (config.DataType == ConfigDataType.SInt)
                        {
                            // With no configured range, the signed range of DisplayLength bytes is
                            // used, from -2^(8n)/2 to 2^(8n)/2 - 1. Example: DisplayLength 1 gives
                            // -128 to 127.
                            if (config.MinValue == ZERO_VALUE && config.MaxValue == ZERO_VALUE)
                            {
                                config.MinValue = (long)(-(Math.Pow(2, 8 * config.DisplayLength) / 2));
                                config.MaxValue = (long)((Math.Pow(2, 8 * config.DisplayLength) / 2) - 1);
                            }

                            bindingObj.ValidationRules.Add(new Ralsanix.Common.ErrorProvider.NumericValidationRule { ErrorMessage = mResourceManager.GetString("ERRMSG_NUMERIC_VALUE") });

                            // Stop threshold field shall not be empty and its value to be set in minus.
                            if (config.Id == PROX_STOP_THRESHOLD_ID && (GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.ErmMcu) || GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.ErmMcu)))
                            {
                                // On ErmMcu CANopen or J1939 sub-devices, an empty stop threshold
                                // defaults to "-45", so the required rule is satisfied and the
                                // value is negative.
                                config.Value = string.IsNullOrEmpty(config.Value) ? "-45" : config.Value;
                            }
                        }
                        else if (config.DataType == ConfigDataType.Int)
                        {
                            // With no configured range, the unsigned range of DisplayLength bytes
                            // is used. Example: DisplayLength 1 gives 0 to 255.
                            if (config.MinValue == ZERO_VALUE && config.MaxValue == ZERO_VALUE)
                            {
                                config.MinValue = ZERO_VALUE;
                                config.MaxValue = (uint)(Math.Pow(2, 8 * config.DisplayLength) - 1);
                            }

                            bindingObj.ValidationRules.Add(new Ralsanix.Common.ErrorProvider.NumericValidationRule { ErrorMessage = mResourceManager.GetString("ERRMSG_NUMERIC_VALUE") });

                            if (config.Id == 710)
                            {
                                // Field 710 defaults to "30" and the FCFS release timeout to "0"
                                // when they have no value.
                                config.Value = string.IsNullOrEmpty(config.Value) ? "30" : config.Value;
                            }
                            else if (config.Id == FCFS_RELEASE_TIMEOUT_ID)
                            {
                                config.Value = string.IsNullOrEmpty(config.Value) ? "0" : config.Value;
                            }
                        }
                        else if (config.DataType == ConfigDataType.Float)
                        {
                            // Float fields limit typing to DisplayLength characters and check only
                            // that the input is numeric.
                            tvalue.MaxLength = (int)config.DisplayLength;
                            bindingObj.ValidationRules.Add(new Ralsanix.Common.ErrorProvider.NumericValidationRule { ErrorMessage = mResourceManager.GetString("ERRMSG_NUMERIC_VALUE") });
                        }

                        // Set Configuration value in UI text box
                        if (config.DataType != ConfigDataType.Hex)
                        {
                            // Hex fields already set their text above; every other type shows
                            // config.Value here.
                            tvalue.Text = config.Value;
                            if (string.IsNullOrEmpty(config.Value))
                            {
                                // With an empty value, the channel box shows "0" and field 20
                                // shows "900"; these defaults are written to the box only, not to
                                // config.Value.
                                if (config.Id == CHANNEL_ID || config.Id == 20)
                                {
                                    tvalue.Text = config.Id == CHANNEL_ID ? "0" : "900";
                                }
                                else if (config.Id == STARTUP_AUTO_RESYNC_ID)
                                {
                                    tvalue.Text = "0";
                                }
                            }
                        }

                        // Required rule will not be added in case of LCD LS 
                        if (string.IsNullOrEmpty(subConfigId) || !ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id.ToString().Equals(subConfigId.Substring(1))))
                        {
                            bindingObj.ValidationRules.Add(new Ralsanix.Common.RequiredValidationRule { ErrorMessage = mResourceManager.GetString("ERRMSG_EMPTY_VALUE") });
                        }

                        // Add Range check other than Bluetooth pairing field configuration
                        if (config.Id != BLUETOOTH_PAIR_KEY)
                        {
                            // A range rule and tooltip are added when a maximum exists, and also
                            // for field 1 at top level even though its maximum is 0.
                            if (config.MaxValue != ZERO_VALUE || (config.Id == 1 && config.MaxValue == ZERO_VALUE && string.IsNullOrEmpty(subConfigId)))
                            {
                                tvalue.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), config.MinValue, config.MaxValue);
                                bindingObj.ValidationRules.Add(new Ralsanix.Common.ErrorProvider.RangeValidator { ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), config.MinValue, config.MaxValue), MinValue = config.MinValue.ToString(), MaxValue = config.MaxValue.ToString() });
                            }
                        }

                        // Add Length check other than Bluetooth pairing field configuration
                        if (config.MinLength != ZERO_VALUE && config.MaxLength != ZERO_VALUE && config.Id != BLUETOOTH_PAIR_KEY)
                        {
                            // The length rule needs both a minimum and a maximum length; its
                            // tooltip replaces any range tooltip set just above.
                            Ralsanix.Common.ErrorProvider.LengthValidator lv = new Ralsanix.Common.ErrorProvider.LengthValidator { MinLength = config.MinLength.ToString(), MaxLength = config.MaxLength.ToString() };
                            // Unequal limits produce a "from X to Y characters" message; equal
                            // limits produce an exact-length message.
                            if (config.MaxLength != config.MinLength)
                            {
                                tvalue.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_LENGTH"), config.MinLength, config.MaxLength);
                                lv.ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_LENGTH"), config.MinLength, config.MaxLength);
                            }
                            else
                            {
                                tvalue.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_EQUAL_LENGTH"), config.MinLength);
                                lv.ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_EQUAL_LENGTH"), config.MinLength);
                            }

                            bindingObj.ValidationRules.Add(lv);
                        }

                        if (string.IsNullOrEmpty(subConfigId))
                        {
                            // Fields 25 and 28 are built but kept disabled and collapsed together
                            // with their label, so only their bound value takes part.
                            if (config.Id == 25 || config.Id == 28)
                            {
                                tvalue.IsEnabled = false;
                                tvalue.Visibility = Visibility.Collapsed;
                                lblName.Visibility = Visibility.Collapsed;
                            }
                            else if (config.Id == CHANNEL_ID)
                            {
                                if (FieldList.Any(f => f.Id == 705))
                                {
                                    if (!string.IsNullOrEmpty(FieldList.First(f => f.Id == 705).Value))
                                    {
                                        // For legacy we will show channel config again
                                        if (FieldList.First(f => f.Id == 705).Value.Equals(mResourceManager.GetString("OPTION_LEGACY_MODE")))
                                        {
                                            // In legacy mode the decimal channel box is hidden and
                                            // the label is renamed for the hex range, leaving only
                                            // the hex box created above visible for the channel.
                                            tvalue.Visibility = Visibility.Collapsed;
                                            lblName.Text = mResourceManager.GetString("LBL_CHANNEL_RANGE_HEX");
                                        }
                                    }
                                }
                            }
                        }

                        // The binding is set once its rules are in place, and the box is then
                        // registered so the next call finds it by name.
                        tvalue.SetBinding(TextBox.TextProperty, bindingObj);
                        wrapPanel.Children.Add(tvalue);
                        wrapPanel.RegisterName(tvalue.Name, tvalue);

                        // Attach Validation after attaching to UI
                        if (config.Id == BLUETOOTH_PAIR_KEY)
                        {
                            // The Bluetooth key gets one validator that checks both the exact
                            // length and the numeric range, instead of the separate length and
                            // range rules that were skipped above for this field.
                            Ralsanix.Common.ErrorProvider.BluetoothKeyValidator bluetoothPairValidation = new Ralsanix.Common.ErrorProvider.BluetoothKeyValidator { MinLength = config.MinLength.ToString(), MaxLength = config.MaxLength.ToString(), MinValue = config.MinValue.ToString(), MaxValue = config.MaxValue.ToString(), LengthErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_EQUAL_LENGTH"), config.MinLength), RangeErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), config.MinValue, config.MaxValue) };
                            bindingObj.ValidationRules.Add(bluetoothPairValidation);

                            // Set the original value for instance change event (UpdateConfiguration - ChangeSet)
                            ConfigFieldsItem parameter = FieldList.FirstOrDefault(c => c.Id == BLUETOOTH_PAIR_KEY);
                            if (parameter != null)
                            {
                                GeneralMethods.BluetoothKeyPair = parameter.Value;
                                oldKeyPair = parameter.Value;
                            }

                            // Attach user warning when the Bluetooth key has been configured
                            if (CanBluetoothPairSupport())
                            {
                                // The tooltip replaces any range or length tooltip set above.
                                tvalue.ToolTip = mResourceManager.GetString("TOOLTIP_BLUETOOTH");
                                // originalValue is captured once, when the box is created; the
                                // handler below compares every later edit against this value.
                                string originalValue = config.Value ?? string.Empty;

                                Image img = GeneralMethods.FindChild<Image>(wrapPanel, description);
                                if (img == null)
                                {
                                    img = new Image
                                    {
                                        Name = description,
                                        Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/Warning.png", UriKind.RelativeOrAbsolute)),
                                        ToolTip = mResourceManager.GetString("WRNMSG_BLUETOOTH_KEY_PAIR"),
                                        Margin = new Thickness(5, 0, 0, 0),
                                        Width = 18,
                                        Height = 18,
                                        VerticalAlignment = VerticalAlignment.Center
                                    };
                                }

                                // The warning image is added next to the key box and starts
                                // collapsed; the text handler below shows it.
                                wrapPanel.Children.Add(img);
                                wrapPanel.RegisterName(img.Name, img);
                                img.Visibility = Visibility.Collapsed;

                                tvalue.TextChanged += (s, e) =>
                                {
                                    // Leading zeros are removed on every change, and the caret is
                                    // clamped to the new text length. Example: typing into "00123"
                                    // leaves "123", and a caret at position 5 moves to 3.
                                    if (!string.IsNullOrEmpty(tvalue.Text))
                                    {
                                        string trimmedValue = tvalue.Text.TrimStart(new char[] { '0' });

                                        // Only update if there is a change
                                        if (tvalue.Text != trimmedValue)
                                        {
                                            int caretIndex = tvalue.CaretIndex; // Store the current caret position
                                            // Setting Text raises TextChanged again; the second
                                            // run finds no leading zeros and changes nothing.
                                            tvalue.Text = trimmedValue; // Update text box with modified value

                                            // Restore the caret position
                                            tvalue.CaretIndex = Math.Min(caretIndex, tvalue.Text.Length);
                                        }
                                    }

                                    // The warning appears only when an earlier key existed, the
                                    // new text has 6 characters, and it differs from that earlier
                                    // key; every other state hides it.
                                    if (!string.IsNullOrEmpty(originalValue) && tvalue.Text.Length == 6 && tvalue.Text != originalValue)
                                    {
                                        img.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        img.Visibility = Visibility.Collapsed;
                                    }
                                };

                                // Typed and pasted input both pass through the Bluetooth key
                                // filters.
                                tvalue.PreviewTextInput += BluetoothKey_PreviewTextInput;
                                DataObject.AddPastingHandler(tvalue, new DataObjectPastingEventHandler(BluetoothKey_Pasting));
                            }
                        }

                        // Set LCD component values based on the selected data type
                        if (!string.IsNullOrEmpty(subConfigId) && config.Id == TSP_ID && ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id.ToString().Equals(subConfigId.Substring(1))))
                        {
                            // For the TSP field inside an LCD status channel, the data type combo
                            // (field 7 of the same channel) is looked up by its generated name,
                            // and its selected data type id is passed on with the channel number.
                            ComboBox dataTypeCombo = (ComboBox)base.FindName(mResourceManager.GetString(CTRL_VALUE) + "7" + subConfigId);
                            if (dataTypeCombo != null)
                            {
                                SetLcdComponentValues(subConfigId.Substring(1), (dataTypeCombo.SelectedItem as LcdDataTypeMap).Id);
                            }
                        }
                    }

                    // An existing box is collapsed again here when the field is no longer selected
                    // outside a group.
                    if (!isGroup && !config.IsSelected)
                    {
                        tvalue.Visibility = Visibility.Collapsed;
                    }

                    // unit of measure
                    var unitMeasure = GeneralMethods.FindChild<TextBlock>(wrapPanel, msr);
                    if (unitMeasure != null)
                    {
                        unitMeasure.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        unitMeasure = new TextBlock
                        {
                            Name = msr,
                            Text = string.IsNullOrEmpty(config.Measurement) ? string.Empty : config.Measurement,
                            Margin = new Thickness(2, 8, 38, 2),
                            Width = 50,
                            FontSize = 13
                        };

                        wrapPanel.Children.Add(unitMeasure);
                        wrapPanel.RegisterName(unitMeasure.Name, unitMeasure);
                    }

                    // Fields 25 and 28 hide their unit together with their value box.
                    if (config.Id == 25 || config.Id == 28 || (!isGroup && !config.IsSelected))
                    {
                        unitMeasure.Visibility = Visibility.Collapsed;
                    }
                }
                else if (config.ControlType == ConfigControlType.TextBoxButton)
                {
                    string valueStr = ctrl;
                    var tvalue = GeneralMethods.FindChild<TextBox>(wrapPanel, valueStr);
                    if (tvalue != null)
                    {
                        tvalue.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // The text box and button pair is narrower than a plain text box so the
                        // Set button fits on the same row.
                        tvalue = new TextBox
                        {
                            Name = valueStr,
                            Width = 100,
                            Height = 22,
                            FontSize = 13,
                            Margin = new Thickness(15, 5, 0, 5)
                        };

                        if (config.DataType == ConfigDataType.Hex)
                        {
                            tvalue.CharacterCasing = CharacterCasing.Upper;
                            // The code box can be edited only when field 705 holds the legacy mode
                            // option; Find returns null when field 705 is absent, and the
                            // resulting exception is logged by the catch block.
                            tvalue.IsEnabled = FieldList.Find(f => f.Id == 705).Value.Equals(mResourceManager.GetString("OPTION_LEGACY_MODE"));
                            // The legacy code is bare hex, two digits per byte, without a prefix.
                            tvalue.MaxLength = (int)config.DisplayLength * 2;
                            string legacyCode = string.Empty.PadRight(tvalue.MaxLength, '0');
                            if (!string.IsNullOrEmpty(config.Value))
                            {
                                // A value of exactly the right width is used as it stands;
                                // otherwise MaxLength characters after the first two are taken.
                                // Example: MaxLength 4 and "0x1A2B" give "1A2B".
                                legacyCode = config.Value.Length == tvalue.MaxLength ? config.Value : config.Value.Substring(2, tvalue.MaxLength);
                            }

                            config.Value = legacyCode;
                            tvalue.Text = config.Value;
                            // The code must be prefix-free hex, exactly Length * 2 digits long,
                            // and must pass the legacy code rule.
                            bindingObj.ValidationRules.Add(new Ralsanix.Common.HexWithoutPrefixValidationRule { ErrorMessage = mResourceManager.GetString("ERRMSG_MA_HEX_VALUE") });
                            bindingObj.ValidationRules.Add(new Ralsanix.Common.ErrorProvider.LengthValidator { ErrorMessage = string.Format(mResourceManager.GetString("ERRMSG_INVALID_LENGTH"), (config.Length * 2).ToString()), MinLength = (config.Length * 2).ToString(), MaxLength = (config.Length * 2).ToString(), ValidationType = Ralsanix.Common.ErrorProvider.LengthValidator.DataType.Hex });
                            bindingObj.ValidationRules.Add(new Ralsanix.Common.LegacyCodeValidationRule { ErrorMessage = mResourceManager.GetString("ERRMSG_INVALID_CODE") });
                        }

                        wrapPanel.Children.Add(tvalue);
                        wrapPanel.RegisterName(tvalue.Name, tvalue);
                    }

                    // The required rule and the binding are applied on every call. When the box
                    // already exists, the fresh binding carries only this rule.
                    bindingObj.ValidationRules.Add(new Ralsanix.Common.RequiredValidationRule { ErrorMessage = mResourceManager.GetString("ERRMSG_EMPTY_VALUE") });
                    tvalue.SetBinding(TextBox.TextProperty, bindingObj);
                    if (!isGroup && !config.IsSelected)
                    {
                        tvalue.Visibility = Visibility.Collapsed;
                    }

                    Button setButton = GeneralMethods.FindChild<Button>(wrapPanel, btn);
                    if (setButton != null)
                    {
                        setButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        setButton = new Button
                        {
                            Name = btn,
                            Content = mResourceManager.GetString("BTN_SET"),
                            Margin = new Thickness(-2, 5, 95, 5),
                            Width = 52,
                            Height = 22,
                            FontSize = 13,
                            Style = FindResource("SetButtonStyle") as Style
                        };
                        // Like the code box, the Set button is enabled only in legacy mode, and
                        // ButtonSetLegacyCode_Click handles its clicks.
                        setButton.IsEnabled = FieldList.Find(f => f.Id == 705).Value.Equals(mResourceManager.GetString("OPTION_LEGACY_MODE"));
                        setButton.Click += ButtonSetLegacyCode_Click;
                        wrapPanel.Children.Add(setButton);
                        wrapPanel.RegisterName(setButton.Name, setButton);
                    }

                    if (!isGroup && !config.IsSelected)
                    {
                        setButton.Visibility = Visibility.Collapsed;
                    }
                }
                else if (config.ControlType == ConfigControlType.Textarea)
                {
                    string valueStr = ctrl;
                    var tvalue = GeneralMethods.FindChild<TextBox>(wrapPanel, valueStr);
                    if (tvalue != null)
                    {
                        tvalue.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // The text area wraps lines and accepts Enter, so multi-line text goes
                        // into the bound Value.
                        tvalue = new TextBox
                        {
                            Name = valueStr,
                            Width = 750,
                            Height = 60,
                            FontSize = 13,
                            Margin = new Thickness(15, 5, 5, 5),
                            AcceptsReturn = true,
                            TextWrapping = TextWrapping.Wrap,
                            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                        };
                        wrapPanel.Children.Add(tvalue);
                        wrapPanel.RegisterName(tvalue.Name, tvalue);
                    }

                    // The binding is set on every call, including when an existing text area is
                    // shown again.
                    tvalue.SetBinding(TextBox.TextProperty, bindingObj);
                    if (!isGroup && !config.IsSelected)
                    {
                        tvalue.Visibility = Visibility.Collapsed;
                    }
                }
                else if (config.ControlType == ConfigControlType.ComboBox)
                {
                    ComboBox ddlCombo = GeneralMethods.FindChild<ComboBox>(wrapPanel, ctrl);
                    if (ddlCombo != null)
                    {
                        // An existing combo is shown again, except for an unselected SAC/switch
                        // parameter, which stays collapsed.
                        ddlCombo.Visibility = ConfigGeneralMethods.SacSwitchParams.Exists(c => c.Id == config.Id) && !config.IsSelected ? Visibility.Collapsed :  Visibility.Visible;
                    }
                    else
                    {
                        ddlCombo = new ComboBox
                        {
                            Name = ctrl,
                            Margin = new Thickness(15, 5, config.Id == RANGE_ID || config.Id == FEEDBACK_TEL_LENGTH_ID || config.Id == TEL_TRANSMIT_RATE_ID ? 5 : 95, 5),
                            Width = 150,
                            Height = 22,
                            FontSize = 13
                        };

                        if (ConfigGeneralMethods.SacSwitchParams.Exists(c => c.Id == config.Id))
                        {
                            // SAC/switch parameter combos are narrower and have shorter
                            // drop-downs.
                            ddlCombo.Margin = new Thickness(15, 5, 5, 5);
                            ddlCombo.Width = 80;
                            ddlCombo.MaxDropDownHeight = 100;
                        }
                        else if (config.Id == FEEDBACK_TEL_LENGTH_ID || config.Id == FCFS_RELEASE_SWITCH_ID || config.Id == TEL_TRANSMIT_RATE_ID || config.Id == 790 || ConfigGeneralMethods.LcdTsacParams.Exists(c => c.Id == config.Id) || (!string.IsNullOrEmpty(subConfigId) && ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id.ToString().Equals(subConfigId.Substring(1)))))
                        {
                            ddlCombo.MaxDropDownHeight = 120;
                        }

                        // Update available options in the UI for the given enum field
                        if (config.Options != null)
                        {
                            // Only the option values are added, so the items are plain strings and
                            // the two-way binding writes the selected string into config.Value.
                            foreach (KeyValuePair<string, string> kvp in config.Options)
                            {
                                ddlCombo.Items.Add(kvp.Value);
                            }
                        }

                        // Attach and register control names in UI
                        wrapPanel.Children.Add(ddlCombo);
                        wrapPanel.RegisterName(ddlCombo.Name, ddlCombo);

                        // These combos affect other fields, so they get Combobox_SelectionChanged
                        // and must have a selection.
                        if (config.Id == COUNTRY_ID || config.Id == EDITION_ID || config.Id == RANGE_ID || config.Id == MAC_MODE_ID || config.Id == TSP_ID || config.Id == SAFE_D_ID || config.Id == PROGRAM_TYPE_ID || config.Id == MA_MODE_ID || config.Id == FEEDBACK_TEL_LENGTH_ID || config.Id == FCFS_RELEASE_SWITCH_ID || config.Id == FCFS_TIMED_RELEASE_ID || config.Id == 23 || config.Id == 586 || config.Id == 705 || config.Id == 709 || config.Id == 500 || config.Id == POWER_ON_ID || config.Id == POWER_OFF_ID || ConfigGeneralMethods.PageParams.Exists(x => x.Id == config.Id) || ConfigGeneralMethods.LcdTsacParams.Exists(x => x.Id == config.Id) || (!string.IsNullOrEmpty(subConfigId) && ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id.ToString().Equals(subConfigId.Substring(1)))))
                        {
                            // Add Selection change event to update sac mode value on manual changes
                            ddlCombo.SelectionChanged += Combobox_SelectionChanged;

                            Ralsanix.Common.RequiredValidationRule requiredValidationObj = new Ralsanix.Common.RequiredValidationRule { ErrorMessage = mResourceManager.GetString("ERRMSG_SELECT_OPTION") };
                            bindingObj.ValidationRules.Add(requiredValidationObj);
                        }
                        else if (FieldList.Any(f => f.SubConfig != null && f.Id == config.Id))
                        {
                            ddlCombo.SelectionChanged += MultiField_Combobox_Updated;
                            Ralsanix.Common.RequiredValidationRule requiredValidationObj = new Ralsanix.Common.RequiredValidationRule { ErrorMessage = mResourceManager.GetString("ERRMSG_SELECT_OPTION") };
                            bindingObj.ValidationRules.Add(requiredValidationObj);
                        }

                        // SelectedItem is bound two-way, so the selection changes made below also
                        // write to config.Value.
                        ddlCombo.SetBinding(ComboBox.SelectedItemProperty, bindingObj);

                        // LCD LS channel selection - each channel has its unique configuration
                        uint channelNumber;
                        // Inside an LCD status channel, the channel number is the
                        // sub-configuration id without its underscore; a suffix that does not
                        // parse as an unsigned number skips this branch.
                        if (!string.IsNullOrEmpty(subConfigId) && ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id.ToString().Equals(subConfigId.Substring(1))) && uint.TryParse(subConfigId.Substring(1), out channelNumber))
                        {
                            if (config.Id == 6)
                            {
                                // Update source to corresponding row
                                ObservableCollection<SystemVariableMap> systemVariableList;
                                // Channel 1002 uses the right list, 1001 the left list, and any
                                // other channel the center list.
                                switch (channelNumber)
                                {
                                    case 1002:
                                        systemVariableList = SystemVariableRightList;
                                        break;
                                    case 1001:
                                        systemVariableList = SystemVariableLeftList;
                                        break;
                                    default:
                                        systemVariableList = SystemVariableCenterList;
                                        break;
                                }

                                // The items are bound through a binding first, showing each
                                // entry's Description.
                                Binding bindObj = new Binding { Source = systemVariableList, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
                                ddlCombo.DisplayMemberPath = "Description";
                                ddlCombo.SetBinding(ItemsControl.ItemsSourceProperty, bindObj);

                                // Reset the list to avoid holding a previous channel configuration
                                if (channelNumber == LCD_LEFT_COMP_CONFIG)
                                {
                                    // Each channel's list is cleared and replaced with fresh
                                    // copies of LcdSysVariables, so a channel starts from the full
                                    // set of variables and not from another channel's earlier
                                    // state.
                                    SystemVariableLeftList.Clear();
                                    SystemVariableLeftList = new ObservableCollection<SystemVariableMap>(ConfigGeneralMethods.LcdSysVariables.Select(
                                        m => new SystemVariableMap()
                                        {
                                            Description = m.Description,
                                            Id = m.Id,
                                        }));
                                }
                                else if (channelNumber == LCD_RIGHT_COMP_CONFIG)
                                {
                                    SystemVariableRightList.Clear();
                                    SystemVariableRightList = new ObservableCollection<SystemVariableMap>(ConfigGeneralMethods.LcdSysVariables.Select(
                                        m => new SystemVariableMap()
                                        {
                                            Description = m.Description,
                                            Id = m.Id,
                                        }));
                                }
                                else if (channelNumber == LCD_CENTER_COMP_CONFIG)
                                {
                                    SystemVariableCenterList.Clear();
                                    SystemVariableCenterList = new ObservableCollection<SystemVariableMap>(ConfigGeneralMethods.LcdSysVariables.Select(
                                        m => new SystemVariableMap()
                                        {
                                            Description = m.Description,
                                            Id = m.Id,
                                        }));
                                }

                                // ItemsSource is assigned the newly built collection directly,
                                // which replaces the binding set just above.
                                ddlCombo.ItemsSource = channelNumber == 1002 ? SystemVariableRightList : channelNumber == 1001 ? SystemVariableLeftList : SystemVariableCenterList;

                                // Update Default selection (value could be empty by default)
                                ddlCombo.SelectedIndex = !string.IsNullOrEmpty(config.Value) ? ddlCombo.Items.Cast<SystemVariableMap>().ToList().Exists(c => c.Id.ToString().Equals(config.Value)) ? ddlCombo.Items.Cast<SystemVariableMap>().ToList().IndexOf(ddlCombo.Items.Cast<SystemVariableMap>().First(c => c.Id.ToString().Equals(config.Value))) : -1 : 0;
                            }
                            else if (config.Id == 7)
                            {
                                // Update source to corresponding row
                                ObservableCollection<LcdDataTypeMap> dataTypeList;
                                switch (channelNumber)
                                {
                                    case 1002:
                                        dataTypeList = LcdDataTypeRightList;
                                        break;
                                    case 1001:
                                        dataTypeList = LcdDataTypeLeftList;
                                        break;
                                    default:
                                        dataTypeList = LcdDataTypeCenterList;
                                        break;
                                }

                                Binding bindObj = new Binding { Source = dataTypeList, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
                                ddlCombo.DisplayMemberPath = "Description";
                                ddlCombo.SetBinding(ItemsControl.ItemsSourceProperty, bindObj);

                                // Reset the list to avoid holding a previous channel configuration
                                if (!load)
                                {
                                    if (channelNumber == LCD_LEFT_COMP_CONFIG)
                                    {
                                        LcdDataTypeLeftList.Clear();
                                        LcdDataTypeLeftList = new ObservableCollection<LcdDataTypeMap>(ConfigGeneralMethods.LcdDataTypes.Select(
                                            m => new LcdDataTypeMap()
                                            {
                                                Description = m.Description,
                                                Id = m.Id,
                                            }));
                                    }
                                    else if (channelNumber == LCD_RIGHT_COMP_CONFIG)
                                    {
                                        LcdDataTypeRightList.Clear();
                                        LcdDataTypeRightList = new ObservableCollection<LcdDataTypeMap>(ConfigGeneralMethods.LcdDataTypes.Select(
                                            m => new LcdDataTypeMap()
                                            {
                                                Description = m.Description,
                                                Id = m.Id,
                                            }));
                                    }
                                    else if (channelNumber == LCD_CENTER_COMP_CONFIG)
                                    {
                                        LcdDataTypeCenterList.Clear();
                                        LcdDataTypeCenterList = new ObservableCollection<LcdDataTypeMap>(ConfigGeneralMethods.LcdDataTypes.Select(
                                            m => new LcdDataTypeMap()
                                            {
                                                Description = m.Description,
                                                Id = m.Id,
                                            }));
                                    }
                                }

                                ddlCombo.ItemsSource = channelNumber == 1002 ? LcdDataTypeRightList : channelNumber == 1001 ? LcdDataTypeLeftList : LcdDataTypeCenterList;

                                // Trigger selection changed event
                                ComboBox cboCombo = (ComboBox)base.FindName(mResourceManager.GetString(CTRL_VALUE) + "6" + subConfigId);
                                if (cboCombo != null)
                                {
                                    Combobox_SelectionChanged(cboCombo, null);
                                }

                                // Update Default selection (value could be empty by default)
                                ddlCombo.SelectedIndex = !string.IsNullOrEmpty(config.Value) ? ddlCombo.Items.Cast<LcdDataTypeMap>().ToList().Exists(c => c.Id.ToString().Equals(config.Value)) ? ddlCombo.Items.Cast<LcdDataTypeMap>().ToList().IndexOf(ddlCombo.Items.Cast<LcdDataTypeMap>().First(c => c.Id.ToString().Equals(config.Value))) : 0 : ddlCombo.Items.Cast<LcdDataTypeMap>().ToList().IndexOf(ddlCombo.Items.Cast<LcdDataTypeMap>().First(c => c.Id == 8));
                            }
                            else if (string.IsNullOrEmpty(config.Value))
                            {
                                // An empty value selects the first option when one exists, and the
                                // selection is then written back so the model holds that option.
                                if (config.Options != null && config.Options.Count > 0)
                                {
                                    ddlCombo.SelectedItem = config.Options.ElementAt(0).Value;
                                }
                                else
                                {
                                    ddlCombo.SelectedIndex = -1;
                                }

                                config.Value = ddlCombo.SelectedItem.ToString();
                            }
                            else
                            {
                                // A stored value selects the matching option string and is then
                                // written back from the selection.
                                ddlCombo.SelectedItem = config.Value;
                                config.Value = ddlCombo.SelectedItem.ToString();
                            }
                        }
                        else
                        {
                            if (config.Id == COUNTRY_ID || config.Id == EDITION_ID || config.Id == RANGE_ID)
                            {
                                // Country, edition and range share one path and differ only in
                                // their source list: range uses RangeList, edition EditionList,
                                // country CountryList.
                                ObservableCollection<ChannelCommonStruct> localList = RangeList;
                                if (config.Id != RANGE_ID)
                                {
                                    localList = config.Id == EDITION_ID ? EditionList : CountryList;
                                }

                                Binding bindObj = new Binding { Source = localList, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
                                ddlCombo.DisplayMemberPath = "Value";
                                ddlCombo.SetBinding(ItemsControl.ItemsSourceProperty, bindObj);

                                // Reinitialize the country list from the frequency channel set
                                if (config.Id == COUNTRY_ID)
                                {
                                    // The country list is rebuilt from the keys of
                                    // FrequencyChannelSet, each holding its Code and Value.
                                    CountryList.Clear();
                                    CountryList = new ObservableCollection<ChannelCommonStruct>(ConfigGeneralMethods.FrequencyChannelSet.Select(m => new ChannelCommonStruct() { Code = m.Key.Code, Value = m.Key.Value }));
                                    ddlCombo.ItemsSource = CountryList;
                                }

                                // Update Default selection (value could be empty by default)
                                ddlCombo.SelectedIndex = !string.IsNullOrEmpty(config.Value) ? ddlCombo.Items.Cast<ChannelCommonStruct>().ToList().Exists(c => c.Code.ToString().Equals(config.Value)) ? ddlCombo.Items.Cast<ChannelCommonStruct>().ToList().IndexOf(ddlCombo.Items.Cast<ChannelCommonStruct>().First(c => c.Code.ToString().Equals(config.Value))) : -1 : 0;
                            }
                            else if (string.IsNullOrEmpty(config.Value) && config.Options != null)
                            {
                                // Outside a load, an empty field gets a default. FCFS timed
                                // release, power on and association key take the second option
                                // when there are at least two; every other field except power off
                                // takes the first.
                                if (config.Options.Count > 0 && !load && config.Id != POWER_OFF_ID)
                                {
                                    // Set Default selection (timed release, power on and association key use the second option)
                                    ddlCombo.SelectedItem = (config.Id == FCFS_TIMED_RELEASE_ID || config.Id == POWER_ON_ID || config.Id == ASSOCIATION_KEY_ID) && config.Options.Count >= 2 ? config.Options.ElementAt(1).Value : config.Options.ElementAt(0).Value;
                                }
                                else if (config.Options.Count > 0 && !load && config.Id == POWER_OFF_ID)
                                {
                                    // An empty power off field outside a load is set by
                                    // ApplyPowerInterlockRules instead of picking an option here.
                                    ApplyPowerInterlockRules();
                                }
                                else
                                {
                                    // During a load, or without options, the FCFS release switch
                                    // and transmit rate start at the first item and everything
                                    // else starts with no selection.
                                    ddlCombo.SelectedIndex = config.Id == FCFS_RELEASE_SWITCH_ID || config.Id == TEL_TRANSMIT_RATE_ID ? 0 : -1;
                                }
                            }
                            else
                            {
                                // A stored value is selected by its string; if it is not one of
                                // the items, no item ends up selected and the check below leaves
                                // config.Value as it was.
                                ddlCombo.SelectedItem = config.Value;
                            }

                            if (ddlCombo.SelectedItem != null)
                            {
                                config.Value = ddlCombo.SelectedItem.ToString();
                            }

                            if (config.Id == MA_MODE_ID || config.Id == MAC_MODE_ID)
                            {
                                // Both address modes update the text box registered as the
                                // CTRL_VALUE prefix plus "2".
                                TextBox driverId = (TextBox)base.FindName(mResourceManager.GetString(CTRL_VALUE) + "2");
                                SetMasterAddressMode(driverId);
                            }
                            else if (config.Id == FCFS_TIMED_RELEASE_ID)
                            {
                                // Reconfigure SAC Mode after reload based on sac value
                                SetSacMode(FieldList.First(f => f.Id == 23), config, false);
                            }
                            else if (config.Id == POWER_OFF_ID && load)
                            {
                                ConfigFieldsItem powerOffConfig = FieldList.First(f => f.Id == POWER_OFF_ID);
                                ConfigFieldsItem powerOnConfig = FieldList.First(f => f.Id == POWER_ON_ID);
                                ConfigFieldsItem powerUpTxConfig = FieldList.First(f => f.Id == 712);
                                // powerUpTxValue is true only when field 712's value parses as the
                                // boolean true.
                                bool powerUpTxValue = FieldList.Any(c => c.Id == 712 && bool.TryParse(c.Value, out bool status) && status);
                                // powerOnParam is 0 when the power on value equals the Key option
                                // (trimmed, case-insensitive) and 1 otherwise, including when the
                                // value is empty.
                                int powerOnParam = string.IsNullOrEmpty(powerOnConfig?.Value) || !powerOnConfig.Value.Equals(mResourceManager.GetString("OPTION_KEY")?.Trim(), StringComparison.OrdinalIgnoreCase) ? 1 : 0;
                                WrapPanel childPanel = GetChildPanel(powerOffConfig);
                                if (powerOnParam == 0)
                                {
                                    // With power on set to Key, power off is forced to Key as
                                    // well.
                                    powerOffConfig.Value = mResourceManager.GetString("OPTION_KEY");
                                    if (childPanel != null)
                                    {
                                        ComboBox cmbBox = childPanel.FindName(mResourceManager.GetString(CTRL_VALUE) + powerOffConfig.Id.ToString()) as ComboBox;
                                        if (cmbBox != null)
                                        {
                                            // The loop runs backwards so that RemoveAt does not
                                            // shift the indexes not yet visited. Items may be
                                            // ComboBoxItem objects or plain strings, and both are
                                            // compared by their text.
                                            for (int itemC = cmbBox.Items.Count - 1; itemC >= 0; itemC--)
                                            {
                                                // Remove "Key" option from the list
                                                string strOption;
                                                ComboBoxItem item = cmbBox.Items[itemC] as ComboBoxItem;
                                                strOption = item != null ? item.Content?.ToString() : cmbBox.Items[itemC]?.ToString();
                                                if (!string.IsNullOrEmpty(strOption))
                                                {
                                                    if (strOption.Equals(mResourceManager.GetString("OPTION_KEY")?.Trim(), StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        cmbBox.Items.RemoveAt(itemC);
                                                    }
                                                }
                                            }

                                            // A single Key entry is put back at index 1, but only
                                            // when more than one item is left. Example:
                                            // ["A","B","Key","C"] becomes ["A","B","C"] and then
                                            // ["A","Key","B","C"], with "Key" selected.
                                            if (cmbBox.Items.Count > 1)
                                            {
                                                cmbBox.Items.Insert(1, mResourceManager.GetString("OPTION_KEY"));
                                            }

                                            // Always disable the control if power on has "Key" option
                                            cmbBox.IsEnabled = false;
                                            // The control is locked on index 1, the reinserted Key
                                            // entry.
                                            cmbBox.SelectedIndex = 1;
                                        }
                                    }
                                }
                                else
                                {
                                    // Remove Key option and enable the power off control
                                    ComboBox dynamicDropdown = childPanel.FindName(mResourceManager.GetString(CTRL_VALUE) + powerOffConfig.Id.ToString()) as ComboBox;

                                    // Without Key on power on, every Key entry is removed from the
                                    // power off list, again iterating backwards.
                                    for (int itemCount = dynamicDropdown.Items.Count - 1; itemCount >= 0; itemCount--)
                                    {
                                        string strOption;
                                        ComboBoxItem item = dynamicDropdown.Items[itemCount] as ComboBoxItem;
                                        strOption = item != null ? item.Content?.ToString() : dynamicDropdown.Items[itemCount]?.ToString();
                                        if (!string.IsNullOrEmpty(strOption))
                                        {
                                            if (strOption.Equals(mResourceManager.GetString("OPTION_KEY")?.Trim(), StringComparison.OrdinalIgnoreCase))
                                            {
                                                dynamicDropdown.Items.RemoveAt(itemCount);
                                            }
                                        }
                                    }

                                    if (dynamicDropdown != null)
                                    {
                                        dynamicDropdown.IsEnabled = true;
                                        int defaultVal = 0;
                                        if (!string.IsNullOrEmpty(powerOffConfig.Value))
                                        {
                                            // The index of the stored power off value is found by
                                            // trimmed, case-insensitive comparison; no match
                                            // leaves index 0.
                                            for (int optionCount = 0; optionCount < dynamicDropdown.Items.Count; optionCount++)
                                            {
                                                string strInnerOption;
                                                ComboBoxItem item = dynamicDropdown.Items[optionCount] as ComboBoxItem;
                                                strInnerOption = item != null ? item.Content?.ToString() : dynamicDropdown.Items[optionCount]?.ToString();
                                                if (!string.IsNullOrEmpty(strInnerOption) && strInnerOption.Equals(powerOffConfig.Value.Trim(), StringComparison.OrdinalIgnoreCase))
                                                {
                                                    defaultVal = optionCount;
                                                    break;
                                                }
                                            }
                                        }

                                        // When power-up transmission is not enabled, index 0 is
                                        // avoided and index 1 is selected instead. Example: no
                                        // stored match and field 712 false gives SelectedIndex 1.
                                        if (!powerUpTxValue && defaultVal == 0)
                                        {
                                            defaultVal = 1;
                                        }

                                        dynamicDropdown.SelectedIndex = defaultVal;
                                    }
                                }
                            }
                            else if (config.Id == ASSOCIATION_KEY_ID)
                            {
                                ComboBox ctexBox = (ComboBox)base.FindName(mResourceManager.GetString(CTRL_VALUE) + MAC_MODE_ID.ToString());
                                // The association key follows the MAC mode combo's current
                                // selection, or the auto option when that combo or its selection
                                // is missing.
                                SetAssociationKey(ctexBox != null && ctexBox.SelectedItem != null ? ctexBox.SelectedItem.ToString() : mResourceManager.GetString("OPTION_AUTO"));
                            }
                            else if (config.Id == 709)
                            {
                                ConfigFieldsItem powerOnConfig = FieldList.First(f => f.Id == 500);

                                // During a load, field 709 is checked against field 500. If 500
                                // has a value, 709 is not the standard mode, and 500 does not
                                // start with the standard mode, a critical error is reported.
                                if (load && !string.IsNullOrEmpty(powerOnConfig.Value) && !config.Value.Equals(mResourceManager.GetString("OPTION_STANDARD_MODE")) && !powerOnConfig.Value.StartsWith(mResourceManager.GetString("OPTION_STANDARD_MODE")))
                                {
                                    // Log error message to inform user about the invalid operation mode
                                    mConfigurationPlugin.Result(Ralsanix.PluginLoader.EnumLogLevel.Critical, mResourceManager.GetString("ERRMSG_INVALID_OPERATION_MODE"), null, true);
                                }
                            }
                            else if (config.Id == 500)
                            {
                                ConfigFieldsItem itcPowerOn = FieldList.First(f => f.Id == 709);
                                bool showOpMode = true;

                                // The mirror check for field 500 reports the same error and also
                                // stops the operation mode from being synchronised below.
                                if (load && !string.IsNullOrEmpty(itcPowerOn.Value) && !itcPowerOn.Value.Equals(mResourceManager.GetString("OPTION_STANDARD_MODE")) && !config.Value.StartsWith(mResourceManager.GetString("OPTION_STANDARD_MODE")))
                                {
                                    // Log error message to inform user about the invalid operation mode
                                    mConfigurationPlugin.Result(Ralsanix.PluginLoader.EnumLogLevel.Critical, mResourceManager.GetString("ERRMSG_INVALID_OPERATION_MODE"), null, true);
                                    showOpMode = false;
                                }

                                // If the show op mode is true update value into UI
                                if (showOpMode)
                                {
                                    WrapPanel opPanel = GetChildPanel(itcPowerOn);
                                    if (opPanel != null)
                                    {
                                        ComboBox combo = opPanel.FindName(mResourceManager.GetString(CTRL_VALUE) + itcPowerOn.Id.ToString()) as ComboBox;
                                        if (combo != null)
                                        {
                                            // When the combo of field 709 is not on the standard
                                            // mode, this field is forced to the standard IR option
                                            // and locked; otherwise it is unlocked.
                                            if (!combo.SelectedItem.ToString().Equals(mResourceManager.GetString("OPTION_STANDARD_MODE")))
                                            {
                                                ddlCombo.SelectedItem = mResourceManager.GetString("OP_MODE_OPTION_STANDARD_IR");
                                                ddlCombo.IsEnabled = false;
                                            }
                                            else
                                            {
                                                ddlCombo.IsEnabled = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // On RowTxt devices field 705 is shown but cannot be changed.
                    if (config.Id == 705 && GeneralMethods.DeviceType == ConfigDeviceType.RowTxt)
                    {
                        ddlCombo.IsEnabled = false;
                    }

                    if (config.Id == RANGE_ID)
                    {
                        // Attach tooltip for frequency
                        ddlCombo.ToolTip = !string.IsNullOrEmpty(frequencyChannelComment) ? frequencyChannelComment : mResourceManager.GetString("TOOLTIP_DEFAULT_FREQUENCY_DESC");

                        Image imgCombo = GeneralMethods.FindChild<Image>(wrapPanel, description);
                        if (imgCombo != null)
                        {
                            imgCombo.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            imgCombo = new Image
                            {
                                Name = description,
                                Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/Information_icon.png", UriKind.RelativeOrAbsolute)),
                                ToolTip = ddlCombo.ToolTip, // Set the same tooltip of the combobox
                                Margin = new Thickness(2, 8, 66, 2),
                                Width = 22,
                                Height = 22
                            };

                            wrapPanel.Children.Add(imgCombo);
                            wrapPanel.RegisterName(imgCombo.Name, imgCombo);
                        }
                    }

                    // Add measurement units
                    if (config.Id == FEEDBACK_TEL_LENGTH_ID || config.Id == TEL_TRANSMIT_RATE_ID)
                    {
                        var unitMeasure = GeneralMethods.FindChild<TextBlock>(wrapPanel, msr);
                        if (unitMeasure != null)
                        {
                            unitMeasure.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            unitMeasure = new TextBlock
                            {
                                Name = msr,
                                Text = string.IsNullOrEmpty(config.Measurement) ? string.Empty : config.Measurement,
                                Margin = new Thickness(2, 8, 38, 2),
                                Width = 50,
                                FontSize = 13
                            };
                            wrapPanel.Children.Add(unitMeasure);
                            wrapPanel.RegisterName(unitMeasure.Name, unitMeasure);
                        }

                        unitMeasure.Visibility = (!isGroup && !config.IsSelected) ? Visibility.Collapsed : Visibility.Visible;
                    }

                    if (!isGroup && !config.IsSelected)
                    {
                        ddlCombo.Visibility = Visibility.Collapsed;
                    }

                    // default first option for configuration
                    if (ddlCombo.SelectedItem == null && ddlCombo.Items.Count > 0)
                    {
                        ddlCombo.SelectedIndex = 0;
                        config.Value = ddlCombo.SelectedItem?.ToString() ?? string.Empty;
                    }
                }
                else if (config.ControlType == ConfigControlType.ToggleButton)
                {
                    ToggleButton ddlCombo = GeneralMethods.FindChild<ToggleButton>(wrapPanel, ctrl);
                    if (ddlCombo != null)
                    {
                        ddlCombo.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Toggle buttons reuse the ddlCombo name, but here it refers to a
                        // ToggleButton.
                        ddlCombo = new ToggleButton { Name = ctrl, Margin = new Thickness(15, 5, 95, 5), Width = 150, Height = 22, FontSize = 13 };

                        if (!string.IsNullOrEmpty(subConfigId) && ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id.ToString().Equals(subConfigId.Substring(1))))
                        {
                            // Inside an LCD status channel, field 3 uses a show/hide style and
                            // defaults to the parsed BOOL_TRUE_VALUE, and field 2 uses a
                            // left/right style.
                            if (config.Id == 3)
                            {
                                ddlCombo.Style = FindResource("ToggleButtonStyleShowHide") as Style;
                                config.Value = !string.IsNullOrEmpty(config.Value) ? config.Value : bool.Parse(BOOL_TRUE_VALUE).ToString();
                            }
                            else if (config.Id == 2)
                            {
                                ddlCombo.Style = FindResource("ToggleButtonStyleLeftRight") as Style;
                            }
                            else
                            {
                                ddlCombo.Style = FindResource("ToggleButtonStyle1") as Style;
                            }
                        }
                        else
                        {
                            // Fields 780 and 5 use the enable/disable style; all others use the
                            // default style.
                            ddlCombo.Style = config.Id == 780 || config.Id == 5 ? FindResource("ToggleButtonStyleEnableDisable") as Style : FindResource("ToggleButtonStyle1") as Style;
                        }

                        // Toggle_Click is attached only to the listed ids and to LCD status
                        // parameters, whose changes affect other fields.
                        if (config.Id == 544 || config.Id == STOP_SWITCH_TEST_ID || config.Id == 711 || config.Id == 712 || config.Id == MAC_MODE_GROUP_ID || config.Id == 5 || config.Id == 18 || config.Id == 527 || config.Id == 780 || ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id == config.Id))
                        {
                            // Add Click event handler to update sac mode value on manual changes
                            ddlCombo.Click += Toggle_Click;
                        }

                        if (config.Id == 780)
                        {
                            // Field 780 is checked only during a load, and then only when its
                            // value is empty or parses as true; outside a load it starts
                            // unchecked.
                            ddlCombo.IsChecked = load && (string.IsNullOrEmpty(config.Value) || bool.TryParse(config.Value, out bool parsedResult) && parsedResult);
                        }
                        else
                        {
                            // If no configuration value then it is disable
                            ddlCombo.IsChecked = config.Id == STOP_SWITCH_TEST_ID && string.IsNullOrEmpty(config.Value) || (!string.IsNullOrEmpty(config.Value) && bool.TryParse(config.Value, out bool parsedResult) && parsedResult);
                        }

                        if (config.Id == ELEC_SW_SELECTION_ID)
                        {
                            // The electronic switch selection can be toggled only when field 705
                            // holds the 0F mode option.
                            ddlCombo.IsEnabled = FieldList.First(f => f.Id == 705).Value.Equals(mResourceManager.GetString("OPTION_0F_MODE"));
                        }

                        // The model value is normalized to the bool's text, "True" or "False",
                        // before the binding ties it to IsChecked.
                        config.Value = ddlCombo.IsChecked.ToString();
                        ddlCombo.SetBinding(ToggleButton.IsCheckedProperty, bindingObj);

                        // Attach and register control names in UI
                        wrapPanel.Children.Add(ddlCombo);
                        wrapPanel.RegisterName(ddlCombo.Name, ddlCombo);
                    }

                    if (!isGroup && !config.IsSelected)
                    {
                        ddlCombo.Visibility = Visibility.Collapsed;
                    }

                    // Update SAC Mode after reload
                    if (config.Id == 18)
                    {
                        // SAC mode is recalculated from field 23 each time field 18 is shown,
                        // including when an existing toggle is shown again.
                        SetSacMode(FieldList.First(f => f.Id == 23), config, false);
                    }
                }
                else if (config.ControlType == ConfigControlType.Switch && config.DataType == ConfigDataType.Enum)
                {
                    // Switch type, not a bind attribute
                    if (!config.Iteration && config.CheckState >= 2 && config.MaxSelection == ZERO_VALUE)
                    {
                        // Bit handling required for BSAC value
                        if (ConfigGeneralMethods.BsacParams.Exists(c => c.Id == config.Id))
                        {
                            // BSAC fields also get a decimal box holding the byte value, limited
                            // to 0 to 255.
                            var digitCtrl = GeneralMethods.FindChild<TextBox>(wrapPanel, digit);
                            if (digitCtrl != null)
                            {
                                digitCtrl.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                digitCtrl = new TextBox
                                {
                                    Name = digit,
                                    Margin = new Thickness(15, 5, 5, 5),
                                    Width = 80,
                                    FontSize = 13
                                };
                                digitCtrl.LostFocus += DigitValue_LostFocus;
                                // The digit box is bound to its own Text, so its rules run on
                                // focus loss; DigitValue_LostFocus carries the value back.
                                Binding digitBindingObj = new Binding
                                {
                                    Path = new PropertyPath("Text"),
                                    Source = digitCtrl,
                                    Mode = BindingMode.TwoWay,
                                    UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                                };
                                digitBindingObj.ValidationRules.Add(new Ralsanix.Common.RequiredValidationRule { ErrorMessage = mResourceManager.GetString("ERRMSG_EMPTY_VALUE") });
                                digitBindingObj.ValidationRules.Add(new Ralsanix.Common.ErrorProvider.NumericValidationRule { ErrorMessage = mResourceManager.GetString("ERRMSG_NUMERIC_VALUE") });
                                digitCtrl.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), 0, 255);
                                digitBindingObj.ValidationRules.Add(new Ralsanix.Common.ErrorProvider.RangeValidator { ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), 0, 255), MinValue = "0", MaxValue = "255" });
                                // The digit box is hidden when this field is the first key of its
                                // ChildConfig, and visible otherwise.
                                digitCtrl.Visibility = config.ChildConfig != null && (config.Id == config.ChildConfig.ElementAt(0).Key) ? Visibility.Hidden : Visibility.Visible;
                                digitCtrl.SetBinding(TextBox.TextProperty, digitBindingObj);
                                wrapPanel.Children.Add(digitCtrl);
                                wrapPanel.RegisterName(digitCtrl.Name, digitCtrl);
                                if (!isGroup && !config.IsSelected)
                                {
                                    digitCtrl.Visibility = Visibility.Collapsed;
                                }

                                // The digit box shows the hex after "0x" as a decimal number, or
                                // "0" when there is no value. Example: "0x1F" shows 31.
                                digitCtrl.Text = !string.IsNullOrEmpty(config.Value) ? Convert.ToUInt16(config.Value.Substring(2, config.Value.Length - 2), 16).ToString() : "0";

                                if (config.Id == 19)
                                {
                                    if (FieldList.Any(f => f.Id == 500))
                                    {
                                        if (!string.IsNullOrEmpty(FieldList.First(f => f.Id == 500).Value))
                                        {
                                            if (!FieldList.First(f => f.Id == 500).Value.StartsWith(mResourceManager.GetString("OPTION_STANDARD_MODE")))
                                            {
                                                // Field 19 switches the BSAC value type when field
                                                // 500 holds a value that does not start with the
                                                // standard mode.
                                                UpdateBsacValueType(true);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        string valueStr = ctrl;
                        var ddlCombo = GeneralMethods.FindChild<TextBox>(wrapPanel, valueStr);
                        if (ddlCombo != null)
                        {
                            ddlCombo.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            // The read-only hex box shows the whole mask and is bound to
                            // config.Value.
                            ddlCombo = new TextBox
                            {
                                Name = valueStr,
                                Margin = new Thickness(15, 5, 5, 5),
                                Width = 80,
                                FontSize = 13,
                                IsEnabled = false
                            };

                            // The byte count is Length divided by 8, rounded up, and an empty
                            // value is filled with that many zero bytes after "0x". Example:
                            // Length 12 gives 2 bytes.
                            uint conStrLength = config.Length / 8;
                            conStrLength = config.Length % 8 == ZERO_VALUE ? conStrLength : ++conStrLength;
                            if (string.IsNullOrEmpty(config.Value))
                            {
                                byte[] rawByteArray = new byte[conStrLength];
                                config.Value = "0x" + GeneralMethods.ByteArrayToHexString(rawByteArray);
                            }
                            else
                            {
                                // Update existing textbox (for the group control in online mode)
                                ddlCombo.Text = config.Value;
                            }

                            // A BSAC value that spans the full byte count keeps the prefix plus
                            // characters 4 and 5, i.e. only its second byte. Example: "0x00A5"
                            // becomes "0xA5".
                            if (ConfigGeneralMethods.BsacParams.Exists(c => c.Id == config.Id) && config.Value.Length == conStrLength * 2 + "0x".Length)
                            {
                                config.Value = config.Value.Substring(0, 2) + config.Value.Substring(4, 2);
                                ddlCombo.Text = config.Value;
                            }

                            // The hex box is hidden when this field is the first key of its
                            // ChildConfig, matching the digit box.
                            ddlCombo.Visibility = config.ChildConfig != null && (config.Id == config.ChildConfig.ElementAt(0).Key) ? Visibility.Hidden : Visibility.Visible;
                            ddlCombo.SetBinding(TextBox.TextProperty, bindingObj);
                            wrapPanel.Children.Add(ddlCombo);
                            wrapPanel.RegisterName(ddlCombo.Name, ddlCombo);
                            if (!isGroup && !config.IsSelected)
                            {
                                ddlCombo.Visibility = Visibility.Collapsed;
                            }
                        }

                        if (config.Id == 580)
                        {
                            // Field 580 shows only its checkboxes; its hex box is hidden.
                            ddlCombo.Visibility = Visibility.Hidden;
                        }

                        // Each hex digit after the prefix becomes four bits, and the reversed
                        // array puts bit 1 at index 0. Example: "0x05" gives "00000101", reversed
                        // "10100000", so bits 1 and 3 are set.
                        char[] arrTxt = string.Join(string.Empty, config.Value.Substring(2).Select(
                                        c => Convert.ToString(
                                              Convert.ToInt32(c.ToString(), 16),
                                              2).PadLeft(4, '0'))).ToCharArray();
                        Array.Reverse(arrTxt);
                        char[] ptxTimeArray = null;
                        if (config.Id == PTX_ID)
                        {
                            // The PTX field also reads field 590's mask the same way, to limit
                            // which of its bits can be checked.
                            ptxTimeArray = string.Join(string.Empty, FieldList.Find(c => c.Id == 590).Value.Substring(2).Select(
                                           c => Convert.ToString(
                                                 Convert.ToInt32(c.ToString(), 16),
                                                 2).PadLeft(4, '0'))).ToCharArray();
                            Array.Reverse(ptxTimeArray);
                        }

                        // The flag decides whether SetHexAddress runs after the rows are built,
                        // and it can be set only while new checkboxes are being created.
                        bool enableCbmcuAndXbmcu = false;
                        CheckBox chkBox = null;
                        // Rows are built from the highest bit down, in the same order as the
                        // header labels, so each checkbox sits under its number.
                        for (uint iCount = tmpCount; iCount >= 1; iCount--)
                        {
                            // The first box of each row gets a left margin of 15; the MCU group
                            // uses 30 on its first row and 0 on the rows after it.
                            margin = new Thickness(config.Id != MCU_GROUP_ID ? 15 : iCount == tmpCount ? 30 : 0, 5, 0, 5);

                            for (uint jCount = 8; jCount >= 1; jCount--)
                            {
                                // Bit 1 carries tmpThickness on its right, which ends the last
                                // row.
                                if (jCount == 1 && iCount == 1)
                                {
                                    margin = new Thickness(0, 5, tmpThickness, 5);
                                }

                                // setCount is the bit number. Example: row 2, column 3 gives (2 -
                                // 1) * 8 + 3 = 11.
                                uint setCount = (iCount - 1) * 8 + jCount;

                                string fieldName = chklbl + UNDERSCORE + setCount.ToString();
                                chkBox = GeneralMethods.FindChild<CheckBox>(wrapPanel, fieldName);
                                if (chkBox != null)
                                {
                                    chkBox.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    chkBox = new CheckBox
                                    {
                                        Name = chklbl + UNDERSCORE + setCount.ToString(),
                                        Margin = margin,
                                        IsEnabled = false
                                    };

                                    // Enable only the bits within the available length
                                    if (setCount <= config.DisplayLength)
                                    {
                                        // Bits within DisplayLength are enabled, except on the PTX
                                        // field inside a group, where a bit whose PTX time bit is
                                        // 0 stays disabled while the first group entry of field
                                        // 590 has field 586 set to the PTX-type-none option.
                                        chkBox.IsEnabled = !(ptxTimeArray != null && isGroup && ptxTimeArray[setCount - 1].Equals('0')
                                                                && (config.Id == PTX_ID) && FieldList.Exists(c => c.Id == 590) && FieldList.First(
                                                                    c => c.Id == 590).GroupConfig != null && FieldList.First(
                                                                        c => c.Id == 590).GroupConfig.Count > 0 && FieldList.First(
                                                                            c => c.Id == 590).GroupConfig.ElementAt(
                                                                                0).Value.Exists(
                                                                                    f => f.Id == 586) && FieldList.First(
                                                                                        c => c.Id == 590).GroupConfig.ElementAt(
                                                                                            0).Value.First(
                                                                                                f => f.Id == 586).Value.Equals(
                                                                                                    mResourceManager.GetString("PTX_TYPE_NONE")));
                                    }

                                    // Relays listed as non-configurable for RowMcu, Xbmcu or Cbmcu
                                    // devices, and non-configurable MCU group entries, are
                                    // disabled, and the flag is set.
                                    if ((GeneralMethods.DeviceType == ConfigDeviceType.RowMcu && ConfigGeneralMethods.Mcu_NonConfig_RelayList.Contains(setCount)) || (GeneralMethods.IsDeviceXbmcu() && (!ConfigGeneralMethods.BsacParams.Exists(b => b.Id == config.Id) && config.Id != MCU_GROUP_ID && ConfigGeneralMethods.Xbmcu_NonConfig_RelayList.Contains(setCount) || config.Id == MCU_GROUP_ID && NonConfig_GroupList.Contains(setCount)) || GeneralMethods.IsDeviceCbmcu() && config.Id == MCU_GROUP_ID && NonConfig_GroupList.Contains(setCount)))
                                    {
                                        enableCbmcuAndXbmcu = true;
                                        chkBox.IsEnabled = false;
                                    }

                                    // Because ptxTimeArray is null for every field other than PTX,
                                    // the flag is set for those fields; for PTX it is set when a
                                    // bit is on in the value but off in the PTX time mask.
                                    enableCbmcuAndXbmcu = enableCbmcuAndXbmcu || ptxTimeArray == null || (arrTxt[setCount - 1].Equals('1') && ptxTimeArray[setCount - 1].Equals('0'));

                                    if (config.Id == 580)
                                    {
                                        // Field 580 uses three states. A set bit shows as
                                        // indeterminate. A clear bit is checked when some
                                        // ChildConfig entry contains that bit, where entries under
                                        // key 600 also need the latch option set to yes.
                                        if (arrTxt[setCount - 1].Equals('1'))
                                        {
                                            chkBox.IsChecked = null;
                                        }
                                        else
                                        {
                                            chkBox.IsChecked = false;
                                            foreach (KeyValuePair<uint, Dictionary<uint, List<ConfigFieldsItem>>> subConfig in config.ChildConfig)
                                            {
                                                if (subConfig.Value.ContainsKey(setCount))
                                                {
                                                    chkBox.IsChecked = subConfig.Key != 600 || subConfig.Value[setCount].ElementAt(0).Value.Equals(mResourceManager.GetString("LATCH_OPTION_YES"));
                                                    break;
                                                }
                                            }
                                        }

                                        chkBox.Style = FindResource("DigOutThreeStateCheckbox") as Style;
                                        chkBox.MouseDoubleClick += DigOutSwitch_MouseDoubleClick;
                                        chkBox.Click += Cvalue_Click;
                                    }
                                    else
                                    {
                                        // Other fields check a bit when the device rules allow it,
                                        // the bit is set in the value, and (for PTX) the PTX time
                                        // bit is also set. Devices other than RowMcu, Xbmcu and
                                        // Cbmcu pass the device rule for every bit.
                                        chkBox.IsChecked = ((GeneralMethods.DeviceType != ConfigDeviceType.RowMcu && !GeneralMethods.IsDeviceXbmcu() && !GeneralMethods.IsDeviceCbmcu()) || ((GeneralMethods.DeviceType == ConfigDeviceType.RowMcu && !ConfigGeneralMethods.Mcu_NonConfig_RelayList.Contains(setCount)) || ((GeneralMethods.IsDeviceXbmcu() && ((ConfigGeneralMethods.BsacParams.Exists(b => b.Id == config.Id) || !ConfigGeneralMethods.Xbmcu_NonConfig_RelayList.Contains(setCount)) || (config.Id == MCU_GROUP_ID && !NonConfig_GroupList.Contains(setCount)))) || GeneralMethods.IsDeviceCbmcu() && (config.Id != MCU_GROUP_ID || (config.Id == MCU_GROUP_ID && !NonConfig_GroupList.Contains(setCount)))))) && arrTxt[setCount - 1].Equals('0') == false && (ptxTimeArray == null || ptxTimeArray[setCount - 1].Equals('0') == false);

                                        // Configuration specific style
                                        chkBox.Style = (config.CheckState == 2 && config.MaxSelection == ZERO_VALUE) && isGroup && config.Id == PTX_ID ? FindResource("YesNoCheckbox") as Style : config.Id == 590 ? FindResource("SixStateCheckbox") as Style : FindResource("ZeroOneCheckbox") as Style;
                                        chkBox.Click += Switch_Click;
                                    }

                                    wrapPanel.Children.Add(chkBox);
                                    wrapPanel.RegisterName(chkBox.Name, chkBox);
                                    if (!isGroup && !config.IsSelected)
                                    {
                                        chkBox.Visibility = Visibility.Collapsed;
                                    }
                                }

                                // MCU Group 16 field is not applicable for most of the field installations
                                if (config.Id == MCU_GROUP_ID && NonConfig_GroupList.Contains(setCount))
                                {
                                    chkBox.Visibility = Visibility.Hidden;
                                }

                                // After the first box, every box in the row has no left margin.
                                margin = new Thickness(0, 5, 0, 5);
                            }
                        }

                        // SetHexAddress receives chkBox as it stands after the loop, which is the
                        // box for bit 1.
                        if (config.Id != 580 && enableCbmcuAndXbmcu)
                        {
                            if (config.Id == MCU_GROUP_ID)
                            {
                                // If MAC mode disabled overwrite the MCU group enabled base on enable flag
                                if (FieldList.Exists(c => c.Id == MAC_MODE_GROUP_ID))
                                {
                                    string macModeGroup = FieldList.First(c => c.Id == MAC_MODE_GROUP_ID).Value;
                                    bool macModeGroupStatus = false;
                                    // When the MAC mode group field is not true, the MCU group is
                                    // disabled.
                                    if (!(!string.IsNullOrEmpty(macModeGroup) && bool.TryParse(macModeGroup, out macModeGroupStatus) && macModeGroupStatus))
                                    {
                                        EnableDisableMcuGroup(false);
                                    }
                                }
                            }

                            // Hex address
                            SetHexAddress(config, chkBox);
                        }
                    }
                    else if (config.Iteration)
                    {
                        // iCount is the instance number of this iterative field, and the instance
                        // controls are named after it.
                        uint iCount = 1;
                        bool bCreateUI = false;
                        if (repeatCounter == 0)
                        {
                            // A new instance takes the stored counter plus one; TryGetValue leaves
                            // 0 when no counter exists, so the first instance gets 1. Example:
                            // after one instance the counter is 1, so the next instance gets 2.
                            if (ConfigGeneralMethods.ConfigParamIterative.Keys.Contains(config.Id))
                            {
                                KeyValuePair<uint, Dictionary<uint, string>> value = ConfigGeneralMethods.ConfigParamIterative.First(c => c.Key == config.Id);
                                if (value.Value.Count > 0)
                                {
                                    ConfigGeneralMethods.IterativeCounter.TryGetValue(config.Id, out iCount);
                                    iCount++;
                                }
                            }
                        }
                        else
                        {
                            // A non-zero repeatCounter rebuilds that exact instance number, for
                            // instance when stored values are redrawn.
                            iCount = repeatCounter;
                        }

                        if (ConfigGeneralMethods.IterativeCounter.Keys.Contains(config.Id))
                        {
                            KeyValuePair<uint, uint> loadValue = ConfigGeneralMethods.IterativeCounter.First(c => c.Key == config.Id);
                            // The shared header is built only when the counter was 0 or did not
                            // exist yet, i.e. for the first instance.
                            bCreateUI = loadValue.Value == 0;
                            // The counter is updated to this instance's number, so the next new
                            // instance counts on from here.
                            ConfigGeneralMethods.IterativeCounter[config.Id] = iCount;
                        }
                        else
                        {
                            ConfigGeneralMethods.IterativeCounter.Add(config.Id, iCount);
                            bCreateUI = true;
                        }

                        // Create add and remove all buttons while loading
                        if (isLoad)
                        {
                            // During the load, the Add and Remove All buttons are created once per
                            // field, and ButtonIterative_Click handles both.
                            Button iterativeBtn = new Button
                            {
                                Name = mResourceManager.GetString("BTN_ADD") + UNDERSCORE + config.Id.ToString(),
                                Content = mResourceManager.GetString("BTN_ADD"),
                                Margin = new Thickness(350, 10, 15, 20),
                                Width = 150,
                                Height = 25,
                                FontSize = 13
                            };

                            iterativeBtn.Click += ButtonIterative_Click;
                            wrapPanel.Children.Add(iterativeBtn);
                            wrapPanel.RegisterName(iterativeBtn.Name, iterativeBtn);

                            iterativeBtn = new Button
                            {
                                Name = pattern.Replace(mResourceManager.GetString("BTN_REMOVE_ALL"), string.Empty) + UNDERSCORE + config.Id.ToString(),
                                Content = mResourceManager.GetString("BTN_REMOVE_ALL"),
                                Margin = new Thickness(0, 10, 350, 20),
                                Width = 150,
                                Height = 25,
                                FontSize = 13
                            };
                            iterativeBtn.Click += ButtonIterative_Click;
                            wrapPanel.Children.Add(iterativeBtn);
                            wrapPanel.RegisterName(iterativeBtn.Name, iterativeBtn);
                        }

                        // Create check buttons based on the data length
                        tmpCount = config.DisplayLength / 8;
                        tmpCount = config.DisplayLength % 8 == ZERO_VALUE ? tmpCount : ++tmpCount;
                        switch (tmpCount)
                        {
                            case 1:
                                tmpThickness = 539;
                                break;
                            case 2:
                                tmpThickness = 361;
                                break;
                            case 3:
                                tmpThickness = 183;
                                break;
                            default:
                                tmpThickness = 5;
                                break;
                        }

                        margin = new Thickness(ZERO_VALUE);
                        if (bCreateUI)
                        {
                            // Header section for iteration
                            string btnBrdName = mResourceManager.GetString(CTRL_BORDER) + UNDERSCORE + pattern.Replace(config.MasterType, string.Empty);
                            // The iteration header border goes into the field's own panel rather
                            // than the outer one, so it sits just above the instances.
                            Border subBorder = new Border { Background = Brushes.SkyBlue, BorderBrush = Brushes.AliceBlue, BorderThickness = new Thickness(1), Name = btnBrdName };
                            wrapPanel.Children.Add(subBorder);
                            wrapPanel.RegisterName(subBorder.Name, subBorder);
                            string wrapInitial = string.Format(mResourceManager.GetString(WRAP_INITIAL), btnBrdName);
                            WrapPanel subPanel = AddWrapPanel(wrapInitial);
                            if (subPanel != null)
                            {
                                // Attach and register control names in UI
                                subBorder.Child = subPanel;
                                subBorder.RegisterName(subPanel.Name, subPanel);
                            }

                            TextBlock subTextBlock = new TextBlock
                            {
                                Name = (GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.ErmMcu) || GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.ErmMcu) ? config.Id != 580 ? mResourceManager.GetString("LBL_RELAY") : pattern.Replace(mResourceManager.GetString("LBL_DIG_OUTPUTS"), string.Empty) : mResourceManager.GetString("LBL_SWITCH")) + UNDERSCORE + pattern.Replace(config.MasterType, string.Empty),
                                Text = GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.ErmMcu) || GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.ErmMcu) ? config.Id != 580 ? mResourceManager.GetString("LBL_RELAY") : mResourceManager.GetString("LBL_DIG_OUTPUTS") : mResourceManager.GetString("LBL_SWITCH"),
                                Height = 22,
                                FontSize = 13,
                                FontWeight = FontWeights.Bold
                            };
                            subTextBlock.Margin = new Thickness(60, 5, 0, 5);
                            subTextBlock.Width = 110;

                            subPanel.Children.Add(subTextBlock);
                            subPanel.RegisterName(subTextBlock.Name, subTextBlock);

                            // Bit labels count down from the highest bit, as in the other header;
                            // the first label's left offset is CONFIG_SET_MAX.
                            for (uint ctr = tmpCount * 8; ctr >= 1; ctr--)
                            {
                                int cnt = CONFIG_SET_MAX; // Set label X position
                                if (ctr != tmpCount * 8)
                                {
                                    cnt = ctr % 8 == ZERO_VALUE ? 15 : 0;
                                }

                                margin = ctr == 1 ? new Thickness(cnt, 5, tmpThickness, 5) : new Thickness(cnt, 5, 0, 5);

                                TextBox subTextBox = new TextBox
                                {
                                    Name = switchctrl + UNDERSCORE + ctr.ToString(),
                                    Text = ctr.ToString(),
                                    Margin = margin,
                                    Width = 21,
                                    Height = 22,
                                    FontSize = 12,
                                    IsEnabled = false
                                };

                                subPanel.Children.Add(subTextBox);
                                subPanel.RegisterName(subTextBox.Name, subTextBox);
                            }
                        }

                        // Create text box with remove button for each iteration
                        Button remBtn = new Button
                        {
                            Name = mResourceManager.GetString("BTN_REMOVE") + UNDERSCORE + config.Id.ToString() + UNDERSCORE + iCount.ToString(),
                            Content = new Image { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(DELETE_BUTTON_PATH, UriKind.RelativeOrAbsolute)), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center },
                            Margin = new Thickness(15, 5, 0, 5),
                            Width = 25,
                            Height = 25,
                            FontSize = 13
                        };
                        remBtn.Click += ButtonIterative_Click;
                        wrapPanel.Children.Add(remBtn);
                        wrapPanel.RegisterName(remBtn.Name, remBtn);

                        // The instance label reads the sub type followed by the instance number.
                        TextBlock identifier = new TextBlock
                        {
                            Name = lbl + UNDERSCORE + iCount.ToString(),
                            Text = config.SubType + " " + iCount.ToString(),
                            Margin = new Thickness(20, 5, 0, 5),
                            Width = 110,
                            Height = 22,
                            FontSize = 13
                        };
                        wrapPanel.Children.Add(identifier);
                        wrapPanel.RegisterName(identifier.Name, identifier);

                        TextBox txtBox = new TextBox
                        {
                            Name = ctrl + UNDERSCORE + iCount.ToString(),
                            Margin = new Thickness(20, 5, 5, 5),
                            Width = 80,
                            FontSize = 13
                        };

                        // The instance's hex text is read-only; only its checkboxes change it.
                        txtBox.IsReadOnly = true;

                        uint conStrLength = config.Length / 8;
                        conStrLength = config.Length % 8 == ZERO_VALUE ? conStrLength : ++conStrLength;
                        byte[] rawByteArray = new byte[conStrLength];

                        if (config.CheckState == 2 || config.CheckState == 3)
                        {
                            // A new instance starts with zero bytes for Length bits; a repeated
                            // instance shows the stored config.Value.
                            txtBox.Text = repeatCounter == 0 ? "0x" + GeneralMethods.ByteArrayToHexString(rawByteArray) : config.Value;
                        }

                        char[] spArrTxt = null;
                        uint spValue1 = ZERO_VALUE;
                        uint spValue2 = ZERO_VALUE;
                        // CheckState 2 reads the hex as a bit array with bit 1 at index 0, as for
                        // plain switch fields.
                        if (config.CheckState == 2)
                        {
                            // Parse Hex and Convert to true boolean
                            spArrTxt = string.Join(string.Empty, txtBox.Text.Substring(2).Select(
                                           c => Convert.ToString(
                                                 Convert.ToInt32(c.ToString(), 16),
                                                 2).PadLeft(4, '0'))).ToCharArray();
                            Array.Reverse(spArrTxt);
                        }
                        else if (config.CheckState == 3 && config.MaxSelection == 2)
                        {
                            // CheckState 3 with MaxSelection 2 reads two single-byte switch
                            // numbers after the prefix. Example: "0x0305" gives switch 3 and
                            // switch 5.
                            spValue1 = Convert.ToUInt32(txtBox.Text.Substring(2, 2), 16);
                            spValue2 = Convert.ToUInt32(txtBox.Text.Substring(4, 2), 16);
                        }

                        wrapPanel.Children.Add(txtBox);
                        wrapPanel.RegisterName(txtBox.Name, txtBox);

                        // Lock relay selection is highlighted based on speed feedback selection
                        char[] arrTextLocFeedBack = null;
                        if (config.Id == SEQ_INTERLOCK_ID)
                        {
                            ConfigFieldsItem lockFeedBackItem = FieldList.Find(f => f.Id == SPEED_FEEDBACK_ID);
                            if (!string.IsNullOrEmpty(lockFeedBackItem.Value))
                            {
                                // For the sequence interlock, the speed feedback mask is read as
                                // Length * 8 bits with bit 1 at index 0. Example: Length 1 and
                                // "0x06" give "00000110", reversed, so bits 2 and 3 are set.
                                arrTextLocFeedBack = Convert.ToString(Convert.ToInt64(lockFeedBackItem.Value.Substring(2), 16), 2).PadLeft((int)lockFeedBackItem.Length * 8, '0').ToCharArray();
                                Array.Reverse(arrTextLocFeedBack);
                            }
                        }

                        bool enableCbmcuAndXbmcu = false;
                        CheckBox chkBox = null;
                        for (uint iCount1 = tmpCount; iCount1 >= 1; iCount1--)
                        {
                            // Reset premargin for next line
                            margin = new Thickness(15, 5, 0, 5);
                            for (uint jCount1 = 8; jCount1 >= 1; jCount1--)
                            {
                                if (jCount1 == 1 && iCount1 == 1)
                                {
                                    margin = new Thickness(0, 5, tmpThickness, 5);
                                }

                                uint setCount = (iCount1 - 1) * 8 + jCount1;

                                // The checkbox name includes the instance number, so boxes of
                                // different instances never share a name.
                                chkBox = new CheckBox { 
                                    Name = chklbl + UNDERSCORE + iCount.ToString() + UNDERSCORE + setCount.ToString(), 
                                    Margin = margin 
                                };

                                chkBox.IsEnabled = setCount <= config.DisplayLength;

                                // The same non-configurable relay rule applies to each instance;
                                // MCU group bits are also hidden.
                                if ((GeneralMethods.DeviceType == ConfigDeviceType.RowMcu && ConfigGeneralMethods.Mcu_NonConfig_RelayList.Contains(setCount)) || (GeneralMethods.IsDeviceXbmcu() && (!ConfigGeneralMethods.BsacParams.Exists(b => b.Id == config.Id) && config.Id != MCU_GROUP_ID && ConfigGeneralMethods.Xbmcu_NonConfig_RelayList.Contains(setCount) || config.Id == MCU_GROUP_ID && NonConfig_GroupList.Contains(setCount)) || GeneralMethods.IsDeviceCbmcu() && config.Id == MCU_GROUP_ID && NonConfig_GroupList.Contains(setCount)))
                                {
                                    enableCbmcuAndXbmcu = true;
                                    chkBox.IsEnabled = false;
                                    if (config.Id == MCU_GROUP_ID)
                                    {
                                        chkBox.Visibility = Visibility.Hidden;
                                    }
                                }

                                if (config.CheckState == 2 && config.MaxSelection == ZERO_VALUE)
                                {
                                    // Bit-mask mode uses two states and Switch_Click.
                                    chkBox.Style = config.Id == 590 ? FindResource("SixStateCheckbox") as Style : FindResource("ZeroOneCheckbox") as Style;
                                    chkBox.Click += Switch_Click;
                                }
                                else if (config.CheckState == 3 && config.MaxSelection == 2)
                                {
                                    // Pair mode uses three-state boxes and
                                    // Switch_threestate_Click.
                                    chkBox.IsThreeState = true;
                                    chkBox.Style = FindResource("ThreeStateCheckbox") as Style;
                                    chkBox.Click += Switch_threestate_Click;
                                }

                                if (spArrTxt != null)
                                {
                                    chkBox.IsChecked = !spArrTxt[setCount - 1].Equals('0');
                                }
                                else if (spValue1 != ZERO_VALUE && spValue2 != ZERO_VALUE)
                                {
                                    // In pair mode the first switch shows as checked, the second
                                    // as indeterminate and all others as unchecked, and only those
                                    // two stay enabled. A value of 0 for either switch skips this,
                                    // leaving the boxes unset.
                                    chkBox.IsChecked = spValue1 == setCount ? true : spValue2 == setCount ? (bool?)null : false;
                                    chkBox.IsEnabled = chkBox.IsChecked != false;

                                    // Bit is null so show the check box semi-transparent
                                    if(!chkBox.IsChecked.HasValue && arrTextLocFeedBack != null && arrTextLocFeedBack[setCount - 1].Equals('1'))
                                    {
                                        chkBox.Opacity = 0.9;
                                    }
                                }

                                wrapPanel.Children.Add(chkBox);
                                wrapPanel.RegisterName(chkBox.Name, chkBox);
                                margin = new Thickness(0, 5, 0, 5);
                            }
                        }

                        // SetHexAddress again receives the last box built, for bit 1.
                        if (enableCbmcuAndXbmcu)
                        {
                            // Hex address
                            SetHexAddress(config, chkBox);
                        }

                        if (repeatCounter == 0)
                        {
                            // Only new instances are recorded: the instance's hex text is stored
                            // under its number, copying the dictionary and adding the entry. An
                            // instance number that is already present makes Add throw, which the
                            // catch block logs.
                            Dictionary<uint, string> d1 = new Dictionary<uint, string> { { iCount, txtBox.Text } };
                            if (!ConfigGeneralMethods.ConfigParamIterative.Keys.Contains(config.Id))
                            {
                                ConfigGeneralMethods.ConfigParamIterative.Add(config.Id, d1);
                            }
                            else
                            {
                                KeyValuePair<uint, Dictionary<uint, string>> value = ConfigGeneralMethods.ConfigParamIterative.First(c => c.Key == config.Id);
                                Dictionary<uint, string> d2 = value.Value.ToDictionary(k => k.Key, k => k.Value);
                                d2.Add(iCount, txtBox.Text);
                                ConfigGeneralMethods.ConfigParamIterative[config.Id] = d2;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged as critical with the field's name; controls built before
                // the exception stay in place.
                mConfigurationPlugin.Result(Ralsanix.PluginLoader.EnumLogLevel.Critical, string.Format(mResourceManager.GetString("ERRMSG_ADD_PARAM_FAIL"), config.Name), ex, true);
            }
        }
    }
}
