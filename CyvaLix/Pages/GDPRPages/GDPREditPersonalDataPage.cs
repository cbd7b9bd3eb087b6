/*
 * Shows one personal-data entry and lets a registered user submit a new value for it. The
 * constructor reads display texts from the passed Item's gdprUserItem, keeps its
 * ID_USER_DATA_PER_PURPOSE in a field, and lays out a header list, labels, an editable Entry and a
 * save bar in an 11-row grid. Tapping the save bar sends that ID and the Entry text to
 * App.DataService.EditGDPRUserData. On success it writes the new value back into the passed-in
 * gdprUserItem and publishes it on "ItemSelected". The header list is bound in OnAppearing and
 * cleared in OnDisappearing.
 */
using System;

using Xamarin.Forms;
using CyvaLix.DataObjects;
using Xamarin;
using System.Collections.Generic;
using CyvaLix.Cells;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Syncfusion.SfCalendar.XForms;
using FFImageLoading.Transformations;
using CarouselView.FormsPlugin.Abstractions;
using Plugin.Geolocator;

using Xamarin.Forms.GoogleMaps;
using Plugin.Media.Abstractions;
using Plugin.Media;
using System.Resources;
using CyvaLix.Resources;

namespace CyvaLix.Pages.GDPRPages
{
	public class GDPREditPersonalDataPage : ContentPage
    {

		#region constant fields

		/// <summary>
		/// Header list of GDPRAppHeaderCell rows; bound to GDPRUserAppHeader only while the page is
		/// visible.
		/// </summary>
		private ListView _listViewHead;

        /// <summary>
        /// Created before the constructor's try, so the field is set even if the layout build
        /// fails; the save handler reads its Text.
        /// </summary>
        private Entry editNoviPodatak;
        /// <summary>
        /// ID of the record being edited, captured once at construction; the save always sends this
        /// copy.
        /// </summary>
        private int _ID_USER_DATA_PER_PURPOSE;

        #endregion
		
		#region constructors

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Rebound on each appearance, so the header reflects the collection the service
                // holds at that moment.
                _listViewHead.ItemsSource = App.DataService.GDPRUserAppHeader;
            }
            catch (Exception e)
            {
                var attributes = new Dictionary<string, string> {
                    {"Class", "GDPREditPersonalDataPage"},
                    {"Method", "OnAppearing"}
                };
                Insights.Report(e, attributes, Insights.Severity.Warning);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            try
            {
                // Clearing the source drops the list's reference to the service collection while
                // another page is shown.
                _listViewHead.ItemsSource = null;
            }
            catch (Exception e)
            {
                var attributes = new Dictionary<string, string> {
                    {"Class", "GDPREditPersonalDataPage"},
                    {"Method", "OnDisappearing"}
                };
                Insights.Report(e, attributes, Insights.Severity.Warning);
            }
        }
		        
        /// <summary>
        /// Expects _item.gdprUserItem to be set; if it is null, the reads below throw, the
        /// exception is reported as an Error, and the page is left without content.
        /// </summary>
        public GDPREditPersonalDataPage( Item _item )
        {
            editNoviPodatak = new Entry
            {
                TextColor = Color.Black,
                Keyboard = Keyboard.Text,
                FontSize = 16,
                BackgroundColor = Color.LightGoldenrodYellow,
                Margin = new Thickness(20, 0, 0, 0)
                
            
            };
            try
            {
                Title = AppResources.GDPREditDataTitle;
                Icon = Device.OnPlatform("ic_people.png", "", "");

                BackgroundColor = Color.White;

                // Rows come from the ItemsSource set in OnAppearing; no ItemSelected handler is
                // attached here, so tapping a header row triggers nothing.
                _listViewHead = new ListView
                {
                    BindingContext =  App.DataService,
                    ItemTemplate = new DataTemplate(typeof(GDPRAppHeaderCell)),
                    HasUnevenRows = true,
                    SeparatorVisibility = SeparatorVisibility.None
                };

                // Local copy used only to fill the label and Entry texts; the save handler updates
                // the passed-in gdprUserItem, not this object.
                var gDPRUser = new GDPRUser();

                gDPRUser.PERSONAL_DATA = _item.gdprUserItem.PERSONAL_DATA;
                gDPRUser.USER_DATA = _item.gdprUserItem.USER_DATA;
                gDPRUser.VALUE_new = _item.gdprUserItem.VALUE_new;
                // Converted to int once, so later changes to the item do not change which record
                // is saved.
                _ID_USER_DATA_PER_PURPOSE = (int)_item.gdprUserItem.ID_USER_DATA_PER_PURPOSE;

                // The eleven star heights sum to 1.0, so each is a direct share: the header list
                // gets 20%, the three value rows 7% each, the spacer above the save bar 24%, and
                // the save bar 10%.
                var layout = new Grid();
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.05, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.07, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.05, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.05, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.07, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.05, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.05, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.07, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.24, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.1, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                layout.Margin = new Thickness(0, 0, 0, 0);
                layout.Padding = new Thickness(0, 0, 0, 0);
                layout.RowSpacing = 0;
                layout.ColumnSpacing = 0;

                // Save icon for the bottom bar; a failed load is retried up to 10 times, 250 ms
                // apart.
                var settingsImage = new CachedImage
                {
                    HeightRequest = 80,
                    WidthRequest = 80,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    RetryCount = 10,
                    RetryDelay = 250,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin=new Thickness(0,2,0,2),
                    Source = "https://media.example/icons/icon_save.gif"
                };

                // Gray backdrop for the save bar; its 6000 requests exceed the cell, so the bar's
                // bounds set the painted area.
                var settings_podatak_path = new BoxView
                {
                    Color = Color.LightGray,
                    WidthRequest = 6000,
                    HeightRequest = 6000,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0,0,0,0),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };




                // Caption and bold value pairs follow: the item's PERSONAL_DATA, then its current
                // USER_DATA, each followed by a one-space label that only fills its spacer row.
                var settings_podatak_name = new Label
                {
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Text = AppResources.GDPRChangeDataFor,
                    TextColor = Color.DarkGray,
                    Margin = new Thickness(15, 0, 0, 0)
                };

                var settings_podatak_value = new Label
                {
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Text = gDPRUser.PERSONAL_DATA,
                    TextColor = Color.Black,
                    Margin = new Thickness(20, 0, 0, 0)
                };

                var settings_podatak_space = new Label
                {
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Text = " ",
                    TextColor = Color.LightGray
                };

                var settings_podatak_name1 = new Label
                {
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Text = AppResources.GDPRCurrentData,
                    TextColor = Color.DarkGray,
                    Margin = new Thickness(15, 0, 0, 0)
                };

                var settings_podatak_value1 = new Label
                {
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Text = gDPRUser.USER_DATA,
                    TextColor = Color.Black,
                    Margin = new Thickness(20, 0, 0, 0)
                };

                var settings_podatak_space1 = new Label
                {
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Text = " ",
                    TextColor = Color.LightGray
                };

                // Unlike the other captions, this one is a literal string rather than an
                // AppResources value.
                var settings_podatak_name2 = new Label
                {
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Text = "NOVI PODATAK:",
                    TextColor = Color.DarkGray,
                    Margin = new Thickness(15, 0, 0, 0)
                };


                // The Entry starts from the item's VALUE_new, and whatever text is left in it is
                // exactly what the save sends.
                editNoviPodatak.Text = gDPRUser.VALUE_new;

                var settings_podatak_space2 = new Label
                {
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Text = " ",
                    TextColor = Color.LightGray
                };




                // row counts up as children are placed, so each child lands in the next row; after
                // the ten adds below it is 10, the save bar's row.
                var row = 0;


                layout.Children.Add(_listViewHead, 0, row++);

                layout.Children.Add(settings_podatak_name, 0, row++);
                layout.Children.Add(settings_podatak_value, 0, row++);
                layout.Children.Add(settings_podatak_space, 0, row++);

                layout.Children.Add(settings_podatak_name1, 0, row++);
                layout.Children.Add(settings_podatak_value1, 0, row++);
                layout.Children.Add(settings_podatak_space1, 0, row++);

                layout.Children.Add(settings_podatak_name2, 0, row++);
                layout.Children.Add(editNoviPodatak, 0, row++);
                layout.Children.Add(settings_podatak_space2, 0, row++);

               


  



                // A transparent BoxView across the whole bottom row carries the save tap, so the
                // full bar is the target, not just the icon.
                var settingsSubTapGestureRecognizer = new TapGestureRecognizer();
                settingsSubTapGestureRecognizer.Tapped += IsSaveTapGestureRecognizer_Tapped;

                var settingsSubTapBoxView = new BoxView
                {
                    BackgroundColor = Color.Transparent,
                    Color = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                settingsSubTapBoxView.GestureRecognizers.Add(settingsSubTapGestureRecognizer);

                // The passed-in gdprUserItem rides on the tap layer's BindingContext, and the save
                // handler reads it back from sender to update that object.
                settingsSubTapBoxView.BindingContext = _item.gdprUserItem;

                // row is not incremented here, so backdrop, icon and tap layer all share row 10;
                // they are layered in add order, with the tap layer on top.
                layout.Children.Add(settings_podatak_path, 0, row);
                layout.Children.Add(settingsImage, 0, row);
                layout.Children.Add(settingsSubTapBoxView, 0, row);



                Content = layout;

            }
            catch (Exception e)
            {
                var attributes = new Dictionary<string, string> {
                    {"Class", "GDPREditPersonalDataPage"},
                    {"Method", "GDPREditPersonalDataPage"}
                };
                // Constructor failures are reported as Error, while the other handlers report as
                // Warning.
                Insights.Report(e, attributes, Insights.Severity.Error);
            }




        }

		/// <summary>
		/// async void because it is an event handler: no caller can observe a failure, so the try
		/// covers both awaited calls and the write-back.
		/// </summary>
		async void IsSaveTapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			// Looked up before the try; it is used only on the failure branch, to show the retry
			// alert.
			var rootPage = Xamarin.Forms.Application.Current.MainPage as RootPage;

			try
			{
                             

                // Unregistered users get an alert and return before the loading mask is shown, so
                // no mask is left to hide.
                if (!App.DataService.SignedInAsRegisteredUser)
                 
                 {
                     await UserDialogs.Instance.AlertAsync(AppResources.GDPRMustBeLoggedInToAccessData, null, AppResources.OkMessage);
                     return;
                 }

                 // The loading mask is shown before the awaited call, and the success and failure
                 // branches and the catch each hide it.
                 UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage, MaskType.Black);

                 // The service reports success as a bool: false leads to the retry alert, and a
                 // thrown exception goes to the catch.
                 if (await App.DataService.EditGDPRUserData(_ID_USER_DATA_PER_PURPOSE, editNoviPodatak.Text))

                 {

                     // Hidden before the awaited alert so the mask does not cover it.
                     UserDialogs.Instance.HideLoading();
 
                     await UserDialogs.Instance.AlertAsync(AppResources.GDPRSavedSuccessfully, null, AppResources.OkMessage); 

                     // sender is the tap BoxView whose BindingContext holds the passed-in
                     // gdprUserItem, so these writes change the caller's object; if the context is
                     // not a GDPRUser, the cast gives null and the write throws into the catch.
                     var gDPRUser = ((BoxView)(sender)).BindingContext as GDPRUser;
                     gDPRUser.VALUE_new = editNoviPodatak.Text;
                     gDPRUser.ID_USER_DATA_PER_PURPOSE = _ID_USER_DATA_PER_PURPOSE;

                     // The saved item goes out on "ItemSelected" as ItemType.GDPRPurposeSelected,
                     // which reopens the personal data page of its purpose.
                     MessagingCenter.Send(new Item { ItemType = ItemType.GDPRPurposeSelected, gdprUserItem = gDPRUser }, "ItemSelected");
                     

                     
                 }

                 

                 else

                 {
                     // The failure path hides the mask and shows the alert on the main thread; the
                     // async lambda is not awaited, so the handler returns before the alert is
                     // dismissed.
                     Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>

                     {
                         
                         UserDialogs.Instance.HideLoading();

                         await rootPage.DisplayAlert(AppResources.EncounteredErrorMessage, AppResources.PleaseTryAgainMessage, AppResources.OkMessage);
                     });

                 }
			
			}
                
            catch (Exception ex)
			{
				// The mask may still be up when the service call or the write-back throws, so it
				// is hidden here too.
				UserDialogs.Instance.HideLoading();
				var attributes = new Dictionary<string, string> {
                    {"Class", "GDPREditPersonalDataPage"},
                    {"Method", "IsStatisticTapGestureRecognizer_Tapped"}
                };
                Insights.Report(ex, attributes, Insights.Severity.Warning);
			} 
		}
                        
        #endregion

	}
}
