using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
using cm = Ralsanix.Common.ConfigGeneralMethods;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObjectsComparer;
using Color = System.Windows.Media.Color;
using ConditionalAttribute = System.Diagnostics.ConditionalAttribute;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public partial class ConfigurationView : Common.Infrastructure.BaseUserControl, ITabItemFeature
    {
        /// <summary>
        /// Appends one field's records (id and length header, then value hex) to hexData, and adds
        /// their byte count to length. A field that fails the filter adds nothing. Several branches
        /// write the resolved value back into the field. Any exception is reported with the field
        /// name and rethrown.
        /// </summary>
        private void PrepareConfigHex(KeyValuePair<string, List<ConfigFieldsItem>> confSet, List<ConfigFieldsItem> tempFields, ConfigFieldsItem config, 
            ref StringBuilder hexData, ref long length)
        {
            try
            {
                // Members of LcdTsacParams and LcdStatusParams pass only as their group id,
                // because their values are packed into that group's record. An unselected
                // address-mode field still passes when any address-mode field in tempFields is
                // selected, so one selection pulls in the whole set.
                if (config.Id != NOTES_ID && (!cm.LcdTsacParams.Exists(t => t.Id == config.Id) || cm.LcdTsacParams.Exists(t => t.Id == config.Id && config.Id == cm.LCD_TSAC_ID)) && (!cm.LcdStatusParams.Exists(t => t.Id == config.Id) ||
                    cm.LcdStatusParams.Exists(t => t.Id == config.Id && config.Id == cm.LCD_STATUS_ID)) && (config.IsSelected || config.Id == 4 || config.Id != MCU_GROUP_ID && config.Id != MAC_MODE_GROUP_ID
                    && cm.AddressModeParams.Exists(a => a.Id == config.Id) && tempFields.Any(f => f.IsSelected && cm.AddressModeParams.Exists(a => a.Id == f.Id))))
                {
                    // Collect port mode and stop switch with legacy
                    if (config.Id == 4)
                    {
                        // Id 4 is written as "1" only when field 705 is selected with the legacy
                        // mode option, and only with no device or a handheld that supports the
                        // stop switch. In every other case the field is dropped, and "1" is stored
                        // back into it.
                        if (mDevice == null || (GeneralMethods.DeviceType == ConfigDeviceType.Handheld && supportStopSwitch))
                        {
                            if (tempFields.Any(f => f.Id == 705) && tempFields.First(f => f.Id == 705).IsSelected
                                && !string.IsNullOrEmpty(tempFields.First(f => f.Id == 705).Value) && tempFields.First(f => f.Id == 705).Value
                                    .Equals(mResourceManager.GetString("OPTION_LEGACY_MODE")))
                                config.Value = "1";
                            else
                                return;
                        }
                        else
                            return;
                    }
                    // An unset address-mode field gets a default stored back into it: "0000" for
                    // BSAC parameters, DEFAULT_MAC for TMAC ones.
                    if (cm.AddressModeParams.Exists(a => a.Id == config.Id) && string.IsNullOrEmpty(config.Value))
                    {
                        if(cm.BsacParams.Exists(a => a.Id == config.Id)) 
                            config.Value = "0000";
                        else if(cm.TmacParams.Exists(a => a.Id == config.Id))
                            config.Value = DEFAULT_MAC;
                    }

                    uint hexValue;

                    // An iterative field writes one record per entry in ConfigSetParamIterative,
                    // all with the same id. A missing set key or id throws and ends in the catch.
                    if (config.Iteration)
                    {
                        var iterateArray = cm.ConfigSetParamIterative[confSet.Key].First(c => c.Key == config.Id);

                        Dictionary<uint, string> valueDic = iterateArray.Value.ToDictionary(k => k.Key, k => k.Value);

                        hexValue = 0;
                        var configData = new List<string>(valueDic.Select(m => m.Value));
                        foreach (var data in configData) 
                        {
                            // The bit length is rounded up to whole bytes: a Length of 12 gives 2
                            // and 16 gives 2.
                            hexValue = config.Length / 8;
                            hexValue = (config.Length % 8) == 0 ? hexValue : hexValue + 1;
                            // The id is parsed into a UInt16, so an id above 65535 throws.
                            var lValue = AppendConfigLength(BitConverter.GetBytes(UInt16.Parse(config.Id + "")), hexValue, out var sValue);
                            length += lValue;
                            hexData.Append(sValue);

                            length += (long)hexValue;

                            // Every stored value must carry a two-character prefix before its hex
                            // digits, so "0x0102" becomes "0102".
                            if (config.Id == SEQ_INTERLOCK_ID)
                                hexData.Append(data.Substring(2));
                            else
                                hexData.Append(GeneralMethods.ReverseHex(data.Substring(2)));
                        }

                        // The speed-feedback field follows the sequence interlock. Its Length is
                        // used as a byte count here, and if the field is missing, Find returns
                        // null and the code throws.
                        if (config.Id == SEQ_INTERLOCK_ID)
                        {
                            var portMode = tempFields.Find(f => f.Id == SPEED_FEEDBACK_ID);
                            var wValue = AppendConfigLength(BitConverter.GetBytes(UInt16.Parse(portMode.Id + "")), portMode.Length, out var hValue);
                            length += wValue;
                            hexData.Append(hValue);
                            
                            length += portMode.Length;
                            // An empty value becomes zero bytes of that length and is stored back:
                            // Length 2 gives "0x0000".
                            if (string.IsNullOrEmpty(portMode.Value))
                            {
                                byte[] ds = new byte[portMode.Length];
                                portMode.Value = "0x" + GeneralMethods.ByteArrayToHexString(ds);
                            }

                            hexData.Append(GeneralMethods.ReverseHex(portMode.Value.Substring(2)));
                        }
                        
                        // Iterative fields stop here; none of the control-type encodings below
                        // apply to them.
                        return;
                    }

                    var convert = string.Empty;
                    
                    // General config
                    if (config.Id == 1000 || (config.ControlType != ConfigControlType.Hide && config.DataType != ConfigDataType.EnumBit))
                    {
                        // One record holds every LcdTsacParams member present in tempFields, in
                        // LcdTsacParams order. Its length is the sum of the member Lengths. Values
                        // are padded to Length*2 digits and not reversed: a combobox key of 5 with
                        // Length 2 gives "0005".
                        if (config.Id == 900)
                        {
                            hexValue = 0;
                            var hubHexData = new StringBuilder();

                            foreach (var lcdItem in cm.LcdTsacParams)
                            {
                                if (tempFields.Exists(l => l.Id == lcdItem.Id))
                                {
                                    var lcdConfig = tempFields.First(l => l.Id == lcdItem.Id);
                                    hexValue += lcdConfig.Length;
                                    if (lcdConfig.ControlType == ConfigControlType.Combobox)
                                        hubHexData.Append(int.Parse(lcdConfig.Options.First(c => c.Value.Equals(lcdConfig.Value)).Key)
                                            .ToString("X" + lcdConfig.Length * 2));
                                    else if (lcdConfig.ControlType == ConfigControlType.ToggleButton)
                                        hubHexData.Append((bool.Parse(lcdConfig.Value) ? 1 : 0).ToString("X" + lcdConfig.Length * 2));
                                }
                            }

                            var hLength = AppendConfigLength(BitConverter.GetBytes(UInt16.Parse(config.Id + "")), hexValue, out var hHexValue);
                            length += hLength;
                            hexData.Append(hHexValue);
                            length += hexValue;
                            hexData.Append(hubHexData);
                            return;
                        }
                        if (config.Id == 1000)
                        {
                            uint binaryHexValue = 0;
                            StringBuilder lcdPid = new StringBuilder();

                            // When the field is off, the record is 343 zero bytes.
                            if (!bool.Parse(config.Value))
                            {
                                uint checkBit = 343;
                                var disableBits = new StringBuilder();
                                disableBits.Insert(0, "0", (int)checkBit * 2);
                                lcdPid.Append(disableBits.ToString());
                                binaryHexValue += checkBit;
                            }
                            else
                            {
                                // The first byte is a flag field: this field's own Length bits set
                                // to 1, then each present member's enabled bit, then 4 zero bits.
                                // All of these must fit in the 8-bit array.
                                int no = 0;
                                var bits = new BitArray(8);

                                GeneralMethods.SetBits(ref bits, no, (int)config.Length, 1);
                                no += (int)config.Length;

                                foreach (var lcdItem in cm.LcdStatusParams)
                                {
                                    // EnumBit children of one member pack into bits2. A byte is
                                    // emitted only when their lengths sum to exactly 8.
                                    var bits2 = new BitArray(8);
                                    int no2 = 0;
                                    if (tempFields.Exists(l => l.Id == lcdItem.Id) && lcdItem.Id != 1000)
                                    {
                                        var lcdConfig = tempFields.First(l => l.Id == lcdItem.Id);
                                        bool isSelectParent = bool.Parse(lcdConfig.Value);
                                        GeneralMethods.SetBits(ref bits, no, (int)lcdConfig.Length, (ulong)(isSelectParent ? 1 : 0));
                                        no += (int)lcdConfig.Length;

                                        foreach (var cfItem in lcdConfig.GroupConfig[lcdConfig.Id])
                                        {
                                            if (cfItem.DataType == ConfigDataType.EnumBit)
                                            {
                                                if (cfItem.ControlType == ConfigControlType.ToggleButton)
                                                    GeneralMethods.SetBits(ref bits2, no2, (int)cfItem.Length, 
                                                        string.IsNullOrEmpty(cfItem.Value) || !isSelectParent ? 0UL : bool.Parse(cfItem.Value) ? 1UL : 0UL);
                                                else if (cfItem.ControlType == ConfigControlType.Combobox)
                                                {
                                                    ulong lcdValue;
                                                    // For id 7 the stored value is the number itself,
                                                    // not an option key, and 8 is written as 0.
                                                    if (cfItem.Id == 7)
                                                    {
                                                        lcdValue = string.IsNullOrEmpty(cfItem.Value) || !isSelectParent ? 0 : ulong.Parse(cfItem.Value);
                                                        lcdValue = lcdValue == 8 ? 0 : lcdValue;
                                                    }
                                                    else
                                                    {
                                                        lcdValue = !string.IsNullOrEmpty(cfItem.Value) && isSelectParent != false
                                                            ? ulong.Parse(cfItem.Options.First(c => c.Value.Equals(cfItem.Value)).Key) : 0;
                                                    }
                                                    
                                                    GeneralMethods.SetBits(ref bits2, no2, (int)cfItem.Length, lcdValue);
                                                }

                                                no2 += (int)cfItem.Length;
                                                if (no2 == 8)
                                                {
                                                    binaryHexValue++;
                                                    
                                                    var byteBits = new byte[1];
                                                    bits2.CopyTo(byteBits, 0);
                                                    // The byte goes before the last 4 hex digits already
                                                    // written, so "AABBCCDD" with 12 becomes
                                                    // "AABB12CCDD". lcdPid must already hold at least 4
                                                    // digits.
                                                    lcdPid.Insert(lcdPid.Length - 4, GeneralMethods.ReverseHex(byteBits[0].ToString("X2")));
                                                }
                                                
                                            }
                                            else
                                            {
                                                if (cfItem.ControlType == ConfigControlType.Text)
                                                {
                                                    if (cfItem.DataType == ConfigDataType.AsciiArray)
                                                    {
                                                        // Children of a disabled member are written as
                                                        // zeros, so the record length does not depend on the
                                                        // parent flag. ASCII text is zero-padded to Length,
                                                        // and longer text throws in CopyTo.
                                                        string value = string.IsNullOrEmpty(cfItem.Value) || !isSelectParent ? string.Empty : cfItem.Value;
                                                        byte[] buffer = new byte[cfItem.Length];
                                                        Encoding.ASCII.GetBytes(value).CopyTo(buffer, 0);
                                                        lcdPid.Append(GeneralMethods.ByteArrayToHexString(buffer));
                                                    }
                                                    else if (cfItem.DataType == ConfigDataType.Unsigned)
                                                        lcdPid.Append(GeneralMethods.ReverseHex(
                                                            uint.Parse(string.IsNullOrEmpty(cfItem.Value) || !isSelectParent ? "0" : cfItem.Value)
                                                                .ToString("X" + (cfItem.Length * 2))));
                                                }
                                                else if (cfItem.ControlType == ConfigControlType.Combobox)
                                                {
                                                    var comboValue = string.IsNullOrEmpty(cfItem.Value) || !isSelectParent ? 
                                                        (ulong)0 : ulong.Parse(cfItem.Value);
                                                    lcdPid.Append(GeneralMethods.ReverseHex(comboValue.ToString("X" + cfItem.Length * 2)));
                                                }
                                                // binaryHexValue counts bytes: Length for each
                                                // non-EnumBit child, one per full EnumBit byte, and
                                                // one for the flag byte.
                                                binaryHexValue += cfItem.Length;
                                            }

                                        }
                                    }
                                }

                                GeneralMethods.SetBits(ref bits, no, 4, 0);
                                no += 4;
                                binaryHexValue++;
                                var resultLcdBits = new byte[1];
                                bits.CopyTo(resultLcdBits, 0);
                                // The flag byte is built last but must lead the record.
                                lcdPid.Insert(0, GeneralMethods.ReverseHex(resultLcdBits[0].ToString("X2")));
                            }
                            
                            var lLength = AppendConfigLength(BitConverter.GetBytes(UInt16.Parse(config.Id + "")), binaryHexValue, out var lHexValue);
                            length += lLength;
                            hexData.Append(lHexValue);
                            length += binaryHexValue;
                            hexData.Append(lcdPid);
                            return;
                        }

                        // Append config
                        hexData.Append(ClubIdLength(config, ref convert, ref length));
                    }

                    // Length counts bytes here, so Length 2 gives "X4".
                    convert = "X" + (config.Length * 2);

                    if (config.ControlType == ConfigControlType.Text || config.ControlType == ConfigControlType.IP || 
                        config.ControlType == ConfigControlType.MAC || config.ControlType == ConfigControlType.TextBoxButton || config.ControlType == ConfigControlType.MULTI_FIELD)
                    {
                        // Textbox; a multi-field holds its packed number
                        hexData.Append(ReadTextboxData(config, convert, ref length));
                    }
                    else if (config.ControlType == ConfigControlType.ToggleButton)
                    {
                        //Checkbox
                        hexData.Append(GeneralMethods.ReverseHex(
                            (uint.Parse(!string.IsNullOrEmpty(config.Value) && bool.Parse(config.Value) ? "1" : "0")).ToString(convert)));
                        length += config.Length;
                    }
                    else if (config.ControlType == ConfigControlType.Combobox)
                    {
                        // Combobox
                        hexData.Append(ReadComboboxData(config, confSet, convert, ref length));
                    }
                    else if (config.ControlType == ConfigControlType.Hide && config.DataType == ConfigDataType.EnumBit)
                    {
                        // The group items of field 590 are each written as their own record, ahead
                        // of 590 itself.
                        if (config.Id == 590 && (GeneralMethods.DeviceType == ConfigDeviceType.TFT1 || supportHoist_A_B_X)
                                                            && config.GroupConfig != null && config.GroupConfig.Count > 0 
                                                            && GeneralMethods.IsSubDeviceIncludeOCU())
                        {
                            foreach (var cgItem in config.GroupConfig)
                            {
                                foreach (var item in cgItem.Value)
                                {
                                    if (item.ControlType != ConfigControlType.Hide && item.DataType != ConfigDataType.EnumBit)
                                    {
                                        hexData.Append(ClubIdLength(item, ref convert, ref length));
                                        convert = "X" + (item.Length * 2);

                                        if (item.ControlType == ConfigControlType.Text)
                                        {
                                            // Textbox
                                            hexData.Append(ReadTextboxData(item, convert, ref length));
                                        }
                                        else if (item.ControlType == ConfigControlType.Combobox)
                                        {
                                            // Combobox
                                            hexData.Append(ReadComboboxData(item, confSet, convert, ref length));
                                        }
                                    }
                                    else
                                    {
                                        hexData.Append(ClubIdLengthValue(item, ref length));
                                    }
                                }
                            }
                        }

                        // When the first child key equals the field's own id, the children carry
                        // the field, and no separate value record is written.
                        if (config.ChildConfig == null || config.ChildConfig.ElementAt(0).Key != config.Id)
                        {
                            hexData.Append(ClubIdLengthValue(config, ref length));
                        }

                        // A nonzero comp means one record per child entry. Entry key 0 is never
                        // written on this path.
                        if (config.ChildConfig != null && config.ChildConfig.Count > 0 && config.Id != 600
                                                       && config.ChildConfig.ElementAt(0).Key != config.Id)
                        {
                            // Child config
                            foreach (var confItem in config.ChildConfig)
                            {
                                var confList = new List<ConfigFieldsItem>();
                                uint nextValue = 0;
                                int counter = 0;
                                foreach (var sItem in confItem.Value)
                                {
                                    if (sItem.Key != 0)
                                    {
                                        counter++;

                                        var comp = 0u;
                                        var hexStr = string.Empty;

                                        // Entries of 543 come in pairs. The first entry of a pair
                                        // writes nothing, because comp stays 0; the second writes
                                        // the pair id and its own index, using the first entry's
                                        // field list.
                                        if (counter % 2 != 0 && config.Id == 543)
                                        {
                                            // Store the first child of pair output
                                            nextValue = sItem.Key;
                                            confList = sItem.Value;
                                        }
                                        else
                                        {
                                            if (config.Id != 543)
                                                confList = sItem.Value;
                                            else
                                            {
                                                // Pair id
                                                comp++;
                                                hexStr = nextValue.ToString("X2") + hexStr;
                                            }

                                            // Output index
                                            comp++;
                                            // Values below are prepended, so the written order is
                                            // the last PairKey first and the index bytes last.
                                            // Keys 1 and 2 with value "0A" give "0A0102" and a
                                            // comp of 3.
                                            hexStr = hexStr + sItem.Key.ToString("X2");

                                            var pairFieldList = new Dictionary<string, string>();

                                            foreach (var item in confList)
                                            {
                                                // For 543, STR_OUT2 items need TFT1 or A+B time
                                                // support. For 539, EnumBit items need TFT1 or hoist
                                                // support. Labels are always skipped.
                                                if ((config.Id != 543 || (GeneralMethods.DeviceType == ConfigDeviceType.TFT1 || supportAplusb_Time 
                                                     || !item.Name.StartsWith(mResourceManager.GetString("STR_OUT2"))))
                                                    && (config.Id != 539 || GeneralMethods.DeviceType == ConfigDeviceType.TFT1 || supportHoist_A_B_X || item.DataType != ConfigDataType.EnumBit)
                                                    && !item.Name.StartsWith(mResourceManager.GetString("TEXT_LABEL"))) // Ignore label
                                                {
                                                    var itemLength = confList.First(c => c.PairKey.Equals(item.PairKey)).Length;

                                                    if (!pairFieldList.ContainsKey(item.PairKey))
                                                    {
                                                        string temp;

                                                        if (item.DataType != ConfigDataType.EnumBit)
                                                            temp = string.IsNullOrEmpty(item.Value) ? BIT_BYTE_FF : item.Value;
                                                        else
                                                            temp = string.IsNullOrEmpty(item.Value) ? "0" : Convert.ToUInt16(Convert.ToBoolean(item.Value)).ToString();

                                                        pairFieldList.Add(item.PairKey, temp);
                                                    }
                                                    else
                                                    {
                                                        // Merge hex value
                                                        string hexA = pairFieldList[item.PairKey];
                                                        string oneLenSymbol = "X" + itemLength;

                                                        string hexB = string.IsNullOrEmpty(item.Value) ? BIT_BYTE_FF : item.Value;

                                                        pairFieldList[item.PairKey] = item.DataType != ConfigDataType.EnumBit ?
                                                            uint.Parse(hexA).ToString(oneLenSymbol) + uint.Parse(hexB).ToString(oneLenSymbol) : 
                                                                Convert.ToByte("000000" + (string.IsNullOrEmpty(item.Value) ? "0" : Convert.ToUInt16(Convert.ToBoolean(item.Value)).ToString())
                                                                               + hexA, 2).ToString("X" + itemLength * 2);
                                                    }
                                                }
                                            }

                                            foreach (KeyValuePair<string, string> item in pairFieldList)
                                            {
                                                uint len = confList.First(c => c.PairKey.Equals(item.Key)).Length;
                                                ConfigDataType dataType = confList.First(c => c.PairKey.Equals(item.Key)).DataType;

                                                comp += len;

                                                // A single-item PairKey writes data only when it is
                                                // Unsigned. A merged value is right-padded to len
                                                // bytes and then reversed.
                                                if (confList.Count(c => c.PairKey.Equals(item.Key)) == 1)
                                                {
                                                    var s = "X" + (len * 2).ToString();

                                                    if (dataType == ConfigDataType.Unsigned)
                                                        hexStr = GeneralMethods.ReverseHex(uint.Parse(item.Value).ToString(s)) + hexStr;
                                                }
                                                else
                                                    hexStr = GeneralMethods.ReverseHex(item.Value.PadRight((int)len * 2, '0')) + hexStr;
                                                
                                            }
                                        }

                                        // A comp of 0 means nothing is written, as for the first
                                        // entry of a 543 pair.
                                        if (comp != 0)
                                        {
                                            var lenValue = AppendConfigLength(BitConverter.GetBytes(UInt16.Parse(confItem.Key + "")), comp, out var hex);
                                            length += lenValue;
                                            hexData.Append(hex);
                                            length += comp;
                                            hexData.Append(hexStr);
                                        }
                                    }

                                    // This always runs, so the next entry of 543 pairs with the
                                    // one just seen.
                                    nextValue = sItem.Key;
                                    confList = sItem.Value;
                                }
                            }

                            return;
                        }

                        // Each child id gets one record. initLength marks where its bytes begin,
                        // so that the header can carry their count.
                        if (config.ChildConfig != null && (config.Id == 600 || config.ChildConfig.ElementAt(0).Key == config.Id))
                        {
                            var initLength = length;
                            uint comp = 0;

                            // Child config
                            foreach (var confItem in config.ChildConfig)
                            {
                                bool? skipConfig = null;

                                // The stop switch is skipped unless legacy mode is selected for
                                // 705 under a qualifying device. When it is written in legacy
                                // mode, entry 0 is included.
                                if (confItem.Key == STOP_SWITCH_ID)
                                    skipConfig = (mDevice == null || (GeneralMethods.DeviceType == ConfigDeviceType.Handheld && supportStopSwitch)) && FieldList.Any(f => f.Id == 705) && FieldList.First(f => f.Id == 705).IsSelected
                                                                        && FieldList.First(f => f.Id == 705).Value.Equals(mResourceManager.GetString("OPTION_LEGACY_MODE"));
                                else if (confItem.Key == 610 || confItem.Key == 602)
                                {
                                    // 610 is written only with no device or with an MCU CANopen or
                                    // J1939 sub-device. 602 is always written.
                                    if (confItem.Key == 610)
                                        skipConfig = mDevice == null || GeneralMethods.IsSubDeviceIncludeMcuCanopen() || GeneralMethods.IsSubDeviceIncludeMcuJ1939();
                                    initLength = length;
                                    
                                }
                                
                                if(skipConfig != null && skipConfig == false)
                                    continue;

                                // The field's own id, 601, 602 and 610 get one slot per
                                // DisplayLength; other children get a single slot.
                                string[] hexVal = new string[(confItem.Key == config.Id || confItem.Key == 601 || confItem.Key == 602 || confItem.Key == 610) ? config.DisplayLength : 1];

                                foreach (var sItem in confItem.Value)
                                {
                                    if (sItem.Key == 0 && (confItem.Key == 610 || skipConfig != true))
                                        continue;

                                    comp = 0;
                                    var hexStr = new StringBuilder();
                                    var pairFieldList = new Dictionary<string, string>();

                                    foreach (var item in sItem.Value)
                                    {
                                        string data = item.ControlType == ConfigControlType.Checkbox
                                            ? (!string.IsNullOrEmpty(item.Value) && bool.Parse(item.Value) ? "1" : "0")
                                            : item.Value;

                                        // An empty 610 value becomes BIT_BYTE_FF. The exception is
                                        // a BYTE2 item while field 500 is set and does not start
                                        // with the standard mode option, which gets "21".
                                        if (confItem.Key == 610 && string.IsNullOrEmpty(item.Value))
                                        {
                                            if (item.Name.EndsWith(mResourceManager.GetString("STR_BYTE2")))
                                            {
                                                // USA option
                                                if (tempFields.Any(f => f.Id == 500))
                                                {
                                                    if (!string.IsNullOrEmpty(tempFields.First(f => f.Id == 500).Value) &&
                                                        !tempFields.First(f => f.Id == 500).Value.StartsWith(mResourceManager.GetString("OPTION_STANDARD_MODE")))
                                                        data = "21";
                                                    else
                                                        data = BIT_BYTE_FF;
                                                }
                                                else
                                                    data = BIT_BYTE_FF;
                                            }
                                            else
                                                data = BIT_BYTE_FF;
                                        }

                                        // Values sharing a PairKey are joined with ':', as in
                                        // "a:3,4:7,8".
                                        if (!pairFieldList.ContainsKey(item.PairKey))
                                        {
                                            pairFieldList.Add(item.PairKey, data);
                                        }
                                        else
                                        {
                                            // Merge hex value
                                            string hexA = pairFieldList[item.PairKey];
                                            pairFieldList[item.PairKey] = hexA + ":" + data;
                                        }
                                    }

                                    if (pairFieldList != null)
                                    {
                                        foreach (var item in pairFieldList)
                                        {
                                            // The second and third parts (for 610 the first and
                                            // second) are comma lists zipped pairwise behind a
                                            // count byte. The third list must be at least as long
                                            // as the second, or the code throws.
                                            if (sItem.Value.Count(c => c.PairKey.Equals(item.Key)) == 3 || confItem.Key == 610)
                                            {
                                                var hArr = item.Value.Split(':');
                                                var hArr2 = hArr[confItem.Key == 610 ? 0 : 1].Split(',');
                                                var hArr3 = hArr[confItem.Key == 610 ? 1 : 2].Split(',');
                                                comp++;
                                                hexStr.Append(hArr2.Length.ToString("X2"));

                                                for (int i = 0; i < hArr2.Length; i++)
                                                {
                                                    uint oneLen = sItem.Value.Last(c => c.PairKey.Equals(item.Key)).Length;
                                                    comp += oneLen;

                                                    string s = "X" + oneLen.ToString();

                                                    // Outside standard mode each first-list number drops
                                                    // by 6. A number under 6 turns negative, fails the
                                                    // ushort parse and ends in the catch.
                                                    if (tempFields.Any(f => f.Id == 500))
                                                    {
                                                        if (!string.IsNullOrEmpty(tempFields.First(f => f.Id == 500).Value) &&
                                                            !tempFields.First(f => f.Id == 500).Value.StartsWith(mResourceManager.GetString("OPTION_STANDARD_MODE")))
                                                            hArr2[i] = (ushort.Parse(hArr2[i]) - 6).ToString();
                                                    }

                                                    // Each number takes oneLen hex digits, so with
                                                    // oneLen 1 the numbers 3 and 7 give "37", counted as
                                                    // one byte.
                                                    hexStr.Append(ushort.Parse(hArr2[i]).ToString(s) + ushort.Parse(hArr3[i]).ToString(s));
                                                }
                                            }
                                            else if (confItem.Key == 602)
                                                hexStr.Append(item.Value);
                                        }

                                        if (confItem.Key == STOP_SWITCH_ID)
                                        {
                                            hexVal[0] = hexStr.ToString();
                                        }
                                        else
                                        {
                                            // Entry keys must run from 1 to the slot count, or the
                                            // index throws.
                                            hexVal[(int)sItem.Key - 1] = hexStr.ToString();
                                        }

                                        // For 602 comp stays 0, so its byte count is added below
                                        // from Length.
                                        length += comp;
                                    }
                                }

                                if (confItem.Key == config.Id || confItem.Key == 601 || confItem.Key == 602 || confItem.Key == 610)
                                {
                                    for (int i = 0; i < config.DisplayLength; i++)
                                    {
                                        if (string.IsNullOrEmpty(hexVal[i]))
                                        {
                                            if (confItem.Key == 602)
                                            {
                                                hexVal[i] = "0";
                                            }
                                            else
                                            {
                                                // An empty slot is counted as 2 bytes; a 602 slot
                                                // becomes a single bit with no byte count.
                                                hexVal[i] = EMPTY_SWITCH_CONFIG;
                                                length += 2;
                                            }
                                        }

                                    }

                                    if (confItem.Key == 602)
                                    {
                                        uint mLen = config.Length / 8;
                                        // Length counts bits here, so 20 adds 3 bytes.
                                        length += ((config.Length) % 8 == 0) ? mLen : mLen + 1;

                                    }

                                    // The header carries every byte added since initLength.
                                    initLength = length - initLength;
                                    length += AppendConfigLength(BitConverter.GetBytes(UInt16.Parse(confItem.Key + "")), (uint)initLength, out var hex);
                                    hexData.Append(hex);
                                }
                                else
                                {
                                    // comp holds only the last entry's count. A single-slot child
                                    // is expected to carry one entry.
                                    length += AppendConfigLength(BitConverter.GetBytes(UInt16.Parse(confItem.Key + "")), comp, out var hex);
                                    hexData.Append(hex);
                                }

                                if (confItem.Key == 602)
                                {
                                    var macBytes = new byte[initLength];
                                    // The joined bits are padded or cut to initLength*8. Each
                                    // group of 8 is reversed so that the first bit becomes the low
                                    // bit: "10000000" gives 0x01.
                                    var macBits = string.Join("", hexVal).PadRight((int)(initLength * 8), '0');
                                    for (int i = 0; i < initLength; i++)
                                    {
                                        char[] bitChars = macBits.Substring(8 * i, 8).ToCharArray();
                                        Array.Reverse(bitChars);
                                        macBytes[i] = Convert.ToByte(new string(bitChars), 2);
                                    }
                                    hexData.Append(GeneralMethods.ByteArrayToHexString(macBytes));
                                }
                                else
                                    hexData.Append(string.Join("", hexVal));

                                // The next child's length is counted from here.
                                initLength = length;
                            }

                            if (config.ExtConfig != null)
                            {
                                foreach (var confItem in config.ExtConfig)
                                {
                                    // Each entry of the latch record is a count byte (itself
                                    // excluded), the first number, the LED code, then the extra
                                    // numbers: "5,6,7" gives "04", "05", the LED code, "0607".
                                    if (confItem.Key == 592 && GeneralMethods.DeviceType == ConfigDeviceType.Handheld && (mDevice == null || supportLatch_Led))
                                    {
                                        var latchInitLength = length;
                                        string[] hexVal = new string[config.DisplayLength];

                                        foreach (var sItem in confItem.Value)
                                        {
                                            if (sItem.Key != 0 && sItem.Value.Count == 3)
                                            {
                                                string extA = string.Empty;
                                                var phraseArray = sItem.Value[1].Value.Split(',');

                                                // More than 4 numbers throws. The catch below
                                                // reports it and rethrows.
                                                if (phraseArray.Length > 4)
                                                    throw new Exception(string.Format(mResourceManager.GetString("ERRMSG_INVALID_DELATCH_CONFIG"),
                                                        sItem.Value[1].MaxLength, config.Name, sItem.Key));

                                                if (phraseArray.Length > 1)
                                                {
                                                    for (int i = 1; i < phraseArray.Length; i++)
                                                        extA = extA + uint.Parse(phraseArray[i]).ToString("X2");
                                                }

                                                // An entry not set to the yes option leaves its slot
                                                // empty, and the slot is filled with
                                                // EMPTY_SWITCH_CONFIG below.
                                                if (sItem.Value[0].Value.Equals(mResourceManager.GetString("LATCH_OPTION_YES")))
                                                {
                                                    hexVal[(int)sItem.Key - 1] = (2 + (string.IsNullOrEmpty(extA) ? 0 : extA.Length / 2)).ToString("X2") +
                                                                                 uint.Parse(phraseArray[0]).ToString("X2") + GetLedCode(sItem.Value[2].Value) + extA;
                                                    length += 3 + (string.IsNullOrEmpty(extA) ? 0 : extA.Length / 2);
                                                }
                                            }
                                        }

                                        for (int i = 0; i < config.DisplayLength; i++)
                                        {
                                            if (string.IsNullOrEmpty(hexVal[i]))
                                            {
                                                hexVal[i] = EMPTY_SWITCH_CONFIG;
                                                length += 2;
                                            }
                                        }

                                        var latchComp = length - latchInitLength;
                                        length += AppendConfigLength(BitConverter.GetBytes(UInt16.Parse(confItem.Key + "")), (uint)latchComp, out var hex);
                                        hexData.Append(hex);
                                        hexData.Append(string.Join("", hexVal));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is reported with the field's name first, then rethrown so the caller
                // stops building the hex.
                mConfigurationPlugin.Result(EnumLogLevel.Error, string.Format(mResourceManager.GetString("ERRMSG_INVALID_CONFIG_VALUE"), config.Name), null, true);
                throw e;
            }
        }
    }
}
