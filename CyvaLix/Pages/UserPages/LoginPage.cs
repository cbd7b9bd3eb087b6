/*
 * Builds a login screen from a scrolling single-column grid holding email and password fields and
 * login and register buttons, then handles taps on the two buttons. A login tap shows a loading
 * mask, awaits App.DataService.Authenticate with the text of both fields, and hides the mask
 * before choosing what to do next. The page never navigates by itself: on success, and on a
 * register tap, it publishes an Item under the "ItemSelected" message through MessagingCenter.
 * Whatever subscribes to that message decides what to show. A failed sign-in keeps the user on
 * this page and shows an alert.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using Xamarin.Forms;

namespace CyvaLix.Pages.UserPages
{
    public class LoginPage : ContentPage
    {
        /// <summary>
        /// Both entries are stored as fields because LoginButton_Clicked reads their Text after the
        /// constructor has run; nothing here clears them after a failed attempt.
        /// </summary>
        private Entry _passwordEntry;
        private Entry _emailEntry;

        /// <summary>
        /// Only item.Title is read from the argument, so the item's other members have no effect on
        /// this page.
        /// </summary>
        public LoginPage(Item item)
        {
            Title = item.Title;
            var scroll = new ScrollView();
            // Children go only into rows 4, 6, 8, 10 and 12; the other rows are spacers. The three
            // star rows share the leftover height in the ratio 27:85:35, so 147 units of free
            // space would split into 27, 85 and 35.
            var grid = new Grid
            {
                Padding = new Thickness(20, 0),
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        // Row 0 is a fixed 60-unit gap above the fields. Rows 8 and 12 use
                        // Device.OnPlatform(iOS, Android, WinPhone), which makes the buttons 40
                        // units tall on iOS and 60 units elsewhere.
                        Height = new GridLength(60, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(6, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(2, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(27, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(45, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(11, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(45, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(16, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(Device.OnPlatform(40, 60, 60), GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(85, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(20, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(10, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(Device.OnPlatform(40, 60, 60), GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(35, GridUnitType.Star)
                    }
                }
            };

            // A fixed 20x20 icon with 10 units of horizontal margin, pinned to the start of its
            // stack so the entry beside it takes the remaining width.
            var emailIconImages = new CachedImage
            {
                WidthRequest = 20,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Source = "ic_mail_48.png",
                Margin = new Thickness(10, 0)
            };

            // The entry's background is transparent, so the green background of its stack shows
            // behind the white text and placeholder.
            _emailEntry = new Entry
            {
                Placeholder = AppResources.LoginPageEmailEntryText,
                Keyboard = Keyboard.Email,
                BackgroundColor = Color.Transparent,
                PlaceholderColor = Color.White,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // The stack supplies one shared colored background for the icon and the entry, so
            // together they look like a single field.
            var emailStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("6bc671")
            };
            emailStack.Children.Add(emailIconImages);
            emailStack.Children.Add(_emailEntry);

            // Column 0, row 4 gives the email field its 45-unit row.
            grid.Children.Add(emailStack, 0, 4);

            var passwordIconImages = new CachedImage
            {
                WidthRequest = 20,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Source = "ic_password_48.png",
                Margin = new Thickness(10, 0)
            };

            // IsPassword masks the typed characters. Otherwise the entry is styled like the email
            // entry.
            _passwordEntry = new Entry
            {
                Placeholder = AppResources.LoginPagePasswordEntryText,
                IsPassword = true,
                BackgroundColor = Color.Transparent,
                PlaceholderColor = Color.White,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var passwordStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("6bc671")
            };
            passwordStack.Children.Add(passwordIconImages);
            passwordStack.Children.Add(_passwordEntry);

            // Row 6 is also 45 units tall and sits below the 11-unit spacer in row 5, which
            // separates the two fields.
            grid.Children.Add(passwordStack, 0, 6);

            var loginUserButton = new Button
            {
                Text = AppResources.LoginPageLoginButtonText,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = 18,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("32ab3a"),
                BorderRadius = 0
            };
            loginUserButton.Clicked += LoginButton_Clicked;
            // Row 8 holds the login button, whose height is platform dependent.
            grid.Children.Add(loginUserButton, 0, 8);

            // The label sets no layout options, so it keeps the defaults inside the 20-unit row
            // 10.
            var notAMemberLabel = new Label
            {
                Text = AppResources.LoginPageNotAUserLabelText,
                TextColor = Color.FromHex("2398d9"),
                FontSize = 14,
            };

            grid.Children.Add(notAMemberLabel, 0, 10);

            var registerUserButton = new Button
            {
                Text = AppResources.LoginPageRegisterButtonText,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = 18,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("2398d9"),
                BorderRadius = 0
            };
            registerUserButton.Clicked += RegisterUserButton_Clicked;
            // The register button goes into row 12, the second platform-sized row, after the
            // 10-unit spacer in row 11.
            grid.Children.Add(registerUserButton, 0, 12);

            // The grid sits inside a ScrollView so the fields and buttons can still be reached
            // when the layout is taller than the page.
            scroll.Content = grid;
            Content = scroll;
        }

        void RegisterUserButton_Clicked(object sender, System.EventArgs e)
        {
            // The message carries an Item with only ItemType set, so its Id and Title keep their
            // defaults. Choosing the registration screen is left to the subscriber.
            MessagingCenter.Send(new Item { ItemType = ItemType.RegisterNewUser }, "ItemSelected");
        }

        /// <summary>
        /// The entries' Text is passed to Authenticate as it stands, with no trimming or empty
        /// check here.
        /// </summary>
        async void LoginButton_Clicked(object sender, System.EventArgs e)
        {
            UserDialogs.Instance.ShowLoading(AppResources.LoggingInMessage, MaskType.Black);
            var success = await App.DataService.Authenticate(_emailEntry.Text, _passwordEntry.Text);
            // The loading mask is hidden before branching, so neither the navigation message nor
            // the alert appears beneath it.
            UserDialogs.Instance.HideLoading();
            if (success)
            {
                // CurrentApp is read only after authentication succeeds. The current app is
                // reloaded by its Id, as after a logout, so it is rebuilt for the signed-in user.
                MessagingCenter.Send(new Item {ItemType = ItemType.AppQrCode, Id = App.DataService.CurrentApp.Id},
                    "ItemSelected");
            }
            else
            {
                // The alert is awaited, and the entries keep what was typed, so the user can
                // correct a value and tap login again.
                await
                    DisplayAlert(AppResources.EncounteredErrorMessage,
                        AppResources.PleaseCheckYourUsernameAndPassword,
                        AppResources.OkMessage);
            }
        }
    }
}
