/*
 * Shows the complaints list for one GDPR data group and purpose below the shared app header, with
 * a toolbar button for adding a complaint. The constructor keeps the passed GDPRUser and builds a
 * five-row grid. OnAppearing binds both lists to App.DataService collections, hooks the selection
 * handler and prunes older complaint pages from the navigation stack, and OnDisappearing undoes
 * the bindings and the hook. The add button resets the kept GDPRUser to new-complaint state and
 * posts a GDPRComplaintEditSelected message carrying it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using CyvaLix.Cells;
using CyvaLix.DataObjects;
using CyvaLix.Views;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using CyvaLix.Resources;

namespace CyvaLix.Pages.GDPRPages
{
    public class GDPRComplaintsPage : ContentPage
    {
        ListView _listView;
        /// <summary>
        /// Holds the same GDPRUser object the page was created with, since GDPRUser is a reference
        /// type, so changes made by AddNewComplaint are seen by anything else that references it.
        /// </summary>
        GDPRUser gu = new GDPRUser();
        ListView _listViewHead;

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisappearing keeps a single handler attached
        /// while the page is visible; subscribing without the matching removal would add another
        /// handler on each return to the page.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                _listView.ItemSelected += ListView_ItemSelected;
                _listView.ItemsSource = App.DataService.GDPRComplaintsData;
                _listViewHead.ItemsSource = App.DataService.GDPRUserAppHeader;

                // remove other instances of these page types from the navigation stack
                var existingAddNewPage = Navigation.NavigationStack.FirstOrDefault(x => x.GetType().Equals(typeof(GDPRComplaintsAddNewPage)));
                // FirstOrDefault finds only the first matching page, so at most one add page and
                // one other complaints page are removed per appearance. Example: with a stack of
                // root, complaints A, add page, complaints B, showing B removes the add page and
                // then A, which leaves root and B, so Back from B skips both.
                if (existingAddNewPage != null && existingAddNewPage != this)
                {
                    Navigation.RemovePage(existingAddNewPage);
                }

                // Skipping the page itself keeps the appearing page on the stack; only an earlier
                // instance is dropped.
                var existingComplaintsPage = Navigation.NavigationStack.FirstOrDefault(x => x.GetType().Equals(typeof(GDPRComplaintsPage)));
                if (existingComplaintsPage != null && existingComplaintsPage != this)
                {
                    Navigation.RemovePage(existingComplaintsPage);
                }
            }
            catch (Exception exc)
            {
                var attributes = new Dictionary<string, string> {
                    { "Class", "GDPRComplaintsPage" },
                    { "Method", "OnAppearing" }
                };
                Xamarin.Insights.Report(exc, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Removes the selection handler and both item sources, mirroring OnAppearing, so the lists
        /// are bound to current data again when the page next shows.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            try
            {
                _listView.ItemSelected -= ListView_ItemSelected;
                _listView.ItemsSource = null;
                _listViewHead.ItemsSource = null;
            }
            catch (Exception exc)
            {
                var attributes = new Dictionary<string, string> {
                    { "Class", "GDPRComplaintsPage" },
                    { "Method", "OnDisappearing" }
                };
                Xamarin.Insights.Report(exc, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Uses the item's GDPRUser for the group and purpose labels and keeps it in gu for the add
        /// button.
        /// </summary>
        public GDPRComplaintsPage(Item _item)
        {
            try
            {
                gu = _item.gdprUserItem;

                Title = AppResources.GDPRComplaintsDataTitle;

                //toolbar items
                ToolbarItems.Add(new ToolbarItem("", "ic_add_white_28.png", AddNewComplaint, ToolbarItemOrder.Primary, 0));

                // This is the root content page background color
                BackgroundColor = Color.White;

                _listViewHead = new ListView
                {
                    BindingContext = App.DataService,
                    ItemTemplate = new DataTemplate(typeof(GDPRAppHeaderCell)),
                    HasUnevenRows = true,
                    SeparatorVisibility = SeparatorVisibility.Default
                };

                // Complaint rows; the list is filled from App.DataService.GDPRComplaintsData in
                // OnAppearing, not here.
                _listView = new ListView
                {
                    BindingContext = App.DataService,
                    ItemTemplate = new DataTemplate(typeof(GDPRComplaintsCell)),
                    HasUnevenRows = true,
                    SeparatorVisibility = SeparatorVisibility.Default
                };

                // Five star rows summing to 1.0; the complaints list gets the final 0.63 share of
                // the height.
                var layout = new Grid();
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.05, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.05, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.07, GridUnitType.Star) });
                layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.63, GridUnitType.Star) });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                layout.Margin = new Thickness(0, 0, 0, 0);
                layout.Padding = new Thickness(0, 0, 0, 0);
                layout.RowSpacing = 0;
                layout.ColumnSpacing = 0;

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

                // Grey backdrop for row 3; it is added before the subtitle, so the label draws on
                // top of it.
                var vLine = new BoxView
                {
                    Color = Color.LightGray,
                    WidthRequest = 6000,
                    HeightRequest = 6000,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                // Fixed rows: header 0, group 1, purpose 2, backdrop and subtitle both 3,
                // complaints list 4.
                layout.Children.Add(_listViewHead, 0, 0);
                layout.Children.Add(tLabelGroupTitle, 0, 1);
                layout.Children.Add(tLabelPurpose, 0, 2);
                layout.Children.Add(vLine, 0, 3);
                layout.Children.Add(tLabelSubtitle, 0, 3);
                layout.Children.Add(_listView, 0, 4);

                Content = layout;
            }
            catch (Exception exc)
            {
                var attributes = new Dictionary<string, string> {
                    { "Class", "GDPRComplaintsPage" },
                    { "Method", "GDPRComplaintsPage" }
                };
                Xamarin.Insights.Report(exc, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Prepares the kept GDPRUser for a new complaint: ID -1 is what GDPRComplaintsAddNewPage
        /// reads as new-complaint mode, and clearing COMPLAINT drops the text of any complaint last
        /// shown for it. Because gu is the shared object, these changes also apply to the item it
        /// came from.
        /// </summary>
        private async void AddNewComplaint()
        {
            try
            {
                gu.ID_COMPLAINTS_PER_CONSENT = -1;
                gu.COMPLAINT = null;

                // Any subscriber to the "ItemSelected" key receives this item with the
                // GDPRComplaintEditSelected type and the reset user.
                MessagingCenter.Send(new Item { ItemType = ItemType.GDPRComplaintEditSelected, gdprUserItem = gu }, "ItemSelected");
            }
            catch (Exception exc)
            {
                var attributes = new Dictionary<string, string> {
                    { "Class", "GDPRComplaintsPage" },
                    { "Method", "AddNewComplaint"}
                };
                Xamarin.Insights.Report(exc, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Selecting a row opens nothing; the handler only overwrites the list's SelectedItem.
        /// </summary>
        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = -1;
        }
    }
}
