using Xamarin.Forms;

namespace CyvaLix.Views.Common
{
	/// <summary>
	/// The side menu's block for the current app (icon and title), shown when another app has
	/// replaced the main app. It binds to CurrentApp of its binding context (the data service).
	/// </summary>
	public class BrandBlock : ContentView
	{
		readonly Image _icon;
		readonly Label _title;

		public BrandBlock()
		{
			_icon = new Image
			{
				WidthRequest = 40,
				HeightRequest = 40,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center
			};

			_title = new Label
			{
				FontSize = 16,
				VerticalOptions = LayoutOptions.Center,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			Content = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(10, 5),
				Spacing = 10,
				Children = { _icon, _title }
			};

			Bind();
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// The data service does not announce a new CurrentApp, so the block reads it again
			// each time it is shown.
			if (propertyName == IsVisibleProperty.PropertyName && IsVisible && _title != null)
				Bind();
		}

		void Bind()
		{
			_icon.SetBinding(Image.SourceProperty, "CurrentApp.IconUrl");
			_title.SetBinding(Label.TextProperty, "CurrentApp.Title");
		}
	}
}
