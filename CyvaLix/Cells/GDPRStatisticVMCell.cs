/*
 * Builds a list row in code whose background, icon, title and favorite glyph are bound to
 * RowBackgroundColor, IconUrl, Title and IsFavorite of the BindingContext. One tap recognizer,
 * attached to the glyph and to a transparent box beneath it, runs the handler. The handler stops
 * guests with an alert, calls App.DataService.SetFavoriteAppStatusForUser behind a loading
 * overlay, and inverts IsFavorite only on a true result. Every method catches its own exceptions
 * and reports them to Xamarin.Insights with class and method tags.
 */
using System;
using Xamarin.Forms;

namespace CyvaLix.Cells
{
    public class GDPRStatisticVMCell : ViewCell
    {
        /// <summary>
        /// Everything is built in one try. A throw at any step, such as a missing "FontIcon" key or
        /// a failed Style cast, is reported and leaves View unset.
        /// </summary>
        public GDPRStatisticVMCell()
        {
            try
            {
                // Shares grid cell (0,0) with the padded content, so it paints the full row behind
                // it.
                var rowBackground = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                // StringToRowBackgroundColor turns the bound RowBackgroundColor value into the
                // box's colour.
                rowBackground.SetBinding(BoxView.BackgroundColorProperty,
                    new Binding("RowBackgroundColor", BindingMode.TwoWay, new Converters.StringToRowBackgroundColor()));

                // Downsampling to the 80x80 view size in device-independent units keeps decoded
                // bitmaps small for long lists.
                var icon = new FFImageLoading.Forms.CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true
                };
                icon.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "IconUrl");

                var title = new Views.ThreeLinesLabel
                {
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.FromHex("#737373")
                };
                title.SetBinding(Label.TextProperty, "Title");

                // Shared by both favorite elements, so a tap on the glyph or on the box behind it
                // leads to the same handler.
                var favoriteTapGestureRecognizer = new TapGestureRecognizer();
                favoriteTapGestureRecognizer.Tapped += IsFavoriteTapGestureRecognizer_Tapped;

                // The transparent box makes the whole 30-point column tappable. Because it is
                // added before the glyph in the same cell, the glyph is drawn above it.
                var favoriteArea = new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    Color = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    GestureRecognizers = {
                        favoriteTapGestureRecognizer
                    }
                };

                var favoriteIcon = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 30,
                    Style = (Style)Xamarin.Forms.Application.Current.Resources["FontIcon"],
                    GestureRecognizers = {
                        favoriteTapGestureRecognizer
                    }
                };
                // IsFavoriteToFontAwesomeConverter maps the IsFavorite value to the glyph text.
                favoriteIcon.SetBinding(Label.TextProperty,
                    new Binding("IsFavorite", BindingMode.TwoWay, new Converters.IsFavoriteToFontAwesomeConverter()));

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
                                // Padding is 20 at the sides and 15 at top and bottom. Fixed
                                // columns total 80 + 10 + 10 + 30 = 130, so a 360-wide row leaves
                                // 190 points for the star title column.
                                Padding = new Thickness(20.0, 15.0, 20.0, 15.0),
                                ColumnSpacing = 0,
                                ColumnDefinitions = new ColumnDefinitionCollection{
                                    new ColumnDefinition{ Width = new GridLength(80, GridUnitType.Absolute) },
                                    new ColumnDefinition{ Width = new GridLength(10, GridUnitType.Absolute) },
                                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                                    new ColumnDefinition{ Width = new GridLength(10, GridUnitType.Absolute) },
                                    new ColumnDefinition{ Width = new GridLength(30, GridUnitType.Absolute) },
                                },
                                MinimumHeightRequest = 110,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Children = {
                                    {
                                        icon
                                        ,0,0
                                    },
                                    {
                                        title
                                        ,2,0
                                    },
                                    {
                                        favoriteArea
                                        ,4,0
                                    },
                                    {
                                        favoriteIcon
                                        ,4,0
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
                    {"Class","GDPRStatisticVMCell"},
                    {"Method","GDPRStatisticVMCell"}
                };
                // Reported as a warning tagged with this class and constructor.
                Xamarin.Insights.Report(e, attributes, Xamarin.Insights.Severity.Warning);
            }
        }
        /// <summary>
        /// async void: nothing awaits this handler, so all failures must be caught here.
        /// </summary>
        private async void IsFavoriteTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Both tap targets inherit the cell's BindingContext. Any context other than
                // ItemViewModel becomes null and the tap does nothing.
                var item = ((VisualElement)sender).BindingContext as ViewModels.ItemViewModel;
                if (item?.AppLink != null)
                {
                    // Guests get an alert and return before any service call or overlay.
                    if (!App.DataService.SignedInAsRegisteredUser)
                    {
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Resources.AppResources.ChangeFavoriteAppStatusGuestUserErrorMessage, null, Resources.AppResources.OkMessage);
                        return;
                    }

                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading(Resources.AppResources.SendingMessage);
                    // The overlay covers this awaited call. The bool result decides whether the
                    // local state changes.
                    var result = await App.DataService.SetFavoriteAppStatusForUser(item.AppLink, false);
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    if (!result)
                    {
                        // A 200 ms pause after hiding the overlay, then the error image is shown
                        // for 2000 ms.
                        await System.Threading.Tasks.Task.Delay(200);
                        Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, Resources.AppResources.ThereWasAnErrorMessage, 2000);
                        return;
                    }
                    else
                    {
                        // Inverted only after the service reports success, keeping the glyph in
                        // line with the stored state.
                        item.IsFavorite = !item.IsFavorite;
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Hides the overlay in case the service call threw while it was showing.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                var attributes = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Class","GDPRStatisticVMCell"},
                    {"Method","IsFavoriteTapGestureRecognizer_Tapped"}
                };
                Xamarin.Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }
        /// <summary>
        /// Only calls the base method, but reports any exception instead of letting it escape.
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
                    {"Class","GDPRStatisticVMCell"},
                    {"Method","OnBindingContextChanged"}
                };
                Xamarin.Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }
    }
}
