/*
 * Form row built in code with a title line above a switch, a 25-unit status image on the right and
 * a thin grey rule beneath. Its parts are public fields for the owning page to fill in and watch.
 * The layout matches the picker row except for a taller second row for the switch, and it has no
 * option to ignore touches.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace CyvaLix.Views
{
    public class SwitchWithTitleLabelAndBottomLine : ContentView
    {
        public Label Title;
        public Label TitleDetail;
        public Switch Detail;
        public CachedImage StatusImage;
        public BoxView BottomLine;

        public SwitchWithTitleLabelAndBottomLine()
        {
            // The 51-unit second row gives the switch more height than the 19-unit picker row.
            var grid = new Grid
            {
                RowSpacing = 1,
                RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(16, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(51, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) },
                    },
                ColumnSpacing = 0,
                ColumnDefinitions =
                        {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) }
                    }
            };

            Title = new Label()
            {
                FontSize = 12
            };

            // Starts invisible through transparent text; a caller must change the colour to show
            // it.
            TitleDetail = new Label()
            {
                FontSize = 12,
                TextColor = Color.Transparent
            };

            // Title and TitleDetail share the top-left cell horizontally.
            grid.Children.Add(new StackLayout()
            {
                Children =
                    {
                        Title,
                        TitleDetail
                    },
                Orientation = StackOrientation.Horizontal
            }, 0, 0);

            // EndAndExpand pushes the switch to the right edge of the wide column, next to the
            // image column.
            Detail = new Switch()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            grid.Children.Add(Detail, 0, 1);

            StatusImage = new CachedImage()
            {
                Margin = new Thickness(5, 5, 0, 5),
                HeightRequest = 25,
                WidthRequest = 25,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start
            };

            // Image spans rows 0 and 1 in the 40-unit column, aligned to the bottom.
            grid.Children.Add(StatusImage, 1, 2, 0, 2);

            BottomLine = new BoxView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#e6e6e6")
            };

            // Grey rule fills the 1-unit bottom row across both columns.
            grid.Children.Add(BottomLine, 0, 2, 2, 3);

            Content = grid;
        }
    }
}
