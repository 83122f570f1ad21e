/*
 * Accepts a bound value when it is null, blank text, or hexadecimal digits with an optional 0x or
 * 0X prefix, and otherwise fails with ErrorMessage.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Ralsanix.Common.ErrorProvider
{
    public class HexValidationRuleCommon : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);
            // Unlike the decimal and uint rules, null and blank strings pass here, so an empty
            // field counts as valid.
            if (value != null)
            {
                if (!(value is string) || !string.IsNullOrEmpty(System.Convert.ToString(value).Trim()))
                {
                    // The pattern is anchored at both ends, so "1FZ" fails,
                    // and leading spaces fail.
                    Regex hexRegex = new Regex(@"^(0[xX])?[0-9a-fA-F]+$");

                    // Non-string values are matched through ToString(); "0x" alone fails because
                    // at least one digit must follow the prefix.
                    if (!hexRegex.IsMatch(value.ToString()))
                    {
                        result = new ValidationResult(false, ErrorMessage);
                    }
                }
            }
            return result;
        }
    }
}
