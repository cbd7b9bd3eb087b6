/*
 * Shows the apps held in App.DataService.NewsFeedApps, one ItemCell per entry; the page loads
 * nothing itself and reflects whatever that shared collection contains. Selecting an entry
 * publishes it through MessagingCenter as "ItemSelected" and clears the selection, so the same
 * entry can be tapped again.
 */
using Xamarin.Forms;

using CyvaLix.Resources;
using CyvaLix.Cells;
using CyvaLix.DataObjects;

namespace CyvaLix.Pages.NewsFeedPages
{
	public class NewsFeedAppsListPage : ContentPage
	{
		public NewsFeedAppsListPage ()
		{
            Title = AppResources.NewsFeedAppsListPageTitle;
            Icon = Device.OnPlatform("ic_view_module.png", "", "");

            var dataListView = new ListView
            {
                BindingContext = App.DataService,
                ItemsSource = App.DataService.NewsFeedApps,
                ItemTemplate = new DataTemplate(typeof(ItemCell)),
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default
            };

            dataListView.ItemSelected += ListView_ItemSelected;

            Content = dataListView;
        }

        void ListView_ItemSelected (object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as Item;
            // The null check skips the repeat event that is raised when the selection is cleared.
            if (item != null)
            {
                MessagingCenter.Send<Item>(item, "ItemSelected");
                ((ListView)sender).SelectedItem = null;
            }
        }
	}
}
