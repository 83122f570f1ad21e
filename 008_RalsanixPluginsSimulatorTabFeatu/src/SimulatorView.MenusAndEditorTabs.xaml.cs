/*
 * Drives the simulator view's fieldbus and RF-telegram menus, opens the matching configuration
 * windows and zooms the main panel. It also loads data types, function blocks and operators from
 * XML embedded in the assembly into shared lists on SimuGeneralMethods, filling each list only
 * while it is empty, and copies names from those lists and from SimuVariables into this view's
 * content-assist collections. AddTabItem builds one editor tab per program: a line-number box
 * beside a RichTextBoxEx whose assist triggers and sources are bound to those shared collections.
 * FindRichTextBox and AddLineNumbers later walk that same tab layout to reach the editor and its
 * number column.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Ralsanix.Common;
using Ralsanix.Common.SimuResource;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using Ralsanix.PluginLoader;
using Ralsanix.Plugins.SimulatorTabFeature.Views;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using RichTextBox = System.Windows.Controls.RichTextBox;
using GeneralMethods = Ralsanix.Common.GeneralMethods;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
	/// <summary>UI for Simulator tab in multi tab</summary>
	public partial class SimulatorView : BaseUserControl, ITabItemFeature
	{
		#region Trigger Events
		/// <summary>
		/// Recomputes which fieldbus entries are enabled each time the submenu opens. The flags are
		/// reset first, so an unknown, empty or unmatched device type, or a running simulation,
		/// leaves only CAN bus and Ethernet enabled.
		/// </summary>
		private void Fieldbus_MenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			CANBUSEnabled = true;
			EthernetEnabled = true;
			J1939Enabled = false;
			CANOpenEnabled = false;
			ProfinetEnabled = false;
			EthernetIPEnabled = false;
			// Device-specific options are offered only while the simulation is stopped and a
			// project header is loaded.
			if (SimulationStop && SimuGeneralMethods.ProjectHeaderData != null)
			{
				// Returning here keeps the defaults set above.
				if (string.IsNullOrEmpty(SimuGeneralMethods.ProjectHeaderData.DeviceType))
				{
					return;
				}
				ConfigDeviceType deviceType;
				// A device type string that parses as a ConfigDeviceType is handled by the switch.
				// Any other string is compared against device names read from the resource file.
				if (Enum.TryParse(SimuGeneralMethods.ProjectHeaderData.DeviceType, out deviceType))
				{
					// Each case turns on its own entry and turns off one default. For example,
					// PROFINET ends with Profinet and Ethernet on and CAN bus off. Enum values not
					// listed here keep the defaults.
					switch (deviceType)
					{
						case ConfigDeviceType.Enovia:
						case ConfigDeviceType.SAE_J1939:
							//SAE
							J1939Enabled = true;
							EthernetEnabled = false;
							break;
						case ConfigDeviceType.PROFINET:
							ProfinetEnabled = true;
							CANBUSEnabled = false;
							break;
						case ConfigDeviceType.Ethernet_IP:
							EthernetIPEnabled = true;
							CANBUSEnabled = false;
							break;
						case ConfigDeviceType.CANopen:
						case ConfigDeviceType.Trio:
							CANOpenEnabled = true;
							EthernetEnabled = false;
							break;
					}
				}
				else if (SimuGeneralMethods.ProjectHeaderData.DeviceType.Equals(mResourceManager.GetString("DEVICE_CBMCU")) ||
						 SimuGeneralMethods.ProjectHeaderData.DeviceType.Equals(mResourceManager.GetString("DEVICE_PB3")))
				{
					//SAE
					J1939Enabled = true;
				}
				else if (SimuGeneralMethods.ProjectHeaderData.DeviceType.Equals(mResourceManager.GetString("DEVICE_XBMCU")))
				{
					//XBMCU - added option to switch between Can,Profinet & ethernet IP
					CANOpenEnabled = true;
					// This device type enables three entries at once, while CAN bus and Ethernet
					// keep their default of enabled.
					ProfinetEnabled = true;
					EthernetIPEnabled = true;
				}
			}
		}
		/// <summary>
		/// Each of the four click handlers opens a new non-modal window bound to the plugin and
		/// this view. It then records the tool as active and re-enables sub-tools.
		/// </summary>
		private void J1939_MenuItem_Click(object sender, RoutedEventArgs e)
		{
			J1939 j1939 = new J1939(mSimulatorPlugin, this);
			j1939.Show();
			SimuTools.ActiveTool = SimulatorTool.CanBus_SAE_J1939;
			SubToolDisabled = false;
		}
		private void CANOpen_MenuItem_Click(object sender, RoutedEventArgs e)
		{
			CANOpen canOpen = new CANOpen(mSimulatorPlugin, this);
			canOpen.Show();
			SimuTools.ActiveTool = SimulatorTool.CanBus_CANOpenConfig;
			SubToolDisabled = false;
		}

		private void Profinet_MenuItem_Click(object sender, RoutedEventArgs e)
		{
			ProfinetConfig profinetConfig = new ProfinetConfig(mSimulatorPlugin, this);
			profinetConfig.Show();
			SimuTools.ActiveTool = SimulatorTool.ProfinetConfig;
			SubToolDisabled = false;
		}

		private void EthernetIP_MenuItem_Click(object sender, RoutedEventArgs e)
		{
			EthernetIPConfig ethernetIPConfig = new EthernetIPConfig(mSimulatorPlugin, this);
			ethernetIPConfig.Show();
			SimuTools.ActiveTool = SimulatorTool.EthernetIPConfig;
			SubToolDisabled = false;
		}

		/// <summary>
		/// Backing field for RFTeleMappingEnabled. It is written only through the property, so
		/// change notifications are raised.
		/// </summary>
		private bool mRFTeleMappingEnabled = false;
		public bool RFTeleMappingEnabled
		{
			get { return mRFTeleMappingEnabled; }
			set
			{
				// Skipping equal values avoids raising PropertyChanged when nothing changed.
				if (value == mRFTeleMappingEnabled)
				{
					return;
				}
				mRFTeleMappingEnabled = value;
				NotifyPropertyChange("RFTeleMappingEnabled");
			}
		}
		/// <summary>
		/// Works the same way as the fieldbus submenu handler. Mapping is disabled first and
		/// enabled only for a stopped simulation whose device type matches below. It ignores sender
		/// and e, which is why InitRFTeleRecordBytes can call it with nulls.
		/// </summary>
		private void RFTelegram_MenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			RFTeleMappingEnabled = false;

			if (SimulationStop && SimuGeneralMethods.ProjectHeaderData != null)
			{
				if (string.IsNullOrEmpty(SimuGeneralMethods.ProjectHeaderData.DeviceType))
				{
					return;
				}
				ConfigDeviceType deviceType;
				if (Enum.TryParse(SimuGeneralMethods.ProjectHeaderData.DeviceType, out deviceType))
				{//[2023-10-16]Support Enovia
					// The range test compares underlying enum values, so which device types are in
					// range depends on the declaration order of ConfigDeviceType, not only on the
					// two named bounds.
					if (deviceType >= ConfigDeviceType.PROFINET && deviceType <= ConfigDeviceType.Ethernet_IP)
					{
						RFTeleMappingEnabled = true;
					}
				}
				else if (SimuGeneralMethods.ProjectHeaderData.DeviceType.Equals(mResourceManager.GetString("DEVICE_CBMCU")) ||
						 SimuGeneralMethods.ProjectHeaderData.DeviceType.Equals(mResourceManager.GetString("DEVICE_PB3")) ||
						 SimuGeneralMethods.ProjectHeaderData.DeviceType.Equals(mResourceManager.GetString("DEVICE_XBMCU")))
				{
					RFTeleMappingEnabled = true;
				}
			}
		}

		private void RFTele_Mapping_MenuItem_Click(object sender, RoutedEventArgs e)
		{
			RFTeleMapping mapWin = new RFTeleMapping(mSimulatorPlugin, this);
			mapWin.Show();
			SimuTools.ActiveTool = SimulatorTool.RFTele_Mapping;
			SubToolDisabled = false;
		}
		/// <summary>
		/// Reuses the submenu handler to refresh RFTeleMappingEnabled. It then creates the default
		/// mapping feature only when the shared feature list is empty, so repeated calls don't add
		/// duplicates.
		/// </summary>
		public void InitRFTeleRecordBytes()
		{
			RFTelegram_MenuItem_SubmenuOpened(null, null);
			if (RFTeleMappingEnabled && SimuGeneralMethods.RFTelegram.RFTeleMappingFeatures.Count <= 0)
			{
				AddRFTeleFeature(mResourceManager.GetString("HEADER_RF_TELEGRAM_MAPPING"), SimuGeneralMethods.RFTelegram.RFTeleMappingFeatures);
				foreach (RFTeleMappingFeature feature in SimuGeneralMethods.RFTelegram.RFTeleMappingFeatures)
				{
					// Runs on every feature in the list, which at this point is the single feature
					// just added.
					feature.FillRecordStructure();
				}
			}
		}
		/// <summary>
		/// Builds a feature with both a transmit and a receive telegram, each set to the standard
		/// telegram format from the resources, and appends it to the given collection.
		/// </summary>
		public void AddRFTeleFeature(string name, ICollection<RFTeleMappingFeature> features)
		{
			var newFeature = new RFTeleMappingFeature(name);
			newFeature.TransmitTelegram = new TransmitTelegram(mResourceManager.GetString("STR_TRANSMIT_TELEGRAM"), newFeature)
			{
				TeleFormat = GeneralMethods.mResourceManager.GetString("TELE_FORMAT_STANDARD_IR")
			};
			newFeature.ReceiveTegram = new ReceiveTelegram(mResourceManager.GetString("STR_RECEIVE_TELEGRAM"), newFeature)
			{
				TeleFormat = GeneralMethods.mResourceManager.GetString("TELE_FORMAT_STANDARD_IR")
			};
			features.Add(newFeature);
		}

		/// <summary>
		/// Steps the main panel's scale by 0.05 per call, in or out, animated over 600 ms. For
		/// example, a ScaleX of 1.00 goes to 1.05 when zooming in.
		/// </summary>
		private void ZoomInOut(bool zoom)
		{
			ScaleTransform scaleTransform = mainPanel.LayoutTransform as ScaleTransform;
			// A ScaleTransform is created on first use so later calls keep working on the same
			// instance.
			if (scaleTransform == null)
			{
				scaleTransform = new ScaleTransform(1, 1);
				mainPanel.LayoutTransform = scaleTransform;
			}
			DoubleAnimation doubleAnimation = new DoubleAnimation
			{ Duration = new Duration(TimeSpan.FromMilliseconds(600)) }; 
			if (zoom)
			{
				// The bound is checked before stepping, so the last step can end up to 0.05 beyond
				// 1.5. The same applies below 0.5 when zooming out.
				if (scaleTransform.ScaleX < 1.5)
				{
					// ZoomSimu stores the animation target, not the current on-screen scale.
					ZoomSimu = scaleTransform.ScaleX + 0.05;
					doubleAnimation.To = ZoomSimu;
					// One animation drives both axes, so the panel scales uniformly.
					scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, doubleAnimation);
					scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, doubleAnimation);
				}
			}
			else
			{
				if (scaleTransform.ScaleX > 0.5)
				{
					ZoomSimu = scaleTransform.ScaleX - 0.05;
					doubleAnimation.To = ZoomSimu;
					scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, doubleAnimation);
					scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, doubleAnimation); ;
				}
			}
			// Centering keeps the scaled panel in the middle of its container.
			mainPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
			mainPanel.VerticalAlignment = System.Windows.VerticalAlignment.Center;
		}

		/// <summary>
		/// Init RichTextBox trigger 
		/// </summary>
		private void InitRichTextBoxIntellisenseTrigger()
		{
			/// operators: P
			this.OpContentAssistTriggers.Add(new KeyGesture(Key.P, ModifierKeys.Alt));

			/// datatype: D
			this.DtContentAssistTriggers.Add(new KeyGesture(Key.D, ModifierKeys.Alt));

			/// function out: F
			this.FvContentAssistTriggers.Add(new KeyGesture(Key.F, ModifierKeys.Alt));
			/// Enovia: Press .(dot) shortcut key to show fuction intellisense.
			this.FvContentAssistTriggers.Add(new KeyGesture(Key.Decimal));

			/// user variables: U data block vars
			this.UvContentAssistTriggers.Add(new KeyGesture(Key.U, ModifierKeys.Alt));

			/// system output: O
			this.SovContentAssistTriggers.Add(new KeyGesture(Key.O, ModifierKeys.Alt));

			/// system input: I
			this.SivContentAssistTriggers.Add(new KeyGesture(Key.I, ModifierKeys.Alt));

			/// tags: T
			this.TagContentAssistTriggers.Add(new KeyGesture(Key.T, ModifierKeys.Alt));
		}

		/// <summary>
		/// Fill RichTextBox intellisense 
		/// </summary>
		private void InitRichTextBoxSource()
		{
			// Clear
			FvContentAssistSource.Clear();
			// Every source is cleared before refilling, so repeated calls rebuild the lists
			// instead of appending duplicates.
			FvOutputAssistSource.Clear();
			UvContentAssistSource.Clear();
			SovContentAssistSource.Clear();
			SivContentAssistSource.Clear();
			TagContentAssistSource.Clear();

			// Sorts each variable by its class. Function goes to the function list, System to the
			// user-variable list, and SysInput or SysOutput to the input or output list. Variables
			// of any other class are left out.
			foreach (var item in SimuGeneralMethods.SimuVariables)
			{
				if (item.Class == VarClass.Function)
				{
					FvContentAssistSource.Add(item.Source);
				}
				else if (item.Class == VarClass.System)
				{
					UvContentAssistSource.Add(item.Source);
				}
				else if (item.Class == VarClass.SysInput)
				{
					SivContentAssistSource.Add(item.Source);

					// Only input and output variables supply tags. Empty tags are skipped, and the
					// tag list has no duplicate check.
					if(!string.IsNullOrEmpty(item.Tag))
					{
						TagContentAssistSource.Add(item.Tag);
					}
				}
				else if (item.Class == VarClass.SysOutput)
				{
					SovContentAssistSource.Add(item.Source);

					if (!string.IsNullOrEmpty(item.Tag))
					{
						TagContentAssistSource.Add(item.Tag);
					}
				}
			}
		}

		/// <summary>
		/// Loads the data types from the embedded XML only while the shared list is empty, so later
		/// calls reuse the list. The data-type assist source is rebuilt on every call.
		/// </summary>
		private void FillDataTypes()
		{
			Stream stream = null;
			if (SimuGeneralMethods.SimuDatatypes.Count == 0)
			{
				try
				{
					XmlDocument xmlDoc = new XmlDocument();
					// The resource name must match the embedded file's namespace path exactly.
					stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ralsanix.Plugins.SimulatorTabFeature.Resources.Simu_DataType.xml");
					xmlDoc.Load(stream);

					XmlElement root = xmlDoc.DocumentElement;
					// Element names come from the resource file. If the root name doesn't match,
					// nothing is added and no error is logged.
					if (root.Name.Equals(mResourceManager.GetString("NODE_DATATYPE_HEADER")))
					{
						string strId = mResourceManager.GetString("SUBNODE_ID");
						string strName = mResourceManager.GetString("SUBNODE_NAME");
						string strSize = mResourceManager.GetString("SUBNODE_DATATYPE_SIZE");
						string strDescription = mResourceManager.GetString("SUBNODE_DATATYPE_DESCRIPTION");
						foreach (XmlNode subNode in root.ChildNodes)
						{
							// A child missing an expected node, or with a value that doesn't fit
							// UInt16, throws. The error is caught below, and the entries added
							// before it stay in the list.
							SimuGeneralMethods.SimuDatatypes.Add(new DataTypeModel
							{
								Id = UInt16.Parse(subNode.SelectSingleNode(strId).InnerText.Trim()),
								Name = subNode.SelectSingleNode(strName).InnerText.Trim(),
								Size = UInt16.Parse(subNode.SelectSingleNode(strSize).InnerText.Trim()),
								Description = subNode.SelectSingleNode(strDescription).InnerText.Trim(),
								DataType = GetDataTypeFromName(subNode.SelectSingleNode(strName).InnerText.Trim())
							});
						}
					}
				}
				catch (Exception ex)
				{
					// Load errors are reported through the plugin's Result log rather than
					// rethrown, so the view stays open with whatever was loaded.
					mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
				}
				finally
				{
					// The stream is closed in finally, so it is released on both success and
					// failure.
					if (stream != null)
					{
						stream.Close();
						stream.Dispose();
					}
				}
			}
			//Update intellisense source
			DtContentAssistSource.Clear();
			// Runs even when loading failed, so the assist list always matches the shared list.
			foreach (var item in SimuGeneralMethods.SimuDatatypes)
			{
				DtContentAssistSource.Add(item.Name);
			}
		}
		/// <summary>
		/// Maps a name to VarDataType only on an exact, case-sensitive match with a defined member.
		/// Any other name gives UNDEFINED.
		/// </summary>
		private VarDataType GetDataTypeFromName(string name)
		{
			VarDataType varDataType = VarDataType.UNDEFINED;
			try
			{
				if (Enum.IsDefined(typeof(VarDataType), name))
				{
					varDataType = (VarDataType)Enum.Parse(typeof(VarDataType), name);
				}
			}
			catch (Exception ex)
			{
				mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
			}
			return varDataType;
		}

		/// <summary>
		/// Loads the function blocks from embedded XML into the shared list, again only when the
		/// list is empty. Unlike the other two loaders, it doesn't touch any assist source.
		/// </summary>
		private void FillFnBlocks()
		{
			Stream stream = null;
			if (SimuGeneralMethods.SimuFunctions.Count == 0)
			{
				try
				{
					XmlDocument xmlDoc = new XmlDocument();
					stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ralsanix.Plugins.SimulatorTabFeature.Resources.Simu_FunctionBlock.xml");
					xmlDoc.Load(stream);

					XmlElement root = xmlDoc.DocumentElement;
					if (root.Name.Equals(mResourceManager.GetString("NODE_FUNCTION_HEADER")))
					{
						string strId = mResourceManager.GetString("SUBNODE_ID");
						string strName = mResourceManager.GetString("SUBNODE_NAME");
						string strType = mResourceManager.GetString("SUBNODE_TYPE");
						string strInParam = mResourceManager.GetString("SUBNODE_IP");
						string strOutParam = mResourceManager.GetString("SUBNODE_OP");
						string strParam = mResourceManager.GetString("SUBNODE_PARAM");

						foreach (XmlNode subNode in root.ChildNodes)
						{
							//Add function block
							var function = new FunctionBlockModel
							{
								Id = UInt16.Parse(subNode.SelectSingleNode(strId).InnerText.Trim()),
								Name = subNode.SelectSingleNode(strName).InnerText.Trim(),
							};

							//Get Input
							List<Parameter> inputParam = new List<Parameter>();
							// Each child of the input node becomes a Parameter with a name and a
							// type. A type name that isn't a VarDataType member becomes UNDEFINED.
							foreach (XmlNode param in subNode.SelectSingleNode(strInParam).ChildNodes)
							{
								inputParam.Add(new Parameter
								{
									Name = param.SelectSingleNode(strName).InnerText.Trim(),
									Type = this.GetDataTypeFromName(param.SelectSingleNode(strType).InnerText.Trim())
								});
							}

							//Get Output
							List<Parameter> outputParam = new List<Parameter>();
							foreach (XmlNode param in subNode.SelectSingleNode(strOutParam).ChildNodes)
							{
								outputParam.Add(new Parameter
								{
									Name = param.SelectSingleNode(strName).InnerText.Trim(),
									Type = this.GetDataTypeFromName(param.SelectSingleNode(strType).InnerText.Trim())
								});
							}

							// The block is added only after both parameter lists are built. A
							// malformed block stops the loop, but blocks already added remain.
							function.InputParam = inputParam;
							function.OutputParam = outputParam;

							SimuGeneralMethods.SimuFunctions.Add(function);
						}
					}
				}
				catch (Exception ex)
				{
					mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
				}
				finally
				{
					if (stream != null)
					{
						stream.Close();
						stream.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Loads the operators once into the shared list. It then rebuilds the operator assist
		/// source from the names in that list.
		/// </summary>
		private void FillOperators()
		{
			Stream stream = null;
			if (SimuGeneralMethods.SimuOperators.Count == 0)
			{
				try
				{
					XmlDocument xmlDoc = new XmlDocument();
					stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ralsanix.Plugins.SimulatorTabFeature.Resources.Simu_Operator.xml");
					xmlDoc.Load(stream);

					XmlElement root = xmlDoc.DocumentElement;
					if (root.Name.Equals(mResourceManager.GetString("NODE_OPERATOR_HEADER")))
					{
						string strId = mResourceManager.GetString("SUBNODE_ID");
						string strId1 = mResourceManager.GetString("SUBNODE_OPERATOR_ID");
						string strName = mResourceManager.GetString("SUBNODE_NAME");
						string strType = mResourceManager.GetString("SUBNODE_OPERATOR_TYPE");
						// Each operator gets an Id and an operator id parsed as UInt16. An
						// unparsable type becomes OperatorType.None. The precedence is looked up
						// by name in OperatorPrecedence, and a missing name gives 0.
						foreach (XmlNode subNode in root.ChildNodes)
						{
							SimuGeneralMethods.SimuOperators.Add(new OperatorModel
							{
								Id = UInt16.Parse(subNode.SelectSingleNode(strId).InnerText.Trim()),
								OpeartorId = UInt16.Parse(subNode.SelectSingleNode(strId1).InnerText.Trim()),
								Name = subNode.SelectSingleNode(strName).InnerText.Trim(),
								OperatorType = Enum.TryParse(subNode.SelectSingleNode(strType).InnerText.Trim(), out OperatorType opType) ? opType : OperatorType.None,
								PrecedenceOrder = SimuGeneralMethods.OperatorPrecedence.ContainsKey(subNode.SelectSingleNode(strName).InnerText.Trim()) ? SimuGeneralMethods.OperatorPrecedence[subNode.SelectSingleNode(strName).InnerText.Trim()] : (short)0,
							});
						}
					}
				}
				catch (Exception ex)
				{
					mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
				}
				finally
				{
					if (stream != null)
					{
						stream.Close();
						stream.Dispose();
					}
				}
			}
			//Update intellisense source
			OpContentAssistSource.Clear();
			foreach (var item in SimuGeneralMethods.SimuOperators)
			{
				// Several operators can share a name, and the Contains check keeps each name only
				// once in the assist list.
				if (!OpContentAssistSource.Contains(item.Name))
				{
					OpContentAssistSource.Add(item.Name);
				}
			}
		}

		/// <summary>
		/// Add new TabItem
		/// </summary>
		private TabItem AddTabItem(Program prg = null)
		{
			// Builds a tab for the given program, or for the last program in SimuPrograms when
			// none is passed. The layout is TabItem, ScrollViewer, an outer grid whose auto-width
			// column 0 holds the line numbers, and an inner grid in star column 1 that holds the
			// editor. Any failure is logged and gives null.
			try
			{
				// With no program passed, an empty SimuPrograms makes the index -1, and the catch
				// below returns null.
				TabItem item = new TabItem
				{
					Header = prg == null ? SimuGeneralMethods.SimuPrograms[SimuGeneralMethods.SimuPrograms.Count - 1].Name :
					prg.Name
				};
				// Tab, outer grid, inner grid and editor are named after the header.
				// FindRichTextBox relies on the editor's prefix-plus-header name.
				item.Name = item.Header.ToString();
				item.HeaderTemplate = tabDynamic.FindResource("TabHeader") as DataTemplate;
				// Every tab shares this view's context menu.
				item.ContextMenu = this.tabContextMenu;

				ScrollViewer scr = new ScrollViewer
				{
					HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
					VerticalScrollBarVisibility = ScrollBarVisibility.Auto
				};
				Grid grid2 = new Grid { Name = item.Header + "" };
				ColumnDefinition cd1 = new ColumnDefinition
				{
					Width = new GridLength(1, GridUnitType.Auto)
				};

				ColumnDefinition cd2 = new ColumnDefinition
				{
					Width = new GridLength(1, GridUnitType.Star)
				};

				grid2.ColumnDefinitions.Add(cd1);
				grid2.ColumnDefinitions.Add(cd2);

				Grid grid = new Grid { Name = mResourceManager.GetString("GRID_PREFIX") + item.Header };
				RichTextBoxEx rtb = new RichTextBoxEx
				{
					HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
					VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
				};
				rtb.Name = mResourceManager.GetString("RICHTEXT_PREFIX") + item.Header;
				// A failure while reading the program's document is logged here, and the tab is
				// still built with the editor's default document.
				try
				{
					Program docProgram = prg ?? SimuGeneralMethods.SimuPrograms[SimuGeneralMethods.SimuPrograms.Count - 1];
					// Programs with no document get an empty FlowDocument.
					rtb.Document = docProgram.Document == null ? new FlowDocument() : docProgram.Document;
				}
				catch (Exception e)
				{
					mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, e);
				}
				// Focus and mouse handlers are attached to each editor so this view can respond to
				// whichever tab is used.
				rtb.GotKeyboardFocus += RichTextBoxEx_GotKeyboardFocus;
				rtb.GotMouseCapture += RichTextBoxEx_GotMouseCapture;
				rtb.GotFocus += RichTextBoxEx_GotFocus;

				// Operators
				Binding opBindingTriggers = new Binding
				{
					Source = this.OpContentAssistTriggers
				};
				Binding opBindingSource = new Binding
				{
					Source = this.OpContentAssistSource
				};
				// Every tab binds to the same trigger and source collections on this view, one
				// pair per kind of suggestion. The loaders above fill those collections.
				rtb.SetBinding(RichTextBoxEx.OpContentAssistTriggersProperty, opBindingTriggers);
				rtb.SetBinding(RichTextBoxEx.OpContentAssistSourceProperty, opBindingSource);

				// Data types
				Binding dtBindingTriggers = new Binding
				{
					Source = this.DtContentAssistTriggers
				};
				Binding dtBindingSource = new Binding
				{
					Source = this.DtContentAssistSource
				};
				rtb.SetBinding(RichTextBoxEx.DtContentAssistTriggersProperty, dtBindingTriggers);
				rtb.SetBinding(RichTextBoxEx.DtContentAssistSourceProperty, dtBindingSource);

				Binding uvBindingTriggers = new Binding
				{
					Source = this.UvContentAssistTriggers
				};
				Binding uvBindingSource = new Binding
				{
					Source = this.UvContentAssistSource
				};
				rtb.SetBinding(RichTextBoxEx.UvContentAssistTriggersProperty, uvBindingTriggers);
				rtb.SetBinding(RichTextBoxEx.UvContentAssistSourceProperty, uvBindingSource);

				// Fieldbus tag

				Binding tagBindingTriggers = new Binding
				{
					Source = this.TagContentAssistTriggers
				};
				Binding tagBindingSource = new Binding
				{
					Source = this.TagContentAssistSource
				};
				rtb.SetBinding(RichTextBoxEx.TagContentAssistTriggersProperty, tagBindingTriggers);
				rtb.SetBinding(RichTextBoxEx.TagContentAssistSourceProperty, tagBindingSource);

				Binding sovBindingTriggers = new Binding
				{
					Source = this.SovContentAssistTriggers
				};
				Binding sovBindingSource = new Binding
				{
					Source = this.SovContentAssistSource
				};
				rtb.SetBinding(RichTextBoxEx.SovContentAssistTriggersProperty, sovBindingTriggers);
				rtb.SetBinding(RichTextBoxEx.SovContentAssistSourceProperty, sovBindingSource);

				Binding sivBindingTriggers = new Binding
				{
					Source = this.SivContentAssistTriggers
				};
				Binding sivBindingSource = new Binding
				{
					Source = this.SivContentAssistSource
				};
				rtb.SetBinding(RichTextBoxEx.SivContentAssistTriggersProperty, sivBindingTriggers);
				rtb.SetBinding(RichTextBoxEx.SivContentAssistSourceProperty, sivBindingSource);

				// Funktionaufruf
				Binding fvBindingTriggers = new Binding
				{
					Source = this.FvContentAssistTriggers
				};
				Binding fvBindingSource = new Binding
				{
					Source = this.FvContentAssistSource
				};
				rtb.SetBinding(RichTextBoxEx.FvContentAssistTriggersProperty, fvBindingTriggers);
				rtb.SetBinding(RichTextBoxEx.FvContentAssistSourceProperty, fvBindingSource);

				Binding fvOutputBindingTriggers = new Binding
				{
					Source = this.FvOutputAssistTriggers
				};
				Binding fvOutputBindingSource = new Binding
				{
					Source = this.FvOutputAssistSource
				};
				rtb.SetBinding(RichTextBoxEx.FvOutputAssistTriggersProperty, fvOutputBindingTriggers);
				rtb.SetBinding(RichTextBoxEx.FvOutputAssistSourceProperty, fvOutputBindingSource);

				// A line height of 1.0 is applied to both the editor and the number box so their
				// rows line up.
				Block.SetLineHeight(rtb, 1.0);
				grid.Children.Add(rtb);

				// The inner grid sits in the star-width column, and the number box in the
				// auto-width column 0.
				Grid.SetColumn(grid, 1);
				//Line numbers
				RichTextBoxEx rtbInNumber = new RichTextBoxEx
				{
					Name = mResourceManager.GetString("RICHTEXT_PREFIX") + item.Header,
					VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
					HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
					Foreground = new SolidColorBrush(System.Windows.Media.Colors.Blue),
					Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(235, 235, 235)),
					FontFamily = rtb.FontFamily,
					FontSize = rtb.FontSize,
					FontWeight = rtb.FontWeight,
					IsEnabled = false,
					Width = 25,
				};
				// The number box copies the editor's font and style so each number stays level
				// with its text line. It is disabled, so it can't be edited.
				Block.SetLineHeight(rtbInNumber, 1.0);
				rtbInNumber.Style = rtb.Style;
				Grid.SetColumn(rtbInNumber, 0);
				//End Line number
				grid2.Children.Add(grid);
				grid2.Children.Add(rtbInNumber);
				scr.Content = grid2;

				item.Content = scr;
				// The tab is tracked both in this view's openTabs and in the shared SimuTabs list.
				openTabs.Add(item);
				SimuGeneralMethods.SimuTabs.Add(item);

				// Runs only once the whole tree is assembled, so the first set of line numbers is
				// drawn for the loaded document.
				SimuCommonFunctions.AddLineNumbers(rtb);

				return item;
			}
			catch (Exception ex)
			{
				mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
			}

			return null;
		}

		/// <summary>
		/// Find RichTextBox in tabitem
		/// </summary>
		/// <param name="tabItem">TabItem</param>
		/// <returns></returns>
		public RichTextBoxEx FindRichTextBox(TabItem tabItem)
		{
			// Tries a name-based search first. If that finds nothing, it follows the fixed layout
			// built by AddTabItem. A null tab gives null.
			if (tabItem != null)
			{
				//Find tab item variable
				var tabRtb = FindChild<RichTextBoxEx>(tabItem, mResourceManager.GetString("RICHTEXT_PREFIX") + tabItem.Header?.ToString());

				//If tab item variable == null, retry 
				if (tabRtb == null)
				{
					// Path: ScrollViewer content, outer grid Children[0] (the inner grid), then
					// its Children[0] (the editor). Any step of the wrong type gives null.
					tabRtb = ((((((tabItem.Content as ScrollViewer)?.Content // Scrollviewer
						as Grid)?.Children[0] // Tab Grid
						as Grid)?.Children[0] // Inner grid
						as RichTextBoxEx))); // RichTextBox
				}

				return tabRtb;
			}
			return null;
		}

		/// <summary>
		/// Add line number into RichTextBox
		/// </summary>
		/// <param name="richTextBox1">RichTextBox</param>
		public void AddLineNumbers(RichTextBox richTextBox1)
		{
			// Finds the number box as Children[1] of the editor's grandparent grid, which matches
			// the layout from AddTabItem. It then rewrites one bold number per text line. Errors
			// are logged, not thrown.
			try
			{
				RichTextBoxEx rtbInNumber;
				// An editor that isn't inside that two-grid layout, or whose second child isn't a
				// RichTextBoxEx, is left alone.
				if (richTextBox1 != null &&
					((richTextBox1.Parent as Grid)?.Parent as Grid)?.Children?.Count > 1 &&
					(((richTextBox1.Parent as Grid)?.Parent as Grid).Children[1].GetType() == typeof(RichTextBoxEx)))
				{
					rtbInNumber = (((richTextBox1.Parent as Grid).Parent as Grid).Children[1] as RichTextBoxEx);
				}
				else
				{
					return;
				}

				if (richTextBox1.Document == null)
				{
					return;
				}
				if (rtbInNumber != null)
				{
					//Split lines
					var lines = (new TextRange(richTextBox1.Document.ContentStart,
						richTextBox1.Document.ContentEnd)).Text?.Split(new[] { Environment.NewLine },
						StringSplitOptions.None);
					if (lines == null)
					{
						return;
					}
					// Text from a TextRange usually ends with a newline, which leaves an empty
					// last element after the split. That element isn't counted. For example,
					// "a\r\nb\r\n" splits into three parts and gives 2 lines.
					int numberOfLines = lines[lines.Length - 1].Equals(string.Empty) ? lines.Length - 1 : lines.Length;
					// Widens the column by digit count: 25 for up to 9 lines, 28 for up to 99, 38
					// for up to 999 and 48 above that.
					if (numberOfLines <= 9)
					{
						rtbInNumber.Width = 25.0;
					}
					else if (numberOfLines <= 99)
					{
						rtbInNumber.Width = 28.0;
					}
					else if (numberOfLines <= 999)
					{
						rtbInNumber.Width = 38.0;
					}
					else
					{
						rtbInNumber.Width = 48.0;
					}

					// Old numbers are cleared and rebuilt from scratch on every call.
					rtbInNumber.Document.Blocks.Clear();
					// The fixed line height with BlockLineHeight keeps each number's row the same
					// height as the editor's rows.
					Paragraph p = new Paragraph { LineHeight = 18.73, LineStackingStrategy = System.Windows.LineStackingStrategy.BlockLineHeight };
					for (int i = 1; i <= numberOfLines; i++)
					{
						// Each number ends with its own line break, and all numbers go into one
						// paragraph, so they stack one per row.
						Run r = new Run
						{
							Text = i.ToString() + "\r\n",
							FontFamily = richTextBox1.FontFamily,
							FontSize = richTextBox1.FontSize,
							FontWeight = FontWeights.Bold,
						};
						p.Inlines.Add(r);
					}
					rtbInNumber.Document.Blocks.Add(p);
				}
			}
			catch (Exception ex)
			{
				mSimulatorPlugin.Result(EnumLogLevel.Error, string.Empty, ex);
			}
		}

		/// <summary>
		/// Find visualcontrol in parent 
		/// </summary>
		/// <typeparam name="T">Type</typeparam>
		/// <param name="parent">Window</param>
		/// <param name="childName">Control name</param>
		/// <returns></returns>
		public static T FindChild<T>(DependencyObject parent, string childName)
		  where T : DependencyObject
		{
			// A null parent, including a ContentControl whose Content is null or not a
			// DependencyObject, gives null.
			if (parent == null)
			{
				return null;
			}

			T foundChild = null;
			// A ContentControl is searched only through its Content, recursively. A TabItem
			// therefore leads to its ScrollViewer and then to the outer grid.
			if (parent is ContentControl)
			{
				foundChild = FindChild<T>((parent as ContentControl).Content as DependencyObject, childName);
				if (foundChild != null)
				{
					return foundChild;
				}
			}
			else if (parent is FrameworkElement)
			{
				// Other framework elements are searched by GeneralMethods.FindChild. A parent that
				// is neither a ContentControl nor a FrameworkElement gives null.
				foundChild = GeneralMethods.FindChild<T>(parent as FrameworkElement, childName);
				if (foundChild != null)
				{
					return foundChild;
				}
			}

			return foundChild;
		}

		#endregion Trigger Events
	}
}
