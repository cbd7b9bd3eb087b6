/*
 * Builds a registration form on a scrolling grid, checks fields as the user leaves them, and
 * submits through App.DataService. Leaving the username or email field asks the service whether
 * the value is available and shows the answer on that field. Leaving either password field
 * compares the two passwords. Only the username result is kept, in _usernameAlreadyTaken, and the
 * register button reads it first. Each handler catches its own exceptions and reports them to
 * Insights with the class and method name.
 */
using Acr.UserDialogs;
using CyvaLix.Resources;
using CyvaLix.Views;
using System;
using Xamarin;
using Xamarin.Forms;

namespace CyvaLix
{
	public class RegisterPage : ContentPage
	{
		#region Private Members

		/// <summary>
		/// Each wrapper is used through Title, Detail (the input control), TitleDetail for status
		/// text and StatusImage for a status icon.
		/// </summary>
		EntryWithTitleLabelAndBottomLine _usernameView;
		EntryWithTitleLabelAndBottomLine _newPasswordView;
		EntryWithTitleLabelAndBottomLine _confirmPasswordView;
		EntryWithTitleLabelAndBottomLine _firstNameView;
		EntryWithTitleLabelAndBottomLine _lastNameView;
		EntryWithTitleLabelAndBottomLine _emailView;
		PickerWithTitleLabelAndBottomLine _genderView;
		EntryWithTitleLabelAndBottomLine _yearOfBirthView;

		Color _themingColor;
		/// <summary>
		/// Written only by Username_Completed, from the last availability check that finished. It
		/// starts false, so a username that was never checked doesn't block submission.
		/// </summary>
		bool _usernameAlreadyTaken = false;

		#endregion

		#region Constructor

		public RegisterPage()
		{
			Title = AppResources.RegisterPageTitle;
			BackgroundColor = Color.White;

			// Falls back to black when the app has no main color, so titles and button stay
			// visible on the white background.
			_themingColor = string.IsNullOrWhiteSpace(App.DataService.CurrentApp.MainColor) ? Color.Black : Color.FromHex(App.DataService.CurrentApp.MainColor);

			// After a 15-unit top margin, 38-unit slots for controls alternate with 22-unit gaps.
			// Children are added with Add(view, column, row), always in column 1. The star columns
			// split the width 30:290, so a 320-wide page gets a 30-unit left gutter.
			// Device.OnPlatform gives 40 on iOS and 60 elsewhere, so the rows total 599 or 619
			// units, which the ScrollView lets the user scroll.
			var grid = new Grid
			{				
				RowSpacing = 0,
				RowDefinitions =
				{
					new RowDefinition() { Height = new GridLength(15, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(38, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(22, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(38, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(22, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(38, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(22, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(38, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(22, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(38, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(22, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(38, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(22, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(38, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(22, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(38, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(22, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(20, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(22, GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(Device.OnPlatform( 40, 60, 60), GridUnitType.Absolute) },
					new RowDefinition() { Height = new GridLength(22, GridUnitType.Absolute) }
				},
				ColumnSpacing = 0,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength (30, GridUnitType.Star) },//Spacing
					new ColumnDefinition { Width = new GridLength (290, GridUnitType.Star) }//Views
				}
			};

			_usernameView = new EntryWithTitleLabelAndBottomLine(false)
			{
				Title =
				{
					Text = AppResources.UserProfileEditPageUsernameTitle,
					TextColor = _themingColor
				}
			};
			// Checking on Unfocused makes one availability call each time the field is left, not
			// one per keystroke.
			_usernameView.Detail.Unfocused += Username_Completed;

			// Starting Text as string.Empty lets NewPassword_Completed call Equals on it even if
			// the field is left before anything is typed.
			_newPasswordView = new EntryWithTitleLabelAndBottomLine(false)
			{
				Title =
				{
					Text = AppResources.NewPassword,
					TextColor = _themingColor,
					FontSize = 14
				},
				Detail =
				{
					IsPassword = true,
					Text = string.Empty
				}
			};
			_newPasswordView.Detail.Unfocused += NewPassword_Completed;
			grid.Children.Add(_newPasswordView, 1, 3);

			_confirmPasswordView = new EntryWithTitleLabelAndBottomLine(false)
			{
				Title =
				{
					Text = AppResources.ConfirmPassword,
					TextColor = _themingColor,
					FontSize = 14
				},
				Detail =
				{
					IsPassword = true,
					Text = string.Empty
				}
			};
			// Both password fields share one handler, so the match is checked again whichever
			// field is left last. Leaving the new password as "abc" while the confirmation is
			// still "" already marks the confirmation as a mismatch.
			_confirmPasswordView.Detail.Unfocused += NewPassword_Completed;
			grid.Children.Add(_confirmPasswordView, 1, 5);

			_firstNameView = new EntryWithTitleLabelAndBottomLine(false)
			{
				Title =
				{
					Text = AppResources.UserProfilePagesFirstNameTitle,
					TextColor = _themingColor
				}
			};

			_lastNameView = new EntryWithTitleLabelAndBottomLine(false)
			{
				Title =
				{
					Text = AppResources.UserProfilePagesLastNameTitle,
					TextColor = _themingColor
				}
			};

			_emailView = new EntryWithTitleLabelAndBottomLine(false)
			{
				Title =
				{
					Text = AppResources.UserProfilePagesEMailAddressTitle,
					TextColor = _themingColor,
					FontSize = 14
				},
			};
			// The email result only changes this field's message and icon. No flag is kept for it,
			// so the register button doesn't consult it.
			_emailView.Detail.Unfocused += Email_Completed;

			grid.Children.Add(_emailView, 1, 1);

			_genderView = new PickerWithTitleLabelAndBottomLine(false)
			{
				Title =
				{
					Text = AppResources.UserProfilePagesGenderTitle,
					TextColor = _themingColor
				}
			};

			// Items follow the enumeration order of App.Genders.Keys, and SelectedIndex is a
			// position in that order.
			foreach (var gender in App.Genders.Keys)
			{
				_genderView.Detail.Items.Add(gender);
			}

			// The numeric keyboard limits what can be typed, but the register handler still parses
			// the text and falls back to 0.
			_yearOfBirthView = new EntryWithTitleLabelAndBottomLine(false)
			{
				Title =
				{
					Text = AppResources.UserProfilePagesYearOfBirthTitle,
					TextColor = _themingColor
				},
				Detail =
				{
					Keyboard = Keyboard.Numeric
				}
			};

			var termsLabel = new Label
			{
				Text = AppResources.RegisterPageTermsAcceptLabelText,
				TextColor = Color.FromHex("444444"),
				FontSize = 14
			};
			grid.Children.Add(termsLabel, 1, 7);

			// WidthRequest 250 with Center keeps the button narrower than column 1. FillAndExpand
			// stretches it to the 38-unit height of row 9.
			var registerUserButton = new Button
			{
				Text = AppResources.RegisterPageRegisterUserButtonText,
				TextColor = Color.White,
				FontSize = 12,
				BackgroundColor = _themingColor,
				BorderColor = _themingColor,
				BorderRadius = 5,
				WidthRequest = 250,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.Center
			};
			registerUserButton.Clicked += RegisterUserButton_Clicked;
			grid.Children.Add(registerUserButton, 1, 9);

			Content = new ScrollView { Content = grid };
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// The checks run in order and the handler returns at the first failure, showing an error
		/// image for 2000 ms. The order is: taken username, then required fields, then matching
		/// passwords. Only after all three pass does it call RegisterAndAuthenticate.
		/// </summary>
		async void RegisterUserButton_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (_usernameAlreadyTaken)
				{
					UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.UserProfileEditPageUsernameAlreadyTaken, 2000);
					return;
				}

				if (string.IsNullOrWhiteSpace(_usernameView.Detail.Text))
				{
					_usernameView.Detail.Text = _emailView.Detail.Text;
				}

				if (string.IsNullOrWhiteSpace(_usernameView.Detail.Text) || string.IsNullOrWhiteSpace(_newPasswordView.Detail.Text) || 
					string.IsNullOrWhiteSpace(_confirmPasswordView.Detail.Text))
				{
					UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.UsernameAndPasswordAreRequiredMessage, 2000);
					return;
				}

				// string.Equals(string) is ordinal and case-sensitive, so "Pass" and "pass" don't
				// match.
				if (!_newPasswordView.Detail.Text.Equals(_confirmPasswordView.Detail.Text))
				{
					UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.PasswordsMustMatchMessage, 2000);
					return;
				}

                // The spinner appears only after validation, so the early returns above never
                // leave it showing. Both the normal path and the catch hide it.
                UserDialogs.Instance.ShowLoading(AppResources.SendingMessage);
                
                int yob = 0;
				// If parsing fails, for example on an empty field or "19a5", TryParse sets yob to
				// 0 and 0 is sent.
				Int32.TryParse(_yearOfBirthView.Detail.Text, out yob);

				// Gender is sent as SelectedIndex - 1, and no selection as 0: index 0 sends -1,
				// index 1 sends 0, index 2 sends 1.
				bool isRegistered = await App.DataService.RegisterAndAuthenticate(_usernameView.Detail.Text, _newPasswordView.Detail.Text,
					_firstNameView.Detail.Text, _lastNameView.Detail.Text, _emailView.Detail.Text,
					_genderView.Detail.SelectedIndex == -1 ? 0 : _genderView.Detail.SelectedIndex - 1, yob);

				UserDialogs.Instance.HideLoading();

				// Only a false result gets feedback here. On true the handler just ends.
				if (!isRegistered)
				{
					UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.UserRegistrationFailedMessage, 2000);
				}
			}
			catch (Exception ex)
			{
				// Hides the spinner in case the exception came after ShowLoading. It then shows
				// the same failure image as a false result.
				UserDialogs.Instance.HideLoading();

				var parameters = new System.Collections.Generic.Dictionary<string, string>();
				parameters.Add("Class", "RegisterPage");
				parameters.Add("Method", "RegisterUserButton_Clicked");

				Insights.Report(ex, parameters, Insights.Severity.Warning);

				UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.UserRegistrationFailedMessage, 2000);
			}
		}

		/// <summary>
		/// Queries with whatever text the field holds, including blank text. If the query throws,
		/// the exception is only reported and the field keeps its previous message and icon.
		/// </summary>
		async void Email_Completed(object sender, EventArgs e)
		{
			try
			{
				var valid = await App.DataService.CheckEmailAvailability(_emailView.Detail.Text);
				if (valid)
				{
					_emailView.TitleDetail.Text = string.Empty;
					_emailView.StatusImage.Source = "verify_circular_black_button_symbol.png";
				}
				else
				{
					_emailView.TitleDetail.Text = AppResources.UserProfileEditPageEMailAddressAlreadyInUse;
					_emailView.TitleDetail.TextColor = Color.FromHex("#d0021b");
					_emailView.StatusImage.Source = "warning.png";
				}
			}
			catch(Exception ex)
			{
				var parameters = new System.Collections.Generic.Dictionary<string, string>();
				parameters.Add("Class", "RegisterPage");
				parameters.Add("Method", "Email_Completed");

				Insights.Report(ex, parameters, Insights.Severity.Warning);
			}
		}

		/// <summary>
		/// Blank input shows the required message in the theme colour and makes no service call.
		/// The flag and the icon stay as the last check left them. Otherwise the result sets the
		/// message, icon and flag together, so the button sees the same answer the user does.
		/// </summary>
		async void Username_Completed(object sender, EventArgs e)
		{
			// Check if user is not null or empty
			try
			{
				if (string.IsNullOrWhiteSpace(_usernameView.Detail.Text))
				{
					_usernameView.TitleDetail.Text = AppResources.UserProfileEditPageUsenameRequired;
					_usernameView.TitleDetail.TextColor = _themingColor;
				}
				else
				{
					// Check availability
					var valid = await App.DataService.CheckUsernameAvailability(_usernameView.Detail.Text);
					if (valid)
					{
						_usernameView.TitleDetail.Text = string.Empty;
						_usernameView.StatusImage.Source = "verify_circular_black_button_symbol.png";
						_usernameAlreadyTaken = false;
					}
					else
					{
						_usernameView.TitleDetail.Text = AppResources.UserProfileEditPageUsernameAlreadyTaken;
						_usernameView.TitleDetail.TextColor = Color.FromHex("#d0021b");
						_usernameView.StatusImage.Source = "warning.png";
						_usernameAlreadyTaken = true;
					}
				}
			}
			catch(Exception ex)
			{
				// This async void handler has no caller to receive exceptions, so they are caught
				// and reported here. The flag keeps its previous value.
				var parameters = new System.Collections.Generic.Dictionary<string, string>();
				parameters.Add("Class", "RegisterPage");
				parameters.Add("Method", "Username_Completed");

				Insights.Report(ex, parameters, Insights.Severity.Warning);
			}

		}

		/// <summary>
		/// Runs synchronously when either password field is left. Only the confirmation field shows
		/// the result: a mismatch label and warning icon, or cleared text and icon on a match.
		/// </summary>
		void NewPassword_Completed(object sender, EventArgs e)
		{
			// Check if passwords match
			try
			{
				if (!_newPasswordView.Detail.Text.Equals(_confirmPasswordView.Detail.Text))
				{
					_confirmPasswordView.TitleDetail.Text = AppResources.ConfirmPasswordMismatchLabel;
					_confirmPasswordView.TitleDetail.TextColor = Color.FromHex("#d0021b");
					_confirmPasswordView.StatusImage.Source = "warning.png";
				}
				else
				{
					_confirmPasswordView.TitleDetail.Text = string.Empty;
					_confirmPasswordView.TitleDetail.TextColor = Color.FromHex("#d0021b");
					_confirmPasswordView.StatusImage.Source = string.Empty;
				}
			}
			catch(Exception ex)
			{
				var parameters = new System.Collections.Generic.Dictionary<string, string>();
				parameters.Add("Class", "RegisterPage");
				parameters.Add("Method", "NewPassword_Completed");

				Insights.Report(ex, parameters, Insights.Severity.Warning);
			}

		}

		#endregion
	}
}
