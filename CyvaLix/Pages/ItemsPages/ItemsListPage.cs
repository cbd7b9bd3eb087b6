/*
 * Builds a page for a menu item and its child items, showing them as a list or a grid depending on
 * the menu's display type. The page colour and background image also come from the menu. Only the
 * list layout supports pull-to-refresh: the handler reloads the menu's items from the data service
 * and replaces the list's source.
 */
using CyvaLix.DataObjects;
using CyvaLix.Enums;
using CyvaLix.Resources;
using CyvaLix.Views;
using System;
using System.Collections.Generic;
using Xamarin;
using Xamarin.Forms;
using Menu = CyvaLix.DataObjects.Menu;

namespace CyvaLix.Pages.ItemsPages
{
    public class ItemsListPage : ContentPage
    {
        Menu _menu;

        ItemsListView _itemsListView;

        ItemsGridView _itemsGridView;

        public ItemsListPage(Item item, List<Item> items)
            : base()
        {
            this.Title = item.Title;
            this.Icon = Device.OnPlatform(iOS: "ic_view_list.png", Android: "", WinPhone: "");

            // _menu is null when the item is not a Menu; the page then has no background and no
            // content, and the refresh handler that reads _menu.Id is never attached.
            _menu = item as Menu;

            // Empty or whitespace values leave the default background in place, so Color.FromHex
            // never sees an empty string.
            if (!string.IsNullOrWhiteSpace(_menu?.PageBackgroundColor))
                this.BackgroundColor = Color.FromHex(_menu.PageBackgroundColor);
            if(!string.IsNullOrWhiteSpace(_menu?.PageBackgroundImageUrl))
                this.BackgroundImage = _menu.PageBackgroundImageUrl;

            // Only the list branch attaches the refresh handler, so the grid layout has no
            // pull-to-refresh.
            if (_menu?.MenuDisplayType == MenuDisplayType.List)
            {
                _itemsListView = new ItemsListView(item, items);
                _itemsListView.ListView.Refreshing += ListView_Refreshing;
                this.Content = _itemsListView;
            }
            else if (_menu?.MenuDisplayType == MenuDisplayType.Grid)
            {
                // The grid view is created empty, then gets its menu through the property and its
                // items through SetDashboardItems.
                _itemsGridView = new ItemsGridView(null, null);
                this.Content = _itemsGridView;
                _itemsGridView.Menu = item as Menu;
                _itemsGridView.SetDashboardItems(items);
            }
        }

        /// <summary>
        /// This is an async void event handler, so every exception is caught here and reported
        /// instead of leaving the handler.
        /// </summary>
        async void ListView_Refreshing(object sender, EventArgs e)
        {
            try
            {
                var listView = sender as ListView;
                if (listView == null) return;
                // The reload depends on _menu.Id, which is set because this handler is only
                // attached when _menu is a list-type Menu. A null result keeps the items already
                // shown.
                List<Item> items = await App.DataService.FetchListOfItems(_menu.Id, ItemsListType.MenuItems);
                if (items != null)
                {
                    listView.ItemsSource = items;
                }
                // The refresh indicator ends whether or not a list came back.
                listView.EndRefresh();
            }
            catch (Exception exception)
            {
                // The report is tagged with the class and method names, and the refresh still ends
                // so the spinner does not stay on after a failure.
                Insights.Report(exception, new Dictionary<string, string> { { "Class", "ItemsListPage" }, { "Method", "ListView_Refreshing" } });
                (sender as ListView)?.EndRefresh();
            }
        }
    }
}
