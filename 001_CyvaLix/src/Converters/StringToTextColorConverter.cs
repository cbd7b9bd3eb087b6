using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyvaLix.Converters
{
	/// <summary>
	/// Turns a row's hex text colour into a Color; a blank or missing text gives Color.Default,
	/// the platform's text colour.
	/// </summary>
	public class StringToTextColorConverter : IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			var hex = value as string;
			if (String.IsNullOrWhiteSpace(hex)) {
				return Color.Default;
			}

			return Color.FromHex(hex.Trim());
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Bindings using this converter must be one-way; writing back from the view throws.
			throw new NotSupportedException();
		}
	}
}
