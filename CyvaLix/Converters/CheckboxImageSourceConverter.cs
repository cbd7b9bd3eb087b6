using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyvaLix.Converters
{
	/// <summary>
	/// Shows the check mark image for a selected answer; an answer that is not selected (or a
	/// value that is not a bool) gets no image.
	/// </summary>
	public class CheckboxImageSourceConverter : IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			var d = value as bool?;
			if (d != null && d == true) {
				return "checked.png";
			}

			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Bindings using this converter must be one-way; writing back from the view throws.
			throw new NotSupportedException();
		}
	}
}
