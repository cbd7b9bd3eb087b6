/*
 * Builds the dashboard homepage from the current app's homepage Menu, showing its children either
 * in a list view or in a grid view that share one grid. Both views are created hidden before
 * InitializeComponent and are added to the XAML grid afterwards. SetDashboardItems then decides
 * which of the two is visible. A search button in the toolbar posts a Connections item on the
 * "ItemSelected" message.
 */
using CyvaLix.DataObjects;
using CyvaLix.Views;
using Xamarin.Forms;
using Menu = CyvaLix.DataObjects.Menu;

namespace CyvaLix.Pages
{
	public partial class DashboardPage : ContentPage
	{
		private Menu _menu;
		private readonly ItemsListView _itemsListView;
		private readonly ItemsGridView _itemsGridView;
	    
		public DashboardPage()
		{
		    _itemsListView = new ItemsListView { IsVisible = false };
		    _itemsGridView = new ItemsGridView { IsVisible = false };
		    _itemsListView.ListView.IsPullToRefreshEnabled = false;

			// _grid and _backgroundImage come from the XAML, so the two views can only be added to
			// the grid after this call.
			InitializeComponent ();

		    ToolbarItems.Add(new ToolbarItem("", "ic_search_white_28.png", ConnectionsToolbarItemTapped, ToolbarItemOrder.Primary));
		    _grid.Children.Add(_itemsListView);
		    _grid.Children.Add(_itemsGridView);

		    SetDashboardItems();
		}

	    private async void ConnectionsToolbarItemTapped()
	    {
            MessagingCenter.Send(new Item { ItemType = ItemType.Connections },"ItemSelected");
        }

		public void SetDashboardItems()
		{
		    _menu = App.DataService.CurrentApp.HomepageItem as Menu;

		    // If the homepage item is not a Menu, the method returns here and the page keeps its
		    // XAML defaults.
		    if (_menu == null) return;

            //Title
            Title = App.DataService?.CurrentApp?.Title == null ? string.Empty : App.DataService.CurrentApp.Title;

		    //Background
		    if (!string.IsNullOrWhiteSpace(_menu.PageBackgroundImageUrl))
		    {
		        _backgroundImage.Source = _menu.PageBackgroundImageUrl;
		    }
		    else
		    {
                _backgroundImage.Source = string.Empty;
		        // The color is used only when there is no background image; a blank color string
		        // falls back to white.
		        _grid.BackgroundColor = !string.IsNullOrWhiteSpace(_menu.PageBackgroundColor) ? Color.FromHex(_menu.PageBackgroundColor) : Color.White;
		    }

            //Content
		    if (_menu.MenuDisplayType.Equals(MenuDisplayType.List))
		    {
		        _itemsListView.ListView.ItemsSource = _menu.Children;
		        _itemsGridView.IsVisible = false;
		        _itemsListView.IsVisible = true;
            }
            // A display type other than List or Grid changes neither view's visibility, so on the
            // first call both views stay hidden.
            if (_menu.MenuDisplayType.Equals(MenuDisplayType.Grid))
		    {
		        _itemsListView.IsVisible = false;
                _itemsGridView.IsVisible = true;
                _itemsGridView.Menu = _menu;
                _itemsGridView.SetDashboardItems(_menu.Children);
            }
		}
	}
}
