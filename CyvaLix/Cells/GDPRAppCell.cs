/*
 * Builds a list row that shows an app's logo and name over a background colour, all bound from the
 * row's context: LOGO_URL, APP_NAME, and RowBackgroundColor through StringToRowBackgroundColor. An
 * outer one-row grid holds a BoxView and a content grid in the same cell, so the box paints behind
 * the logo and name. Exceptions thrown while building the row or applying a new context are
 * reported to Insights at Warning severity, with the class and method names, and are not rethrown.
 * A private async handler sends an AppLink's favourite status to App.DataService, behind a
 * guest-user check and a loading overlay.
 */
namespace CyvaLix.Cells
{
    using Acr.UserDialogs;
    using Converters;
    using DataObjects;
    using FFImageLoading.Forms;
    using FFImageLoading.Transformations;
    using Resources;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Views;
    using Xamarin;
    using Xamarin.Forms;

    public class GDPRAppCell : ViewCell
    {
        public GDPRAppCell()
        {
            try
            {
                // The outer grid has a single Auto row, and both the box and the content grid go
                // into cell (0,0), so they overlap and the row is as tall as the taller of the
                // two.
                Grid maingrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    RowSpacing = 0,

                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition {Height = new GridLength(1,GridUnitType.Auto)},
                    }
                };
                BoxView box = new BoxView
                {
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                };
                // Children added earlier are drawn underneath, so this box, added first, acts as
                // the row background; OneWay means the colour follows the context's
                // RowBackgroundColor but is never written back.
                box.SetBinding(VisualElement.BackgroundColorProperty, "RowBackgroundColor", BindingMode.OneWay, new StringToRowBackgroundColor());

                maingrid.Children.Add(box, 0, 0);

                // The columns are 80 for the logo, a 10-wide gap, and the rest for the name.
                // MinimumHeightRequest 110 equals the 80 image plus 15 top and 15 bottom padding.
                // On a 360-wide row the name column gets 360 - 20 - 20 - 80 - 10 = 230.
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
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand
                };

                // Downsampling to the 80 x 80 view size in device-independent units lets
                // FFImageLoading decode a bitmap that small rather than the full-size logo, and
                // AspectFit keeps the whole logo visible inside that box.
                CachedImage mainImage = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true
                };
                mainImage.SetBinding(CachedImage.SourceProperty, "LOGO_URL");
                subgrid.Children.Add(mainImage, 0, 0);

                ThreeLinesLabel labelName = new ThreeLinesLabel
                {
                    TextColor = Xamarin.Forms.Color.FromHex("#737373"),
                    FontSize = 16d,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                labelName.SetBinding(Label.TextProperty, "APP_NAME");


                // Column 2 skips the empty 10-wide spacer in column 1.
                subgrid.Children.Add(labelName, 2, 0);

                maingrid.Children.Add(subgrid, 0, 0);

                // View is set only after every child is in place, so if any step above throws, the
                // catch runs and the cell is left with no View.
                this.View = maingrid;
            }
            catch (Exception ex)
            {
                // The class and method names go into the report's attributes, so the report shows
                // where the failure happened.
                var attributes = new Dictionary<string, string>();
                attributes.Add("Class", "GDPRAppCell");
                attributes.Add("Method", "GDPRAppCell");
                Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// When invoked, the handler reads the sender's BindingContext as an AppLink. A sender that
        /// is not a VisualElement throws here and ends in the catch, and a context that is not an
        /// AppLink does nothing.
        /// </summary>
        private async void IsFavoriteTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                var gdprAapp = (sender as VisualElement).BindingContext as AppLink;
                if (gdprAapp != null)
                {
                    // A guest user only gets an alert, and the method returns before any overlay
                    // is shown or any request is sent.
                    if (!App.DataService.SignedInAsRegisteredUser)
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.ChangeFavoriteAppStatusGuestUserErrorMessage, null, AppResources.OkMessage);
                        return;
                    }
                    UserDialogs.Instance.ShowLoading(AppResources.SendingMessage, MaskType.Black);
                    // The loading overlay is hidden after the await returns; if the call throws,
                    // the catch hides it and reports the error.
                    var result = await App.DataService.SetFavoriteAppStatusForUser(gdprAapp, true);
                    UserDialogs.Instance.HideLoading();

                    // On a false result, the handler waits 200 ms after hiding the overlay and
                    // then shows the error image for 2000 ms.
                    if (result == false)
                    {
                        await Task.Delay(200);
                        UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                    }
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                var attributes = new Dictionary<string, string>();
                attributes.Add("Class", "GDPRAppCell");
                attributes.Add("Method", "IsFavoriteTapGestureRecognizer_Tapped");
                Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// The base call is wrapped so that an exception raised while the new context is applied is
        /// reported instead of propagating to the caller.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string>();
                attributes.Add("Class", "GDPRAppCell");
                attributes.Add("Method", "OnBindingContextChanged");
                Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }
    }
}
