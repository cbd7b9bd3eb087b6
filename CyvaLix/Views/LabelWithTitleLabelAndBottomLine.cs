/*
 * Lays out a read-only form field in one grid: a title line, a gray detail label under it, a
 * 25-unit status image on the right and a 1-unit gray separator below. Callers fill the public
 * fields after construction. The inputTransparent flag is applied to the grid, every label, the
 * image, the line and this view itself, so the whole field can let taps pass through.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using FFImageLoading;
using CyvaLix.DataObjects;

namespace CyvaLix.Views
{
	public class LabelWithTitleLabelAndBottomLine : ContentView
	{
		public Label Title;
		public Label TitleDetail;
		public Label Detail;

		public CachedImage StatusImage;
		public BoxView BottomLine;

		bool _inputTransparent;
		/// <summary>
		/// Initializes a new instance of the <see cref="LabelWithTitleLabelAndBottomLine"/> class.
		/// </summary>
		/// <param name="inputTransparent">If set to <c>true</c> input transparent.</param>
		public LabelWithTitleLabelAndBottomLine(bool inputTransparent = false)
		{
			_inputTransparent = inputTransparent;

			// Rows of 16, 19 and 1 units plus two 1-unit gaps make the field 38 units tall, and
			// column 1 is a fixed 40 units for the image.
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

			// Transparent text reserves space beside the title but hides it until a caller sets a
			// color.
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

			Detail = new Label
			{
				FontSize = 14,
				TextColor = Color.FromHex("#9b9b9b"),
				InputTransparent = _inputTransparent,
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
			// Occupies column 1 over rows 0 and 1 and is aligned to their bottom.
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
			// Spans both columns in the last row, so the line also runs under the image.
			grid.Children.Add(BottomLine,
								0, 2,
								2, 3);

			InputTransparent = _inputTransparent;
			Content = grid;
		}

		/// <summary>
		/// For callers that say the view is not an editor; it never is, so only input
		/// transparency is passed on.
		/// </summary>
		public LabelWithTitleLabelAndBottomLine(bool isEditor, bool inputTransparent = false) : this(inputTransparent)
		{
		}
	}
}
