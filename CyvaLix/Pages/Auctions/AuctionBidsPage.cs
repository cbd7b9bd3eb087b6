/*
 * Shows an auction's bids as a list of text cells, each pairing a converted Amount with its Detail
 * text; the rows come from the auction's BidsCollection through a binding.
 */
using Xamarin.Forms;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using CyvaLix.Models;
using CyvaLix.Converters;

namespace CyvaLix.Pages.Auctions
{
	public class AuctionBidsPage: ContentPage
	{
		public AuctionBidsPage (AuctionDto auction)
		{
			Title = AppResources.AuctionBidsPageTitle;
			Icon = "ic_view_list.png";

			BindingContext = auction;

			var itemDataTemplate = new DataTemplate(typeof(TextCell));
			// One-way binding: Amount passes through BidAmountToStringConverter before display,
			// and cell text never writes back to the bid.
			itemDataTemplate.SetBinding(TextCell.TextProperty, new Binding("Amount", BindingMode.OneWay, new BidAmountToStringConverter()));
			itemDataTemplate.SetBinding(TextCell.DetailProperty, "Detail");

			var listView = new ListView (ListViewCachingStrategy.RecycleElement){
				BindingContext = auction,
				ItemTemplate = itemDataTemplate,
			};

			listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "BidsCollection");

			var layout = new StackLayout();

			layout.Children.Add (listView);

			Content = layout;
		}
	}
}
