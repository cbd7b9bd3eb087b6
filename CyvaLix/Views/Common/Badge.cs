/*
 * Draws a 22-by-22 circle with a centred label laid over it, both bound to the badge's own
 * bindable properties, so setting BadgeText or either colour redraws it.
 */
using Xamarin.Forms;

namespace CyvaLix.Views.Common
{
	/// <summary>
	/// A small round badge with a short text (a count, or a sign such as "&gt;") on a coloured
	/// background.
	/// </summary>
	public class Badge : ContentView
	{
		/// <summary>
		/// Defaults: no text, a red background and white text.
		/// </summary>
		public static readonly BindableProperty BadgeTextProperty =
			BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(Badge), null);

		public static readonly BindableProperty BadgeBackgroundColorProperty =
			BindableProperty.Create(nameof(BadgeBackgroundColor), typeof(Color), typeof(Badge), Color.Red);

		public static readonly BindableProperty BadgeTextColorProperty =
			BindableProperty.Create(nameof(BadgeTextColor), typeof(Color), typeof(Badge), Color.White);

		public string BadgeText
		{
			get { return (string)GetValue(BadgeTextProperty); }
			set { SetValue(BadgeTextProperty, value); }
		}

		public Color BadgeBackgroundColor
		{
			get { return (Color)GetValue(BadgeBackgroundColorProperty); }
			set { SetValue(BadgeBackgroundColorProperty, value); }
		}

		public Color BadgeTextColor
		{
			get { return (Color)GetValue(BadgeTextColorProperty); }
			set { SetValue(BadgeTextColorProperty, value); }
		}

		public Badge()
		{
			// A CornerRadius of 11, half of the 22 size, rounds the box into a circle.
			var circle = new BoxView
			{
				CornerRadius = 11,
				WidthRequest = 22,
				HeightRequest = 22
			};
			// With source: this, the bindings read the badge's own properties whatever its
			// BindingContext is.
			circle.SetBinding(BoxView.ColorProperty, new Binding(nameof(BadgeBackgroundColor), source: this));

			var label = new Label
			{
				FontSize = 11,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			label.SetBinding(Label.TextProperty, new Binding(nameof(BadgeText), source: this));
			label.SetBinding(Label.TextColorProperty, new Binding(nameof(BadgeTextColor), source: this));

			// The label lies on the circle in the same grid cell.
			Content = new Grid
			{
				WidthRequest = 22,
				HeightRequest = 22,
				Children = { circle, label }
			};
		}
	}
}
