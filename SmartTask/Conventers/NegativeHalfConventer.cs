/*
 * Binding converter that turns a numeric string into minus half its value and converts back by
 * multiplying by -2.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SmartTask.Conventers
{
	public class NegativeHalfConventer : IValueConverter
	{
		public static NegativeHalfConventer Instance = new NegativeHalfConventer();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A null, non-string or unparsable value yields a boxed int 0; for example "10"
			// becomes -5.0.
			return value is string && double.TryParse((string)value, out var val) 
				? val / -2
				: (object)0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value must be a boxed double, or the unboxing cast throws.
			return (double)value * -2;
		}
	}
}
