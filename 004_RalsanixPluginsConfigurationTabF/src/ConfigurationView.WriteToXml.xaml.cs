/*
 * Serializes one configuration set, given as a list of field items, into XML through an
 * XmlTextWriter supplied by the caller. A filter first decides which items are written: unselected
 * items are mostly skipped, with a few cross-item exceptions. Each written item becomes one
 * element holding its metadata, optional group, child, extension and multi-field
 * sub-configurations, its options and its value. Display text held by some fields is converted to
 * numeric codes from lists on the view. Every element and attribute name is looked up in
 * mResourceManager, so the XML vocabulary depends on those resource strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;

using Ralsanix.Device;

using Ralsanix.PluginLoader;


using ObjectsComparer;

using Application = System.Windows.Application;
using Code = System.Collections.Generic.KeyValuePair<uint, string>;
using Source = System.Collections.Generic.Dictionary<uint, System.Collections.Generic.List<Ralsanix.Common.Infrastructure.ConfigFieldsItem>>;
using ConfigData = System.Collections.Generic.List<Ralsanix.Common.Infrastructure.ConfigFieldsItem>;
using ConfigGroup = System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Ralsanix.Common.Infrastructure.ConfigFieldsItem>>;
using Destination = System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Ralsanix.Common.Infrastructure.ConfigFieldsItem>>>;
using System.Linq.Expressions;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    ///     Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : ITabItemFeature
    {
        /// <summary>
        /// Writes one element per kept item into whatever element the writer currently has open; it
        /// opens and closes nothing around them. Items are mutated along the way: empty
        /// address-mode values get defaults, and empty non-iterative values become a zero hex
        /// string. Several First calls throw InvalidOperationException when a stored description or
        /// channel value has no match in its list. That aborts the write and can leave the writer
        /// with elements still open.
        /// </summary>
        private void WriteToXML(string selConfig, List<ConfigFieldsItem> configs, XmlTextWriter xml)
        {
            // Logs a warning, not an error, when the unknown-parameter table has an entry for this
            // set and its second element is non-empty. That text is formatted into the resource
            // message. Writing continues either way.
            if (ConfigGeneralMethods.UnknownConfigParamSet.Count > 0 &&
                ConfigGeneralMethods.UnknownConfigParamSet.ContainsKey(selConfig) &&
                !string.IsNullOrEmpty(ConfigGeneralMethods.UnknownConfigParamSet[selConfig][1]))
            {
                mConfigurationPlugin.Result(EnumLogLevel.LogLevelWarning,
                    string.Format(mResourceManager.GetString("ERRMSG_UNKNOWN_CONFIG_DATA"),
                        ConfigGeneralMethods.UnknownConfigParamSet[selConfig][1]), null, true);
            }
            // Items are written in list order, so the XML order follows the order of configs.
            foreach (var item in configs)
            {
                // Unselected items are skipped unless an exception below applies.
                if(!item.IsSelected)
                {

                    // Exception one: the speed-feedback item is written while unselected if the
                    // sequence-interlock item is selected. For any other unselected item, the
                    // inner checks decide.
                    if(item.Id!=SPEED_FEEDBACK_ID || !configs.Find(f => f.Id == SEQ_INTERLOCK_ID).IsSelected)
                    {
                        // Unselected items that are not address-mode parameters are skipped. The
                        // MCU group and MAC mode group ids are also skipped, even though they may
                        // be in the address-mode list.
                        if(item.Id ==MCU_GROUP_ID || item.Id==MAC_MODE_GROUP_ID || !ConfigGeneralMethods.AddressModeParams.Exists(a=>a.Id == item.Id))
                        {
                            continue;
                        }
                        // Exception two: any other unselected address-mode parameter is written
                        // only if at least one address-mode parameter in configs is selected. This
                        // keeps the address-mode block complete once any part of it is chosen.
                        if(!configs.Any(f=>f.IsSelected && ConfigGeneralMethods.AddressModeParams.Exists(a=>a.Id==f.Id)))
                        {
                            continue;
                        }
                    }

                   
                }

                // The FCFS release switch is dropped when it is collapsed and unselected. When
                // collapsed but selected, it passes this check and is written.
                if(item.Id==FCFS_RELEASE_SWITCH_ID && item.Visible==EnumControlVisibilityStatus.Collapsed && !item.IsSelected)
                {
                    continue;
                }

                // When the FCFS release switch is visible but has no value, it is dropped whatever
                // its selection state.
                if (item.Id==FCFS_RELEASE_SWITCH_ID && item.Visible != EnumControlVisibilityStatus.Collapsed && string.IsNullOrEmpty(item.Value))
                {
                    continue;
                }

                // Empty address-mode values get a default chosen by sub-list: BSAC "0000", TMAC
                // DEFAULT_MAC, SAC switch "0". The default is stored into item.Value itself, so it
                // stays after the write. An address-mode id in none of the three lists keeps its
                // empty value.
                if(ConfigGeneralMethods.AddressModeParams.Exists(a=>a.Id==item.Id) && string.IsNullOrEmpty(item.Value))
                {
                    if(ConfigGeneralMethods.BsacParams.Exists(a=>a.Id==item.Id))
                    {
                        item.Value = "0000";
                    }
                    else if (ConfigGeneralMethods.TmacParams.Exists(a=>a.Id==item.Id))
                    {
                        item.Value = DEFAULT_MAC;
                    }else if(ConfigGeneralMethods.SacSwitchParams.Exists(a=>a.Id==item.Id))
                    {
                        item.Value = "0";
                    }
                }

                // Opens the per-item element; the matching close is the last statement of the loop
                // body.
                xml.WriteStartElement(mResourceManager.GetString("START_EACH_NODE"));
                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_ID"), item.Id.ToString());
                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_ITERATION"), item.Iteration.ToString());
                // Enum.GetName returns null for a DeviceType value that is not a defined
                // ConfigDeviceType member.
                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_DEVICE_TYPE"), Enum.GetName(typeof(ConfigDeviceType), item.DeviceType));
                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MASTER_TYPE"), item.MasterType);
                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_SUB_TYPE"), item.SubType);
                // The data type and control type are written as resource strings looked up by enum
                // name, not as the raw enum text.
                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_DATA_TYPE"), mResourceManager.GetString(item.DataType.ToString()));
                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_CONTROL_TYPE"), mResourceManager.GetString(item.ControlType.ToString()));
                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_DISPLAY_LENGTH"), item.DisplayLength.ToString());

                // When no device is attached, the OCU condition holds by default. It also holds
                // when the global device type is OCU or when supportHoist_A_B_X is set.
                bool validateOCU = mDevice == null || Ralsanix.Common.GeneralMethods.DeviceType == ConfigDeviceType.OCU || supportHoist_A_B_X;

                // The group-config element is written in two cases: for item 590 when a sub-device
                // includes OCU and validateOCU holds, or for any item with a non-empty
                // GroupConfig. In the first case GroupConfig may be null, so an empty element is
                // written.
                if ((Ralsanix.Common.GeneralMethods.IsSubDeviceIncludeOCU() && item.Id == 590 && validateOCU) ||
                    (item.GroupConfig != null && item.GroupConfig.Count > 0))
                {
                    xml.WriteStartElement(mResourceManager.GetString("SUBNODE_GROUPCONFIG"));

                    // This guard is needed because the item-590 path above can reach here with a
                    // null GroupConfig.
                    if (item.GroupConfig != null)
                    foreach (KeyValuePair<uint, ConfigData> configData in item.GroupConfig)
                    {
                        // Each GroupConfig entry becomes a sub-config element carrying its uint
                        // key as the ID attribute. Its field list is written as nested per-item
                        // elements.
                        xml.WriteStartElement(mResourceManager.GetString("SUBNODE_SUBCONFIG"));
                        xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_ID"), configData.Key.ToString());

                        {
                            foreach (ConfigFieldsItem dataField in configData.Value)
                            {
                                xml.WriteStartElement(mResourceManager.GetString("START_EACH_NODE"));
                                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_ID"), dataField.Id.ToString());
                                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_ITERATION"), dataField.Iteration.ToString());
                                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_DEVICE_TYPE"), Enum.GetName(typeof(ConfigDeviceType), dataField.DeviceType));
                                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MASTER_TYPE"), dataField.MasterType);
                                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_SUB_TYPE"), dataField.SubType);
                                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_DATA_TYPE"), mResourceManager.GetString(dataField.DataType.ToString()));
                                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_CONTROL_TYPE"), mResourceManager.GetString(dataField.ControlType.ToString()));
                                // The check state and max selection are written only for checkbox
                                // controls of array data type. The top-level item applies the same
                                // rule further down.
                                if (dataField.ControlType == ConfigControlType.CheckBox && dataField.DataType == ConfigDataType.Array)
                                {
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_CHECK_STATE"), dataField.CheckState.ToString());
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MAX_SELECTION"), dataField.MaxSelection.ToString());
                                }

                                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MEASURE"), dataField.Measurement);
                                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_NAME"), dataField.Name);
                                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_LENGTH"), dataField.Length.ToString());
                                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_DISPLAY_LENGTH"), dataField.DisplayLength.ToString());
                                // data starts as the raw field value. It is replaced only by the
                                // LCD id lookups below, and it is written after the options and
                                // limits.
                                var data = dataField.Value;
                                // The options element is always written for group fields but is
                                // filled only for combo boxes. The LCD translations sit inside
                                // that combo-box branch as well.
                                xml.WriteStartElement(mResourceManager.GetString("SUBNODE_OPTIONS"));
                                if (dataField.ControlType == ConfigControlType.ComboBox)
                                {
                                    foreach (KeyValuePair<string, string> emObj in dataField.Options)
                                    {
                                        xml.WriteStartElement(mResourceManager.GetString("SUBNODE_OPTIONS_OPT"));
                                        xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_OPTIONS_KEY"), emObj.Key.ToString());
                                        xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_OPTIONS_VALUE"), emObj.Value.ToString());
                                        xml.WriteEndElement();
                                    }

                                    // For an enabled LCD status item, field 6 holds a system
                                    // variable description. It is written as that variable's
                                    // numeric id, taken from the left, right or centre list
                                    // according to the item id. First throws when the description
                                    // is not found in the chosen list. A stored set already holds
                                    // the id (GetConfigValue), which is written as it is.
                                    if (!string.IsNullOrEmpty(dataField.Value) && item.IsEnabled && dataField.Id == 6 && !ushort.TryParse(dataField.Value, out _))
                                    {
                                        if (ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id == item.Id))
                                        {
                                            data =
                                                (item.Id == LCD_LEFT_COMP_CONFIG
                                                    ? SystemVariableLeftList
                                                    : item.Id == LCD_RIGHT_COMP_CONFIG
                                                    ? SystemVariableRightList
                                                    : SystemVariableCenterList)
                                                .First(c=>c.Description.Equals(dataField.Value))
                                                .Id.ToString();
                                        }
                                    }
                                    else if (!string.IsNullOrEmpty(dataField.Value) && item.IsEnabled && dataField.Id == 7 && !ushort.TryParse(dataField.Value, out _))
                                    {
                                        // Field 7 gets the same treatment as field 6, but against
                                        // the LCD data-type lists. The left, right or centre list
                                        // is chosen by item id, and the matched entry's Id
                                        // replaces the description. Values that already parse as
                                        // ushort are kept.
                                        if (ConfigGeneralMethods.LcdStatusParams.Exists(c => c.Id == item.Id))
                                        {
                                            data =
                                            (item.Id == LCD_LEFT_COMP_CONFIG
                                                ? LcdDataTypeLeftList
                                                : item.Id == LCD_RIGHT_COMP_CONFIG
                                                ? LcdDataTypeRightList
                                                : LcdDataTypeCenterList).First(c => c.Description.Equals(dataField.Value))
                                                .Id.ToString();
                                        }
                                    }
                                }
                                
                                xml.WriteEndElement();

                                // Group fields write the limits and value after the options
                                // element. Top-level items write them in a different order.
                                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MIN_VALUE"), dataField.MinValue.ToString());
                                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MAX_VALUE"), dataField.MaxValue.ToString());
                                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MIN_LENGTH"), dataField.MinLength.ToString());
                                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MAX_LENGTH"), dataField.MaxLength.ToString());
                                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_VALUE"), data);

                                xml.WriteEndElement();
                            }
                        }
                        xml.WriteEndElement();
                    }

                    xml.WriteEndElement();
                }

                // Checkbox arrays also carry child and extension configurations. Both wrapper
                // elements are written even when their dictionaries are null or empty.
                if (item.ControlType == ConfigControlType.CheckBox && item.DataType == ConfigDataType.Array)
                {
                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_CHECK_STATE"), item.CheckState.ToString());
                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MAX_SELECTION"), item.MaxSelection.ToString());

                    xml.WriteStartElement(mResourceManager.GetString("SUBNODE_CHILDCONFIG"));
                    if (item.ChildConfig != null)
                    {
                        if (item.ChildConfig.Count > 0)
                        {


                        // configValues is set only from non-null inner lists, so a null entry
                        // writes the fields of the previous non-null list. If the first entry is
                        // null, it writes the initial empty list, which gives no fields.
                        ConfigData configValues = new ConfigData();
                        // ChildConfig maps an outer uint key to a dictionary of sequence key to
                        // field list. Each inner entry becomes one sub-child element carrying both
                        // the outer key as ID and the inner key as sequence. For example, outer 3
                        // with inner keys 0 and 1 yields two elements, ID=3 with sequence 0 and
                        // ID=3 with sequence 1.
                        foreach (KeyValuePair<uint, Source> configDataField in item.ChildConfig)
                        {
                            foreach (KeyValuePair<uint, ConfigData> dataevent in configDataField.Value)
                            {
                                if (dataevent.Value != null)
                                {
                                    configValues = dataevent.Value;
                                }

                                xml.WriteStartElement(mResourceManager.GetString("SUBNODE_SUBCHILDCONFIG"));
                                xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_ID"), configDataField.Key.ToString());
                                xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_SUBCHILDCONFIG_SEQUENCE"),
                                    dataevent.Key.ToString());

                                foreach (ConfigFieldsItem childConfigItem in configValues)
                                {
                                    xml.WriteStartElement(mResourceManager.GetString("START_EACH_NODE"));

                                    // Child fields are identified by PairKey, written as an
                                    // attribute, instead of an id sub-node.
                                    xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_SUBCONFIG_PAIRKEY"),
                                        childConfigItem.PairKey);
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_DATA_TYPE"),
                                        mResourceManager.GetString(childConfigItem.DataType.ToString()));
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_CONTROL_TYPE"),
                                        mResourceManager.GetString(
                                            childConfigItem.ControlType.ToString()));
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_NAME"), childConfigItem.Name);
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_LENGTH"),
                                        childConfigItem.Length.ToString());
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_DISPLAY_LENGTH"),
                                        childConfigItem.DisplayLength.ToString());
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MIN_VALUE"),
                                        childConfigItem.MinValue.ToString());
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MAX_VALUE"),
                                        childConfigItem.MaxValue.ToString());
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MIN_LENGTH"),
                                        childConfigItem.MinLength.ToString());
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MAX_LENGTH"),
                                        childConfigItem.MaxLength.ToString());
                                    // In child config the value comes before the options, and the
                                    // options element is written only for combo boxes. Extension
                                    // config below writes an options element for every field.
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_VALUE"), childConfigItem.Value);

                                    if (childConfigItem.ControlType == ConfigControlType.ComboBox)
                                    {
                                        xml.WriteStartElement(mResourceManager.GetString("SUBNODE_OPTIONS"));
                                        foreach (KeyValuePair<string, string> emObj in childConfigItem.Options)
                                        {
                                            xml.WriteStartElement(mResourceManager.GetString("SUBNODE_OPTIONS_OPT"));
                                            xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_OPTIONS_KEY"),
                                                emObj.Key.ToString());
                                            xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_OPTIONS_VALUE"),
                                                emObj.Value.ToString());
                                            xml.WriteEndElement();
                                        }

                                        xml.WriteEndElement();
                                    }
                                    xml.WriteEndElement();
                                }
                                xml.WriteEndElement();
                            }
                        }
                        }
                    }

                    xml.WriteEndElement();

                    xml.WriteStartElement(mResourceManager.GetString("SUBNODE_EXTCONFIG"));
                    if (item.ExtConfig != null)
                    {
                        if (item.ExtConfig.Count > 0)
                        {


                        // Extension config uses the same ID and sequence layout as child config.
                        // Its inner lists are enumerated directly, without the carried-over list
                        // used for child config.
                        foreach (KeyValuePair<uint, Source> configDataField in item.ExtConfig)
                        {
                            foreach (KeyValuePair<uint, ConfigData> dataevent in configDataField.Value)
                            {
                                xml.WriteStartElement(mResourceManager.GetString("SUBNODE_SUBCHILDCONFIG"));
                                xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_ID"), configDataField.Key.ToString());
                                xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_SUBCHILDCONFIG_SEQUENCE"),
                                    dataevent.Key.ToString());

                                foreach (ConfigFieldsItem childConfigItem in dataevent.Value)
                                {
                                    xml.WriteStartElement(mResourceManager.GetString("START_EACH_NODE"));

                                    xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_SUBCONFIG_PAIRKEY"),
                                        childConfigItem.PairKey);
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_DATA_TYPE"),
                                        mResourceManager.GetString(childConfigItem.DataType.ToString()));
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_CONTROL_TYPE"),
                                        mResourceManager.GetString(
                                            childConfigItem.ControlType.ToString()));
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_NAME"), childConfigItem.Name);
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_LENGTH"),
                                        childConfigItem.Length.ToString());
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_DISPLAY_LENGTH"),
                                        childConfigItem.DisplayLength.ToString());
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MIN_VALUE"),
                                        childConfigItem.MinValue.ToString());
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MAX_VALUE"),
                                        childConfigItem.MaxValue.ToString());
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MIN_LENGTH"),
                                        childConfigItem.MinLength.ToString());
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MAX_LENGTH"),
                                        childConfigItem.MaxLength.ToString());
                                    WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_VALUE"), childConfigItem.Value);
                                    // This options element is opened for every extension field;
                                    // only combo boxes add option entries.
                                    xml.WriteStartElement(mResourceManager.GetString("SUBNODE_OPTIONS"));
                                    if (childConfigItem.ControlType == ConfigControlType.ComboBox)
                                    {
                                        foreach (KeyValuePair<string, string> emObj in childConfigItem.Options)
                                        {
                                            xml.WriteStartElement(mResourceManager.GetString("SUBNODE_OPTIONS_OPT"));
                                            xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_OPTIONS_KEY"),
                                                emObj.Key.ToString());
                                            xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_OPTIONS_VALUE"),
                                                emObj.Value.ToString());
                                            xml.WriteEndElement();
                                        }
                                    }

                                    // The first call closes the options element, the second closes
                                    // the per-field element.
                                    xml.WriteEndElement();
                                    xml.WriteEndElement();
                                }

                                xml.WriteEndElement();
                            }
                        }
                        }
                    }

                    // Closes the extension-config wrapper, which balances the start written just
                    // before the null check.
                    xml.WriteEndElement();
                }

                // The sub-config element is always present; only multi-field items fill it.
                xml.WriteStartElement(mResourceManager.GetString("SUBNODE_SUBCONFIG"));
                // Multi-field sub-items write their own type, name, length and limits. However,
                // the measurement comes from the parent item, not from the sub-item.
                if (item.ControlType == ConfigControlType.MULTI_FIELD)
                {
                    foreach (ConfigFieldsItem subListItem in item.SubConfig)
                    {
                        xml.WriteStartElement(mResourceManager.GetString("START_EACH_NODE"));
                        WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_DATA_TYPE"),
                            mResourceManager.GetString(subListItem.DataType.ToString()));
                        WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_CONTROL_TYPE"),
                            mResourceManager.GetString(subListItem.ControlType.ToString()));
                        WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_NAME"), subListItem.Name);
                        WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_LENGTH"), subListItem.Length.ToString());
                        WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_DISPLAY_LENGTH"),
                            subListItem.DisplayLength.ToString());
                        WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MEASURE"), item.Measurement);

                        xml.WriteStartElement(mResourceManager.GetString("SUBNODE_OPTIONS"));
                        if (subListItem.ControlType == ConfigControlType.ComboBox)
                        {
                            foreach (KeyValuePair<string, string> emObj in subListItem.Options)
                            {
                                xml.WriteStartElement(mResourceManager.GetString("SUBNODE_OPTIONS_OPT"));
                                xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_OPTIONS_KEY"), emObj.Key.ToString());
                                xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_OPTIONS_VALUE"), emObj.Value.ToString());
                                xml.WriteEndElement();
                            }
                        }

                        xml.WriteEndElement();

                        WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MIN_VALUE"), subListItem.MinValue.ToString());
                        WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MAX_VALUE"), subListItem.MaxValue.ToString());
                        WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MIN_LENGTH"), subListItem.MinLength.ToString());
                        WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MAX_LENGTH"), subListItem.MaxLength.ToString());
                        WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_VALUE"), subListItem.Value);
                        xml.WriteEndElement();
                    }
                }

                xml.WriteEndElement();
                // The top-level tail writes measurement, length, limits and name before options
                // and value. The id and metadata were written at the start of the element.
                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MEASURE"), item.Measurement);
                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_LENGTH"), item.Length.ToString());
                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MIN_VALUE"), item.MinValue.ToString());
                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MAX_VALUE"), item.MaxValue.ToString());
                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MIN_LENGTH"), item.MinLength.ToString());
                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_MAX_LENGTH"), item.MaxLength.ToString());
                WriteKeyValue(ref xml, mResourceManager.GetString("SUBNODE_NAME"), item.Name);
                // As elsewhere, the options element is always present and holds entries only for
                // combo-box items.
                xml.WriteStartElement(mResourceManager.GetString("SUBNODE_OPTIONS"));
                if (item.ControlType == ConfigControlType.ComboBox)
                {
                    foreach (KeyValuePair<string, string> emObj in item.Options)
                    {
                        xml.WriteStartElement(mResourceManager.GetString("SUBNODE_OPTIONS_OPT"));
                        xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_OPTIONS_KEY"), emObj.Key.ToString());
                        xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_OPTIONS_VALUE"), emObj.Value.ToString());
                        xml.WriteEndElement();
                    }
                }
                xml.WriteEndElement();
                // Non-iterative items write a single text value. Iterative items write one data
                // child per IterativeValue pair instead.
                if (!item.Iteration)
                {
                    xml.WriteStartElement(mResourceManager.GetString("SUBNODE_VALUE"));
                    if (string.IsNullOrEmpty(item.Value))
                    {
                        // The notes item is the one field allowed to be written with an empty
                        // value.
                        if (item.Id == NOTES_ID) //NOTES
                        {
                            xml.WriteString(string.Empty);
                        }
                        else
                        {
                            // Other empty values are written as "0x" plus the hex text of a
                            // zero-filled array of item.Length bytes. The result is stored back
                            // into item.Value. A Length of 0 gives an empty array, so only the
                            // prefix and whatever the helper returns for no bytes.
                            var zero = new byte[item.Length];
                            item.Value = "0x" + Ralsanix.Common.GeneralMethods.ByteArrayToHexString(zero);
                            xml.WriteString(item.Value);
                        }
                    }
                    else if (item.Id == COUNTRY_ID || item.Id == EDITION_ID || item.Id == RANGE_ID)
                    {
                      //Also write Country and Edition
                      ObservableCollection<ChannelCommonStruct> editionList = new ObservableCollection<ChannelCommonStruct>();
                      ObservableCollection<ChannelCommonStruct> rangeList = new ObservableCollection<ChannelCommonStruct>();
          
                      // For country, edition and range, the written value is the code of the list
                      // entry whose Value matches the channel stored for selConfig in
                      // ConfigSetChannel; item.Value is not used. The edition and range lists are
                      // built from that channel's country, and the range list also from its
                      // edition. For the country item, CountryList is used and the empty
                      // editionList is ignored.
                      if (item.Id == EDITION_ID || item.Id == RANGE_ID)
                      {
                        editionList = FillEditionList(ConfigGeneralMethods.ConfigSetChannel[selConfig].Country);
                        rangeList = FillRangeList(ConfigGeneralMethods.ConfigSetChannel[selConfig].Country,
                          ConfigGeneralMethods.ConfigSetChannel[selConfig].Edition);
                      }

                      // First throws if the channel's stored range is missing from the range list.
                      // The edition and country lookups below behave the same way.
                      var value = item.Id == RANGE_ID ? rangeList.First(c=>c.Value.Equals(ConfigGeneralMethods.ConfigSetChannel[selConfig].Range)).Code.ToString() : string.Empty;
                            
                      if (item.Id != RANGE_ID)
                      {
                        value = item.Id == COUNTRY_ID ? CountryList.First(c=>c.Value.Equals(ConfigGeneralMethods.ConfigSetChannel[selConfig].Country))
                          .Code.ToString()
                        : editionList.First(c=>c.Value.Equals(ConfigGeneralMethods.ConfigSetChannel[selConfig].Edition))
                          .Code.ToString();
                      }
                      xml.WriteString(value);
                    }
                    else
                    {
                        // For HEX data, "0x" is added only when the text has exactly two
                        // characters per byte of Length. For example, Length 4 and "0A0B0C0D" (8
                        // characters) gives "0x0A0B0C0D", while a 7-character value is written
                        // unchanged.
                        var value = item.Value;
                        if (item.DataType == ConfigDataType.HEX)
                        {
                            value = ((item.Value.Length == (item.Length * 2) ? "0x" + item.Value : item.Value));
                        }
                        // For BSAC parameters, Length is treated as bits and rounded up to whole
                        // bytes. The expected text is two characters per byte plus the
                        // two-character prefix. For example, Length 12 gives 12/8 = 1, remainder
                        // 4, so 2 bytes and an expected length of 6. The default "0000" has length
                        // 4, so "00" is inserted at index 2, giving "000000".
                        if(ConfigGeneralMethods.BsacParams.Exists(c=>c.Id==item.Id))
                        {
                            uint divideValue = item.Length / 8;
                            divideValue = (item.Length % 8 ==0)? divideValue: divideValue + 1;
                            if(value.Length != ((divideValue * 2) + "0x".Length))
                            {
                                // A single "00" is inserted at index 2, right after a "0x" prefix,
                                // whatever the size of the mismatch. The result may therefore
                                // still differ from the expected length.
                                value = value.Insert(2, "00");
                            }
                        }

                        xml.WriteString(value);
                    }

                    xml.WriteEndElement();
                }
                else
                {
                    xml.WriteStartElement(mResourceManager.GetString("SUBNODE_VALUE"));

                    // Each IterativeValue pair becomes a data element with the uint key as its id
                    // attribute and the string as its value attribute. An empty collection leaves
                    // the value element empty.
                    foreach (Code iterValue in item.IterativeValue)
                    {
                        xml.WriteStartElement(mResourceManager.GetString("SUBNODE_VALUE_DATA"));
                        xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_DATA_ID"), iterValue.Key.ToString());
                        xml.WriteAttributeString(mResourceManager.GetString("SUBNODE_DATA_VALUE"), iterValue.Value.ToString());
                        xml.WriteEndElement();
                    }

                    xml.WriteEndElement();
                }

                // Closes the per-item element opened at the start of the loop body. Every early
                // continue happens before that start, so no element is left open by skipping.
                xml.WriteEndElement();
            }
        }
    }
}
