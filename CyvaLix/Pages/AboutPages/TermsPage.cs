/*
 * Declares an empty page whose constructor sets neither title nor content.
 */
using Xamarin.Forms;

namespace CyvaLix.Pages.AboutPages
{
    public class TermsPage : ContentPage
    {
        public TermsPage()
        {
        }
    }
}
