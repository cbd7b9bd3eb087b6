/*
 * Lists the signed-in user's favorite connections, with the same lifecycle as the
 * current-connections list. The list is built once in the constructor, bound to
 * MyFavoriteConnections and given its selection handler each time the page appears, and unbound
 * when it disappears. A tapped favorite becomes an ItemSelected message carrying an AppConnection
 * item, and each step reports exceptions to Insights rather than letting them escape.
 */
using System;
using CyvaLix.Cells;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using Xamarin.Forms;

namespace CyvaLix.Pages.ConnectionPages
{
    public class CurrentUserFavoriteAppConnectionsPage : ContentPage
    {
        ListView _listView;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Subscribing here and unsubscribing in OnDisappearing keeps a single handler
                // attached however often the tab is revisited.
                _listView.ItemSelected += ListView_ItemSelected;
                _listView.ItemsSource = App.DataService.MyFavoriteConnections;
            }
            catch (Exception exception)
            {
                var data = new System.Collections.Generic.Dictionary<string, string>();
                data.Add("Class", "CurrentUserFavoriteAppConnectionsPage");
                data.Add("Method", "OnAppearing");

                Xamarin.Insights.Report(exception, data);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            try
            {
                _listView.ItemSelected -= ListView_ItemSelected;
                // Clearing the source detaches the list from the favorites collection while the
                // page is hidden; OnAppearing assigns it again.
                _listView.ItemsSource = null;
            }
            catch (Exception exception)
            {
                var data = new System.Collections.Generic.Dictionary<string, string>();
                data.Add("Class", "CurrentUserFavoriteAppConnectionsPage");
                data.Add("Method", "OnDisappearing");

                Xamarin.Insights.Report(exception, data);
            }
        }

        public CurrentUserFavoriteAppConnectionsPage()
        {
            try
            {
                Title = AppResources.CurrentUserFavoriteAppConnectionsPageTitle;
                Icon = Device.OnPlatform("ic_grade.png", "", "");
                BackgroundColor = Color.White;

                // Rows use ConnectionCell with uneven heights so each cell can size to its
                // content, and separators are hidden.
                _listView = new ListView { BindingContext = App.DataService };
                _listView.ItemTemplate = new DataTemplate(typeof(ConnectionCell));
                _listView.HasUnevenRows = true;
                _listView.SeparatorVisibility = SeparatorVisibility.None;

                Content = _listView;
            }
            catch (Exception exception)
            {
                var data = new System.Collections.Generic.Dictionary<string, string>();
                data.Add("Class", "CurrentUserFavoriteAppConnectionsPage");
                data.Add("Method", "CurrentUserFavoriteAppConnectionsPage");

                Xamarin.Insights.Report(exception, data);
            }
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var appConnection = e.SelectedItem as AppConnection;

                if (appConnection != null)
                {
                    // Sends a fresh Item of type AppConnection with the selected Id, then resets
                    // SelectedItem so the row can be chosen again. The reset re-enters this
                    // handler with a null item, which the cast check ignores.
                    MessagingCenter.Send(new Item { ItemType = ItemType.AppConnection, Id = appConnection.Id }, "ItemSelected");
                    ((ListView)sender).SelectedItem = null;
                }
            }
            catch (Exception exception)
            {
                ((ListView)sender).SelectedItem = null;

                var data = new System.Collections.Generic.Dictionary<string, string>();
                data.Add("Class", "CurrentUserFavoriteAppConnectionsPage");
                data.Add("Method", "ListView_ItemSelected");

                Xamarin.Insights.Report(exception, data);
            }
        }
    }
}
