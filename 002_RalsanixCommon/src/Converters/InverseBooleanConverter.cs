/*
 * WPF binding converter that negates a bool the same way in both directions, so ConvertBack undoes
 * Convert.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Ralsanix.Common.Converters
{
	public class InverseBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is bool)
			{
				var val = (bool)value;
				return !val;
			}

			// Null or non-bool values pass through unchanged instead of throwing; targetType,
			// parameter and culture are ignored.
			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is bool)
			{
				var val = (bool)value;
				return !val;
			}

			return value;
		}
	}
}
