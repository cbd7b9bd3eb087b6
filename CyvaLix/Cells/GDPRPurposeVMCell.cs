/*
 * Builds a list row bound to an item view model: IconUrl feeds an 80 x 80 image, Title feeds the
 * label, and RowBackgroundColor, through StringToRowBackgroundColor, colours a BoxView painted
 * behind the content in the same grid cell. Exceptions thrown while building or re-binding are
 * reported to Insights at Warning severity and are not rethrown. An async handler works on an
 * ItemViewModel's AppLink: it asks App.DataService to change the favourite status and flips the
 * view model's IsFavorite only after the service returns true.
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
    using ViewModels;
    using Xamarin;
    using Xamarin.Forms;

    public class GDPRPurposeVMCell : ViewCell
    {
        public GDPRPurposeVMCell()
        {
            try
            {
                // The outer grid has one Auto row, and the box and the content grid share cell
                // (0,0), so the row is as tall as the taller child.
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
                // The box is added first, so it is drawn beneath the content and serves as the row
                // background, with the colour flowing one way from RowBackgroundColor.
                box.SetBinding(VisualElement.BackgroundColorProperty, "RowBackgroundColor", BindingMode.OneWay, new StringToRowBackgroundColor());

                maingrid.Children.Add(box, 0, 0);

                // The columns are 80, 10, star, 10 and 30 from left to right, and the star column
                // gets what is left: on a 360-wide row, 360 - 40 padding - 130 fixed = 190 for the
                // title. MinimumHeightRequest 110 is the 80 image plus 30 of vertical padding.
                Grid subgrid = new Grid
                {
                    Padding = new Thickness(20, 15, 20, 15),
                    ColumnSpacing = 0,
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition {Width = new GridLength(80, GridUnitType.Absolute)},
                        new ColumnDefinition {Width = new GridLength(10, GridUnitType.Absolute)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(10, GridUnitType.Absolute)},
                        new ColumnDefinition {Width = new GridLength(30, GridUnitType.Absolute)},
                    },
                    MinimumHeightRequest = 110,
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand
                };

                // FFImageLoading downsamples to the 80 x 80 view size in device-independent units
                // instead of decoding the full image, and AspectFit keeps the whole icon inside
                // that box.
                CachedImage mainImage = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true
                };
                mainImage.SetBinding(CachedImage.SourceProperty, "IconUrl");
                subgrid.Children.Add(mainImage, 0, 0);

                ThreeLinesLabel labelName = new ThreeLinesLabel
                {
                    TextColor = Xamarin.Forms.Color.FromHex("#737373"),
                    FontSize = 16d,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                labelName.SetBinding(Label.TextProperty, "Title");


                // The title goes in the star column 2, after the image in column 0 and the 10-wide
                // spacer in column 1.
                subgrid.Children.Add(labelName, 2, 0);

                maingrid.Children.Add(subgrid, 0, 0);

                // The View is set only after all children are added, so any throw above leaves the
                // cell without a View.
                this.View = maingrid;
            }
            catch (Exception ex)
            {
                // The report carries the class and constructor names at Warning severity, and the
                // exception stops here.
                var attributes = new Dictionary<string, string>();
                attributes.Add("Class", "GDPRPurposeVMCell");
                attributes.Add("Method", "GDPRPurposeVMCell");
                Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        private async void IsFavoriteTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                var viewmodel = (sender as VisualElement).BindingContext as ItemViewModel;

                // The null-conditional check covers a context that is not an ItemViewModel and a
                // view model with no AppLink; in either case nothing happens.
                if (viewmodel?.AppLink != null)
                {
                    // A guest user gets an alert, and the handler returns before the overlay or
                    // the request, so IsFavorite stays as it was.
                    if (!App.DataService.SignedInAsRegisteredUser)
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.ChangeFavoriteAppStatusGuestUserErrorMessage, null, AppResources.OkMessage);
                        return;
                    }
                    UserDialogs.Instance.ShowLoading(AppResources.SendingMessage, MaskType.Black);
                    // This cell passes false, where the AppLink-bound cells pass true, and it
                    // updates the local flag itself below.
                    var result = await App.DataService.SetFavoriteAppStatusForUser(viewmodel.AppLink, false);
                    UserDialogs.Instance.HideLoading();

                    if (result == false)
                    {
                        // On failure, the handler waits 200 ms after hiding the overlay, shows the
                        // error image for 2000 ms and returns, so IsFavorite is not touched.
                        await Task.Delay(200);
                        UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                        return;
                    }
                    // The flag is flipped only after a true result, so it changes only once the
                    // service reports success; a thrown exception skips this line too.
                    viewmodel.IsFavorite = !viewmodel.IsFavorite;
                }
            }
            catch (Exception ex)
            {
                // The overlay is hidden here because a throw from the service call would otherwise
                // leave the black mask showing.
                UserDialogs.Instance.HideLoading();
                var attributes = new Dictionary<string, string>();
                attributes.Add("Class", "GDPRPurposeVMCell");
                attributes.Add("Method", "IsFavoriteTapGestureRecognizer_Tapped");
                Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// The base call refreshes bindings for the new context, and wrapping it reports any
        /// failure to Insights instead of letting it propagate.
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
                attributes.Add("Class", "GDPRPurposeVMCell");
                attributes.Add("Method", "OnBindingContextChanged");
                Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }
    }
}
