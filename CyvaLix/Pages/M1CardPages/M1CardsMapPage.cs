/*
 * Shows M1 cards as pins on a hybrid Google map. The map is centred on the average of the cards'
 * coordinates, and its radius grows with how far the cards spread from that centre. Each pin
 * carries its card as BindingContext. Tapping a pin opens an action sheet that either broadcasts
 * the card as "ItemSelected" or reverse-geocodes the pin and opens the platform's maps app at the
 * first address found.
 */
using CyvaLix.DataObjects;
using CyvaLix.Enums;
using CyvaLix.Resources;
using CyvaLix.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace CyvaLix.Pages.M1CardPages
{
    public class M1CardsMapPage : ContentPage
    {
        public M1CardsMapPage(Item item, List<M1Card> m1Cards)
        {
            Title = AppResources.M1CardsMapPageTitle;
            Icon = Device.OnPlatform(iOS: "ic_place.png", Android: "ic_place.png", WinPhone: "");

            // These defaults apply only when the list is empty, giving a radius of 0.53 × 150 =
            // 79.5 km.
            var centerLatitude = 45.813202;
            var centerLongitude = 15.977272;
            var zoomLevel = 0.53;

            if(m1Cards.Any())
            {
                // The centre is the plain arithmetic mean of the card coordinates, in degrees.
                centerLatitude = m1Cards.Average(x => x.Latitude);
                centerLongitude = m1Cards.Average(x => x.Longitude);
                // With exactly one card, zoomLevel stays 10, so the radius is 1500 km.
                zoomLevel = 10;

                if(m1Cards.Count > 1)
                {
                    // With several cards, zoomLevel is the largest straight-line distance in
                    // degrees from the centre. Example: cards at latitudes 45.0 and 45.2 on the
                    // same longitude give a centre of 45.1, a distance of 0.1 and a radius of 15
                    // km.
                    zoomLevel = m1Cards.Max(x => 
                        Math.Sqrt(Math.Pow(centerLatitude - x.Latitude, 2) + Math.Pow(centerLongitude - x.Longitude, 2)));
                }
            }

            var map = new Map()
            {
                HasScrollEnabled = true,
                HasZoomEnabled = true,
                IsShowingUser = true,
                MapType = MapType.Hybrid
            };

            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(centerLatitude, centerLongitude), Distance.FromKilometers(zoomLevel * 150)));

            foreach (var m1Card in m1Cards)
            {
                // Storing the card as BindingContext lets Pin_Clicked recover the card without a
                // separate lookup.
                var pin = new Pin
                {
                    Address = m1Card.Address,
                    Label = $"{m1Card.CompanyName} {m1Card.FullName}",
                    Position = new Position(m1Card.Latitude, m1Card.Longitude),
                    Type = PinType.Generic,
                    BindingContext = m1Card
                };
                pin.Clicked += Pin_Clicked;
                map.Pins.Add(pin);
            }

            Content = map;
        }

        async void Pin_Clicked(object sender, EventArgs e)
        {
            // If the BindingContext is not an Item, the tap does nothing.
            var itemTemp = ((Pin)sender).BindingContext as Item;
            if(itemTemp != null)
            {
                var actions = new Dictionary<string, ActionSheetActions>();
                actions.Add(AppResources.ActionSheetOpenM1Card, ActionSheetActions.OpenM1Card);
                actions.Add(AppResources.ActionSheetStartNavigation, ActionSheetActions.StartNavigation);

                // The sheet returns the text of the chosen button. The dictionary maps those
                // labels back to actions, so Cancel finds no entry and nothing runs.
                var result = await DisplayActionSheet(
                    AppResources.ActionSheetGenericTitle,
                    AppResources.Cancel,
                    null,
                    actions.Keys.ToArray());

                ActionSheetActions action = ActionSheetActions.NoAction;
                if (actions.TryGetValue(result, out action))
                {
                    switch (action)
                    {
                        case ActionSheetActions.StartNavigation:
                            var pin = sender as Pin;
                            if (pin != null)
                            {
                                // The pin's position is reverse-geocoded. If no address comes
                                // back, no maps app is opened.
                                var placemarks = await new Geocoder().GetAddressesForPositionAsync(pin.Position);
                                if (placemarks.Any())
                                {
                                    switch (Device.OS)
                                    {
                                        case TargetPlatform.iOS:
                                            // Apple and Android URIs encode the address with
                                            // WebUtility.UrlEncode, while the Bing Maps URIs use
                                            // Uri.EscapeDataString.
                                            Device.OpenUri(new Uri(string.Format("http://maps.apple.com/?q={0}", WebUtility.UrlEncode(placemarks.FirstOrDefault()))));
                                            break;
                                        case TargetPlatform.Android:
                                            Device.OpenUri(new Uri(string.Format("geo:0,0?q={0}", WebUtility.UrlEncode(placemarks.FirstOrDefault()))));
                                            break;
                                        case TargetPlatform.WinPhone:
                                            Device.OpenUri(new Uri(string.Format("bingmaps:?where={0}", Uri.EscapeDataString(placemarks.FirstOrDefault()))));
                                            break;
                                        case TargetPlatform.Windows:
                                            Device.OpenUri(new Uri(string.Format("bingmaps:?where={0}", Uri.EscapeDataString(placemarks.FirstOrDefault()))));
                                            break;
                                    }
                                }
                            }
                            break;
                        case ActionSheetActions.OpenM1Card:
                            // The card itself is the message sender, so any subscriber to
                            // "ItemSelected" receives the selected card.
                            MessagingCenter.Send(itemTemp, "ItemSelected");
                            break;
                    }
                }
            }
        }
    }
}
