/*
 * Label subclass that adds no behavior beyond the base Label.
 */
using Xamarin.Forms;

namespace CyvaLix.Views
{
	public class HtmlLabel : Label
	{
		public HtmlLabel()
		{

		}
	}
}
