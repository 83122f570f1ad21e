/*
 * Removes the header built for a parent/child sequence field from its device panel.
 * CleanSequenceHeader finds the header Border by a name made from a resource prefix and the master
 * type. For the global-flags field it only toggles the header's visibility. Otherwise it clears
 * the text blocks in the header's wrap panel, calls CleanChildHeaderControls for the relevant
 * child groups, and then detaches and unregisters the header. Every name is built by stripping
 * whatever `pattern` matches, so it must equal the name registered on the control or FindName
 * finds nothing.
 */
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using ObjectsComparer;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
	/// <summary>
	/// Interaction logic for ConfigurationView.xaml
	/// </summary>
	public partial class ConfigurationView : BaseUserControl, ITabItemFeature
	{
        #region Private Methods

        /// <summary>
        /// Clean Parent/Child Sequence Header elements
        /// </summary>
        /// <param name="cfg"></param>
        private void CleanSequenceHeader(ConfigFieldsItem cfg, bool clearAll, ConfigDeviceType prevType)
        {
            WrapPanel panel = GetSinglePanel(cfg.MasterType);
            // The header name is the CTRL_CHILD_BORDER resource text, an underscore, and the
            // master type with `pattern` matches removed.
            string parentHeader = mResourceManager.GetString("CTRL_CHILD_BORDER") + "_" + pattern.Replace(cfg.MasterType, "");
            if (panel.FindName(parentHeader) is Border header)
            {
                string parentPanel = string.Format(mResourceManager.GetString("WRAP_INITIAL"), parentHeader);
                // For GLOBAL_FLAGS without clearAll the header is kept. It is visible only when a
                // MODE_CONFIGURATION field exists and its value is non-empty and equals the
                // legacy-mode option text. Otherwise it is collapsed.
                if (cfg.Id == (int)ConfigConstants.GLOBAL_FLAGS && !clearAll)
                    header.Visibility = (FieldList.Any(f => f.Id == (int)ConfigConstants.MODE_CONFIGURATION) && !string.IsNullOrEmpty(FieldList.First(f => f.Id == (int)ConfigConstants.MODE_CONFIGURATION).Value) && FieldList.First(f => f.Id == (int)ConfigConstants.MODE_CONFIGURATION).Value.Equals(mResourceManager.GetString("OPTION_LEGACY_MODE"))) ? Visibility.Visible : Visibility.Collapsed;
                else if (header.FindName(parentPanel) is WrapPanel parent)
                {
                    // The delatch label exists only for a standalone relay's CONTROL_OUTPUT field,
                    // so it is cleared only in that case.
                    if (prevType == ConfigDeviceType.STANDALONE_RELAY && cfg.Id == (int)ConfigConstants.CONTROL_OUTPUT)
                        ClearTextBlockControl(parent, pattern.Replace(mResourceManager.GetString("LBL_DELATCH"), "") + "_" + pattern.Replace(cfg.MasterType, ""));
                    // For MCU CANopen or J1939 sub-devices, CAN_DEVICE_SWITCH clears the
                    // digital-relay label and other fields clear the relay-ID label. Every other
                    // device type clears the switch-ID label.
                    ClearTextBlockControl(parent, ((GeneralMethods.IsSubDeviceIncludeMcuCanopen(prevType) || GeneralMethods.IsSubDeviceIncludeMcuJ1939(prevType)) ? cfg.Id != (int)ConfigConstants.CAN_DEVICE_SWITCH ? pattern.Replace(mResourceManager.GetString("LBL_RELAY_ID"), "") : pattern.Replace(mResourceManager.GetString("LBL_DIG_RELAY"), "") : pattern.Replace(mResourceManager.GetString("LBL_SWITCH_ID"), "")) + "_" + pattern.Replace(cfg.MasterType, ""));
                    // First throws if cfg.Id has no entry in ConfigParamChildSequence, so every
                    // field reaching this point must have one.
                    var chConfig = ConfigGeneralMethods.ConfigParamChildSequence.First(c => c.Key == cfg.Id).Value;
                    if (cfg.Id == (int)ConfigConstants.CAN_DEVICE_SWITCH)
                    {
                        foreach (var config in chConfig)
                        {
                            // A CAN device switch has labels from every child group, so each group
                            // is cleaned.
                            CleanChildHeaderControls(cfg, config, parent, prevType);
                        }
                    }
                    else if (chConfig.Any(c => c.Value.Any(f => f.Key == 0)))
                    {
                        // For other fields only the first group holding a zero-keyed record is
                        // cleaned. MCU device types also clean the CAN-device-count and
                        // program-device-count groups.
                        CleanChildHeaderControls(cfg, chConfig.First(c => c.Value.Any(f => f.Key == 0)), parent, prevType);
                        if (GeneralMethods.IsSubDeviceIncludeMcuCanopen(prevType) || GeneralMethods.IsSubDeviceIncludeMcuJ1939(prevType))
                            if (chConfig.Keys.Contains((uint)ConfigConstants.INPUT_CAN_DEVICE_COUNT) && chConfig.Any(c => c.Key == (int)ConfigConstants.INPUT_CAN_DEVICE_COUNT && c.Value.Any(f => f.Key == 0)))
                                CleanChildHeaderControls(cfg, chConfig.First(c => c.Key == (int)ConfigConstants.INPUT_CAN_DEVICE_COUNT && c.Value.Any(f => f.Key == 0)), parent, prevType);
                        if (GeneralMethods.IsSubDeviceIncludeMcuCanopen(prevType) || GeneralMethods.IsSubDeviceIncludeMcuJ1939(prevType))
                            if (chConfig.Keys.Contains((uint)ConfigConstants.INPUT_PRGM_DEVICE_COUNT) && chConfig.Any(c => c.Key == (int)ConfigConstants.INPUT_PRGM_DEVICE_COUNT && c.Value.Any(f => f.Key == 0)))
                                CleanChildHeaderControls(cfg, chConfig.First(c => c.Key == (int)ConfigConstants.INPUT_PRGM_DEVICE_COUNT && c.Value.Any(f => f.Key == 0)), parent, prevType);
                    }
                    // The child panel is detached first so that it no longer belongs to the header
                    // once the header leaves the panel.
                    header.Child = null;
                    // Both names are unregistered so that a later rebuild can register the same
                    // names again without a duplicate-name error.
                    header.UnregisterName(parent.Name);
                    panel.Children.Remove(header);
                    panel.UnregisterName(header.Name);
                }
            }
        }

        /// <summary>
        /// Clean Parent/Child Sequence Child Header elements
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="chConfig"></param>
        /// <param name="hPanel"></param>
        private void CleanChildHeaderControls(ConfigFieldsItem cfg, KeyValuePair<uint, Dictionary<uint, List<ConfigFieldsItem>>> chConfig, WrapPanel hPanel, ConfigDeviceType prevType)
        {
            // Only the zero-keyed record carries the header labels. If there is none, nothing is
            // cleared.
            if (chConfig.Value.Any(c => c.Key == 0))
            {
                var firstRec = chConfig.Value.First(c => c.Key == 0);
                foreach (var label in firstRec.Value.Select(m => m.Name).ToList())
                {
                    // Text from the first '(' onward is dropped before the `pattern` matches are
                    // stripped, so "Delay (ms)" is reduced to "Delay ".
                    ClearTextBlockControl(hPanel, ((label.Contains('(')) ? pattern.Replace(label.Remove(label.IndexOf('(')), "") : pattern.Replace(label, "")) + "_" + pattern.Replace(cfg.MasterType, ""));
                }

                // Extended bank labels are cleared only for a CAN extender when there is no device
                // or supportLatch_Led is set.
                if (prevType == ConfigDeviceType.CAN_EXTENDER && (mDevice == null || supportLatch_Led))
                {
                    if (cfg.Id == (int)ConfigConstants.GLOBAL_FLAGS)
                        if (ConfigGeneralMethods.ConfigParamExtSequence.Any(c => c.Key == (int)ConfigConstants.CAN_DEVICE_BANK))
                            if (ConfigGeneralMethods.ConfigParamExtSequence.First(c => c.Key == (int)ConfigConstants.CAN_DEVICE_BANK).Value.Any(c => c.Value.Any(f => f.Key == 0)))
                            {
                                // firstRec is reused to hold the zero-keyed record of the first
                                // CAN_DEVICE_BANK group that has one.
                                firstRec = ConfigGeneralMethods.ConfigParamExtSequence.First(c => c.Key == (int)ConfigConstants.CAN_DEVICE_BANK).Value.First(c => c.Value.Any(f => f.Key == 0)).Value.First(v => v.Key == 0);
                                foreach (var label in firstRec.Value.Select(m => m.Name).ToList())
                                {
                                    ClearTextBlockControl(hPanel, ((label.Contains('(')) ? pattern.Replace(label.Remove(label.IndexOf('(')), "") : pattern.Replace(label, "")) + "_" + pattern.Replace(cfg.MasterType, ""));
                                }
                            }
                }
            }
        }

        #endregion
    }
}
