using CyvaLix.DataObjects;
using Syncfusion.SfCalendar.XForms;

namespace CyvaLix.Models
{
	/// <summary>
	/// A calendar event for one day of an article; ScheduledAt is its time span as shown in the
	/// day's list, e.g. "10:00 - 15:00".
	/// </summary>
	public class M1CalendarInlineEvent : CalendarInlineEvent
	{
		public ArticlePartial ArticlePartial { get; set; }

		public string ScheduledAt => string.Format("{0:HH:mm} - {1:HH:mm}", StartTime, EndTime);
	}
}
