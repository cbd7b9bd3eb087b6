// Stands in for Syncfusion's SfRating (a row of stars). The user's rating is set through Value,
// which raises ValueChanged on every change, as a tap on a star does.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfRating.XForms
{
	/// <summary>The new value of a rating.</summary>
	public class ValueEventArgs : EventArgs
	{
		public ValueEventArgs(double value)
		{
			Value = value;
		}

		public double Value { get; }
	}

	/// <summary>A rating control of <see cref="ItemCount"/> stars.</summary>
	public class SfRating : View
	{
		/// <summary>The rating, 0 to <see cref="ItemCount"/>.</summary>
		public static readonly BindableProperty ValueProperty =
			BindableProperty.Create(nameof(Value), typeof(double), typeof(SfRating), 0d,
				propertyChanged: (bindable, oldValue, newValue) =>
					((SfRating)bindable).ValueChanged?.Invoke(bindable, new ValueEventArgs((double)newValue)));

		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>Number of stars.</summary>
		public int ItemCount { get; set; } = 5;

		/// <summary>Size of a star.</summary>
		public double ItemSize { get; set; }

		/// <summary>Space between stars.</summary>
		public double ItemSpacing { get; set; }

		/// <summary>Raised when the value changes.</summary>
		public event EventHandler<ValueEventArgs> ValueChanged;
	}
}
