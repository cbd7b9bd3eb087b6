/*
 * A page showing only a fixed "Redirect to referrer" title and a please-wait label.
 */
using Xamarin.Forms;

namespace CyvaLix.Pages.ArticlePages
{
    public class RedirectToReferrerPage : ContentPage
    {
        public RedirectToReferrerPage()
        {
            Title = "Redirect to referrer";
            Content = new Label { Text = "Redirect to referrer...please wait!" };
        }
    }
}
