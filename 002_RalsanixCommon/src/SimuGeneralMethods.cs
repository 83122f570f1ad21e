/*
 * Keeps the editor's process-wide project state in static fields (header, platform parameters,
 * settings, programs, variables, field bus and RF telegram setup, hex image) and offers helpers
 * around it. ResetSimuData replaces or empties that state. CreateProjectFileStructure copies each
 * program's FlowDocument text into DocumentString, strips derived data and bundles the state for
 * saving. UpdateSimuProgramData goes the other way, from DocumentString back to coloured
 * FlowDocuments. HasUnsavedChanges builds that same bundle and compares its hash with
 * LastSavedFileHash, so calling it also wipes temporary program data. The rest formats and parses
 * T# time literals, writes Intel HEX files and encodes values into bytes.
 */
namespace Ralsanix.Common
{
	#region NameSpace

	using System;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Windows;
	using System.Windows.Documents;
	using System.Windows.Media;
	using System.Windows.Controls;
	using System.Security.Cryptography;
	using System.Reflection;
	using System.Resources;
	using Ralsanix.Interfaces;
	using System.Text.RegularExpressions;
	using Ralsanix.Common.SimuResource;
	using Ralsanix.Common.Infrastructure;
	using System.Collections.Generic;
	#endregion

	public static class SimuGeneralMethods
	{
		#region Resource

		/// <summary>
		/// Hex characters of the compiled image; saved as SimuHexData and emptied by ResetSimuData.
		/// </summary>
		public static string SimuHex;
		/// <summary>
		/// Hash that HasUnsavedChanges compares against; while it is null or empty, every check
		/// reports unsaved changes. ResetSimuData leaves it as is.
		/// </summary>
		public static string LastSavedFileHash;
		public static string CurrentProjectFile;
		/// <summary>
		/// Supplies the localized program names and the RF telegram format and device strings
		/// compared in GetRFTeleRanges; lookups follow the current UI culture.
		/// </summary>
		public static readonly ResourceManager mResourceManager = new ResourceManager("Ralsanix.Common.Resources.CommonResources", Assembly.GetExecutingAssembly());

		public const string CONDITIONAL_THEN = "THEN";

		public static bool switchTab;
		public static List<TabItem> SimuTabs = new List<TabItem>();

		public static int CurrentSimulineFromSeldelin { get; set; } = -1;
		public static int EndIfCounter { get; set; } = 0;
		public static bool IsBreakPointDisable { get; set; } = false;
		public static bool IsSingleStepClick { get; set; } = false;

		public static Settings SimuSettings = new Settings();
		/// <summary>
		/// Starts with a setup and a main program, each with an empty FlowDocument. ResetSimuData
		/// clears this list without re-adding them, so after a reset it stays empty until filled
		/// again.
		/// </summary>
		public static List<Program> SimuPrograms = new List<Program>
		{
			new Program { Id = 1, Name = mResourceManager.GetString("PROG_SETUP"), Type = ProgramType.setup, Document = new FlowDocument(),},
			new Program { Id = 1, Name = mResourceManager.GetString("PROG_MAIN"), Type = ProgramType.main, Document = new FlowDocument(), },
		};
		/// <summary>
		/// All four feature lists start empty rather than null; ResetSimuData rebuilds the object
		/// in the same shape.
		/// </summary>
		public static FieldBus FieldBus = new FieldBus()
		{
			J1939Features = new List<SimuResource.J1939.J1939Feature>(),
			CANOpenFeatures = new List<SimuResource.CANOpen.CANOpenFeature>(),
			ProfinetConfigFeatures = new List<SimuResource.Profinet.ProfinetConfigFeature>(),
			EthernetIPConfigFeatures = new List<SimuResource.EthernetIP.EthernetIPConfigFeature>()
		};
		public static RFTelegram RFTelegram = new RFTelegram { RFTeleMappingFeatures = new List<RFTeleMappingFeature>() };
		public static ProjectHeaderData ProjectHeaderData = new ProjectHeaderData();

		public static SeldelinPlatformParameters PlatformParameters = new SeldelinPlatformParameters();

		/// <summary>
		/// Accepts T# followed by optional hour, minute, second and millisecond parts in that
		/// order, case-insensitive, up to ten digits each, e.g. T#1H30M or t#250ms. Since every
		/// part is optional, a bare T# also matches.
		/// </summary>
		public static readonly Regex timeRegexWithMandatoryTHash = new Regex(@"(^T#(((\d{0,10})H)?((\d{0,10})M)?((\d{0,10})S)?((\d{0,10})MS)?)$)", RegexOptions.IgnoreCase);

		/// <summary>
		/// Same shape with the T# prefix optional, so an empty string matches too; IsValidTime uses
		/// it only as a first filter and rejects input with no unit letter afterwards.
		/// </summary>
		public static readonly Regex timeRegexOptionalTHash = new Regex(@"(^(T#)?(((\d{0,10})H)?((\d{0,10})M)?((\d{0,10})S)?((\d{0,10})MS)?)$)", RegexOptions.IgnoreCase);

		public static bool? SimulationState = null;
		public static bool IsSimulationStart = false;

		public static bool needInit = false;

		public static List<VariableEntry> SimuVariables = new List<VariableEntry>();
		public static List<OperatorModel> SimuOperators = new List<OperatorModel>();
		public static List<FunctionBlockModel> SimuFunctions = new List<FunctionBlockModel>();
		/// <summary>
		/// Maps each token to a rank; tokens sharing a value, such as + and - at 11 or *, / and MOD
		/// at 13, rank equally.
		/// </summary>
		public static Dictionary<string, short> OperatorPrecedence = new Dictionary<string, short>
		{
			{ ":=", 1 },
			{ "OR", 2 },
			{ "XOR", 3 },
			{ "AND", 4 },
			{ "<>", 5 },
			{ "=", 6 },
			{ "<", 7 },
			{ "<=", 8 },
			{ ">", 9 },
			{ ">=", 10 },
			{ "+", 11 },
			{ "-", 11 },
			{ "*", 13 },
			{ "/", 13 },
			{ "MOD", 13 },
			{ "NOT", 16 },
			{ ",", 17 },
			{ "SHL", 18 },
			{ "SHR", 19 },
			{ "ROL", 20 },
			{ "ROR", 21 },
			{ "ANY_TO_BOOL", 22 },
			{ "ANY_TO_USINT", 23 },
			{ "ANY_TO_BYTE", 23 },
			{ "ANY_TO_UINT", 24 },
			{ "ANY_TO_WORD", 24 },
			{ "ANY_TO_UDINT", 25 },
			{ "ANY_TO_DWORD", 25 },
			{ "ANY_TO_SINT", 26 },
			{ "ANY_TO_INT", 27 },
			{ "ANY_TO_DINT", 28 },
			{ "(", 29 },
			{ ")", 30 },
			{ ".", 31 },
			{ "IF", 32 },
			{ "ELSE", 33 },
			{ "ELSIF", 34 },
			{ "END_IF", 35 },
		};
		public static List<DataTypeModel> SimuDatatypes = new List<DataTypeModel>();
		#endregion

		#region Other

		static SimuGeneralMethods()
		{

		}

		public delegate void UpdateCountsDelegate();

		public static UpdateCountsDelegate UpdateCountsCallback;

		public static Func<string, MessageBoxResult> SaveCallback = null;
		/// <summary>
		/// First record of the written HEX file, chosen by device type in CreateIntelHexFile and
		/// prefixed there with a colon.
		/// </summary>
		public const string START_HEX_CBM_FILE_FLASH = "020000040807EB";
		public const string START_HEX_XBM_FILE_FLASH = "02000004080CE6";
		public const string SLASH_T = "\t";
		public const string SLASH_R = "\r";
		/// <summary>
		/// Escape character that UpdateSimuProgramData strips from stored program text.
		/// </summary>
		public const string ESC_KEY = "\u001B";

		public const string COMMENT_SYMBOL = "//";
		/// <summary>
		/// Prefix and unit suffixes that GetTime writes and IsValidTime parses.
		/// </summary>
		public const string TIME_PREFIX = "T#";
		public const string TIME_FORMAT_HOUR = "H";
		public const string TIME_FORMAT_MINUTE = "M";
		public const string TIME_FORMAT_SECOND = "S";
		public const string TIME_FORMAT_MSECOND = "MS";

		/// <summary>
		/// Header, platform parameters, settings, field bus and RF telegram get new objects, while
		/// the variable and program lists are cleared in place, so anyone holding those list
		/// references sees them emptied. LastSavedFileHash, the operator, function and datatype
		/// lists and the tabs are left untouched.
		/// </summary>
		public static void ResetSimuData()
		{
			ProjectHeaderData = new ProjectHeaderData();
			PlatformParameters = new SeldelinPlatformParameters();
			// The lists are public and assignable, hence the null checks before clearing.
			if (SimuVariables != null)
			{
				SimuVariables.Clear();
			}

			SimuSettings = new Settings();
			if (SimuPrograms != null)
			{
				SimuPrograms.Clear();
			}
			FieldBus = new FieldBus()
			{
				J1939Features = new List<SimuResource.J1939.J1939Feature>(),
				CANOpenFeatures = new List<SimuResource.CANOpen.CANOpenFeature>(),
				ProfinetConfigFeatures = new List<SimuResource.Profinet.ProfinetConfigFeature>(),
				EthernetIPConfigFeatures = new List<SimuResource.EthernetIP.EthernetIPConfigFeature>()
			};
			RFTelegram = new RFTelegram { RFTeleMappingFeatures = new List<RFTeleMappingFeature>() };
			SimuHex = string.Empty;
			CurrentProjectFile = string.Empty;
		}

		#region Create Hex File

		/// <summary>
		/// Writes hexData, a string of hex characters with two per byte, as Intel HEX: a fixed
		/// start record, data records of up to 16 bytes, then the end-of-file record. Each data
		/// record is count, four-digit address, type 00, data and the checksum from
		/// GeneralMethods.GetChecksum. Example for 40 characters from A000: a record with count 10
		/// at A000 holding the first 32 characters, then one with count 04 at the address AddHex
		/// gives for A000 plus 0010.
		/// </summary>
		public static void CreateIntelHexFile(string hexData, string fileName)
		{

			var addr = 0;
			ConfigDeviceType deviceType;
			// Case-insensitive parse whose result is not checked; on failure deviceType holds the
			// enum's default value, which then picks the address and start record.
			Enum.TryParse(SimuGeneralMethods.ProjectHeaderData.DeviceType, true, out deviceType);
			// Data addresses start at 0000 for XBMCU devices and at A000 for all others.
			var currentAddress = GeneralMethods.IsDeviceXbmcu(deviceType) ? "0000" : "A000";
			using (var writer = new StreamWriter(fileName))
			{
				writer.WriteLine(":" + (GeneralMethods.IsDeviceXbmcu(deviceType) ? SimuGeneralMethods.START_HEX_XBM_FILE_FLASH : SimuGeneralMethods.START_HEX_CBM_FILE_FLASH));
				while (addr < hexData.Length)
				{
					// Takes 32 characters (16 bytes) per record, or whatever remains on the last
					// one.
					var dataLength = (addr + 32) <= hexData.Length ? 32 : hexData.Length - addr;

					if (dataLength <= 32)
					{
						// The count field is dataLength / 2 with integer division, so count and
						// data only agree when hexData has an even length.
						var j = (dataLength / 2).ToString("X2") + currentAddress + "00" + hexData.Substring(addr, dataLength);
						writer.WriteLine(":" + j + GeneralMethods.GetChecksum(j));
						// Moves the address on by the bytes just written, passed to AddHex as a
						// four-digit hex count.
						currentAddress = GeneralMethods.AddHex(currentAddress, (dataLength / 2).ToString("X4"));

					}
					// Always steps a full 32 characters; on the shorter last chunk this passes the
					// end and stops the loop.
					addr += 32;
				}
				// Intel HEX end-of-file record.
				writer.WriteLine(":00000001FF");
			}
		}

		/// <summary>
		/// Rebuilds each program's FlowDocument from its stored DocumentString, one Paragraph per
		/// line, with comment text green and code black. Programs whose DocumentString is null or
		/// empty keep their current Document. An exception stops only that program: its message is
		/// appended to exData with no separator and the loop goes on, leaving that program's new
		/// Document partly filled.
		/// </summary>
		public static void UpdateSimuProgramData(out string exData)
		{
			exData = string.Empty;

			foreach (Program program in SimuPrograms)
			{
				if (!string.IsNullOrEmpty(program.DocumentString))
				{
					program.Document = new FlowDocument();
					string document = program.DocumentString;
					document = document?.Replace(ESC_KEY, "");
					// Drops one trailing line break, matching the break that TextRange text
					// carries after the last paragraph in CreateProjectFileStructure, so a save
					// and reload doesn't gain an empty paragraph.
					if (document != null && document.EndsWith("\r\n"))
						document = document.Remove(document.Length - 2);
					try
					{
						// Only Environment.NewLine separates lines, so text using a different line
						// break stays in one paragraph.
						var documentSplitLines = document.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
						foreach (var item in documentSplitLines)
						{
							Paragraph para = new Paragraph();

							// A line starting with // becomes a single green run.
							if (item.StartsWith(COMMENT_SYMBOL))
							{

								Run run = new Run()
								{
									Text = item,
									Background = new SolidColorBrush(Colors.White),
									Foreground = new SolidColorBrush(Colors.Green)
								};
								para.Inlines.Add(run);
								program.Document.Blocks.Add(para);
							}
							else
							{
								var programText = item;
								var commentContent = string.Empty;
								if (item.Contains(COMMENT_SYMBOL))
								{
									// Splits at the first // wherever it appears, e.g. 'x := 1; //
									// set' gives a black 'x := 1; ' and a green '// set'.
									programText = item.Substring(0, item.IndexOf(COMMENT_SYMBOL));
									commentContent = item.Substring(item.IndexOf(COMMENT_SYMBOL));
								}

								Run run = new Run()
								{
									Text = programText,
									Background = new SolidColorBrush(Colors.White),
									Foreground = new SolidColorBrush(Colors.Black)
								};
								para.Inlines.Add(run);

								if (!string.IsNullOrEmpty(commentContent))
								{
									Run commentRun = new Run()
									{
										Text = commentContent,
										Background = new SolidColorBrush(Colors.White),
										Foreground = new SolidColorBrush(Colors.Green)
									};
									para.Inlines.Add(commentRun);
								}
								program.Document.Blocks.Add(para);
							}
						}
					}
					catch (Exception ex)
					{
						exData += ex.Message;
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Formats a millisecond count as a T# literal, leaving out zero parts. TimeSpan splits off
		/// whole days, which are folded back into the hour count, e.g. 90061001 ms is 1 day 1 h 1
		/// min 1 s 1 ms and gives T#25H1M1S1MS; 86400000 gives T#24H and 0 gives T#0MS.
		/// </summary>
		public static string GetTime(uint ms)
		{
			try
			{
				var t = TimeSpan.FromMilliseconds(ms);
				StringBuilder time = new StringBuilder();
				time.Append(TIME_PREFIX);
				var days = t.Days;
				if (t.Hours != 0)
				{
					time.Append((t.Hours + (days * 24)).ToString() + TIME_FORMAT_HOUR);
				}
				else if (days != 0)
				{
					time.Append((days * 24).ToString() + TIME_FORMAT_HOUR);
				}
				if (t.Minutes != 0)
				{
					time.Append(t.Minutes.ToString() + TIME_FORMAT_MINUTE);
				}
				if (t.Seconds != 0)
				{
					time.Append(t.Seconds.ToString() + TIME_FORMAT_SECOND);
				}
				if (t.Milliseconds != 0)
				{
					time.Append(t.Milliseconds.ToString() + TIME_FORMAT_MSECOND);
				}
				// Only the prefix was written, meaning every part was zero.
				if (time.ToString().Equals(TIME_PREFIX, StringComparison.OrdinalIgnoreCase))
				{
					time.Append(0.ToString() + TIME_FORMAT_MSECOND);
				}
				return time.ToString();
			}
			catch (Exception)
			{
				// Fallback drops the T# prefix and returns the raw count with MS.
				return ms + TIME_FORMAT_MSECOND;
			}
		}

		/// <summary>
		/// Checks a time literal and splits it into hours, minutes, seconds and milliseconds,
		/// returned in that order after the validity flag. With thashcheck set the T# prefix is
		/// required; otherwise it is optional. Input with no H, M, S or MS, such as T# or 100, is
		/// invalid. Parts are taken from the right: MS first, since it contains both M and S, then
		/// S, M and H, each split leaving the left piece for the next unit.
		/// </summary>
		public static Tuple<bool, uint, uint, uint, uint> IsValidTime(string time, bool thashcheck = false)
		{
			uint hours = 0, minutes = 0, seconds = 0, msecs = 0;
			if (!thashcheck || time.StartsWith(SimuGeneralMethods.TIME_PREFIX, StringComparison.OrdinalIgnoreCase))
			{
				if (timeRegexOptionalTHash.IsMatch(time))
				{
					if (time.StartsWith(SimuGeneralMethods.TIME_PREFIX, StringComparison.OrdinalIgnoreCase))
					{
						time = time.Substring(2);
					}

					string vInUpper = time.ToString().ToUpper();
					// copy keeps the full upper-cased text and copy2 the text after MS is removed,
					// so each later split knows which smaller unit its right-hand piece belongs
					// to.
					string copy = vInUpper;
					List<string> list = new List<string>();
					if (new[] { "H", "M", "S", SimuGeneralMethods.TIME_FORMAT_MSECOND }.Any(x => vInUpper.Contains(x)))
					{
						if (vInUpper.Contains(SimuGeneralMethods.TIME_FORMAT_MSECOND))
						{
							// RemoveEmptyEntries drops the empty piece after a trailing MS, e.g.
							// 2S500MS becomes just 2S500; the failed parse of that piece zeroes
							// msecs until the S step sets it.
							list = vInUpper.Split(new[] { SimuGeneralMethods.TIME_FORMAT_MSECOND }, StringSplitOptions.RemoveEmptyEntries).ToList();
							var firstvalue = list[0];
							vInUpper = list[0];
							if (!string.IsNullOrEmpty(firstvalue) && !uint.TryParse(firstvalue, out msecs) && (list?.Count() > 1) && !string.IsNullOrEmpty(list[1].Trim()))
							{
								return Tuple.Create(false, hours, minutes, seconds, msecs);
							}
						}
						var copy2 = vInUpper;
						// Continuing 2S500: splitting at S gives 2 and 500, so seconds is 2 and,
						// since MS was present, msecs is 500.
						if (vInUpper.Contains("S"))
						{
							list = vInUpper.ToString().Split('S').ToList();
							var firstvalue = list[0];
							vInUpper = list[0];
							if (!string.IsNullOrEmpty(firstvalue))
								uint.TryParse(firstvalue, out seconds);
							if (copy.Contains(SimuGeneralMethods.TIME_FORMAT_MSECOND))
							{
								var msvalue = list[1];
								if (!string.IsNullOrEmpty(msvalue) && !uint.TryParse(msvalue, out msecs))
								{
									return Tuple.Create(false, hours, minutes, seconds, msecs);
								}
							}
							else if ((list?.Count() > 1) && !string.IsNullOrEmpty(list[1].Trim()))
							{
								return Tuple.Create(false, hours, minutes, seconds, msecs);
							}
						}
						// For 1H30M the split at M gives 1H30 and an empty piece; 1H30 fails to
						// parse, leaving minutes 0 until the H step.
						if (vInUpper.Contains('M'))
						{
							list = vInUpper.ToString().Split('M').ToList();
							var firstvalue = list[0];
							vInUpper = list[0];
							if (!string.IsNullOrEmpty(firstvalue))
								uint.TryParse(firstvalue, out minutes);
							if (copy2.Contains("S"))
							{
								if (!string.IsNullOrEmpty(list[1]) && !uint.TryParse(list[1], out seconds))
								{
									return Tuple.Create(false, hours, minutes, seconds, msecs);
								}
							}
							else if (copy.Contains(SimuGeneralMethods.TIME_FORMAT_MSECOND))
							{
								var msvalue = list[1];
								if (!string.IsNullOrEmpty(msvalue) && !uint.TryParse(msvalue, out msecs))
								{
									return Tuple.Create(false, hours, minutes, seconds, msecs);
								}
							}
							else if ((list?.Count() > 1) && !string.IsNullOrEmpty(list[1].Trim()))
							{
								return Tuple.Create(false, hours, minutes, seconds, msecs);
							}
						}
						// Continuing 1H30: the split gives 1 and 30, hours becomes 1 and, since M
						// was present, 30 is parsed as minutes, giving (true, 1, 30, 0, 0).
						if (vInUpper.Contains('H'))
						{
							list = vInUpper.ToString().Split('H').ToList();
							var firstvalue = list[0];
							if (!string.IsNullOrEmpty(firstvalue))
								uint.TryParse(firstvalue, out hours);
							if (copy2.Contains("M"))
							{
								var mvalue = list[1];
								if (!string.IsNullOrEmpty(mvalue) && !uint.TryParse(mvalue, out minutes))
								{
									return Tuple.Create(false, hours, minutes, seconds, msecs);
								}
							}

							else if (copy2.Contains("S"))
							{
								var svalue = list[1];
								if (!string.IsNullOrEmpty(svalue) && !uint.TryParse(svalue, out seconds))
								{
									return Tuple.Create(false, hours, minutes, seconds, msecs);
								}
							}
							else if (copy.Contains(SimuGeneralMethods.TIME_FORMAT_MSECOND))
							{
								var msvalue = list[1];
								if (!string.IsNullOrEmpty(msvalue) && !uint.TryParse(msvalue, out msecs))
								{
									return Tuple.Create(false, hours, minutes, seconds, msecs);
								}
							}
							else if ((list?.Count() > 1) && !string.IsNullOrEmpty(list[1].Trim()))
							{
								return Tuple.Create(false, hours, minutes, seconds, msecs);
							}
						}

						// Every non-empty piece of the last split must be a plain number, else the
						// literal is invalid.
						if (list.Any(x => !string.IsNullOrEmpty(x) && !uint.TryParse(x, out var n)))
						{
							return Tuple.Create(false, hours, minutes, seconds, msecs);
						}
						return Tuple.Create(true, hours, minutes, seconds, msecs);
					}
				}
			}
			return Tuple.Create(false, hours, minutes, seconds, msecs);
		}

		/// <summary>
		/// Total milliseconds from an IsValidTime result, e.g. (true, 1, 30, 0, 0) gives 5400000;
		/// the validity flag is not checked.
		/// </summary>
		public static double GetTime(Tuple<bool, uint, uint, uint, uint> time)
		{
			return (TimeSpan.FromHours(time.Item2)).TotalMilliseconds + (TimeSpan.FromMinutes(time.Item3)).TotalMilliseconds + (TimeSpan.FromSeconds(time.Item4)).TotalMilliseconds + time.Item5;
		}

		/// <summary>
		/// Picks an instruction format: CF for Boolean, size 8 or a value parsing as an int from 0
		/// to 255; XF0 for an Integer within Int16 range, a Word or DWord up to 65535, or size 16;
		/// XF1 for size 32; Unknown otherwise or when dataType is null. Once the CF test fails for
		/// an Integer, Word or DWord type, value must be numeric text, since long.Parse throws
		/// otherwise. Example: Integer size 32 with 300 gives XF0, with 40000 gives XF1.
		/// </summary>
		public static InstructionFormatType SetXfType(DataTypeModel dataType, int id, object value)
		{
			if (dataType != null)
			{
				if (dataType.DataType == VarDataType.Boolean || dataType.Size == 8 || int.TryParse(value.ToString(), out var intValue) && intValue >= 0 && intValue <= 255)
				{
					return InstructionFormatType.CF;
				}
				if (dataType.DataType == VarDataType.Integer && long.Parse(value.ToString()) >= (int)Int16.MinValue && long.Parse(value.ToString()) <= (int)Int16.MaxValue || ((dataType.DataType == VarDataType.DWord || dataType.DataType == VarDataType.Word) && long.Parse(value.ToString()) <= (int)UInt16.MaxValue || dataType.Size == 16))
				{
					return InstructionFormatType.XF0;
				}
				if (dataType.Size == 32)
				{
					return InstructionFormatType.XF1;
				}
			}
			return InstructionFormatType.Unknown;
		}

		/// <summary>
		/// Concatenates the arrays in argument order, e.g. {1, 2} and {3} give {1, 2, 3}.
		/// </summary>
		public static byte[] CombineByteArrays(params byte[][] arrays)
		{
			return arrays.SelectMany(x => x).ToArray();
		}

		/// <summary>
		/// Encodes value at the width chosen by id: ids 0, 1, 4 and 14 give one byte; 2, 5 and 13
		/// an unsigned 16-bit value; 3, 6 and 10 an unsigned 32-bit value; 8 and 9 signed 16- and
		/// 32-bit values. Id 7 returns an empty list and puts the value in sb instead; any other id
		/// returns an empty list with sb 0. Out-of-range values make Convert throw
		/// OverflowException.
		/// </summary>
		public static List<byte> GetByteData(object value, ushort id, out sbyte sb)
		{
			List<byte> dataBytes = new List<byte>();
			sb = 0;
			switch (id)
			{
				case 0:
				case 1:
				case 4:
				case 14:
					dataBytes.Add(Convert.ToByte(value));
					break;
				case 2:
				case 5:
				case 13:
					// BitConverter uses the machine's byte order, so on little-endian hosts 0x1234
					// comes out as 34 12.
					dataBytes.AddRange(BitConverter.GetBytes(Convert.ToUInt16(value)));
					break;
				case 3:
				case 6:
				case 10:
					dataBytes.AddRange(BitConverter.GetBytes(Convert.ToUInt32(value)));
					break;
				case 7:
					sb = Convert.ToSByte(value);
					break;
				case 8:
					dataBytes.AddRange(BitConverter.GetBytes(Convert.ToInt16(value)));
					break;
				case 9:
					dataBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(value)));
					break;
				default:
					break;
			}
			return dataBytes;
		}

		/// <summary>
		/// Builds a TextBox template of a Border around a ScrollViewer. The ScrollViewer must keep
		/// the name PART_ContentHost, as TextBox places its editable text in the template part of
		/// that name. No template bindings are set, so the TextBox's Background, BorderBrush and
		/// BorderThickness don't reach the Border.
		/// </summary>
		public static ControlTemplate CreateTextBoxCustomTemplate()
		{
			ControlTemplate controlTemplate = new ControlTemplate(typeof(TextBox));

			FrameworkElementFactory borderFactory = new FrameworkElementFactory(typeof(Border));
			borderFactory.Name = "Border";

			FrameworkElementFactory scrollViewerFactory = new FrameworkElementFactory(typeof(ScrollViewer));
			scrollViewerFactory.Name = "PART_ContentHost";
			borderFactory.AppendChild(scrollViewerFactory);

			controlTemplate.VisualTree = borderFactory;
			return controlTemplate;
		}

		/// <summary>
		/// Drops everything derived from processing each program (operands, tokens, RPN list,
		/// instructions, record bytes) and marks it invalid, so it must be processed again before
		/// use; Document and DocumentString stay.
		/// </summary>
		public static void ClearTemporaryProgramData()
		{
			foreach (Program program in SimuGeneralMethods.SimuPrograms)
			{
				program.ProgramOperands = null;
				program.ProgramOperators = null;
				program.IsValid = false;
				program.ErrorMessage = null;
				program.Tokens = null;
				program.TokenRegexPattern = null;
				program.RPNExpressionList = null;
				program.Instructions = null;
				program.FunctionOutParams = null;
				program.FunctionRecordBytes = null;
				program.UVarRecordBytes = null;
				program.FileDescriptionRecordBytes = null;
				program.FileRecordBytes = null;
			}
		}

		/// <summary>
		/// Copies each program's FlowDocument text into DocumentString and clears derived program
		/// data so it isn't saved; the variable and program lists in the result are the live static
		/// lists, not copies.
		/// </summary>
		public static ProjectFileJson CreateProjectFileStructure()
		{
			foreach (Program program in SimuGeneralMethods.SimuPrograms)
			{
				if (program.Document != null)
				{
					program.DocumentString = new TextRange(program.Document.ContentStart, program.Document.ContentEnd).Text;
				}
			}
			ClearTemporaryProgramData();
			return new ProjectFileJson()
			{
				ProjectHeaderData = SimuGeneralMethods.ProjectHeaderData,
				PlatformParams = SimuGeneralMethods.PlatformParameters,
				SimuSettings = SimuGeneralMethods.SimuSettings,
				SimuVariables = SimuGeneralMethods.SimuVariables,
				SimuPrograms = SimuGeneralMethods.SimuPrograms,
				FieldBus = SimuGeneralMethods.FieldBus,
				RFTelegram = SimuGeneralMethods.RFTelegram,
				SimuHexData = SimuGeneralMethods.SimuHex,
			};
		}

		public static bool HasUnsavedChanges()
		{
			// No header or no recorded save hash counts as unsaved.
			if (ProjectHeaderData is null || string.IsNullOrEmpty(LastSavedFileHash))
			{
				return true;
			}
			// Side effect: refreshes DocumentString and clears temporary data on every program.
			var projectData = CreateProjectFileStructure();
			string projectJson = Newtonsoft.Json.JsonConvert.SerializeObject(projectData, Newtonsoft.Json.Formatting.Indented, GeneralMethods.JsonSerializerSettings);
			// Hashes the encrypted JSON, so LastSavedFileHash must come from the same serialize,
			// encrypt and hash steps for equal projects to compare equal.
			var currentHash = SimuGeneralMethods.ComputeSHA256Hash(EncoderDecoder.EncryptPlainTextToCipherText(projectJson));

			return !string.Equals(SimuGeneralMethods.LastSavedFileHash, currentHash, StringComparison.Ordinal);
		}

		/// <summary>
		/// Extension method: hashes the UTF-8 bytes and returns the 32-byte digest as 44 Base64
		/// characters.
		/// </summary>
		public static string ComputeSHA256Hash(this string input)
		{
			using (var sha256 = SHA256.Create())
			{
				byte[] bytes = Encoding.UTF8.GetBytes(input);
				return Convert.ToBase64String(sha256.ComputeHash(bytes));
			}
		}

		public static void GetRFTeleRanges(string selectedOption, out int minValue, out int maxValue)
		{
			minValue = 0;
			maxValue = 0;
			if (selectedOption.Equals(SimuGeneralMethods.mResourceManager.GetString("TELE_FORMAT_STANDARD_IR")))
			{
				// && binds tighter than ||: the device counts as XBMCU if DeviceType parses,
				// case-sensitively, to XBMCU_PROFINET or equals the DEVICE_XBMCU resource string.
				if (Enum.TryParse<ConfigDeviceType>(ProjectHeaderData.DeviceType, out ConfigDeviceType device) && device == ConfigDeviceType.XBMCU_PROFINET || ProjectHeaderData.DeviceType.Equals(mResourceManager.GetString("DEVICE_XBMCU")))
				{
					if (string.IsNullOrEmpty(ProjectHeaderData.FwVersion) || !GeneralMethods.VersionCheck(ProjectHeaderData.FwVersion, "1.4.0.0"))
					{
						maxValue = 12;
					}
					else
					{
						maxValue = 64;
					}
				}
				else
				{
					maxValue = 64;
				}
			}
			else if (selectedOption.Equals(SimuGeneralMethods.mResourceManager.GetString("TELE_FORMAT_CC_2F")))
			{
				maxValue = 8;
			}
			else if (selectedOption.Equals(SimuGeneralMethods.mResourceManager.GetString("TELE_FORMAT_CC_4F")))
			{
				maxValue = 12;
			}
			else if (selectedOption.Equals(SimuGeneralMethods.mResourceManager.GetString("TELE_FORMAT_CC_F0")))
			{
				maxValue = 15;
			}
		}
		#endregion
	}
}
