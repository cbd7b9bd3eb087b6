/*
 * Shows articles on a month calendar and switches to a day list when a date with events is tapped.
 * Each article becomes one or more events, one per calendar day it covers, so every day it touches
 * gets an entry. The calendar and the list view share one grid cell, and only one is visible at a
 * time. Tapping a date fills the list and hides the calendar, and the list's back arrow reverses
 * that swap.
 */
using CyvaLix.DataObjects;
using CyvaLix.Views;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Syncfusion.SfCalendar.XForms;
using System;
using CyvaLix.Models;

namespace CyvaLix.Pages.ItemsPages
{
    public class ItemsCalendarPage : ContentPage
    {
        SfCalendar _calendar;
        CalendarListView _calendarListView;
        Grid _grid;

        public ItemsCalendarPage(Item item, List<ArticlePartial> articles)
        {
            // Uses the article's own calendar title when the item is an ArticleFull with a
            // non-null title, and otherwise the shared resource title.
            Title = (item as ArticleFull)?.CalendarPageTitle ?? CyvaLix.Resources.AppResources.ItemsCalendarPageTitle;
            // Device.OnPlatform takes the iOS value first, so only iOS gets an icon file; the
            // other platforms get an empty file name.
            Icon = new FileImageSource { File = Device.OnPlatform("ic_event.png", "", "") };

            _grid = new Grid();

            _calendarListView = new CalendarListView();

            _calendarListView.BackArrow.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(() =>
                {
                    // Only visibility is swapped; the list keeps its last items until the next
                    // date selection replaces them.
                    _calendarListView.IsVisible = false;
                    _calendar.IsVisible = true;
                })
            });

            // Starts hidden so the calendar is what the page shows first.
            _calendarListView.IsVisible = false;

            _grid.Children.Add(_calendarListView, 0, 0);

            CalendarEventCollection collection = new CalendarEventCollection();

            foreach (var article in articles)
            {
                // A missing start falls back to the end, and a missing end to
                // default(DateTimeOffset), before converting to local time.
                var startDate = (article.StartsAt ?? article.EndsAt).GetValueOrDefault().LocalDateTime;
                var endDate = article.EndsAt.GetValueOrDefault().LocalDateTime;
                // Counts whole calendar days between the two dates, ignoring times: Mon 14:00 to
                // Wed 10:00 gives 2.
                var days = (endDate.Date - startDate.Date).Days;
                // Same-day spans (0) and ends before the start (negative) both fall to the
                // single-event branch.
                if (days > 0)
                {
                    // The first day runs from the real start time to 23:59:59 of that date.
                    collection.Add(CreateCalendarInlineEvent(article, startDate, startDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59)));
                    // Middle days are covered in full; with days = 1 the loop does nothing, and
                    // only the first and last segments are added.
                    for (int i = 1; i < days; i++)
                    {
                        var additionalDay = startDate.Date.AddDays(i);
                        collection.Add(CreateCalendarInlineEvent(article, additionalDay, additionalDay.AddHours(23).AddMinutes(59).AddSeconds(59)));
                    }
                    // The last day runs from midnight to the real end time, so Mon 14:00 to Wed
                    // 10:00 yields Mon 14:00–23:59:59, Tue 00:00–23:59:59 and Wed 00:00–10:00.
                    collection.Add(CreateCalendarInlineEvent(article, endDate.Date, endDate));
                }
                else
                    collection.Add(CreateCalendarInlineEvent(article, startDate, endDate));
            }

            _calendar = new SfCalendar
            {
                DataSource = collection,
                FirstDayofWeek = 1,
                SelectionMode = Syncfusion.SfCalendar.XForms.SelectionMode.SingleSelection,
                ViewMode = ViewMode.MonthView,
                ShowNavigationButtons = true,
                ShowInlineEvents = false,
                Locale = CyvaLix.Resources.AppResources.Culture,
                TransitionMode = TransitionMode.CardTransition
            };

            _calendar.SelectionChanged += Calendar_SelectionChanged;

            // Added after the list view in the same cell, so the two views overlap and visibility
            // alone decides which is seen.
            _grid.Children.Add(_calendar, 0, 0);

            Content = _grid;
        }

        void Calendar_SelectionChanged(object sender, Syncfusion.SfCalendar.XForms.SelectionChangedEventArgs args)
        {
            // An empty DateAdded gives default(DateTime) here.
            var dateSelected = args.DateAdded.FirstOrDefault();
            // Matches on each segment's start date; because multi-day articles were split per day,
            // a long article is found on every day it spans.
            var eventList = args.Calendar.DataSource.Where(x => x.StartTime.Date.Equals(dateSelected.Date)).ToList();
            // A date with no events leaves the calendar showing and does nothing else.
            if (eventList.Any())
            {
                _calendarListView.SetNewItemsSource(eventList, dateSelected);
                _calendar.IsVisible = false;
                _calendarListView.IsVisible = true;
            }
        }

        /// <summary>
        /// Each segment keeps a reference to its source article so the list view can reach it. All
        /// segments share one colour and are never marked all-day, even when they cover a full day.
        /// </summary>
        M1CalendarInlineEvent CreateCalendarInlineEvent(ArticlePartial articlePartial, DateTime startTime, DateTime endTime)
        {
            return new M1CalendarInlineEvent
            {
                ArticlePartial = articlePartial,
                StartTime = startTime,
                EndTime = endTime,
                Subject = articlePartial.Title,
                Color = Color.FromHex("#27AAE1"),
                IsAllDay = false
            };
        }
    }
}
