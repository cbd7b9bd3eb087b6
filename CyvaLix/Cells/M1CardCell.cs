/*
 * Builds a fixed 80-unit list row that shows an image, a name and a second image side by side. All
 * three are bound by property name to whatever binding context the cell receives.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace CyvaLix.Cells
{
	public class M1CardCell : ViewCell
	{
		public M1CardCell()
		{
			Height = 80;

			// Three columns: 70 fixed, star, 95 fixed. The middle column takes whatever width is
			// left. For example, on a 360-wide row the padding of 5 per side leaves 350, the two
			// 5-unit spacings leave 340, and the star column gets 340 - 70 - 95 = 175.
			var grid = new Grid() { ColumnSpacing = 5,
				ColumnDefinitions = new ColumnDefinitionCollection()
				{
					new ColumnDefinition
					{
						Width = new GridLength(70, GridUnitType.Absolute)
					},
					new ColumnDefinition
					{
						Width = new GridLength(1, GridUnitType.Star)
					},
					new ColumnDefinition
					{
						Width = new GridLength(95, GridUnitType.Absolute)
					}
				},
				Padding = new Thickness(5)
			};

			//Left Image
			//profile image
			var leftImage = new CachedImage
			{
				WidthRequest = 70,
				HeightRequest = 70,
				Aspect = Aspect.AspectFill,
				DownsampleToViewSize = true,
				DownsampleUseDipUnits = true
			};
			// Binding paths are plain strings, so renaming IconUrl, FullName or TargetUrl on the
			// bound object is not caught at compile time.
			leftImage.SetBinding(CachedImage.SourceProperty, "IconUrl");
			grid.Children.Add(leftImage, 0, 0);

			var middleLabel = new Label()
			{
				FontSize = 14,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			middleLabel.SetBinding(Label.TextProperty, "FullName");
			grid.Children.Add(middleLabel, 1, 0);

			var rightImage = new CachedImage
			{
				WidthRequest = 95,
				HeightRequest = 70,
				Aspect = Aspect.AspectFit,
				DownsampleToViewSize = true,
				DownsampleUseDipUnits = true,
			};
			rightImage.SetBinding(CachedImage.SourceProperty, "TargetUrl");
			grid.Children.Add(rightImage, 2, 0);

			View = grid;
		}
	}
}
