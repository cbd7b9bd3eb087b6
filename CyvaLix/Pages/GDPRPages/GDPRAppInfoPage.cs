/*
 * Shows one GDPR information entry. The constructor builds a three-row grid holding a header list,
 * a bold title label and a web view, and takes the title from the first entry of
 * App.DataService.gdprAppInfoData. OnAppearing then loads that entry's HTML into the web view and
 * binds the header list to GDPRUserAppHeader. OnDisappearing clears both, so they are set again on
 * each appearance. Exceptions in all three methods are caught and reported to Insights as warnings
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using CyvaLix.Cells;
using Xamarin;
using Xamarin.Forms;
using CyvaLix.DataObjects;
using CyvaLix.Resources;

namespace CyvaLix.Pages.GDPRPages
{
    public class GDPRAppInfoPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor; its Source is only set while the page is showing.
        /// </summary>
        WebView _webView;
        ListView _listViewHead;

        /// <summary>
        /// Needs the constructor to have created both views. If gdprAppInfoData has no element 0,
        /// the indexer throws, the header list is left unbound and the error is reported.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                _webView.Source = new HtmlWebViewSource { Html = App.DataService.gdprAppInfoData[0].TEXT };
                _listViewHead.ItemsSource = App.DataService.GDPRUserAppHeader;
            }
            catch (System.Exception ex)
            {
                Insights.Report(ex, new Dictionary<string, string> { { "Class", "GDPRAppInfoPage" }, { "Method", "OnAppearing" } }, Insights.Severity.Warning);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            try
            {
                // Releases the HTML and the list items between appearances; OnAppearing assigns
                // them again from the data service.
                _webView.Source = null;
                _listViewHead.ItemsSource = null;
            }
            catch (Exception ex)
            {
                Insights.Report(ex, new Dictionary<string, string> { { "Class", "GDPRAppInfoPage" }, { "Method", "OnDisappearing" } }, Insights.Severity.Warning);
            }
        }

        public GDPRAppInfoPage(Item _item)
        {
            try
            {
                Title = AppResources.GDPRAppsInfoTitle;
                Icon = Device.OnPlatform("ic_people.png", "", "");
                BackgroundColor = Color.White;

                _listViewHead = new ListView
                {
                    BindingContext = App.DataService,
                    ItemTemplate = new DataTemplate(typeof(GDPRAppHeaderCell)),
                    HasUnevenRows = true,
                    SeparatorVisibility = SeparatorVisibility.Default
                };

                _webView = new WebView { };

                // The star heights 0.20, 0.05 and 0.75 add up to 1. The header therefore gets 20%
                // of the page height, the title 5% and the web view 75%.
                var grid = new Grid
                {
                    RowDefinitions = {
                         new RowDefinition { Height = new GridLength (0.20, GridUnitType.Star) },
                         new RowDefinition { Height = new GridLength (0.05, GridUnitType.Star) },
                         new RowDefinition { Height = new GridLength(0.75, GridUnitType.Star)}
                     },

                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0, 0, 0, 0),
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };

                var _titleLabel = new Label
                {
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.Black,
                    Text = App.DataService.gdprAppInfoData[0].TITLE

                };

                // Grid.Children.Add(view, column, row) puts all three views in column 0, one per
                // row, in the same order as the row definitions.
                grid.Children.Add(_listViewHead, 0, 0);
                grid.Children.Add(_titleLabel, 0, 1);
                grid.Children.Add(_webView, 0, 2);

                Content = grid;

            }
            catch (System.Exception ex)
            {
                Insights.Report(ex, new Dictionary<string, string> { { "Class", "GDPRAppInfoPage" }, { "Method", "GDPRAppInfoPage" } }, Insights.Severity.Warning);
            }
        }
    }
}
