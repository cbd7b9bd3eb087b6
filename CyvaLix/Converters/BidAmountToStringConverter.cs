using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyvaLix.Converters
{
	/// <summary>
	/// Formats an amount of money as "$12.50", as the auction sums are shown; null gives an empty
	/// text. A Label.FormattedText target takes the string through FormattedString's implicit
	/// conversion.
	/// </summary>
	public class BidAmountToStringConverter : IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null) {
				return string.Empty;
			}

			return String.Format("${0:F2}", System.Convert.ToDouble(value));
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Bindings using this converter must be one-way; writing back from the view throws.
			throw new NotSupportedException();
		}
	}
}
