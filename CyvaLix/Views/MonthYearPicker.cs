/*
 * Picker that offers either the months 1 to 12 or the current year and the next nineteen, and
 * keeps the chosen number in the bindable SelectedItem. The item list is rebuilt each time the
 * binding context changes, based on SelectionType at that moment, and the entry equal to
 * SelectedItem is preselected. Picking an entry raises SelectedIndexChanged, whose handler parses
 * the item text back into SelectedItem, whose setter also copies the number into Title.
 */
using System;
using System.Linq;
using CyvaLix.Enums;
using Xamarin.Forms;

namespace CyvaLix.Views
{
    public sealed class MonthYearPicker : BorderlessPicker
    {
        /// <summary>
        /// Default 0 matches no month or year, so no entry is preselected until a value is
        /// assigned.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
	        BindableProperty.Create<MonthYearPicker, int>(w => w.SelectedItem, 0);

        /// <summary>
        /// Defaults to Month; set it before the binding context changes, since only then are the
        /// items rebuilt.
        /// </summary>
        public static readonly BindableProperty PickerTypeProperty =
	        BindableProperty.Create<MonthYearPicker, PickerType>(w => w.SelectionType, PickerType.Month);


        public PickerType SelectionType
        {
            get { return (PickerType)GetValue(PickerTypeProperty); }
            set { SetValue(PickerTypeProperty, value); }
        }

        public int SelectedItem
        {
            get { return (int)GetValue(SelectedItemProperty); }
            set 
            {
                SetValue(SelectedItemProperty, value);
                // Mirrors the chosen number as the picker's title text.
                Title = value.ToString();
            }
        }

        public MonthYearPicker()
        {
            SelectedIndexChanged += MonthYearPicker_SelectedIndexChanged;
        }

        /// <summary>
        /// Items are numeric strings, so the selected text parses directly to an int. Clearing the
        /// items leaves no selection (index -1), which keeps the value.
        /// </summary>
        private void MonthYearPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (SelectedIndex < 0)
                return;
            var item = Items.ElementAt(SelectedIndex);
            SelectedItem = Int32.Parse(item);
        }

        protected override void OnBindingContextChanged()
        {
            // Clearing first stops a repeated binding context change from appending a second set
            // of entries.
            Items.Clear();
            if (SelectionType == PickerType.Year)
            {
                var year = DateTime.Now.Year;
                // Twenty entries from the current year up; with current year Y and SelectedItem
                // Y+3, index 3 is selected, while a value outside the range selects nothing.
                while (year < DateTime.Now.Year + 20)
                {
                    Items.Add(year.ToString());
                    if (year == SelectedItem)
                    {
                        // Setting the index raises SelectedIndexChanged, which writes the same
                        // year back into SelectedItem.
                        SelectedIndex = year - DateTime.Now.Year;
                    }
                    year++;
                }
            }
            else if (SelectionType == PickerType.Month)
            {
                for (int i = 1; i <= 12; i++)
                {
                    Items.Add(i.ToString());
                    if (i == SelectedItem)
                    {
                        // Month 1 sits at index 0, so SelectedItem 5 selects index 4.
                        SelectedIndex = i - 1;
                    }
                }
            }
        }
    }
}
