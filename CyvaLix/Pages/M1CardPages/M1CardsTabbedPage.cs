/*
 * Builds the cards section as four tabs: my cards, sent cards, received cards with search, and a
 * map of received cards. The first three tabs share one pull-to-refresh handler that reloads every
 * card list from the data service. The map gets a one-time snapshot of the received cards that
 * have coordinates. Registered users also get a toolbar button that opens the QR link flow through
 * the "ItemSelected" message.
 */
using CyvaLix.DataObjects;
using CyvaLix.Helpers;
using System.Linq;
using Xamarin.Forms;

namespace CyvaLix.Pages.M1CardPages
{
    public class M1CardsTabbedPage : TabbedPage
    {
        public M1CardsTabbedPage(Item item)
        {
            Title = item.Title;

            // Clears any earlier search so the received tab and the map start from the full list.
            // The call is not awaited; it refills the list before it returns, so the map below
            // reads the full list.
            App.DataService.FilterReceivedM1Cards(string.Empty);

            // My cards use a template selector; the sent and received tabs use a fixed card cell.
            var myM1CardsPage = new M1CardsListPage(item, App.DataService.MyM1Cards, false, new M1CardTemplateSelector())
            {
                Title = CyvaLix.Resources.AppResources.MyM1CardsPageTitle,
                Icon = new FileImageSource
                {
                    File = "ic_my_m1card_48.png"
                }
            };
            myM1CardsPage.ListView.Refreshing += ListView_Refreshing;
            Children.Add(myM1CardsPage);

            var sentM1CardsPage = new M1CardsListPage(item, App.DataService.SentM1Cards, false, new DataTemplate(typeof(Cells.M1CardCell)))
            {
                Title = CyvaLix.Resources.AppResources.SentM1CardsPageTitle,
                Icon = new FileImageSource
                {
                    File = "ic_sent_m1card_48.png"
                }
            };
            sentM1CardsPage.ListView.Refreshing += ListView_Refreshing;
            Children.Add(sentM1CardsPage);

            // Only this tab shows the search bar, and it is bound to the filtered received list
            // that the bar updates.
            var receivedM1CardsPage = new M1CardsListPage(item, App.DataService.FilteredReceivedM1Cards, true, new DataTemplate(typeof(Cells.M1CardCell)))
            {
                Title = CyvaLix.Resources.AppResources.ReceivedM1CardsPageTitle,
                Icon = new FileImageSource
                {
                    File = "ic_received_m1card_48.png"
                }
            };
            receivedM1CardsPage.ListView.Refreshing += ListView_Refreshing;
            Children.Add(receivedM1CardsPage);

            // ToList copies the filtered cards now, so later searches do not change the map. A
            // card is left out if either coordinate is exactly 0.0, so latitude 45.8 with
            // longitude 0.0 is dropped.
            Children.Add(new M1CardsMapPage(item, App.DataService.FilteredReceivedM1Cards.OfType<M1Card>().Where(x => !x.Latitude.Equals(0.0) && !x.Longitude.Equals(0.0)).ToList()));

            // Only registered users can link a card, so the toolbar item is added just for them.
            if (App.DataService.SignedInAsRegisteredUser)
            {
                var linkM1CardToolbarItem = new ToolbarItem(CyvaLix.Resources.AppResources.LinkM1CardToolbarItemName, "ic_qr_white_28.png", () =>
                {
                    LinkM1CardTapped();
                }, order: ToolbarItemOrder.Primary);

                ToolbarItems.Add(linkM1CardToolbarItem);
            }
        }

        /// <summary>
        /// Shared by all three lists; sender is the list that was pulled, and only its spinner is
        /// stopped.
        /// </summary>
        async void ListView_Refreshing(object sender, System.EventArgs e)
        {
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading(CyvaLix.Resources.AppResources.FetchingDataMessage, Acr.UserDialogs.MaskType.Black);
            // One fetch reloads the card data for all tabs, whichever list was pulled.
            bool result = await App.DataService.GetM1CardsForUser();
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();

            ((ListView)sender).EndRefresh();

            // The error alert comes after the loading overlay is hidden and the spinner is
            // stopped.
            if (!result)
                await DisplayAlert(CyvaLix.Resources.AppResources.EncounteredErrorMessage, CyvaLix.Resources.AppResources.PleaseTryAgainMessage, CyvaLix.Resources.AppResources.OkMessage);
        }

        void LinkM1CardTapped()
        {
            // An Item of type QrCodeReader with no other data asks the "ItemSelected" subscriber
            // to open the link-card flow.
            MessagingCenter.Send(new Item { ItemType = ItemType.QrCodeReader }, "ItemSelected");
        }
    }
}
