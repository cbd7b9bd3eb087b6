/*
 * A TabbedPage subclass that adds nothing, since its constructor is empty.
 */
using Xamarin.Forms;

namespace CyvaLix.Pages
{
    public class UnswipableTabbedPage : TabbedPage
    {
        public UnswipableTabbedPage()
        {
            
        }
    }
}
