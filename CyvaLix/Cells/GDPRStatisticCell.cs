/*
 * Builds a two-column statistic row in code, showing the bound PERSONAL_DATA text on the left and
 * COUNT on the right over a bound background box. Values arrive only through bindings on the row's
 * BindingContext, and nothing is wired to handle taps. Errors in the constructor and the
 * binding-context override are reported to Xamarin.Insights as warnings and are not rethrown.
 */
using System;
using Xamarin.Forms;

namespace CyvaLix.Cells
{
    public class GDPRStatisticCell : ViewCell
    {
        /// <summary>
        /// If any layout step throws, the error is reported and View is left unassigned, so the row
        /// renders empty.
        /// </summary>
        public GDPRStatisticCell()
        {
            try
            {
                var rowBackground = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                // RowBackgroundColor is converted to the box's colour by
                // StringToRowBackgroundColor. The box shares cell (0,0) with the content grid, so
                // it fills the row behind it.
                rowBackground.SetBinding(BoxView.BackgroundColorProperty,
                    new Binding("RowBackgroundColor", BindingMode.TwoWay, new Converters.StringToRowBackgroundColor()));

                var personalData = new Label
                {
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.FromHex("#737373")
                };
                // Shows the bound PERSONAL_DATA value, truncated at the tail when it is too long
                // for the wide column.
                personalData.SetBinding(Label.TextProperty, "PERSONAL_DATA");

                var count = new Views.ThreeLinesLabel
                {
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.FromHex("#737373")
                };
                // The count sits in the narrow right column and is bound to COUNT.
                count.SetBinding(Label.TextProperty, "COUNT");

                View = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    RowDefinitions = new RowDefinitionCollection{
                         new RowDefinition{ Height = new GridLength(1, GridUnitType.Auto) },
                    },
                    Children = {
                        {
                            rowBackground
                            ,0,0
                        },
                        {
                            new Grid
                            {
                                // Star widths 0.8, 0.01 and 0.19 split the space left after 40
                                // points of side padding. On a 360-wide row, 320 becomes 256, 3.2
                                // and 60.8 points.
                                Padding = new Thickness(20.0, 15.0, 20.0, 15.0),
                                ColumnSpacing = 0,
                                ColumnDefinitions = new ColumnDefinitionCollection{
                                    new ColumnDefinition{ Width = new GridLength(0.8, GridUnitType.Star) },
                                    new ColumnDefinition{ Width = new GridLength(0.01, GridUnitType.Star) },
                                    new ColumnDefinition{ Width = new GridLength(0.19, GridUnitType.Star) },
                                },
                                MinimumHeightRequest = 110,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Children = {
                                    {
                                        personalData
                                        ,0,0
                                    },
                                    {
                                        count
                                        ,2,0
                                    }
                                }
                            }
                           , 0, 0
                        }
                    }
                };
            }
            catch (Exception e)
            {
                var attributes = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Class","GDPRStatisticCell"},
                    {"Method","GDPRStatisticCell"}
                };
                // Logged as a warning with this class and constructor name.
                Xamarin.Insights.Report(e, attributes, Xamarin.Insights.Severity.Warning);
            }
        }
        private async void IsFavoriteTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Only wraps the base call, so an exception raised while the new context is applied is
        /// reported rather than propagated.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
            }
            catch (Exception ex)
            {
                var attributes = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Class","GDPRStatisticCell"},
                    {"Method","OnBindingContextChanged"}
                };
                Xamarin.Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }
    }
}
