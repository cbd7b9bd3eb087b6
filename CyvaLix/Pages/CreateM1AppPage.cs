/*
 * Builds a form with two titled entries, for the new app's name and owner, and a save button, all
 * tinted with the current app's main colour. A click first checks that both entries hold text. It
 * then shows a loading overlay while the data service creates the app from the trimmed values. On
 * success it sends an AppLink Item carrying the new id with the "ItemSelected" message. A null id
 * or a thrown exception takes the overlay down and shows the error image for two seconds, and an
 * exception is also reported to Insights.
 */
using System;
using System.Collections.Generic;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using CyvaLix.Views;
using Xamarin;
using Xamarin.Forms;

namespace CyvaLix.Pages
{
    /// <summary>
    /// Asks for the name and owner of a new app, creates it for the user and then opens it as the
    /// homepage.
    /// </summary>
    public class CreateM1AppPage : ContentPage
    {
        /// <summary>
        /// Kept as fields because the click handler reads the typed values from their Detail.Text.
        /// </summary>
        EntryWithTitleLabelAndBottomLine _nameView;
        EntryWithTitleLabelAndBottomLine _ownerView;

        public CreateM1AppPage(Item item)
        {
            Title = item.Title;
            BackgroundColor = Color.White;

            // A blank MainColor falls back to black; any other value goes through Color.FromHex,
            // so "#FF0000", for example, gives red.
            var themingColor = string.IsNullOrWhiteSpace(App.DataService.CurrentApp.MainColor) ? Color.Black : Color.FromHex(App.DataService.CurrentApp.MainColor);

            // Rows, top to bottom: a 20 gap, the 38-high name entry, a 20 gap, the 38-high owner
            // entry, a 32 gap, the button row (40 on iOS and 60 elsewhere, by OnPlatform's iOS,
            // Android, WinPhone order), then the rest. The star columns share the width 30:290, so
            // a 320-wide page gets a 30 margin and 290 for the entries.
            var grid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(38, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(38, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(32, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(Device.OnPlatform(40, 60, 60), GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(290, GridUnitType.Star) }
                }
            };

            _nameView = new EntryWithTitleLabelAndBottomLine(false)
            {
                Title = { Text = AppResources.CreateM1AppPageNameTitle, TextColor = themingColor },
                Detail = { Text = string.Empty }
            };
            grid.Children.Add(_nameView, 1, 1);

            _ownerView = new EntryWithTitleLabelAndBottomLine(false)
            {
                Title = { Text = AppResources.CreateM1AppPageOwnerTitle, TextColor = themingColor },
                Detail = { Text = string.Empty }
            };
            grid.Children.Add(_ownerView, 1, 3);

            var createButton = new Button
            {
                Text = AppResources.SaveButtonText,
                TextColor = Color.White,
                FontSize = 14,
                BackgroundColor = themingColor,
                BorderColor = themingColor,
                BorderRadius = 5,
                WidthRequest = 250,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            createButton.Clicked += CreateButton_Clicked;
            // Spans both columns (left 0 to right 2) in row 5 only, so the 250-wide button is
            // centred on the whole page rather than on the entry column.
            grid.Children.Add(createButton, 0, 2, 5, 6);

            Content = grid;
        }

        /// <summary>
        /// On success the new app is opened through "ItemSelected" as an AppLink, which makes it
        /// the homepage; on failure the entries keep their text so the user can retry.
        /// </summary>
        private async void CreateButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Text of spaces only counts as empty, and then the service is not called at all.
                if (string.IsNullOrWhiteSpace(_nameView.Detail.Text) || string.IsNullOrWhiteSpace(_ownerView.Detail.Text))
                {
                    await DisplayAlert(AppResources.EncounteredErrorMessage, AppResources.CreateM1AppPageFieldsRequiredAlert, AppResources.OkMessage);
                    return;
                }

                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.SavingMessage);
                var newAppId = await App.DataService.CreateM1AppForUser(_nameView.Detail.Text.Trim(), _ownerView.Detail.Text.Trim());
                // Taken down before the result is checked, so the overlay is gone on both the null
                // path and the success path.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();

                if (newAppId == null)
                {
                    Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                    return;
                }

                MessagingCenter.Send(new Item { ItemType = ItemType.AppLink, Id = newAppId.Value }, "ItemSelected");
            }
            catch (Exception ex)
            {
                // The overlay may still be up when the call threw, so it is taken down here too.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);

                var attributes = new Dictionary<string, string>
                {
                    { "Class", "CreateM1AppPage" },
                    { "Method", "CreateButton_Clicked" }
                };
                Insights.Report(ex, attributes, Insights.Severity.Warning);
            }
        }
    }
}
