/*
 * Checks that a bound value parses as an unsigned 32-bit integer after trimming, and fails with
 * ErrorMessage otherwise.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Ralsanix.Common.ErrorProvider
{
    public class UINTValidationRule : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);
            uint convertedValue;

            // Null and blank strings fail, and TryParse rejects negative text such as "-1" and
            // values above 4294967295, so those fail too.
            if (value == null
                || (value is string && string.IsNullOrEmpty(System.Convert.ToString(value).Trim()))
                || (!string.IsNullOrEmpty(System.Convert.ToString(value).Trim()) && !uint.TryParse(System.Convert.ToString(value).Trim(), out convertedValue)))
            {
                result = new ValidationResult(false, ErrorMessage);
            }
            return result;
        }
    }
}
