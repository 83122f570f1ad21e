/*
 * Parses a hex-encoded configuration string into the page structures of a ConfigFieldsItem. In
 * each structure, key 0 is a field template and higher keys are filled copies of it. One cursor,
 * dataCounter, counts hex characters and is passed by ref, so every header, length byte and value
 * read also moves the caller's position. Headers are four hex characters passed through
 * ReverseHex: the last three digits give an id, the first gives a size, and a size of F adds a
 * size byte. Each item goes to SetCheckboxData, to a paged child read with empty-page trimming, or
 * to a ChId chain read.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Ralsanix.Common;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Device;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using Newtonsoft.Json;
using ObjectsComparer;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using Encoding = System.Text.Encoding;
using TextBoxBase = System.Windows.Controls.Primitives.TextBoxBase;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
	/// <summary>
	/// Interaction logic for ConfigurationView.xaml.
	/// </summary>
	public partial class ConfigurationView
	{
		/// <summary>
		/// Validates the switch relay configuration.
		/// </summary>
		/// <param name="configData">The configuration data.</param>
		/// <param name="hs_AB_X_Support">if set to <c>true</c> [hs_ab_x_support].</param>
		/// <param name="cfgSize">Size of the configuration.</param>
		/// <param name="hexId">The hex identifier.</param>
		/// <param name="cfsize">The cfsize.</param>
		/// <param name="paramId">The parameter identifier.</param>
		/// <param name="idSkip">The identifier skip.</param>
		/// <param name="dataCounter">The data counter.</param>
		/// <param name="deviceConfigItem">The device configuration item.</param>
		private void ValidateSwitchRelayConfig(string configData,
												bool hs_AB_X_Support,
												string cfgSize,
												string hexId,
												uint cfsize,
												uint paramId,
												uint idSkip,
												ref uint dataCounter,
												ref ConfigFieldsItem deviceConfigItem)
		{
			// Id 580, and items whose Id equals their first child key, skip SetCheckboxData. Every
			// other item is passed to it first, together with dataCounter by ref.
			if (deviceConfigItem.Id != 580)
			{
				if (!(deviceConfigItem.ChildConfig != null && deviceConfigItem.Id == deviceConfigItem.ChildConfig?.ElementAt(0).Key))
				{
					SetCheckboxData(deviceConfigItem, configData, ref dataCounter, cfsize);
				}
			}

			// This paged branch runs for an item that is its own first child key, or for Id 600.
			// Every path through it returns, so the ChId-chain branch at the end never runs for
			// these items.
			if (deviceConfigItem.ChildConfig != null && (deviceConfigItem.Id == deviceConfigItem.ChildConfig?.ElementAt(0).Key || deviceConfigItem.Id == 600))
			{
				// Only the length of this array matters: it sets how many pages the loop below
				// reads. That is DisplayLength normally and 1 for the stop structure.
				String[] allPageData = new String[deviceConfigItem.DisplayLength];
				// Page keys start at 1 because key 0 holds the template.
				UInt32 counter = 1;
				// These snapshots are filled during the child loop and written back afterwards.
				// The 602 pass enumerates tempLatchPage, so the 601 child must be enumerated
				// before 602.
				Dictionary<UInt32, List<ConfigFieldsItem>> tempLatchPage = null;
				Dictionary<UInt32, List<ConfigFieldsItem>> tempStopPage = null;
				Dictionary<UInt32, List<ConfigFieldsItem>> tempStatusPage = null;
				Dictionary<UInt32, List<ConfigFieldsItem>> tempContinuousEventModePage = null;
				Dictionary<UInt32, List<ConfigFieldsItem>> strucForChIds;

				// For HS Parameter, the ChId2 status comes before ChId3. But for other devices (HPA and HS2) the Ch2 status comes after. So need to adopt accordingly
				if (deviceConfigItem.Id == 600)
				{
					// The comparison is strict, so with exactly four characters left the header is
					// treated as absent and the method returns.
					if ((dataCounter + 4) < configData.Length)
					{
						var statusChIdHexCode =
							GeneralMethods.ReverseHex(
								configData.Substring((int)dataCounter, 4));
						// A header reading 3259 gives id 0x259, which is 601, and size 3.
						var hu32CMid = Convert.ToUInt32("0" + statusChIdHexCode.Substring(1, 3), 16);
						var _u32Sizes = Convert.ToUInt32("0" + statusChIdHexCode.Substring(0, 1), 16);
						if (hu32CMid == 601)
						{
							strucForChIds = deviceConfigItem.ChildConfig[601];
							// An F size digit means one extra size byte follows, so the header
							// takes six characters instead of four.
							dataCounter += (uint)(statusChIdHexCode[0].Equals('F')
													? 6
													: 4);
						}
						else
						{
							// This is no status id data, so return without processing
							return;
						}
					}
					else
					{
						// This is no status id data, so return without processing
						return;
					}
				}
				else
				{
					strucForChIds = deviceConfigItem.ChildConfig[deviceConfigItem.Id];
				}

				foreach (var cf in deviceConfigItem.ChildConfig)
				{
					// HPA devices never process the 610 child.
					if (!(GeneralMethods.DeviceType == ConfigDeviceType.DeviceHpa && cf.Key == 610))
					{
						// The stop structure has a single page, stored under key 0 because counter
						// restarts at 0. strucForChIds stays on this structure for any later
						// children.
						if (cf.Key == STOP_SWITCH_ID)
						{
							strucForChIds = deviceConfigItem.ChildConfig[STOP_SWITCH_ID];
							allPageData = new String[1];
							counter = 0;
						}

						// Continuous Mode Event = Should be treated as Checkbox control
						if (cf.Key == 602)
						{
							// The byte count rounds up: Length 12 gives 1 + 1 = 2 bytes, and
							// Length 16 gives exactly 2.
							var hDataLength = (deviceConfigItem.Length / 8);
							hDataLength = (deviceConfigItem.Length % 8) == 0 ? hDataLength : hDataLength + 1;

							var statusData = String.Empty;
							// paramId is the argument, or the id peeked after an earlier child's
							// pages. Only when it is 602 are checkbox bytes read from the data.
							if (paramId == 602)
							{
								var configInBytes =
									GeneralMethods.HexStringToByteArray(configData.Substring((int)dataCounter, (int)cfsize * 2));
								dataCounter = dataCounter + (cfsize * 2);
								foreach (var configByte in configInBytes)
								{
									// Each byte becomes eight bits with bit 0 first, so character
									// k-1 belongs to page k. For example, 0x05 gives 00000101,
									// reversed to 10100000, which marks pages 1 and 3.
									var bits = Convert.ToString(configByte, 2).PadLeft(8, '0').ToCharArray();
									Array.Reverse(bits);
									statusData += new String(bits);
								}
							}
							else
							{
								// No data, assume all zero in the checkbox
								statusData = String.Empty.PadRight((int)(hDataLength * 8), '0');
							}

							tempContinuousEventModePage = deviceConfigItem.ChildConfig[602];

							// Only pages that survived the latch trim get a checkbox page. Add
							// requires that those keys are not already in the 602 structure.
							foreach (var keyValue in tempLatchPage)
							{
								if (keyValue.Key != 0x00)
								{
									var firstLself = new List<ConfigFieldsItem>();
									var content = tempContinuousEventModePage.First(c => c.Key == 0x00);
									foreach (var firstL in content.Value)
									{
										firstLself.Add(new ConfigFieldsItem()
										{
											PairKey = firstL.PairKey,
											Id = firstL.Id,
											DataType = firstL.DataType,
											ControlType = firstL.ControlType,
											Length = firstL.Length,
											DisplayLength = firstL.DisplayLength,
											MinValue = firstL.MinValue,
											MaxValue = firstL.MaxValue,
											MinLength = firstL.MinLength,
											MaxLength = firstL.MaxLength,
											Name = firstL.Name,
											Value = statusData[(int)keyValue.Key - 1] == '0' ? BOOL_FALSE_VALUE : BOOL_TRUE_VALUE
										});
									}

									tempContinuousEventModePage.Add(keyValue.Key, firstLself);
								}
							}
						}
						else
						{
							foreach (var page in allPageData)
							{
								// Each page starts with a count byte. The whole template is read
								// once per count, and a field's repeated values are joined with
								// commas in decimal.
								var lengthInbyte = Convert.ToInt32(configData.Substring((int)dataCounter, 2), 16);
								dataCounter += 2;
								var hex = new List<string>();
								for (var i = 0; i < lengthInbyte; i++)
								{
									var index = 0;

									var content = strucForChIds.First(c => c.Key == 0x00);
									foreach (var firstL in content.Value)
									{
										// Label fields read no data but keep an empty slot so that
										// positions in hex line up with template fields.
										if (firstL.Name.Equals(mResourceManager.GetString("TEXT_LABEL")))
										{
											// skip
											if(hex.Count <= index)
											{
												hex.Add(string.Empty);
											}
											index++;
											continue;
										}

										var pairkeyCount = content.Value.Count(c => c.PairKey.Equals(firstL.PairKey));

										// Fields sharing a PairKey split its Length, with an odd
										// count reduced by one first. Length 2 with two fields
										// reads 1 byte (2 characters) each; Length 4 with three
										// fields reads 2 bytes each.
										var widthToRead = (float)firstL.Length / ((pairkeyCount % 2 == 0) ? pairkeyCount : pairkeyCount - 0x01);
										widthToRead *= 2;

										// The slot already exists when an earlier repetition
										// created it, so the new value is appended after a comma.
										if (hex.Count >= index + 0x01)
										{
											hex[index] += "," + Convert.ToUInt32(configData.Substring((int)dataCounter, (int)widthToRead), 16);
										}
										else
										{
											hex.Add(Convert.ToUInt32(configData.Substring((int)dataCounter, (int)widthToRead), 16).ToString());
										}

										dataCounter += (uint)widthToRead;
										index++;
									}
								}

								var j = 0;
								var structValues = new List<ConfigFieldsItem>();
								var hexKeyValue = strucForChIds.First(c => c.Key == 0x00);
								foreach (var x in hexKeyValue.Value)
								{
									// Byte fields not equal to BIT_BYTE_FF are raised by 6 when
									// parameter 500 has a value not starting with the
									// standard-mode option. UInt16.Parse needs the slot to hold a
									// single number, not a comma list.
									if (x.Name.EndsWith(mResourceManager.GetString("STR_BYTE2")) || x.Name.EndsWith(mResourceManager.GetString("BYTE")))
									{
										if (!hex.ElementAt(j).Equals(BIT_BYTE_FF))
										{
											// HS Stage Adjustment when not in Standard Mode
											if (Ralsanix.Common.ConfigGeneralMethods.ConfigParamItems.Any(f => f.Id == 500)
												&& !string.IsNullOrEmpty(Ralsanix.Common.ConfigGeneralMethods.ConfigParamItems.First(f => f.Id == 500).Value)
												&& !Ralsanix.Common.ConfigGeneralMethods.ConfigParamItems.First(f => f.Id == 500).Value.StartsWith(mResourceManager.GetString("OPTION_STANDARD_MODE")))
											{
												hex[j] = (UInt16.Parse(hex.ElementAt(j)) + 6).ToString();
											}
										}
									}



									// Each page is a copy of the template fields carrying the
									// parsed values, and it replaces any page already stored under
									// the same key.
									structValues.Add(new ConfigFieldsItem()
									{
										PairKey = x.PairKey,
										Id = x.Id,
										DataType = x.DataType,
										ControlType = x.ControlType,
										Length = x.Length,
										DisplayLength = x.DisplayLength,
										MinValue = x.MinValue,
										MaxValue = x.MaxValue,
										MinLength = x.MinLength,
										MaxLength = x.MaxLength,
										Name = x.Name,
										Value = hex.ElementAt(j)
									});
									j++;
								}

								if (strucForChIds.ContainsKey(counter))
								{
									strucForChIds[counter] = structValues;
								}
								else
								{
									strucForChIds.Add(counter, structValues);
								}

								counter++;
							}
						}

						if (cf.Key == deviceConfigItem.Id || cf.Key == 601)
						{
							// The 610 child checks fields 0 and 1 for data; all other children
							// check fields 1 and 2.
							var firstIndex = cf.Key == 610 ? 0 : 1;
							var secondIndex = cf.Key == 610 ? 1 : 2;
							var byteLength = deviceConfigItem.Length / 8;
							byteLength = deviceConfigItem.Length % 8 == 0 ? byteLength : byteLength + 1;
							// There is one bit per page, rounded up to whole bytes.
							var pageUsed = new System.Collections.BitArray((int)byteLength * 8);
							var pageBytes = new byte[byteLength];

							// Remove the pages that hold no data
							for (var pageIndex = (int)deviceConfigItem.DisplayLength; pageIndex >= 1; pageIndex--)
							{
								pageUsed[pageIndex - 1] = false;
								foreach (var entry in strucForChIds[(uint)pageIndex][firstIndex].Value.Split(','))
								{
									if (!entry.Equals(BIT_BYTE_FF))
									{
										pageUsed[pageIndex - 1] = true;
									}
								}

								if (!pageUsed[pageIndex - 1])
								{
									foreach (var entry in strucForChIds[(uint)pageIndex][secondIndex].Value.Split(','))
									{
										if (!entry.Equals(BIT_BYTE_FF))
										{
											pageUsed[pageIndex - 1] = true;
										}
									}
								}

								if (!pageUsed[pageIndex - 1])
								{
									strucForChIds.Remove((uint)pageIndex);
								}
							}

							if (cf.Key == 601)
							{
								// These are shallow copies, so the page lists are shared with
								// strucForChIds.
								tempLatchPage = new Dictionary<UInt32, List<ConfigFieldsItem>>(strucForChIds);
							}
							else
							{
								tempStatusPage = new Dictionary<UInt32, List<ConfigFieldsItem>>(strucForChIds);
							}

							if (cf.Key != 610)
							{
								// BitArray.CopyTo puts page 1 in the least significant bit of the
								// first byte, so pages 1 and 3 in use give byte 0x05. Items marked
								// Iteration keep their existing Value.
								pageUsed.CopyTo(pageBytes, 0);
								if (!deviceConfigItem.Iteration)
								{
									deviceConfigItem.Value = "0x" + GeneralMethods.ReverseHex(GeneralMethods.ByteArrayToHexString(pageBytes));
								}
							}

							// This peeks at the next header. A stop-switch or 602 header is
							// consumed, and its size is kept in cfsize for the next child. Any
							// other header ends the loop, except on HS devices after the 601
							// child.
							if (dataCounter < configData.Length)
							{
								hexId = GeneralMethods.ReverseHex(configData.Substring((int)dataCounter, 4));
								paramId = Convert.ToUInt32("0" + hexId.Substring(1, 3), 16);
								if (paramId == STOP_SWITCH_ID || paramId == 602)
								{
									cfgSize = hexId.Substring(0, 1);
									// The size is the digit itself, or, when the digit is F, the
									// byte that follows the header.
									cfsize = cfgSize.Equals("F")
											? Convert.ToUInt32(configData.Substring((int)dataCounter + 4, 2), 16)
											: Convert.ToUInt32(cfgSize, 16);
									idSkip = (uint)(hexId[0].Equals('F')
															? 6
															: 4);
									dataCounter += idSkip;
								}
								else if (GeneralMethods.DeviceType != ConfigDeviceType.DeviceHs || cf.Key != 601)
								{
									break;
								}
							}
							else if (dataCounter == configData.Length && (GeneralMethods.DeviceType != ConfigDeviceType.DeviceHs || cf.Key != 601))
							{
								break;
							}
						}
						else if (cf.Key != 602)
						{
							tempStopPage = new Dictionary<UInt32, List<ConfigFieldsItem>>(strucForChIds);
						}
					}
				}

				// The snapshots replace the corresponding ChildConfig entries only when their pass
				// ran.
				if (tempStatusPage != null)
				{
					deviceConfigItem.ChildConfig[deviceConfigItem.Id] = tempStatusPage;
				}

				if (tempStopPage != null)
				{
					deviceConfigItem.ChildConfig[STOP_SWITCH_ID] = tempStopPage;
				}

				if (tempLatchPage != null)
				{
					deviceConfigItem.ChildConfig[601] = tempLatchPage;
				}

				if (tempContinuousEventModePage != null)
				{
					deviceConfigItem.ChildConfig[602] = tempContinuousEventModePage;
				}

				// Continuous Mode Event
				if (dataCounter < configData.Length)
				{
					var contSenseEvent =
							   GeneralMethods.ReverseHex(
								configData.Substring((int)dataCounter, 4));
					paramId = Convert.ToUInt32("0" + contSenseEvent.Substring(1, 3), 16);
					if (paramId == 592)
					{
						cfgSize = contSenseEvent.Substring(0, 1);
						cfsize = cfgSize.Equals("F")
								? Convert.ToUInt32(configData.Substring((int)(dataCounter + 4), 2), 16)
								: Convert.ToUInt32(cfgSize, 16);
						idSkip = (uint)(contSenseEvent[0].Equals('F')
												? 6
												: 4);
						dataCounter += idSkip;

						var pageComposition = new String[(int)deviceConfigItem.DisplayLength];
						UInt32 counterForPageEvents = 0x01;
						var content = deviceConfigItem.ExtConfig[paramId];
						foreach (var tempPage in pageComposition)
						{
							var lengthInbyte = Convert.ToUInt32(configData.Substring((int)dataCounter, 2), 16);
							dataCounter += 2;

							// A count below 2 marks an empty page. Its stored page is left
							// unchanged, but the cursor still moves past the count's bytes.
							if (lengthInbyte >= 0x02)
							{
								var structValues = new List<ConfigFieldsItem>();
								var keyValue = content.First(c => c.Key == 0x00);
								foreach (var x in keyValue.Value)
								{
									var hex = string.Empty;

									// P1 gets the first byte, followed by bytes 3 onward from
									// dataCounter + 4. With count 4 and bytes 0A 02 05 07, P1
									// becomes 10,5,7.
									if (lengthInbyte > 0x02 && x.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P1")))
									{
										var tempAddressFetch = dataCounter + 4;
										for (var i = 2; i < lengthInbyte; i++)
										{
											hex += "," + Convert.ToUInt32(configData.Substring((int)tempAddressFetch, 2), 16);
											tempAddressFetch += 2;
										}
									}
									// P0 is always the yes option. P2 maps the second byte through
									// LatchLedOption and falls back to LED_NONE; other pair keys
									// get an empty value.
									structValues.Add(new ConfigFieldsItem()
									{
										PairKey = x.PairKey,
										Id = x.Id,
										DataType = x.DataType,
										ControlType = x.ControlType,
										Length = x.Length,
										DisplayLength = x.DisplayLength,
										MinValue = x.MinValue,
										MaxValue = x.MaxValue,
										MinLength = x.MinLength,
										MaxLength = x.MaxLength,
										Name = x.Name,
										Options = x.Options,
										Value = x.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P0")) ? mResourceManager.GetString("LATCH_OPTION_YES")
										: (x.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P1")) ? Convert.ToUInt32(configData.Substring((int)dataCounter, 2), 16).ToString() + hex
										: (x.PairKey.Equals(mResourceManager.GetString("PAIRKEY_P2")) ? (LatchLedOption.Keys.Contains(configData.Substring((int)(dataCounter + 2), 2)) ? LatchLedOption[configData.Substring((int)(dataCounter + 2), 2)] : mResourceManager.GetString("LED_NONE")) : string.Empty))
									});
								}


								if (content.ContainsKey(counterForPageEvents))
								{
									content[counterForPageEvents] = structValues;
								}
								else
								{
									content.Add(counterForPageEvents, structValues);
								}

								dataCounter += lengthInbyte * 0x02;
							}
							else
							{
								// Empty Data. Just Jump to Other Data.
								dataCounter += lengthInbyte * 0x02;
							}

							counterForPageEvents++;
						}
						deviceConfigItem.ExtConfig[paramId] = content;

						return;
					}
				}

				return;
			}

			// This ChId-chain branch is for items that are not their own first child key.
			if (deviceConfigItem.ChildConfig != null && deviceConfigItem.Id != deviceConfigItem.ChildConfig?.ElementAt(0).Key)
			{
				// Read hex from radio config only if the value in quickset memory is not zero
				var _u32QSLength = deviceConfigItem.Length / 8;
				// The whole branch is skipped when the value after its 0x prefix is all zeros. For
				// example, Length 12 gives 2 bytes, so a value of 0x0000 is skipped.
				_u32QSLength = deviceConfigItem.Length % 8 == 0 ? _u32QSLength : _u32QSLength + 1;
				if (!deviceConfigItem.Value.Substring(2).Equals(String.Empty.PadRight((int)_u32QSLength * 2, '0')))
				{
					// If ChIds are shipped but not pre-declared in the config memory, then process the ChIds
					var hexForCHID = GeneralMethods.ReverseHex(
						configData.Substring((int)dataCounter, 4));
					var chKey = Convert.ToUInt32("0" + hexForCHID.Substring(1, 3), 16);
					// u32Sizes comes only from this first header and is reused by the 539 check on
					// every record.
					var u32Sizes = Convert.ToUInt32("0" + hexForCHID.Substring(0, 1), 16);
					dataCounter += (uint)(hexForCHID[0].Equals('F')
											? 6
											: 4);

					var statusChId = chKey;
					// Every ChId in the chain is added to this first ChId's structure, which is
					// written back under statusChId at the end.
					var tempForChIds = deviceConfigItem.ChildConfig.First(c => c.Key == chKey).Value;

					while (deviceConfigItem.ChildConfig.Keys.Contains(chKey))

					{
						// This maps each PairKey to its value, or to its comma-joined values, for
						// the current record.
						Dictionary<string, string> cumulative = new Dictionary<string, string>();

						var content = tempForChIds.First(c => c.Key == 0x00);
						var lstFields = content.Value;
						var i = 0;
						// For parameter 539, the template's bytes are summed with one Length per
						// run of equal PairKeys, skipping labels. If the sum equals the header
						// size, the first two fields are skipped; if it is one less,
						// hs_AB_X_Support is set, though as a by-value parameter only this call
						// sees it.
						if (paramId == 539)
						{
							var currentPairkey = string.Empty;
							uint bytesLength = 0;
							for (var j = lstFields.Count - 1; j >= i; j--)
							{
								if (!lstFields[j].Name.StartsWith(mResourceManager.GetString("TEXT_LABEL")) && !currentPairkey.Equals(lstFields[j].PairKey))
								{
									bytesLength += lstFields[j].Length;
									currentPairkey = lstFields[j].PairKey;
								}
							}

							// Check for HPA Version / OLD HS Version Support
							if (bytesLength == u32Sizes)
							{
								i = 0x02;
							} // HS New Hardware Support AVX
							else if (bytesLength == u32Sizes - 0x01)
							{
								hs_AB_X_Support = true;
							}
						}

						// Fields are read from the last template field backwards. Labels and
						// fields excluded by the 543 and 539 conditions consume no data.
						for (int j = lstFields.Count - 1; j >= i; j--)
						{
							if (!((deviceConfigItem.Id == 543) && (supportAplusb_Time == false) && GeneralMethods.DeviceType != ConfigDeviceType.DeviceHs2 && lstFields[j].Name.StartsWith(mResourceManager.GetString("STR_OUT2"))))
							{
								if (!((deviceConfigItem.Id == 539) && (hs_AB_X_Support == false) && (lstFields[j].DataType == ConfigDataType.Checkbox)))
								{
									if (!lstFields[j].Name.StartsWith(mResourceManager.GetString("TEXT_LABEL")))
									{
										// Each field of a PairKey gets Length divided by how many
										// fields share that key, doubled into hex characters.
										// Reads longer than one byte go through ReverseHex before
										// parsing.
										var cutLength = (float)lstFields[j].Length;
										var pairkeyCount = content.Value.Count(c => c.PairKey.Equals(lstFields[j].PairKey));

										cutLength = cutLength / pairkeyCount;

										cutLength *= 2;

										if (cumulative.Keys.Contains(lstFields[j].PairKey))
										{
											// Effort to mix all checkbox data into single unit with comma separated
											var u32DataRead = Convert.ToUInt32((cutLength > 2) 
																					? GeneralMethods.ReverseHex(
																						configData.Substring((int)dataCounter, (int)cutLength))
																					: configData.Substring((int)dataCounter, (int)cutLength),16);
											var configData_Internal = u32DataRead.ToString();
											// Checkbox data is man bit arrangement
											string checkboxConverted = (lstFields[j].DataType == ConfigDataType.Checkbox)
												? Convert.ToString(Convert.ToUInt16(cumulative[lstFields[j].PairKey] + configData_Internal), 2).PadLeft(8, '0')
												: string.Empty;
											// Other fields append the new value, with BIT_BYTE_FF
											// stored as an empty entry.
											var isFinalByteCheck =
												configData_Internal.Equals(BIT_BYTE_FF)
													? string.Empty
													: configData_Internal;
											cumulative[lstFields[j].PairKey]
												= string.IsNullOrEmpty(checkboxConverted)
													  ? (cumulative[lstFields[j].PairKey] + ',' + isFinalByteCheck)
													  : (checkboxConverted[7].Equals('1').ToString() + ','
														 + checkboxConverted[6].Equals('1').ToString());
										}
										else
										{
											var u32DataRead = Convert.ToUInt32((cutLength > 2)
													? GeneralMethods.ReverseHex(
														configData.Substring((int)dataCounter, (int)cutLength))
													: configData.Substring((int)dataCounter, (int)cutLength), 16);
											var configData_Internal = u32DataRead.ToString();
											cumulative.Add(
												lstFields[j].PairKey,
												configData_Internal.Equals(BIT_BYTE_FF)
													? string.Empty
													: configData_Internal);
										}

										dataCounter += (uint)cutLength;
									}
								}
							}
						}

						var tempData = string.Empty;
						var tempSwitch = 0;
						var tempFirlist = new List<ConfigFieldsItem>();
						var hexKeyValue = tempForChIds.First(c => c.Key == 0x00);
						foreach (var x in hexKeyValue.Value)
						{
							// tempSwitch counts the position within a run of equal PairKeys, so
							// the nth field of a run takes the nth comma entry. Labels reset the
							// run because tempData becomes empty.
							if (x.PairKey.Equals(tempData))
							{
								tempSwitch++;
							}
							else
							{
								tempSwitch = 0;
							}

							var checkHexValue = string.Empty;
							if (!x.Name.Equals(mResourceManager.GetString("TEXT_LABEL")))
							{
								// A PairKey that read no data gets null, and label fields get an
								// empty string.
								checkHexValue = cumulative.Keys.Contains(x.PairKey) ? cumulative[x.PairKey].Split(',')[tempSwitch] : null;
							}

							tempFirlist.Add(new ConfigFieldsItem()
							{
								PairKey = x.PairKey,
								Id = x.Id,
								DataType = x.DataType,
								ControlType = x.ControlType,
								Length = x.Length,
								DisplayLength = x.DisplayLength,
								MinValue = x.MinValue,
								MaxValue = x.MaxValue,
								MinLength = x.MinLength,
								MaxLength = x.MaxLength,
								Name = x.Name,
								Value = checkHexValue
							});

							tempData = x.Name.Equals(mResourceManager.GetString("TEXT_LABEL")) ? string.Empty : x.PairKey;
						}


						// The byte after each record is its page key, and Add requires it to be
						// new in the structure.
						var temp2Ints = Convert.ToUInt32(configData.Substring((int)dataCounter, 2), 16);
						dataCounter += 2;
						tempForChIds.Add(temp2Ints, tempFirlist);

						// Id 543 records carry a second key byte, which is stored with a null
						// page.
						if (deviceConfigItem.Id == 543)
						{
							temp2Ints = Convert.ToUInt32(configData.Substring((int)dataCounter, 2), 16);
							dataCounter += 2;
							tempForChIds.Add(temp2Ints, null);
						}

						// At the exact end of the data the cursor is pushed 4 past it, so the
						// rewind below lands on the end.
						if (configData.Length == dataCounter) { dataCounter += 4; break; }

						// This reads the next header, and the loop continues only while its id is
						// a child key of this item.
						hexForCHID = GeneralMethods.ReverseHex(
							configData.Substring((int)dataCounter, 4));
						chKey = Convert.ToUInt32("0" + hexForCHID.Substring(1, 3), 16);
						dataCounter += (uint)(hexForCHID[0].Equals('F')
												? 6
												: 4);
					}

					deviceConfigItem.ChildConfig[statusChId] = tempForChIds;

					// This steps back four characters over the header that ended the chain, so the
					// caller reads it again.
					dataCounter -= 0x04;
				}
			}
		}
	}
}
