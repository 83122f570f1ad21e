/*
 * Handles the pairing of relay and switch checkboxes on the configuration view, and builds channel
 * range lists for a given country and edition. When a checkbox is toggled, SetSwitchOrRelay finds
 * the matching entry in FieldList and, for field 590, enables or clears the companion PTX
 * checkbox. It then adds sequence rows through AddSeqHeaderAndRow or removes them through
 * CleanSequenceToPanel and CleanSequenceHeader. IsSwitchExist scans the extended sequence stored
 * under key 592 for other entries whose P1 pair key points at the same switch, and the result is
 * used to dim checkboxes. All of these read shared state: FieldList, the ConfigGeneralMethods
 * sequence dictionaries and mResourceManager strings.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Device;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using Microsoft.Win32;
using System.Windows.Markup;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using GeneralMethods = Ralsanix.Common.GeneralMethods;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public partial class ConfigurationView : Ralsanix.Common.Infrastructure.BaseUserControl, Ralsanix.PluginLoader.ITabItemFeature, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Fills the channels list.
        /// </summary>
        private ObservableCollection<Ralsanix.Common.Infrastructure.ChannelCommonStruct> FillRangeList(string selCountry, string selEdition)
        {
            // The collection is returned empty when the country or the edition is not found.
            var dataList = new ObservableCollection<ChannelCommonStruct>();

            // Calling Any before First keeps First from throwing InvalidOperationException when no
            // key matches; the edition lookup below uses the same guard.
            if (ConfigGeneralMethods.FrequencyChannelSet.Any(c => c.Key.Value.Equals(selCountry)))
            {
                var cnCodeValue = ConfigGeneralMethods.FrequencyChannelSet.First(c => c.Key.Value.Equals(selCountry)).Value;
                if (cnCodeValue.Any(e => e.Key.Value.Equals(selEdition)))
                {
                    // Each key of the edition's inner dictionary becomes a new ChannelCommonStruct
                    // built from that key's Code and Value.
                    foreach (var ranges in cnCodeValue.First(e => e.Key.Value.Equals(selEdition)).Value.Select(ed => ed.Key).ToList())
                    {
                        if (dataList.Where(r => r.Value.Equals(ranges.Value)) != null)
                        {
                            dataList.Add(new ChannelCommonStruct { Code = ranges.Code, Value = ranges.Value });
                        }
                    }
                }
            }
            return dataList;
        }

        /// <summary>
        /// Handle Pair Setting Relay / Switch
        /// </summary>
        private void SetSwitchOrRelay(System.Windows.Controls.CheckBox ck, string configId, string nameField, string valueName, Dictionary<string, string> telValues, bool? msgReq, ref Ralsanix.Common.Infrastructure.ConfigFieldsItem cfg, ref uint clearID)
        {
            // First throws if no field's Id text equals configId; the ref parameter is
            // overwritten, so the caller gets back the matched field.
            cfg = FieldList.First(c => c.Id.ToString().Equals(configId));
            uint cfgId = cfg.Id;
            // This is true only for a CX700 device on field 590, when there is no device or
            // supportLatch_Led is set, and when extended sequence 592 exists; IsSwitchExist
            // depends on that 592 entry being present.
            bool isPtxSupport = GeneralMethods.DeviceType == ConfigDeviceType.DEVICE_CX700 &&
                                (mDevice == null || supportLatch_Led) &&
                                cfg.Id == 590 &&
                                ConfigGeneralMethods.ConfigParamExtSequence.Any(f => f.Key == 592);

            // Fields without child config make no changes here, although cfg has already been
            // reassigned.
            if (cfg.ChildConfig != null)
            {
                if (ck.IsChecked == true)
                {
                    // For field 590 whose group field 586 is not the PTX_TYPE_NONE text, the
                    // companion checkbox is found by putting PTX_ID in place of "590" in valueName
                    // and appending "_" plus nameField; for example "CB_590" with nameField "3"
                    // gives "CB_" + PTX_ID + "_3".
                    if (cfg.Id == 590)
                    {
                        if (FieldList.First(c => c.Id == 590).GroupConfig != null)
                        {
                            if (!FieldList.First(c => c.Id == 590).GroupConfig.ElementAt(0).Value.First(f => f.Id == 586).Value.Equals(mResourceManager.GetString("PTX_TYPE_NONE")))
                            {
                                ((System.Windows.Controls.CheckBox)GetSinglePanel(cfg.MasterType).FindName(valueName.Replace(590.ToString(), Ralsanix.Plugins.ConfigurationTabFeature.ConfigurationView.PTX_ID.ToString()) + "_" + nameField)).IsEnabled = true;
                            }
                        }
                    }
                    // The companion is enabled before the sequence header and row are added for
                    // this key.
                    AddSeqHeaderAndRow(cfg, cfgId, nameField, telValues);
                    if (isPtxSupport)
                    {
                        // Opacity 0.9 marks a switch that another entry already pairs with;
                        // otherwise it stays at 1.0.
                        ck.Opacity = this.IsSwitchExist(nameField, cfg) ? 0.9 : 1.0;
                    }
                }
                else
                {
                    // On uncheck, the same companion PTX checkbox is cleared and disabled, and its
                    // hex address is reset through SetHexAddress using the group's PTX_ID field.
                    if (cfg.Id == 590)
                    {
                        if (FieldList.First(c => c.Id == 590).GroupConfig != null)
                        {
                            if (!FieldList.First(c => c.Id == 590).GroupConfig.ElementAt(0).Value.First(f => f.Id == 586).Value.Equals(mResourceManager.GetString("PTX_TYPE_NONE")))
                            {
                                var cPTX = ((System.Windows.Controls.CheckBox)GetSinglePanel(cfg.MasterType).FindName(valueName.Replace(590.ToString(), Ralsanix.Plugins.ConfigurationTabFeature.ConfigurationView.PTX_ID.ToString()) + "_" + nameField));
                                cPTX.IsChecked = false;
                                cPTX.IsEnabled = false;
                                // uint.Parse throws FormatException if nameField is not numeric;
                                // the same holds at every later parse.
                                this.SetHexAddress(FieldList.First(c => c.Id == 590).GroupConfig.ElementAt(0).Value.First(f => f.Id == Ralsanix.Plugins.ConfigurationTabFeature.ConfigurationView.PTX_ID), cPTX, uint.Parse(nameField));
                            }
                        }
                    }
                    if (isPtxSupport)
                    {
                        ck.Opacity = this.IsSwitchExist(nameField, cfg) ? 0.9 : 1.0;
                    }

                    // Rows are removed only when the first child sequence entry holds this key;
                    // clearID receives what CleanSequenceToPanel returns, and the header is
                    // cleaned when that entry's count reads 1 afterwards.
                    if (ConfigGeneralMethods.ConfigParamChildSequence[cfg.Id].First().Value.Keys.Contains(uint.Parse(nameField)))
                    {
                        // A null msgReq logs the latched-relay error only when a row was removed,
                        // true logs it in every case, and false never logs.
                        if (msgReq == null)
                        {
                            mConfigurationPlugin.Result(EnumLogLevel.Error, string.Format(mResourceManager.GetString("MSG_UNCHECK_LATCHED_RELAY"), nameField), null, true);
                        }
                        clearID = CleanSequenceToPanel(cfg, uint.Parse(nameField), GeneralMethods.DeviceType);
                        if (ConfigGeneralMethods.ConfigParamChildSequence[cfg.Id].First().Value.Count == 1)
                            CleanSequenceHeader(cfg, false, GeneralMethods.DeviceType);
                    }
                    if (msgReq == true)
                    {
                        mConfigurationPlugin.Result(EnumLogLevel.Error, string.Format(mResourceManager.GetString("MSG_UNCHECK_LATCHED_RELAY"), nameField), null, true);
                    }
                }
            }
        }

        /// <summary>
        /// Check relay / switch have already been configured
        /// </summary>
        private bool IsSwitchExist(string nameField, ConfigFieldsItem cfg)
        {
            // First would throw without key 592; callers reach this only after isPtxSupport has
            // checked that the key exists.
            var ptxExt = ConfigGeneralMethods.ConfigParamExtSequence.First(f => f.Key == 592).Value;
            var ctrlSwitch = string.Empty;
            // The first group of sequence 592 provides the P1 entry's Name, which is used to build
            // the switch control name.
            if (ptxExt[592].Count > 0)
            {
                var ptxGroup = ptxExt[592].ElementAt(0);
                if (ptxGroup.Value.Any(p => p.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P1"))))
                {
                    ptxGroup = ptxExt[592].ElementAt(0);
                    ctrlSwitch = ptxGroup.Value.First(p => p.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P1"))).Name;
                    // Text from the first '(' onward is dropped, then every match of pattern is
                    // removed.
                    ctrlSwitch = ctrlSwitch.Contains('(') ? pattern.Replace(ctrlSwitch.Remove(ctrlSwitch.IndexOf('(')), "") : pattern.Replace(ctrlSwitch, "");
                    // The combo box name is the trimmed switch name, nameField, MasterType with
                    // pattern removed, and cfg.Id, joined by underscores.
                    System.Windows.Controls.ComboBox swType = FindName(ctrlSwitch + "_" + nameField + "_" + pattern.Replace(cfg.MasterType, "") + "_" + cfg.Id) as System.Windows.Controls.ComboBox;
                    if (swType != null)
                    {
                        // The checkbox name is the CTRL_CB_KEY text plus cfg.Id, "_" and the
                        // combo's selected item text.
                        System.Windows.Controls.CheckBox swChkBox = FindName(mResourceManager.GetString("CTRL_CB_KEY") + cfg.Id + "_" + swType.SelectedItem.ToString()) as System.Windows.Controls.CheckBox;
                        if (swChkBox != null)
                        {
                            // This counts entries across all 592 groups whose P1 value equals the
                            // selected switch; for example, two entries paired to switch "4" give
                            // a count of 2 and an opacity of 0.90.
                            int CheckRelayLatched = 0;
                            foreach (var configParam in ptxExt.Values)
                            {
                                foreach (var deviceConfig in configParam)
                                {
                                    if (deviceConfig.Value.Any(c => c.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P1"))) && deviceConfig.Value.First(c => c.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P1"))).Value.Equals(swType.SelectedItem.ToString()))
                                    {
                                        CheckRelayLatched += 1;
                                    }
                                }
                            }
                            swChkBox.Opacity = CheckRelayLatched > 1 ? 0.90 : 1.0;
                        }
                    }
                }
            }
            // Returns true when an entry keyed other than nameField has a P1 value equal to
            // nameField; for example, entry 5 with P1 "3" and nameField "3" gives true.
            foreach (var configParam in ptxExt.Values)
            {
                foreach (var deviceConfig in configParam)
                {
                    if (deviceConfig.Key != uint.Parse(nameField) && deviceConfig.Value.Any(c => c.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P1"))) && deviceConfig.Value.First(c => c.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P1"))).Value.Equals(nameField))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Add sequence header and row
        /// </summary>
        /// <param name="cfg">
        /// Group configuration item
        /// </param>
        /// <param name="nameField">
        /// key configuration item
        /// </param>
        /// <param name="telValues">
        /// Killswitch and telecontrol values
        /// </param>
        private void AddSeqHeaderAndRow(ConfigFieldsItem cfg, uint cfgId, string nameField, Dictionary<string, string> telValues)
        {
            // Field 590 gets a header on every call, while other fields get one only when their
            // first child entry holds exactly one item.
            if (cfg.Id == 590 || ConfigGeneralMethods.ConfigParamChildSequence[cfg.Id].First().Value.Count == 1)
            {
                AddSequenceHeader(cfg, System.Windows.Visibility.Visible);
            }
            var configParentItem = ConfigGeneralMethods.ConfigParamChildSequence.First(c => c.Key == cfgId).Value;
            // For field 543, an even count in the first parent entry adds data at index 0 through
            // AddSequenceData and skips the full row.
            if (cfg.Id == 543)
            {
                if (configParentItem.ElementAt(0).Value.Count % 2 == 0)
                {
                    AddSequenceData(cfg, uint.Parse(nameField), 0);
                    return;
                }
            }
            // The fourth argument is false only for field 590.
            AddSequenceToPanel(cfg, cfg.Id, uint.Parse(nameField), cfg.Id != 590, telValues, System.Windows.Visibility.Visible);
        }
    }
}
