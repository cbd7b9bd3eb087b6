/*
 * Builds a read-only profile screen and refills it from the data service each time it appears. The
 * constructor lays out a themed header with the username and a circular photo, a section label,
 * and five title/detail fields plus a password button. It keeps in fields the views it must update
 * later. OnAppearing starts FetchUserprofile, which shows a loading dialog and writes the fetched
 * profile into those views. On failure it asks the user to retry or go back. The edit toolbar item
 * and the password button do not navigate themselves: each sends an Item of a matching type as an
 * "ItemSelected" message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin;
using Xamarin.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Acr.UserDialogs;
using CyvaLix.Resources;
using CyvaLix.DataObjects;
using CyvaLix.Views;

namespace CyvaLix.Pages.UserPages
{
	public class UserProfilePage : ContentPage
	{
		#region Fields

		/// <summary>
		/// These views are created in the constructor and rewritten by FetchUserprofile, so the
		/// fetch depends on the constructor having assigned them first.
		/// </summary>
		private LabelWithTitleLabelAndBottomLine _yearOfBirthView;
		private LabelWithTitleLabelAndBottomLine _genderView;
		private LabelWithTitleLabelAndBottomLine _emailView;
		private LabelWithTitleLabelAndBottomLine _lastNameView;
		private LabelWithTitleLabelAndBottomLine _firstNameView;
		private CachedImage _profileImage;
		private CachedImage _changeProfileImageImage;
		private Label _usernameLabel;
		/// <summary>
		/// Starts as an empty profile so the constructor's bindings have values to read, and is
		/// replaced by each successful fetch.
		/// </summary>
		private UserProfile _userProfile;

		#endregion

		#region Overrides

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// This runs on every appearance, so the page reloads the profile whenever it becomes
			// visible again, for example after a page pushed on top of it is popped.
			FetchUserprofile();
		}

		#endregion

		#region Methods

		private async void FetchUserprofile()
		{
			try
			{
				UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);
				UserProfile userProfile = await App.DataService.GetUserProfile();
				// A null profile is handled like an exception. The loading dialog is hidden before
				// the alert, and choosing Go Back pops this page off the navigation stack.
				if (userProfile == null)
				{
					UserDialogs.Instance.HideLoading();
					//Display alert that fetching information failed and ask if the user wants to retry
					var retry = await DisplayAlert(AppResources.ErrorFetchingUserProfile, AppResources.DoYouWantToRetry, AppResources.Retry, AppResources.GoBack);
					//If the user chooses Retry..
					if (retry)
					{
						//..try again!
						FetchUserprofile();
						// Retry calls this method again, which shows the loading dialog anew. The
						// return ends this run before the HideLoading below, leaving the new run
						// to hide it.
						return;
					}
					else
					{
						//..else pop back the page!
						await Navigation.PopAsync();
					}
				}
				else
				{
					_userProfile = userProfile;
					_yearOfBirthView.Detail.Text = userProfile.YearOfBirth.ToString() ?? string.Empty;
					// Gender's numeric value is used as a position in App.Genders, and that
					// entry's key is shown; a value of 1, for example, shows the key of the second
					// entry.
					_genderView.Detail.Text = App.Genders.ElementAt((int)userProfile.Gender).Key ?? string.Empty;
					_emailView.Detail.Text = userProfile.Email ?? string.Empty;
					_lastNameView.Detail.Text = userProfile.LastName ?? string.Empty;
					_firstNameView.Detail.Text = userProfile.FirstName ?? string.Empty;
					_profileImage.Source = userProfile.ProfileImageUrl ?? string.Empty;
					_usernameLabel.Text = userProfile.Username ?? string.Empty;
					// The add-image icon sits over the profile image. It shows only when the image
					// URL is null, empty or whitespace, and any other URL hides it.
					_changeProfileImageImage.IsVisible = string.IsNullOrWhiteSpace(userProfile.ProfileImageUrl);
				}
				UserDialogs.Instance.HideLoading();
			}
			catch (Exception ex)
			{
				UserDialogs.Instance.HideLoading();
				//Display alert that fetching information failed and ask if the user wants to retry
				var retry = await DisplayAlert(AppResources.ErrorFetchingUserProfile, AppResources.DoYouWantToRetry, AppResources.Retry, AppResources.GoBack);
				//If the user chooses Retry..
				if (retry)
				{
					//..try again!
					FetchUserprofile();
					return;
				}
				else
				{
					//..else pop back the page!
					await Navigation.PopAsync();
				}
				// Reached only when the user chooses Go Back, because the Retry branch returns
				// first.
				Insights.Report(ex, new Dictionary<string, string> { { "Class", "UserProfilePage" }, { "Method", "FetchUserprofile" } });
			}
		}

		#endregion

		#region Constructors

		public UserProfilePage(Item item)
		{
			// Gives the initial bindings below a profile to read from before any fetch has run.
			_userProfile = new UserProfile();

			try
			{
				#region Init

				//Set the title
				Title = item.Title;
				//Set the background color
				BackgroundColor = Color.White;

				// An empty MainColor falls back to black. This also tints the header, the field
				// titles and the password button, so they stay readable on the white page.
				Color themingColor = string.IsNullOrWhiteSpace(App.DataService.CurrentApp.MainColor) ? Color.Black : Color.FromHex(App.DataService.CurrentApp.MainColor);
				#region Add toolbaritems

				ToolbarItems.Add(new ToolbarItem(AppResources.UserProfilePageEditButtonTitle, "pencil_edit_button.png", EditToolbarItemClicked, ToolbarItemOrder.Primary, 0));

				#endregion

				#endregion

				// Three stacked rows: a 176-unit themed header, a 33-unit section-label strip, and
				// the field area, which takes the rest. The whole grid goes into a ScrollView so
				// the fields can scroll on short screens.
				Grid innerGrid = new Grid
				{
					RowSpacing = 0,
					RowDefinitions =
					{
						new RowDefinition{ Height = new GridLength (176, GridUnitType.Absolute) },
						new RowDefinition{ Height = new GridLength (33, GridUnitType.Absolute) },
						new RowDefinition{ Height = new GridLength (1, GridUnitType.Star) }
					}
				};

				#region Top Grid

				// The star rows share the height the 176-unit header leaves after the 24-unit name
				// row and the 95-unit image row. That leaves 176 - 119 = 57, split 8:18:31, so the
				// rows come out at exactly 8, 18 and 31 units.
				Grid topGrid = new Grid
				{
					BackgroundColor = themingColor,
					RowSpacing = 0,
					RowDefinitions =
					{
						new RowDefinition{ Height = new GridLength (8, GridUnitType.Star) },
						new RowDefinition{ Height = new GridLength (24, GridUnitType.Absolute) }, //Name
						new RowDefinition{ Height = new GridLength (18, GridUnitType.Star) },
						new RowDefinition{ Height = new GridLength (95, GridUnitType.Absolute) }, //ProfileImage
						new RowDefinition{ Height = new GridLength (31, GridUnitType.Star) }
					}
				};

				_usernameLabel = new Label
				{
					Text = _userProfile.Username,
					TextColor = Color.White,
					FontSize = 18,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.FillAndExpand,
					VerticalTextAlignment = TextAlignment.Center
				};
				topGrid.Children.Add(_usernameLabel, 0, 1);

				// The oval, the profile image and the add-image icon all share row 3. In a Grid,
				// later children draw over earlier ones, so the oval sits behind, the photo covers
				// it and the icon lies on top.
				CachedImage ovalImage = new CachedImage
				{
					HeightRequest = 95,
					WidthRequest = 95,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					DownsampleToViewSize = true,
					DownsampleUseDipUnits = true,
					Source = "oval95.png"
				};

				topGrid.Children.Add(ovalImage, 0, 3);

				_profileImage = new CachedImage
				{
					HeightRequest = 95,
					WidthRequest = 95,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					DownsampleToViewSize = true,
					DownsampleUseDipUnits = true,
					Source = _userProfile.ProfileImageUrl,
					TransformPlaceholders = true
				};
				// Crops the loaded image to a circle matching the 95-unit oval, and crops its
				// placeholders too because TransformPlaceholders is set.
				_profileImage.Transformations.Add(new CircleTransformation());
				topGrid.Children.Add(_profileImage, 0, 3);

				_changeProfileImageImage = new CachedImage
				{
					HeightRequest = 31,
					WidthRequest = 35,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					Source = "image_add_button.png"
				};

				topGrid.Children.Add(_changeProfileImageImage, 0, 3);

				innerGrid.Children.Add(topGrid, 0, 0);

				#endregion

				// Star widths 30:290 give the left column 30/320 of the width, the same indent
				// bottomGrid uses; on a 320-unit-wide screen that is exactly 30 units.
				Grid solidGrid = new Grid
				{
					BackgroundColor = Color.FromHex("#f9f9f9"),
					ColumnSpacing = 0,
					ColumnDefinitions =
					{
						new ColumnDefinition{ Width = new GridLength (30, GridUnitType.Star) },
						new ColumnDefinition{ Width = new GridLength (290, GridUnitType.Star) },
					}
				};

				Label userInformationLabel = new Label
				{
					Text = AppResources.UserProfilePagesUserInformationLabel,
					TextColor = Color.FromHex("#3c3c3c"),
					FontSize = 14,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Start
				};

				solidGrid.Children.Add(userInformationLabel, 1, 0);

				innerGrid.Children.Add(solidGrid, 0, 1);

				#region Bottom Grid

				// Odd rows hold the five fields and even rows are gaps. Row 11 holds the password
				// button, whose height depends on the platform: 40 on iOS, 60 on Android and
				// Windows Phone.
				Grid bottomGrid = new Grid
				{
					RowSpacing = 0,
					RowDefinitions =
					{
						new RowDefinition{ Height = new GridLength (15, GridUnitType.Absolute) },
						new RowDefinition{ Height = new GridLength (38, GridUnitType.Absolute) }, //Name
						new RowDefinition{ Height = new GridLength (22, GridUnitType.Absolute) },
						new RowDefinition{ Height = new GridLength (38, GridUnitType.Absolute) }, //LastName
						new RowDefinition{ Height = new GridLength (22, GridUnitType.Absolute) },
						new RowDefinition{ Height = new GridLength (38, GridUnitType.Absolute) }, //eMail
						new RowDefinition{ Height = new GridLength (22, GridUnitType.Absolute) },
						new RowDefinition{ Height = new GridLength (38, GridUnitType.Absolute) }, //Gender
						new RowDefinition{ Height = new GridLength (22, GridUnitType.Absolute) },
						new RowDefinition{ Height = new GridLength (38, GridUnitType.Absolute) }, //YearOfBirth
						new RowDefinition{ Height = new GridLength (35, GridUnitType.Absolute) },
						new RowDefinition{ Height = new GridLength (Device.OnPlatform(40, 60, 60), GridUnitType.Absolute) }, //PasswordButton
						new RowDefinition{ Height = new GridLength (33, GridUnitType.Absolute) }
					}
				};
				bottomGrid.ColumnSpacing = 0;
				bottomGrid.ColumnDefinitions.Add(new ColumnDefinition{ Width = new GridLength (30, GridUnitType.Star) });
				bottomGrid.ColumnDefinitions.Add(new ColumnDefinition{ Width = new GridLength (290, GridUnitType.Star) });

				// Each field tints its title with the theming colour and shows the empty profile's
				// values until FetchUserprofile overwrites Detail.
				_firstNameView = new LabelWithTitleLabelAndBottomLine(isEditor: false)
				{
					Title = { Text = AppResources.UserProfilePagesFirstNameTitle, TextColor = themingColor },
					Detail = { Text = _userProfile.FirstName }
				};
				bottomGrid.Children.Add(_firstNameView, 1, 1);

				_lastNameView = new LabelWithTitleLabelAndBottomLine(isEditor: false)
				{
					Title = { Text = AppResources.UserProfilePagesLastNameTitle, TextColor = themingColor },
					Detail = { Text = _userProfile.LastName }
				};
				bottomGrid.Children.Add(_lastNameView, 1, 3);

				_emailView = new LabelWithTitleLabelAndBottomLine(isEditor: false)
				{
					Title = { Text = AppResources.UserProfilePagesEMailAddressTitle, TextColor = themingColor },
					Detail = { Text = _userProfile.Email }
				};
				bottomGrid.Children.Add(_emailView, 1, 5);

				// At first this shows the enum's name, which FetchUserprofile then replaces with
				// the matching App.Genders key.
				_genderView = new LabelWithTitleLabelAndBottomLine(isEditor: false)
				{
					Title = { Text = AppResources.UserProfilePagesGenderTitle, TextColor = themingColor },
					Detail = { Text = _userProfile.Gender.ToString() }
				};
				bottomGrid.Children.Add(_genderView, 1, 7);

				_yearOfBirthView = new LabelWithTitleLabelAndBottomLine(isEditor: false)
				{
					Title = { Text = AppResources.UserProfilePagesYearOfBirthTitle, TextColor = themingColor },
					Detail = { Text = _userProfile.YearOfBirth.ToString() }
				};
				bottomGrid.Children.Add(_yearOfBirthView, 1, 9);

				Button passwordButton = new Button
				{
					Text = AppResources.PasswordSettingsButton,
					TextColor = Color.White,
					FontSize = 14,
					BackgroundColor = themingColor,
					BorderColor = themingColor,
					BorderRadius = 5,
					WidthRequest = 250,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.Center
				};
				passwordButton.Clicked += PasswordSettingsButton_Clicked;

				// The arguments are left 0, right 2, top 11 and bottom 12. The button spans both
				// columns in row 11, so it centres on the full width rather than in the indented
				// column.
				bottomGrid.Children.Add(passwordButton, 0, 2, 11, 12);

				innerGrid.Children.Add(bottomGrid, 0, 2);

				#endregion

				ScrollView scrollView = new ScrollView
				{
					Content = innerGrid
				};

				Content = scrollView;

			}
			catch (Exception ex)
			{
				// A layout exception is reported with the class and method names as tags and is
				// not thrown out of the constructor.
				Insights.Report(ex, new Dictionary<string, string> { { "Class", "UserProfilePage" }, { "Method", "UserProfilePage" } });
			}
		}

		#endregion

		#region Events

		private void PasswordSettingsButton_Clicked(object sender, EventArgs e)
		{
			try
			{
				// Sends an Item carrying only the ChangePassword type, and the reaction is left to
				// whichever subscriber handles "ItemSelected".
				MessagingCenter.Send<Item>(new Item { ItemType = ItemType.ChangePassword }, "ItemSelected");
			}
			catch (Exception ex)
			{
				Insights.Report(ex, new Dictionary<string, string> { { "Class", "UserProfilePage" }, { "Method", "PasswordSettingsButton_Clicked" } });
			}
		}

		private void EditToolbarItemClicked()
		{
			try
			{
				// Only the item type is sent; the loaded _userProfile is not attached to the
				// message.
				MessagingCenter.Send<Item>(new Item { ItemType = ItemType.UserProfileEditWithoutDataFetch }, "ItemSelected");
			}
			catch (Exception ex)
			{
				Insights.Report(ex, new Dictionary<string, string> { { "Class", "UserProfilePage" }, { "Method", "EditToolbarItemClicked" } });
			}
		}

		#endregion
	}
}
