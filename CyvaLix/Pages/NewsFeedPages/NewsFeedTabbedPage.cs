/*
 * Groups the news feed into two tabs, with articles first and apps second, each built once here.
 */
using Xamarin.Forms;

using CyvaLix.Resources;

namespace CyvaLix.Pages.NewsFeedPages
{
	public class NewsFeedTabbedPage : TabbedPage
	{
		public NewsFeedTabbedPage ()
		{
            Title = AppResources.NewsFeedTabbedPageTitle;

            Children.Add(new NewsFeedArticlesListPage());
            Children.Add(new NewsFeedAppsListPage());
		}
	}
}
