/*
 * Builds a list row in code. A coloured background box sits behind a content grid holding an icon,
 * a title and a favourite glyph on the right. The row's bindings read RowBackgroundColor, IconUrl,
 * Title and IsFavorite from the cell's context. Tapping the favourite column does several things
 * in order: it refuses guests with an alert, shows a blocking loading mask while the data service
 * updates the AppLink's favourite status, then clears the mask and shows an error image if the
 * call returns false. Exceptions during construction, tapping and binding changes are reported to
 * Insights instead of propagating.
 */
using FFImageLoading.Forms;
using CyvaLix.Converters;
using CyvaLix.Resources;
using CyvaLix.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyvaLix.Cells
{
    /// <summary>
    /// Every binding below resolves against the cell's BindingContext, and the tap handler expects
    /// that context to be a DataObjects.AppLink.
    /// </summary>
    public class ConnectionCell : ViewCell
    {
        public ConnectionCell()
        {
            try
            {
                var rootGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    RowDefinitions = new RowDefinitionCollection()
                    {
                        new RowDefinition()
                        {
                            // The single Auto row takes the height of its tallest child, the
                            // content grid with its 110 minimum, and the background box stretches
                            // to match.
                            Height = new GridLength(1, GridUnitType.Auto)
                        }
                    }
                };

                var rootBoxView = new BoxView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                // Tints the row through StringToRowBackgroundColor; the binding is one way, so the
                // view reads the value and never writes it back.
                rootBoxView.SetBinding(VisualElement.BackgroundColorProperty, new Binding("RowBackgroundColor", BindingMode.OneWay, new StringToRowBackgroundColor()));

                // Added first to cell (0,0); the content grid later shares that cell and, being
                // added after, is laid over this box.
                rootGrid.Children.Add(rootBoxView, 0, 0);

                // There are five columns: icon 80, gap 10, title taking the rest, gap 10,
                // favourite 30. In a 360-wide row the 20+20 padding leaves 320, and subtracting
                // the 130 of fixed columns gives the title 190.
                var mainGrid = new Grid
                {
                    Padding = new Thickness(20, 15, 20, 15),
                    ColumnSpacing = 0,
                    ColumnDefinitions = new ColumnDefinitionCollection()
                    {
                        new ColumnDefinition()
                        {
                            Width = new GridLength(80)
                        },
                        new ColumnDefinition()
                        {
                            Width = new GridLength(10)
                        },
                        new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        },
                        new ColumnDefinition()
                        {
                            Width = new GridLength(10)
                        },
                        new ColumnDefinition()
                        {
                            Width = new GridLength(30)
                        }
                    },
                    MinimumHeightRequest = 110,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };

                // Downsampling to the view size in device-independent units decodes the icon at
                // about its 80x80 display size rather than at the source's full size.
                var logo = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true
                };

                logo.SetBinding(CachedImage.SourceProperty, "IconUrl");
                mainGrid.Children.Add(logo, 0, 0);

                var appName = new ThreeLinesLabel
                {
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.FromHex("#737373")
                };

                // Title text that does not fit is cut at its end because of TailTruncation.
                appName.SetBinding(Label.TextProperty, "Title");
                mainGrid.Children.Add(appName, 2, 0);

                // One recognizer is shared by the transparent box and the glyph label, so a tap on
                // either raises the same handler, with sender being whichever view was tapped.
                var isFavoriteTapGestureRecognizer = new TapGestureRecognizer();
                isFavoriteTapGestureRecognizer.Tapped += IsFavoriteTapGestureRecognizer_Tapped;

                // A transparent box filling the 30-wide column makes the whole column tappable,
                // not just the glyph's own bounds.
                var isFavoriteSelRegionBoxView = new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    Color = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                isFavoriteSelRegionBoxView.GestureRecognizers.Add(isFavoriteTapGestureRecognizer);

                mainGrid.Children.Add(isFavoriteSelRegionBoxView, 4, 0);

                // The FontIcon style is looked up by key; if the key is missing, the indexer
                // throws, the catch reports it, and View is never set.
                var isFavoriteLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 30,
                    Style = (Style)Application.Current.Resources["FontIcon"],
                };

                isFavoriteLabel.GestureRecognizers.Add(isFavoriteTapGestureRecognizer);

                // IsFavoriteToFontAwesomeConverter turns IsFavorite into the glyph text; the
                // binding is one way, so a tap never writes through it.
                isFavoriteLabel.SetBinding(Label.TextProperty, new Binding("IsFavorite", BindingMode.OneWay, new IsFavoriteToFontAwesomeConverter()));
                mainGrid.Children.Add(isFavoriteLabel, 4, 0);

                rootGrid.Children.Add(mainGrid, 0, 0);

                // View is assigned last, so an exception anywhere above leaves the cell without
                // content.
                this.View = rootGrid;
            }
            catch (Exception ex)
            {
                Xamarin.Insights.Report(ex, new Dictionary<string, string>
                {
                    {"Class", "ConnectionCell"},
                    {"Method","ConnectionCell"}
                });
            }
        }

        /// <summary>
        /// Exceptions from an async void handler would not reach any caller, so the whole body sits
        /// in try/catch.
        /// </summary>
        async void IsFavoriteTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Both tappable views inherit the cell's context; a context that is not an AppLink
                // makes the tap do nothing.
                var connection = ((VisualElement)sender).BindingContext as DataObjects.AppLink;
                if (connection != null)
                {
                    // Guests get an alert, and the method returns before any loading mask or
                    // service call.
                    if (!App.DataService.SignedInAsRegisteredUser)
                    {
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.ChangeFavoriteAppStatusGuestUserErrorMessage, null, AppResources.OkMessage);
                        return;
                    }

                    // The black mask covers the screen while the request runs and blocks further
                    // taps.
                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.SendingMessage, Acr.UserDialogs.MaskType.Black);
                    // Sends the toggled state; true lets the service switch the AppLink itself, and
                    // the row updates through its bound data.
                    var success = await App.DataService.SetFavoriteAppStatusForUser(connection, true);
                    // Hidden before the result is checked, so the mask clears on both success and
                    // failure.
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();

                    if (!success)
                    {
                        // A true result needs no further step here; only false shows the error
                        // image, 200 ms after the mask is removed.
                        await Task.Delay(200);
                        Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Clears the mask in case the service call threw while it was shown.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                Xamarin.Insights.Report(ex, new Dictionary<string, string>
                {
                    {"Class", "ConnectionCell"},
                    {"Method","IsFavoriteTapGestureRecognizer_Tapped"}
                });
            }
        }

        /// <summary>
        /// Only runs the base handler, inside a try so that a failing context change is reported
        /// instead of thrown.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
            }
            catch (Exception ex)
            {
                Xamarin.Insights.Report(ex, new Dictionary<string, string>
                {
                    {"Class", "ConnectionCell"},
                    {"Method","OnBindingContextChanged"}
                });
            }
        }
    }
}
