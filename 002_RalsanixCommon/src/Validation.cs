/*
 * Defines WPF binding validation rules; each Validate call returns either a valid result with no
 * message or an invalid one carrying ErrorMessage, and the CAN ID rule can also return a localized
 * restricted-ID message. The MAC, hex, config-name and legacy-code rules treat null or blank text
 * as valid, while the required, variable-name, project-name, range-list, firmware-version and CAN
 * ID rules reject it. CANIDRestrictionRule reads the static ValidationCanopenContext.CanOpentype,
 * so that property decides which restriction table applies. The same class also exposes static
 * keystroke handlers that block SRDO CAN IDs of the wrong parity.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

using Ralsanix.Interfaces;

namespace Ralsanix.Common
{
    /// <summary>
    /// Base of the validation rules; ErrorMessage is the text shown when a rule fails.
    /// </summary>
    public abstract class ValidationRuleBase : ValidationRule
    {
        public string ErrorMessage { get; set; }
    }

    public class RequiredValidationRule : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);

            // Only null and empty or whitespace-only strings fail; a non-string value such as the
            // number 0 passes.
            if (value == null || (value is string && string.IsNullOrEmpty(Convert.ToString(value).Trim())))
            {
                result = new ValidationResult(false, ErrorMessage);
            }

            return result;
        }
    }

    public class VariableNameValidationRule : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);

            // Normalizes to trimmed upper case so the keyword comparisons below ignore case; a
            // null value stays null.
            value = value?.ToString().Trim().ToUpper();
            // Blank input is marked invalid here, but the keyword check still runs afterward and
            // can only set the result to invalid again.
            if (value == null || (value is string && string.IsNullOrEmpty(Convert.ToString(value).Trim())))
            {
                result = new ValidationResult(false, ErrorMessage);
            }

            // Rejects a name equal, ignoring case, to any data type, operator or function name
            // listed on SimuGeneralMethods, or to TRUE, FALSE or THEN; "then" and "True" fail,
            // while "Then1" passes.
            bool IsKeyword = SimuGeneralMethods.SimuDatatypes.Any(x => x.Name.ToUpper().Equals(Convert.ToString(value).Trim())) ||
                SimuGeneralMethods.SimuOperators.Any(x => x.Name.ToUpper().Equals(Convert.ToString(value).Trim())) ||
                SimuGeneralMethods.SimuFunctions.Any(x => x.Name.ToUpper().Equals(Convert.ToString(value).Trim())) ||
                Convert.ToString(value).Trim().Equals(bool.TrueString.ToUpper()) ||
                Convert.ToString(value).Trim().Equals(bool.FalseString.ToUpper()) ||
                Convert.ToString(value).Trim().Equals("THEN");

            if (IsKeyword)
            {
                result = new ValidationResult(false, ErrorMessage);
            }

            return result;
        }
    }

    public class ProjectNameValidationRule : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Allows one or more word characters, hyphens and spaces: "My Project-1" passes, "a.b"
            // and "x/y" fail.
            string RegexStr = "^[\\w\\- ]+$";

            ValidationResult result = new ValidationResult(true, null);

            // Because && binds tighter than ||, the pattern test applies to every non-null value,
            // with a non-string tested through its ToString text.
            if (value == null || (value is string && string.IsNullOrEmpty(Convert.ToString(value).Trim()) || (!Regex.IsMatch(value.ToString(), RegexStr))))
            {
                result = new ValidationResult(false, ErrorMessage);
            }

            return result;
        }
    }

    /// <summary>
    /// Checks a comma-separated list of IDs and ID ranges, each within 0 to 253, given in strictly
    /// increasing, non-overlapping order, with at most eight entries.
    /// </summary>
    public class ArbitraryRangeValidationRule : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);
            // Null input or more than eight entries fails at once; an empty string yields one
            // empty entry, which later fails to parse.
            string[] ArbitraryIds = value != null ? value.ToString().Split(',') : null;
            if (ArbitraryIds == null || ArbitraryIds.Length > 8)
            {
                return new ValidationResult(false, ErrorMessage);
            }
            int previousRangeHighSet = -1;
            foreach (string item in ArbitraryIds)
            {
                string rangeLoHi = item.Trim();
                // Whitespace around an entry is rejected: in "1, 3" the entry " 3" differs from
                // its trimmed form.
                if (!rangeLoHi.Equals(item))
                {
                    return new ValidationResult(false, ErrorMessage);
                }

                // A single number becomes the range n-n; "1--2" splits into three parts and fails
                // here, while "-1" splits into an empty string and "1" and fails at parsing.
                string[] rangeEnds = rangeLoHi.Split('-');
                if (rangeEnds.Length == 1)
                {
                    rangeEnds = new string[] { rangeLoHi, rangeLoHi };
                }
                else if (rangeEnds.Length != 2)
                {
                    return new ValidationResult(false, ErrorMessage);
                }

                if (!int.TryParse(rangeEnds[0], out int lo) || !int.TryParse(rangeEnds[1], out int hi))
                {
                    return new ValidationResult(false, ErrorMessage);
                }
                // Each range must be ordered, lie within 0 to 253 and start above the previous
                // range's end; for "1-3,5,7-10" the previous ends run -1, 3, 5 and all pass,
                // whereas "1-3,3" fails since 3 is not above 3.
                if (hi < lo || lo < 0 || lo > 253 || hi < 0 ||
                    hi > 253 || lo <= previousRangeHighSet)
                {
                    return new ValidationResult(false, ErrorMessage);
                }

                previousRangeHighSet = hi;
            }
            return result;
        }
    }

    /// <summary>
    /// Accepts versions of three or four dot-separated parts without leading zeros, where the
    /// optional fourth part may begin with a letter: "1.2.3" and "1.0.10.b2" pass, "01.2.3" and
    /// "1.2" fail.
    /// </summary>
    public class FwVersionValidationRule : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);

            // Every value meets one of these clauses (null, non-string, non-blank text or blank
            // text), so each value reaches the pattern test, and null or blank input fails it.
            if (value == null || !(value is string) || !string.IsNullOrEmpty(Convert.ToString(value).Trim()) || string.IsNullOrWhiteSpace(value.ToString()))
            {
                Regex regex = new Regex("^(0|[1-9][0-9]{0,}?)\\.(0|[1-9][0-9]{0,}?)\\.(0|[1-9][0-9]{0,}?)(\\.(0|[a-zA-Z1-9][a-zA-Z0-9]{0,}?))?$");
                if (value == null || !regex.IsMatch(value.ToString()))
                {
                    result = new ValidationResult(false, ErrorMessage);
                }
            }

            return result;
        }
    }

    public class MacAddressValidationRule : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);

            // Null, and strings that are empty or whitespace, skip the check and count as valid.
            if (value != null)
            {
                if (!(value is string) || !string.IsNullOrEmpty(Convert.ToString(value).Trim()))
                {
                    // Requires six pairs of upper-case hex digits joined by colons, such as
                    // "00:1A:2B:3C:4D:5E"; lower-case digits or hyphen separators fail.
                    Regex regex = new Regex("^([0-9A-F]{2}[:]){5}([0-9A-F]{2})$");
                    if (!regex.IsMatch(value.ToString()))
                    {
                        result = new ValidationResult(false, ErrorMessage);
                    }
                }
            }

            return result;
        }
    }

    public class HexValidationRule : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);

            if (value != null)
            {
                if (!(value is string) || !string.IsNullOrEmpty(Convert.ToString(value).Trim()))
                {
                    // Takes one or more values prefixed 0x or 0X, separated by semicolons, with
                    // upper-case digits only: "0x1F;0XA0" passes, "0x1f" and "1F" fail.
                    Regex regex = new Regex("^(0[xX][0-9A-F]+)(;0[xX][0-9A-F]+)*$");
                    if (!regex.IsMatch(value.ToString()))
                    {
                        result = new ValidationResult(false, ErrorMessage);
                    }
                }
            }

            return result;
        }
    }

    public class ConfigNameValidationRule : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);

            if (value != null)
            {
                if (!(value is string) || !string.IsNullOrEmpty(Convert.ToString(value).Trim()))
                {
                    // Non-blank names must use only characters from this class; "cfg1.v2" passes
                    // and "my cfg" fails on the space.
                    Regex regex = new Regex("^[a-zA-Z0-9-_.]+$");
                    if (!regex.IsMatch(value.ToString()))
                    {
                        result = new ValidationResult(false, ErrorMessage);
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Holds process-wide state shared by every CANIDRestrictionRule instance; the value last
    /// assigned decides which table the next validation uses.
    /// </summary>
    public static class ValidationCanopenContext
    {
        public static string CanOpentype { get; set; }
    }

    public class CANIDRestrictionRule :ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string type = Ralsanix.Common.ValidationCanopenContext.CanOpentype;
            ValidationResult result = new ValidationResult(true, null);

            // Only non-empty strings are examined; null, non-string or empty values fail with
            // ErrorMessage in the else branch.
            if (value is string id && !string.IsNullOrEmpty(id))
            {
                int valueID;
                try
                {
                    // Parsed as base 16, so "185" and "0x185" both give 0x185; non-hex text fails
                    // with ErrorMessage rather than the restricted-ID message.
                    valueID = Convert.ToInt32(value.ToString().ToUpper(), 16);
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
                {
                    return new ValidationResult(false, ErrorMessage);
                }
                List<(int start, int end)> ranges;

                var typeString = type?.ToString();
                // A type whose text contains the STR_SRDO or STR_SRDOS resource string, ignoring
                // case, selects the SRDO table, which blocks 0x080-0x100 and 0x181-0x500 but
                // leaves 0x101-0x180 open; the default table blocks 0x080, 0x100 and 0x101-0x180
                // instead.
                if (!string.IsNullOrEmpty(typeString) &&
                    (typeString.IndexOf(GeneralMethods.mResourceManager.GetString("STR_SRDO"), StringComparison.OrdinalIgnoreCase) >= 0 ||
                    typeString.IndexOf(GeneralMethods.mResourceManager.GetString("STR_SRDOS"), StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    ranges = new List<(int, int)>
                {
                    (0x000, 0x000),(0x001, 0x07F),(0x080, 0x100),(0x181, 0x500),
                    (0x581, 0x5FF), (0x601, 0x67F), (0x6E0, 0x6FF),(0x700, 0x77F), (0x780, 0x7FF)
                };
                }
                else
                {
                    ranges = new List<(int, int)>
                {
                    (0x000, 0x000),(0x001, 0x07F),(0x080, 0x080),(0x100, 0x100),
                    (0x101, 0x180),(0x581, 0x5FF), (0x601, 0x67F), (0x6E0, 0x6FF),
                    (0x700, 0x77F), (0x780, 0x7FF)
                };
                }
                // An ID inside any inclusive range fails with the ERRMSG_RESTRICTED_CANID text;
                // 0x185 is restricted under the SRDO table but valid under the default one, and
                // 0x7FF is restricted under both.
                foreach (var range in ranges)
                {
                    int start = range.start;
                    int end = range.end;
                    if (valueID >= start && valueID <= end)
                    {
                        return new ValidationResult(false, GeneralMethods.mResourceManager.GetString("ERRMSG_RESTRICTED_CANID"));
                    }
                }
            }

            else
            {
                return new ValidationResult(false, ErrorMessage);
            }
            return result;
        }

        
        /// <summary>
        /// Runs per text-input keystroke: appends the typed text to the box's current text, strips
        /// a 0x prefix, and once three or more digits are present sets Handled to block the
        /// keystroke when the parity is wrong; zero and unparsable text are never blocked.
        /// </summary>
        private static void ValidateSRDOCanId(object sender, TextCompositionEventArgs e, bool allowEven)
        {
            if (sender is TextBox textBox)
            {
                string input = textBox.Text + e.Text;
                if (input.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    input = input.Substring(2);
                }
                // Shorter input is let through, so the first digits can be typed without a parity
                // check.
                if (input.Length < 3)
                {
                    return;
                }
                if (int.TryParse(input, NumberStyles.HexNumber, null, out int value))
                {
                    bool isEven = (value % 2) == 0;

                    if (value != 0)
                    {
                        // With allowEven true odd values are blocked, with false even ones; typing
                        // "2" after "0x18" gives 0x182, which is even, so SRDOCANID1Validation
                        // blocks it and SRDOCANID2Validation lets it through.
                        e.Handled = allowEven ? !isEven : isEven;
                    }
                }
            }
        }
           
        // Event handler for SRDO CAN ID 1 validation (odd values allowed)
        public static void SRDOCANID1Validation(object sender, TextCompositionEventArgs e)
        {
            ValidateSRDOCanId(sender, e, false);
        }

        // Event handler for SRDO CAN ID 2 validation (even values allowed)
        public static void SRDOCANID2Validation(object sender, TextCompositionEventArgs e)
        {
            ValidateSRDOCanId(sender, e, true);
        }
    }

    public class HexWithoutPrefixValidationRule : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);

            if (value != null)
            {
                if (!(value is string) || !string.IsNullOrEmpty(Convert.ToString(value).Trim()))
                {
                    // Takes semicolon-separated upper-case hex values without a prefix, such as
                    // "1A;FF"; "1a", "0x1A" and a trailing ";" fail, while null or blank input is
                    // valid.
                    Regex regex = new Regex("^([0-9A-F]+)(;[0-9A-F]+)*$");
                    if (!regex.IsMatch(value.ToString()))
                    {
                        result = new ValidationResult(false, ErrorMessage);
                    }
                }
            }

            return result;
        }
    }

    public class HexRangeValidationRule : ValidationRuleBase
    {
        // Min and Max property support
        public string MinValue { get; set; }
        public string MaxValue { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);

            if (value != null)
            {
                if (!(value is string) || !string.IsNullOrEmpty(Convert.ToString(value).Trim()))
                {
                    Regex regex = new Regex("^([0-9A-F]+)(;[0-9A-F]+)*$");
                    if (!regex.IsMatch(value.ToString()))
                    {
                        result = new ValidationResult(false, ErrorMessage);
                    }
                    else
                    {
                        foreach (string part in value.ToString().Split(';'))
                        {
                            // Each part and both bounds are converted as base-16 text after a 0x
                            // prefix is added, so MinValue and MaxValue are given as plain hex
                            // digits.
                            ulong partValue = Convert.ToUInt64("0x" + part, 16);

                            // Bounds are inclusive and every part is checked; with MinValue "10"
                            // and MaxValue "FF", "20;FF" passes but "20;100" fails because 0x100
                            // is 256.
                            if (partValue < Convert.ToUInt64("0x" + MinValue, 16) ||
                                partValue > Convert.ToUInt64("0x" + MaxValue, 16))
                            {
                                result = new ValidationResult(false, ErrorMessage);
                            }
                        }
                    }
                }
            }

            return result;
        }
    }

    public class LegacyCodeValidationRule : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);

            if (value != null)
            {
                if (!(value is string) || !string.IsNullOrEmpty(Convert.ToString(value).Trim()))
                {
                    // case sensitive
                    Regex regex = new Regex("^([0-9A-F]+)(;[0-9A-F]+)*$");
                    // Uses the same pattern as HexWithoutPrefixValidationRule, so "0A;1F" passes
                    // and "0a;1f" fails; null or blank input is valid.
                    if (!regex.IsMatch(value.ToString()))
                    {
                        result = new ValidationResult(false, ErrorMessage);
                    }
                }
            }

            return result;
        }
    }
}
