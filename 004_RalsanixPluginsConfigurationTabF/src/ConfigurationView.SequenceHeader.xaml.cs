/*
 * Builds, or re-shows, the caption strip drawn above a parameter's child sequence in the
 * configuration view. AddSequenceHeader looks the parameter up in
 * ConfigGeneralMethods.ConfigParamChildSequence and finds the panel for its master type. There it
 * either only updates the visibility of a header border built earlier, or builds a new border with
 * an inner wrap panel and leading captions. It then gathers the key-0 field lists of the child
 * sequences and passes them to DrawSequenceHeader, which adds one caption per field and pads the
 * last one against ROW_WIDTH. Each element is name-registered so later lookups by name can reach
 * it.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature
    {
        /// <summary>
        /// Does nothing unless cfg.Id has an entry in the child sequence map. The visibility
        /// argument is applied to the header border both when it is reused and when it is newly
        /// built, with one exception for Id 590 on reuse.
        /// </summary>
        private void AddSequenceHeader(ConfigFieldsItem cfg, Visibility visibility = Visibility.Visible)
        {
            if (ConfigGeneralMethods.ConfigParamChildSequence.Any(c => c.Key == cfg.Id))
            {
                WrapPanel headerPanel;
                headerPanel = GetSinglePanel(cfg.MasterType);

                // The border name depends only on the master type (with pattern matches removed).
                // A second call for the same master type therefore finds the border built before
                // instead of building another.
                string borderName = mResourceManager.GetString("CTRL_CHILD_BORDER") + "_" + pattern.Replace(cfg.MasterType, "");
                Border headerBorder = GeneralMethods.FindChild<Border>(headerPanel, borderName);

                if (headerBorder != null && headerBorder.Child != null)
                {
                    // On reuse, a Collapsed request is ignored for Id 590 when its own child map
                    // holds an entry keyed 590 with more than one item. Any other request is
                    // applied as given. Returning here keeps the captions from being added twice.
                    headerBorder.Visibility = visibility == Visibility.Collapsed && cfg.Id == 590 && ConfigGeneralMethods.ConfigParamChildSequence.ContainsKey(cfg.Id) && ConfigGeneralMethods.ConfigParamChildSequence[cfg.Id].ContainsKey(cfg.Id) && ConfigGeneralMethods.ConfigParamChildSequence[cfg.Id].First(k => k.Key == cfg.Id).Value.Count > 1 ? Visibility.Visible : visibility;
                    return;
                }

                headerBorder = new Border
                {
                    Background = Brushes.SkyBlue,
                    BorderBrush = Brushes.AliceBlue,
                    BorderThickness = new Thickness(1),
                    Name = borderName
                };

                headerPanel.Children.Add(headerBorder);
                // Registering the name in the panel's namescope lets later name lookups reach the
                // border; WPF rejects a second registration of the same name in one namescope.
                headerPanel.RegisterName(headerBorder.Name, headerBorder);

                string panelName = string.Format(mResourceManager.GetString("WRAP_INITIAL"), borderName);
                WrapPanel innerPanel = AddWrapPanel(panelName);

                if (innerPanel != null)
                {
                    headerBorder.Child = innerPanel;
                    headerBorder.RegisterName(innerPanel.Name, innerPanel);
                }

                // Only Industrial devices with Id 600 get the taller border and the extra bold
                // delatch caption.
                if (GeneralMethods.DeviceType == ConfigDeviceType.Industrial && cfg.Id == 600)
                {
                    headerBorder.Height = 50;

                    TextBlock delatch = new TextBlock
                    {
                        Name = pattern.Replace(mResourceManager.GetString("LBL_DELATCH"), "") + "_" + pattern.Replace(cfg.MasterType, ""),
                        Text = mResourceManager.GetString("LBL_DELATCH"),
                        Height = 18,
                        FontSize = 13,
                        FontWeight = FontWeights.Bold,
                        Margin = new Thickness(480, 0, 250, 0),
                        Width = 160
                    };

                    if (innerPanel != null)
                    {
                        innerPanel.Children.Add(delatch);
                        innerPanel.RegisterName(delatch.Name, delatch);
                    }
                }

                // With a CANopen or J1939 MCU sub-device on a UsmPilot the first caption reads
                // relay id, or digital relay for Id 580; otherwise it reads switch id.
                TextBlock configTemplateStart = new TextBlock
                {
                    Name = (GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.UsmPilot) || GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.UsmPilot) ? (cfg.Id != 580) ? pattern.Replace(mResourceManager.GetString("LBL_RELAY_ID"), "") : pattern.Replace(mResourceManager.GetString("LBL_DIG_RELAY"), "") : pattern.Replace(mResourceManager.GetString("LBL_SWITCH_ID"), "")) + "_" + pattern.Replace(cfg.MasterType, ""),
                    Text = GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.UsmPilot) || GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.UsmPilot) ? (cfg.Id != 580) ? mResourceManager.GetString("LBL_RELAY_ID") : mResourceManager.GetString("LBL_DIG_RELAY") : mResourceManager.GetString("LBL_SWITCH_ID"),
                    Height = 22,
                    FontSize = 13,
                    Margin = new Thickness(30, 5, 0, 5),
                    Width = 120
                };

                if (innerPanel != null)
                {
                    innerPanel.Children.Add(configTemplateStart);
                    innerPanel.RegisterName(configTemplateStart.Name, configTemplateStart);
                }

                // A Rugged device counts as tethered when mDevice is null or supportLatch_Led is
                // set. This decides whether Id 590 captions get right padding and whether the 592
                // captions are appended.
                bool isTetheredProduct = GeneralMethods.DeviceType == ConfigDeviceType.Rugged && (mDevice == null || supportLatch_Led);
                // Maps each child key to a dictionary whose key-0 entry holds the fields to
                // caption; First cannot fail here because the outer check already found cfg.Id.
                var tetheredConfig = ConfigGeneralMethods.ConfigParamChildSequence.First(c => c.Key == cfg.Id).Value;

                // For Id 580 with exactly three children, the key-0 fields of every child are
                // joined, in child order, into one caption row.
                if (cfg.Id == 580 && tetheredConfig.Count == 3)
                {
                    List<ConfigFieldsItem> configList = new List<ConfigFieldsItem>();
                    foreach (var child in tetheredConfig)
                    {
                        if (child.Value.Any(c => c.Key == 0))
                            configList.AddRange(child.Value.First(c => c.Key == 0).Value);
                    }

                    DrawSequenceHeader(configList, cfg, innerPanel, cfg.Id == 590 && isTetheredProduct ? false : true);
                }
                else if (tetheredConfig.Any(c => c.Value.Any(f => f.Key == 0)))
                {
                    List<ConfigFieldsItem> configList = new List<ConfigFieldsItem>();
                    // Otherwise only the first child that has a key-0 list is used. UsmPilot
                    // CANopen or J1939 setups also append the key-0 lists of children 610 and 602,
                    // in the order the children appear.
                    var children = tetheredConfig.First(c => c.Value.Any(v => v.Key == 0));
                    configList.AddRange(children.Value.First(v => v.Key == 0).Value);
                    if (GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.UsmPilot) || GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.UsmPilot))
                    {
                        foreach (var child in tetheredConfig)
                        {
                            if (child.Key == 610 && child.Value.Any(c => c.Key == 0))
                                configList.AddRange(child.Value.First(c => c.Key == 0).Value);

                            if (child.Key == 602 && child.Value.Any(c => c.Key == 0))
                                configList.AddRange(child.Value.First(c => c.Key == 0).Value);
                        }
                    }
                    // rMarginReq is false only for Id 590 on a tethered product, so that row's
                    // last caption gets no right padding before the 592 captions added below.
                    DrawSequenceHeader(configList, cfg, innerPanel, cfg.Id == 590 && isTetheredProduct ? false : true);
                }

                if (isTetheredProduct && cfg.Id == 590)
                {
                    // A tethered Id 590 also captions the first key-0 list found under
                    // ConfigParamExtSequence key 592, in the same inner panel after the child
                    // captions.
                    if (ConfigGeneralMethods.ConfigParamExtSequence.Any(c => c.Key == 592))
                    {
                        var sContainer = ConfigGeneralMethods.ConfigParamExtSequence.First(c => c.Key == 592).Value;
                        if (sContainer.Any(c => c.Value.Any(f => f.Key == 0)))
                        {
                            var sContainerChild = sContainer.First(c => c.Value.Any(f => f.Key == 0));
                            DrawSequenceHeader(sContainerChild.Value.First(v => v.Key == 0).Value, cfg, innerPanel, false);
                        }
                    }
                }

                // Reached only when the border was newly built in this call.
                headerBorder.Visibility = visibility;
            }
        }
        /// <summary>
        /// Adds one caption per field in list order. count counts down the fields still to draw, so
        /// the padding branch fires only for the last field.
        /// </summary>
        private void DrawSequenceHeader(List<ConfigFieldsItem> configList, ConfigFieldsItem cfg, WrapPanel headerPanel, bool rMarginReq)
        {
            int counter = 0, extMargin = 0;
            int count = configList.Count;

            foreach (ConfigFieldsItem ext in configList)
            {
                // The name keeps the part of ext.Name before any '(' (pattern matches removed)
                // plus the master type, so two fields whose names agree up to '(' produce the same
                // name.
                TextBlock extBlock = new TextBlock
                {
                    Name = (ext.Name.Contains('(') ? pattern.Replace(ext.Name.Remove(ext.Name.IndexOf('(')), "") : pattern.Replace(ext.Name, "")) + "_" + pattern.Replace(cfg.MasterType, ""),
                    Text = ext.Name,
                    Height = 22,
                    FontSize = 13,
                    TextAlignment = TextAlignment.Center
                };
                // Reset on each pass so that every caption except the last keeps zero right
                // margin.
                counter = 0;
                if (count == 1 & rMarginReq)
                {
                    // Right padding is ROW_WIDTH less CONFIG_SET_MAX per slider or numeric field,
                    // 142 per checked list box under Id 580, ROW_CHK_WIDTH per checkbox, and
                    // extMargin. For example, two numeric fields and one checkbox under Id 600
                    // give ROW_WIDTH - 2*CONFIG_SET_MAX - ROW_CHK_WIDTH.
                    counter = ROW_WIDTH - CONFIG_SET_MAX * configList.Count(c => (c.ControlType == ConfigControlType.Slider || c.ControlType == ConfigControlType.Numeric))
                                              - (cfg.Id == 580 ? 142 * configList.Count(c => c.ControlType == ConfigControlType.CheckedListBox)
                                              : 0) - ROW_CHK_WIDTH * configList.Count(c => c.ControlType == ConfigControlType.CheckBox) - extMargin;
                }
                extBlock.Margin = new Thickness(10, 5, counter, 5);
                if (ext.ControlType == ConfigControlType.CheckBox)
                {
                    extBlock.Width = ROW_CHK_WIDTH;
                    // Checkbox captions drop the left margin and show only when mDevice is null,
                    // the device is FlexPilot, or supportHoist_A_B_X is set.
                    extBlock.Margin = new Thickness(0, 5, counter, 5);
                    extBlock.Visibility = mDevice == null || GeneralMethods.DeviceType == ConfigDeviceType.FlexPilot || supportHoist_A_B_X ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (ext.Name.Equals(mResourceManager.GetString("TEXT_LABEL")))
                {
                    // Set after this caption's margin is computed, so a text label reduces only
                    // the padding of a later last caption, by 70.
                    extMargin = 70;
                    extBlock.Width = 180;
                }
                else if (ext.ControlType == ConfigControlType.CheckedListBox || ext.Id == 592)
                {
                    extBlock.Width = 132;
                }
                else
                    extBlock.Width = 110;

                // With a null panel the caption is built but never added or registered.
                if (headerPanel != null)
                {
                    headerPanel.Children.Add(extBlock);
                    headerPanel.RegisterName(extBlock.Name, extBlock);
                }
                count--;
            }
        }
    }
}
