/*
 * Builds the tabbed connections screen from a menu item. The page takes the item's title and adds
 * up to three tabs in a fixed order: current app connections, then the signed-in user's favorites,
 * then search. Each tab is created inside its own try block, so if one tab fails to construct it
 * is reported to Insights and the remaining tabs are still added.
 */
using CyvaLix.DataObjects;
using Xamarin.Forms;

namespace CyvaLix.Pages.ConnectionPages
{
    public class ConnectionsTabbedPage : TabbedPage
    {
        public ConnectionsTabbedPage(Item item)
        {
            BackgroundColor = Color.White;
            Title = item.Title;

            try
            {
                var currentAppConnectionsPage = new CurrentAppConnectionsPage();
                Children.Add(currentAppConnectionsPage);
            }
            catch (System.Exception exception)
            {
                // The Method value names the page being built rather than a method, which lets
                // reports tell the three tabs apart.
                var data = new System.Collections.Generic.Dictionary<string, string>();
                data.Add("Class", "ConnectionsTabbedPage");
                data.Add("Method", "currentAppConnectionsPage");

                Xamarin.Insights.Report(exception, data);
            }

            // The favorites tab appears only for registered users, so guests see two tabs and the
            // search tab moves from third to second position.
            if (App.DataService.SignedInAsRegisteredUser)
            {
                try
                {
                    var currentUserFavoriteAppConnectionsPage = new CurrentUserFavoriteAppConnectionsPage();
                    Children.Add(currentUserFavoriteAppConnectionsPage);
                }
                catch (System.Exception exception)
                {
                    var data = new System.Collections.Generic.Dictionary<string, string>();
                    data.Add("Class", "ConnectionsTabbedPage");
                    data.Add("Method", "currentUserFavoriteAppConnectionsPage");

                    Xamarin.Insights.Report(exception, data);
                }
            }

            try
            {
                var searchConnectionsPage = new SearchConnectionsPage();
                Children.Add(searchConnectionsPage);
            }
            catch (System.Exception exception)
            {
                var data = new System.Collections.Generic.Dictionary<string, string>();
                data.Add("Class", "ConnectionsTabbedPage");
                data.Add("Method", "searchConnectionsPage");

                Xamarin.Insights.Report(exception, data);
            }
        }
    }
}
