/*
 * Search page for app connections: the search bar asks the data service to filter connections, and
 * the list shows the service's shared ConnectionsFilteredBySearchString collection. OnAppearing
 * attaches the selection handler and the collection and resets the search; OnDisappearing detaches
 * both, so subscribe and unsubscribe stay paired across repeated visits. The constructor, both
 * lifecycle methods and both handlers wrap their work in try/catch and report exceptions to
 * Insights as warnings, tagged with class and method names.
 */
using System;
using System.Collections.Generic;
using Xamarin;
using Xamarin.Forms;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using CyvaLix.Cells;
using Acr.UserDialogs;

namespace CyvaLix.Pages.ConnectionPages
{
	public class SearchConnectionsPage : ContentPage
	{
		ListView _listView;
		SearchBar _searchBar;
		protected override void OnAppearing()
		{
			try
			{
				base.OnAppearing ();

				// Subscribed here rather than in the constructor so the matching removal in
				// OnDisappearing keeps the handler attached once per visit.
				_listView.ItemSelected += ListView_ItemSelected;

				_listView.ItemsSource = App.DataService.ConnectionsFilteredBySearchString;

				_searchBar.Focus();
				_searchBar.Text = string.Empty;

				// The shared collection is emptied after binding, so results from an earlier
				// search never show when the page returns.
				App.DataService.ConnectionsFilteredBySearchString.Clear ();
			}
			catch (Exception ex)
			{
				var properties = new Dictionary<string, string> {
					{ "Class", "SearchConnectionsPage" },
					{ "Method", "OnAppearing" },
				};
				Insights.Report (ex, properties, Xamarin.Insights.Severity.Warning);
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing ();

			try
			{
				_listView.ItemSelected -= ListView_ItemSelected;

				//Stop push to UI while hidden.
				_listView.ItemsSource = null;
			}
			catch (Exception ex)
			{
				var properties = new Dictionary<string, string> {
					{ "Class", "SearchConnectionsPage" },
					{ "Method", "OnDisappearing" },
				};
				Insights.Report (ex, properties, Xamarin.Insights.Severity.Warning);
			}
		}

		public SearchConnectionsPage ()
		{
			try
			{
				Title = AppResources.SearchConnectionsPageTitle;
				// Device.OnPlatform takes the iOS, Android and Windows Phone values in that order,
				// so only iOS gets the search icon.
				Icon = new FileImageSource { File = Device.OnPlatform ("ic_search_black_24.png", "", "")};
				BackgroundColor = Color.White;

				StackLayout layout = new StackLayout {
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};

				_searchBar = new SearchBar {
					Placeholder = AppResources.SearchConnectionsPageSearchBarPlaceholderText,
				};
				if (Device.OS.Equals (TargetPlatform.Android))
				{
					_searchBar.HeightRequest = 50;
				}
				_searchBar.SearchButtonPressed += _searchBar_SearchButtonPressed;
				layout.Children.Add(_searchBar);

				// The template is ConnectionCell, and ItemsSource stays unset until OnAppearing.
				_listView = new ListView {
					BindingContext = App.DataService,
					ItemTemplate = new DataTemplate (typeof(ConnectionCell)),
					HasUnevenRows = true,
					SeparatorVisibility = SeparatorVisibility.Default,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
				};
				layout.Children.Add(_listView);

				Content = layout;
			}
			catch (Exception ex)
			{
				var properties = new Dictionary<string, string> {
					{ "Class", "SearchConnectionsPage" },
					{ "Method", "SearchConnectionsPage" },
				};
				Insights.Report (ex, properties, Xamarin.Insights.Severity.Warning);
			}
		}

		public async void _searchBar_SearchButtonPressed (object sender, EventArgs e)
		{
			try
			{
				UserDialogs.Instance.ShowLoading(AppResources.SearchingMessage, MaskType.Black);

				// The handler only checks the returned flag; it never touches the list itself.
				var resultBool = await App.DataService.GetConnectionsFilteredBySearchString (_searchBar.Text);

				UserDialogs.Instance.HideLoading();

				// A false flag shows an error image for 2000 ms, after the loading mask is already
				// hidden.
				if(!resultBool)
				{
					UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ErrorSearchingMessages, 2000);
				}
			}
			catch(Exception ex)
			{

				// Hidden again here so a thrown search never leaves the black loading mask
				// covering the page.
				UserDialogs.Instance.HideLoading();

				var properties = new Dictionary<string, string> {
					{ "Class", "SearchConnectionsPage" },
					{ "Method", "_searchBar_SearchButtonPressed" },
				};
				Insights.Report (ex, properties, Xamarin.Insights.Severity.Warning);
			}
		}

		async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			try
			{
				// Null, raised when the selection is cleared below, and items that are not
				// AppConnection return early.
				var connection = e.SelectedItem as AppConnection;
				if(connection == null)
				{
					return;
				}

				// MainPage listens for "ItemSelected" and opens the connected app; only the
				// connection Id is passed on.
				MessagingCenter.Send(new Item {ItemType = ItemType.AppConnection, Id=connection.Id}, "ItemSelected");

				//Clear selection
				((ListView)sender).SelectedItem = null;
			}
			catch(Exception ex)
			{
				//Clear selection
				((ListView)sender).SelectedItem = null;

				var properties = new Dictionary<string, string> {
					{ "Class", "SearchConnectionsPage" },
					{ "Method", "ListView_ItemSelected" },
				};
				Insights.Report (ex, properties, Xamarin.Insights.Severity.Warning);
			}
		}
	}
}
