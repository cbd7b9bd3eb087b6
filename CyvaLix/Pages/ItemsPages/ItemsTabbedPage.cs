/*
 * Builds a tabbed view of a menu's items: a list tab always, plus a calendar tab and a map tab
 * when some articles carry dates or locations. The page subscribes to ArticleSaved from
 * ArticleEditTabbedPage, which only marks the data stale. The next OnAppearing then fetches the
 * menu's items again and rebuilds all tabs. The first appearance also broadcasts the first item
 * flagged to open immediately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CyvaLix.DataObjects;
using CyvaLix.Pages.ArticleEditPages;
using CyvaLix.Resources;
using Xamarin.Forms;
using Menu = CyvaLix.DataObjects.Menu;

namespace CyvaLix.Pages.ItemsPages
{
    public class ItemsTabbedPage : TabbedPage
    {
        /// <summary>
        /// Set by ArticleSaved and cleared only after a successful refetch, so a failed refresh is
        /// retried on the next appearance.
        /// </summary>
        bool _refreshData;
        bool _firstRun;
        Menu _menu;
        List<Item> _items;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_refreshData)
                RefreshData();

            // Clearing _firstRun after the call means the auto-open happens on the first
            // appearance only, not when returning from the opened item.
            if (_firstRun)
            {
                OpenItemIfRequired();
                _firstRun = false;
            }
        }

        async Task OpenItemIfRequired()
        {
            // Only the first flagged item in the list passed to the constructor is sent; later
            // flagged items are ignored.
            var item = _items.FirstOrDefault(x => x.OpenMeImmediatelyIfPossible);
            if (item != null)
                MessagingCenter.Send(item, "ItemSelected");
        }

        async Task RefreshData()
        {
            UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage, MaskType.Black);

            // A null result is treated as a failed fetch. This relies on _menu being a Menu,
            // because its Id is read directly.
            List<Item> items = await App.DataService.FetchListOfItems(_menu.Id, ItemsListType.MenuItems);

            if (items != null)
            {
                UserDialogs.Instance.HideLoading();

                // All tabs are removed and rebuilt, so the calendar or map tab can appear or
                // vanish as the articles change.
                Children.Clear();
                AddChildren(_menu, items);

                _refreshData = false;
            }
            else
            {
                UserDialogs.Instance.HideLoading();

                await DisplayAlert(AppResources.EncounteredErrorMessage, AppResources.PleaseTryAgainMessage, AppResources.OkMessage);
            }
        }

        public ItemsTabbedPage(Item item, List<Item> items)
        {
            _firstRun = true;
            _menu = item as Menu;
            _items = items;

            Title = item.Title;
            // PageBackgroundColor is a hex string; a blank or missing value falls back to white.
            BackgroundColor = !string.IsNullOrWhiteSpace(item.PageBackgroundColor) ? Color.FromHex(item.PageBackgroundColor) : Color.White;

            MessagingCenter.Subscribe<ArticleEditTabbedPage>(this, "ArticleSaved", ArticleSaved);

            if (_menu != null && _menu.CanAddArticle)
            {
                // The add button exists only when the item is a Menu that allows new articles,
                // which is what lets AddNewArticle use _menu.Id without a null check.
                ToolbarItems.Add(new ToolbarItem(AppResources.ItemsListPageAddArticleToolbarItemName, "ic_add_white_28.png", AddNewArticle, ToolbarItemOrder.Primary, 0));
            }

            AddChildren(_menu, items);
        }

        async void AddNewArticle()
        {
            await Navigation.PushAsync(new ArticleEditTabbedPage(new ArticleFull { ParentMenuId = _menu.Id }));
        }

        void AddChildren(Item item, List<Item> items)
        {
            Children.Add(new ItemsListPage(item, items));

            var calendarItems = new List<ArticlePartial>();
            var locationItems = new List<ArticlePartial>();

            try
            {
                foreach (Item i in items.Where(x => x.ItemType.Equals(ItemType.ArticlePartial)))
                {
                    var a = i as ArticlePartial;

                    if (a != null)
                    {
                        // An article with both a calendar and a location goes into both lists.
                        if (a.HasCalendar)
                            calendarItems.Add(a);

                        if (a.HasLocation)
                            locationItems.Add(a);
                    }
                }
            }
            catch (Exception exception)
            {
                var data = new Dictionary<string, string>();
                data.Add("Class", "ItemsTabbedPage");
                data.Add("Method", "ItemsTabbedPage");
                data.Add("Part", "Adding items to calendar and map list");

                Xamarin.Insights.Report(exception, data);
            }

            try
            {
                if (calendarItems.Any())
                {
                    Children.Add(new ItemsCalendarPage(item, calendarItems));
                }
            }
            catch (Exception exception)
            {
                var data = new Dictionary<string, string>();
                data.Add("Class", "ItemsTabbedPage");
                data.Add("Method", "ItemsTabbedPage");
                data.Add("Part", "Adding ItemsCalendarPage");

                Xamarin.Insights.Report(exception, data);
            }

            try
            {
                // The map tab is skipped for an empty list, which also keeps ItemsMapPage from
                // averaging zero coordinates.
                if (locationItems.Any())
                {
                    Children.Add(new ItemsMapPage(item, locationItems));
                }
            }
            catch (Exception exception)
            {
                var data = new Dictionary<string, string>();
                data.Add("Class", "ItemsTabbedPage");
                data.Add("Method", "ItemsTabbedPage");
                data.Add("Part", "Adding ItemsMapPage");

                Xamarin.Insights.Report(exception, data);
            }
        }

        void ArticleSaved(ArticleEditTabbedPage obj)
        {
            _refreshData = true;
        }
    }
}
