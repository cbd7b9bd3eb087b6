// Stands in for Syncfusion's SfCalendar (a month calendar with events). It keeps its events and
// settings for the text host to draw; the host picks a day with SelectDate, which raises
// SelectionChanged as a tap on the day does.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
	/// <summary>How many days can be selected.</summary>
	public enum SelectionMode
	{
		SingleSelection
	}

	/// <summary>What the calendar shows.</summary>
	public enum ViewMode
	{
		MonthView
	}

	/// <summary>Animation between months.</summary>
	public enum TransitionMode
	{
		CardTransition
	}

	/// <summary>An event shown on a day.</summary>
	public class CalendarInlineEvent
	{
		public DateTime StartTime { get; set; }

		public DateTime EndTime { get; set; }

		public string Subject { get; set; }

		public Color Color { get; set; }

		public bool IsAllDay { get; set; }
	}

	/// <summary>The events of a calendar.</summary>
	public class CalendarEventCollection : ObservableCollection<CalendarInlineEvent>
	{
	}

	/// <summary>A change of the selected days.</summary>
	public class SelectionChangedEventArgs : EventArgs
	{
		public SelectionChangedEventArgs(SfCalendar calendar, List<DateTime> dateAdded)
		{
			Calendar = calendar;
			DateAdded = dateAdded;
		}

		/// <summary>The calendar selected in.</summary>
		public SfCalendar Calendar { get; }

		/// <summary>Days newly selected.</summary>
		public List<DateTime> DateAdded { get; }
	}

	/// <summary>A month calendar.</summary>
	public class SfCalendar : View
	{
		/// <summary>The events shown.</summary>
		public CalendarEventCollection DataSource { get; set; }

		/// <summary>First column of a week: 0 Sunday, 1 Monday, ...</summary>
		public int FirstDayofWeek { get; set; }

		public SelectionMode SelectionMode { get; set; }

		public ViewMode ViewMode { get; set; }

		public bool ShowNavigationButtons { get; set; }

		/// <summary>True: a selected day lists its events under the month.</summary>
		public bool ShowInlineEvents { get; set; }

		/// <summary>Language of month and day names.</summary>
		public CultureInfo Locale { get; set; }

		public TransitionMode TransitionMode { get; set; }

		/// <summary>The day selected last; null before any.</summary>
		public DateTime? SelectedDate { get; private set; }

		/// <summary>Raised when the user selects a day.</summary>
		public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

		/// <summary>Selects a day as the user's tap on it does.</summary>
		public void SelectDate(DateTime date)
		{
			SelectedDate = date.Date;
			SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(this, new List<DateTime> { date.Date }));
		}
	}
}
