/*
 * Builds a tab-separated text export of the selected configuration items by walking the WPF
 * controls on the configuration tabs, and keeps the Add button of two interlock items in step with
 * how many value controls they have. GenerateExportText sorts the selected FieldList entries by
 * the position of the tab whose header equals their MasterType, then by SubType. It prints a
 * header line each time MasterType or SubType changes, and for most items reads label/value/unit
 * runs from the item's child panel. IDs 590, JOYSTICK_ID, 2528, 600, 13 and 580 skip that walk,
 * and all but 13 have their own branches. UpdateAddButtonState uses FindElementsByConfigId and
 * FindButtonByName, and every lookup depends on control tags and names matching the
 * mResourceManager strings read here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public partial class ConfigurationView
    {
        /// <summary>
        /// Returns the FrameworkElements under the MasterType panel of item cfgId whose string Tag
        /// starts with the CTRL_VALUE resource string and whose second '_'-separated segment equals
        /// the ID. The list is empty when the ID is not in FieldList or GetSinglePanel finds no
        /// panel. UpdateAddButtonState counts these elements to decide whether another entry may be
        /// added.
        /// </summary>
        private List<FrameworkElement> FindElementsByConfigId(uint cfgId)
        {
            var result = new List<FrameworkElement>();
            var cfgIdString = cfgId.ToString();
            // Read once and shared by every recursive call of the local function below.
            var ctrlValuePrefix = mResourceManager.GetString("CTRL_VALUE");

            // With duplicate IDs in FieldList only the first entry's MasterType is used.
            var targetConfig = FieldList.FirstOrDefault(x => x.Id == cfgId);
            if (targetConfig == null) return result;

            var targetPanel = GetSinglePanel(targetConfig.MasterType);
            if (targetPanel == null) return result;

            // The local function captures result, so every recursion level appends to the same
            // list: the matches directly in a panel come first, then the matches inside its nested
            // panels, depth first.
            void CollectElements(Panel panel)
            {
                foreach (var child in panel.Children)
                {
                    // Children that are not FrameworkElements, or whose Tag is not a string, can
                    // never match.
                    if (child is not FrameworkElement element || element.Tag is not string tag)
                        continue;

                    // Check Tag format: {ControlValuePrefix}{ConfigId}_{subIndex}
                    if (!tag.StartsWith(ctrlValuePrefix) || !tag.Contains(cfgIdString))
                        continue;

                    // The Contains test above is only a quick filter. This split decides the
                    // match, so for ID 520 a tag whose second segment is 5201 is rejected, and a
                    // tag such as "V_520_3" with prefix "V_" splits into V, 520 and 3 and is
                    // accepted.
                    var parts = tag.Split('_');
                    if (parts.Length < 2 || parts[1] != cfgIdString)
                        continue;

                    // A matching element is added even when it is itself a Panel, and the loop
                    // below still searches inside it.
                    result.Add(element);
                }

                // Recursively search child panels
                foreach (var childPanel in panel.Children.OfType<Panel>())
                {
                    CollectElements(childPanel);
                }
            }

            // Only Panel descendants are searched, so tagged elements inside a Border or a
            // ContentControl are not found.
            CollectElements(targetPanel);
            return result;
        }

        /// <summary>
        /// Looks for a Button with the given Name under the MasterType panel, first through the
        /// panel's name scope and then by descending into nested panels. It returns null when there
        /// is no panel or no matching Button.
        /// </summary>
        private Button? FindButtonByName(string buttonName, string masterType)
        {
            var panel = GetSinglePanel(masterType);
            if (panel == null) return null;

            // Find Button by Name under WrapPanel
            var button = panel.FindName(buttonName) as Button;
            // FindName yields null both when the name is unknown and when it belongs to a control
            // that is not a Button, and either case triggers the recursive search.
            if (button == null)
            {
                // If not directly found, search through all child controls
                button = FindButtonInPanel(panel, buttonName);
            }

            return button;
        }

        /// <summary>
        /// Depth-first search that tries each panel's FindName and then recurses into its Panel
        /// children only, returning the first Button found or null.
        /// </summary>
        private Button? FindButtonInPanel(Panel panel, string buttonName)
        {
            var button = panel.FindName(buttonName) as Button;
            if (button == null)
            {
                // Recursively search child panels
                foreach (var child in panel.Children.OfType<Panel>())
                {
                    button = FindButtonInPanel(child, buttonName);
                    // Stop at the first hit so a later nested panel cannot overwrite it with null.
                    if (button != null) break;
                }
            }
            return button;
        }

        /// <summary>
        /// Enables the Add button of SD_INTERLOCK_ID or SEQ_INTERLOCK_ID while the item has fewer
        /// than 16 tagged value controls, and does nothing for any other ID. For example, 15
        /// controls leave the button enabled and a 16th disables it.
        /// </summary>
        private void UpdateAddButtonState(ConfigFieldsItem cfg)
        {
            try
            {
                // Only for SD interlock (520) and SEQ interlock (525)
                if (cfg.Id != SD_INTERLOCK_ID && cfg.Id != SEQ_INTERLOCK_ID)
                    return;

                // Directly find all configuration items (no longer depending on container visibility)
                var parsedConfigs = FindElementsByConfigId(cfg.Id);
                // Counted from the live tag search, so it depends on what the tag search finds
                // rather than on whether the container is visible.
                var configCount = parsedConfigs.Count;

                // Find the corresponding Add button - use the correct control Name
                var buttonName = mResourceManager.GetString("BTN_ADD") + "_" + cfg.Id.ToString();
                // The button name follows the pattern "{BTN_ADD}_{id}"; if nothing matches, the
                // button state is left unchanged.
                var addButton = FindButtonByName(buttonName, cfg.MasterType);
                if (addButton != null)
                {
                    // Any exception in this method is swallowed by the empty catch below, leaving
                    // the button as it was.
                    addButton.IsEnabled = configCount < 16;
                }
            }
            catch
            {
                // Ignore exceptions to avoid affecting the normal processing of configuration items
            }
        }

        /// <summary>
        /// Returns the whole export as one string. Any exception is logged through
        /// mConfigurationPlugin.Result and yields an empty string, so callers get either the
        /// complete text or nothing.
        /// </summary>
        public string GenerateExportText(string fileName)
        {
            try
            {
                var sb = new StringBuilder();
                // Several items can map to the same child panel. The first one walks it and later
                // ones print only their headers, because every special branch also requires its
                // own ID.
                var processedPanels = new HashSet<WrapPanel>(); // To avoid processing the same panel multiple times
                // Both start empty, so the first item with a non-empty MasterType always prints
                // its header.
                var currentMasterType = "";
                var currentSubType = "";
                // Value lines use two tabs, SubType headers one tab and MasterType headers none,
                // which produces a three-level outline.
                var indentation = "\t\t"; // Two-level indentation
                
                // 添加Ralsanix链接表头
                var ralsanixLink = mResourceManager.GetString("LBL_RALSANIX_LINK");
                // Version can be null, and interpolation then prints nothing after the colon.
                var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString();
                // The ",-10" alignment pads the label to at least 10 characters, so a 3-character
                // label is followed by 7 spaces before " : ".
                sb.AppendLine($"{ralsanixLink,-10} : {assemblyVersion}");

                // Get TabControl display order
                var tabOrderList = tabConfigParam.Items.OfType<TabItem>()
                    .Select((tab, index) => new { Header = tab.Header?.ToString(), Index = index })
                    .ToList();

                // Get configuration items marked as IsSelected, grouped by TabIndex, and sorted by configuration definition order within group
                var selectedConfigs = FieldList
                    .Where(f => f.IsSelected)
                    .OrderBy(f =>
                    {
                        // First sort by MasterType order in TabControl (Tab order)
                        var tabIndex = tabOrderList.FirstOrDefault(t => t.Header == f.MasterType)?.Index ?? int.MaxValue;
                        // The tab is matched by comparing header text with MasterType. Items with
                        // no matching tab get int.MaxValue and sort after all tabs.
                        return tabIndex;
                    })
                    .ThenBy(f => f.SubType) // Then sort by SubType order within the same tab (configuration group sections)
                    .ToList();
                // With nothing selected only the version line is returned.
                if (selectedConfigs is { Count: > 0 })
                {
                    foreach (var cfg in selectedConfigs)
                    {
                        if (!cfg.IsSelected)
                            continue;

                        // 如果MasterType变化,生成新的标题
                        if (cfg.MasterType != currentMasterType)
                        {
                            // A MasterType line is printed without indentation.
                            sb.AppendLine(cfg.MasterType);
                            currentMasterType = cfg.MasterType;
                            // The reset makes a SubType that repeats under a new MasterType print
                            // its header again.
                            currentSubType = ""; // 重置SubType
                        }

                        // 如果SubType变化,生成新的SubType标题
                        if (!string.IsNullOrEmpty(cfg.SubType) && cfg.SubType != currentSubType)
                        {
                            // An empty SubType prints no header and keeps the previous one
                            // current, so its lines fall under the last SubType printed.
                            sb.AppendLine("\t" + cfg.SubType);
                            currentSubType = cfg.SubType;
                        }

                        // The generic walk runs only for an unseen panel and an ID outside the
                        // special list. An excluded ID falls through to its own branch below, and
                        // ID 13 has none, so it prints nothing here.
                        var railPanel = GetChildPanel(cfg);
                        if (railPanel != null && !processedPanels.Contains(railPanel) 
                                              && cfg.Id != 590
                                              && cfg.Id != JOYSTICK_ID // 排除joystick控制区域
                                              && cfg.Id != 2528  // 排除Music Scale控制区域
                                              && cfg.Id != 600
                                              && cfg.Id != 13 // 排除Music Scale控制区域
                                              && cfg.Id != 580)
                        {
                            // Marked before walking so the same panel is never emitted twice in
                            // one export.
                            processedPanels.Add(railPanel); // Mark as processed
                            {
                                // An index loop is used because i is advanced inside the body to
                                // consume the value control and the unit label that belong to a
                                // label.
                                for (var i = 0; i < railPanel.Children.Count; i++)
                                {
                                    var child = railPanel.Children[i];
                                    // Hidden children are skipped entirely, so collapsed rows
                                    // never appear in the export.
                                    if (child is not { Visibility: Visibility.Visible }) continue;
                                    {
                                        // 查找Label (TextBlock)
                                        TextBlock? label = null;
                                        // Only a TextBlock, or a TextBlock wrapped in a Border,
                                        // starts an output line. Other children, such as controls
                                        // left unconsumed, produce nothing.
                                        if (railPanel.Children[i] is TextBlock tb)
                                        {
                                            label = tb;
                                        }
                                        else if (railPanel.Children[i] is Border border && border.Child is TextBlock borderTb)
                                        {
                                            // 处理Border包围的TextBlock
                                            label = borderTb;
                                        }

                                        if (label != null)
                                        {
                                            // labelText may be rewritten below for SAC labels, so
                                            // it is copied rather than read from label.Text later.
                                            var labelText = label.Text;
                                            string? controlValue = null;

                                            // 查找对应的控件值（下一个同级元素）
                                            if (i + 1 < railPanel.Children.Count)
                                            {
                                                // In the normal case the value is the next sibling;
                                                // the SAC case below reads two positions ahead.
                                                UIElement? nextControl = null;
                                                
                                                // ✅ 处理SAC特殊情况：SAC下拉框在SAC标签之前
                                                var sacConfig = FieldList?.FirstOrDefault(c => c.Id == 23);
                                                // The SAC path is taken only when the label starts
                                                // with SAC_PREFIX, the text from index 4 on parses
                                                // to a number from 1 to 16, and config 23's Value
                                                // equals the BSAC_MODE string.
                                                var sacMode = mResourceManager.GetString("BSAC_MODE");
                                                if (labelText.StartsWith(mResourceManager.GetString("SAC_PREFIX")) && 
                                                    int.TryParse(labelText.Substring(4), out var sacNum) && 
                                                    sacNum >= 1 && sacNum <= 16 &&
                                                    sacConfig.Value == sacMode)
                                                {
                                                    // 检查设备类型，移动板有下拉框显示模式
                                                    if (GeneralMethods.DeviceType == ConfigDeviceType.MOVE_CONTROL_BOARD)
                                                    {
                                                        // 移动板：SAC下拉框在SAC标签之前，需要向前查找
                                                        if (railPanel.Children[i - 1] is ComboBox sacComboBox && sacComboBox.SelectedItem != null)
                                                        {
                                                            // 将显示模式添加到SAC标签文本中
                                                            labelText = sacComboBox.SelectedItem.ToString() + indentation + labelText;
                                                        }
                                                    
                                                        // On the move control board the selected item of the
                                                        // ComboBox just before the label is prepended to the
                                                        // label text, separated by two tabs. Both device
                                                        // branches then read the value two positions after
                                                        // the label.
                                                        nextControl = railPanel.Children[i + 2];
                                                    }
                                                    else
                                                    {
                                                        // 其他设备：跳过[+]按钮，获取实际的SAC下拉框
                                                        nextControl = railPanel.Children[i + 2];
                                                    }
                                                }
                                                else
                                                {
                                                    // 普通情况：直接获取下一个元素
                                                    nextControl = railPanel.Children[i + 1];
                                                }

                                                // Case order matters: CheckBox derives from
                                                // ToggleButton and both derive from ContentControl,
                                                // so the more specific cases must come first to get
                                                // their own formatting.
                                                switch (nextControl)
                                                {
                                                    // 获取控件值
                                                    case TextBox textBox:
                                                        controlValue = textBox.Text; break;
                                                    case CheckBox checkBox:
                                                        // An indeterminate CheckBox, where IsChecked is
                                                        // null, exports as "False".
                                                        controlValue = checkBox.IsChecked == true ? "True" : "False"; break;
                                                    case ComboBox comboBox:
                                                        // Exports the displayed text rather than the
                                                        // SelectedItem object.
                                                        controlValue = comboBox.Text ?? ""; break;
                                                    // Labels containing the TAB_LCD or
                                                    // FIELD_VALUE_DIVERSITY resource text get the
                                                    // enable/disable words, and all other toggles get
                                                    // the on/off words.
                                                    case ToggleButton toggleButton:
                                                        // 根据前面的Label信息确定ToggleButton的含义
                                                        if (labelText.Contains(mResourceManager.GetString("TAB_LCD")) 
                                                            || labelText.Contains(mResourceManager.GetString("FIELD_VALUE_DIVERSITY")))
                                                        {
                                                            // LCD显示和JOYSTICK多样性使用Enable/Disable语义
                                                            controlValue = toggleButton.IsChecked == true ? mResourceManager.GetString("OPTION_ENABLE") : mResourceManager.GetString("OPTION_DISABLE");
                                                        }
                                                        else
                                                        {
                                                            // 其他ToggleButton保持ON/OFF语义  
                                                            controlValue = toggleButton.IsChecked == true ? mResourceManager.GetString("OPTION_ON") : mResourceManager.GetString("OPTION_OFF");
                                                        }
                                                        break;
                                                    // A Border counts as a value only when it directly
                                                    // wraps a TextBox; otherwise controlValue stays null
                                                    // and the label prints alone.
                                                    case Border border:
                                                    {
                                                        // 检查Border内部是否有TextBox
                                                        if (border.Child is TextBox borderTextBox)
                                                        {
                                                            controlValue = borderTextBox.Text;
                                                        }

                                                        break;
                                                    }
                                                    // Only a ContentControl whose Content is a TextBox
                                                    // yields a value.
                                                    case ContentControl contentControl:
                                                    {
                                                        // ComboBox或其他控件被包装在ContentControl中
                                                        if (contentControl.Content is TextBox containedTextBox)
                                                        {
                                                            controlValue = containedTextBox.Text;
                                                        }

                                                        break;
                                                    }
                                                }

                                                // 如果找到控件值，跳过该控件
                                                if (!string.IsNullOrEmpty(controlValue))
                                                {
                                                    // The value control is consumed only when it
                                                    // produced text. An empty value leaves i unchanged,
                                                    // so the control is revisited next iteration and,
                                                    // not being a label, prints nothing.
                                                    i++; // 跳过控件元素
                                                }
                                            }

                                            // 生成一行：Label [空格 Value] [空格 单位]
                                            if (!string.IsNullOrEmpty(labelText))
                                            {
                                                // Output lines have the form "\t\tLabel : Value
                                                // Unit", for example a "Speed" label, a TextBox
                                                // holding 10 and an "mm" TextBlock give "\t\tSpeed :
                                                // 10 mm".
                                                sb.Append(indentation);
                                                sb.Append(labelText);

                                                // The " : Value" part and the unit lookup happen
                                                // only when a non-empty value was found.
                                                if (!string.IsNullOrEmpty(controlValue))
                                                {
                                                    sb.Append(" : ");
                                                    sb.Append(controlValue);

                                                    // 查找单位标签（下下一个同级TextBlock元素）
                                                    if (i + 1 < railPanel.Children.Count &&
                                                        railPanel.Children[i + 1] is TextBlock unitLabel &&
                                                        unitLabel.Visibility == Visibility.Visible &&
                                                        !unitLabel.Text.Contains(":")) // 排除包含":"的控件值标签
                                                    {
                                                        // 检查是否有控件在单位标签之前（Joystick测试开关等）
                                                        var hasControlBeforeUnit = false;
                                                        // When an input control follows that TextBlock, the
                                                        // TextBlock is left alone so the next iteration
                                                        // treats it as the label of that control.
                                                        if (i + 2 < railPanel.Children.Count)
                                                        {
                                                            var controlAfterUnit = railPanel.Children[i + 2];
                                                            if (controlAfterUnit is TextBox || 
                                                                controlAfterUnit is ComboBox || 
                                                                controlAfterUnit is CheckBox || 
                                                                controlAfterUnit is ToggleButton ||
                                                                (controlAfterUnit is Border border && border.Child is TextBox) ||
                                                                (controlAfterUnit is ContentControl contentControl && contentControl.Content is TextBox))
                                                            {
                                                                // The same control kinds as the switch above are
                                                                // recognized, including a TextBox wrapped in a
                                                                // Border or a ContentControl.
                                                                hasControlBeforeUnit = true;
                                                            }
                                                        }
                                                        
                                                        // 只有在没有控件在单位之后才添加单位文本
                                                        if (!hasControlBeforeUnit)
                                                        {
                                                            sb.Append(" ");
                                                            sb.Append(unitLabel.Text.Trim());
                                                            // Together with the loop's own increment, this moves
                                                            // the walk past the unit so it is not printed again
                                                            // as a label.
                                                            i++; // 跳过单位标签
                                                        }
                                                    }
                                                }

                                                // A line is ended only when labelText is non-empty,
                                                // so an empty label writes nothing at all.
                                                sb.AppendLine();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (!string.IsNullOrEmpty(cfg.Name) && cfg.Id == JOYSTICK_ID && cfg.IsSelected)
                        {
                            // 处理joystick控制区域的情况 - 多个名字标签
                            var joystickConfig = FieldList?.FirstOrDefault(c => c.Id == JOYSTICK_ID);

                            // The Border name is built with the same pattern-and-MasterType
                            // expression used by the 590, 580 and 600 branches, with JOYSTICK_ID
                            // appended.
                            var joystickContainer = GeneralMethods.FindChild<Border>(railPanel, $"{mResourceManager.GetString("CTRL_BORDER")}_{pattern.Replace(joystickConfig?.MasterType ?? "", "")}_{JOYSTICK_ID}");
                            WrapPanel? joystickLabelPanel = null;

                            // 安全地获取Joystick标签Panel
                            if (joystickContainer?.Child is WrapPanel panel && panel.Visibility == Visibility.Visible)
                            {
                                // The panel is used only when it is the Border's direct child and
                                // is visible; otherwise only the value rows below are printed.
                                joystickLabelPanel = panel;
                            }

                            // 输出Joystick固定标签（此时joystickLabelPanel可能为null）
                            if (joystickLabelPanel is { Visibility: Visibility.Visible })
                            {
                                // The header row is one tab followed by a tab and the content of
                                // each Label child, and other child types are ignored.
                                sb.Append("\t");
                                foreach (var item in joystickLabelPanel.Children)
                                {
                                    if (item is Label nameLabel)
                                    {
                                        _ = sb.AppendFormat(@"{0}{1}", "\t", nameLabel.Content);
                                    }
                                }
                                // Ends the header row after all label cells.
                                sb.AppendLine();
                            }

                            // 直接处理SubConfig数据
                            if (joystickConfig?.SubConfig != null && joystickConfig.SubConfig.Count >= joystickConfig.DisplayLength)
                            {
                                // 每行输出2个Joystick的值
                                for (var row = 0; row < joystickConfig.DisplayLength / 2; row++)
                                {
                                    // Two sub-configs are printed per row, so DisplayLength 6
                                    // gives rows 1 to 3 using indices (0,1), (2,3) and (4,5). An
                                    // odd DisplayLength leaves its last entry out, and the Count
                                    // check keeps both indices in range.
                                    var firstIndex = row * 2;
                                    var secondIndex = row * 2 + 1;

                                    // Null sub-config values print as empty cells so the tab
                                    // columns stay aligned.
                                    var firstValue = joystickConfig.SubConfig[firstIndex].Value ?? "";
                                    var secondValue = joystickConfig.SubConfig[secondIndex].Value ?? "";
                                    // 手柄1\t|\t手柄2 值
                                    sb.AppendLine($"{indentation}{row + 1}\t{firstValue}\t{secondValue}");
                                }
                            }
                        }
                        else if (!string.IsNullOrEmpty(cfg.Name) && cfg.Id == 590 && cfg.IsSelected)
                        {
                            // 处理输入校准设定区域的情况
                            var inputCalibrationConfig = FieldList?.First(c => c.Id == 590);

                            // The visible-row check gates only the name/value lines; the
                            // device-specific table further down has its own checks.
                            var rowPanel = GetChildPanel(inputCalibrationConfig);
                            if (rowPanel is { Visibility: Visibility.Visible })
                            {
                                // 如果没有显示名称和值且是Joystick设备类型的话
                                string? currentModuleSubType = null; // 用于跟踪模块名称的变化
                                // On the joystick control board the first GroupConfig entry's
                                // sub-configs are printed one per line. Its SubType headers are
                                // tracked separately from currentSubType.
                                if (GeneralMethods.DeviceType == ConfigDeviceType.JOYSTICK_CONTROL_BOARD)
                                {
                                    // First throws on an empty GroupConfig, and the outer catch
                                    // then turns the whole export into an empty string.
                                    var config = inputCalibrationConfig.GroupConfig.First();
                                    var currentSubConfigs = config.Value;

                                    foreach (var currentSubConfig in currentSubConfigs)
                                    {
                                        // 如果SubType发生变化,生成新的SubType标题
                                        if (!string.IsNullOrEmpty(currentSubConfig.SubType) && currentSubConfig.SubType != currentModuleSubType)
                                        {
                                            sb.AppendLine("\t" + currentSubConfig.SubType);
                                            currentModuleSubType = currentSubConfig.SubType;
                                        }

                                        var currentSubConfigName = currentSubConfig.Name;
                                        var currentSubConfigValue = currentSubConfig.Value;
                                        // Each sub-config gives "\t\tName : Value".
                                        sb.AppendLine($"{indentation}{currentSubConfigName} : {currentSubConfigValue}");
                                    }
                                }
                                else
                                {
                                    // Other devices print the item's own SubType and Value, with a
                                    // space after the indentation.
                                    sb.AppendLine($"{indentation} {cfg.SubType}: {cfg.Value}");
                                }
                            }

                            if (GeneralMethods.DeviceType is ConfigDeviceType.JOYSTICK_CONTROL_BOARD 
                                or ConfigDeviceType.MAIN_CONTROL_BOARD)
                            {
                                // The table reads the MasterType's single panel rather than the
                                // child panel used above.
                                var rowSinglePanel = GetSinglePanel(inputCalibrationConfig!.MasterType);
                                List<string> customCfgName = [];
                                if (rowSinglePanel is { Visibility: Visibility.Visible })
                                {
                                    // The container name is "{CTRL_CHILD_BORDER}_" followed by the
                                    // pattern expression for this MasterType.
                                    var inputCalibrationContainer =
                                        mResourceManager.GetString("CTRL_CHILD_BORDER") + "_" +
                                        pattern.Replace(inputCalibrationConfig.MasterType, "");
                                    var targetBorder =
                                        GeneralMethods.FindChild<Border>(rowSinglePanel,
                                            inputCalibrationContainer);
                                    if (targetBorder is { Visibility: Visibility.Visible })
                                    {
                                        if (targetBorder.Child is WrapPanel inputCalibrationContainerPanel)
                                        {
                                            foreach (var item in inputCalibrationContainerPanel.Children)
                                            {
                                                if (item is TextBlock customCfg)
                                                {
                                                    // Each TextBlock in the container becomes one column
                                                    // header, in child order.
                                                    customCfgName.Add(customCfg.Text);
                                                }
                                            }

                                            // 自定义名称头部
                                            sb.AppendLine($"{indentation}{string.Join("\t", customCfgName)}");
                                        }
                                    }

                                    // The values are laid out in rows whose width equals the
                                    // number of header names.
                                    var inputCalibrationValues = GetVisibleControlValues(rowSinglePanel);
                                    // 处理INPUT_CALIBRATION控制器数据 - 按自定义名称数量分组对齐
                                    var itemsPerRow = Math.Max(1, customCfgName.Count);
                                    for (var i = 0; i < inputCalibrationValues.Count; i += itemsPerRow)
                                    {
                                        var rowValues = inputCalibrationValues.Skip(i).Take(itemsPerRow);
                                        sb.AppendLine($"{indentation}{string.Join("\t", rowValues)}");
                                    }

                                    // A blank line ends the table.
                                    sb.AppendLine(); // 添加空行分隔
                                }
                            }
                        }
                        else if (!string.IsNullOrEmpty(cfg.Name) && cfg.Id == 2528 && cfg.IsSelected)
                        {
                            // 处理Music Scale配置区域的情况
                            var sequenceModeSelectionConfig = FieldList?.FirstOrDefault(c => c.Id == 2528);
                            
                            var mediumLabelConfig = FieldList?.FirstOrDefault(c => c.Id == 13);
                            
                            // 输出Music Scale开关
                            if (sequenceModeSelectionConfig != null)
                            {
                                var configName = sequenceModeSelectionConfig.Name ?? "";
                                var configValue = sequenceModeSelectionConfig.Value ?? "";
                                // Prints "\t\tName : Value", with null Name or Value shown as
                                // empty.
                                sb.AppendLine($"{indentation}{configName} : {configValue}");
                            }
                            
                            // 输出Music Scale 1-8
                            if (mediumLabelConfig?.SubConfig != null)
                            {
                                // Each sub-config of ID 13 gets its own "Name : Value" line in
                                // list order.
                                foreach (var subConfig in mediumLabelConfig.SubConfig)
                                {
                                    var subConfigName = subConfig.Name ?? "";
                                    var subConfigValue = subConfig.Value ?? "";
                                    
                                    sb.AppendLine($"{indentation}{subConfigName} : {subConfigValue}");
                                }
                            }
                        }
                        // 处理INTERLOCK控制区域的情况 - 单值+双标签
                        else if (!string.IsNullOrEmpty(cfg.Name) && cfg.Id == 580 && cfg.IsSelected)
                        {
                            // First throws when ID 580 is absent from FieldList, and the outer
                            // catch then returns an empty export.
                            var interlockConfig = FieldList?.First(c => c.Id == 580);
                            var flag = 0;
                            var index = 0;
                            var count = 0;
                            var rowPanel = GetChildPanel(interlockConfig);
                            if (rowPanel is { Visibility: Visibility.Visible })
                            {
                                // Counted first so each CheckBox's bit position can be computed
                                // from its index.
                                count = rowPanel.Children.OfType<CheckBox>().Count();
                                foreach (var child in rowPanel.Children)
                                {
                                    if (child is CheckBox comboBox)
                                    {
                                        if (comboBox.IsChecked == true)
                                        {
                                            // The first CheckBox maps to the highest bit. With 4
                                            // check boxes where the first and last are checked,
                                            // the bits are 3 and 0, so flag is 9 and prints as
                                            // "0x09".
                                            var tmp = (count - 1) - index;
                                            flag |= 1 << tmp;
                                        }

                                        index++;
                                    }
                                }

                                // When nothing is checked the stored cfg.Value is printed instead
                                // of a hex mask.
                                if (flag == 0)
                                {
                                    sb.AppendLine($"{indentation} {cfg.SubType}: {cfg.Value}");
                                }
                                else
                                {
                                    // X2 pads the mask to at least two hex digits, and more than
                                    // eight check boxes can give more digits.
                                    var hex = $"0x{flag:X2}";
                                    sb.AppendLine($"{indentation} {cfg.SubType}: {hex}");
                                }
                            }
                            
                            // The same header-plus-grid table as in the 590 branch, produced for
                            // this set of device types.
                            if (GeneralMethods.DeviceType is ConfigDeviceType.RAIL_CONTROL_BOARD 
                                or ConfigDeviceType.POWER_CONTROL_BOARD or ConfigDeviceType.COOLING_CONTROL_BOARD
                                or ConfigDeviceType.HEATING_CONTROL_BOARD or ConfigDeviceType.SIMULATION_CONTROL_BOARD 
                                or ConfigDeviceType.HEATING_COOLING_CONTROL_BOARD)
                            {
                                var inputCalibrationPanel = GetSinglePanel(interlockConfig!.MasterType);
                                List<string> customCfgName = [];
                                if (inputCalibrationPanel is { Visibility: Visibility.Visible })
                                {
                                    var inputCalibrationContainer =
                                        mResourceManager.GetString("CTRL_CHILD_BORDER") + "_" +
                                        pattern.Replace(interlockConfig.MasterType, "");
                                    var targetBorder =
                                        GeneralMethods.FindChild<Border>(inputCalibrationPanel,
                                            inputCalibrationContainer);
                                    if (targetBorder is { Visibility: Visibility.Visible })
                                    {
                                        if (targetBorder.Child is WrapPanel inputCalibrationContainerPanel)
                                        {
                                            foreach (var item in inputCalibrationContainerPanel.Children)
                                            {
                                                if (item is TextBlock customCfg)
                                                {
                                                    customCfgName.Add(customCfg.Text);
                                                }
                                            }

                                            // 自定义名称头部
                                            sb.AppendLine($"{indentation}{string.Join("\t", customCfgName)}");
                                        }
                                    }
                                    
                                    // The rows are grouped by the number of header names, with at
                                    // least one value per row.
                                    var inputCalibrationValues = GetVisibleControlValues(inputCalibrationPanel);
                                    // 处理INPUT_CALIBRATION控制器数据 - 按自定义名称数量分组对齐
                                    var itemsPerRow = Math.Max(1, customCfgName.Count);
                                    for (var i = 0; i < inputCalibrationValues.Count; i += itemsPerRow)
                                    {
                                        var rowValues = inputCalibrationValues.Skip(i).Take(itemsPerRow);
                                        sb.AppendLine($"{indentation}{string.Join("\t", rowValues)}");
                                    }

                                    // A blank line ends the table.
                                    sb.AppendLine(); // 添加空行分隔
                                }
                            }
                        }
                        // 处理功能名称区域的情况 - 功能名称标签+输入框
                        else if (!string.IsNullOrEmpty(cfg.Name) && cfg.Id == 600 && cfg.IsSelected)
                        {
                            // First throws when ID 600 is missing, and the outer catch then
                            // returns an empty export.
                            var simulationNameConfig = FieldList?.First(c => c.Id == 600);
                            var rowPanel = GetChildPanel(simulationNameConfig);
                            if (rowPanel is { Visibility: Visibility.Visible })
                            {
                                // ✅ 总是导出功能名称，包括空值
                                sb.AppendLine($"{indentation} {cfg.SubType}: {cfg.Value}");
                            }
                            
                            // The table under this item is produced only on the main control
                            // board.
                            if (GeneralMethods.DeviceType is ConfigDeviceType.MAIN_CONTROL_BOARD)
                            {
                                var inputCalibrationPanel = GetSinglePanel(simulationNameConfig!.MasterType);
                                List<string> customCfgName = [];
                                if (inputCalibrationPanel is { Visibility: Visibility.Visible })
                                {
                                    var inputCalibrationContainer =
                                        mResourceManager.GetString("CTRL_CHILD_BORDER") + "_" +
                                        pattern.Replace(simulationNameConfig.MasterType, "");
                                    var targetBorder =
                                        GeneralMethods.FindChild<Border>(inputCalibrationPanel,
                                            inputCalibrationContainer);
                                    if (targetBorder is { Visibility: Visibility.Visible })
                                    {
                                        if (targetBorder.Child is WrapPanel inputCalibrationContainerPanel)
                                        {
                                            foreach (var item in inputCalibrationContainerPanel.Children)
                                            {
                                                if (item is TextBlock customCfg)
                                                {
                                                    customCfgName.Add(customCfg.Text);
                                                }
                                            }

                                            // 自定义名称头部
                                            sb.AppendLine($"{indentation}{string.Join("\t", customCfgName)}");
                                        }
                                    }
                                    // The same grouping rule as above applies: the row width is
                                    // the header count, with a minimum of 1.
                                    var inputCalibrationValues = GetVisibleControlValues(inputCalibrationPanel);
                                    // 处理INPUT_CALIBRATION控制器数据 - 按自定义名称数量分组对齐
                                    var itemsPerRow = Math.Max(1, customCfgName.Count);
                                    for (var i = 0; i < inputCalibrationValues.Count; i += itemsPerRow)
                                    {
                                        var rowValues = inputCalibrationValues.Skip(i).Take(itemsPerRow);
                                        sb.AppendLine($"{indentation}{string.Join("\t", rowValues)}");
                                    }

                                    // A blank line ends the table.
                                    sb.AppendLine(); // 添加空行分隔
                                }
                            }
                        }
                    }
                }

                // Lines end with Environment.NewLine because every line is written with
                // AppendLine.
                return sb.ToString();
            }
            catch (Exception ex)
            {
                // The error is logged with an empty message string before the empty result is
                // returned.
                mConfigurationPlugin.Result(EnumLogLevel.Error, string.Empty, ex, false);
                return string.Empty;
            }
        }
    }
}
