/*
 * Lists App.DataService.ePeroFilesForSgn above a row with a statistics icon, and adds a banner row
 * when the first entry's ADDS_SHOW is 1. The constructor builds the grid once. OnAppearing and
 * OnDisappearing attach and detach the list's items and selection handler each time the page is
 * shown or hidden. Choosing a row or tapping the icon does not navigate here; it sends an Item
 * through MessagingCenter as "ItemSelected". Tapping the banner opens the first entry's ADDS_RUN
 * through Device.OpenUri.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using CyvaLix.DataObjects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CyvaLix.Resources;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace CyvaLix.Pages.ePeroPages
{
    public class ePeroAllDocumentsForSign : ContentPage
    {
        /// <summary>
        /// Created in the constructor; if the constructor fails before that, it stays null and the
        /// lifecycle methods throw into their own catch blocks.
        /// </summary>
        ListView _listView;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // Paired with the removal in OnDisappearing, so each appearance leaves exactly one
                // handler attached.
                _listView.ItemSelected += ListView_ItemSelected;

                _listView.ItemsSource = App.DataService.ePeroFilesForSgn;

            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    {"Class", "ePeroAllDocumentsForSign"},
                    {"Method", "OnAppearing"}
                };
                Xamarin.Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            try
            {
                _listView.ItemSelected -= ListView_ItemSelected;
                _listView.ItemsSource = null;
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    {"Class", "ePeroAllDocumentsForSign"},
                    {"Method", "OnDisappearing"}
                };
                Xamarin.Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Holds only the banner URL copied from the document passed in.
        /// </summary>
        ePero _item = new ePero();

        /// <summary>
        /// Throws before the try if document is null. An empty ePeroFilesForSgn gives an empty
        /// list and no banner.
        /// </summary>
        public ePeroAllDocumentsForSign(ePero document)
        {
            _item.ADDS_URL = document.ImageUrl;

            try
            {



                Title = AppResources.ePeroChooseFileTitle;
                // Arguments are in iOS, Android, Windows Phone order, so only iOS gets the icon.
                Icon = Device.OnPlatform("ic_people.png", "", "");
                BackgroundColor = Color.White;

                _listView = new ListView { BindingContext = App.DataService };

                _listView.ItemTemplate = new DataTemplate(typeof(Cells.ePeroDocumentCell));
                _listView.HasUnevenRows = true;
                _listView.SeparatorVisibility = SeparatorVisibility.Default;

                var grid = new Grid();
                // Star heights are relative. With only these two rows the list gets 0.77/0.85,
                // about 91%, and the icon row about 9%. With the banner row the split is 77%, 8%
                // and 15%.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.77, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.08, GridUnitType.Star) });

                // The Count check keeps an empty collection from throwing on [0]. This test must
                // stay identical to the one below so the third row and the banner appear together;
                // both are decided once, from the first entry only.
                if (App.DataService.ePeroFilesForSgn.Count > 0 && App.DataService.ePeroFilesForSgn[0].ADDS_SHOW == 1)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.15, GridUnitType.Star) });
                }

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Star) });
                grid.Margin = new Thickness(0, 0, 0, 0);
                grid.Padding = new Thickness(0, 0, 0, 0);
                grid.RowSpacing = 0;
                grid.ColumnSpacing = 0;


                // Decodes at view size in device-independent units and retries a failed load up to
                // 10 times, 250 ms apart (2.5 s of waiting at most).
                var adds = new CachedImage
                {
                    HeightRequest = 200,
                    WidthRequest = 480,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,

                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Source = _item.ADDS_URL
                };


                var isStatisticAdminImage = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,

                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,

                    Margin = new Thickness(0, 2, 0, 2),

                    Source = "https://cdn.example/ControlPanel/images/icon_chart.png"
                };



                // Large size requests let these boxes serve as a coloured background for their
                // cell: grey under the icon, light blue under the banner.
                var lineForCell = new BoxView
                {
                    Color = Color.LightGray,
                    WidthRequest = 6000,
                    HeightRequest = 6000,
                    HorizontalOptions = LayoutOptions.Center,

                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                var lineForimage = new BoxView
                {
                    Color = Color.FromRgb(205, 238, 241),
                    WidthRequest = 6000,
                    HeightRequest = 6000,
                    HorizontalOptions = LayoutOptions.Center,

                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };


                grid.Children.Add(_listView, 0, 0);



                var IsStatisticTapGestureRecognizer = new TapGestureRecognizer();
                IsStatisticTapGestureRecognizer.Tapped += IsStatisticTapGestureRecognizer_Tapped;


                // A transparent box covering the row takes the taps, so the action fires anywhere
                // in the row, not only on the 80×80 icon.
                var isStatisticBoxView = new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    Color = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                isStatisticBoxView.GestureRecognizers.Add(IsStatisticTapGestureRecognizer);

                // Children in one cell stack in the order they are added: the background first,
                // then the icon, then the tap box on top so it receives touches.
                grid.Children.Add(lineForCell, 0, 1);
                grid.Children.Add(isStatisticAdminImage, 0, 1);
                grid.Children.Add(isStatisticBoxView, 0, 1);

                if (App.DataService.ePeroFilesForSgn.Count > 0 && App.DataService.ePeroFilesForSgn[0].ADDS_SHOW == 1)
                {

                    var IsAddTapGestureRecognizer = new TapGestureRecognizer();
                    IsAddTapGestureRecognizer.Tapped += IsAddTapGestureRecognizer_Tapped;

                    

                    var isAddBoxView = new BoxView
                    {
                        BackgroundColor = Color.Transparent,
                        Color = Color.Transparent,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    isAddBoxView.GestureRecognizers.Add(IsAddTapGestureRecognizer);
                    

                    grid.Children.Add(lineForimage, 0, 2);
                    grid.Children.Add(adds, 0, 2);
                    grid.Children.Add(isAddBoxView, 0, 2);
                }

                Content = grid;
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    {"Class", "ePeroAllDocumentsForSign"},
                    {"Method", "ePeroAllDocumentsForSign"}
                };
                Xamarin.Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        void IsAddTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The collection is read again at tap time; if it is empty or ADDS_RUN is null or
                // malformed, this throws and is only reported.
                Device.OpenUri(new Uri(App.DataService.ePeroFilesForSgn[0].ADDS_RUN));
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    {"Class", "ePeroAllDocumentsForSign"},
                    {"Method", "IsAddTapGestureRecognizer_Tapped"}
                };
                Xamarin.Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        void IsStatisticTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The Item carries only its ItemType; what opens is decided by whatever subscribes
                // to "ItemSelected".
                MessagingCenter.Send(new Item { ItemType = ItemType.GDPRStatisticSelected }, "ItemSelected");
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string>
                {
                    {"Class", "ePeroAllDocumentsForSign"},
                    {"Method", "IsStatisticTapGestureRecognizer_Tapped"}
                };
                Xamarin.Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {

                // Selections that are not GDPRUser instances are ignored and stay selected.
                GDPRUser item = e.SelectedItem as GDPRUser;
                if (item != null)
                {
                    // The selection is then cleared so the same row can be chosen again; clearing
                    // raises ItemSelected with a null item, which the null check ignores.
                    MessagingCenter.Send(new Item { ItemType = ItemType.FINAPotpis, gdprUserItem = item }, "ItemSelected");

                    ((ListView)sender).SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                ((ListView)sender).SelectedItem = null;
                var attributes = new Dictionary<string, string>
                {
                    {"Class", "ePeroAllDocumentsForSign"},
                    {"Method", "ListView_ItemSelected"}
                };
                Xamarin.Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }
    }




}
