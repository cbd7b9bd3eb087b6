/*
 * Builds a list cell for an app item bound to an ItemViewModel: an icon, a title and a favourite
 * glyph in a fixed-width right column, over a background colour produced by a converter. Tapping
 * the glyph or its column lets registered users change the favourite status through the data
 * service. The view model's IsFavorite flag flips only after the service reports success. Guests
 * get an alert and no service call. Failures are reported to Insights as warnings, and the loading
 * overlay is hidden on every path.
 */
using System;
using FFImageLoading.Forms;
using CyvaLix.Converters;
using CyvaLix.Views;
using Xamarin.Forms;
using Xamarin;
using System.Collections.Generic;
using Acr.UserDialogs;
using System.Threading.Tasks;
using CyvaLix.ViewModels;
using CyvaLix.Resources;

namespace CyvaLix.Cells
{
    public class GDPRComplaintsCellVMCell : ViewCell
    {
        public GDPRComplaintsCellVMCell()
        {
            try
            {
                var mainGrid = new Grid
                {
                    RowSpacing = 0,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
					{
						new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)},
					}
                };

                var rowBackground = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand // - import to fill all area that available to us.
                };
                // The row colour comes from the string in RowBackgroundColor through
                // StringToRowBackgroundColor.
                rowBackground.SetBinding(BoxView.BackgroundColorProperty, new Binding("RowBackgroundColor", BindingMode.OneWay, new StringToRowBackgroundColor()));
                mainGrid.Children.Add(rowBackground, 0, 0);

                // Only the text column stretches. For example, 360 units wide minus 40 padding
                // leaves 320, and 80 + 10 + 10 + 30 = 130 fixed, so the title gets 190.
                var viewLayout = new Grid
                {
                    Padding = new Thickness(20, 15, 20, 15),
                    ColumnSpacing = 0,
                    ColumnDefinitions = new ColumnDefinitionCollection { 
						
						new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) },    // image
						new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) },
					    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },         // text
						new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) },
						new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) },  // heart

					},
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,

                    MinimumHeightRequest = 110
                };

                var iconImage = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true
                };
                iconImage.SetBinding(CachedImage.SourceProperty, "IconUrl");
                viewLayout.Children.Add(iconImage, 0, 0);

                var titleLabel = new ThreeLinesLabel
                {
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.FromHex("#737373"),
                    VerticalOptions = LayoutOptions.FillAndExpand,

                };
                titleLabel.SetBinding(Label.TextProperty, "Title");
                viewLayout.Children.Add(titleLabel, 2, 0);

                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += IsFavoriteTapGestureRecognizer_Tapped;

                // Shares its tap recognizer with the glyph label below, so tapping either the
                // glyph or the empty space around it in column 4 runs the same handler.
                viewLayout.Children.Add(new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    Color = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    GestureRecognizers = { tapGestureRecognizer }
                },
                4, 0);

                var favoriteLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 30,
                    Style = (Style)Application.Current.Resources["FontIcon"],
                    GestureRecognizers = { tapGestureRecognizer }
                };
                // IsFavorite is turned into the glyph text by the converter. Because the binding
                // is OneWay, flipping IsFavorite in the handler redraws the glyph.
                favoriteLabel.SetBinding(Label.TextProperty, new Binding("IsFavorite", BindingMode.OneWay, new IsFavoriteToFontAwesomeConverter()));
                viewLayout.Children.Add(favoriteLabel, 4, 0);

				// Shares cell (0,0) with the icon and is added after it, so it is drawn above it.
				// Its colour comes from "color" through the same converter as the row background.
				var separator = new BoxView
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand // - import to fill all area that available to us.
				};
				separator.SetBinding(BoxView.BackgroundColorProperty, new Binding("color", BindingMode.OneWay, new StringToRowBackgroundColor()));
				viewLayout.Children.Add(separator, 0, 0);

                mainGrid.Children.Add(viewLayout, 0, 0);

                View = mainGrid;
            }
            catch (Exception e)
            {
                var attributes = new Dictionary<string, string>
                    {
                        { "Class", "GDPRComplaintsCellVMCell" },
                        { "Method", "GDPRComplaintsCellVMCell" }
                    };

                Insights.Report(e, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        async void IsFavoriteTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The sender may be the box or the label. Both inherit the cell's BindingContext,
                // so the cast works for either. With no view model or no AppLink, the tap does
                // nothing.
                var itemViewModel = ((VisualElement)sender).BindingContext as ItemViewModel;
                if (itemViewModel?.AppLink != null)
                {
                    // Guests stop here, before any loading overlay or network call.
                    if (!App.DataService.SignedInAsRegisteredUser)
                    {
                        await
                            UserDialogs.Instance.AlertAsync(AppResources.ChangeFavoriteAppStatusGuestUserErrorMessage,
                                okText: AppResources.OkMessage);
                        return;
                    }

                    UserDialogs.Instance.ShowLoading(AppResources.SendingMessage);

                    // The overlay shown just before stays up until this await finishes, and it is
                    // hidden on the next line whatever the result.
                    var success = await App.DataService.SetFavoriteAppStatusForUser(itemViewModel.AppLink, false);

                    UserDialogs.Instance.HideLoading();

                    if (success == false)
                    {
                        // Waits 200 ms after hiding the overlay before showing the error image,
                        // which stays for 2000 ms.
                        await Task.Delay(200);
                        UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                    }
                    else
                    {
                        // Flipped only on success, so the glyph never shows a status the service
                        // rejected.
                        itemViewModel.IsFavorite = !itemViewModel.IsFavorite;
                    }
                }
            }
            catch (Exception ex)
            {
                // Hides the overlay here too, so it does not stay on screen when the service call
                // throws.
                UserDialogs.Instance.HideLoading();
                var attributes = new Dictionary<string, string>
                    {
                        { "Class", "GDPRComplaintsCellVMCell" },
                        { "Method", "IsFavoriteTapGestureRecognizer_Tapped" }
                    };

                Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Same pattern as the complaint cell: the base call updates the bindings, and any
        /// exception is reported.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
            }

            catch (Exception e)
            {
                var attributes = new Dictionary<string, string>
					{
						{ "Class", "GDPRComplaintsCellVMCell" },
						{ "Method", "OnBindingContextChanged" }
					};

                Insights.Report(e, attributes, Xamarin.Insights.Severity.Warning);
            }
        }
    }
}
