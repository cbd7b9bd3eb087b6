/*
 * A Xamarin.Forms list cell that catches exceptions from building its XAML layout and from
 * binding-context changes, and reports each one to Insights as a warning tagged with class and
 * method, rather than letting it propagate.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using Xamarin;

namespace CyvaLix.Cells
{
	public partial class M1CardOrdinaryCell : ViewCell
	{
		public M1CardOrdinaryCell ()
		{
			try{
				// If layout loading throws, the cell still exists, but without its XAML content.
				InitializeComponent ();
			}
			catch(Exception ex)
			{
				var data = new Dictionary<string, string>();
				data.Add("Class", "M1CardOrdinaryCell");
				data.Add("Method", "M1CardOrdinaryCell");
				Insights.Report(ex, data, Insights.Severity.Warning);
			}
		}

		protected override void OnBindingContextChanged ()
		{
			try{
				base.OnBindingContextChanged ();
			}
			catch(Exception ex)
			{
				var data = new Dictionary<string, string>();
				data.Add("Class", "M1CardOrdinaryCell");
				data.Add("Method", "OnBindingContextChanged");
				Insights.Report(ex, data, Insights.Severity.Warning);
			}
		}
	}
}
