/*
 * Shows one calendar event in a pink grid: the subject on the left across both rows, and the start
 * and end times stacked on the right. Each label is bound by property name to the binding context.
 */
using Xamarin.Forms;

namespace CyvaLix.Views
{
    public class M1CalendarInlineEventView: ContentView
    {
        public M1CalendarInlineEventView()
        {
            // Star widths of 70 and 30 split the width 70% to 30%, and the two rows share the
            // height equally.
            var grid = new Grid { ColumnDefinitions =
                {
					new ColumnDefinition { Width = new GridLength(70, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) },
                }
            ,
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                },
				BackgroundColor = Color.Pink,
            };
            var subjectLabel = new Label
            {
				HorizontalOptions = LayoutOptions.StartAndExpand,
            };
			subjectLabel.SetBinding(Label.TextProperty, "Subject");
            grid.Children.Add(subjectLabel,0,1,0,2);

            var startTimeLabel = new Label()
            { 
            };
			startTimeLabel.SetBinding(Label.TextProperty, "StartTime");
            grid.Children.Add(startTimeLabel,1,0);

            var endTimeLabel = new Label();
			endTimeLabel.SetBinding(Label.TextProperty, "EndTime");
            grid.Children.Add(endTimeLabel, 1, 1);

            Content = grid;
        }

		/// <summary>
		/// Adds nothing to the base behavior.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
		}
    }
}
