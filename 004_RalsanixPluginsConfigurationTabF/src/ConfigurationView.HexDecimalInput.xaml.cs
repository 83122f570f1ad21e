/*
 * Keeps the hex and decimal text boxes of the configuration view in step with the FieldList items
 * they edit. UpdateBsacValueType swaps the validation rules on the field-19 box between a
 * two-digit hex format and a decimal 0–255 format, converts the shown text, and then calls
 * DigitValue_LostFocus so the stored value follows. UpdateFreqRange adds or removes a legacy
 * frequency rule on the field-2 box. The two LostFocus handlers push the text to its binding
 * source and, when it passes validation, read the field id from the control name and write the
 * value into the matching item. The decimal handler also sets per-bit check boxes and shows
 * address warnings, while the remaining helpers pick default combo items and copy the power
 * selection.
 */
using Ralsanix.Common;
using Ralsanix.Common.ErrorProvider;
using Ralsanix.Common.Infrastructure;
using Ralsanix.PluginLoader;
using Newtonsoft.Json;
using ObjectsComparer;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using MessageBoxImage = Ralsanix.Common.Infrastructure.MessageBoxImage;

namespace Ralsanix.Plugins.ConfigurationTabFeature
{
    /// <summary>
    /// Interaction logic for ConfigurationView.xaml
    /// </summary>
    public partial class ConfigurationView : ITabItemFeature
    {
        #region Private Functions

        /// <summary>
        /// Updates value type of TSAC address configuration
        /// </summary>
        /// <param name="isLegacy"></param>
        private void UpdateBsacValueType(bool isLegacy)
        {
            // The control name is built from a resource prefix and the fixed id 19, so a view that
            // names the box differently yields null and the method does nothing.
            TextBox txtBox = (TextBox)FindName(mResourceManager.GetString("CTRL_DIGIT_VALUE") + 19.ToString());
            if (txtBox != null)
            {
                // Rules are added to or removed from this same Binding object, which is then set
                // on the box again at the end of the method.
                Binding binding = BindingOperations.GetBinding(txtBox, TextBox.TextProperty);
                if (isLegacy)
                {
                    // The flag records whether any rule was added or removed, and the text is
                    // converted only in that case. A second call in the same mode changes no
                    // rules, so text that was already converted is not converted again.
                    bool refreshBinding = false;
                    //Numeric validation
                    if (binding.ValidationRules.Any(v => v.GetType().Name.Equals(new NumericValidationRule().GetType().Name)))
                    {
                        // Rules are matched by type name, not by instance, and only the first
                        // matching rule is removed.
                        binding.ValidationRules.RemoveAt(binding.ValidationRules.IndexOf(binding.ValidationRules.First(v => v.GetType().Name.Equals(new NumericValidationRule().GetType().Name))));
                        refreshBinding = true;
                    }
                    //Range validation
                    if (binding.ValidationRules.Any(v => v.GetType().Name.Equals(new RangeValidator().GetType().Name)))
                    {
                        binding.ValidationRules.RemoveAt(binding.ValidationRules.IndexOf(binding.ValidationRules.First(v => v.GetType().Name.Equals(new RangeValidator().GetType().Name))));
                        refreshBinding = true;
                    }

                    // Hex value validation
                    if (!binding.ValidationRules.Any(v => v.GetType().Name.Equals(new HexWithoutPrefixValidationRule().GetType().Name)))
                    {
                        // The tooltip is set only when the hex rule is newly added, so it is not
                        // reset on later calls in the same mode.
                        txtBox.ToolTip = mResourceManager.GetString("ERRMSG_MA_HEX_VALUE");
                        HexWithoutPrefixValidationRule validationRule = new HexWithoutPrefixValidationRule();
                        validationRule.ErrorMessage = mResourceManager.GetString("ERRMSG_MA_HEX_VALUE");

                        binding.ValidationRules.Add(validationRule);
                        refreshBinding = true;
                    }

                    // Length of hex value validation
                    if (!binding.ValidationRules.Any(v => v.GetType().Name.Equals(new LengthValidator().GetType().Name)))
                    {
                        // A minimum and maximum of "2" means exactly two hex digits, such as "1F".
                        LengthValidator validationRule = new LengthValidator
                        {
                            MinLength = "2",
                            MaxLength = "2",
                            ErrorMessage = string.Format(mResourceManager.GetString("ERRMSG_INVALID_LENGTH"), "2"),
                            ValidationType = LengthValidator.DataType.Hex
                        };

                        binding.ValidationRules.Add(validationRule);
                        refreshBinding = true;
                    }

                    // Convert decimal value into hex value
                    if (refreshBinding && !txtBox.GetBindingExpression(TextBox.TextProperty).HasValidationError)
                    {
                        // The decimal text is parsed as a byte and rewritten through
                        // ByteArrayToHexString. byte.Parse throws for non-numeric text or values
                        // over 255, and this method has no handler for that, so the exception
                        // reaches the caller.
                        txtBox.Text = GeneralMethods.ByteArrayToHexString(new byte[] { byte.Parse(txtBox.Text) });
                        // Passing a null event argument re-runs the decimal handler to store the
                        // new text. Because the hex rule is now present, that handler uses the
                        // text as typed and does not convert it again.
                        DigitValue_LostFocus(txtBox, null);
                    }
                }
                else
                {
                    // This branch mirrors the legacy branch: it removes the hex rules, adds the
                    // numeric and 0–255 range rules, and converts the text back to decimal.
                    bool refreshBinding = false;
                    // Hex value validation
                    if (binding.ValidationRules.Any(v => v.GetType().Name.Equals(new HexWithoutPrefixValidationRule().GetType().Name)))
                    {
                        binding.ValidationRules.RemoveAt(binding.ValidationRules.IndexOf(binding.ValidationRules.First(v => v.GetType().Name.Equals(new HexWithoutPrefixValidationRule().GetType().Name))));
                        refreshBinding = true;
                    }

                    // Length of hex value validation
                    if (binding.ValidationRules.Any(v => v.GetType().Name.Equals(new LengthValidator().GetType().Name)))
                    {
                        binding.ValidationRules.RemoveAt(binding.ValidationRules.IndexOf(binding.ValidationRules.First(v => v.GetType().Name.Equals(new LengthValidator().GetType().Name))));
                        refreshBinding = true;
                    }

                    //Numeric validation
                    if (!binding.ValidationRules.Any(v => v.GetType().Name.Equals(new NumericValidationRule().GetType().Name)))
                    {
                        NumericValidationRule validationRule = new NumericValidationRule();
                        validationRule.ErrorMessage = mResourceManager.GetString("ERRMSG_NUMERIC_VALUE");

                        binding.ValidationRules.Add(validationRule);
                        refreshBinding = true;
                    }

                    // Range value validation
                    if (!binding.ValidationRules.Any(v => v.GetType().Name.Equals(new RangeValidator().GetType().Name)))
                    {
                        // The tooltip and error message show the 0 to 255 range through the
                        // TT_PARAM_RANGE format string.
                        txtBox.ToolTip = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), (byte)0, (byte)255);
                        RangeValidator validationRule = new RangeValidator
                        {
                            ErrorMessage = string.Format(mResourceManager.GetString("TT_PARAM_RANGE"), (byte)0, (byte)255),
                            MinValue = ((byte)0).ToString(),
                            MaxValue = ((byte)255).ToString()
                        };

                        binding.ValidationRules.Add(validationRule);
                        refreshBinding = true;
                    }

                    // Convert hex value into decimal value
                    if (refreshBinding && !txtBox.GetBindingExpression(TextBox.TextProperty).HasValidationError)
                    {
                        // The text is parsed as base-16 without a prefix, for example "1F" becomes
                        // 31, which is written as "31".
                        txtBox.Text = Convert.ToUInt16(txtBox.Text, 16).ToString();
                        // The hex rule is gone by now, so the decimal handler turns "31" back into
                        // a hex byte before storing it with a "0x" prefix.
                        DigitValue_LostFocus(txtBox, null);
                    }
                }
                // Setting the binding again makes the box use the changed rule set.
                BindingOperations.SetBinding(txtBox, TextBox.TextProperty, binding);
            }
        }

        /// <summary>
        /// Updates frequency range of transmit frequency
        /// </summary>
        /// <param name="legacy"></param>
        private void UpdateFreqRange(bool legacy)
        {
            // The transmit frequency box is found by a resource prefix plus field id 2. If it is
            // missing, no rules change.
            TextBox txtBoxTFreq = (TextBox)FindName(mResourceManager.GetString("CTRL_VALUE") + 2.ToString());
            if (txtBoxTFreq != null)
            {
                Binding binding = BindingOperations.GetBinding(txtBoxTFreq, TextBox.TextProperty);
                if (legacy)
                {
                    // Numeric validation
                    if (!binding.ValidationRules.Any(v => v.GetType().Name.Equals(new LegacyFrequencyValidationRule().GetType().Name)))
                    {
                        txtBoxTFreq.ToolTip = string.Format(mResourceManager.GetString("LEGACY_F1_PARAM_RANGE"));
                        LegacyFrequencyValidationRule validationRule = new LegacyFrequencyValidationRule();
                        validationRule.ErrorMessage = string.Format(mResourceManager.GetString("LEGACY_F1_PARAM_RANGE"));
                        binding.ValidationRules.Add(validationRule);
                    }
                }
                else
                {
                    // Leaving legacy mode removes only the first legacy frequency rule found by
                    // type name.
                    if (binding.ValidationRules.Any(v => v.GetType().Name.Equals(new LegacyFrequencyValidationRule().GetType().Name)))
                    {
                        binding.ValidationRules.RemoveAt(binding.ValidationRules.IndexOf(binding.ValidationRules.First(v => v.GetType().Name.Equals(new LegacyFrequencyValidationRule().GetType().Name))));
                    }
                }
                BindingOperations.SetBinding(txtBoxTFreq, TextBox.TextProperty, binding);
            }
        }

        /// <summary>
        /// Set combobox selection for Country,license,frequency selection
        /// </summary>
        /// <param name="countryCmbBox"></param>
        /// <param name="licenseCmbBox"></param>
        /// <param name="rangeCmbBox"></param>
        private void SetCountryEditionChannel(ComboBox countryCmbBox, ComboBox licenseCmbBox, ComboBox rangeCmbBox)
        {
            // Together, the length check and the case-insensitive StartsWith amount to a
            // case-insensitive equality with the resource string. The index of the first matching
            // item is selected, and -1 clears the selection when nothing matches.
            countryCmbBox.SelectedIndex = countryCmbBox.Items != null && countryCmbBox.ItemsSource.Cast<ChannelCommonStruct>()
                .Any(x => x.Value.Length == mResourceManager.GetString("COUNTRY_NORTH_AMERICA").Length &&
                          x.Value.StartsWith(mResourceManager.GetString("COUNTRY_NORTH_AMERICA"),
                              StringComparison.OrdinalIgnoreCase))
                ? countryCmbBox.ItemsSource.Cast<ChannelCommonStruct>().ToList().FindIndex(x => x.Value.Length == mResourceManager.GetString("COUNTRY_NORTH_AMERICA").Length &&
                                                                                               x.Value.StartsWith(mResourceManager.GetString("COUNTRY_NORTH_AMERICA"),
                                                                                                   StringComparison.OrdinalIgnoreCase))
                : -1;

            // Applies the same equality match to the license combo box using the EDITION_EXEMPT
            // resource string.
            licenseCmbBox.SelectedIndex = licenseCmbBox.Items != null && licenseCmbBox.ItemsSource.Cast<ChannelCommonStruct>().Any(x => x.Value.Length == mResourceManager.GetString("EDITION_EXEMPT").Length &&
                                                                                                                                    x.Value.StartsWith(mResourceManager.GetString("EDITION_EXEMPT"), StringComparison.OrdinalIgnoreCase))
                ? licenseCmbBox.ItemsSource.Cast<ChannelCommonStruct>().ToList().FindIndex(x => x.Value.Length == mResourceManager.GetString("EDITION_EXEMPT").Length &&
                                                                                                x.Value.StartsWith(mResourceManager.GetString("EDITION_EXEMPT"), StringComparison.OrdinalIgnoreCase))
                : -1;

            // Applies the same equality match to the range combo box using the RANGE_903_927
            // resource string.
            rangeCmbBox.SelectedIndex = rangeCmbBox.Items != null && rangeCmbBox.ItemsSource.Cast<ChannelCommonStruct>().Any(x => x.Value.Length == mResourceManager.GetString("RANGE_903_927").Length &&
                                                                                                                                 x.Value.StartsWith(mResourceManager.GetString("RANGE_903_927"), StringComparison.OrdinalIgnoreCase))
                ? rangeCmbBox.ItemsSource.Cast<ChannelCommonStruct>().ToList().FindIndex(x => x.Value.Length == mResourceManager.GetString("RANGE_903_927").Length &&
                                                                                              x.Value.StartsWith(mResourceManager.GetString("RANGE_903_927"), StringComparison.OrdinalIgnoreCase))
                : -1;
        }

        /// <summary>
        /// Event raised when move focus out of Hex value input boxes
        /// </summary>
        /// <param name="sender">TextBox object</param>
        /// <param name="e">TextChangedEventArgs</param>
        private void HexValue_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is TextBox txtBox)
                {
                    // UpdateSource makes the binding write the text and run its rules, so the
                    // error state read next reflects the current input.
                    txtBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                    if (!txtBox.GetBindingExpression(TextBox.TextProperty).HasValidationError)
                    {
                        // The control name is expected to look like the CTRL_HEX_VALUE prefix,
                        // then the field id, then "_" and more text. The part before the first
                        // underscore has the prefix stripped and the remainder is parsed as the
                        // id. Text that is not numeric throws and is logged below.
                        uint configId = uint.Parse(txtBox.Name.Split('_')[0].Substring(mResourceManager.GetString("CTRL_HEX_VALUE").Length));
                        // First throws when no field has the parsed id, and the catch below logs
                        // that as well.
                        ConfigFieldsItem configField = FieldList.First(f => f.Id == configId);
                        string value = txtBox.Text;
                        // Only the channel field is written here. Its hex text is parsed with a
                        // "0x" prefix, so "1A" is stored as decimal "26", while the box keeps
                        // showing "1A".
                        if (configField.Id == CHANNEL_ID)
                        {
                            // Convert hex value into decimal value and display the result
                            configField.Value = Convert.ToUInt16(("0x" + value), 16).ToString();
                            txtBox.Text = value;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Every exception in the handler is logged at Error level and swallowed, so the
                // focus change itself never fails.
                mConfigurationPlugin.Result(EnumLogLevel.Error, string.Empty, exception, false);
            }
        }

        /// <summary>
        /// Event raised when move focus out of Decimal value input boxes
        /// </summary>
        /// <param name="sender">TextBox object</param>
        /// <param name="e">TextChangedEventArgs</param>
        private void DigitValue_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is TextBox txtBox)
                {
                    // The decimal handler uses the same order as the hex one: it writes the
                    // source, checks for validation errors, then reads the id from the name with
                    // the CTRL_DIGIT_VALUE prefix.
                    txtBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                    if (!txtBox.GetBindingExpression(TextBox.TextProperty).HasValidationError)
                    {
                        // The id parse and the lookup below throw for an unexpected name or id,
                        // and those exceptions are logged by the catch at the end of the handler.
                        uint configId = uint.Parse(txtBox.Name.Split('_')[0].Substring(mResourceManager.GetString("CTRL_DIGIT_VALUE").Length));
                        ConfigFieldsItem configField = FieldList.First(f => f.Id == configId);
                        string value = txtBox.Text;

                        // SET TSAC ADDRESS SPECIAL CASE
                        if (configField.Id == 19)
                        {
                            // For field 19 a present hex rule means the box already holds hex
                            // (legacy mode), so the text is kept. Otherwise the decimal text is
                            // converted to a hex byte.
                            if (!BindingOperations.GetBinding(txtBox, TextBox.TextProperty).ValidationRules.Any(v => v.GetType().Name.Equals(new HexWithoutPrefixValidationRule().GetType().Name)))
                            {
                                value = GeneralMethods.ByteArrayToHexString(new[] { byte.Parse(value) });
                            }
                        }
                        else
                        {
                            // Every other field is treated as one decimal byte, so text above 255
                            // throws an overflow that the catch below logs, and no value is
                            // stored.
                            value = GeneralMethods.ByteArrayToHexString(new[] { byte.Parse(value) });
                        }

                        // Convert decimal value into hex value and display the result
                        configField.Value = "0x" + value;
                        // Each hex digit after "0x" becomes four bits, so "0x1F" gives "0001" +
                        // "1111" = "00011111".
                        string hexString = string.Join(string.Empty, configField.Value.Substring(2).Select(c => Convert.ToString(Convert.ToInt32(c.ToString(), 16), 2).PadLeft(4, '0')));
                        char[] binaryValue = hexString.ToCharArray();

                        WrapPanel panelPsuControl = GetChildPanel(configField);

                        if (binaryValue != null && panelPsuControl != null)
                        {
                            // Reversing the bits puts the least significant bit at index 0:
                            // "00011111" becomes "11111000", and binaryValue[0] is bit 0.
                            Array.Reverse(binaryValue);
                            CheckBox cbBit = null;

                            // The number of rows is DisplayLength / 8 rounded up. A length of 12
                            // gives 1 + 1 = 2 rows, 8 gives 1, and 0 gives 0, in which case the
                            // loop is skipped.
                            var displayRowNum = configField.DisplayLength / 8;
                            displayRowNum = (configField.DisplayLength % 8 == 0u) ? displayRowNum : displayRowNum + 1;

                            // Check boxes are numbered from 1, with index = (m - 1) * 8 + n. Box
                            // "_1" takes binaryValue[0], the lowest bit, and row 2 starts at "_9".
                            // A box missing from the panel is skipped.
                            for (uint m = displayRowNum; m >= 1; m--)
                            {
                                for (uint n = 8; n >= 1; n--)
                                {
                                    uint index = (m - 1) * 8 + n;
                                    cbBit = panelPsuControl.FindName(mResourceManager.GetString("CTRL_CB_KEY") + configField.Id.ToString() + "_" + index.ToString()) as CheckBox;
                                    if (cbBit != null)
                                    {
                                        cbBit.IsChecked = !binaryValue[index - 1].Equals('0');
                                        // SetHexAddress is called with 0 for each check box found.
                                        SetHexAddress(configField, cbBit, 0);
                                    }
                                }
                            }
                        }

                        // Validate TSAC address
                        if (FieldList.Any(c => c.Id.Equals(23)))
                        {
                            // Field 23 holds the mode. The address warnings below appear only when
                            // its value equals the TSAC_MODE resource string.
                            var cf = FieldList.First(c => c.Id.Equals(23));
                            if (!string.IsNullOrEmpty(cf.Value))
                            {
                                if (cf.Value.Equals(mResourceManager.GetString("TSAC_MODE")))
                                {
                                    // The broadcast check compares the hex text without its "0x"
                                    // prefix, which is the same form the value had before the
                                    // prefix was added.
                                    if (value.Equals(BROADCAST_ADDRESS))
                                    {
                                        RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                                                                        string.Format(mResourceManager.GetString("WARNMSG_BROADCAST_ADDRESS"),
                                                                        configField.Description),
                                                                        MessageBoxButton.OK,
                                                                        MessageBoxImage.Information);
                                    }

                                    // The order check runs only for field 19 or BSAC2_ID and only
                                    // when the MCU sub-device checks pass. Controller mode,
                                    // meaning field 709 equals OPTION_CONTROLLER_MODE, is looked
                                    // at only on the XCbm devices, and when set it skips the
                                    // check.
                                    bool isController = false;
                                    if (configId == 19 || configId == BSAC2_ID)
                                    {
                                        if (GeneralMethods.IsSubDeviceIncludeMcuCanopen(ConfigDeviceType.Mcu)
                                            || GeneralMethods.IsSubDeviceIncludeMcuJ1939(ConfigDeviceType.Mcu))
                                        {
                                            if (GeneralMethods.IsDeviceXCbmCanopen() || GeneralMethods.IsDeviceXCbmJ1939())
                                            {
                                                // Set controller mode while TSAC will not display
                                                if (FieldList.Any(x => x.Id == 709))
                                                {
                                                    var mcuSlaveMode = FieldList.FirstOrDefault(x => x.Id == 709);
                                                    isController = mcuSlaveMode != null && !string.IsNullOrEmpty(mcuSlaveMode.Value) &&
                                                                  mcuSlaveMode.Value.Equals(mResourceManager.GetString("OPTION_CONTROLLER_MODE"));
                                                }
                                            }

                                            if (!isController)
                                            {
                                                uint tsacAddress = 0;
                                                uint tsac2Address = 0;

                                                if (FieldList.Any(f => f.Id == 19))
                                                {
                                                    // Substring(2, 2) reads the two hex digits after
                                                    // "0x", so "0x1F" gives 31. An absent field leaves
                                                    // the address at 0.
                                                    tsacAddress = Convert.ToUInt32(FieldList.First(f => f.Id == 19).Value.Substring(2, 2), 16);
                                                }

                                                if (FieldList.Any(f => f.Id == BSAC2_ID))
                                                {
                                                    tsac2Address = Convert.ToUInt32(FieldList.First(f => f.Id == BSAC2_ID).Value.Substring(2, 2), 16);
                                                }

                                                // A warning shows when the first address is above
                                                // the second, for example 0x20 against 0x10 gives 32
                                                // > 16. Because an absent BSAC2 field counts as 0,
                                                // any non-zero first address then warns.
                                                if (tsacAddress > tsac2Address)
                                                {
                                                    RalsanixMessageBox.Show(mResourceManager.GetString("MSG_HEADER"),
                                                                        mResourceManager.GetString("WARNMSG_TSAC_ADDRESS"),
                                                                        MessageBoxButton.OK,
                                                                        MessageBoxImage.Information);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                mConfigurationPlugin.Result(EnumLogLevel.Error, string.Empty, exception, false);
            }
        }

        /// <summary>
        /// Event raised when available power drops is selected.
        /// </summary>
        /// <param name="cmbBoxPwrOn">ComboBox object</param>
        private void UpdatePowerOptionsUI(ComboBox cmbBoxPwrOn)
        {
            // Check selected value
            if (cmbBoxPwrOn.SelectedItem != null)
            {
                // FirstOrDefault leaves the value untouched when no power-on field exists. The
                // interlock rules are applied afterwards even when nothing is selected.
                ConfigFieldsItem powerOnField = FieldList.FirstOrDefault(c => c.Id == POWER_ON_ID);
                if (powerOnField != null)
                {
                    // Change the selected power level configuration value
                    powerOnField.Value = cmbBoxPwrOn.SelectedItem.ToString();
                }
            }

            // Interlock Rules
            ApplyPowerInterlockRules();
        }

        #endregion Private Functions
    }
}
