/*
 * Provides a reusable list page for a collection of cards, with an optional search bar that
 * filters received cards through the data service. The owning page supplies the collection and the
 * cell template, and can hook the public list view's events, such as pull-to-refresh. Tapped items
 * are broadcast as "ItemSelected" messages and the selection is cleared right away.
 */
using CyvaLix.DataObjects;
using Xamarin.Forms;
using CyvaLix.Helpers;
using System.Collections.ObjectModel;

namespace CyvaLix.Pages.M1CardPages
{
    public class M1CardsListPage : ContentPage
    {
        /// <summary>
        /// Public so the containing page can attach its own Refreshing handler.
        /// </summary>
        public ListView ListView;
        SearchBar _searchBar;

        public M1CardsListPage(Item item, ObservableCollection<Item> cards, bool displaySearchBar, DataTemplate dataTemplate)
        {
            var stackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            if (displaySearchBar)
            {
                _searchBar = new SearchBar
                {
                    Placeholder = CyvaLix.Resources.AppResources.M1CardsListPageSearchBarPlaceholderText
                };

                // Android gets a fixed height for the search bar; other platforms use the default
                // size.
                if (Device.OS.Equals(TargetPlatform.Android))
                    _searchBar.HeightRequest = 50;

                _searchBar.TextChanged += _searchBar_TextChanged;
                _searchBar.SearchButtonPressed += _searchBar_SearchButtonPressed;

                stackLayout.Children.Add(_searchBar);
            }


            // ItemsSource is the collection passed in, so changes the data service makes to it
            // show up in the list.
            ListView = new ListView
            {
                BindingContext = App.DataService,
                ItemsSource = cards,
                ItemTemplate = dataTemplate,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                IsPullToRefreshEnabled = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            ListView.ItemSelected += ListView_ItemSelected;

            stackLayout.Children.Add(ListView);

            this.Content = stackLayout;
        }

        /// <summary>
        /// Reruns the filter with the bar's current text when search is submitted.
        /// </summary>
        async void _searchBar_SearchButtonPressed(object sender, System.EventArgs e)
        {
            await App.DataService.FilterReceivedM1Cards(_searchBar.Text);
        }

        /// <summary>
        /// The filter runs on every keystroke; each call refills the list before it returns.
        /// </summary>
        async void _searchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            await App.DataService.FilterReceivedM1Cards(e.NewTextValue);
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Selections that are not an Item are ignored and stay selected.
            if (e.SelectedItem is Item)
            {
                var item = e.SelectedItem as Item;
                // The Item itself is the message sender, which is how subscribers receive the
                // tapped card.
                MessagingCenter.Send(item, "ItemSelected");
                ((ListView)sender).SelectedItem = null;
            }
        }
    }
}
