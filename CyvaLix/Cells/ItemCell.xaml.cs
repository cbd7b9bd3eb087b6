/*
 * A list cell that loads its XAML layout and reports any exception from loading or from a
 * binding-context change to Xamarin Insights as a warning, instead of letting it propagate.
 */
using System;

using Xamarin.Forms;
using Xamarin;

using System.Collections.Generic;

namespace CyvaLix.Cells
{
	public partial class ItemCell : ViewCell
	{
		public ItemCell()
		{
			try
			{

				InitializeComponent();
			}
			catch (Exception ex)
			{
                // The class and method tags tell the two report sites apart in Insights.
                Dictionary<string, string> data = new Dictionary<string, string>
                {
                    {"Class", "ItemCell"},
                    {"Method", "ItemCell"}
                };
                Insights.Report(ex, data, Insights.Severity.Warning);
			}
		}

		protected override void OnBindingContextChanged()
		{
			try
			{
				base.OnBindingContextChanged();
			}
			catch (Exception ex)
			{
                Dictionary<string, string> data = new Dictionary<string, string>
                {
                    {"Class", "ItemCell"},
                    {"Method", "OnBindingContextChanged"}
                };
                Insights.Report(ex, data, Insights.Severity.Warning);
			}
		}
	}
}
