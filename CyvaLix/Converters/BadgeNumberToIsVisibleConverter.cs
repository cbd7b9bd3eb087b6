using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyvaLix.Converters
{
	/// <summary>
	/// Shows a badge only for a positive BadgeNumber; zero, a negative number or a value that is
	/// not an int hides it.
	/// </summary>
	public class BadgeNumberToIsVisibleConverter : IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			var number = value as int?;
			return number != null && number > 0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Bindings using this converter must be one-way; writing back from the view throws.
			throw new NotSupportedException();
		}
	}
}
