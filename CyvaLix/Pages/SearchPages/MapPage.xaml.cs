/*
 * Shows a list of items as pins on a hybrid map and lets the user act on a tapped pin. The
 * constructor centers the map on the average of the item coordinates, sizes the visible region
 * from the item farthest from that center, and attaches each Item to its pin through
 * BindingContext. Pin_Clicked reads that Item back and offers an action sheet whose options depend
 * on the item type. It then either publishes the item through MessagingCenter or reverse geocodes
 * the pin and opens the platform's maps app with the first address found.
 */
using CyvaLix.DataObjects;
using CyvaLix.Enums;
using CyvaLix.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace CyvaLix.Pages.SearchPages
{
    public class MapPage : ContentPage
    {
        /// <summary>
        /// Built in the constructor and then set as the page Content; every pin added to it carries
        /// the Pin_Clicked handler.
        /// </summary>
        private Map _map;

        public MapPage(List<Item> items)
        {
            try
            {
                Title = AppResources.ItemsMapPageTitle;
                Icon = Device.OnPlatform("ic_place.png", "", "");
                // With no items there is no center to compute, since Average throws on an empty
                // sequence, so the map is created without moving to a region or adding pins.
                if (!items.Any())
                {
                    _map = new Map()
                    {
                        HasScrollEnabled = true,
                        HasZoomEnabled = true,
                        IsShowingUser = true,
                        MapType = MapType.Hybrid
                    };
                }
                else
                {
                // The center is the plain arithmetic mean of the coordinates, in degrees.
                double centerLatitude = items.Average(x => x.Latitude);
                double centerLongitude = items.Average(x => x.Longitude);
                // Default spread for a single item, which gives a radius of 0.01 * 150 = 1.5 km.
                double distance = 0.01;
                
                if (items.Count > 1)
                {
                    // Largest straight-line distance from the center, measured in degrees with
                    // latitude and longitude treated as flat axes. For example, items at (0, 0)
                    // and (0.02, 0) give a center of (0.01, 0) and a distance of 0.01.
                    distance = items.Max(x => Math.Sqrt(Math.Pow(centerLatitude - x.Latitude, 2) + Math.Pow(centerLongitude - x.Longitude, 2)));
                }
                    _map = new Map()
                    {
                        HasScrollEnabled = true,
                        HasZoomEnabled = true,
                        IsShowingUser = true,
                        MapType = MapType.Hybrid
                    };
                // The spread in degrees is multiplied by 150 and read as kilometers, so a spread
                // of 0.02 becomes a 3 km radius around the center.
                _map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(centerLatitude, centerLongitude),
                    Distance.FromKilometers((distance*150))), true);

                    foreach (var item in items)
                    {
                        // BindingContext keeps the source Item on the pin so Pin_Clicked can
                        // recover it. MobilePartner items get one marker color and all other types
                        // get another.
                        var pin = new Pin()
                        {
                            Address = item.Address,
                            Label = item.Title,
                            Position = new Position(item.Latitude, item.Longitude),
                            Type = PinType.Generic,
                            BindingContext = item,
                            Icon = BitmapDescriptorFactory.DefaultMarker(item.ItemType.Equals(ItemType.MobilePartner) ? Color.FromHex("#FF7700") : Color.FromHex("#4A87FF"))
                        };
                        // Every pin shares one handler, which tells the pins apart through sender.
                        pin.Clicked += Pin_Clicked;
                        _map.Pins.Add(pin);
                    }
                }
                Content = _map;
            }
            catch (Exception e)
            {
                // Any failure while building the map is reported with class and method tags and
                // then swallowed. If it happens before Content is assigned, the page stays empty.
                Xamarin.Insights.Report(e,
                    new Dictionary<string, string>() {{"Class", "MapPage"}, {"Method", "MapPage"}});
            }
        }

        private async void Pin_Clicked(object sender, EventArgs e)
        {
            try
            {
                //Pin clicked => open App/Article in app /Navigation
                var item = ((Pin)sender).BindingContext as Item;
                if (item != null)
                {
                    // Keys are the localized button texts shown in the sheet, so the text the user
                    // taps maps straight back to an action.
                    var actions = new Dictionary<string, ActionSheetActions>();

                    // Article types get an open-article entry and partner types get an open-app
                    // entry. Both entries trigger OpenArticle.
                    if (item.ItemType.Equals(ItemType.ArticlePartial) ||
                        item.ItemType.Equals(ItemType.MerchantArticle))
                    {
                        actions.Add(AppResources.ActionSheetOpenArticle, ActionSheetActions.OpenArticle);
                    }
                    else if (item.ItemType.Equals(ItemType.MobilePartner) ||
                             item.ItemType.Equals(ItemType.Partnerladen))
                    {
                        actions.Add(AppResources.ActionSheetOpenApp, ActionSheetActions.OpenArticle);
                    }
                    // Navigation is offered for every item type, including types that match
                    // neither branch above.
                    actions.Add(AppResources.ActionSheetStartNavigation, ActionSheetActions.StartNavigation);


                    // The destruction button is null, so the sheet shows only the action texts and
                    // Cancel.
                    var action = await DisplayActionSheet(AppResources.ActionSheetGenericTitle, AppResources.Cancel, null,
                        actions.Keys.ToArray());
                    
                    ActionSheetActions selectedAction = ActionSheetActions.NoAction ;
                    // The Cancel text is not a key in the dictionary, so choosing Cancel runs
                    // nothing.
                    if (actions.TryGetValue(action, out selectedAction))
                    {
                    switch (selectedAction)
                        {
                            case ActionSheetActions.OpenArticle:
                                // Publishes the Item under the "ItemSelected" message; what opens
                                // depends on whichever subscriber handles it.
                                MessagingCenter.Send(item, "ItemSelected");
                                break;
                                case ActionSheetActions.StartNavigation:
                                var pin = sender as Pin;
                                if (pin != null)
                                {
                                    // Reverse geocodes the pin's coordinates into address strings.
                                    // If no address comes back, nothing is opened.
                                    var placemarks = await new Geocoder().GetAddressesForPositionAsync(pin.Position);
                                    if (placemarks.Any())
                                    {
                                        // Builds a maps URI from the first address for each listed
                                        // platform; on any other platform nothing opens.
                                        switch (Device.OS)
                                        {
                                            // WebUtility.UrlEncode turns spaces into '+' in the
                                            // query value.
                                            case TargetPlatform.iOS:
                                                Device.OpenUri(
                                                    new Uri(
                                                        string.Format("http://maps.apple.com/?q={0}",
                                                            WebUtility.UrlEncode(
                                                                placemarks.FirstOrDefault()))));
                                                break;
                                            case TargetPlatform.Android:
                                                Device.OpenUri(
                                                    new Uri(
                                                        string.Format("geo:0,0?q={0}",
                                                            WebUtility.UrlEncode(
                                                                placemarks.FirstOrDefault()))));
                                                break;
                                            // Uri.EscapeDataString encodes spaces as %20 for the
                                            // bingmaps scheme.
                                            case TargetPlatform.Windows:
                                                Device.OpenUri(
                                                    new Uri(
                                                        string.Format("bingmaps:?where={0}",
                                                            Uri.EscapeDataString(
                                                                placemarks.FirstOrDefault()))));
                                                break;
                                            case TargetPlatform.WinPhone:
                                                Device.OpenUri(
                                                    new Uri(
                                                        string.Format("bingmaps:?where={0}",
                                                            Uri.EscapeDataString(
                                                                placemarks.FirstOrDefault()))));
                                                break;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures in the handler, including geocoding, are reported and swallowed, so the
                // async void method does not rethrow.
                Xamarin.Insights.Report(exc,
                    new Dictionary<string, string>() { { "Class", "MapPage" }, { "Method", "Pin_Clicked" } });
            }
        }
    }
}
