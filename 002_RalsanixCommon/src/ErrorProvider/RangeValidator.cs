using System.Globalization;
using System.Windows.Controls;

namespace Ralsanix.Common.ErrorProvider
{
    /// <summary>
    /// Rejects text that is not a number or lies outside MinValue..MaxValue. A limit that is not
    /// set is not checked.
    /// </summary>
    public class RangeValidator : ValidationRuleBase
    {
        public string MinValue { get; set; }
        public string MaxValue { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);
            decimal number, min, max;

            if (!decimal.TryParse(System.Convert.ToString(value)?.Trim(), out number)
                || (decimal.TryParse(MinValue, out min) && number < min)
                || (decimal.TryParse(MaxValue, out max) && number > max))
            {
                result = new ValidationResult(false, ErrorMessage);
            }
            return result;
        }
    }
}
