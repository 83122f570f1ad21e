/*
 * Keeps a channel number and its frequency in step for a country, edition and range chosen from a
 * nested lookup table, and updates the channel field's allowed range, tooltips and validation
 * rules to match. SetChannelData finds the channel definition and hands it to SetConfigForChannel,
 * which converts in one direction and calls UpdateChannelBinding to refresh the limits on the
 * decimal and hex text boxes. The methods share state through FieldList, the selected country,
 * edition and range, and the load, reject and createTree flags. GetParentConfig,
 * TvItem_MouseDoubleClick and FillEditionList serve the tree view and the edition list.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Ralsanix.Common;
using Ralsanix.Common.ErrorProvider;
using Ralsanix.Common.Infrastructure;
using Ralsanix.Device;
using Ralsanix.PluginLoader;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : ITabItemFeature
    {
        /// <summary>
        /// Set channel specific data such as start band, stop band and power.
        /// </summary>
        /// <param name="id">Identifier of item in treeview.</param>
        private void SetChannelData(uint id = 0)
        {
            // Stays null unless country, edition and range are all found; if any level is missing,
            // the method does nothing.
            FrequencyChannel defaultChannelItem = null;

            if (ConfigGeneralMethods.FrequencyChannelSet.Any(c => c.Key.Value.Equals(selectedCountry)))
            {
                var editions = ConfigGeneralMethods.FrequencyChannelSet.First(c => c.Key.Value.Equals(selectedCountry)).Value;

                if (editions.Any(e => e.Key.Value.Equals(selectedEdition)))
                {
                    var ranges = editions.First(e => e.Key.Value.Equals(selectedEdition)).Value;

                    if (ranges.Any(r => r.Key.Value.Equals(selectedRange)))
                    {
                        defaultChannelItem = ranges.First(r => r.Key.Value.Equals(selectedRange)).Value;
                    }
                }
            }

            if (defaultChannelItem != null)
            {
                // The default power replaces the field only when not loading, so loaded values are
                // kept.
                if (!load)
                {
                    FieldList.First(f => f.Id == (uint)DataIdentifiers.Power).Value = defaultChannelItem.Power;
                }

                // An id of 0 lets both directions be tried, with channel taking precedence.
                SetConfigForChannel(id, defaultChannelItem);
            };
        }
        private void SetConfigForChannel(uint id, FrequencyChannel temp)
        {
            var channelApplied = false;
            // A channel edit, or an id of 0, derives frequency from channel; only when this does
            // not happen is the reverse tried.
            if ((id == 0) || (id == CHANNEL_ID))
            {
                ushort channel;
                
                // A channel value that does not parse as ushort skips this branch, so with an id
                // of 0 the frequency branch runs instead.
                if (ushort.TryParse(FieldList.First(f => f.Id == CHANNEL_ID).Value, out channel))
                {
                    // Called before clamping so MinValue and MaxValue reflect the current band
                    // rather than a previous one.
                    UpdateChannelBinding(temp);

                    // get minimum and maximum value for channel
                    var minVal = FieldList.First(f => f.Id == CHANNEL_ID).MinValue;
                    var maxVal = FieldList.First(f => f.Id == CHANNEL_ID).MaxValue;
                    if (channel < minVal)
                    {
                        channel = (ushort)minVal;
                    }
                    if (channel > maxVal)
                    {
                        channel = (ushort)maxVal;
                    }
                    // The frequency is in Hz, and the band values are in MHz parsed invariantly:
                    // StartBand "865.0", ChannelSp "0.2" and channel 5 give (865.0 + 5 * 0.2) *
                    // 1000000 = 866000000.
                    FieldList.First(f => f.Id == (uint)DataIdentifiers.Frequency).Value =
                                                ((double.Parse(temp.StartBand, CultureInfo.InvariantCulture) +
                                                  (channel * double.Parse(temp.ChannelSp, CultureInfo.InvariantCulture))) * 1000000).ToString();
                    channelApplied = true;
                }
            }
            if (!channelApplied && ((id == 0) || (id == (uint)DataIdentifiers.Frequency)))
            {
                int freq;
                // The frequency must parse as an int, so text outside the int range or with a
                // decimal point leaves the channel unchanged.
                if (int.TryParse(FieldList.First(f => f.Id == (uint)DataIdentifiers.Frequency).Value, out freq))
                {
                    // This is the reverse of the formula above: 866000000 with StartBand 865.0 and
                    // ChannelSp 0.2 gives (866000000 - 865000000) / 200000 = 5. A frequency
                    // between channels produces a fractional string such as "5.5".
                    FieldList.First(f => f.Id == CHANNEL_ID).Value =
                                                  (((freq - (double.Parse(temp.StartBand, CultureInfo.InvariantCulture) * 1000000)) /
                                                   (double.Parse(temp.ChannelSp, CultureInfo.InvariantCulture) * 1000000))).ToString();
                    var ctrlHex = (TextBox)FindName(mResourceManager.GetString("CTRL_HEX_VALUE") + CHANNEL_ID);
                    uint hexChannel;
                    // A fractional or negative channel string fails uint parsing, so the hex box
                    // is left as it was.
                    if ((ctrlHex != null) && uint.TryParse(FieldList.First(f => f.Id == CHANNEL_ID).Value, out hexChannel))
                    {
                        var temphex = hexChannel.ToString("X");
                        // The hex value is padded to an even number of digits, so 5 becomes "05"
                        // and 0x1A0 becomes "01A0".
                        ctrlHex.Text = (temphex.Length % 2 != 0) ? "0" + temphex : temphex;
                    }
                }
            }
            // Runs again after either conversion so the control limits are always refreshed, even
            // when neither branch applied.
            UpdateChannelBinding(temp);
        }
        
        /// <summary>
        /// Update min and max range for controls.
        /// </summary>
        private void UpdateChannelBinding(FrequencyChannel temp)
        {
            var ctrlDec = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + CHANNEL_ID);
            var ctrlHex = (TextBox)FindName(mResourceManager.GetString("CTRL_HEX_VALUE") + CHANNEL_ID);
            long chMin = 0, chMax = 0;
            // Both controls must exist; otherwise FieldList limits are not touched.
            if ((ctrlDec != null) && (ctrlHex != null))
            {
                var temp_step = double.Parse(temp.StopBand, CultureInfo.InvariantCulture) - double.Parse(temp.StartBand, CultureInfo.InvariantCulture);
                var channel_sp = double.Parse(temp.ChannelSp, CultureInfo.InvariantCulture);

                chMax = 0;
                if (temp_step > 0)
                {
                    // Gives the number of channel steps in the band, rounded half away from zero:
                    // 868.0 - 865.0 = 3.0, divided by 0.2, gives 15. With zero or negative spacing
                    // the raw width is used, and a non-positive width leaves 0.
                    chMax = (channel_sp > 0) ?
                        long.Parse(Math.Round(temp_step / channel_sp, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture)) :
                            long.Parse(Math.Round(temp_step, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture));
                }
                chMin = (chMax > 0) ? ((temp.StartBand.Equals("902.1") && temp.StopBand.Equals("926.1") && temp.ChannelSp.Equals("0.3")) ? 3 : 0) : 0;
                chMax = (chMin == 3) ? chMax + 3 : chMax;
                FieldList.First(f => f.Id == CHANNEL_ID).MinValue = chMin;
                FieldList.First(f => f.Id == CHANNEL_ID).MaxValue = chMax;

                if (ctrlDec != null)
                {
                    ctrlDec.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), chMin, chMax);
                    var validate = new RangeValidator
                    {
                        ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), chMin, chMax),
                        MinValue = chMin.ToString(),
                        MaxValue = chMax.ToString()
                    };
                    var bind = BindingOperations.GetBinding(ctrlDec, TextBox.TextProperty);

                    // Walks backwards and replaces each existing rule whose type name matches the
                    // new validator. If no such rule exists, none is added.
                    for (var index = bind.ValidationRules.Count - 1; index >= 0; index--)
                    {
                        if (bind.ValidationRules[index].GetType().Name.Equals(validate.GetType().Name))
                        {
                            bind.ValidationRules.RemoveAt(index);
                            bind.ValidationRules.Add(validate);
                        }
                    }
                    // The modified binding is reapplied, and UpdateSource pushes the current text
                    // through the new range rule so the error state reflects the new limits at
                    // once.
                    BindingOperations.SetBinding(ctrlDec, TextBox.TextProperty, bind);
                    ctrlDec.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                }

                if (ctrlHex != null)
                {
                    // The limits are formatted as padded hex like the box contents, so 15 becomes
                    // "0F" for the tooltip and the hex rule.
                    var minMacChannel = chMin.ToString("X");
                    var maxMacChannel = chMax.ToString("X");
                    minMacChannel = (minMacChannel.Length % 2 != 0) ? "0" + minMacChannel : minMacChannel;
                    maxMacChannel = (maxMacChannel.Length % 2 != 0) ? "0" + maxMacChannel : maxMacChannel;

                    ctrlHex.ToolTip = string.Format(mResourceManager.GetString("PARAM_HEX_RANGE"), minMacChannel, maxMacChannel);
                    var validate = new HexRangeValidationRule
                    {
                        ErrorMessage = string.Format(mResourceManager.GetString("PARAM_HEX_RANGE"), minMacChannel, maxMacChannel),
                        MinValue = minMacChannel.ToString(),
                        MaxValue = maxMacChannel.ToString()
                    };
                    var bind = BindingOperations.GetBinding(ctrlHex, TextBox.TextProperty);

                    for (var index = bind.ValidationRules.Count - 1; index >= 0; index--)
                    {
                        if (bind.ValidationRules[index].GetType().Name.Equals(validate.GetType().Name))
                        {
                            bind.ValidationRules.RemoveAt(index);
                            bind.ValidationRules.Add(validate);
                        }
                    }
                    // The hex text is saved around the rebinding and restored afterwards, so
                    // reapplying the binding does not replace what the box shows.
                    var temp2 = ctrlHex.Text;
                    BindingOperations.SetBinding(ctrlHex, TextBox.TextProperty, bind);
                    ctrlHex.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    ctrlHex.Text = temp2;
                }
            }
        }

        /// <summary>
        /// Fetch parent item in treeview according to child name.
        /// </summary>
        /// <param name="name">Name of item</param>
        /// <returns>int value corresponding to parent for that item.</returns>
        private int GetParentConfig(string name)
        {
            var parent = 0;
            // The match is on any child name in any group. The first matching group's key supplies
            // the parent number.
            if (ConfigGeneralMethods.ConfigParamSetParent.Any(c => c.Value.Any(s => s.Equals(name))))
            {
                // The number is read from the part after the first underscore, so a key "Group_3"
                // yields 3. A key without a numeric second part throws here.
                return int.Parse(ConfigGeneralMethods.ConfigParamSetParent.First(c => c.Value.Any(s => s.Equals(name))).Key.Split('_')[1]);
            }

            // Zero means no group lists the name.
            return parent;
        }

        /// <summary>
        /// Raised on double click of mouse on item.
        /// </summary>
        private void TvItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The reject flag set when handling a leaf item makes the next call return early and
            // clears the flag.
            if (reject)
            {
                reject = false;
                return;
            }
            var tvItem = sender as TreeViewItem;
            if ((tvItem != null) && (tvItem.IsSelected))
            {
                // Cleared before changing the combo box selection so the selection change does not
                // rebuild the tree.
                createTree = false;
                cmb_ConfigSet.SelectedItem = tvItem.ToolTip;
                if (tvItem.Items.Count == 0)
                {
                    // Leaf items leave the event unhandled and arm reject, so the following
                    // invocation of this handler is skipped.
                    e.Handled = false;
                    reject = true;
                }
                // Select corresponding node
                tvItem.IsSelected = true;
            }
        }

        /// <summary>
        /// Fill edition list
        /// </summary>
        /// <param name="selCountry"> Selected country</param>
        private ObservableCollection<ChannelCommonStruct> FillEditionList(string selCountry)
        {
            var editionList = new ObservableCollection<ChannelCommonStruct>();
            if (ConfigGeneralMethods.FrequencyChannelSet.Any(c => c.Key.Value.Equals(selCountry)))
            {
                // Each edition key of the matching country is copied into a new
                // ChannelCommonStruct. An unknown country yields an empty list.
                foreach (var edition in ConfigGeneralMethods.FrequencyChannelSet.First(c => c.Key.Value.Equals(selCountry)).Value.Select(c => c.Key).ToList())
                {
                    if (editionList.Where(ed => ed.Value.Equals(edition.Value)) != null)
                    {
                        editionList.Add(new ChannelCommonStruct { Code = edition.Code, Value = edition.Value });
                    }
                }
            }
            return editionList;
        }
    }
}
