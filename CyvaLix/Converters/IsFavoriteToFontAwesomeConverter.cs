using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyvaLix.Converters
{
	/// <summary>
	/// Turns IsFavorite into a FontAwesome glyph for a Label with the FontIcon style: a full star
	/// for a favourite, an empty star otherwise (also for a value that is not a bool).
	/// </summary>
	public class IsFavoriteToFontAwesomeConverter : IValueConverter
	{
		const string FullStar = "\uf005";
		const string EmptyStar = "\uf006";

		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			var d = value as bool?;
			if (d != null && d == true) {
				return FullStar;
			}

			return EmptyStar;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Some cells bind two-way, so the glyph maps back to the flag instead of throwing.
			return (value as string) == FullStar;
		}
	}
}
