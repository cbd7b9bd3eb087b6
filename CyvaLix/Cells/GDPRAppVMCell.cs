/*
 * List cell for an app row: the app's icon, its title and a favourite glyph in a narrow right-hand
 * column, over a background coloured from the row's hex string. The bindings expect an
 * ItemViewModel-like context with IconUrl, Title, IsFavorite and RowBackgroundColor. Tapping the
 * favourite column sends the change through App.DataService for registered users only, then flips
 * IsFavorite so the glyph converter redraws the icon. Errors while building the layout or handling
 * the tap are reported to Insights as warnings and are not rethrown.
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
    public class GDPRAppVMCell : ViewCell
    {
        public GDPRAppVMCell()
        {
            try
            {

                // One auto-height row; the background box and the inner grid share cell (0,0), so
                // the box lies beneath the content and stretches to the content's height.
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

                // The hex string goes through StringToRowBackgroundColor; OneWay, because the cell
                // never writes the colour back.
                rowBackground.SetBinding(VisualElement.BackgroundColorProperty, new Binding("RowBackgroundColor", mode: BindingMode.OneWay, converter: new StringToRowBackgroundColor()));

                gridMain.Children.Add(rowBackground,
                                        0,
                                        0);

                // Columns are 80 for the icon, a 10 gap, star for the title, a 10 gap and 30 for
                // the favourite glyph. Fixed widths add up to 130 plus 40 of horizontal padding,
                // so a 360-wide row leaves 190 for the title.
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
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(10)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength(30)
                        }
                    },
                    MinimumHeightRequest = 110,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                // Downsampling to the view's size in dip units decodes the icon at about 80×80
                // rather than at the source image's full resolution.
                CachedImage appIcon = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true
                };
                appIcon.SetBinding(CachedImage.SourceProperty, "IconUrl");

                gridInner.Children.Add(appIcon, 0, 0);

                var appName = new ThreeLinesLabel
                {
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.FromHex("#737373")
                };
                appName.SetBinding(Label.TextProperty,
                                    "Title");

                gridInner.Children.Add(appName, 2, 0);

                // A single recognizer is shared by the transparent box and the glyph label, so a
                // tap anywhere in the 30-wide column fires the handler, not only a tap on the
                // glyph itself.
                var IsFavTap = new TapGestureRecognizer();
                IsFavTap.Tapped += IsFavoriteTapGestureRecognizer_Tapped;

                // The invisible box fills the whole favourite column to widen the tap target. It
                // is added before the label, so the label is drawn on top of it.
                BoxView boxIsFav = new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    Color = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    GestureRecognizers =
                    {
                        IsFavTap
                    }
                };

                gridInner.Children.Add(boxIsFav, 4, 0);

                Label isFavoriteLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 30,
                    Style = (Style)Application.Current.Resources["FontIcon"],
                    GestureRecognizers =
                    {
                        IsFavTap
                    }
                };

                // IsFavorite is turned into a font-icon glyph by the converter and drawn with the
                // FontIcon style; the OneWay binding lets the glyph follow the view model.
                isFavoriteLabel.SetBinding(Label.TextProperty,
                                    new Binding("IsFavorite",
                                                 mode: BindingMode.OneWay,
                                                 converter: new IsFavoriteToFontAwesomeConverter()));

                gridInner.Children.Add(isFavoriteLabel, 4, 0);

                gridMain.Children.Add(gridInner, 0, 0);

                // View is assigned last, so if any earlier step throws, the cell is left without a
                // view and the error is only reported.
                View = gridMain;

            }
            catch (Exception ex)
            {
       
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("Class", "GDPRAppVMCell");
                data.Add("Method", "GDPRAppVMCell");

                Insights.Report(ex, data, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// An async void event handler: nothing awaits it, so every exception has to be caught
        /// inside it.
        /// </summary>
        private async void IsFavoriteTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {

                // The sender is either the box or the label, and both inherit the cell's binding
                // context. If that context is not an ItemViewModel, `as` yields null.
                var itemViewModel = ((VisualElement)sender).BindingContext as ItemViewModel;
                
                // With no view model or no AppLink, the tap does nothing.
                if (itemViewModel?.AppLink != null)
                {

                    // Guest users get an alert and no server call is made.
                    if (!App.DataService.SignedInAsRegisteredUser)
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.ChangeFavoriteAppStatusGuestUserErrorMessage, null, AppResources.OkMessage);
                        return;
                    }

                    UserDialogs.Instance.ShowLoading(AppResources.SendingMessage, MaskType.Black);

                    // The result is a bool; false means the change failed, and IsFavorite is then
                    // left as it was.
                    var result = await App.DataService.SetFavoriteAppStatusForUser(itemViewModel.AppLink, false);

                    // The loading mask is hidden before the result is checked, so it closes on
                    // both success and failure; the catch below hides it too.
                    UserDialogs.Instance.HideLoading();

                    if (!result)
                    {
                        // After the mask is hidden, the handler waits 200 ms before showing the
                        // error image for 2000 ms.
                        await Task.Delay(200);
                        UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                        return;
                    }

                    //promena boje
                    itemViewModel.IsFavorite = !itemViewModel.IsFavorite;
                    
                }

            }
            catch (Exception ex)
            {
                // Hides the mask in case the exception came after ShowLoading; if no mask is
                // showing, this changes nothing visible.
                UserDialogs.Instance.HideLoading();
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("Class", "GDPRAppVMCell");
                data.Add("Method", "IsFavoriteTapGestureRecognizer_Tapped");

                Insights.Report(ex, data, Insights.Severity.Warning);
            }

        }

        /// <summary>
        /// The override only wraps the base call so that any exception from it is reported and not
        /// thrown.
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
                data.Add("Class", "GDPRAppVMCell");
                data.Add("Method", "OnBindingContextChanged");
                Insights.Report(ex, data, Insights.Severity.Warning);
            }
        }

    }
}
