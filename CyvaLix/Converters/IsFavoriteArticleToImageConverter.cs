/*
 * Maps a nullable bool favourite flag to an image file name: the in-use marker for true, and the
 * empty marker for false, null or any non-bool value. Converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyvaLix.Converters
{
	public class IsFavoriteArticleToImageConverter : IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			var d = value as bool?;
			if (d != null && d == true) {
				return "markinuse.png";
			}

			return "markempty.png";
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
