/*
 * Writes every configuration set to the given file as Intel HEX text records, doing the work in
 * two passes. The first pass goes through the sets in ConfigParamSet. For each set it builds a
 * payload of the encoded field values, puts a length, parent-config and CRC prefix in front of it,
 * and writes the result to a temporary file as data records, noting where in the address space
 * each set starts. The second pass writes a header to the target file. The header holds the total
 * data length, the default set, the set count and the start addresses of the sets. After the
 * header, the records from the temporary file are copied in. The temporary file is deleted whether
 * or not the save succeeds.
 */
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Text;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    public partial class ConfigurationView : BaseUserControl, ITabItemFeature, IFeature
    {

        /// <summary>
        /// Save event to save the configuration to hex file    
        /// </summary>
        /// <param name="fileName"></param>
        private void SaveHexConfig(string fileName)
        {
            // Holds the key of the set being encoded, so that an error logged in the catch block
            // names the set that failed.
            string filePath = string.Empty;
            List<ConfigFieldsItem> configFieldsItems = new List<ConfigFieldsItem>();
            // This is a relative path, so it resolves against the process's current working
            // directory, and StreamWriter overwrites any file already there.
            const string TEMP_HEX_FILE_PATH = "TempConfig.hex";
            /*To save the Config 1, 2, 3, 4, 5 etc*/
            try
            {
                /*Local Variable Declaration*/
                string[] hexAddress = new string[CONFIG_SET_MAX];
                // The same instance is later reused to compute the header CRC.
                Crc16Ibm objHexFile = new Crc16Ibm();
                int configLength = 0;
                /*To avoid the storing the config Length > 16*/
                int loop = 0;
                // Counts the bytes of the current set's payload, not its hex characters. It is
                // reset for each set and written into that set's prefix.
                long configOCLength = 0;
                // Accumulates the current set's payload as a hex string. It is cleared at the
                // start of each set.
                StringBuilder configValue = new StringBuilder();
                // Carries hex characters that did not fill a whole record at the end of one set.
                // They are prepended to the next set, so records run on from set to set without a
                // gap.
                string originalHexLine = string.Empty;
                /*Temporary Hex line*/
                string hexLine = string.Empty;
                /*Temporary Hex line*/
                string hexData = string.Empty;
                // Running record address. After every data record it is advanced by that record's
                // byte count, so at the end it marks the end of the data.
                string address = START_HEX_DATA_ADDRESS_SET1;
                #region Write hex file in temp hex file
                // First pass: the config records go to a temporary file because the header, which
                // is written first in the final file, needs the total data length and the set
                // addresses known only after every set has been encoded.
                using (StreamWriter sw = new StreamWriter(TEMP_HEX_FILE_PATH))
                {
                    // Counts down as sets are processed. It reaches 0 on the last set, where a
                    // partial trailing record must be written instead of carried over.
                    int totalLoop = ConfigGeneralMethods.ConfigParamSet.Count;
                    foreach (KeyValuePair<string, List<ConfigFieldsItem>> item in ConfigGeneralMethods.ConfigParamSet)
                    {
                        filePath = item.Key;
                        totalLoop -= 1;
                        configValue.Clear();
                        configOCLength = 0;

                        // The slot comes from the number after the first '_' in the key, so "X_3"
                        // fills index 2. A key with no '_', or a number above CONFIG_SET_MAX,
                        // throws and ends the save. The start address skips over the carried-over
                        // characters, which are written before this set's own bytes.
                        hexAddress[int.Parse(item.Key.Split('_')[1]) - 1] = string.IsNullOrEmpty(originalHexLine) ?
                            address : GeneralMethods.AddHex(address, (originalHexLine.Length / 2).ToString("X4"));

                        configFieldsItems = new List<ConfigFieldsItem>();
                        // Fields are encoded in ascending Id order, and that order sets the byte
                        // layout of the payload.
                        configFieldsItems = item.Value.OrderBy(c => c.Id).ToList();
                        foreach (var data in configFieldsItems)
                        {
                            // A selected item with Id 580 is written as a group: its own id/length
                            // prefix and value come first, followed by derived items for its
                            // children 590, 600 and 610.
                            if (data.Id == 580 && data.IsSelected)
                            {
                                configValue.Append(ClubIdLengthValue(data, ref configOCLength));
                                // Substring(2) drops the first two characters of the stored value
                                // before it goes through ReverseHex.
                                configValue.Append(GeneralMethods.ReverseHex(data.Value.Substring(2)));

                                // Children with any other key are ignored. Each child is wrapped
                                // on its own in a one-entry dictionary, so the derived item only
                                // sees its own sub-options.
                                foreach (KeyValuePair<uint, Dictionary<uint, List<ConfigFieldsItem>>> child in data.ChildConfig)
                                {
                                    ConfigFieldsItem derivedChild = null;
                                    Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>> childConfig = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>
                                        {
                                            { child.Key, child.Value }
                                        };
                                    if (child.Key == 590 ||
                                        child.Key == 600 ||
                                        child.Key == 610)
                                    {
                                        // The derived item copies iteration, selection, type and
                                        // length from the parent 580 item, but takes the child's
                                        // key as its Id.
                                        derivedChild = new ConfigFieldsItem()
                                        {
                                            Id = child.Key,
                                            Iteration = data.Iteration,
                                            IsSelected = data.IsSelected,
                                            ControlType = data.ControlType,
                                            DataType = data.DataType,
                                            DisplayLength = data.DisplayLength,
                                            Length = data.Length,
                                            ChildConfig = childConfig,
                                            ExtConfig = new Dictionary<uint, Dictionary<uint, List<ConfigFieldsItem>>>()
                                        };

                                        if (derivedChild != null)
                                        {
                                            /*Latch option OC*/
                                            if (child.Key == 600)
                                            {
                                                // Rounds the bit length up to whole bytes: a Length
                                                // of 10 gives 10/8 = 1 with remainder 2, so 2 bytes
                                                // and 16 bits.
                                                uint value = derivedChild.Length / 8;
                                                value = (derivedChild.Length % 8 == 0) ? value : value + 1;
                                                BitArray latchLogic = new BitArray((int)value * 8);
                                                List<ConfigFieldsItem> activeLatch = new List<ConfigFieldsItem>();
                                                // Bit packing only happens when entry 0 is a single
                                                // combo control. Otherwise the derived item is
                                                // encoded with its child entries unchanged.
                                                if (childConfig[derivedChild.Id].TryGetValue(0, out activeLatch) &&
                                                    activeLatch.Count == 1 &&
                                                    activeLatch[0].ControlType == ConfigControlType.Combo)
                                                {
                                                    /*write all latch switch values*/
                                                    for (uint i = 0; i < value * 8; i++)
                                                    {
                                                        // Bit i is taken from entry i+1. A missing entry, or
                                                        // a bit past the defined entries up to the byte
                                                        // boundary, stays 0.
                                                        if (childConfig[derivedChild.Id].ContainsKey(i + 1) &&
                                                            childConfig[derivedChild.Id].TryGetValue(i + 1, out activeLatch))
                                                        {
                                                            // A bit is set only when the entry's value matches
                                                            // the localized "LATCH_OPTION_YES" resource string.
                                                            latchLogic[(int)i] = activeLatch[0].Value.ToString().Equals(mResourceManager.GetString("LATCH_OPTION_YES"));
                                                        }
                                                        else
                                                        {
                                                            latchLogic[(int)i] = false;
                                                        }
                                                    }
                                                    var bits = new byte[value];
                                                    // BitArray.CopyTo puts bit 0 in the lowest bit of
                                                    // byte 0, bit 8 in the lowest bit of byte 1, and so
                                                    // on.
                                                    latchLogic.CopyTo(bits, 0);
                                                    // The packed bytes replace the value with an
                                                    // "0x"-prefixed hex string, and ChildConfig is
                                                    // cleared so the packed form is what gets encoded.
                                                    derivedChild.Value = "0x" + GeneralMethods.ReverseHex(GeneralMethods.ByteArrayToHexString(bits));
                                                    derivedChild.ChildConfig = null;
                                                }
                                            }
                                            PrepareConfigHex(item, configFieldsItems, derivedChild, ref configValue, ref configOCLength);
                                        }
                                    }
                                }
                                // Skips the general handling below, so the 580 item is not encoded
                                // a second time.
                                continue;
                            }
                            else if (data.Id == 721 ||
                                data.Id == 722 ||
                                data.Id == 723)
                            {
                                // Ids 721–723 ignore their stored value and are recomputed from
                                // the country and edition combos currently selected on screen
                                // together with the set's range code. If either combo is not
                                // found, nothing is written for the item.
                                var countryObject = (System.Windows.Controls.ComboBox)FindName(mResourceManager.GetString("CTRL_VALUE") + COUNTRY_ID);
                                var editionObject = (System.Windows.Controls.ComboBox)FindName(mResourceManager.GetString("CTRL_VALUE") + EDITION_ID);
                                if (countryObject != null &&
                                    editionObject != null)
                                {
                                    string clubValue = string.Empty;
                                    var rangeCodeValue = item.Value.Find(c => c.Id == RANGE_ID);
                                    var countryValue = (countryObject.SelectedItem as ChannelCommonStruct)?.Value.ToString();
                                    var editionValue = (editionObject.SelectedItem as ChannelCommonStruct)?.Value.ToString();
                                    // Looks up country, then edition, then range code. A country
                                    // or edition with no match throws from First. A range code
                                    // with no match yields null, which then fails when the band
                                    // strings are read.
                                    var freqRangeDetails = ConfigGeneralMethods.FrequencyChannelSet.
                                        First(x => x.Key.Value.Equals(countryValue)).
                                        Value.First(x => x.Key.Value.Equals(editionValue)).
                                        Value.FirstOrDefault(x => x.Key.Code.ToString() == rangeCodeValue.Value).
                                        Value;
                                    switch (data.Id)
                                    {
                                        case 721:
                                            // Band strings are parsed with the invariant culture
                                            // and multiplied by 1,000,000, so "433.05" becomes
                                            // 433050000.
                                            var startFreq = double.Parse(freqRangeDetails.StartBand, CultureInfo.InvariantCulture) * 1000000;
                                            data.Value = startFreq.ToString();
                                            break;
                                        case 722:
                                            var stopFreq = double.Parse(freqRangeDetails.StopBand, CultureInfo.InvariantCulture) * 1000000;
                                            data.Value = stopFreq.ToString();
                                            break;
                                        case 723:
                                            var channelSpacing = double.Parse(freqRangeDetails.ChannelSp, CultureInfo.InvariantCulture) * 1000000;
                                            data.Value = channelSpacing.ToString();
                                            break;
                                    }
                                    // Writes the id/length prefix and then the value as an
                                    // unsigned integer with Length*2 hex digits, so a Length of 4
                                    // gives 8 digits.
                                    var configHexData = ClubIdLength(data, ref clubValue, ref configOCLength);
                                    configValue.Append(configHexData);
                                    var idStringFormat = "X" + (data.Length * 2);
                                    // data.Value was produced by double.ToString(), so uint.Parse
                                    // throws if the scaled number has a fractional part or does
                                    // not fit in a uint.
                                    String configIdHexValue = GeneralMethods.ReverseHex((uint.Parse(data.Value)).ToString(idStringFormat));
                                    configValue.Append(configIdHexValue);
                                    configOCLength += data.Length;
                                }
                                continue;
                            }
                            else if (data.Id != PROGRAM_TYPE_ID && data.Id != JOYSTICK_ID && data.Id != 2528 &&
                                data.Id != FCFS_TIMED_RELEASE_ID && data.Id != FCFS_RELEASE_SWITCH_ID ||
                                data.Id == FCFS_RELEASE_SWITCH_ID && data.Visible == 0x00 && data.IsSelected ||
                                data.Id == FCFS_RELEASE_SWITCH_ID && data.Visible != 0x00 &&
                                !string.IsNullOrEmpty(data.Value))
                            {
                                // Runs for every Id except PROGRAM_TYPE_ID, JOYSTICK_ID, 2528,
                                // FCFS_TIMED_RELEASE_ID and FCFS_RELEASE_SWITCH_ID.
                                // FCFS_RELEASE_SWITCH_ID is also let through when it is selected
                                // with Visible 0, or has a value with Visible non-zero.
                                PrepareConfigHex(item, configFieldsItems, data, ref configValue, ref configOCLength);
                            }
                            // The joystick follows the same visibility rule, but its value is
                            // appended as stored instead of going through PrepareConfigHex.
                            if (data.Id == JOYSTICK_ID &&
                                (data.Visible == 0x00 && data.IsSelected ||
                                data.Visible != 0x00 && !string.IsNullOrEmpty(data.Value)))
                            {
                                string clubValue = string.Empty;
                                configValue.Append(this.ClubIdLength(data, ref clubValue, ref configOCLength));
                                configValue.Append(data.Value);
                                configOCLength += data.Length;
                            }
                        }

                        #region Unknown Config Parameter Writing....
                        // Raw hex stored for parameters this tool does not recognise is appended
                        // after the known fields, and it adds one byte of length for every two
                        // characters.
                        if (ConfigGeneralMethods.UnknownConfigParamSet.Count > 0 && ConfigGeneralMethods.UnknownConfigParamSet.ContainsKey(item.Key)
                            && !string.IsNullOrEmpty(ConfigGeneralMethods.UnknownConfigParamSet[item.Key][0]))
                        {
                            configValue.Append(ConfigGeneralMethods.UnknownConfigParamSet[item.Key][0]);
                            configOCLength += ConfigGeneralMethods.UnknownConfigParamSet[item.Key][0].Length / 2;
                        }
                        #endregion

                        // Set prefix: START_OF_CONFIG_SET, the payload byte length as four hex
                        // digits, the parent config as two, and the payload CRC as eight, with the
                        // length and CRC passed through ReverseHex.
                        hexLine = START_OF_CONFIG_SET;
                        hexLine += GeneralMethods.ReverseHex(configOCLength.ToString("X4"));
                        hexLine += GetParentConfig(item.Key).ToString("X2");

                        objHexFile = new Crc16Ibm();
                        // The CRC covers only the payload, not the prefix in front of it.
                        hexLine += GeneralMethods.ReverseHex(objHexFile.Crc32C(GeneralMethods.HexStringToByteArray(configValue.ToString())).ToString("X8"));
                        hexLine += configValue;
                        // Characters left over from the previous set go before this set's prefix,
                        // and then the carry is cleared.
                        hexLine = originalHexLine + hexLine;
                        originalHexLine = string.Empty;
                        loop = 0;
                        // Cuts the line into records of OCU_SWITCH_COUNT hex characters each,
                        // which is half that many bytes. Only the final piece can be shorter.
                        for (; loop < hexLine.Length; loop += OCU_SWITCH_COUNT)
                        {
                            configLength = ((loop + OCU_SWITCH_COUNT) <= hexLine.Length) ? OCU_SWITCH_COUNT :
                                        hexLine.Length - loop;
                            // Each record is ":" followed by the byte count, the address, type 00
                            // and the data, and ends with the checksum from GetChecksum.
                            if (configLength == OCU_SWITCH_COUNT || totalLoop == 0)
                            {
                                hexData = ((configLength / 2)).ToString("X2") + address + "00" +
                                    hexLine.Substring(loop, (configLength));
                                sw.WriteLine(":" + hexData + GeneralMethods.GetChecksum(hexData));
                                address = GeneralMethods.AddHex(address, (configLength / 2).ToString("X4"));
                            }
                            else
                            {
                                // A short final piece of any set but the last is kept back and
                                // written at the start of the next set.
                                originalHexLine = hexLine.Substring(loop, (configLength));
                            }
                        }
                    }
                    // End-of-file record. It ends up in the final file after the header because
                    // the temporary file is copied in line by line.
                    sw.WriteLine(":00000001FF");
                }
                #endregion
                filePath = string.Empty;
                #region Write hex file in permanent hex file
                // Number of data bytes written, found from the distance between the final running
                // address and the data start address.
                uint hexDataLength = (Convert.ToUInt32(address, 16) - Convert.ToUInt32(START_HEX_DATA_ADDRESS_SET1, 16));

                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    /*Local Variables */
                    string headerValue = string.Empty;
                    /*To store the header once*/
                    #region Header value....
                    headerValue += "A96701";
                    // The set count is written into the header as two hex digits.
                    var configCount = ConfigGeneralMethods.ConfigParamSet.Count;
                    var configLength_3 = 248; //Sets to 248 Ocu Switch
                    headerValue += ((int)configLength_3).ToString("X2");

                    // The dynamic part of the header is built separately because its CRC is
                    // written in front of it.
                    StringBuilder headerDynValue = new StringBuilder();
                    headerDynValue.Append(GeneralMethods.ReverseHex(hexDataLength.ToString("X8")));
                    headerDynValue.Append("0000"); /*OCU Switch Length added 2 bytes mandatory*/
                    // The selected combo index is zero-based and is stored one-based, so index 0
                    // is written as "01".
                    headerDynValue.Append((cmb_DefaultConfigSet.SelectedIndex + 1).ToString("X2"));
                    headerDynValue.Append(configCount.ToString("X2"));
                    // Writes one address for each of the CONFIG_SET_MAX slots in slot order. A
                    // slot whose set is absent is written as "0000".
                    foreach (string initialAddress in hexAddress)
                    {
                        headerDynValue.Append(string.IsNullOrEmpty(initialAddress) ?
                            "0000" : GeneralMethods.ReverseHex(initialAddress));
                    }
                    // Header layout: the fixed bytes and 248, then the CRC of the dynamic part,
                    // then the dynamic part itself.
                    headerValue += GeneralMethods.ReverseHex(objHexFile.Crc32C(GeneralMethods.HexStringToByteArray(headerDynValue.ToString())).ToString("X8"));
                    headerValue += headerDynValue?.ToString();
                    #endregion
                    /*End of Header Local Variable Declaration */
                    address = START_HEX_DATA_ADDRESS;
                    // Header records start at START_HEX_DATA_ADDRESS, a different address from the
                    // config data.
                    for (loop = 0; loop < headerValue.Length; loop += OCU_SWITCH_COUNT)
                    {

                        configLength = ((loop + OCU_SWITCH_COUNT) <= headerValue.Length) ?
                            OCU_SWITCH_COUNT : headerValue.Length - loop;
                        var data = headerValue.Substring(loop, configLength);
                        // A short last header record is padded with '0' to full length, unlike the
                        // config data, whose last record is left short.
                        if (configLength != OCU_SWITCH_COUNT)
                        {
                            configLength = OCU_SWITCH_COUNT;
                            data = data.PadRight(OCU_SWITCH_COUNT, '0');
                        }
                        hexData = (configLength / 2).ToString("X2") + address + "00" + data;
                        sw.WriteLine(":" + hexData + GeneralMethods.GetChecksum(hexData));
                        address = GeneralMethods.AddHex(address, (configLength / 2).ToString("X4"));
                    }
                    // Copies the temporary records after the header. Copying stops at the first
                    // empty line or at the end of the file.
                    using (StreamReader sr = new StreamReader(TEMP_HEX_FILE_PATH))
                    {
                        string hexValue = sr.ReadLine();
                        // The loop ends on null at end of file, and also on an empty line.
                        while (!string.IsNullOrEmpty(hexValue))
                        {
                            sw.WriteLine(hexValue);
                            hexValue = sr.ReadLine();
                        }
                    }
                }
                #endregion
                return;
            }
            catch (Exception ex)
            {
                // Logs the message together with the current set key, which is empty once the
                // first pass is done, and then logs the exception itself.
                mConfigurationPlugin.Result(EnumLogLevel.Error, ex.Message + " : " + filePath, null, true);
                mConfigurationPlugin.Result(EnumLogLevel.Error, string.Empty, ex, false);
                // Rethrows after logging so the caller still sees the failure.
                throw;
            }
            finally
            {
                // Removes the temporary file whether the save succeeded or failed, so a later save
                // starts without a leftover file.
                if (File.Exists(TEMP_HEX_FILE_PATH))
                    File.Delete(TEMP_HEX_FILE_PATH);

                /* Order by required. Don't touch this*/
                configFieldsItems = configFieldsItems.OrderBy(c => c.MasterType).GroupBy(g => g.MasterType)
                    .SelectMany(g => g.OrderBy(x => x.MasterType).ThenBy(x => x.DisplayGroup).ThenBy(x => x.Id)).ToList();
            }
        }
    }
}
