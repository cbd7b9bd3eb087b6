/*
 * Binding converter that negates a boolean in both directions, so Convert and ConvertBack perform
 * the same inversion.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CyvaLix.Converters
{
	public class BooleanInverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}


	}
}
