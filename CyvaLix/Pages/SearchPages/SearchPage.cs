/*
 * Builds a search form page and runs a filtered content search from its choices. The constructor
 * lays out a grid with a table of input cells and a search button; OnAppearing then loads the
 * app's categories once, and changing the network loads them again. Pickers map display text to
 * ids through three dictionaries, so each label shown in a cell must stay a key in its dictionary
 * for the lookups in the search handler to find it. The location switch inserts or removes three
 * extra cells, and the current-location switch and address entry both feed the shared
 * search-center coordinates. On search, the chosen options are turned into ids and coordinates,
 * sent to the data service, and any results are pushed as a new page through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using CyvaLix.Views;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace CyvaLix.Pages.SearchPages
{
    public class SearchPage : ContentPage
    {
		/// <summary>
		/// Starts as an empty list, so the constructor builds only the "all categories" entry;
		/// GetAppCategories replaces it with the fetched list.
		/// </summary>
		private List<Category> _categories = new List<Category>();
		private bool _firstRun = true;
		private bool _allowedToDisplayNetworksPicker = true;
		private bool _allowedToDisplayCategoriesPicker = true;
		private bool _allowedToDisplaySubcategoriesPicker = true;
		/// <summary>
		/// Never assigned in this class, so it stays false: the network row is left out of the
		/// table and FilterByLocation_Toggled shifts its insert positions by one.
		/// </summary>
		private bool networkToSearchViewVisible;

		private EntryWithTitleLabelAndBottomLine _searchStringView;
		private LabelWithTitleLabelAndBottomLine _networkToSearchView;
		private EntryWithTitleLabelAndBottomLine _addressView;
		private EntryWithTitleLabelAndBottomLine _radiusView;
		private LabelWithTitleLabelAndBottomLine _categoryView;
		private LabelWithTitleLabelAndBottomLine _subcategoryView;

		/// <summary>
		/// Maps each network label shown in the action sheet to the network id sent to the data
		/// service.
		/// </summary>
		private Dictionary<string, int> _networksToSearch;
		/// <summary>
		/// A null value stands for "all categories" and is passed on to the search as a null
		/// category id.
		/// </summary>
		private Dictionary<string, int?> _categoriesToSearch;
		private Dictionary<string, int?> _subcategoriesToSearch;
		private Color _themingColor;

		/// <summary>
		/// Shared search center, set either from the device position or by geocoding the typed
		/// address.
		/// </summary>
		private double _latitudeOfSearchCenter;
		private double _longitudeOfSearchCenter;

		private CustomSwitchCell _useCurrentLocationCell;
		private TableView _tableView;
		private CustomSwitchCell _filterByLocationCell;
		private ViewCell _addressViewCell;
		private ViewCell _radiusViewCell;

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Categories are fetched only on the first appearance; after that they are fetched
			// again only when the network choice changes.
			if (_firstRun)
			{
				GetAppCategories();

				_firstRun = false;
			}
		}

		/// <summary>
		/// Fetches categories for the selected network off the UI thread, rebuilds the category map
		/// with "all categories" first, then resets the category label and the subcategory list on
		/// the main thread.
		/// </summary>
		private async Task GetAppCategories()
		{
			try
			{
				await Task.Run(async () =>
				{
					// Runs inside Task.Run, so the loading dialog has to be shown through the main
					// thread.
					Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage, MaskType.Black));

					var networkToSearchId = 0;
					// The network key stays 0 when the picker text is not among the networks; the
					// same value is sent to the data service as the network id.
					_networksToSearch.TryGetValue(_networkToSearchView.Detail.Text, out networkToSearchId);

					// A null result leaves the current categories and pickers as they are.
					var categories = await App.DataService.GetAppCategories(networkToSearchId);

					if (categories != null)
					{
						_categories = categories;

						// Dictionary.Add throws on a duplicate key, so two categories with the
						// same name raise an exception here, which the catch below reports.
						_categoriesToSearch.Clear();
						_categoriesToSearch.Add(AppResources.AllCategories, null);

						if (categories != null)
							foreach (var category in categories)
								_categoriesToSearch.Add(category.Name, category.Id);

						Device.BeginInvokeOnMainThread(() =>
						{
							_categoryView.Detail.Text = AppResources.AllCategories;

							// With "all categories" selected, this leaves the subcategory map
							// holding only its "all" entry.
							CategoryView_SelectedIndexChanged();
						});
					}
				});
			}
			catch (Exception ex)
			{
				var data = new Dictionary<string, string>();
				data.Add("Class", "SearchPage");
				data.Add("Method", "GetAppCategories");
				Insights.Report(ex, data, Insights.Severity.Warning);
			}

			// Placed after the try/catch so the loading dialog is hidden on both success and
			// failure.
			Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.HideLoading());
		}

		public SearchPage()
		{
			try
			{
				Title = AppResources.SearchPageTitle;
				// The first argument applies on iOS, so only iOS gets a tab icon; the other
				// platforms get an empty string.
				Icon = Device.OnPlatform("ic_search_black_24.png", "", "");

				BackgroundColor = Color.White;

				// Falls back to black when the app defines no main color; every title, switch and
				// the search button use this color.
				_themingColor = string.IsNullOrWhiteSpace(App.DataService.CurrentApp.MainColor)
					? Color.Black
					: Color.FromHex(App.DataService.CurrentApp.MainColor);

				var grid = new Grid
				{
					RowSpacing = 0,
					RowDefinitions =
					{
						// 0 - top
						new RowDefinition {Height = new GridLength(15)},

						// 1 - content
						new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},

						// 2 - spacing
						new RowDefinition {Height = new GridLength(22, GridUnitType.Absolute)},

						// 3 - search button
						new RowDefinition
						{
							Height = new GridLength(Device.OnPlatform(40, 60, 60), GridUnitType.Absolute)
						},

						// 4 - space
						new RowDefinition {Height = new GridLength(22, GridUnitType.Absolute)}
					}
				};

				_searchStringView = new EntryWithTitleLabelAndBottomLine(true)
				{
					Title = {Text = AppResources.EnterSearchString, TextColor = _themingColor},
					Detail = {TextColor = Color.DimGray},
					Margin = new Thickness(30, 5, 00, 5)
				};

				var searchStringViewCell = new ViewCellWithoutSelectionColor {View = _searchStringView};
				searchStringViewCell.Tapped += (sender, args) => _searchStringView.Detail.Focus();

				// Ids by label: app connections 0, this app's content 4, current app connections
				// 1, all apps 2, favorites 3.
				_networksToSearch = new Dictionary<string, int>
				{
					{$"{AppResources.AppConnections} Ralvevo", 0},
					{$"{AppResources.SearchContentOfApp} {App.DataService.CurrentApp.Title}", 4}
				};

				// add the name of the current app, if it isn't the same as the main app
				if (!App.DataService.CurrentAppEqualsMainApp)
					_networksToSearch.Add($"{AppResources.AppConnections} {App.DataService.CurrentApp.Title}", 1);
				
				_networksToSearch.Add(AppResources.AllM1Apps, 2);

				if (App.DataService.SignedInAsRegisteredUser)
					_networksToSearch.Add(AppResources.MyFavoriteApps, 3);

				// The initial text is the label whose id is 0, so a search without a network
				// choice uses network 0.
				_networkToSearchView = new LabelWithTitleLabelAndBottomLine(false)
				{
					Title = {Text = AppResources.ChooseNetworkToSearch, TextColor = _themingColor},
					Detail =
					{
						Text = _networksToSearch.FirstOrDefault(x => x.Value == 0).Key,
						TextColor = Color.DimGray
					},
					Margin =
						new Thickness(30, 5, 00, 5)
				};

				var networkToSearchViewCell = new ViewCellWithoutSelectionColor {View = _networkToSearchView};
				networkToSearchViewCell.Tapped += NetworkToSearchViewCell_Tapped;

				_filterByLocationCell = new CustomSwitchCell(_themingColor)
				{
					Text = AppResources.Location
				};
				_filterByLocationCell.On.Toggled += FilterByLocation_Toggled;

				_useCurrentLocationCell = new CustomSwitchCell(_themingColor)
				{
					Text = AppResources.UseCurrentLocation
				};
				_useCurrentLocationCell.On.Toggled += UseCurrentLocation_Toggled;

				_addressView = new EntryWithTitleLabelAndBottomLine(true)
				{
					Title = {Text = AppResources.AddressEntry, TextColor = _themingColor},
					Detail = {TextColor = Color.DimGray},
					Margin = new Thickness(30, 5, 00, 5)
				};
				_addressView.Detail.TextChanged += AddressView_TextChanged;

				_addressViewCell = new ViewCellWithoutSelectionColor {View = _addressView};
				_addressViewCell.Tapped += (sender, args) => _addressView.Detail.Focus();

				_radiusView = new EntryWithTitleLabelAndBottomLine(true)
				{
					Title = {Text = AppResources.Radius, TextColor = _themingColor},
					Detail =
					{
						Keyboard = Keyboard.Numeric,
						Text = "5",
						TextColor = Color.DimGray
					},
					Margin = new Thickness(30, 5, 00, 5)
				};

				_radiusViewCell = new ViewCellWithoutSelectionColor {View = _radiusView};
				_radiusViewCell.Tapped += (sender, args) => _radiusView.Detail.Focus();

				// _categories is still empty at this point, so only the "all categories" entry is
				// added; the loop fills in nothing until GetAppCategories runs.
				_categoriesToSearch = new Dictionary<string, int?> {{AppResources.AllCategories, null}};

				if (_categories != null && _categories.Any())
					foreach (var category in _categories)
						_categoriesToSearch.Add(category.Name, category.Id);

				_categoryView = new LabelWithTitleLabelAndBottomLine(false)
				{
					Title = {Text = AppResources.CategoryToFilterBy, TextColor = _themingColor},
					Detail =
					{
						Text = AppResources.AllCategories,
						TextColor = Color.DimGray
					},
					Margin = new Thickness(30, 5, 00, 5)
				};

				var categoryViewCell = new ViewCellWithoutSelectionColor {View = _categoryView};
				// Choosing a category rebuilds the subcategory map for it; cancelling or
				// dismissing the sheet leaves the selection unchanged.
				categoryViewCell.Tapped += async (sender, args) =>
					{
						var result = await DisplayActionSheet(AppResources.ActionSheetGenericTitle,
							AppResources.Cancel,
							null, _categoriesToSearch.Keys.ToArray());

						if (string.IsNullOrEmpty(result) || result.Equals(AppResources.Cancel))
							return;

						_categoryView.Detail.Text = result;

						CategoryView_SelectedIndexChanged();
					};

				// Holds only the "all" entry until a category is chosen;
				// CategoryView_SelectedIndexChanged rebuilds it.
				_subcategoriesToSearch = new Dictionary<string, int?> {{AppResources.AllCategories, null}};

				_subcategoryView = new LabelWithTitleLabelAndBottomLine(true)
				{
					Title = {Text = AppResources.SubcategoryToFilterBy, TextColor = _themingColor},
					Detail =
					{
						Text = AppResources.AllCategories,
						TextColor = Color.DimGray
					},
					Margin = new Thickness(30, 5, 00, 5)
				};

				var subcategoryViewCell = new ViewCellWithoutSelectionColor { View = _subcategoryView };
				subcategoryViewCell.Tapped += async (sender, args) =>
				{
					var result = await DisplayActionSheet(AppResources.ActionSheetGenericTitle,
						AppResources.Cancel,
						null, _subcategoriesToSearch.Keys.ToArray());

					if (string.IsNullOrEmpty(result) || result.Equals(AppResources.Cancel))
						return;

					_subcategoryView.Detail.Text = result;
				};

				// On Android the bottom lines of the input rows are made transparent.
				if (Device.RuntimePlatform.Equals("Android"))
				{
					_searchStringView.BottomLine.BackgroundColor = Color.Transparent;

					if (networkToSearchViewVisible)
						_networkToSearchView.BottomLine.BackgroundColor = Color.Transparent;
					
					_addressView.BottomLine.BackgroundColor = Color.Transparent;
					_radiusView.BottomLine.BackgroundColor = Color.Transparent;
					_categoryView.BottomLine.BackgroundColor = Color.Transparent;
					_subcategoryView.BottomLine.BackgroundColor = Color.Transparent;
				}

				_tableView = new TableViewWithoutSeparatorLines(new TableRoot());

				// The cell order set here fixes the indexes FilterByLocation_Toggled inserts at,
				// so changing the order means changing those numbers too.
				if (networkToSearchViewVisible)
				{
					_tableView.Root.Add(new TableSection
					{
						searchStringViewCell,
						networkToSearchViewCell,
						_filterByLocationCell,
						categoryViewCell,
						subcategoryViewCell
					});
				}
				else
				{
					_tableView.Root.Add(new TableSection
					{
						searchStringViewCell,
						_filterByLocationCell,
						categoryViewCell,
						subcategoryViewCell
					});
				}

				// Row 1 of the grid is the star-sized content row; the button goes in the
				// fixed-height row 3.
				grid.Children.Add(_tableView, 0, 1);

				var searchButton = new Button
				{
					Text = AppResources.SearchButton,
					TextColor = Color.White,
					FontSize = 12,
					BackgroundColor = _themingColor,
					BorderColor = _themingColor,
					BorderRadius = 5,
					WidthRequest = 250,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.Center
				};
				searchButton.Clicked += SearchButton_Clicked;

				grid.Children.Add(searchButton, 0, 3);

				Content = grid;
			}
			catch (Exception ex)
			{
				var data = new Dictionary<string, string>();
				data.Add("Class", "SearchPage");
				data.Add("Method", "SearchPage");
				Insights.Report(ex, data, Insights.Severity.Warning);
			}
		}

		/// <summary>
		/// Shows the network labels in an action sheet; a real choice updates the label and fetches
		/// categories for that network again.
		/// </summary>
		private async void NetworkToSearchViewCell_Tapped(object sender, EventArgs e)
		{
			try
			{
				var result = await DisplayActionSheet(AppResources.ActionSheetGenericTitle,
					AppResources.Cancel,
					null, _networksToSearch.Keys.ToArray());

				if (string.IsNullOrEmpty(result) || result.Equals(AppResources.Cancel))
					return;

				_networkToSearchView.Detail.Text = result;

				NetworkToSearchView_SelectedIndexChanged();
			}
			catch (Exception ex)
			{
				var data = new Dictionary<string, string>();
				data.Add("Class", "SearchPage");
				data.Add("Method", "NetworkToSearchViewCell_Tapped");
				Insights.Report(ex, data, Insights.Severity.Warning);
			}
		}

		/// <summary>
		/// Turning the switch on fills the address field from the device position; any failure
		/// turns the switch back off, which runs this handler again with false and re-enables the
		/// address entry.
		/// </summary>
		private async void UseCurrentLocation_Toggled(object sender, ToggledEventArgs e)
		{
			if (e.Value)
			{
				try
				{
					UserDialogs.Instance.ShowLoading(AppResources.FetchingLocationMessage, MaskType.Black);

					// If location services are off, the loading dialog is closed and the switch is
					// reset without requesting a position.
					if (!CrossGeolocator.Current.IsGeolocationEnabled)
					{
						UserDialogs.Instance.HideLoading();
						UserDialogs.Instance.ShowImage(App.ErrorImage,
							AppResources.LocationServiceTurnedOffMessage,
							2000);

						_useCurrentLocationCell.On.IsToggled = false;
					}
					else
					{
						var locator = CrossGeolocator.Current;
						// Accuracy is given in meters, and the position request below gives up
						// after 20 seconds.
						locator.DesiredAccuracy = 100;

						var position =
							await
								locator.GetPositionAsync(TimeSpan.FromSeconds(20));

						if (position != null)
						{
							// Reverse geocoding uses only the first address returned; no address
							// counts as an error.
							var address =
								(await
									locator.GetAddressesForPositionAsync(position))
									.FirstOrDefault();

							if (address != null)
							{
								// The entry is disabled while its text is set so
								// AddressView_TextChanged ignores this change and does not turn
								// the switch off again.
								_addressView.Detail.IsEnabled = false;
								// For example a street "Main St", locality "Springfield" and
								// country "USA" give "Main St, Springfield, USA".
								_addressView.Detail.Text = $"{address.Thoroughfare}, {address.Locality}, {address.CountryName}";
								_latitudeOfSearchCenter = position.Latitude;
								_longitudeOfSearchCenter = position.Longitude;
								_addressView.Detail.IsEnabled = true;

								UserDialogs.Instance.HideLoading();
							}
							else
							{
								UserDialogs.Instance.HideLoading();
								await Task.Delay(500);
								UserDialogs.Instance.ShowImage(App.ErrorImage,
									AppResources.ThereWasAnErrorMessage,
									2000);

								_useCurrentLocationCell.On.IsToggled = false;
							}
						}
						else
						{
							UserDialogs.Instance.HideLoading();
							await Task.Delay(500);
							UserDialogs.Instance.ShowImage(App.ErrorImage,
								AppResources.ThereWasAnErrorMessage,
								2000);

							_useCurrentLocationCell.On.IsToggled = false;
						}
					}
				}
				catch (Exception ex)
				{
					var data = new Dictionary<string, string>();
					data.Add("Class", "SearchPage");
					data.Add("Method", "UseCurrentLocation_Toggled");
					Insights.Report(ex, data, Insights.Severity.Warning);

					UserDialogs.Instance.HideLoading();
					await Task.Delay(200);
					UserDialogs.Instance.ShowImage(App.ErrorImage,
						AppResources.ThereWasAnErrorMessage,
						2000);

					_useCurrentLocationCell.On.IsToggled = false;
				}
			}
			else
			{
				// Turning the switch off makes the address entry usable again.
				_addressView.Detail.IsEnabled = true;
			}
		}

		/// <summary>
		/// Shows the current-location, address and radius cells right after the location switch
		/// when it is on, and removes them when it is off.
		/// </summary>
		private void FilterByLocation_Toggled(object sender, ToggledEventArgs e)
		{
			var index = 0;

			// Without the network row every cell sits one place higher: search string 0, location
			// switch 1, so the new cells go in at 2, 3 and 4 rather than 3, 4 and 5.
			if (!networkToSearchViewVisible)
				index = 1;

			try
			{
				var tableSection = _tableView.Root.FirstOrDefault();

				if (tableSection != null)
				{
					if (e.Value)
					{
						// The Contains checks keep a cell from being added twice or removed when
						// it is not in the section.
						if (!tableSection.Contains(_useCurrentLocationCell))
							tableSection.Insert(3 - index, _useCurrentLocationCell);

						if (!tableSection.Contains(_addressViewCell))
							tableSection.Insert(4 - index, _addressViewCell);

						if (!tableSection.Contains(_radiusViewCell))
							tableSection.Insert(5 - index, _radiusViewCell);
					}
					else
					{
						if (tableSection.Contains(_useCurrentLocationCell))
							tableSection.Remove(_useCurrentLocationCell);

						if (tableSection.Contains(_addressViewCell))
							tableSection.Remove(_addressViewCell);

						if (tableSection.Contains(_radiusViewCell))
							tableSection.Remove(_radiusViewCell);
					}
				}
			}
			catch (Exception ex)
			{
				var data = new Dictionary<string, string>();
				data.Add("Class", "SearchPage");
				data.Add("Method", "FilterByLocation_Toggled");
				Insights.Report(ex, data, Insights.Severity.Warning);
			}
		}

		/// <summary>
		/// A user edit to the address turns current location off, so the search geocodes the typed
		/// address instead of using the device position.
		/// </summary>
		private void AddressView_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				// While current location is writing the address, the entry is disabled, so that
				// change does not reach this branch.
				if (_addressView.Detail.IsEnabled)
					_useCurrentLocationCell.On.IsToggled = false;
			}
			catch (Exception ex)
			{
				var data = new Dictionary<string, string>();
				data.Add("Class", "SearchPage");
				data.Add("Method", "AddressView_TextChanged");
				Insights.Report(ex, data, Insights.Severity.Warning);
			}
		}

		/// <summary>
		/// Rebuilds the subcategory map from the selected category and resets the subcategory label
		/// to "all".
		/// </summary>
		private void CategoryView_SelectedIndexChanged()
		{
			try
			{
				int? selectedCategoryId = null;
				// If the label text is not a key, the out value is null and the map keeps only its
				// "all" entry.
				_categoriesToSearch.TryGetValue(_categoryView.Detail.Text, out selectedCategoryId);

				_subcategoriesToSearch.Clear();
				_subcategoriesToSearch.Add(AppResources.AllCategories, null);

				if (selectedCategoryId != null)
				{
					// Finds the full category by id in the fetched list to read its subcategories;
					// a category with none also leaves only "all".
					var selectedCategory = _categories.FirstOrDefault(x => x.Id.Equals(selectedCategoryId));

					if (selectedCategory?.Subcategories != null)
					{
						foreach (var subcategory in selectedCategory.Subcategories)
							_subcategoriesToSearch.Add(subcategory.Name, subcategory.Id);
					}
				}

				_subcategoryView.Detail.Text = AppResources.AllCategories;
			}
			catch (Exception ex)
			{
				var data = new Dictionary<string, string>();
				data.Add("Class", "SearchPage");
				data.Add("Method", "CategoryView_SelectedIndexChanged");
				Insights.Report(ex, data, Insights.Severity.Warning);
			}
		}

		private void NetworkToSearchView_SelectedIndexChanged()
		{
			GetAppCategories();
		}

		/// <summary>
		/// Collects every filter into ids and coordinates, calls the filtered content search, and
		/// shows results, a no-results alert or an error image.
		/// </summary>
		private async void SearchButton_Clicked(object sender, EventArgs e)
		{
			try
			{
				var filterByLocationFromAddress = false;

				// The address is geocoded only when location filtering is on, current location is
				// off and the address is not blank.
				if (_filterByLocationCell.On.IsToggled &&
					!_useCurrentLocationCell.On.IsToggled &&
					!string.IsNullOrWhiteSpace(_addressView.Detail.Text))
				{
					// if filtering by location and typing in an address, convert the address into coordinates
					UserDialogs.Instance.ShowLoading(AppResources.FetchingLocationMessage, MaskType.Black);

					var geocoder = new Geocoder();
					var locations = (await geocoder.GetPositionsForAddressAsync(_addressView.Detail.Text)).ToList();

					// The first geocoded position becomes the search center; with none, an error
					// image is shown and the search still runs without a location filter.
					if (locations != null && locations.Any())
					{
						_longitudeOfSearchCenter = locations.First().Longitude;
						_latitudeOfSearchCenter = locations.First().Latitude;

						filterByLocationFromAddress = true;
						UserDialogs.Instance.HideLoading();
					}
					else
					{
						UserDialogs.Instance.HideLoading();
						await Task.Delay(200);
						UserDialogs.Instance.ShowImage(App.ErrorImage,
							AppResources.ThereWasAnErrorMessage,
							2000);
					}
				}

				UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage, MaskType.Black);

				var searchString = _searchStringView.Detail.Text;

				var networkToSearchId = 0;
				double? latitudeCenter = null;
				double? longitudeCenter = null;
				double? radius = null;
				int? categoryId = null;
				int? subcategoryId = null;

				// An unknown network label leaves the id at 0.
				_networksToSearch.TryGetValue(_networkToSearchView.Detail.Text, out networkToSearchId);

				// Location filters are sent only when a center was actually found, from the device
				// or from the typed address; otherwise latitude, longitude and radius stay null.
				if (_filterByLocationCell.On.IsToggled && (_useCurrentLocationCell.On.IsToggled || filterByLocationFromAddress))
				{
					latitudeCenter = _latitudeOfSearchCenter;
					longitudeCenter = _longitudeOfSearchCenter;

					double radiusToUse = 5;

					// double.TryParse sets its out value to 0 on failure, so the default of 5 is
					// assigned again and written back to the field; an entry of "abc" is searched
					// with radius 5 and shows "5".
					if (!double.TryParse(_radiusView.Detail.Text, out radiusToUse))
					{
						_radiusView.Detail.Text = "5";
						radiusToUse = 5;
					}

					radius = radiusToUse;
				}

				// When the label is not a key, or it is the "all" entry, the category id stays
				// null; the subcategory lookup below works the same way.
				_categoriesToSearch.TryGetValue(_categoryView.Detail.Text, out categoryId);

				_subcategoriesToSearch.TryGetValue(_subcategoryView.Detail.Text, out subcategoryId);
				
				var items = await App.DataService.GetFilteredContent(networkToSearchId, searchString, latitudeCenter, longitudeCenter,
					radius,
					categoryId, subcategoryId);

				UserDialogs.Instance.HideLoading();
				await Task.Delay(200);

				// A null result is treated as an error, an empty one as no matches, and anything
				// else opens a results page.
				if (items == null)
					UserDialogs.Instance.ShowImage(App.ErrorImage,
						AppResources.ThereWasAnErrorMessage,
						2000);
				else if (items.Any())
				{
					var searchResultsPage = new SearchTabbedPage(items);

					// The results page is not pushed here; it is sent as a "PushNewPage" message
					// with this page as the sender.
					MessagingCenter.Send<ContentPage, object>(this, "PushNewPage", searchResultsPage);
				}
				else
					await DisplayAlert("", AppResources.NoContentFoundForThisCriteria, AppResources.OkMessage);
			}
			catch (Exception ex)
			{
				var data = new Dictionary<string, string>();
				data.Add("Class", "SearchPage");
				data.Add("Method", "SearchButton_Clicked");
				Insights.Report(ex, data, Insights.Severity.Warning);

				UserDialogs.Instance.HideLoading();
				await Task.Delay(200);
				UserDialogs.Instance.ShowImage(App.ErrorImage,
					AppResources.ThereWasAnErrorMessage,
					2000);
			}
		}
	}
}
