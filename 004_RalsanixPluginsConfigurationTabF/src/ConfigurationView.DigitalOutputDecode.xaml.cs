/*
 * Decodes digital output child parameters from a hex configuration payload, moving a character
 * cursor (dataCounter) along the string. SetDigOutChildParam loops over the parent item's
 * children. When reqId is true, it reads each parameter header with GetConfigIdFromHex, which
 * returns the id and updates the size and skip values. Ids 590 and 610 are wrapped in a new item
 * and passed to ValidateSwitchRelayConfig; id 600 is read as a bit mask that adds Yes/No rows. The
 * cursor and the item are shared by ref, so reads must happen in payload order.
 */
#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
#endregion

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <inheritdoc />
    /// <summary>
    ///     Interaction logic for ConfigurationView.xaml.
    /// </summary>
    public partial class ConfigurationView
    {
        /// <summary>
        /// Set Digital output child configuration and group parameters values
        /// </summary>
        /// <param name="configData">latch relay config payload</param>
        /// <param name="hs_AB_X_Support">switch relay config supported device (AB or X)</param>
        /// <param name="cfgSize">config payload size</param>
        /// <param name="hexId">config payload size and param id</param>
        /// <param name="cfsize">config payload size</param>
        /// <param name="paramId">config param id</param>
        /// <param name="idSkip">number of char skip in payload</param>
        /// <param name="reqId">filter config request</param>
        /// <param name="dataCounter">payload data counter</param>
        /// <param name="deviceConfigItem">device switch configuration item list</param>
        private void SetDigOutChildParam(string configData, bool hs_AB_X_Support, string cfgSize, string hexId, uint cfsize, uint paramId,
            uint idSkip, bool? reqId, ref uint dataCounter, ref ConfigFieldsItem deviceConfigItem)
        {
            // When reqId is true, each pass reads one new header. Otherwise the fixed paramId
            // selects only the child with that key.
            foreach (KeyValuePair<uint, Dictionary<uint, List<ConfigFieldsItem>>> child in deviceConfigItem.ChildConfig)
            {
                // The read also updates the local cfgSize, hexId, cfsize and idSkip. These later
                // size the 600 mask and are passed to ValidateSwitchRelayConfig.
                if (reqId == true)
                {
                    paramId = GetConfigIdFromHex(configData, ref cfgSize, ref hexId, ref cfsize, ref idSkip, ref dataCounter);
                }
                var cconfig = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>();
                // A header id that isn't the current child may name another child, which is then
                // used out of order. An unknown id rewinds the cursor by idSkip, so the same
                // header is read again on the next pass.
                if (paramId != child.Key)
                {
                    if (reqId == true && deviceConfigItem.ChildConfig.Any(c => c.Key == paramId))
                        cconfig.Add(paramId, deviceConfigItem.ChildConfig.First(c => c.Key == paramId).Value);
                    else if (reqId == true)
                        dataCounter -= idSkip;
                }
                else
                {
                    cconfig.Add(child.Key, child.Value);
                }
                if (cconfig.Count > 0 && paramId == cconfig.Keys.ElementAt(0))
                {
                    uint key = cconfig.Keys.ElementAt(0);
                    ConfigFieldsItem childItem = null;
                    // The inner dictionary is the same instance held by
                    // deviceConfigItem.ChildConfig, so rows added below change the parent item.
                    var childConfig = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>> { { key, cconfig[key] } };

                    // The wrapper copies the parent's iteration, types and lengths, carries only
                    // this child and has an empty ExtConfig.
                    if (key.Equals(590) || key.Equals(610))
                    {
                        childItem = new ConfigFieldsItem
                        {
                            Id = key,
                            Iteration = deviceConfigItem.Iteration,
                            ControlType = deviceConfigItem.ControlType,
                            DataType = deviceConfigItem.DataType,
                            DisplayLength = deviceConfigItem.DisplayLength,
                            Length = deviceConfigItem.Length,
                            ChildConfig = childConfig,
                            ExtConfig = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>()
                        };
                        if (childItem != null)
                        {
                            ValidateSwitchRelayConfig(configData, hs_AB_X_Support, cfgSize, hexId, cfsize, paramId, idSkip,
                                ref dataCounter, ref childItem);
                        }

                        // A null reqId stops the loop after the first switch relay parameter; true
                        // or false go on to the next child.
                        if (reqId != null) continue;
                        break;
                    }

                    if (key.Equals(600))
                    {
                        // Reads cfsize bytes (cfsize * 2 hex characters) as a mask. BitArray
                        // numbers bits from the least significant bit of the first byte, so a
                        // first byte of 0x05 sets bits 0 and 2.
                        var logicBit = new BitArray(GeneralMethods.HexStringToByteArray(GeneralMethods.ReverseHex(configData.Substring((int)dataCounter, (int)cfsize * 2))));
                        dataCounter += cfsize * 2;
                        var i = 0;
                        foreach (var bit in logicBit)
                        {
                            // Bit i maps to row key i + 1. With 0x05, rows 1 and 3 get Yes, and
                            // other keys already in TELEGRAM_ID get No. The TELEGRAM_ID entry must
                            // exist, or the indexer throws.
                            if ((bool)bit || deviceConfigItem.ChildConfig[ConfigGeneralMethods.TELEGRAM_ID].ContainsKey((uint)(i + 1)))
                            {
                                var li = new List<ConfigFieldsItem>();
                                // Row 0 is the template, copied field by field so each row has its
                                // own items and Value.
                                foreach (var control in childConfig[key].First(c => c.Key.Equals(0)).Value)
                                {
                                    li.Add(new ConfigFieldsItem
                                    {
                                        PairKey = control.PairKey,
                                        Id = control.Id,
                                        Options = control.Options,
                                        DataType = control.DataType,
                                        ControlType = control.ControlType,
                                        Length = control.Length,
                                        DisplayLength = control.DisplayLength,
                                        MinValue = control.MinValue,
                                        MaxValue = control.MaxValue,
                                        MinLength = control.MinLength,
                                        MaxLength = control.MaxLength,
                                        Name = control.Name,
                                        Value = (bool)bit ? mResourceManager.GetString("LATCH_OPTION_YES") : mResourceManager.GetString("LATCH_OPTION_NO")
                                    });
                                }

                                // Dictionary.Add throws if this row key already exists.
                                childConfig[key].Add((uint)i + 1, li);
                            }
                            i++;
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Process & return config id from payload
        /// </summary>
        /// <param name="configData">response payload</param>
        /// <param name="cfgSize">config payload size</param>
        /// <param name="hexId">config payload size and id</param>
        /// <param name="cfsize">config payload size</param>
        /// <param name="idSkip">number of char skip in pyload</param>
        /// <param name="dataCounter">payload data counter</param>
        /// <returns></returns>
        private uint GetConfigIdFromHex(string configData, ref string cfgSize, ref string hexId, ref uint cfsize,
            ref uint idSkip, ref uint dataCounter)
        {
            hexId = GeneralMethods.ReverseHex(configData.Substring((int)dataCounter, (int)4));
            // The header is 4 hex characters at the cursor, after ReverseHex; its last three
            // digits form the id, e.g. 1064 gives 0x064 = 100.
            var id = Convert.ToUInt32("0" + hexId.Substring(1, 3), 16);
            cfgSize = hexId.Substring(0, 1);
            // Size digit F means the next byte is the size, 0 means that byte plus 256, and any
            // other digit is the size itself: F123 then 0A gives 10, 0123 then 0A gives 266.
            cfsize = cfgSize.Equals("F") ? Convert.ToUInt32(configData.Substring((int)dataCounter + 4, 2), 16) :
                cfgSize.Equals("0") ? Convert.ToUInt32(configData.Substring((int)dataCounter + 4, 2), 16) + (uint)256 : Convert.ToUInt32(cfgSize, 16);
            // An extra size byte makes the header 6 characters, otherwise 4; the caller subtracts
            // this to undo the read.
            idSkip = hexId[0].Equals('F') || hexId[0].Equals('0') ? (uint)6 : 4;
            dataCounter += idSkip;
            return id;
        }
    }
}
