/*
 * Shows items as a list and broadcasts the tapped one to any subscriber of the "ItemSelected"
 * message. The constructor wraps each item in a view model and binds them to a recycling ListView.
 * The selection handler forwards the chosen row's AppLink and clears the selection.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using CyvaLix.ViewModels;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using CyvaLix.Cells;

namespace CyvaLix.Pages.SearchPages
{
	public class AppsListPage : ContentPage
	{
		public AppsListPage (List<Item> items)
		{
			#region Init View

			Title = AppResources.AppsListPageTitle;
			Icon = Device.OnPlatform("ic_view_list.png", "", "");

			// With a null or empty list, the page keeps only its title and icon and gets no
			// content.
			if (items == null || !items.Any())
				return;

			List<ItemViewModel> itemViewModels = new List<ItemViewModel>();
			foreach (var item in items) 
			{
				itemViewModels.Add(new ItemViewModel(item));
			}

			#region Create Content

			ListView listView = new ListView (ListViewCachingStrategy.RecycleElement) 
			{
				ItemsSource = itemViewModels, 
				ItemTemplate = new DataTemplate (typeof (ConnectionVMCell)),
				HasUnevenRows = true,
				SeparatorVisibility = SeparatorVisibility.None
			};

			listView.ItemSelected += ListView_ItemSelected;

			#endregion

			Content = listView;

			#endregion

		}

		#region Events

		void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var itemVM = e.SelectedItem as ItemViewModel;
			// Clearing SelectedItem below raises this event again with a null item, and this check
			// ignores that second call.
			if (itemVM == null)
				return;
			MessagingCenter.Send<Item>(itemVM.AppLink, "ItemSelected");

			// Optional - Deselect the Item
			((ListView)sender).SelectedItem = null; 

		}

		#endregion
	}
}
