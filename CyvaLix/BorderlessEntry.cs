/*
 * Subclasses Entry without adding any members; the empty constructor adds no behaviour.
 */
using Xamarin.Forms;

namespace CyvaLix
{
	public class BorderlessEntry : Entry
	{
		public BorderlessEntry()
		{
		}
	}
}
