/*
 * Shows the apps in App.DataService.GDPRUserApps as a list, with a statistics bar under it and,
 * only when the first app's ADDS_SHOW is 1 at construction, a tappable banner row at the bottom.
 * The constructor builds the whole grid once. OnAppearing binds the list and attaches the
 * selection handler, and OnDisappearing undoes both. A row tap or a statistics tap is published as
 * an Item on the "ItemSelected" message, so the page itself never navigates. A banner tap instead
 * opens the ADDS_RUN link of the first app in the system handler.
 */
using System;

using Xamarin.Forms;
using CyvaLix.DataObjects;
using Xamarin;
using System.Collections.Generic;
using CyvaLix.Helpers;
using CyvaLix.Cells;
using FFImageLoading.Forms;
using CarouselView.FormsPlugin.Abstractions;
using CyvaLix.Resources;

namespace CyvaLix.Pages.GDPRPages
{
	public class GDPRAppsOfUserPage : ContentPage
    {

		#region constant fields

		/// <summary>
		/// Created in the constructor; its ItemsSource and ItemSelected subscription exist only
		/// while the page is on screen, between OnAppearing and OnDisappearing.
		/// </summary>
		private ListView _listView;
		/// <summary>
		/// The GDPRUser passed to the constructor; only its ADDS_URL is read, as the banner image
		/// source, while whether the banner shows is decided from GDPRUserApps[0].
		/// </summary>
		private GDPRUser _item;

		#endregion

		#region constructors

		protected override void OnAppearing()
		{
			base.OnAppearing();

		try
			{
				// Subscribing here pairs with the removal in OnDisappearing, so each return to the
				// page attaches the handler once instead of stacking duplicate handlers that would
				// send the message several times per tap.
				_listView.ItemSelected += ListView_ItemSelected;
				// Rebound on every appearance, so the list shows whatever collection GDPRUserApps
				// holds at that moment.
				_listView.ItemsSource = App.DataService.GDPRUserApps;
			}
			catch (Exception e)
			{
				var attributes = new Dictionary<string, string> {
					{"Class", "GDPRAppsOfUserPage"},
					{"Method", "OnAppearing"}
				};
				// Failures are reported and swallowed, so the page still appears, possibly with an
				// empty list.
				Insights.Report(e, attributes, Insights.Severity.Warning);
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
						
			try
			{
				// Detaching and clearing the source drop the list's hold on the handler and the
				// service collection while the page is hidden; OnAppearing restores both.
				_listView.ItemSelected -= ListView_ItemSelected;
				_listView.ItemsSource = null;

			}
			catch (Exception e)
			{
				var attributes = new Dictionary<string, string> {
					{"Class", "GDPRAppsOfUserPage"},
					{"Method", "OnDisappearing"}
				};
				Insights.Report(e, attributes, Insights.Severity.Warning);
			}
		}
        
        /// <summary>
        /// Any exception aborts the rest of the build, is reported as a warning, and leaves Content
        /// unset, so the page shows nothing.
        /// </summary>
        public GDPRAppsOfUserPage(GDPRUser app)
        {
            _item = app;
            try
            {
                Title = AppResources.GDPRAppsTitle;
                // Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so
                // only iOS gets a tab icon.
                Icon = Device.OnPlatform("ic_people.png", "", "");

                BackgroundColor = Color.White;

                // BindingContext is the data service, but rows come from the ItemsSource set in
                // OnAppearing; HasUnevenRows lets each GDPRAppCell take its own height.
                _listView = new ListView
                {
                    BindingContext = App.DataService,
                    ItemTemplate = new DataTemplate(typeof(GDPRAppCell)),
                    HasUnevenRows = true,
                    SeparatorVisibility = SeparatorVisibility.Default
                };

                var layout = new Grid();
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.77, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.08, GridUnitType.Star) });
                // The banner decision is made once, at construction, from the first app; an empty
                // list shows no banner. Star heights are relative, so without the banner the two
                // rows split the height 77 to 8.
                if(App.DataService.GDPRUserApps.Count > 0 && App.DataService.GDPRUserApps[0].ADDS_SHOW == 1)
                {
                    // With this third row the stars sum to 1.0, so list, statistics bar and banner
                    // take 77%, 8% and 15% of the height.
                    layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.15, GridUnitType.Star) });
                }
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                layout.Margin = new Thickness(0, 0, 0, 0);
                layout.Padding = new Thickness(0, 0, 0, 0);
                layout.RowSpacing = 0;
                layout.ColumnSpacing = 0;

                // Banner for the optional third row, loaded from the constructor's GDPRUser; a
                // failed load is retried up to 10 times, 250 ms apart, and the image is
                // downsampled to the view size in device-independent units.
                var settings_home = new CachedImage
                {
                    HeightRequest = 200,
                    WidthRequest = 480,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Source = _item.ADDS_URL
                };
                
		// Statistics icon for the middle row, with the same retry and downsampling settings.
		var settingsImage = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2),
                    Source = "https://media.example/images/icon_chart.png"            
		};

		// Gray backdrop for the statistics row; the 6000 requests exceed any cell, so the row's
		// bounds decide the painted area.
		var settings_koraksiva = new BoxView
                {
                    Color = Color.LightGray,
                    WidthRequest = 6000,
                    HeightRequest = 6000,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                    
                // Light blue backdrop for the banner row, sized the same way; it is created even
                // when no banner row is added.
                var settings_plava = new BoxView
                {
                    Color = Color.FromRgb(205, 238, 241),
                    WidthRequest = 6000,
                    HeightRequest = 6000,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                layout.Children.Add(_listView, 0, 0);


                // The tap goes on a transparent BoxView spanning the row rather than on the small
                // icon, so the whole bar is the target.
                var settingsSubTapGestureRecognizer = new TapGestureRecognizer();
                settingsSubTapGestureRecognizer.Tapped += IsStatisticTapGestureRecognizer_Tapped;

                var settingsSubTapBoxView = new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    Color = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                settingsSubTapBoxView.GestureRecognizers.Add(settingsSubTapGestureRecognizer);
                
                
                // Children sharing a cell are layered in the order added: backdrop first, icon
                // over it, and the transparent tap layer last, on top, where it receives every tap
                // in the row.
                layout.Children.Add(settings_koraksiva, 0, 1);
                layout.Children.Add(settingsImage, 0, 1);
                layout.Children.Add(settingsSubTapBoxView, 0, 1);


                // Same test as for the row definitions, so row 2 is filled only when it was
                // defined.
                if (App.DataService.GDPRUserApps.Count > 0 && App.DataService.GDPRUserApps[0].ADDS_SHOW == 1)
                {
                    var settingsSubTapGestureRecognizer1 = new TapGestureRecognizer();
                    settingsSubTapGestureRecognizer1.Tapped += IsAddTapGestureRecognizer_Tapped;

                    var settingsSubTapBoxView1 = new BoxView
                    {
                        BackgroundColor = Color.Transparent,
                        Color = Color.Transparent,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    settingsSubTapBoxView1.GestureRecognizers.Add(settingsSubTapGestureRecognizer1);
                   

                    // Same layering as the statistics row: backdrop, banner image, then the tap
                    // layer on top.
                    layout.Children.Add(settings_plava, 0, 2);
                    layout.Children.Add(settings_home, 0, 2);
                    layout.Children.Add(settingsSubTapBoxView1, 0, 2);
                }
                
                Content = layout;
                
            }
            catch (Exception e)
            {
                var attributes = new Dictionary<string, string> {
                    {"Class", "GDPRAppsOfUserPage"},
                    {"Method", "GDPRAppsOfUserPage"}
                };
                Insights.Report(e, attributes, Insights.Severity.Warning);
            }
            
        }

        /// <summary>
        /// Reads GDPRUserApps[0] at tap time, not at construction. An empty list, or a null or
        /// malformed ADDS_RUN that makes the Uri constructor throw, ends in the catch, and nothing
        /// opens.
        /// </summary>
        private void IsAddTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                Device.OpenUri(new Uri(App.DataService.GDPRUserApps[0].ADDS_RUN));

            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string> {
                    {"Class", "GDPRAppsOfUserPage"},
                    {"Method", "IsAddTapGestureRecognizer_Tapped"}
                };
                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Publishes a request for the statistics view; only a subscriber to "ItemSelected" acts on
        /// it.
        /// </summary>
        private void IsStatisticTapGestureRecognizer_Tapped(object sender, EventArgs e)
		{

			try
			{
                MessagingCenter.Send(new Item { ItemType = ItemType.GDPRStatisticSelected}, "ItemSelected");
			}
			catch (Exception ex)
			{
				var attributes = new Dictionary<string, string> {
					{"Class", "GDPRAppsOfUserPage"},
					{"Method", "IsStatisticTapGestureRecognizer_Tapped"}
				};
				Insights.Report(ex, attributes, Insights.Severity.Warning);
			}
		}


        /// <summary>
        /// Turns a row tap into an Item of type GDPRAppSelected carrying the chosen GDPRUser and
        /// publishes it on "ItemSelected".
        /// </summary>
        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The selection is cleared on both the normal and the failure path, so the row does
            // not stay highlighted and can be tapped again.
            try
            {
                // Clearing SelectedItem raises ItemSelected again with null; the null check makes
                // that second call do nothing.
                var item = e.SelectedItem as GDPRUser;
                if (item != null)
                {
                    MessagingCenter.Send(new Item { ItemType = ItemType.GDPRAppSelected, gdprUserItem = item }, "ItemSelected");
                    ((ListView)sender).SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                ((ListView)sender).SelectedItem = null;
                var attributes = new Dictionary<string, string> {
                    {"Class", "GDPRAppsOfUserPage"},
                    {"Method", "ListView_ItemSelected"}
                };
                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
            

        }

        #endregion
    }
}
