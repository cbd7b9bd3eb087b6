/*
 * Builds a list row that shows a bound icon and title over a background coloured by a converter,
 * with a favourite glyph in a narrow right-hand column whose text comes from the bound IsFavorite
 * flag. The favourite label and a transparent BoxView beneath it share one tap recognizer, so a
 * tap on either runs the same handler. That handler reads the tapped view's inherited
 * BindingContext as an ItemViewModel and refuses guest users with an alert. For registered users
 * it calls App.DataService behind a loading overlay and flips IsFavorite only when the service
 * reports success. The constructor, the tap handler and OnBindingContextChanged each report their
 * exceptions to Insights as warnings.
 */
using System;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using CyvaLix.Converters;
using CyvaLix.Views;
using FFImageLoading.Forms;
using System.Collections.Generic;
using CyvaLix.Resources;
using Acr.UserDialogs;
using System.Threading.Tasks;
using CyvaLix.ViewModels;

namespace CyvaLix.Cells
{
    public class GDPRPesrsonalDataVMCell : ViewCell
    {
        /// <summary>
        /// Uses the same two-layer structure as GDPRPesrsonalDataCell, with a background BoxView
        /// and a content grid in mainGrid's single Auto row. If construction throws, View stays
        /// unassigned and the error is reported.
        /// </summary>
        public GDPRPesrsonalDataVMCell()
        {
            try
            {
                BoxView rowBackground = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                rowBackground.SetBinding(BoxView.BackgroundColorProperty, new Binding("RowBackgroundColor", BindingMode.OneWay, new StringToRowBackgroundColor()));

                CachedImage iconImage = new CachedImage
                {   
                    HeightRequest = 80,
                    WidthRequest=80,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true
                };
                // IconUrl, Title and IsFavorite are all read from the cell's BindingContext, which
                // the tap handler expects to be an ItemViewModel.
                iconImage.SetBinding(CachedImage.SourceProperty, "IconUrl", BindingMode.Default);

                ThreeLinesLabel titleLabel = new ThreeLinesLabel
                {   
                    FontSize= 16,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.FromHex("#737373")
                };
                titleLabel.SetBinding(Label.TextProperty, "Title", BindingMode.Default);

                TapGestureRecognizer favoriteTapGestureRecognizer = new TapGestureRecognizer();
                // This single recognizer instance is added to both favoriteLabel and the
                // transparent BoxView in column 4, so both fire the same handler with themselves
                // as sender.
                favoriteTapGestureRecognizer.Tapped += IsFavoriteTapGestureRecognizer_Tapped;

                // The glyph uses the FontIcon style from the application resources. The dictionary
                // indexer throws if that key is missing, and the constructor's catch then reports
                // it.
                Label favoriteLabel = new Label
                {  
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 30,
                    Style = (Style)Application.Current.Resources["FontIcon"],
                   GestureRecognizers =
                    {
                        favoriteTapGestureRecognizer
                    }
                };
                // The displayed glyph is derived from IsFavorite through
                // IsFavoriteToFontAwesomeConverter. The binding is one-way, so the label never
                // writes back to the model, and the tap handler sets IsFavorite itself.
                favoriteLabel.SetBinding(Label.TextProperty, new Binding("IsFavorite", BindingMode.OneWay, new IsFavoriteToFontAwesomeConverter()));

                Grid mainGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) } },
                    Children = {                    
                        {
                            rowBackground,
                            0,
                            0
                        },
                        {
                            new Grid
                            {
                                // The columns are 80 for the icon, a 10 gap, the remaining star
                                // space for the title, another 10 gap and 30 for the favourite
                                // glyph. A 360-wide row leaves 320 after the 20-unit side
                                // paddings, and 320 - 130 = 190 goes to the title.
                                MinimumHeightRequest = 110,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Padding = new Thickness(20, 15, 20, 15),
                                ColumnSpacing = 0,
                                ColumnDefinitions = {
                                    new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) },
                                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) },
                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) },
                                    new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) },
                                },
                                Children =
                                {
                                    {
                                        iconImage,
                                        0,
                                        0
                                    },                            
                                    {
                                        titleLabel,
                                        2,
                                        0
                                    }, 
                                    {
                                        new BoxView
                                        {
                                            // Fills all of column 4 behind the centred
                                            // favoriteLabel, so a tap anywhere in that column, not
                                            // only on the glyph text, reaches the handler.
                                            BackgroundColor = Color.Transparent,
                                            Color = Color.Transparent,
                                            VerticalOptions = LayoutOptions.FillAndExpand,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            GestureRecognizers =
                                            {
                                                favoriteTapGestureRecognizer
                                            }
                                        },
                                        4,
                                        0
                                    }, 
                                    {
                                        favoriteLabel,
                                        4,
                                        0
                                    }  

                                },
                            },
                            0,
                            0
                        }
                    }
                };
                // Assigning View parents mainGrid to this cell, which is how the inner views
                // inherit the BindingContext that the handler reads.
                View = mainGrid;
            }
            catch (Exception ex)
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("Class", "GDPRPesrsonalDataVMCell");
                data.Add("Method", "GDPRPesrsonalDataVMCell");

                Insights.Report(ex, data, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Either sender works because both are VisualElements that inherit the cell's
        /// BindingContext; nothing happens unless that context is an ItemViewModel with a non-null
        /// AppLink.
        /// </summary>
        async void IsFavoriteTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                ItemViewModel itemViewModel = ((VisualElement)sender).BindingContext as ItemViewModel;
                if (itemViewModel?.AppLink != null)
                {
                    // Only registered users may change the favourite status; a guest gets an
                    // alert, and the method returns without calling the service or touching
                    // IsFavorite.
                    if (!App.DataService.SignedInAsRegisteredUser)
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.ChangeFavoriteAppStatusGuestUserErrorMessage, okText: AppResources.OkMessage);
                        return;
                    }

                    UserDialogs.Instance.ShowLoading(AppResources.SendingMessage, MaskType.Black);

                    // Awaited while the black loading mask is showing; its boolean result alone
                    // decides between the error image and the local toggle below.
                    bool correctlyExecuted = await App.DataService.SetFavoriteAppStatusForUser(itemViewModel.AppLink, false);

                    // The loading overlay is hidden before the result is checked so the error
                    // image does not appear on top of it; if the request throws, the catch hides
                    // it and reports the error.
                    UserDialogs.Instance.HideLoading();

                    // On failure the handler waits 200 ms after the overlay is hidden, then shows
                    // App.ErrorImage with the error text for 2000 ms, and IsFavorite keeps its old
                    // value. On success IsFavorite is inverted in the view model.
                    if (!correctlyExecuted)
                    {
                        await Task.Delay(200);
                        UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                    }
                    else
                        itemViewModel.IsFavorite = !itemViewModel.IsFavorite;
                }
            }
            catch (Exception ex)
            {
                // HideLoading runs for every exception caught here, including ones raised before
                // ShowLoading, such as from the guest alert.
                UserDialogs.Instance.HideLoading();
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("Class", "GDPRPesrsonalDataVMCell");
                data.Add("Method", "IsFavoriteTapGestureRecognizer_Tapped");

                Insights.Report(ex, data, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Only forwards to the base class, which passes the new context to the view tree and so
        /// refreshes the bindings and the context the tap handler reads; exceptions are reported
        /// instead of propagating.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
            }
            catch (Exception ex)
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("Class", "GDPRPesrsonalDataVMCell");
                data.Add("Method", "OnBindingContextChanged");
                Insights.Report(ex, data, Insights.Severity.Warning);
            }
        }
    }
}
