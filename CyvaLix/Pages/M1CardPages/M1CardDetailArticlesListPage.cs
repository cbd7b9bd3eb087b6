/*
 * Lists the items of one M1Card, fetched from App.DataService with ItemsListType.M1CardItems. The
 * first OnAppearing creates the collection and starts a fetch under a loading overlay.
 * Pull-to-refresh repeats the fetch without the overlay and then ends the spinner. FetchItems
 * replaces the collection's contents and hands it to the list. A tapped item is published through
 * MessagingCenter as "ItemSelected", and each handler reports its exceptions to Insights as
 * warnings instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Xamarin;
using Xamarin.Forms;

using CyvaLix.Resources;
using CyvaLix.Helpers;
using CyvaLix.DataObjects;
using Acr.UserDialogs;

namespace CyvaLix.Pages.M1CardPages
{
    public class M1CardDetailArticlesListPage : ContentPage
    {
        /// <summary>
        /// Stays null until the first OnAppearing. Assigning it there raises no property change, so
        /// the list only sees the collection once FetchItems sets ItemsSource directly.
        /// </summary>
        public ObservableCollection<Item> Items { get; private set; }
        private readonly M1Card _m1Card;
        private readonly ListView _listView;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The null check limits the overlay fetch to the first appearance, and returning to
            // the page keeps the loaded rows. The call is not awaited; FetchItems catches its own
            // exceptions.
            if (Items == null)
            {
                Items = new ObservableCollection<Item>();

                FetchItems(true);
            }
        }

        public M1CardDetailArticlesListPage(M1Card m1Card)
        {
            try
            {
                Title = AppResources.M1CardDetailArticlesListPageTitle;
                _m1Card = m1Card;
                // Device.OnPlatform takes its arguments in iOS, Android, Windows Phone order, so
                // only iOS is given the list icon file.
                Icon = Device.OnPlatform("ic_view_list.png", "", "");

                _listView = new ListView
                {
                    BindingContext = this,
                    ItemsSource = Items,
                    ItemTemplate = new ItemTemplateSelector(),
                    HasUnevenRows = true,
                    SeparatorVisibility = SeparatorVisibility.None,
                    IsPullToRefreshEnabled = true
                };

                // Items is still null at this point, so the rows arrive later through this binding
                // and the explicit assignment in FetchItems.
                _listView.SetBinding(ListView.ItemsSourceProperty, "Items");
                _listView.ItemSelected += ListView_ItemSelected;
                _listView.Refreshing += ListView_Refreshing;

                Content = _listView;
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string>();
                attributes.Add("Class", "M1CardDetailArticlesListPage");
                attributes.Add("Method", "M1CardDetailArticlesListPage");
                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }

        async void ListView_Refreshing(object sender, EventArgs e)
        {
            try
            {
                await FetchItems();
                // FetchItems handles its own errors, so EndRefresh is reached even when the fetch
                // fails and the spinner does not stay on.
                _listView.EndRefresh();
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string>();
                attributes.Add("Class", "M1CardDetailArticlesListPage");
                attributes.Add("Method", "ListView_Refreshing");
                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var item = e.SelectedItem as Item;
                // Clearing SelectedItem below fires ItemSelected again with a null item, and this
                // check makes that second call do nothing.
                if (item != null)
                {
                    MessagingCenter.Send<Item>(item, "ItemSelected");
                    ((ListView)sender).SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string>();
                attributes.Add("Class", "M1CardDetailArticlesListPage");
                attributes.Add("Method", "ListView_ItemSelected");
                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }

        private async Task FetchItems(bool displayLoading = false)
        {
            try
            {
                if (displayLoading)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage, MaskType.Black);
                }

                // Only a null result counts as failure; a non-null empty list simply clears the
                // page.
                var data = await App.DataService.FetchListOfItems(_m1Card.Id, ItemsListType.M1CardItems);

                if (displayLoading)
                {
                    UserDialogs.Instance.HideLoading();
                }

                if (data != null)
                {
                    // Clearing and then adding replaces the old rows instead of merging, so each
                    // refresh shows exactly the fetched set.
                    Items.Clear();
                    foreach (var item in data)
                    {
                        Items.Add(item);
                    }

                    _listView.ItemsSource = Items;
                }
                else
                {
                    // The error image shows for 2000 milliseconds while the previous rows stay in
                    // place.
                    UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ErrorFetchingDataMessage, 2000);
                }
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string>();
                attributes.Add("Class", "M1CardDetailArticlesListPage");
                attributes.Add("Method", "FetchItems");
                Insights.Report(ex, attributes, Insights.Severity.Warning);

                // The overlay is also hidden here, so a failed first load does not leave the
                // screen blocked.
                if (displayLoading)
                {
                    UserDialogs.Instance.HideLoading();
                }
            }
        }
    }
}
