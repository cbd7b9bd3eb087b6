/*
 * Subclasses WebView without adding members; the constructor only runs the base one.
 */
using Xamarin.Forms;

namespace CyvaLix.Views
{
    public class UnscrollableWebView : WebView
    {
        public UnscrollableWebView()
        {
        }
    }
}
