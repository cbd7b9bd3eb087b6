/*
 * Builds the sidebar master page as a four-row grid holding the shell app logo, an optional brand
 * block for the current app and the list of sidebar items. Tapping either logo posts a ListOfApps
 * item on "ItemSelected", carrying the shell app id or the current app id. RootPage attaches its
 * handler to ListView and calls SetSidebarContent after the homepage is set. That call shows or
 * hides the brand block and fills the list.
 */
using FFImageLoading.Forms;
using CyvaLix.Cells;
using CyvaLix.DataObjects;
using CyvaLix.Views.Common;
using Xamarin.Forms;
using AppResources = CyvaLix.Resources.AppResources;

namespace CyvaLix.Pages
{
    public class SideBarPage : ContentPage
    {
        /// <summary>
        /// Public so RootPage can attach its ItemSelected handler; its items are only set by
        /// SetSidebarContent.
        /// </summary>
        public ListView ListView;
        Grid _grid;
        private BrandBlock _currentAppBrandBlock;

        public SideBarPage()
        {
            Title = AppResources.SidebarPageTitle;
            Icon = "hamburguer_icon.png";
            BindingContext = App.DataService;
            Padding = new Thickness(0, 25, 0, 0);

            // Row 0 has zero height and holds nothing. Row 1 is fixed at 50 for the logo. Row 2
            // starts collapsed and grows to Auto when the brand block is shown. Row 3 gives the
            // list the remaining space.
            _grid = new Grid()
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = new GridLength(0, GridUnitType.Absolute)},
                    new RowDefinition {Height = new GridLength(50, GridUnitType.Absolute)},
                    new RowDefinition {Height = new GridLength(0, GridUnitType.Absolute)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
                }
            };
            
            var shellAppLogo = new CachedImage()
            {
                Source = "SidebarHeader.png",
                HeightRequest = 50,
                DownsampleToViewSize = true,
                DownsampleUseDipUnits = true
            };
            shellAppLogo.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(ShellAppLogoTapped) });
            _grid.Children.Add(shellAppLogo, 0, 1);

            _currentAppBrandBlock = new BrandBlock { IsVisible = false };
            _currentAppBrandBlock.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(CurrentAppLogoTapped) });
            _grid.Children.Add(_currentAppBrandBlock, 0, 2);
            
            ListView = new ListView(ListViewCachingStrategy.RetainElement)
            {
                SeparatorVisibility = Device.OnPlatform(SeparatorVisibility.None, SeparatorVisibility.Default, SeparatorVisibility.Default),
                SeparatorColor = Color.FromHex("#737373"),
                ItemTemplate = new DataTemplate(typeof(SidebarCell)),
                HasUnevenRows = true
            };
            
            _grid.Children.Add(ListView, 0, 3);
            Content = _grid;
        }

        private void CurrentAppLogoTapped(object obj)
        {
            MessagingCenter.Send(new Item { ItemType = ItemType.ListOfApps, Id = App.DataService.CurrentApp.Id}, "ItemSelected");
        }

        private void ShellAppLogoTapped()
        {
            MessagingCenter.Send(new Item { ItemType = ItemType.ListOfApps, Id = App.DataService.ShellAppId }, "ItemSelected");
        }

        public void SetSidebarContent()
        {
            // When the current app is the main app, the brand block would repeat the shell logo,
            // so it and its row are collapsed together.
            if (App.DataService.CurrentAppEqualsMainApp)
            {
                _currentAppBrandBlock.IsVisible = false;
                _grid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Absolute);
            }
            else
            {
                _currentAppBrandBlock.IsVisible = true;
                _grid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Auto);
            }

            // Replaces the list's items each time, so a later call shows the sidebar items of
            // whatever app is current at that moment.
            ListView.ItemsSource = App.DataService.CurrentApp.SideBarItems;
        }
    }
}
