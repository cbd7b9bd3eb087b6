/*
 * Shows a list of items as fixed-height article rows and broadcasts each tapped item through
 * MessagingCenter under "ItemSelected", leaving subscribers to react.
 */
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CyvaLix.Pages.SearchPages
{
    public class NewsFeedListPage : ContentPage
    {
        public NewsFeedListPage(List<Item> items)
        {
            Title = AppResources.NewsFeedListTitle;
            // Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so only
            // iOS gets a tab icon.
            Icon = Device.OnPlatform("ic_feed_24.png", string.Empty, string.Empty);

            // A null or empty list leaves Content unset, so the page stays blank.
            if (items != null && items.Any())
            {
                var listView = new ListView(ListViewCachingStrategy.RecycleElement)
                {
                    ItemsSource = items,
                    ItemTemplate = new DataTemplate(typeof(Cells.ArticleOrdinaryCell)),
                    HasUnevenRows = false,
                    RowHeight = 80,
                    SeparatorVisibility = SeparatorVisibility.Default,
                };

                listView.ItemSelected += ListView_ItemSelected;

                Content = listView;
            }
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as Item;
            // Clearing SelectedItem below raises ItemSelected again with null, which this check
            // skips; clearing it also lets the same row be tapped again.
            if (item != null)
            {
                MessagingCenter.Send(item, "ItemSelected");
                ((ListView)sender).SelectedItem = null;
            }
        }
    }
}
