/*
 * Shows articles that have a location as pins on a hybrid map centred on their average position,
 * and offers an action sheet when a pin is tapped. The constructor computes the view region, adds
 * one pin per article with the article as its binding context, and wires each pin to Pin_Clicked.
 * From the sheet the user can either broadcast the article as an ItemSelected message or
 * reverse-geocode the pin and hand the first address to the platform's maps app.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CyvaLix.DataObjects;
using CyvaLix.Enums;
using CyvaLix.Resources;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace CyvaLix.Pages.ItemsPages
{
    public class ItemsMapPage : ContentPage
    {
        public ItemsMapPage(Item item, List<ArticlePartial> articles)
        {
            Title = AppResources.ItemsMapPageTitle;
            Icon = Device.OnPlatform("ic_place.png", "", "");

            // The centre is the plain mean of the coordinates. Average throws on an empty list, so
            // callers must pass at least one article.
            var centerLatitude = articles.Average(x => x.Latitude);
            var centerLongitude = articles.Average(x => x.Longitude);

            // A single article keeps the fixed 0.01 radius. With more, the radius is the largest
            // straight-line distance in degrees from the centre to any article.
            var radius = 0.01;
            if (articles.Count > 1)
                radius = articles.Max(x => Math.Sqrt(Math.Pow(centerLatitude - x.Latitude, 2) + Math.Pow(centerLongitude - x.Longitude, 2)));

            var map = new Map
            {
                HasScrollEnabled = true,
                HasZoomEnabled = true,
                IsShowingUser = true,
                MapType = MapType.Hybrid
            };
            // The degree radius is multiplied by 150 and read as kilometres. For example, articles
            // at (0, 0) and (0, 0.02) give centre (0, 0.01), radius 0.01 and a 1.5 km span.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(centerLatitude, centerLongitude), Distance.FromKilometers(radius * 150)), true);

            foreach (var a in articles)
            {
                var pin = new Pin
                {
                    Address = a.Address,
                    Label = a.Title,
                    Position = new Position(a.Latitude, a.Longitude),
                    Type = PinType.Generic,
                    BindingContext = a,
                    Icon = BitmapDescriptorFactory.DefaultMarker(Color.FromHex("#4A87FF"))
                };
                pin.Clicked += Pin_Clicked;
                map.Pins.Add(pin);
            }

            Content = map;
        }

        async void Pin_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Reads the article back from the pin's binding context set in the constructor;
                // anything that is not an Item is skipped.
                var item = (sender as Pin).BindingContext as Item;

                if (item != null)
                {
                    var actions = new Dictionary<string, ActionSheetActions>();
                    actions.Add(AppResources.ActionSheetOpenArticle, ActionSheetActions.OpenArticle);
                    actions.Add(AppResources.ActionSheetStartNavigation, ActionSheetActions.StartNavigation);

                    var result = await DisplayActionSheet(AppResources.ActionSheetGenericTitle, AppResources.Cancel, null, actions.Keys.ToArray());

                    var action = ActionSheetActions.NoAction;
                    // Only the two labels map to actions, so any other result, such as the cancel
                    // label, leaves the switch unreached.
                    if (actions.TryGetValue(result, out action))
                    {
                        switch (action)
                        {
                            case ActionSheetActions.OpenArticle:
                                MessagingCenter.Send(item, "ItemSelected");

                                break;
                            case ActionSheetActions.StartNavigation:
                                var pin = sender as Pin;

                                if (pin != null)
                                {
                                    // The pin's position, not the article's Address field, is
                                    // reverse-geocoded, and when no address comes back nothing is
                                    // opened.
                                    var possibleAddresses = await new Geocoder().GetAddressesForPositionAsync(pin.Position);

                                    if (possibleAddresses.Any())
                                    {
                                        // iOS and Android encode the address with
                                        // WebUtility.UrlEncode, which turns spaces into '+', while
                                        // both Windows targets use Uri.EscapeDataString, which
                                        // turns them into %20. Other platforms open nothing.
                                        switch (Device.OS)
                                        {
                                            case TargetPlatform.iOS:
                                                Device.OpenUri(new Uri($"http://maps.apple.com/?q={WebUtility.UrlEncode(possibleAddresses.FirstOrDefault())}"));
                                                break;
                                            case TargetPlatform.Android:
                                                Device.OpenUri(new Uri($"geo:0,0?q={WebUtility.UrlEncode(possibleAddresses.FirstOrDefault())}"));
                                                break;
                                            case TargetPlatform.WinPhone:
                                                Device.OpenUri(new Uri($"bingmaps:?where={Uri.EscapeDataString(possibleAddresses.FirstOrDefault())}"));
                                                break;
                                            case TargetPlatform.Windows:
                                                Device.OpenUri(new Uri($"bingmaps:?where={Uri.EscapeDataString(possibleAddresses.FirstOrDefault())}"));
                                                break;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                var data = new Dictionary<string, string>();
                data.Add("Class", "ItemsMapPage");
                data.Add("Method", "Pin_Clicked");

                Xamarin.Insights.Report(exception, data);
            }
        }
    }
}
