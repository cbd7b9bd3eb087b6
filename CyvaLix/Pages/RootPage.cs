/*
 * Acts as the app shell: SideBarPage is the master and a NavigationPage is the detail. The
 * constructor binds the title to the current app, hooks the sidebar's selection and starts the
 * detail with a blank placeholder ContentPage. On the first appearance, SetHomepage inserts a
 * tabbed Menu page or a DashboardPage before that placeholder and pops to root. This makes the
 * homepage the only page on the stack. Sidebar taps are forwarded on the "ItemSelected" message,
 * and exceptions are reported to Insights tagged with class and method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CyvaLix.DataObjects;
using CyvaLix.Pages.ItemsPages;
using Xamarin.Forms;
using Menu = CyvaLix.DataObjects.Menu;

namespace CyvaLix.Pages
{
    public class RootPage : MasterDetailPage
    {
        private NavigationPage _navigationPage;
        private SideBarPage _sideBarPage;
        /// <summary>
        /// Makes sure the homepage is built only on the first OnAppearing; later appearances keep
        /// the current navigation stack.
        /// </summary>
        private bool _appearingForTheFirstTime = true;

        public RootPage()
        {
            try
            {
                BindingContext = App.DataService.CurrentApp;
                // Resolves against CurrentApp, the BindingContext set on the line above, so the
                // page title follows the app's Title.
                this.SetBinding(TitleProperty, "Title");
                _sideBarPage = new SideBarPage();
                _sideBarPage.ListView.ItemSelected += ListView_ItemSelected;
                Master = _sideBarPage;

                //Select initial view
                _navigationPage = new NavigationPage(new ContentPage())
                {
                    BarBackgroundColor = string.IsNullOrWhiteSpace(App.DataService.CurrentApp.MainColor) ? Color.White : Color.FromHex(App.DataService.CurrentApp.MainColor)
                };

                // The placeholder page is the anchor SetHomepage inserts before; with an empty
                // stack FirstOrDefault would give null and no homepage would be set.
                Detail = _navigationPage;

                IsPresentedChanged += Handle_IsPresentedChanged;
            }
            catch (Exception e)
            {
                // Failures here are only reported, so the page may be left without a master or a
                // detail.
                Dictionary<string, string> attributes = new Dictionary<string, string>
                {
                    { "Class", "RootPage" },
                    { "Method", "RootPage" }
                };
                Xamarin.Insights.Report(e, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_appearingForTheFirstTime)
            {
                // The task is not awaited, so the flag is cleared as soon as SetHomepage reaches
                // its first await.
                SetHomepage(true);
                _appearingForTheFirstTime = false;
            }
        }
        
        private void Handle_IsPresentedChanged(object sender, EventArgs e)
        {
        }

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                var listView = sender as ListView;
                if (e.SelectedItem is Item)
                {
                    var item = e.SelectedItem as Item;
                    // Clearing the selection lets the same row be tapped again; it also raises
                    // ItemSelected with a null item, which the type check above skips.
                    listView.SelectedItem = null;
                    // ListOfApps rows only lose their selection here; every other item closes the
                    // sidebar and is broadcast to whoever handles "ItemSelected".
                    if (!item.ItemType.Equals(ItemType.ListOfApps))
                    {
                        IsPresented = false;
                        MessagingCenter.Send(item, "ItemSelected");
                    }
                    
                }
            }
            catch (Exception exception)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>
                {
                    { "Class", "RootPage" },
                    { "Method", "ListView_ItemSelected" }
                };
                Xamarin.Insights.Report(exception, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// showLoading decides whether the method shows a loading dialog; each path that showed the
        /// dialog hides it with the same flag.
        /// </summary>
        public async Task SetHomepage(bool showLoading)
        {
            if (showLoading)
                UserDialogs.Instance.ShowLoading();
            
            try
            {
                _navigationPage.BarBackgroundColor = string.IsNullOrWhiteSpace(App.DataService.CurrentApp.MainColor) ? Color.White : Color.FromHex(App.DataService.CurrentApp.MainColor);

                //Show homepage
                if (App.DataService.CurrentApp.HomepageItem.ItemType == ItemType.Menu)
                {
                    var menu = App.DataService.CurrentApp.HomepageItem as Menu;
                    // A HomepageItem that is typed Menu but is not a Menu object returns here,
                    // before the sidebar is filled.
                    if (menu == null) return;
                    var itemsTabbedPage = new ItemsTabbedPage(menu, menu.Children);
                    var first = _navigationPage.Navigation.NavigationStack.FirstOrDefault();
                    if (first == null) return;
                    // For example, the stack [placeholder] becomes [tabbed page, placeholder], and
                    // PopToRootAsync then leaves only [tabbed page].
                    _navigationPage.Navigation.InsertPageBefore(itemsTabbedPage, first);
                    await _navigationPage.Navigation.PopToRootAsync();
                    if (showLoading)
                        UserDialogs.Instance.HideLoading();
                }
                else if (App.DataService.CurrentApp.HomepageItem.ItemType == ItemType.Dashboard)
                {
                    var dashboardPage = new DashboardPage();
                    // The DashboardPage constructor already calls this, so the items are set a
                    // second time from the same data.
                    dashboardPage.SetDashboardItems();
                    var first = _navigationPage.Navigation.NavigationStack.FirstOrDefault();
                    if (first == null) return;
                    _navigationPage.Navigation.InsertPageBefore(dashboardPage, first);
                    await _navigationPage.Navigation.PopToRootAsync();
                    if (showLoading)
                        UserDialogs.Instance.HideLoading();
                }
                else if (showLoading)
                    UserDialogs.Instance.HideLoading();

               
                // This also runs when the homepage is neither Menu nor Dashboard, so the
                // sidebar is filled even when the detail page stays blank.
                _sideBarPage.SetSidebarContent();
                // Resets the master icon each time the homepage is rebuilt.
                Master.Icon = "hamburguer_icon.png";

            }
            catch (Exception e)
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>
                {
                    { "Class", "RootPage" },
                    { "Method", "SetHomepage" }
                };
                Xamarin.Insights.Report(e, attributes, Xamarin.Insights.Severity.Warning);
                if (showLoading)
                    UserDialogs.Instance.HideLoading();
            }
        }
    }
}
