/*
 * Checks that a bound value parses as a decimal after trimming, and returns a failed result
 * carrying ErrorMessage if it does not.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Ralsanix.Common.ErrorProvider
{
    public class DecimalValidationRule : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);
            decimal convertedValue;
            
            // Null, an empty or whitespace string, and non-empty text that TryParse rejects all
            // fail; " 12.5 " trims to "12.5" and passes.
            if (value == null
                || (value is string && string.IsNullOrEmpty(System.Convert.ToString(value).Trim()))
                || (!string.IsNullOrEmpty(System.Convert.ToString(value).Trim()) && !decimal.TryParse(System.Convert.ToString(value).Trim(), out convertedValue)))
            {
                result = new ValidationResult(false, ErrorMessage);
            }
            return result;
        }
    }
}
