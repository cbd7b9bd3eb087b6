/*
 * Builds a list-cell header row that shows a bound app logo and app name and, in one layout, a
 * tappable icon area, all drawn over a background whose colour comes from a bound string. The
 * constructor nests grids: an outer one-row grid holds the background and, in the same cell, an
 * inner three-column grid with the logo and a text area. Every displayed value comes by binding
 * from the cell's BindingContext (RowBackgroundColor, LOGO_URL, APP_NAME, IsPromoted). Tapping the
 * icon area shows an alert, and a second handler marks the bound AppLink as a favourite through
 * App.DataService. Each method reports exceptions to Insights instead of letting them escape.
 */
using FFImageLoading.Forms;
using CyvaLix.Converters;
using CyvaLix.DataObjects;
using CyvaLix.Helpers;
using CyvaLix.Resources;
using CyvaLix.ViewModels;
using CyvaLix.Views;
using Xamarin.Forms;
using Xamarin;
using System.Threading.Tasks;
using Acr.UserDialogs;
using System;
using System.Collections.Generic;

namespace CyvaLix.Cells
{
    public class GDPRAppHeaderCell : ViewCell
    {

        public GDPRAppHeaderCell()
        {
            try
            {

                Grid gridMain = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = new GridLength(1, GridUnitType.Auto)
                        }
                    }
                };

                BoxView rowBackground = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };

                // OneWay means the view only reads RowBackgroundColor; the converter turns that
                // string into the colour the BoxView paints.
                rowBackground.SetBinding(VisualElement.BackgroundColorProperty, new Binding("RowBackgroundColor", mode: BindingMode.OneWay, converter: new StringToRowBackgroundColor()));

                // The background and the inner grid both sit in row 0, column 0, and the
                // background is added first, so it is drawn beneath the content.
                gridMain.Children.Add(rowBackground,
                                        0,
                                        0);

                // The columns are an 80-unit logo column, a 10-unit gap and a star column taking
                // the rest; on a 360-wide row, 360 minus 40 padding leaves 320, and 320 - 80 - 10
                // gives 230 for the text.
                Grid gridInner = new Grid
                {
                    Padding = new Thickness(20, 15, 20, 15),
                    ColumnSpacing = 0,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition
                        {
                            Width = new GridLength(80)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(10)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        }
                    },
                    MinimumHeightRequest = 110,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                // The two star rows split the text area's height 45/55; at 110 units that is 49.5
                // for the name and 60.5 for the icon row.
                Grid sliceInner = new Grid
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    ColumnSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition
                        {
                            Height = new GridLength(0.45, GridUnitType.Star)
                        },
                        new RowDefinition
                        {
                             Height = new GridLength(0.55, GridUnitType.Star)
                        }
                    },
                    MinimumHeightRequest = 110,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                // The 80x80 size matches the first column, and downsampling to the view size in
                // dip units keeps the decoded bitmap no larger than it is shown.
                CachedImage appIcon = new CachedImage
                {
                    HeightRequest = 80,  
                    WidthRequest = 80,
                    VerticalOptions = LayoutOptions.Start,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true
                };
                appIcon.SetBinding(CachedImage.SourceProperty, "LOGO_URL");

                gridInner.Children.Add(appIcon, 0, 0);

                var appName = new ThreeLinesLabel
                {
                    FontSize = 22,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.FromHex("#737373")
                };
                appName.SetBinding(Label.TextProperty,
                                    "APP_NAME");

                sliceInner.Children.Add(appName, 0, 0);

                // Its source is fixed rather than bound, so every row shows the same icon.
                var excelIconImage = new CachedImage
                {
                    HeightRequest = 30,
                    WidthRequest = 30,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.End,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    Source = "https://assets.example/panel/images/icon_excel_import.png"
                };

                // Row 1 is the lower 55% slice, and the End options pin the 30x30 icon to its
                // bottom-right corner.
                sliceInner.Children.Add(excelIconImage, 0, 1);
                // Visibility follows the item's IsPromoted value once a binding context is set.
                excelIconImage.SetBinding(VisualElement.IsVisibleProperty, "IsPromoted");

                var IsExcelTap = new TapGestureRecognizer();
                IsExcelTap.Tapped += IsExcelTapGestureRecognizer_Tapped;

                // This check runs once in the constructor, before any BindingContext exists, so it
                // reads IsVisible as it stands then; the layout chosen here stays for the cell's
                // lifetime.
                if (excelIconImage.IsVisible)
                {
                    // A transparent BoxView added after the icon in the same grid cell lies on top
                    // of it and takes taps over the whole lower row, not just the 30x30 image.
                    BoxView boxIsExcelImage = new BoxView
                    {
                        BackgroundColor = Color.Transparent,
                        Color = Color.Transparent,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };

                    // Add the TapGestureRecognizer to the BoxView
                    boxIsExcelImage.GestureRecognizers.Add(IsExcelTap);

                    sliceInner.Children.Add(boxIsExcelImage, 0, 1);


                    gridInner.Children.Add(sliceInner, 2, 0);
                }
                else
                {
                    // In this layout the name label fills the text column directly and no tappable
                    // area is created.
                    gridInner.Children.Add(appName, 2, 0);
                }

                var IsFavTap = new TapGestureRecognizer();
                IsFavTap.Tapped += IsFavoriteTapGestureRecognizer_Tapped;

                // Added after the background, so it is drawn over it.
                gridMain.Children.Add(gridInner, 0, 0);

                // If any step above throws, View is never assigned and the cell shows nothing.
                View = gridMain;

            }
            catch (Exception ex)
            {

                // The class and method tags travel with the report so the warning can be traced
                // back to where it was raised.
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("Class", "GDPRAppHeaderCell");
                data.Add("Method", "GDPRAppHeaderCell");

                Insights.Report(ex, data, Insights.Severity.Warning);
            }

        }

        /// <summary>
        /// As an async void event handler its exceptions cannot reach any caller, so they are
        /// caught and reported here.
        /// </summary>
        private async void IsExcelTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {

                // The alert has no title and uses the localized OK text for its button.
                await UserDialogs.Instance.AlertAsync("Nije još ugrađeno!", null, AppResources.OkMessage);

            }
            catch (Exception ex)
            {

                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("Class", "GDPRPesrsonalDataCell");
                data.Add("Method", "IsFavoriteTapGestureRecognizer_Tapped");

                Insights.Report(ex, data, Insights.Severity.Warning);
            }

        }

        private async void IsFavoriteTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {

                // Only a sender whose BindingContext is an AppLink is acted on; any other or a
                // null context ends the handler quietly.
                var gdprAapp = ((VisualElement)sender).BindingContext as AppLink;
                if (gdprAapp != null)
                {

                    // Guest users get a message and the method returns before the loading overlay
                    // or any data call.
                    if (!App.DataService.SignedInAsRegisteredUser)
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.ChangeFavoriteAppStatusGuestUserErrorMessage, null, AppResources.OkMessage);
                        return;
                    }

                    UserDialogs.Instance.ShowLoading(AppResources.SendingMessage, MaskType.Black);

                    // Passing true asks the service to set the app's favourite status on; the
                    // returned flag says whether it worked.
                    var result = await App.DataService.SetFavoriteAppStatusForUser(gdprAapp, true);

                    // The overlay is hidden before checking the result, so it closes on success
                    // and failure alike.
                    UserDialogs.Instance.HideLoading();

                    if (!result)
                    {
                        // The short wait lets the loading overlay close before the error image is
                        // shown for 2000 ms.
                        await Task.Delay(200);
                        UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                    }

                }

            }
            catch (Exception ex)
            {
                // Hiding the overlay here keeps it from staying on screen when the data call
                // throws after ShowLoading.
                UserDialogs.Instance.HideLoading();
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("Class", "GDPRAppCell");
                data.Add("Method", "IsFavoriteTapGestureRecognizer_Tapped");

                Insights.Report(ex, data, Insights.Severity.Warning);
            }

        }

        /// <summary>
        /// Only the base call runs, wrapped so that an exception raised while rebinding is reported
        /// rather than thrown.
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
                data.Add("Class", "GDPRAppCell");
                data.Add("Method", "OnBindingContextChanged");
                Insights.Report(ex, data, Insights.Severity.Warning);
            }
        }

    }
}
