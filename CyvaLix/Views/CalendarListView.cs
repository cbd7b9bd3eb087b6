/*
 * Shows one day's calendar events as a list under a header with a back arrow and the date.
 * SetNewItemsSource replaces both the date text and the list. Tapping an event that carries an
 * article sends that article out through an ItemSelected message.
 */
using CyvaLix.DataObjects;
using CyvaLix.Models;
using Syncfusion.SfCalendar.XForms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CyvaLix.Views
{
    public class CalendarListView : ContentView
    {
        Label _dateLabel;
        ListView _listView;
        /// <summary>
        /// No gesture is attached here; only the public getter gives access to the arrow.
        /// </summary>
        public Label BackArrow { get; private set; }

        public CalendarListView()
        {
            Grid grid = new Grid()
            {
                RowDefinitions = {
                    new RowDefinition(){ Height = new GridLength(50)},
                    new RowDefinition(){ Height = new GridLength(1, GridUnitType.Star)},
                },
                ColumnDefinitions = {
                    new ColumnDefinition(){ Width = new GridLength(50)},
                    new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star)},
                }
            };

            BackArrow = new Label()
            {
                Text = "<",
                FontSize = 36,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
            };
            grid.Children.Add(BackArrow, 0, 0);

            _dateLabel = new Label()
            {
                FontSize = 24,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(0, 0, 10, 0)
            };
            grid.Children.Add(_dateLabel, 1, 0);

            // Cells bind by property name, so each item needs Subject and ScheduledAt properties
            // to fill its text and detail lines.
            var listViewCellTemplate = new DataTemplate(typeof(TextCell));
            listViewCellTemplate.SetBinding(TextCell.TextProperty, "Subject");
            listViewCellTemplate.SetBinding(TextCell.DetailProperty, "ScheduledAt");

            _listView = new ListView() { ItemTemplate = listViewCellTemplate };
            _listView.ItemTapped += _listView_ItemTapped;
            grid.Children.Add(_listView, 0, 2, 1, 2);

            Content = grid;
        }


        /// <summary>
        /// Only M1CalendarInlineEvent items that have an ArticlePartial are handled. Any other
        /// tapped item is ignored and stays selected.
        /// </summary>
        private void _listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            M1CalendarInlineEvent eventObj = e.Item as M1CalendarInlineEvent;

            if (eventObj != null && eventObj.ArticlePartial != null)
            {
                // The article is passed as the sender with no argument, so subscribers must
                // register for Item with this key.
                MessagingCenter.Send<Item>(eventObj.ArticlePartial, "ItemSelected");
                _listView.SelectedItem = null;
            }
        }

        public void SetNewItemsSource(List<CalendarInlineEvent> events, DateTime date)
        {
            // The format dd-MM-yyyy gives a two-digit day and month and a four-digit year, joined
            // by dashes.
            _dateLabel.Text = date.ToString("dd-MM-yyyy");

            // A plain List raises no change notifications, so later edits to the same list do not
            // show until it is assigned again.
            _listView.ItemsSource = events;
        }
    }
}
