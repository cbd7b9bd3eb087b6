/*
 * Builds a list row in code: a bound background box, an 80-point icon, a title and a favorite
 * glyph, all filled through bindings to RowBackgroundColor, IconUrl, Title and IsFavorite on the
 * row's BindingContext. Tapping the glyph or the transparent box under it runs the tap handler.
 * For a registered user holding an ItemViewModel with an AppLink, the handler asks App.DataService
 * to set the favorite status and flips IsFavorite only when that call returns true. Exceptions in
 * the constructor, handler and binding-context override are reported to Xamarin.Insights with
 * class and method attributes and are not rethrown.
 */
using System;

using Xamarin.Forms;

namespace CyvaLix.Cells
{
    public class GDPRAppVMHeaderCell : ViewCell
    {
        /// <summary>
        /// The whole layout is built inside one try. If any step throws, for example a missing
        /// "FontIcon" resource or a failed Style cast, the error is reported and View is never
        /// assigned, so the cell has no content.
        /// </summary>
        public GDPRAppVMHeaderCell()
        {
            try
            {
                // Placed in the same outer grid cell as the padded content grid, so it draws
                // behind the content and covers the whole row, padding included.
                var rowBackground = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                // The bound RowBackgroundColor value goes through StringToRowBackgroundColor to
                // produce the box's colour.
                rowBackground.SetBinding(BoxView.BackgroundColorProperty,
                    new Binding("RowBackgroundColor", BindingMode.TwoWay, new Converters.StringToRowBackgroundColor()));

                // The downsample settings make FFImageLoading decode the picture at the 80x80 view
                // size in device-independent units rather than at full resolution, which keeps
                // memory low in long lists.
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

                // One recognizer is shared by favoriteArea and favoriteIcon, so a tap on either
                // element reaches the same handler.
                var favoriteTapGestureRecognizer = new TapGestureRecognizer();
                favoriteTapGestureRecognizer.Tapped += IsFavoriteTapGestureRecognizer_Tapped;

                // The invisible box fills all of column 4, so the whole 30-point column takes
                // taps, not just the glyph. It is added before favoriteIcon in the same cell, so
                // the glyph draws on top of it.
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
                // The IsFavorite value is turned into the glyph's text by
                // IsFavoriteToFontAwesomeConverter.
                favoriteIcon.SetBinding(Label.TextProperty,
                    new Binding("IsFavorite", BindingMode.TwoWay, new Converters.IsFavoriteToFontAwesomeConverter()));

                // The outer grid has a single auto-height row, and both children sit at (0,0), so
                // they overlap.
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
                                // 20 points of padding left and right, 15 top and bottom. Columns
                                // are 80 icon, 10 gap, star title, 10 gap and 30 favorite. On a
                                // 360-wide row the title gets 360 - 40 - 130 = 190 points.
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
                    {"Class","GDPRAppVMHeaderCell"},
                    {"Method","GDPRAppVMHeaderCell"}
                };
                // Failures are logged as warnings tagged with this class and method, and the cell
                // does not crash.
                Xamarin.Insights.Report(e, attributes, Xamarin.Insights.Severity.Warning);
            }
        }
        /// <summary>
        /// async void, so the caller cannot observe failures after an await; the try/catch here is
        /// their only handler.
        /// </summary>
        private async void IsFavoriteTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The sender is favoriteArea or favoriteIcon, which inherit the cell's
                // BindingContext. The `as` cast yields null for any other context type.
                var item = ((VisualElement)sender).BindingContext as ViewModels.ItemViewModel;
                // A null item or a missing AppLink ends the tap silently.
                if (item?.AppLink != null)
                {
                    // A guest only sees an alert and no service call is made.
                    if (!App.DataService.SignedInAsRegisteredUser)
                    {
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Resources.AppResources.ChangeFavoriteAppStatusGuestUserErrorMessage, null, Resources.AppResources.OkMessage);
                        return;
                    }

                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading(Resources.AppResources.SendingMessage);
                    // The loading overlay stays up for the length of this awaited call. Only a
                    // true result lets the local flag change.
                    var result = await App.DataService.SetFavoriteAppStatusForUser(item.AppLink, false);
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    if (!result)
                    {
                        // Waits 200 ms after hiding the overlay, then shows the error image with
                        // the failure text for 2000 ms.
                        await System.Threading.Tasks.Task.Delay(200);
                        Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, Resources.AppResources.ThereWasAnErrorMessage, 2000);
                        return;
                    }
                    else
                    {
                        // The local state flips only after the service succeeds, so the glyph
                        // never shows a change the service refused.
                        item.IsFavorite = !item.IsFavorite;
                    }
                }
                
            }
            catch (Exception ex)
            {
                // If the service call threw, the overlay is still visible, so it is hidden before
                // the error is reported.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                var attributes = new System.Collections.Generic.Dictionary<string, string>
                {
                    {"Class","GDPRAppVMHeaderCell"},
                    {"Method","IsFavoriteTapGestureRecognizer_Tapped"}
                };
                Xamarin.Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }
        /// <summary>
        /// Only wraps the base call, so an error while bindings are re-applied is reported instead
        /// of propagating.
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
                    {"Class","GDPRAppVMHeaderCell"},
                    {"Method","OnBindingContextChanged"}
                };
                Xamarin.Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }
    }
}
