using Xamarin.Forms;

namespace CyvaLix.Views.Common
{
	/// <summary>
	/// The side menu's block for the current app (icon and title), shown when another app has
	/// replaced the main app. It binds to CurrentApp of its binding context (the data service).
	/// </summary>
	public class BrandBlock : ContentView
	{
		public BrandBlock()
		{
			var icon = new Image
			{
				WidthRequest = 40,
				HeightRequest = 40,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center
			};

			var title = new Label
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
				Children = { icon, title }
			};

			icon.SetBinding(Image.SourceProperty, "CurrentApp.IconUrl");
			title.SetBinding(Label.TextProperty, "CurrentApp.Title");
		}
	}
}
