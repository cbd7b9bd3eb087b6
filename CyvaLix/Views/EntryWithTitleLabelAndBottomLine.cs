/*
 * Lays out an editable form field in one grid: a title line, a borderless text entry under it, a
 * 25-unit status image on the right and a 1-unit gray line below. The parts are public fields so
 * that callers can set text, colors and the image after construction.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using FFImageLoading;
using CyvaLix.DataObjects;

namespace CyvaLix.Views
{
	public class EntryWithTitleLabelAndBottomLine : ContentView
	{
		public Label Title;
		public Label TitleDetail;
		public BorderlessEntry Detail;

		public CachedImage StatusImage;
		public BoxView BottomLine;

		bool _inputTransparent;
		/// <summary>
		/// Initializes a new instance of the <see cref="EntryWithTitleLabelAndBottomLine"/> class.
		/// </summary>
		/// <param name="inputTransparent">If set to <c>true</c> input transparent.</param>
		public EntryWithTitleLabelAndBottomLine(bool inputTransparent = false)
		{
			_inputTransparent = inputTransparent;

			// Rows of 16, 19 and 1 units with 1-unit gaps between them make the field 16 + 1 + 19
			// + 1 + 1 = 38 units tall, and column 1 is a fixed 40 units for the image.
			Grid grid = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength (16, GridUnitType.Absolute) },
					new RowDefinition { Height = new GridLength (19, GridUnitType.Absolute) },
					new RowDefinition { Height = new GridLength (1, GridUnitType.Absolute) },
				},
				RowSpacing = 1,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength (40, GridUnitType.Absolute) },
				},
				ColumnSpacing = 0,
				InputTransparent = _inputTransparent,
			};

			Title = new Label
			{
				FontSize = 12,
				InputTransparent = _inputTransparent,
			};

			// Transparent text keeps this label's space beside the title but hides it until a
			// caller sets a visible color.
			TitleDetail = new Label
			{
				FontSize = 12,
				TextColor = Color.Transparent,
				InputTransparent = _inputTransparent,
			};

			grid.Children.Add(new StackLayout
			{  
				Children = { Title, TitleDetail },
				Orientation = StackOrientation.Horizontal
			}, 0, 0);

			Detail = new BorderlessEntry
			{
				FontSize = 14,
				TextColor = Color.FromHex("#3c3c3c"),
			};
			grid.Children.Add(
				Detail,
				0, 1);

			StatusImage = new CachedImage
			{
				Margin = new Thickness(5, 5, 0, 5),
				HeightRequest = 25,
				WidthRequest = 25,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.Start,
				InputTransparent = _inputTransparent,
			};
			// Spans column 1 over rows 0 and 1, so the image sits at the bottom beside both the
			// title and the entry.
			grid.Children.Add(StatusImage,
								1, 2,
								0, 2);

			BottomLine = new BoxView
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex("#e6e6e6"),
				InputTransparent = _inputTransparent,
			};
			// Spans both columns in the 1-unit last row, so the line also runs under the image.
			grid.Children.Add(BottomLine,
								0, 2,
								2, 3);

			Content = grid;
		}
	}
}
