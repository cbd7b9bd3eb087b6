/*
 * Builds the same favourite row as a code-defined cell, but it is bound to an ItemViewModel that
 * wraps an AppLink. The view model supplies the background, icon, title and favourite glyph
 * bindings. A tap on the favourite column refuses guests, then blocks the screen with a loading
 * mask while the data service is called with the wrapped AppLink and false. The cell flips the
 * view model's IsFavorite only after the call reports success. On failure it leaves the flag alone
 * and shows an error image instead. Exceptions are reported to Insights.
 */
using FFImageLoading.Forms;
using CyvaLix.Converters;
using CyvaLix.Resources;
using CyvaLix.ViewModels;
using CyvaLix.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CyvaLix.Cells
{
    /// <summary>
    /// Bindings resolve against an ItemViewModel context, and the tap handler reads its AppLink and
    /// IsFavorite members.
    /// </summary>
    public class ConnectionVMCell : ViewCell
    {
        public ConnectionVMCell()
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
                            // The Auto row sizes to the content grid, which is at least 110 high,
                            // and the background box fills the same height.
                            Height = new GridLength(1, GridUnitType.Auto)
                        }
                    }
                };

                var rootBoxView = new BoxView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                // One-way binding through StringToRowBackgroundColor, so the tint follows the view
                // model and is never pushed back.
                rootBoxView.SetBinding(VisualElement.BackgroundColorProperty, new Binding("RowBackgroundColor", BindingMode.OneWay, new StringToRowBackgroundColor()));

                // The background goes into cell (0,0) before the content grid, which is later
                // placed in that same cell on top of it.
                rootGrid.Children.Add(rootBoxView, 0, 0);

                // The title column gets what is left after 130 fixed units and 40 of horizontal
                // padding; a 400-wide row gives it 230.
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

                // Decoding is scaled to the 80x80 view in device-independent units instead of the
                // full source image.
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

                // Text that overflows is truncated at the tail.
                appName.SetBinding(Label.TextProperty, "Title");
                mainGrid.Children.Add(appName, 2, 0);

                // Both the transparent box and the glyph carry this one recognizer, so either tap
                // reaches the same handler.
                var isFavoriteTapGestureRecognizer = new TapGestureRecognizer();
                isFavoriteTapGestureRecognizer.Tapped += IsFavoriteTapGestureRecognizer_Tapped;

                // The invisible box spans the 30-wide column so taps beside the glyph still count.
                var isFavoriteSelRegionBoxView = new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    Color = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                isFavoriteSelRegionBoxView.GestureRecognizers.Add(isFavoriteTapGestureRecognizer);

                mainGrid.Children.Add(isFavoriteSelRegionBoxView, 4, 0);

                // If the FontIcon key is absent from the application resources, the lookup throws,
                // and the catch leaves the cell with no View.
                var isFavoriteLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 30,
                    Style = (Style)Application.Current.Resources["FontIcon"],
                };

                isFavoriteLabel.GestureRecognizers.Add(isFavoriteTapGestureRecognizer);

                // IsFavoriteToFontAwesomeConverter picks the glyph text from the view model's
                // IsFavorite, so flipping that flag is what changes the icon.
                isFavoriteLabel.SetBinding(Label.TextProperty, new Binding("IsFavorite", BindingMode.OneWay, new IsFavoriteToFontAwesomeConverter()));
                mainGrid.Children.Add(isFavoriteLabel, 4, 0);

                rootGrid.Children.Add(mainGrid, 0, 0);

                // Set only after every child is built; an earlier exception leaves View
                // unassigned.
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
        /// Being async void, this handler catches everything itself, because thrown exceptions
        /// would have no awaiting caller.
        /// </summary>
        async void IsFavoriteTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The null-conditional check skips the tap both for non-ItemViewModel contexts and
                // for a view model whose AppLink is null.
                var itemViewModel = ((VisualElement)sender).BindingContext as ItemViewModel;
                if (itemViewModel?.AppLink != null)
                {
                    // A guest sees an alert and nothing is sent.
                    if (!App.DataService.SignedInAsRegisteredUser)
                    {
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.ChangeFavoriteAppStatusGuestUserErrorMessage, null, AppResources.OkMessage);
                        return;
                    }

                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.SendingMessage, Acr.UserDialogs.MaskType.Black);
                    // Passes false, leaving the local flag change to this method once the service
                    // succeeds.
                    var success = await App.DataService.SetFavoriteAppStatusForUser(itemViewModel.AppLink, false);
                    // Hidden before the result is checked, so the mask goes away whatever the
                    // outcome.
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();

                    if (!success)
                    {
                        await Task.Delay(200);
                        Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage);
                        // Returning here keeps IsFavorite unchanged when the service call fails.
                        return;
                    }

                    // Toggles after success, so the star binding can switch between favourite and
                    // not favourite; a tap on a favourite ends with false.
                    itemViewModel.IsFavorite = !itemViewModel.IsFavorite;
                }
            }
            catch (Exception ex)
            {
                // Removes a mask that may still be up if the service call threw.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                Xamarin.Insights.Report(ex, new Dictionary<string, string>
                {
                    {"Class", "ConnectionCell"},
                    {"Method","IsFavoriteTapGestureRecognizer_Tapped"}
                });
            }
        }

        /// <summary>
        /// Calls only the base handler, wrapped so that a binding failure is reported rather than
        /// raised.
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
