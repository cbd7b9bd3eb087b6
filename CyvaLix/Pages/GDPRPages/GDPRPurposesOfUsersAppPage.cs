/*
 * Shows the purposes recorded for one user app: a header list, a caption, the purposes list and an
 * info strip at the bottom. OnAppearing binds App.DataService.GDPRUserPurposes and
 * GDPRUserAppHeader and attaches the selection handler; OnDisappearing undoes all three. Selecting
 * a purpose sends an Item of type GDPRPurposeSelected carrying the chosen GDPRUser. Tapping the
 * info strip sends a GDPRInfoSelected item built from the Item passed to the constructor. Both
 * messages go through MessagingCenter under the name "ItemSelected", and exceptions are reported
 * to Insights as warnings.
 */
using FFImageLoading.Forms;
using CyvaLix.Cells;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using System;
using System.Collections.Generic;
using Xamarin;
using Xamarin.Forms;

namespace CyvaLix.Pages.GDPRPages
{
    public class GDPRPurposesOfUsersAppPage : ContentPage
    {
        ListView _listView;
        ListView _listViewHead;
        GDPRUser _prItem;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Attached here and detached in OnDisappearing, so the handler has one
                // subscription for each visible period and one tap sends one message.
                _listView.ItemSelected += ListView_ItemSelected;
                _listView.ItemsSource = App.DataService.GDPRUserPurposes;
                _listViewHead.ItemsSource = App.DataService.GDPRUserAppHeader;
            }
            catch (System.Exception ex)
            {
                Insights.Report(ex, new Dictionary<string, string> { { "Class", "GDPRAppsOfUserPage" }, { "Method", "OnAppearing" } }, Insights.Severity.Warning);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            try
            {
                _listView.ItemSelected -= ListView_ItemSelected;
                _listView.ItemsSource = null;
                // Both lists are cleared so they take the current data service collections when
                // the page appears again.
                _listViewHead.ItemsSource = null;
            }
            catch (Exception ex)
            {
                Insights.Report(ex, new Dictionary<string, string> { { "Class", "GDPRPurposesOfUsersAppPage" }, { "Method", "OnDisappearing" } }, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// The _item argument is not stored in a field. It reaches the tap handler only as the
        /// BindingContext of the info strip's recognizer and box.
        /// </summary>
        public GDPRPurposesOfUsersAppPage(Item _item)
        {
            try
            {
                Title = AppResources.GDPRAppsPurposesTitle;
                Icon = Device.OnPlatform("ic_people.png", "", "");
                BackgroundColor = Color.White;

                _listViewHead = new ListView
                {
                    BindingContext = App.DataService,
                    ItemTemplate = new DataTemplate(typeof(GDPRAppHeaderCell)),
                    HasUnevenRows = true,
                    SeparatorVisibility = SeparatorVisibility.Default
                };

                _listView = new ListView
                {
                    BindingContext = App.DataService,
                    ItemTemplate = new DataTemplate(typeof(GDPRPurposeCell)),
                    HasUnevenRows = true,
                    SeparatorVisibility = SeparatorVisibility.Default
                };

                // Rows of 0.20, 0.05, 0.65 and 0.10 star add up to 1: the header gets 20% of the
                // height, the caption 5%, the purposes list 65% and the info strip 10%.
                var grid = new Grid
                {
                    RowDefinitions = {
                         new RowDefinition { Height = new GridLength (0.20, GridUnitType.Star) },
                         new RowDefinition { Height = new GridLength (0.05, GridUnitType.Star) },
                         new RowDefinition { Height = new GridLength (0.65, GridUnitType.Star) },
                         new RowDefinition { Height = new GridLength(0.10, GridUnitType.Star)}
                     },
                    ColumnDefinitions = {
                        new ColumnDefinition  { Width = new GridLength(1, GridUnitType.Star)}
                     },

                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0, 0, 0, 0),
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };

                // A failed load of the remote icon is retried up to 10 times, 250 ms apart.
                // Downsampling to the 80 by 80 dip request keeps the decoded bitmap no larger than
                // the view.
                var isInfoImage = new CachedImage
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
                    Source = "https://cdn.example/ControlPanel/images/icon_info.gif"
                };

                // The oversized requests are limited to the cell, so this box fills the info row
                // with grey behind the icon.
                var _titleLabelBox = new BoxView
                {
                    Color = Color.LightGray,
                    WidthRequest = 6000,
                    HeightRequest = 6000,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                var _titleLabel = new Label
                {
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.LightGray,
                    Text = AppResources.GDPRGroupsAndPurposes
                };

                grid.Children.Add(_listViewHead, 0, 0);
                grid.Children.Add(_titleLabel, 0, 1);
                grid.Children.Add(_listView, 0, 2);

                // Putting the constructor's Item in the recognizer's BindingContext lets the tap
                // handler read it back from the sender without a field.
                var isInfoTapGestureRecognizer = new TapGestureRecognizer();
                isInfoTapGestureRecognizer.Tapped += IsInfoTapGestureRecognizer_Tapped;
                isInfoTapGestureRecognizer.BindingContext = _item;

                // This transparent box is added last to row 3, so it lies above the grey box and
                // the icon and catches taps across the whole strip.
                var isInfoBoxView = new BoxView
                {
                    WidthRequest = 6000,
                    HeightRequest = 6000,
                    BackgroundColor = Color.Transparent,
                    Color = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    GestureRecognizers = { isInfoTapGestureRecognizer },
                    BindingContext = _item
                };
                // Draw order in row 3 is grey background, then icon, then the invisible tap
                // target.
                grid.Children.Add(_titleLabelBox, 0, 3);
                grid.Children.Add(isInfoImage, 0, 3);
                grid.Children.Add(isInfoBoxView, 0, 3);

                Content = grid;

            }
            catch (System.Exception ex)
            {
                Insights.Report(ex, new Dictionary<string, string> { { "Class", "GDPRAppsOfUserPage" }, { "Method", "GDPRAppsOfUserPage" } }, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Assumes the sender is the BoxView whose first gesture recognizer holds the constructor's
        /// Item. If that Item is null or is not an Item, reading gdprUserItem throws and the tap is
        /// only reported.
        /// </summary>
        void IsInfoTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                var _item = ((TapGestureRecognizer)((BoxView)sender).GestureRecognizers[0]).BindingContext as Item;
                // The message carries only the user item, retyped as GDPRInfoSelected, so the receiver
                // opens the info view for the same app.
                MessagingCenter.Send(new Item { ItemType = ItemType.GDPRInfoSelected, gdprUserItem = _item.gdprUserItem }, "ItemSelected");
            }
            catch (Exception ex)
            {
                Insights.Report(ex, new Dictionary<string, string> { { "Class", "GDPRAppsOfUserPage" }, { "Method", "IsStatisticTapGestureRecognizer_Tapped" } }, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Unlike the statistics page, the message carries the whole selected GDPRUser rather than
        /// an id and title.
        /// </summary>
        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var _item = e.SelectedItem as GDPRUser;
                if (_item != null)
                {
                    // Clearing the selection after sending raises ItemSelected again with a null
                    // item, which the null check skips, so the same purpose can be chosen again.
                    MessagingCenter.Send(new Item
                    {
                        ItemType = ItemType.GDPRPurposeSelected,
                        gdprUserItem = _item
                    }, "ItemSelected");

                    ((ListView)sender).SelectedItem = null;
                }
            }
            catch (System.Exception ex)
            {
                ((ListView)sender).SelectedItem = null;
                // The selection is cleared before reporting, so a failed selection does not leave
                // the row highlighted.
                Insights.Report(ex, new Dictionary<string, string> { { "Class", "GDPRPurposesOfUsersAppPage" }, { "Method", "ListView_ItemSelected" } }, Insights.Severity.Warning);
            }
        }
    }
}
