/*
 * Shows a splash image while the shell app is fetched. Each appearance runs FetchAppDetails, which
 * shows a loading dialog and awaits FetchM1App. It then replaces MainPage with RootPage on
 * success, or with NoInternetConnectionPage on a false result or an exception. After RootPage is
 * set, a stored install referrer longer than 100 characters triggers a GoToInstallReferrerLocation
 * message.
 */
using FFImageLoading.Forms;
using CyvaLix.DataObjects;
using Xamarin.Forms;
using AppResources = CyvaLix.Resources.AppResources;

namespace CyvaLix.Pages
{
    public class SplashPage : ContentPage
    {
        public SplashPage()
        {
            Content = new CachedImage
            {
                Source = "splash.png",
                DownsampleToViewSize = true,
                DownsampleUseDipUnits = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited, so OnAppearing returns at once and the fetch runs on; a second
            // appearance would start a second fetch.
            FetchAppDetails();
        }

        /// <summary>
        /// Exceptions in this async void method are caught below, since none could reach the
        /// caller.
        /// </summary>
        private async void FetchAppDetails()
        {
            try
            {
                //Show loading indicator
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.PleaseWaitMessage);

                //Request M1 App. If the operation succeeds, CurrentApp (when used in RootPage and in fact anywhere else)
                //will have the updated content
                var result = await App.DataService.FetchM1App(App.DataService.ShellAppId);

                //Hide loading indicator
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();

                //Navigate to RootPage
                if (result)
                {
                    var rootPage = new RootPage();
                    // RootPage is built only after a successful fetch, because its constructor
                    // reads CurrentApp right away.
                    Application.Current.MainPage = rootPage;
                    // The null test comes before Length, so a null referrer never reaches it; only
                    // the length test decides, e.g. a 40-character referrer sends nothing.
                    if (Models.InstallReferrerValue.referrer_global != "none" && 
                        Models.InstallReferrerValue.referrer_global != "" && 
                        Models.InstallReferrerValue.referrer_global != string.Empty && 
                        Models.InstallReferrerValue.referrer_global != null && 
                        Models.InstallReferrerValue.referrer_global.Length > 100)
                    {
                        MessagingCenter.Send(new Item { ItemType = ItemType.GoToInstallReferrerLocation }, "ItemSelected");
                    }
                }
                else
                    //Go to NoInternetConnectionPage
                    Application.Current.MainPage = new NoInternetConnectionPage();
            }
            catch (System.Exception e)
            {
                System.Collections.Generic.Dictionary <string, string> attributes = new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Class", "SplashPage" },
                    { "Method", "FetchAppDetails" }
                };
                Xamarin.Insights.Report(e, attributes, Xamarin.Insights.Severity.Warning);
                
                // Any exception, not only a network failure, ends on the no-connection page.
                Application.Current.MainPage = new NoInternetConnectionPage();
            }
        }
    }
}
