/*
 * Builds a map tab for an article. The article's pin, polyline, polygon and circle elements, plus
 * the related items that have a location, become map overlays, and every coordinate is gathered
 * into one list along the way. That list is averaged to get the map centre, and its farthest point
 * sets the visible radius. All overlays are then attached and the map becomes the page content.
 * Tapping an item pin offers an action sheet to open the item or navigate to it, while tapping any
 * other pin starts navigation directly.
 */
using CyvaLix.DataObjects;
using CyvaLix.Enums;
using CyvaLix.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace CyvaLix.Pages.ArticlePages
{
	public class ArticleMapPage : ContentPage
	{
		#region Constructors

		public ArticleMapPage(ArticleFull article, List<Item> articlesWithLocation)
		{
			Title = article.MapPageTitle;
			// OnPlatform takes the iOS, Android and Windows values in that order, so only iOS gets
			// a tab icon file.
			Icon = Device.OnPlatform<string>("ic_place.png", "", "");

			List<Pin> pins = new List<Pin>();
			List<Polyline> polylines = new List<Polyline>();
			List<Polygon> polygons = new List<Polygon>();
			List<Circle> circles = new List<Circle>();

			// Collects every coordinate of every overlay and item and drives the centring and zoom
			// below, so any new overlay type must add its points here too.
			List<Position> positions = new List<Position>();

			if (article.MapElements != null && article.MapElements.Any())
			{
				List<PinDTO> pinElements = article.MapElements.OfType<PinDTO>().ToList();
				foreach (PinDTO pinElement in pinElements)
				{
					Position position = new Position(pinElement.Position.Latitude, pinElement.Position.Longitude);
					positions.Add(position);

					// BindingContext holds the element's DTO rather than an Item, so Pin_Clicked
					// treats these pins as navigation-only.
					Pin pin = new Pin()
					{
						Position = position,
						Address = pinElement.Address,
						Label = pinElement.Label,
						Type = PinType.Generic,
						BindingContext = pinElement
					};

					//custom pin color
					if (!string.IsNullOrWhiteSpace(pinElement.PinColor))
					{
						pin.Icon = BitmapDescriptorFactory.DefaultMarker(Color.FromHex(pinElement.PinColor));
					}

					pin.Clicked += Pin_Clicked;

					pins.Add(pin);
				}

				List<PolylineDTO> polylineElements = article.MapElements.OfType<PolylineDTO>().ToList();
				foreach (PolylineDTO polylineElement in polylineElements)
				{
					Polyline polyline = new Polyline()
					{
						StrokeWidth = (float)polylineElement.StrokeWidth
					};
					if (!string.IsNullOrWhiteSpace(polylineElement.StrokeColor))
					{
						polyline.StrokeColor = Color.FromHex(polylineElement.StrokeColor);
					}
					else
					{
						// With no colour given, the stroke is set to transparent, so the line is
						// added but cannot be seen.
						polyline.StrokeColor = Color.Transparent;
					}

					// Every vertex joins positions, so a long route both shifts the centre and
					// widens the zoom.
					foreach (PositionDTO vertex in polylineElement.Vertices)
					{
						Position position = new Position(vertex.Latitude, vertex.Longitude);
						positions.Add(position);
						polyline.Positions.Add(position);
					}

					polylines.Add(polyline);
				}

				List<PolygonDTO> polygonElements = article.MapElements.OfType<PolygonDTO>().ToList();
				foreach (PolygonDTO polygonElement in polygonElements)
				{
					Polygon polygon = new Polygon()
					{
						StrokeWidth = (float)polygonElement.StrokeWidth,
						IsClickable = false
					};
					if (!string.IsNullOrWhiteSpace(polygonElement.StrokeColor))
					{
						polygon.StrokeColor = Color.FromHex(polygonElement.StrokeColor);
					}
					else
					{
						polygon.StrokeColor = Color.Transparent;
					}
					if (!string.IsNullOrWhiteSpace(polygonElement.FillColor))
					{
						polygon.FillColor = Color.FromHex(polygonElement.FillColor);
					}
					else
					{
						polygon.FillColor = Color.Transparent;
					}

					foreach (PositionDTO vertex in polygonElement.Vertices)
					{
						Position position = new Position(vertex.Latitude, vertex.Longitude);
						positions.Add(position);
						polygon.Positions.Add(position);
					}

					polygons.Add(polygon);
				}

				List<CircleDTO> circleElements = article.MapElements.OfType<CircleDTO>().ToList();
				foreach (CircleDTO circleElement in circleElements)
				{
					Position center = new Position(circleElement.Center.Latitude, circleElement.Center.Longitude);
					positions.Add(center);

					Circle circle = new Circle()
					{
						StrokeWidth = (float)circleElement.StrokeWidth,
						Center = center,
						Radius = new Distance(circleElement.Radius * 1000)
					};
					if (!string.IsNullOrWhiteSpace(circleElement.StrokeColor))
					{
						circle.StrokeColor = Color.FromHex(circleElement.StrokeColor);
					}
					else
					{
						circle.StrokeColor = Color.Transparent;
					}
					if (!string.IsNullOrWhiteSpace(circleElement.FillColor))
					{
						circle.FillColor = Color.FromHex(circleElement.FillColor);
					}
					else
					{
						circle.FillColor = Color.Transparent;
					}

					circles.Add(circle);
				}
			}

			// Related items all get the same fixed marker colour and carry the Item as
			// BindingContext, which is what gives them the action sheet in Pin_Clicked.
			foreach (Item item in articlesWithLocation)
			{
				Position position = new Position(item.Latitude, item.Longitude);
				positions.Add(position);

				Pin pin = new Pin()
				{
					Address = item.Address,
					Label = item.Title,
					Position = position,
					Type = PinType.Generic,
					BindingContext = item,
					Icon = BitmapDescriptorFactory.DefaultMarker(Color.FromHex("#4A87FF"))
				};
				pin.Clicked += Pin_Clicked;

				pins.Add(pin);
			}

			//center
			double centerLatitude = positions.Average(x => x.Latitude);
			// The centre is the plain mean of all collected points, so a shape with many vertices
			// pulls it toward itself; at least one position is needed, as Average throws on an
			// empty sequence.
			double centerLongitude = positions.Average(x => x.Longitude);

			//find "zoom"
			double radius = 0.01;
			// The radius is the largest straight-line distance in degrees from the centre; a
			// single point keeps the 0.01 default.
			if (positions.Count > 1)
			{
				radius = positions.Max(x =>
					Math.Sqrt(Math.Pow(centerLatitude - x.Latitude, 2) + Math.Pow(centerLongitude - x.Longitude, 2)));
			}

			//create map
			Map map = new Map()
			{
				HasScrollEnabled = true,
				HasZoomEnabled = true,
				IsShowingUser = true,
				MapType = MapType.Hybrid
			};
			// Degrees are scaled by 150 into kilometres: points (0,0) and (0.2,0) give centre
			// (0.1,0), radius 0.1 and a 15 km span, while a single point gives 1.5 km.
			map.MoveToRegion(MapSpan.FromCenterAndRadius(
				new Position(centerLatitude, centerLongitude),
				Distance.FromKilometers(radius * 150)),
				true);

			foreach (Pin pin in pins)
			{
				map.Pins.Add(pin);
			}
			foreach (Polyline polyline in polylines)
			{
				map.Polylines.Add(polyline);
			}
			foreach (Polygon polygon in polygons)
			{
				map.Polygons.Add(polygon);
			}
			foreach (Circle circle in circles)
			{
				map.Circles.Add(circle);
			}

			Content = map;
		}

		#endregion


		#region Methods

		/// <summary>
		/// Handles taps on every pin: an Item context gets a choice of actions, and anything else
		/// goes straight to navigation. Exceptions are reported to Insights with class and method
		/// tags instead of escaping this async void handler.
		/// </summary>
		private async void Pin_Clicked(object sender, EventArgs e)
		{
			try
			{
				Item item = (sender as Pin).BindingContext as Item;
				if (item != null)
				{
					Dictionary<string, ActionSheetActions> actions = new Dictionary<string, ActionSheetActions>();
					// Articles and jobs show the open-article label, and events and vouchers show
					// the open-app label, but both map to OpenArticle; other item types only offer
					// navigation.
					if (item.ItemType.Equals(ItemType.ArticlePartial) || item.ItemType.Equals(ItemType.Job))
					{
						actions.Add(AppResources.ActionSheetOpenArticle, ActionSheetActions.OpenArticle);
					}
					else if (item.ItemType.Equals(ItemType.Event) || item.ItemType.Equals(ItemType.Voucher))
					{
						actions.Add(AppResources.ActionSheetOpenApp, ActionSheetActions.OpenArticle);
					}
					actions.Add(AppResources.ActionSheetStartNavigation, ActionSheetActions.StartNavigation);

					// The sheet returns the chosen button text, which is looked up back in the
					// dictionary; the Cancel text is not a key, so choosing it does nothing.
					string action = await DisplayActionSheet(AppResources.ActionSheetGenericTitle, AppResources.Cancel, null, actions.Keys.ToArray());

					ActionSheetActions actionSheetAction = ActionSheetActions.NoAction;
					if (actions.TryGetValue(action, out actionSheetAction))
					{
						switch (actionSheetAction)
						{
							case ActionSheetActions.OpenArticle:
								// Publishes the Item under the ItemSelected message and leaves
								// opening it to the subscribers.
								MessagingCenter.Send(item, "ItemSelected");
								break;
							case ActionSheetActions.StartNavigation:
								Pin activePin = sender as Pin;
								if (activePin != null)
								{
									Uri uri = null;
									// Only iOS and Android build a link; on other platforms uri
									// stays null and nothing opens.
									switch (Device.RuntimePlatform)
									{
										case Device.iOS:
											// InvariantCulture keeps a period as the decimal
											// separator, giving 47.5 rather than 47,5 under a
											// German locale, and the label is escaped for use as
											// the query.
											uri = new Uri(string.Format("http://maps.apple.com/?ll={0},{1}&q={2}",
												activePin.Position.Latitude.ToString(CultureInfo.InvariantCulture),
												activePin.Position.Longitude.ToString(CultureInfo.InvariantCulture),
												Uri.EscapeDataString(activePin.Label)));
											break;
										case Device.Android:
											uri = new Uri(string.Format("https://www.google.com/maps/search/?api=1&query={0},{1}",
												activePin.Position.Latitude.ToString(CultureInfo.InvariantCulture),
												activePin.Position.Longitude.ToString(CultureInfo.InvariantCulture)));
											break;
									}

									if (uri != null)
									{
										Device.OpenUri(uri);
									}
								}
								break;
						}
					}
				}
				else
				{
					//user pin
					Pin pin = sender as Pin;
					// Reached for pins whose BindingContext is not an Item, such as the article's
					// own map elements, and opens navigation without an action sheet.
					if (pin != null)
					{
						Uri uri = null;
						switch (Device.RuntimePlatform)
						{
							case Device.iOS:
								uri = new Uri(string.Format("http://maps.apple.com/?ll={0},{1}&q={2}",
									pin.Position.Latitude.ToString(CultureInfo.InvariantCulture),
									pin.Position.Longitude.ToString(CultureInfo.InvariantCulture),
									Uri.EscapeDataString(pin.Label)));
								break;
							case Device.Android:
								uri = new Uri(string.Format("https://www.google.com/maps/search/?api=1&query={0},{1}",
									pin.Position.Latitude.ToString(CultureInfo.InvariantCulture),
									pin.Position.Longitude.ToString(CultureInfo.InvariantCulture)));
								break;
						}

						if (uri != null) //start navigation
						{
							Device.OpenUri(uri);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Xamarin.Insights.Report(ex, new Dictionary<string, string>
				{
					{ "Class", "ArticleMapPage" },
					{ "Method", "Pin_Clicked" }
				});
			}
		}

		#endregion
	}
}
