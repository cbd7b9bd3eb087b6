/*
 * Gives a list cell its layout from compiled XAML. Its constructor and binding-context override
 * catch any exception and report it to Xamarin.Insights, tagged with class and method names,
 * instead of letting it propagate.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyvaLix.Cells
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class M1CardPromoCell : ViewCell
	{
		public M1CardPromoCell ()
		{
			try {
				InitializeComponent ();
			} catch (Exception ex) {
				// Once the failure is reported, construction still completes, keeping whatever
				// InitializeComponent built before it threw.
				Xamarin.Insights.Report (ex, new Dictionary<string, string> {
					{ "Class", "M1CardPromoCell" },
					{ "Method", "M1CardPromoCell" }
				});
			}
		}

		protected override void OnBindingContextChanged ()
		{
			try {
				base.OnBindingContextChanged ();
			} catch (Exception ex) {
				Xamarin.Insights.Report (ex, new Dictionary<string, string> {
					{ "Class", "M1CardPromoCell" },
					{ "Method", "OnBindingContextChanged" }
				});
			}
		}
	}
}
