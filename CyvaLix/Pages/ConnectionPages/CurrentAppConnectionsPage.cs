/*
 * Shows the app's current connections in a list and turns a tap on one into an app-wide
 * ItemSelected message. The constructor builds the list once and keeps it in _listView.
 * OnAppearing attaches the selection handler and the data source, and OnDisappearing removes both;
 * the two must stay matched or the handler would run once per extra appearance. Each step reports
 * failures to Insights instead of throwing.
 */
using System;
using CyvaLix.Cells;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using Xamarin.Forms;

namespace CyvaLix.Pages.ConnectionPages
{
    public class CurrentAppConnectionsPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor and reused across appearances. If construction fails it stays
        /// null, and OnAppearing and OnDisappearing then throw and only report the error.
        /// </summary>
        ListView _listView;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                _listView.ItemSelected += ListView_ItemSelected;
                // The source is assigned on every appearance, so a collection replaced in the data
                // service while the page was hidden is picked up when it shows again.
                _listView.ItemsSource = App.DataService.CurrentAppConnections;
            }
            catch (Exception exception)
            {
                var data = new System.Collections.Generic.Dictionary<string, string>();
                data.Add("Class", "CurrentAppConnectionsPage");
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
                _listView.ItemsSource = null;
            }
            catch (Exception exception)
            {
                var data = new System.Collections.Generic.Dictionary<string, string>();
                data.Add("Class", "CurrentAppConnectionsPage");
                data.Add("Method", "OnDisappearing");

                Xamarin.Insights.Report(exception, data);
            }
        }

        public CurrentAppConnectionsPage()
        {
            try
            {
                Title = AppResources.CurrentAppConnectionsPageTitle;
                Icon = Device.OnPlatform("ic_people.png", "", "");
                BackgroundColor = Color.White;

                _listView = new ListView { BindingContext = App.DataService };
                _listView.ItemTemplate = new DataTemplate(typeof(ConnectionCell));
                _listView.HasUnevenRows = true;
                _listView.SeparatorVisibility = SeparatorVisibility.None;

                Content = _listView;
            }
            catch (Exception exception)
            {
                var data = new System.Collections.Generic.Dictionary<string, string>();
                data.Add("Class", "CurrentAppConnectionsPage");
                data.Add("Method", "CurrentAppConnectionsPage");

                Xamarin.Insights.Report(exception, data);
            }
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Anything that is not an AppConnection falls through without sending anything,
                // including the null that follows clearing the selection below.
                var appConnection = e.SelectedItem as AppConnection;

                if (appConnection != null)
                {
                    // The message carries a new Item holding only the connection's type and Id.
                    // Clearing SelectedItem afterwards lets the same row be tapped again, and the
                    // resulting null selection is ignored by the check above.
                    MessagingCenter.Send(new Item { ItemType = ItemType.AppConnection, Id = appConnection.Id }, "ItemSelected");
                    ((ListView)sender).SelectedItem = null;
                }
            }
            catch (Exception exception)
            {
                ((ListView)sender).SelectedItem = null;

                var data = new System.Collections.Generic.Dictionary<string, string>();
                data.Add("Class", "CurrentAppConnectionsPage");
                data.Add("Method", "ListView_ItemSelected");

                Xamarin.Insights.Report(exception, data);
            }
        }
    }
}
