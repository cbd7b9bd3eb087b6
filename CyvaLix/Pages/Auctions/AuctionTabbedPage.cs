/*
 * Builds one auction's tabs in order: the auction page, an info tab when any detail field has
 * text, then bids and donations.
 */
using CyvaLix.DataObjects;
using CyvaLix.Models;
using CyvaLix.Pages.ArticlePages;
using CyvaLix.Resources;
using CyvaLix.Pages.ItemsPages;
using CyvaLix.Services;
using CyvaLix.Views;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace CyvaLix.Pages.Auctions
{
    public class AuctionTabbedPage : TabbedPage
    {
        public AuctionTabbedPage(AuctionDto auction)
        {
            Children.Add(new AuctionPage(auction));

            // AdditionalDetails counts as empty when it is only whitespace. The other three fields
            // count as empty only when null or empty.
            if (!string.IsNullOrEmpty(auction.Description) || !string.IsNullOrEmpty(auction.Shipping) || !string.IsNullOrEmpty(auction.Legal) || !string.IsNullOrWhiteSpace(auction.AdditionalDetails))
            {
                Children.Add(new AuctionInfoPage(auction));
            }
            Children.Add(new AuctionBidsPage(auction));
            Children.Add(new AuctionDonationsPage(auction));
        }
    }
}
