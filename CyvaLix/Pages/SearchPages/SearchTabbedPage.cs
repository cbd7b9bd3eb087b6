/*
 * Splits one search result list into three tabs: a map of the items that have a location, a news
 * feed list and an app link list. An item with a location can appear both on the map and in one
 * list. Items of other types without a location appear in none.
 */
using System.Collections.Generic;
using System.Linq;
using CyvaLix.DataObjects;
using CyvaLix.Pages.SearchPages;
using CyvaLix.Resources;
using Xamarin.Forms;
using Xamarin;

namespace CyvaLix.Pages.SearchPages
{
	public class SearchTabbedPage : TabbedPage
	{
		public SearchTabbedPage (List<Item> items)
		{
			try
			{
				Title = AppResources.SearchTabbedPageTitle;

				var itemsWithLocation = items.Where (x => x.HasLocation).ToList ();
				Children.Add (new MapPage (itemsWithLocation));

				var newsfeed = items.Where (x => x.ItemType.Equals (ItemType.NewsFeed)).ToList ();
				Children.Add (new NewsFeedListPage (newsfeed));

				var apps = items.Where (x => x.ItemType.Equals (ItemType.AppLink)).ToList ();
				Children.Add (new AppsListPage (apps));
			}
			catch (System.Exception ex)
			{
				Insights.Report (ex, new Dictionary<string, string> {
					{ "Class"							, "SearchTabbedPage"},
					{ "Method"							, "SearchTabbedPage"}
				}, Insights.Severity.Warning);
			}

		}
	}
}
