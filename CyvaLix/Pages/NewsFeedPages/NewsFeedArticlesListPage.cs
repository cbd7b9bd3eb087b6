/*
 * Shows App.DataService.NewsFeedArticles as ArticleOrdinaryCell rows and relies on the data
 * service to fill that shared collection. A tapped article goes out through MessagingCenter as
 * "ItemSelected", and then the selection is cleared; the event raised again carries null and fails
 * the type check.
 */
using Xamarin.Forms;

using CyvaLix.Resources;
using CyvaLix.Cells;
using CyvaLix.DataObjects;

namespace CyvaLix.Pages.NewsFeedPages
{
    public class NewsFeedArticlesListPage : ContentPage
    {
        public NewsFeedArticlesListPage()
        {
            Title = AppResources.NewsFeedArticlesListPageTitle;
            // As on the other list pages, only the iOS slot of OnPlatform names an icon file.
            Icon = Device.OnPlatform("ic_view_list.png", "", "");

            var dataListView = new ListView
            {
                BindingContext = App.DataService,
                ItemsSource = App.DataService.NewsFeedArticles,
                ItemTemplate = new DataTemplate(typeof(ArticleOrdinaryCell)),
                HasUnevenRows = true, 
                SeparatorVisibility = SeparatorVisibility.Default
            };

            dataListView.ItemSelected += ListView_ItemSelected;

            Content = dataListView;
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as Item;
            if (item != null)
            {
                MessagingCenter.Send<Item>(item, "ItemSelected");
                ((ListView)sender).SelectedItem = null;
            }
        }
    }
}
