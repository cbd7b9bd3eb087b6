/*
 * Wraps a ListView as this view's content and fills it from the given items using
 * ItemTemplateSelector. A tapped row that holds an Item is sent as a MessagingCenter
 * "ItemSelected" message, and the selection is then cleared.
 */
using System.Collections.Generic;
using CyvaLix.DataObjects;
using Xamarin.Forms;
using CyvaLix.Helpers;

namespace CyvaLix
{
    public class ItemsListView : ContentView
    {
        public ListView ListView { get; set; }

        public ItemsListView() : this(null, null) { }

        public ItemsListView(Item item, List<Item> items)
        {
            ListView = new ListView
            {
                BindingContext = this,
                ItemsSource = items,
                ItemTemplate = new ItemTemplateSelector(),
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                SeparatorVisibility = SeparatorVisibility.None
            };

            ListView.ItemSelected += ListView_ItemSelected;

            Content = ListView;
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as Item;
            // Clearing SelectedItem raises ItemSelected again with null, and this check makes that
            // second event do nothing.
            if (item != null)
            {
                MessagingCenter.Send(item, "ItemSelected");
                ((ListView)sender).SelectedItem = null; // de-select the row
            }
        }
    }
}
