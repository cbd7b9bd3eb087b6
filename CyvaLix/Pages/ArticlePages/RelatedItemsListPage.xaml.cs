/*
 * Shows an article's related items as a tab, reusing ItemsListView and taking the tab title from
 * the article.
 */
using System.Collections.Generic;
using CyvaLix.DataObjects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyvaLix.Pages.ArticlePages
{
	public class RelatedItemsListPage : ContentPage
	{
		public RelatedItemsListPage(ArticleFull item, List<Item> items)
		{
			Title = item.RelatedItemsPageTitle;
			// Only iOS receives a tab icon; Android and Windows get an empty string.
			Icon = Device.OnPlatform<string>("ic_view_list.png", "", "");
			
			var itemsListView = new ItemsListView(item, items);
			itemsListView.ListView.IsPullToRefreshEnabled = false;

			Content = itemsListView;
		}
	}
}
