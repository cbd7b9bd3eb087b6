using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyvaLix.Converters
{
	/// <summary>
	/// Turns a row's hex colour text ("#RRGGBB", "#AARRGGBB", "#RGB") into its background colour;
	/// a blank or missing text gives Color.Default, so the row keeps the platform background.
	/// </summary>
	public class StringToRowBackgroundColor : IValueConverter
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
			// Some cells bind two-way, so writing back gives the colour's hex text instead of
			// throwing.
			if (value is Color) {
				return ((Color)value).ToHex();
			}

			return null;
		}
	}
}
