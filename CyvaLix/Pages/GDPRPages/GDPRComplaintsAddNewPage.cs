/*
 * Builds a form for writing a new GDPR complaint or editing an existing one, and saves it through
 * App.DataService. The constructor picks the mode from the passed item's complaint ID, keeps the
 * matching ID in a field and lays out a seven-row grid topped by the shared app header list.
 * Tapping the transparent layer over the save icon runs the handler, which sends either an edit or
 * a create request, writes the saved text back into the item's GDPRUser and posts a
 * GDPRComplaintSelected message. Exceptions in each member are caught and reported to
 * Xamarin.Insights as warnings instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using CyvaLix.Cells;
using CyvaLix.DataObjects;
using CyvaLix.Views;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using CyvaLix.Resources;

namespace CyvaLix.Pages.GDPRPages
{
    public class GDPRComplaintsAddNewPage : ContentPage
    {
        /// <summary>
        /// Header list that is bound to the shared App.DataService.GDPRUserAppHeader only while the
        /// page is on screen; OnAppearing and OnDisappearing set and clear its source.
        /// </summary>
        ListView _listViewHead;
        /// <summary>
        /// Complaint text box; its Text is read once, when save is tapped, and sent as the
        /// complaint body.
        /// </summary>
        Editor editNoviPodatak;
        /// <summary>
        /// ID of the complaint being edited, or -1 in new-complaint mode; the save handler edits
        /// instead of creating only when this is 0 or more.
        /// </summary>
        int _ID_COMPLAINTS_PER_CONSENT;
        /// <summary>
        /// Consent-per-purpose ID that a new complaint is filed under; it is set only in
        /// new-complaint mode and otherwise stays -1 and goes unused.
        /// </summary>
        int _ID_CONSENTS_PER_PURPOSE;
        /// <summary>
        /// Rebinds the header list each time the page shows, so it reflects the current shared
        /// header data after returning from another page.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                _listViewHead.ItemsSource = App.DataService.GDPRUserAppHeader;
            }
            catch (Exception exc)
            {
                var attributes = new Dictionary<string, string> {
                    { "Class", "GDPREditPersonalDataPage" },
                    { "Method", "OnAppearing" }
                };
                Xamarin.Insights.Report(exc, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Clearing the source while the page is hidden makes the list drop its reference to the
        /// shared collection; OnAppearing sets it again.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            try
            {
                _listViewHead.ItemsSource = null;
            }
            catch (Exception exc)
            {
                var attributes = new Dictionary<string, string> {
                    { "Class", "GDPREditPersonalDataPage" },
                    { "Method", "OnDisappearing" }
                };
                Xamarin.Insights.Report(exc, attributes, Xamarin.Insights.Severity.Warning);
            }
        }
      

        /// <summary>
        /// Picks the mode from the item: a null or negative complaint ID means a new complaint, as
        /// with an item prepared by GDPRComplaintsPage.AddNewComplaint with ID -1, while an ID of 7
        /// means editing complaint 7 with its stored text pre-filled.
        /// </summary>
        public GDPRComplaintsAddNewPage(Item _item)
        {
           
            // Created outside the try block, so the field exists for the save handler even if
            // building the rest of the page throws.
            editNoviPodatak = new Editor
            {
                TextColor = Color.Black,
                Keyboard = Keyboard.Text,
                FontSize = 16,
                BackgroundColor = Color.LightGoldenrodYellow,
                Margin = new Thickness(20, 0, 0, 0),
                MinimumHeightRequest = 200
            };
            _ID_COMPLAINTS_PER_CONSENT = -1;
            _ID_CONSENTS_PER_PURPOSE = -1;
            try
            {
                long? _ID_COMPLAINTS_PER_CONSENT_l = _item.gdprUserItem.ID_COMPLAINTS_PER_CONSENT;
                long? _ID_CONSENTS_PER_PURPOSE_l = _item.gdprUserItem.ID_CONSENTS_PER_PURPOSE;
                string complaint = "";
                // New-complaint mode: there is no complaint to edit, so the consent-per-purpose ID
                // is kept as the parent for the create call and the editor starts empty.
                if (_ID_COMPLAINTS_PER_CONSENT_l == null || _ID_COMPLAINTS_PER_CONSENT_l < 0)
                {
                    _ID_CONSENTS_PER_PURPOSE = (int)_ID_CONSENTS_PER_PURPOSE_l;
                    Title = AppResources.GDPRComplaintsNewDataTitle;
                    complaint = "";
                }else {
                    // Edit mode: for complaint ID 7 the field becomes 7, the edit title is shown
                    // and the stored COMPLAINT text is loaded into the editor further down.
                    _ID_COMPLAINTS_PER_CONSENT = (int)_ID_COMPLAINTS_PER_CONSENT_l;
                    Title = AppResources.GDPRComplaintsEditDataTitle;
                    complaint = _item.gdprUserItem.COMPLAINT;
                }

               
                // This is the root content page background color
                BackgroundColor = Color.White;

                _listViewHead = new ListView
                {
                    BindingContext = App.DataService,
                    ItemTemplate = new DataTemplate(typeof(GDPRAppHeaderCell)),
                    HasUnevenRows = true,
                    SeparatorVisibility = SeparatorVisibility.Default
                };


                // Seven star rows whose weights add up to 1.0, so each weight is that row's share
                // of the page height; the 0.48 row holds the editor and the final 0.1 row holds
                // the save button.
                var layout = new Grid();
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.05, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.05, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.07, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.05, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.48, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                layout.Margin = new Thickness(0, 0, 0, 0);
                layout.Padding = new Thickness(0, 0, 0, 0);
                layout.RowSpacing = 0;
                layout.ColumnSpacing = 0;

                // Save icon loaded from a remote image; a failed download is retried up to 10
                // times, 250 ms apart.
                var cachedImageBtnSave = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true,
                    RetryCount = 10,
                    RetryDelay = 250, //ms
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 2, 0, 2),
                    Source = "https://assets.example/upload/icons/icon_save.gif"
                };

                // Grey backdrop for the save row; it is added to the grid before the icon, so it
                // draws underneath it, and its oversized size requests let it spread over the
                // cell.
                var vLine = new BoxView
                {
                    Color = Color.LightGray,
                    WidthRequest = 6000,
                    HeightRequest = 6000,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                Color textLabelHighlightedColor = Color.DarkGray;

                var tLabelGroupTitle = new Label
                {
                    Text = AppResources.GDPRDataGroup + _item.gdprUserItem.NAME_OF_GROUP,
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = textLabelHighlightedColor
                };

                var tLabelPurpose = new ThreeLinesLabel
                {
                    Text = AppResources.GDPRPurpose + _item.gdprUserItem.PURPOSE,
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = textLabelHighlightedColor
                };

                var tLabelSubtitle = new Label
                {
                    Text = AppResources.GDPRComplaintsComplaints,
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.Black
                };

                // Same grey backdrop, placed under the subtitle label in row 3.
                var vLine1 = new BoxView
                {
                    Color = Color.LightGray,
                    WidthRequest = 6000,
                    HeightRequest = 6000,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                editNoviPodatak.Text = complaint;

                var tLabelCaption = new Label
                {
                    Text = AppResources.GDPRComplaintsTekstLabelTitle,
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = textLabelHighlightedColor
                };

                // The row index advances after each child: header 0, group 1, purpose 2, then
                // backdrop and subtitle share row 3 because i is not incremented for the backdrop,
                // caption 4 and editor 5, which leaves i at 6 for the save row.
                int i = 0;
                layout.Children.Add(_listViewHead, 0, i++);
                layout.Children.Add(tLabelGroupTitle, 0, i++);
                layout.Children.Add(tLabelPurpose, 0, i++);
                layout.Children.Add(vLine1, 0, i);
                layout.Children.Add(tLabelSubtitle, 0, i++);
                layout.Children.Add(tLabelCaption, 0, i++);
                layout.Children.Add(editNoviPodatak, 0, i++);



                var IsSaveTapGestureRecognizer = new TapGestureRecognizer();
                IsSaveTapGestureRecognizer.Tapped += IsSaveTapGestureRecognizer_Tapped;


                // Transparent layer over the save icon that receives the tap; its BindingContext
                // carries the item's GDPRUser, which the handler reads back from the sender.
                var imgBtnSave = new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    Color = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    GestureRecognizers = { IsSaveTapGestureRecognizer },
                    BindingContext = _item.gdprUserItem
                };
                
                // Backdrop, icon and tap layer share row 6 in this order, so the tap layer is on
                // top and catches touches anywhere in the row.
                layout.Children.Add(vLine, 0, i);
                layout.Children.Add(cachedImageBtnSave, 0, i);
                layout.Children.Add(imgBtnSave, 0, i);

                Content = layout;
            }
            catch (Exception exc)
            {
                var attributes = new Dictionary<string, string> {
                    { "Class", "GDPREditPersonalDataPage" },
                    { "Method", "GDPREditPersonalDataPage" }
                };
                Xamarin.Insights.Report(exc, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Saves the editor text in three steps: a signed-in check, then an edit or create call
        /// chosen by the complaint ID field, then feedback to the user.
        /// </summary>
        async void IsSaveTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var rootPage = Application.Current.MainPage as RootPage;
            try
            {
                // Users who are not signed in get an alert and nothing is sent; the loading dialog
                // has not been shown yet, so there is nothing to hide.
                if (!App.DataService.SignedInAsRegisteredUser)
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.GDPRMustBeLoggedInToAccessData, null, AppResources.OkMessage);
                    return;
                }

                // The loading dialog is hidden in the success and the failure branch, and in the
                // catch.
                UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage, MaskType.Black);

                bool success;
                // The text is captured before the await, so the string that is sent is the same
                // one later written back into the GDPRUser, even if the editor changes while the
                // request runs.
                string newComplaintData = editNoviPodatak.Text;

                // Edit path for any stored complaint ID of 0 or more; otherwise a new complaint is
                // created under the consent-per-purpose ID.
                if (_ID_COMPLAINTS_PER_CONSENT >= 0)
                {
                    success = await App.DataService.EditGDPRComplaintData(
                            _ID_COMPLAINTS_PER_CONSENT, newComplaintData);
                }
                else
                {
                    success = await App.DataService.SetGDPRCComplaintData(
                            _ID_CONSENTS_PER_PURPOSE, newComplaintData);
                }

                if (success)
                {
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync(AppResources.GDPRSavedSuccessfully, null, AppResources.OkMessage);

                    // The saved text is written back into the shared GDPRUser so the page that
                    // the GDPRComplaintSelected message opens shows the new complaint without
                    // reloading it.
                    var gdprUser=(sender as BoxView).BindingContext as GDPRUser;
                    gdprUser.COMPLAINT = newComplaintData;

                    MessagingCenter.Send(new Item { ItemType = ItemType.GDPRComplaintSelected, 
                        gdprUserItem = gdprUser }, "ItemSelected");
                }
                else
                {
                    // Hiding the dialog and showing the error alert are marshalled to the main
                    // thread, and the alert is displayed on the app's RootPage.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        UserDialogs.Instance.HideLoading();
                        await rootPage.DisplayAlert(AppResources.EncounteredErrorMessage, AppResources.PleaseTryAgainMessage, AppResources.OkMessage);
                    });
                    return;
                }

            }
            catch (Exception exc)
            {
                // Any exception, including one thrown by the data service calls, ends here: the
                // loading dialog is closed and the error is reported, but no success or error
                // alert reaches the user.
                UserDialogs.Instance.HideLoading();
                var attributes = new Dictionary<string, string> {
                { "Class", "GDPREditPersonalDataPage" },
                {"Method","IsStatisticTapGestureRecognizer_Tapped"}};
                Xamarin.Insights.Report(exc, attributes, Xamarin.Insights.Severity.Warning);
            }
        }
    }
}
