/*
 * List cell for a document row, built once in the constructor as two layers in one grid cell. A
 * background box is coloured from RowBackgroundColor, which the row inherits from Item. Above it
 * sits a grid with the logo on the left and a stack of title and app name on the right. The
 * bindings read the GDPR columns LOGO_URL, TITLE and APP_NAME. The cell adds no gesture
 * recognizers of its own.
 */
namespace CyvaLix.Cells
{
    using Converters;
    using FFImageLoading.Forms;
    using System;
    using System.Collections.Generic;
    using Views;
    using Xamarin;
    using Xamarin.Forms;

    /// <summary>
    /// List cell for a document waiting for signature (an ePero row): the app's logo, the
    /// document's title and, below it, the app name, over a tinted row background.
    /// </summary>
    public class ePeroDocumentCell : ViewCell
    {
        public ePeroDocumentCell()
        {
            try
            {
                // A single auto-height row, so the box and the content grid, both in cell (0,0),
                // take the content's height.
                Grid maingrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                    }
                };
                BoxView box = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                // The hex string is turned into a colour by StringToRowBackgroundColor; the
                // binding is OneWay.
                box.SetBinding(VisualElement.BackgroundColorProperty, "RowBackgroundColor", BindingMode.OneWay, new StringToRowBackgroundColor());
                maingrid.Children.Add(box, 0, 0);

                // Columns are 80 for the logo, a 10 gap and star for the text. On a 360-wide row,
                // 360 − 40 padding − 90 leaves 230 for the text.
                Grid subgrid = new Grid
                {
                    Padding = new Thickness(20, 15, 20, 15),
                    ColumnSpacing = 0,
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition {Width = new GridLength(80, GridUnitType.Absolute)},
                        new ColumnDefinition {Width = new GridLength(10, GridUnitType.Absolute)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    },
                    MinimumHeightRequest = 110,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                CachedImage logoImage = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true
                };
                // The logo comes from the GDPR column LOGO_URL, not from the IconUrl inherited
                // from Item.
                logoImage.SetBinding(CachedImage.SourceProperty, "LOGO_URL");
                subgrid.Children.Add(logoImage, 0, 0);

                ThreeLinesLabel titleLabel = new ThreeLinesLabel
                {
                    TextColor = Color.FromHex("#737373"),
                    FontSize = 16d,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                titleLabel.SetBinding(Label.TextProperty, "TITLE");

                Label appNameLabel = new Label
                {
                    TextColor = Color.FromHex("#9b9b9b"),
                    FontSize = 12d,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                appNameLabel.SetBinding(Label.TextProperty, "APP_NAME");

                // The title (grey, 16) and the app name (lighter grey, 12) are stacked 4 apart and
                // vertically centred in the star column; each is truncated at its tail.
                subgrid.Children.Add(new StackLayout
                {
                    Spacing = 4,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { titleLabel, appNameLabel }
                }, 2, 0);

                maingrid.Children.Add(subgrid, 0, 0);

                View = maingrid;
            }
            catch (Exception ex)
            {
                // The construction error is reported as a warning and not rethrown, so the cell
                // stays without a view.
                var attributes = new Dictionary<string, string>();
                attributes.Add("Class", "ePeroDocumentCell");
                attributes.Add("Method", "ePeroDocumentCell");
                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }
    }
}
