/*
 * Shows the target URL in a full-page WebView titled with the target's title. Back and forward
 * toolbar buttons move through the web view's own history. Each move happens only when the web
 * view reports that one is possible.
 */
using CyvaLix.DataObjects;
using Xamarin.Forms;
using AppResources = CyvaLix.Resources.AppResources;

namespace CyvaLix.Pages
{
    public class WebViewPage : ContentPage
    {
        private WebView _webView;
        private int _loadedPagesCount;
        private bool _isFirstPageLoad = true;

        public WebViewPage(Target targetItem)
        {
            Title = targetItem.Title;

            // Both buttons use Primary order, so they are shown in the navigation bar rather than
            // in an overflow menu.
            var goBackToolbarItem = new ToolbarItem(AppResources.WebViewPageBackToolbarItemName, "ic_keyboard_arrow_left_white_48dp.png", GoBackTapped, ToolbarItemOrder.Primary);
            ToolbarItems.Add(goBackToolbarItem);

            var goForwardToolbarItem = new ToolbarItem(AppResources.WebViewPageForwardToolbarItemName, "ic_keyboard_arrow_right_white_48dp.png", GoForwardTapped, ToolbarItemOrder.Primary);
            ToolbarItems.Add(goForwardToolbarItem);

            _webView = new WebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = new UrlWebViewSource { Url = targetItem.TargetUrl }
            };
            
            Content = _webView;
        }

        private void GoBackTapped()
        {
            // At the start of the history, e.g. on the first loaded page, CanGoBack is false and
            // the tap does nothing.
            if (_webView.CanGoBack) _webView.GoBack();
        }
        
        private void GoForwardTapped()
        {
            // Forward only has an entry after a Back, so before that the tap does nothing.
            if (_webView.CanGoForward) _webView.GoForward();
        }
    }
}
