using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Ralsanix.Common.ErrorProvider
{
    /// <summary>
    /// Rules of the configuration tab's fields. Limits are strings; a limit that is not set is not
    /// checked.
    /// </summary>
    public class NumericValidationRule : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return new ValidationResult(Regex.IsMatch(Convert.ToString(value) ?? string.Empty, "^[0-9]+$"), ErrorMessage);
        }
    }

    /// <summary>
    /// Every comma separated number must lie in MinValue..MaxValue.
    /// </summary>
    public class TelegramRangeValidator : ValidationRuleBase
    {
        public string MinValue { get; set; }
        public string MaxValue { get; set; }

        protected bool InRange(string text)
        {
            return long.TryParse(text.Trim(), out long number)
                && (!long.TryParse(MinValue, out long min) || number >= min)
                && (!long.TryParse(MaxValue, out long max) || number <= max);
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return new ValidationResult((Convert.ToString(value) ?? string.Empty).Split(',').All(InRange), ErrorMessage);
        }
    }

    public class SwitchRangeValidator : TelegramRangeValidator
    {
    }

    /// <summary>
    /// Zero, or a number in MinValue..MaxValue.
    /// </summary>
    public class RangeZeroValidator : TelegramRangeValidator
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string text = Convert.ToString(value) ?? string.Empty;
            return new ValidationResult(text.Trim() == "0" || InRange(text), ErrorMessage);
        }
    }

    /// <summary>
    /// Comma separated numbers, e.g. "1,2,3".
    /// </summary>
    public class TelegramValidationRule : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return new ValidationResult(Regex.IsMatch(Convert.ToString(value) ?? string.Empty, "^[0-9]+(,[0-9]+)*$"), ErrorMessage);
        }
    }

    /// <summary>
    /// A frequency in Hz that is not in the bad frequency list.
    /// </summary>
    public class FrequencyValidationRule : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string text = (Convert.ToString(value) ?? string.Empty).Trim();
            return new ValidationResult(ulong.TryParse(text, out _) && !ConfigGeneralMethods.BadFrequencyList.Contains(text), ErrorMessage);
        }
    }

    /// <summary>
    /// Legacy firmware takes only the 903-927 MHz band.
    /// </summary>
    public class LegacyFrequencyValidationRule : ValidationRuleBase
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return new ValidationResult(ulong.TryParse(Convert.ToString(value), out ulong hz) && hz >= 903000000 && hz <= 927000000, ErrorMessage);
        }
    }

    /// <summary>
    /// Text length in MinLength..MaxLength; a hex value is counted without its "0x" prefix.
    /// </summary>
    public class LengthValidator : ValidationRuleBase
    {
        public enum DataType { Text, Hex }

        public string MinLength { get; set; }
        public string MaxLength { get; set; }
        public DataType ValidationType { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string text = Convert.ToString(value) ?? string.Empty;
            if (ValidationType == DataType.Hex && text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }
            return new ValidationResult((!int.TryParse(MinLength, out int min) || text.Length >= min)
                && (!int.TryParse(MaxLength, out int max) || text.Length <= max), ErrorMessage);
        }
    }

    /// <summary>
    /// The Bluetooth pairing key: digits of length MinLength..MaxLength with a value in
    /// MinValue..MaxValue.
    /// </summary>
    public class BluetoothKeyValidator : ValidationRuleBase
    {
        public string MinLength { get; set; }
        public string MaxLength { get; set; }
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
        public string LengthErrorMessage { get; set; }
        public string RangeErrorMessage { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string text = Convert.ToString(value) ?? string.Empty;
            if (!Regex.IsMatch(text, "^[0-9]*$") || (int.TryParse(MinLength, out int minLength) && text.Length < minLength)
                || (int.TryParse(MaxLength, out int maxLength) && text.Length > maxLength))
            {
                return new ValidationResult(false, LengthErrorMessage);
            }
            var range = new TelegramRangeValidator { MinValue = MinValue, MaxValue = MaxValue };
            return new ValidationResult(range.Validate(text, cultureInfo).IsValid, RangeErrorMessage);
        }
    }
}
