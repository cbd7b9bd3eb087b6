using System;
using System.Collections.Generic;
using Xamarin;
using Xamarin.Forms;
using CyvaLix.DataObjects;
using CyvaLix.Models;

namespace CyvaLix.Pages.Auctions
{
	/// <summary>
	/// Lists the auctions the data service fetched last (GetAuctions); each row shows the title and
	/// the time remaining, and a tap opens the auction's tabs.
	/// </summary>
	public class AuctionsListPage : ContentPage
	{
		public AuctionsListPage (Item item)
		{
			Title = item.Title;

			var itemDataTemplate = new DataTemplate(typeof(TextCell));
			itemDataTemplate.SetBinding(TextCell.TextProperty, "Title");
			itemDataTemplate.SetBinding(TextCell.DetailProperty, "RemainingTimeShort");

			var listView = new ListView (ListViewCachingStrategy.RecycleElement){
				ItemsSource = App.DataService.Auctions,
				ItemTemplate = itemDataTemplate,
			};

			listView.ItemSelected += ListView_ItemSelected;

			Content = listView;
		}

		async void ListView_ItemSelected (object sender, SelectedItemChangedEventArgs e)
		{
			var auction = e.SelectedItem as AuctionDto;
			if (auction == null)
				return;

			// Clearing the selection raises this event again with null, which is ignored above.
			((ListView)sender).SelectedItem = null;

			try
			{
				// The bids and donations tabs list the collections, so they are filled from the
				// fetched lists first.
				auction.CopyDataToCollections();
				await Navigation.PushAsync(new AuctionTabbedPage(auction), false);
			}
			catch (Exception ex)
			{
				Insights.Report(ex, new Dictionary<string, string> { { "Class", "AuctionsListPage" }, { "Method", "ListView_ItemSelected" } }, Insights.Severity.Warning);
			}
		}
	}
}
