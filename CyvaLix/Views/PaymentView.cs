/*
 * Base for payment views that rearrange their layout when the orientation changes.
 */
using Xamarin.Forms;

namespace CyvaLix.Views
{
	public abstract class PaymentView : ContentView
	{
		public abstract void ReorderViewForLandscape();
		public abstract void ReorderViewForPortrait();
	}
}
