/*
 * Builds a form with three masked entries for the current, new and confirmation passwords, plus
 * one button that sends the change through App.DataService.ChangePassword. When the new or
 * confirmation entry loses focus, a match check sets or clears a warning label and image on the
 * confirmation entry. The button runs the same comparison itself before sending, so sending never
 * depends on that warning. On success the page pops itself. On failure it shows an error image,
 * and exceptions are also reported to Insights.
 */
using System;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CyvaLix.Views;

namespace CyvaLix.Pages.UserPages
{
    public class ChangePasswordPage : ContentPage
    {
        public ChangePasswordPage(Item item)
        {
            Title = AppResources.ChangePasswordPageTitle;
            BackgroundColor = Color.White;

            // Falls back to black when the app has no main colour, so the labels and button stay
            // visible on the white page.
            var themingColor = string.IsNullOrWhiteSpace(App.DataService.CurrentApp.MainColor) ? Color.Black : Color.FromHex(App.DataService.CurrentApp.MainColor);

            // Rows 0, 2 and 4 are 20-unit spacers and rows 1, 3 and 5 are 38-unit entry rows. Row
            // 6 is a 32-unit gap, row 7 holds the button, and the star row 8 takes the remaining
            // height, which keeps the form packed at the top. Device.OnPlatform(40, 60, 60) takes
            // its values in iOS, Android, Windows Phone order, so the button row is 40 high on iOS
            // and 60 elsewhere.
            var grid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(38, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(38, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(38, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(32, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(Device.OnPlatform(40, 60, 60), GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnSpacing = 0
            };

            // Star widths split the width 30:290, so on a 320-wide screen column 0 is an empty
            // 30-unit indent and the entries sit in column 1.
            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(290, GridUnitType.Star) }
            };

            // Each entry starts as an empty string rather than null, so the Equals comparisons in
            // the handlers work before anything is typed.
            _currentPasswordView = new EntryWithTitleLabelAndBottomLine(false)
                                   {
                                       Title = { Text = AppResources.OldPassword, TextColor = themingColor },
                                       Detail = { IsPassword = true, Text = string.Empty }
                                   };
            grid.Children.Add(_currentPasswordView, 1, 1);

            _newPasswordView = new EntryWithTitleLabelAndBottomLine(false)
                               {
                                   Title = { Text = AppResources.NewPassword, TextColor = themingColor },
                                   Detail = { IsPassword = true, Text = string.Empty }
                               };
            // The check runs whenever the field loses focus, whether or not return was pressed;
            // the confirmation entry below shares this handler.
            _newPasswordView.Detail.Unfocused += NewPassword_Completed;
            grid.Children.Add(_newPasswordView, 1, 3);

            _confirmPasswordView = new EntryWithTitleLabelAndBottomLine(false)
                                   {
                                       Title = { Text = AppResources.ConfirmPassword, TextColor = themingColor },
                                       Detail = { IsPassword = true, Text = string.Empty }
                                   };
            _confirmPasswordView.Detail.Unfocused += NewPassword_Completed;
            grid.Children.Add(_confirmPasswordView, 1, 5);


            var changePasswordsButton = new Button
            {
                Text = AppResources.ChangePasswordButtonTitle,
                TextColor = Color.White,
                FontSize = 14,
                BackgroundColor = themingColor,
                BorderColor = themingColor,
                BorderRadius = 5,
                WidthRequest = 250,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            changePasswordsButton.Clicked += ChangePasswordsButton_Clicked;
            // The right and bottom bounds are exclusive, so the button spans both columns but only
            // row 7, and is centred across the full width.
            grid.Children.Add(changePasswordsButton, 0, 2, 7, 8);
            Content = grid;
        }

        /// <summary>
        /// These are set in the constructor and read by the handlers; the current-password view is
        /// only read when sending.
        /// </summary>
        private EntryWithTitleLabelAndBottomLine _currentPasswordView;
        private EntryWithTitleLabelAndBottomLine _newPasswordView;
        private EntryWithTitleLabelAndBottomLine _confirmPasswordView;

        private void NewPassword_Completed(object sender, EventArgs e)
        {
            try
            {
                // String.Equals is ordinal and case-sensitive, so "Abc" and "abc" count as a
                // mismatch; a null Text would throw and land in the catch below.
                if (!_newPasswordView.Detail.Text.Equals(_confirmPasswordView.Detail.Text))
                {
                    _confirmPasswordView.TitleDetail.Text = AppResources.ConfirmPasswordMismatchLabel;
                    _confirmPasswordView.TitleDetail.TextColor = Color.FromHex("#d0021b");
                    _confirmPasswordView.StatusImage.Source = "warning.png";
                }
                else
                {
                    // A match clears the message and the image; the red colour stays but shows
                    // nothing while the text is empty.
                    _confirmPasswordView.TitleDetail.Text = string.Empty;
                    _confirmPasswordView.TitleDetail.TextColor = Color.FromHex("#d0021b");
                    _confirmPasswordView.StatusImage.Source = string.Empty;
                }
            }
            catch (Exception ex)
            {
                var attributes = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Class", "ChangePasswordPage" },
                    { "Method", "NewPassword_Completed" }
                };
                Xamarin.Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// A new password that differs from its confirmation is not sent: the mismatch shows an
        /// error image instead.
        /// </summary>
        private async void ChangePasswordsButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The live texts are compared again because the warning label only updates on loss
                // of focus; two empty entries compare equal and pass.
                if (!_newPasswordView.Detail.Text.Equals(_confirmPasswordView.Detail.Text))
                {
                    Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.PasswordsMustMatchMessage, 2000);
                    return;
                }

                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.SavingMessage);

                // A false result shows the generic error message, while an exception from this
                // call or from PopAsync is caught below.
                if (await App.DataService.ChangePassword(_currentPasswordView.Detail.Text, _newPasswordView.Detail.Text))
                {
                    Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.SuccessImage, AppResources.SavedMessage, 2000);
                    await Navigation.PopAsync();
                }
                else
                {
                    Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                }

            }
            catch (Exception ex)
            {
                // Because the handler is async void, this catch is where errors from the awaited
                // calls are handled; otherwise they would surface on the synchronisation context.
                Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);

                var attributes = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Class", "ChangePasswordPage" },
                    { "Method", "ChangePasswordsButton_Clicked" }
                };
                Xamarin.Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }
    }
}
