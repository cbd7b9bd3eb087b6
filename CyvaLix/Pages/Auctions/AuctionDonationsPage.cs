/*
 * Lists an auction's donations under a centred label bound to DonationsSum; rows come from
 * DonationsCollection and use the same Amount/Detail cell layout as the bids page.
 */
using Xamarin.Forms;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using CyvaLix.Models;
using CyvaLix.Converters;

namespace CyvaLix.Pages.Auctions
{
	public class AuctionDonationsPage: ContentPage
	{
		public AuctionDonationsPage (AuctionDto auction)
		{
			Title = AppResources.AuctionDonationsPageTitle;
			Icon = "ic_view_list.png";
			BindingContext = auction;

			var sumLabel = new Label
			{
				FontSize = 16,
				Margin = new Thickness (10),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
			};
			// The label inherits the page's BindingContext, so it and the list read from the same
			// auction object.
			sumLabel.SetBinding (Label.TextProperty, "DonationsSum");

			var itemDataTemplate = new DataTemplate(typeof(TextCell));
			itemDataTemplate.SetBinding(TextCell.TextProperty, new Binding("Amount", BindingMode.OneWay, new BidAmountToStringConverter()));
			itemDataTemplate.SetBinding(TextCell.DetailProperty, "Detail");

			// RecycleElement reuses cell instances while scrolling, so each cell's content must
			// come only from its bindings.
			var listView = new ListView (ListViewCachingStrategy.RecycleElement){
				BindingContext = auction,
				ItemTemplate = itemDataTemplate,
			};

			listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "DonationsCollection");

			var layout = new StackLayout();

			layout.Children.Add (sumLabel);
			layout.Children.Add (listView);

			Content = layout;
		}
	}
}
