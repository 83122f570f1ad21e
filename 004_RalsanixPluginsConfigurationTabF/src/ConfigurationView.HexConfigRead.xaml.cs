/*
 * Moves configuration between the device, a temporary Intel HEX file and this view's configuration
 * sets. ReadConfigData is the write path: once every set validates, the push-button check passes
 * on OCU_MCU devices and the user confirms, it saves the configuration to the temporary file and
 * flattens its data records into the caller's array through ParseHexFile.
 * ReadAndSaveConfigFromDevice is the read path: it fetches the optional master address, SAC
 * address and override blocks, then the main configuration string, and passes them all to
 * ReadHexConfig. ReadHexConfig checks the directory header and CRC, rebuilds each stored set
 * through the combo boxes, then checks the set count and default set.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;
using Ralsanix.Interfaces;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
	/// <summary>
	/// Interaction logic for ConfigurationView.xaml
	/// </summary>
	public partial class ConfigurationView : BaseUserControl, ITabItemFeature
	{
		#region Write Configuration into File on the Disk
		/// <summary>
		/// Name: WriteKeyValue
		/// Function: Write key value pair in file
		/// </summary>
		/// <param name="key">key</param>
		/// <param name="val">value</param>
		/// <returns></returns>
		private void WriteKeyValue(ref XmlTextWriter xml, string key, string val)
		{
			// Emits one element named after key with val as its text, e.g. key "Mode" and val "2"
			// give <Mode>2</Mode>.
			xml.WriteStartElement(key);
			xml.WriteString(val);
			xml.WriteEndElement();
		}
		#endregion

		#region Write Configuration from Hex File
		/// <summary>
		/// Name: ReadConfigData
		/// Function: Read Configuration From Hex File and Parse
		/// </summary>
		/// <param name="fileTmp">Temporary Hex file path</param>
		/// <param name="fileData">Bytes data from Hex File</param>
		private void ReadConfigData(string fileTmp, ref byte[] fileData)
		{
			// If any set fails validation, strError collects what is missing and nothing is
			// written.
			if (ValidateAllConfigSet(out StringBuilder strError) )
			{
				// Only an OCU_MCU device with the box checked gets the extra checks; every other
				// case is allowed below. If McuPushAllow returns false, the RTC check is skipped
				// and the value stays true.
				var allowProcess = PushBtnChecked;
				if (GeneralMethods.DeviceType == ConfigDeviceType.OCU_MCU && allowProcess)
				{
					if (McuPushAllow())
					{
						CheckRtcOrNot(ref allowProcess);
					}
				}
				else
				{
					allowProcess = true;
				}
				if (allowProcess)
				{
					GeneralMethods.CursorAnimation(CursorState.Normal);
					// Answering No returns with fileData left unchanged.
					if (RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("WARNMSG_WRITE"), MessageBoxButton.YesNo, MessageBoxImage.Question, null, true) == MessageBoxResult.No)
					{
						return;
					}
					GeneralMethods.CursorAnimation(CursorState.Wait);
					// fileData comes only from what SaveHexConfig writes to fileTmp, so the save
					// must happen before the read.
					SaveHexConfig(fileTmp);
					var lines = File.ReadAllLines(fileTmp);
					fileData = ParseHexFile(lines);
				}
			}
			else
			{
				GeneralMethods.CursorAnimation(CursorState.Normal);
				// The logged text drops the last two characters of strError, and the dialog shows
				// only the generic message.
				mConfigurationPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERRMSG_CONFIG_MISSING") +
																strError.ToString().Substring(0, strError.Length - 2), displayRequired: true);
				RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("ERRMSG_CONFIG_MISSING"), MessageBoxButton.OK, MessageBoxImage.Error, null, false);
			}
			
		}

		private void CheckRtcOrNot(ref bool allowProcess)
		{
			// An empty reply from the device counts as failure and blocks the write.
			string time = mConfigurationPlugin.GetKeyPressRtc(mDevice as IRtc, 1, 3,
				out string strMessage);
			if (string.IsNullOrEmpty(time))
			{
				allowProcess = false;
				mConfigurationPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERRMSG_RTC_TIME"), displayRequired: true);
			}
			else
			{
				// A failed parse leaves 0, so a missing MCUKeypressDelay setting makes the limit 0
				// and an unreadable time counts as 0.
				UInt32.TryParse(ConfigurationManager.AppSettings["MCUKeypressDelay"], out var delay);
				UInt32.TryParse(time, out var min);
				// Passes only when 0 < min <= delay * 1000. For example, a setting of 5 gives a
				// limit of 5000, so "4200" passes while "6000" or "0" blocks the write.
				if (min == 0 || min > delay * 1000)
				{
					allowProcess = false;
					GeneralMethods.CursorAnimation(CursorState.Normal);
					mConfigurationPlugin.Result(EnumLogLevel.Error, mResourceManager.GetString("ERRMSG_PUSH_BTN"), displayRequired: true);
					RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"), mResourceManager.GetString("ERRMSG_PUSH_BTN"), MessageBoxButton.OK, MessageBoxImage.Error, null, false);
				}
			}
		}
		/// <summary>
		/// Name: ParseHexFile
		/// Function: Parsing Hex File Lines Data and Returning Bytes Array
		/// </summary>
		/// <param name="lines">Hex File Lines</param>
		/// <returns></returns>
		private byte[] ParseHexFile(string[] lines)
		{
			var list = new List<byte>();
			try
			{
				for (var i = 0; i < lines.Length; i++)
				{
					// Takes the two hex digits after the colon as the record's byte count and
					// doubles it into characters, e.g. ":0400000001020304F2" has count 04, so 8
					// characters.
					var byteCount = int.Parse(lines[i].Split(':')[1].Substring(0, 2), System.Globalization.NumberStyles.HexNumber) * 2;
					// Characters 7 and 8 hold the record type. For a type 00 record the data
					// starts at index 9, so the example yields "01020304", which is four bytes.
					if (lines[i].Substring(7, 2).Equals("00"))
					{
						var dataTmp = lines[i].Substring(9, byteCount);
						list.AddRange(GeneralMethods.HexStringToByteArray(dataTmp));
					}
					else if (lines[i].Substring(7, 2).Equals(CONFIG_FORMAT_VERSION))
					{
						// A record whose type equals CONFIG_FORMAT_VERSION ends the scan, and
						// other record types are skipped.
						break;
					}
				}
				return list.ToArray();
			}
			catch (Exception Ex)
			{
				// Any malformed line (no colon, too short, bad hex) lands here, and the caller
				// gets an empty array instead of the bytes parsed so far.
				mConfigurationPlugin.Result(EnumLogLevel.Error, data: Ex.Message, displayRequired: true);
				return new List<byte>().ToArray();
			}
		}

		/// <summary>
		/// Name: ReadAndSaveConfigFromDevice
		/// Function: Read MA Configuration From Device and Save into file
		/// </summary>
		/// <returns></returns>
		private bool ReadAndSaveConfigFromDevice(ref string strMessage)
		{
			bool ret = false;
			// Without the configuration service nothing is read and false is returned.
			if (mConfigurationPlugin.GetConfigService(mDevice))
			{
				string maHex = string.Empty;
				bool allowService;
				// The master address is read only for these device and radio combinations, each
				// matched on the four characters of RadioPartNo starting at ROW_TXT_MARGIN.
				if ((GeneralMethods.DeviceType == ConfigDeviceType.OCU &&
					  GeneralMethods.CurrentDeviceInfo.RadioPartNo.Substring(ROW_TXT_MARGIN, 4).Equals(
						  ESP_OCU_2_4_GHZ_RADIO)) || (supportMasterAddress &&
					  (GeneralMethods.DeviceType == ConfigDeviceType.MCU || GeneralMethods.DeviceType == ConfigDeviceType.OCU_MCU)
					  && GeneralMethods.CurrentDeviceInfo.RadioPartNo.Substring(ROW_TXT_MARGIN, 4).Equals(OCU_MCU_2_4_GHZ_RADIO))
					  || (GeneralMethods.IsDeviceXbmcu() && GeneralMethods.CurrentDeviceInfo.RadioPartNo.Substring(ROW_TXT_MARGIN, 4).Equals(ESP_OCU_2_4_GHZ_RADIO)) 
					  || ((GeneralMethods.IsDeviceCbmcuCanopen() || GeneralMethods.IsDeviceCbmcuJ1939()) && (
					  GeneralMethods.CurrentDeviceInfo.RadioPartNo.Substring(ROW_TXT_MARGIN, 4).Equals(CBMCU_2_4_GHZ_RADIO)
					  || GeneralMethods.CurrentDeviceInfo.RadioPartNo.Substring(ROW_TXT_MARGIN, 4).Equals(ESP_OCU_2_4_GHZ_RADIO)))
					  )
				{
					allowService = true;
				}
				else
				{
					allowService = false;
				}
				// With no optional reads, the result defaults to true. Each optional read that
				// runs must succeed as well.
				ret = true;
				if (allowService)
				{
					// Success needs a non-empty reply and strMessage equal to the localised
					// SUCCESS text. Each later call overwrites strMessage, so the caller sees the
					// message from the last call made.
					maHex = mConfigurationPlugin.GetMasterAddressConfiguration(mDevice,
					EnumComm.Sci, 3, out strMessage);
					ret = !string.IsNullOrEmpty(maHex) && strMessage.Equals(mResourceManager.GetString("SUCCESS"));
				}

				List<string> sacHex = null;
				if (GeneralMethods.DeviceType == ConfigDeviceType.OCU ||
					(supportSacAddress && GeneralMethods.DeviceType == ConfigDeviceType.MCU))
				{
					sacHex = mConfigurationPlugin.GetSACAddresses(mDevice, EnumComm.Sci,
						ROW_TXT_MARGIN - 4, out strMessage);
					// SAC addresses are read for any OCU, and for an MCU only when
					// supportSacAddress is set.
					ret = ret && sacHex != null && strMessage.Equals(mResourceManager.GetString("SUCCESS"));
				}
				List<string> overrideConfig = null;
				if (GeneralMethods.IsDeviceXbmcu() || GeneralMethods.IsDeviceCbmcu())
				{
					if (CanOverrideFrequencyAndMasterAddressSupport())
					{
						overrideConfig = mConfigurationPlugin.GetOverrideConfig(mDevice, EnumComm.Sci,
							ROW_TXT_MARGIN, out strMessage);
						// Only a list of at least three entries is checked against the message. A
						// null or shorter list leaves ret unchanged and is still passed to
						// ReadHexConfig.
						if (overrideConfig != null && overrideConfig.Count >= 3)
						{
							ret = ret && overrideConfig != null && strMessage.Equals(mResourceManager.GetString("SUCCESS"));
						}
					}
				}

				// ret drops to false and becomes true again only after the main configuration is
				// fetched, parsed and saved.
				if (ret)
				{
					ret = false;
					var hexStr = mConfigurationPlugin.GetConfiguration(mDevice, EnumComm.Sci, 2,
						out strMessage);
					if (!string.IsNullOrEmpty(hexStr) && strMessage.Equals(mResourceManager.GetString("SUCCESS")))
					{
						if (ReadHexConfig(hexStr, maHex, sacHex, overrideConfig))
						{
							BtnSave_Click(null, null);
							ret = true;
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Name: ReadHexConfig
		/// Function: To Read Configuration From Hex String
		/// </summary>
		/// <param name="hexData">Configuration Data in Hex</param>
		///  <param name="maHex">Master Address in Hex</param>
		///  <param name="sacHex">SAC Addresses in Hex</param>
		///  <param name="overrideConfig">Override Config in Hex</param>
		/// <returns>True/False</returns>
		private bool ReadHexConfig(string hexData, string maHex, List<string> sacHex, List<string> overrideConfig)
		{
			try
			{
				const EnumLogLevel logLevel = EnumLogLevel.Error;
				// Data starts after the start marker, the format version and ROW_TXT_MARGIN more
				// characters. The eight characters just before this index hold the stored CRC.
				int indexTmp = START_OF_DIR.Length + CONFIG_FORMAT_VERSION.Length + ROW_TXT_MARGIN;
				// The directory is the first DIR_DATA_SIZE characters. Each failed check below
				// logs its own error and falls through to return false.
				if (hexData.Length > DIR_DATA_SIZE)
				{
					string dirData = hexData.Substring(0, DIR_DATA_SIZE);
					if (dirData.Substring(0, START_OF_DIR.Length).Equals(START_OF_DIR))
					{
						// Start Of Dir should Matched
						if (dirData.Substring(START_OF_DIR.Length, CONFIG_FORMAT_VERSION.Length).Equals(CONFIG_FORMAT_VERSION))
						{
							// Format Version should Matched
							uint length = (Convert.ToUInt32(dirData.Substring(START_OF_DIR.Length + CONFIG_FORMAT_VERSION.Length, 2), 16) * 2);
							// The length byte counts bytes and is doubled into hex characters, so
							// 0x10 gives 32 characters ending at indexTmp + 32.
							int dataEndInd = indexTmp + (int)length;
							var dataRest = dirData.Substring(dataEndInd, dirData.Length - dataEndInd);
							// Everything in the directory after the data must be '0' characters.
							if (dataRest.Equals(string.Empty.PadRight(dirData.Length - dataEndInd, '0')))
							{
								//Data CRC Calculation and Verification
								string checkData = dirData.Substring(indexTmp, (int)length);
								string crc = dirData.Substring(indexTmp - 8, 8);
								Crc16Ibm crcTmp = new Crc16Ibm();
								// The CRC32C of the data bytes is formatted as eight hex digits
								// and passed through ReverseHex before it is compared with the
								// stored value.
								uint crcTmp2 = crcTmp.Crc32C(GeneralMethods.HexStringToByteArray(checkData));
								string crcRev = GeneralMethods.ReverseHex(crcTmp2.ToString("X8"));
								if (crc.Equals(crcRev))
								{
									// Data characters 8 to 11 must be "0000". Characters 12-13
									// give the default set number and 14-15 give the total number
									// of sets.
									if ("0000".Equals(checkData.Substring(8, 4)))
									{
										int configSetLength = START_OF_CONFIG_SET.Length + (7 * 2);
										int defaultConfigSet = 0;
										uint configTotal = Convert.ToUInt32(checkData.Substring(10 + 4, 2), 16);
										uint configSetItemDef = Convert.ToUInt32(checkData.Substring(8 + 4, 2), 16);
										int dataTmpLengthTmp = 4;
										uint startAddressOfData =
											Convert.ToUInt32(START_HEX_DATA_ADDRESS_SET1, 16);
										for (var j = 0; j < CONFIG_SET_MAX; j++)
										{
											// Slot j is the four characters at 16 + 4j. After
											// ReverseHex, "0000" marks an unused slot.
											var dataTmp = GeneralMethods.ReverseHex(checkData.Substring((12 + 4) + (j * dataTmpLengthTmp), dataTmpLengthTmp));
											if (!dataTmp.Equals("0000"))
											{
												var configName = mResourceManager.GetString("TEXT_CONFIG_SET") +
																 "_" + (j + 1);
												// Subtracting the base address gives a byte offset.
												// For example, 0x0140 with a base of 0x0100 gives
												// 64, which is 128 hex characters into the set area.
												var start = (int)(Convert.ToUInt32(dataTmp, 16) - startAddressOfData);
												// The set header gives a length (four characters at
												// offset 4, through ReverseHex) and a parent number
												// (two characters at offset 8). Parent 0 means the
												// set is its own parent.
												var startAddress = (int)Convert.ToUInt32(GeneralMethods.ReverseHex(hexData.Substring(512 + (start * 2) + 4, 4)), 16);
												var configSetItemParentDef = (int)Convert.ToUInt32(hexData.Substring(512 + (start * 2) + 8, 2), 16);
												if (configSetItemDef == j + 1)
												{
													defaultConfigSet = configSetItemParentDef;
												}
												var parentConfigName = configSetItemParentDef == 0 ? configName : mResourceManager.GetString("TEXT_CONFIG_SET") + "_" + configSetItemParentDef;
												// The set text is twice the header length plus
												// START_OF_CONFIG_SET and a fourteen-character
												// header.
												var configSet = hexData.Substring(DIR_DATA_SIZE + (start * 2), (startAddress * 2) + configSetLength);
												// The working configuration is cleared and reloaded
												// for each set. A set that fails here or in
												// ValidateConfigSet is skipped and the loop goes on.
												if (CleanConfig() && ConfigGeneralMethods.LoadConfigFile(string.Empty, false))
												{
													if (ValidateConfigSet(configSet, maHex, sacHex, overrideConfig, j+1, out List<string> configItems) && LoadConfigParam(false))
													{
														read = true;
														SaveConfigAfterRead(configName, parentConfigName, configItems);
														var inD = j;
														// Setting SelectedIndex to the index it already has
														// raises no selection change, so the set is loaded
														// and saved directly. A failed load ends the whole
														// read with false.
														if (cmb_ConfigSet.SelectedIndex == inD)
														{
															if (LoadSavedConfigSet(true, false))
															{
																BtnSave_Click(null, null);
															}
															else
															{
																read = true;
																return false;
															}
														}
														else
														{
															// setDefault is true only while the fields are
															// cleared and the selection moves to this set.
															setDefault = true;

															FieldList.ForEach(f => f.IsSelected = false);
															FieldList.ForEach(f => f.Value = string.Empty);
															cmb_ConfigSet.SelectedIndex = inD;
															setDefault = false;
														}
														// Combo indexes are zero-based, so parent number p
														// maps to index p - 1.
														cmb_ParentConfigSet.SelectedIndex = configSetItemParentDef == 0 ? inD : configSetItemParentDef - 1;
													}
												}

											}
										}
										// The header's default set is selected next, calling
										// SetSelectedConfig directly if it is already shown. Its
										// parent comes from defaultConfigSet, which was captured
										// in the loop.
										var inD1 = (int)configSetItemDef - 1;
										read = true;

										if (cmb_ConfigSet.SelectedIndex == inD1)
										{
											SetSelectedConfig(cmb_ConfigSet.SelectedItem.ToString(), cmb_ConfigSet.SelectedItem.ToString(), true);
										}
										else
										{
											cmb_ConfigSet.SelectedIndex = inD1;
										}
										cmb_DefaultConfigSet.SelectedIndex = inD1;
										cmb_ParentConfigSet.SelectedIndex = defaultConfigSet == 0 ? inD1 : defaultConfigSet - 1;
										// The read succeeds only if the loaded set count equals
										// the header total and the default set exists.
										if (ConfigGeneralMethods.ConfigParamSet.Count != (int)configTotal)
										{
											mConfigurationPlugin.Result(logLevel, mResourceManager.GetString("ERRMSG_INVALID_TOTAL_CONFIG"), displayRequired: true);
										}
										else if (!ConfigGeneralMethods.ConfigParamSet.ContainsKey(mResourceManager.GetString("TEXT_CONFIG_SET") + "_" + configSetItemDef))
										{
											mConfigurationPlugin.Result(logLevel, mResourceManager.GetString("ERRMSG_INVALID_DEF_CONFIG"), displayRequired: true);
										}
										else
										{
											SetDefaultConfig(mResourceManager.GetString("TEXT_CONFIG_SET") + "_" + configSetItemDef);
											return true;
										}
									}
									else
									{
										mConfigurationPlugin.Result(logLevel, mResourceManager.GetString("ERRMSG_MISMATCH_LUP_TBL_ADDRESS"), displayRequired: true);
									}
								}
								else
								{
									mConfigurationPlugin.Result(logLevel, mResourceManager.GetString("ERRMSG_INVALID_DIR_CRC"), displayRequired: true);
								}
							}
							else
							{
								mConfigurationPlugin.Result(logLevel, mResourceManager.GetString("ERRMSG_INVALID_DIR_DATA"), displayRequired: true);
							}
						}
						else
						{
							mConfigurationPlugin.Result(logLevel, mResourceManager.GetString("ERRMSG_MISMATCH_FORMAT_VERSION"), displayRequired: true);
						}
					}
					else
					{
						mConfigurationPlugin.Result(logLevel, mResourceManager.GetString("ERRMSG_MISMATCH_DIR_START"), displayRequired: true);
					}
				}
				else
				{
					mConfigurationPlugin.Result(logLevel, mResourceManager.GetString("ERRMSG_INVALID_CONFIG_DATA"), displayRequired: true);
				}
			}
			catch (Exception Ex)
			{
				// Exceptions, such as a substring running past the end of a short string, are
				// logged and false is returned.
				mConfigurationPlugin.Result(EnumLogLevel.Error, data: string.Empty, ex: Ex);
			}
			return false;
		}
		#endregion
	}
}
