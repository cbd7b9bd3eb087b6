/*
 * Provides a content view, laid out from compiled XAML, whose public tap recognizer lets callers
 * attach tap handlers. Construction and binding-context changes report any exception with class
 * and method tags rather than throwing.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyvaLix.Cells
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class MediaItemCell : ContentView
	{
		public TapGestureRecognizer TapGestureRecognizer;

		public MediaItemCell ()
		{
			try {
				// The recognizer is created first, so the public field is set even if XAML loading
				// fails; in that case the add below is skipped and taps are never detected.
				TapGestureRecognizer = new TapGestureRecognizer ();
				InitializeComponent ();
				GestureRecognizers.Add (TapGestureRecognizer);
			} catch (Exception ex) {
				Xamarin.Insights.Report (ex, new Dictionary<string, string> {
					{ "Class", "MediaItemCell" },
					{ "Method", "MediaItemCell" }
				});
			}
		}

		protected override void OnBindingContextChanged ()
		{
			try {
				base.OnBindingContextChanged ();
			} catch (Exception ex) {
				Xamarin.Insights.Report (ex, new Dictionary<string, string> {
					{ "Class", "MediaItemCell" },
					{ "Method", "OnBindingContextChanged" }
				});
			}
		}
	}
}
