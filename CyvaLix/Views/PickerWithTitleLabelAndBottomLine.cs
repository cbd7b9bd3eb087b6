/*
 * Composite form row built in code: a small title line above a borderless picker, a 25-unit status
 * image to the right and a thin grey rule underneath. The parts are public fields, so the owning
 * page sets their text, items, colours and image after construction. A constructor flag makes the
 * grid, every part and the view itself input transparent together, so the row can be shown without
 * reacting to touches.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace CyvaLix.Views
{
    public class PickerWithTitleLabelAndBottomLine : ContentView
    {
        public Label Title;
        public Label TitleDetail;
        public BorderlessPicker Detail;
        public CachedImage StatusImage;
        public BoxView BottomLine;
        /// <summary>
        /// Copied from the constructor argument and applied to each child as it is built.
        /// </summary>
        bool _inputTransparent;

        public PickerWithTitleLabelAndBottomLine(bool inputTransparent = false)
        {
            _inputTransparent = inputTransparent;

            // Rows are 16 units for the title, 19 for the picker and 1 for the rule; columns are
            // the remaining width and a fixed 40 for the image.
            var grid = new Grid
            {
                RowSpacing = 1,
                RowDefinitions =
                {
                        new RowDefinition { Height = new GridLength(16, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(19, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) },
                },
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) }
                    },
                InputTransparent = _inputTransparent
            };

            Title = new Label
            {
                FontSize = 12,
                InputTransparent = _inputTransparent
            };

            // Transparent text keeps this label invisible until a caller changes its colour, while
            // its text still takes room next to Title.
            TitleDetail = new Label
            {
                FontSize = 12,
                TextColor = Color.Transparent,
                InputTransparent = _inputTransparent
            };

            // Title and TitleDetail sit side by side in column 0, row 0.
            grid.Children.Add(new StackLayout()
            {
                Children =
                {
                    Title,
                    TitleDetail
                },
                Orientation = StackOrientation.Horizontal
            }, 0, 0);

            Detail = new BorderlessPicker()
            {
                TextColor = Color.FromHex("#3c3c3c"),
                InputTransparent = _inputTransparent
            };

            // Picker fills the second row of the wide column.
            grid.Children.Add(Detail, 0, 1);

            StatusImage = new CachedImage()
            {
                Margin = new Thickness(5, 5, 0, 5),
                HeightRequest = 25,
                WidthRequest = 25,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                InputTransparent = _inputTransparent
            };

            // Image occupies column 1 across rows 0 and 1, anchored bottom-left so it lines up
            // with the picker.
            grid.Children.Add(StatusImage, 1, 2, 0, 2);

            BottomLine = new BoxView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#e6e6e6"),
                InputTransparent = _inputTransparent
            };

            // Rule spans both columns in the 1-unit third row, forming the bottom line.
            grid.Children.Add(BottomLine, 0, 2, 2, 3);

            InputTransparent = _inputTransparent;

            Content = grid;
        }
    }
}
