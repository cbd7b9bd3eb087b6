/*
 * Sets up the Xamarin.Forms application and shares its state through static members. It picks a UI
 * culture and falls back to en-US unless the device culture is Croatian, Dutch, German or
 * Slovenian. It builds a gender lookup keyed by localized names, starts two background icon loads,
 * creates the data service and shows the splash page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

using CyvaLix.DataObjects;
using System.Globalization;
using CyvaLix.Resources;
using CyvaLix.Interfaces;
using CyvaLix.Services;
using Splat;

namespace CyvaLix
{
	public partial class App : Application
	{
		public static IBitmap ErrorImage { get; private set; }
		public static IBitmap SuccessImage { get; private set; }

		public static Dictionary<string, Gender> Genders;
		public static string BaseUrl;
		public static DataService DataService { get; private set; }

		/// <summary>
		/// One for the process: each instance subscribes to the navigation messages again.
		/// </summary>
		static NavigationService _navigationService;

		public App()
		{
			InitializeComponent();

			var ci = DependencyService.Get<ILocalize>()
				.GetCurrentCultureInfo();
			// This is a prefix match, so cultures such as "de-AT" or "hr-HR" are kept.
			if (!(ci.Name.StartsWith("hr", StringComparison.OrdinalIgnoreCase) || ci.Name.StartsWith("nl", StringComparison.OrdinalIgnoreCase) || ci.Name.StartsWith("de", StringComparison.OrdinalIgnoreCase) || ci.Name.StartsWith("sl", StringComparison.OrdinalIgnoreCase)))
			{
				// fall back to en-US
				ci = new CultureInfo("en-US");
			}
			// This is set before Genders is filled, so the dictionary keys come from the chosen
			// culture's resource strings.
			AppResources.Culture = ci;
			DependencyService.Get<ILocalize>()
				.SetLocale(ci);

			// populate gender dictionary
			Genders = new Dictionary<string, Gender>()
			{
				{ AppResources.GenderNotSpecified, Gender.NotSpecified },
				{ AppResources.GenderFemale, Gender.Female },
				{ AppResources.GenderMale, Gender.Male },
			};

			// load icons
			Task.Run(async () =>
				{
					// The constructor does not wait for these loads, so ErrorImage and
					// SuccessImage stay null until each load completes.
					ErrorImage = await BitmapLoader.Current.LoadFromResource("error.png", null, null);
				});
			Task.Run(async () => 
				{
					SuccessImage = await BitmapLoader.Current.LoadFromResource("success.png", null, null);
				});

			DataService = new DataService();
			if (_navigationService == null)
			{
				_navigationService = new NavigationService();
				// The lambda reads the static DataService when the message arrives, so it uses the
				// most recently created instance.
				MessagingCenter.Subscribe<Application>(_navigationService, "PnsHandleChanged", async sender => await DataService.RegisterDeviceForPushNotifications());
			}

			MainPage = new Pages.SplashPage();
		}

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        protected override void OnAppLinkRequestReceived(Uri uri) {
            base.OnAppLinkRequestReceived(uri);
        }
	}
}
