/*
 * Lists per-app usage statistics and turns a tapped row into an app item message. The constructor
 * builds a two-row grid: a grey banner with a centred caption on top and the statistics list
 * below. OnAppearing attaches the selection handler and binds
 * App.DataService.GDPRUserStatisticData. OnDisappearing detaches the handler and unbinds the list,
 * so the handler is attached once for each time the page is visible. The handler sends an Item of
 * type GDPRUserApp through MessagingCenter and then clears the selection.
 */
using System;
using CyvaLix.Cells;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using CyvaLix.Views;
using Xamarin;
using Xamarin.Forms;
using System.Collections.Generic;

namespace CyvaLix.Pages.GDPRPages
{
    public class GDPRAppsUserStatisticPage : ContentPage
    {
        ListView _listView;
        GDPRUser _item;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Paired with the removal in OnDisappearing. Without that removal, each return to
                // the page would add another subscription, and a single tap would send several
                // messages.
                _listView.ItemSelected += ListView_ItemSelected;
                _listView.ItemsSource = App.DataService.GDPRUserStatisticData;
            }
            catch (System.Exception ex)
            {
                Insights.Report(ex, new Dictionary<string, string> { { "Class", "GDPRAppsUserStatisticPage" }, { "Method", "OnAppearing" } }, Insights.Severity.Warning);
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            try
            {
                _listView.ItemSelected -= ListView_ItemSelected;
                // Unbinding here means the list shows the collection the data service holds at the
                // next appearance.
                _listView.ItemsSource = null;
            }
            catch (Exception ex)
            {
                Insights.Report(ex, new Dictionary<string, string> { { "Class", "GDPRAppsUserStatisticPage" }, { "Method", "OnDisappearing" } }, Insights.Severity.Warning);
            }
        }

        public GDPRAppsUserStatisticPage()
        {
            try
            {
                Title = AppResources.GDPRAppsStatisticTitle;
                Icon = Device.OnPlatform("ic_people.png", "", "");
                BackgroundColor = Color.White;

                _listView = new ListView
                {
                    BindingContext = App.DataService,
                    ItemTemplate = new DataTemplate(typeof(GDPRStatisticCell)),
                    HasUnevenRows = true,
                    SeparatorVisibility = SeparatorVisibility.Default
                };

                // The 0.15 and 0.85 star rows give the caption band 15% of the height and the list
                // 85%, across one full-width column.
                var grid = new Grid
                {
                    RowDefinitions = {
                         new RowDefinition { Height = new GridLength (0.15, GridUnitType.Star) },
                         new RowDefinition { Height = new GridLength (0.85, GridUnitType.Star) }
                     },
                    ColumnDefinitions = {
                        new ColumnDefinition  { Width = new GridLength(1, GridUnitType.Star)}
                     },

                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0, 0, 0, 0),
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };

                // Centred grey text over the banner, cut at the tail when it does not fit.
                var _titleLabel = new ThreeLinesLabel
                {
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.FromHex("#737373"),
                    Text = AppResources.GDPRStatisticAboutUsingMyData
                };

                // The 6000 size requests are larger than any screen, so the box is limited to its
                // cell and paints the whole first row grey behind the caption.
                var _titleLabelBox = new BoxView
                {
                    Color = Color.LightGray,
                    WidthRequest = 6000,
                    HeightRequest = 6000,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                // Order matters here. Children added later draw on top, so the label has to come
                // after the box to stay visible.
                grid.Children.Add(_titleLabelBox, 0, 0);
                grid.Children.Add(_titleLabel, 0, 0);
                grid.Children.Add(_listView, 0, 1);

                Content = grid;
            }
            catch (System.Exception ex)
            {
                Insights.Report(ex, new Dictionary<string, string> { { "Class", "GDPRAppsUserStatisticPage" }, { "Method", "GDPRAppsUserStatisticPage" } }, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// A selected item that is not a GDPRUser is ignored, and the row stays selected.
        /// </summary>
        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var _item = e.SelectedItem as GDPRUser;
                if (_item != null)
                {
                    // The new Item is sent as both message and sender under the name
                    // "ItemSelected", with Id taken from ID_APPS and Title from APP_NAME. Clearing
                    // the selection afterwards raises ItemSelected again with a null item, which
                    // the null check skips. It also lets the same row be tapped again.
                    MessagingCenter.Send(new Item
                    {
                        ItemType = ItemType.GDPRUserApp,
                        Id = (int)_item.ID_APPS,
                        Title = _item.APP_NAME
                    }, "ItemSelected");

                    ((ListView)sender).SelectedItem = null;
                }
            }
            catch (System.Exception ex)
            {
                ((ListView)sender).SelectedItem = null;
                // The selection is cleared before reporting, so a failed tap does not leave the
                // row highlighted.
                Insights.Report(ex, new Dictionary<string, string> { { "Class", "GDPRAppsUserStatisticPage" }, { "Method", "ListView_ItemSelected" } }, Insights.Severity.Warning);
            }
        }
    }
}
