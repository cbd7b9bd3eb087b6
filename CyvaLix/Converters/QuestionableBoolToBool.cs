/*
 * Turns a value into a plain bool: only a boxed true gives true, and null, false or non-bool input
 * gives false. Converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyvaLix.Converters
{
	public class QuestionableBoolToBool : IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			var d = value as bool?;
			if (d != null && d == true) {
				return true;
			}

			return false;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
