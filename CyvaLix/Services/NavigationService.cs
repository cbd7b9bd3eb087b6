/*
 * Turns app events into navigation. It listens on MessagingCenter for selected items, pages to
 * push, push-notification URLs and cart checkouts. It answers each one by fetching data through
 * App.DataService and pushing a page onto the NavigationPage that is the Detail of the current
 * RootPage. Every handler first looks up that RootPage and NavigationPage and does nothing if
 * either is missing. Work runs inside Task.Run so that awaited fetches stay off the UI thread,
 * while dialogs and pushes are posted back with Device.BeginInvokeOnMainThread. ItemSelected
 * dispatches on ItemType; scanned codes, referrer links and notification URLs go through
 * ProcessUrl, which can hand items back to ItemSelected.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CyvaLix.DataObjects;
using CyvaLix.Pages;
using CyvaLix.Pages.Auctions;
using CyvaLix.Pages.ArticlePages;
using CyvaLix.Pages.ChatPages;
using CyvaLix.Pages.ConnectionPages;
using CyvaLix.Pages.GDPRPages;
using CyvaLix.Pages.ItemsPages;
using CyvaLix.Pages.M1CardPages;
using CyvaLix.Pages.NewsFeedPages;
using CyvaLix.Pages.PaymentPages;
using CyvaLix.Pages.QuizPages;
using CyvaLix.Pages.SearchPages;
using CyvaLix.Pages.UserPages;
using CyvaLix.Pages.ePeroPages;
using CyvaLix.Views;
using Xamarin;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using CyvaLix.Helpers;
using CyvaLix.Models;
using AppResources = CyvaLix.Resources.AppResources;

namespace CyvaLix.Services
{
	public class NavigationService
	{
		/// <summary>
		/// All five subscriptions use this instance as the subscriber, so each constructed
		/// NavigationService handles every message on its own; a second instance would act on each
		/// message a second time.
		/// </summary>
		public NavigationService()
		{
			MessagingCenter.Subscribe<Item>(
				this,
				"ItemSelected",
				async item => { await ItemSelected(item); }
				);

			// The sending page is ignored and only the object argument matters. It is pushed with
			// the default animation, unlike the unanimated pushes in ItemSelected.
			MessagingCenter.Subscribe<ContentPage, object>(
				this,
				"PushNewPage",
				async (page, o) =>
				{
					// Arguments that are not a Page come out of the as cast as null and are
					// dropped without a message.
					var pageToPush = o as Page;

					if (pageToPush == null)
						return;

					var rootPage = Application.Current.MainPage as RootPage;

					if (rootPage == null)
						return;

					var navigationPage = rootPage.Detail as NavigationPage;

					if (navigationPage == null)
						return;

					await navigationPage.PushAsync(pageToPush);
				}
			);

            MessagingCenter.Subscribe<Item, string>(
                this,
                "PushMessageWithActionReceived",
			   (item, action) =>
			   {
				   // The handled message is sent only once the root page is up (before that the
				   // sender keeps re-sending the action); then before the URL is processed, so
				   // senders learn of it at once. MakeSenseOfUrlAndDoStuff is not awaited.
				   if (!(Application.Current?.MainPage is RootPage))
					   return;
				   MessagingCenter.Send(this, "PushMessageActionHandled");
				   MakeSenseOfUrlAndDoStuff(action, item);
			   }
			);

			// The handler is a method group, so AddToCartAndCheckout must keep its (PaymentView,
			// CartItemDto) parameters and its void return to fit this subscription.
			MessagingCenter.Subscribe<PaymentView, CartItemDto>(
				this,
				"AddToCartAndCheckout",
				AddToCartAndCheckout
			);

			//fires when the push notification custom content condition is met and this app has to handle the data
			MessagingCenter.Subscribe<Target>(
				this,
				"PushNotificationReceived",
			   (target) =>
			   {
				   if (target != null)
				   {
					   // The Target itself is passed on as the item, and its TargetUrl goes
					   // through the same routing as a scanned code.
					   MakeSenseOfUrlAndDoStuff(target.TargetUrl, target);
				   }
			   }
			);
		}

		/// <summary>
		/// Dispatches one selected item by its ItemType. The whole body runs in Task.Run, so the
		/// returned task finishes once the fetch and the switch are done, while pushes queued on
		/// the main thread may still be pending. Item types with no case reach only the final
		/// HideLoading.
		/// </summary>
		async Task ItemSelected(Item item)
		{
			await Task.Run(async () =>
			{
				var rootPage = Application.Current.MainPage as RootPage;

				if (rootPage == null)
					return;

				var navigationPage = rootPage.Detail as NavigationPage;

				if (navigationPage == null)
					return;

				try
				{
					// A null item throws here, and the catch below reports it.
					switch (item.ItemType)
					{
						case ItemType.Menu:
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);
							});

							// The Menu item's Id selects its children. A null result is treated as
							// a failed fetch and shows the error alert, while an empty list still
							// opens the tabbed page.
							var children = await App.DataService.FetchListOfItems(item.Id);

							if (children != null)
							{
								var pageToPush = new ItemsTabbedPage(item, children);

								// The loading dialog is hidden inside the same main-thread
								// callback, after the push has been awaited.
								Device.BeginInvokeOnMainThread(async () =>
								{
									await navigationPage.Navigation.PushAsync(pageToPush, false);
									UserDialogs.Instance.HideLoading();
								});
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									UserDialogs.Instance.HideLoading();
									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										AppResources.PleaseTryAgainMessage,
										AppResources.OkMessage
									);
								});
							}
						}
							break;

						// App links, app QR codes, the side menu's logos and connection rows are
						// handled the same way: the app with the item's Id is fetched, then it
						// becomes the homepage.
						case ItemType.AppQrCode:
						case ItemType.ListOfApps:
						case ItemType.AppConnection:
						case ItemType.AppLink:
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);
							});

							// FetchM1App reports only success or failure. On success the side menu
							// is closed by setting IsPresented to false, and then SetHomepage
							// runs.
							var success = await App.DataService.FetchM1App(item.Id);

							if (success)
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									rootPage.IsPresented = false;
									await rootPage.SetHomepage(false);

									UserDialogs.Instance.HideLoading();
								});
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									UserDialogs.Instance.HideLoading();
									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										AppResources.PleaseTryAgainMessage,
										AppResources.OkMessage
									);
								});
							}
						}
							break;

						case ItemType.UrlLinkInApp:
						{
							// Only Target items carry the TargetUrl that WebViewPage is given. Any
							// other item with this type breaks out with no page.
							var target = item as Target;

							if (target == null)
								break;

							var pageToPush = new WebViewPage(target);

							Device.BeginInvokeOnMainThread(async () =>
							{
								await navigationPage.Navigation.PushAsync(pageToPush, false);
							});
						}
							break;

						case ItemType.UrlLinkInBrowser:
						{
							var target = item as Target;

							if (target == null)
								break;

							// A malformed TargetUrl makes the Uri constructor throw, and the catch
							// below reports it instead of opening the browser.
							Device.OpenUri(new Uri(target.TargetUrl));
						}
							break;

						case ItemType.Login:
						{
							var pageToPush = new LoginPage(item);
							Device.BeginInvokeOnMainThread(async () =>
							{
								await navigationPage.Navigation.PushAsync(pageToPush, false);
							});
						}
							break;

						case ItemType.GDPRInfoSelected:
						{
							UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);

							// ukoliko kad kliknem na Info podaci se ucitaju onda me otvori Info page inace mi izbaci da nisu uspjesno loadani podaci!

							var fetchedInfoData = await App.DataService.GetGDPRAppInfo((int) item.gdprUserItem.ID_APPS);
							if (fetchedInfoData)
							{
								var pageToPush = new GDPRAppInfoPage(item);
								Device.BeginInvokeOnMainThread(async () =>
								{
									await navigationPage.Navigation.PushAsync(pageToPush, false);
								});

								UserDialogs.Instance.HideLoading();
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									UserDialogs.Instance.HideLoading();
									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										AppResources.PleaseTryAgainMessage,
										AppResources.OkMessage
									);
								});
							}
						}
							break;

						case ItemType.GDPRComplaintEditSelected:
						{
							UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);

							// The edit pages take the item as it is, with no fetch before the
							// push.
							var pageToPush = new GDPRComplaintsAddNewPage(item);
							Device.BeginInvokeOnMainThread(async () =>
							{
								await navigationPage.Navigation.PushAsync(pageToPush, false);
							});

							UserDialogs.Instance.HideLoading();
						}
							break;

						case ItemType.GDPRUserDataEditSelected:
						{
							UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);

							var pageToPush = new GDPREditPersonalDataPage(item);

							Device.BeginInvokeOnMainThread(async () =>
							{
								await navigationPage.Navigation.PushAsync(pageToPush, false);
							});

							UserDialogs.Instance.HideLoading();
						}
							break;

						case ItemType.GDPRStatisticSelected:
						{
							UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);

							var fetchedData = await App.DataService.GetGDPRUserStatistic();
							if (fetchedData)
							{
								var pageToPush = new GDPRAppsUserStatisticPage();
								Device.BeginInvokeOnMainThread(async () =>
								{
									await navigationPage.Navigation.PushAsync(pageToPush, false);
								});

								UserDialogs.Instance.HideLoading();
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									UserDialogs.Instance.HideLoading();
									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										AppResources.PleaseTryAgainMessage,
										AppResources.OkMessage
									);
								});
							}
						}
							break;

						case ItemType.GDPRPurposeSelected:
						{
							UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);

							var fetchedData = await App.DataService.GetGDPRUserPersonalData(item.gdprUserItem);
							if (fetchedData)
							{
								var pageToPush = new GDPRPersonalDataPage(item);
								Device.BeginInvokeOnMainThread(async () =>
								{
									await navigationPage.Navigation.PushAsync(pageToPush, false);
								});

								UserDialogs.Instance.HideLoading();
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									UserDialogs.Instance.HideLoading();
									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										AppResources.PleaseTryAgainMessage,
										AppResources.OkMessage
									);
								});
							}
						}
							break;

						case ItemType.GDPRComplaintSelected:
						{
							UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);

							var fetchedData = await App.DataService.GetGDPRComplaintsData(item.gdprUserItem);
							if (fetchedData)
							{
								// GDPRComplaintsData is read after the fetch reports success. With
								// one or more complaints the list page opens; with none the user
								// goes straight to the form for a new complaint.
								if (App.DataService.GDPRComplaintsData.Count > 0)
								{
									var pageToPush = new GDPRComplaintsPage(item);
									Device.BeginInvokeOnMainThread(async () =>
									{
										await navigationPage.Navigation.PushAsync(pageToPush, false);
									});
								}
								else
								{
									var pageToPush = new GDPRComplaintsAddNewPage(item);
									Device.BeginInvokeOnMainThread(async () =>
									{
										await navigationPage.Navigation.PushAsync(pageToPush, false);
									});

									UserDialogs.Instance.HideLoading();
								}

								UserDialogs.Instance.HideLoading();
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									UserDialogs.Instance.HideLoading();
									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										AppResources.PleaseTryAgainMessage,
										AppResources.OkMessage
									);
								});
							}
						}
							break;

						case ItemType.GDPRAppSelected:
						{
							UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);

							var fetchedData = await App.DataService.GetGDPRUserPurposes(item.gdprUserItem);

							if (fetchedData)
							{
								var pageToPush = new GDPRPurposesOfUsersAppPage(item);
								Device.BeginInvokeOnMainThread(async () =>
								{
									await navigationPage.Navigation.PushAsync(pageToPush, false);
								});

								UserDialogs.Instance.HideLoading();
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									UserDialogs.Instance.HideLoading();
									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										AppResources.PleaseTryAgainMessage,
										AppResources.OkMessage
									);
								});
							}
						}
							break;

						case ItemType.MyGDPRData:
						{
							// Only registered users get GDPR data. The alert is awaited, and the
							// return leaves the Task.Run body, so nothing else runs for this item.
							if (!App.DataService.SignedInAsRegisteredUser)
							{
								await UserDialogs.Instance.AlertAsync("Morate biti logirani da biste mogli pristupiti GDPR podacima!", null, AppResources.OkMessage);
								return;
							}

							UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);

							var dataFetched = await App.DataService.GetGDPRUserApps();
							if (dataFetched)
							{
								// The first entry of GDPRUserApps seeds the page once the fetch
								// reports success. An empty list makes the [0] index throw, which
								// lands in the catch below.
								var pageToPush = new GDPRAppsOfUserPage(App.DataService.GDPRUserApps[0]);
								Device.BeginInvokeOnMainThread( async () =>
								{
									await navigationPage.Navigation.PushAsync(pageToPush, false);
								});

								UserDialogs.Instance.HideLoading();
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									UserDialogs.Instance.HideLoading();
									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										AppResources.PleaseTryAgainMessage,
										AppResources.OkMessage
									);
								});
							}
						}
							break;

						case ItemType.ePero:
						{
							UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);

							var dataFetched = await App.DataService.GetAllePeroAppsForSign();
							if (dataFetched)
							{
								// As with the GDPR apps, the first entry of ePeroFilesForSgn seeds
								// the page. An empty list throws into the catch below.
								var pageToPush = new ePeroAllDocumentsForSign(App.DataService.ePeroFilesForSgn[0]);
								Device.BeginInvokeOnMainThread(async () =>
								{
									await navigationPage.Navigation.PushAsync(pageToPush, false);
								});

								UserDialogs.Instance.HideLoading();
							}
							else
							{
								Device.BeginInvokeOnMainThread( async () =>
								{
									UserDialogs.Instance.HideLoading();

									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										AppResources.PleaseTryAgainMessage,
										AppResources.OkMessage
									);
								});
							}
						}
							break;

						case ItemType.Logout:
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								UserDialogs.Instance.ShowLoading(AppResources.LoggingOutMessage);
							});

							var loggedOut = await App.DataService.Logout();

							// The dialog is hidden before the result is checked, so it covers
							// neither the error alert nor the nested ItemSelected call.
							UserDialogs.Instance.HideLoading();

							if (loggedOut)
							{
								// After a successful logout, the current app is loaded again as if
								// its QR code had been read. An AppQrCode item with CurrentApp.Id
								// runs through the app case above, which fetches the app and
								// resets the homepage. The nested call runs its own Task.Run and
								// is awaited, so the final HideLoading below comes after it.
								await ItemSelected(new Item { ItemType = ItemType.AppQrCode, Id = App.DataService.CurrentApp.Id });
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									UserDialogs.Instance.HideLoading();
									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										AppResources.PleaseTryAgainMessage,
										AppResources.OkMessage
									);
								});
							}
						}
							break;

						case ItemType.NewsFeed:
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);
							});

							var success = await App.DataService.GetNewsFeedItemsForUser();

							if (success)
							{
								// The news feed page takes its title from the selected item.
								var pageToPush = new NewsFeedTabbedPage() { Title = item.Title };
								Device.BeginInvokeOnMainThread(async () =>
								{
									await navigationPage.Navigation.PushAsync(pageToPush, false);

									UserDialogs.Instance.HideLoading();
								});
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									UserDialogs.Instance.HideLoading();
									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										AppResources.CannotFindArticlesMessage,
										AppResources.OkMessage
									);
								});

							}
						}
							break;

						case ItemType.BackToHomepage:
						{
							Device.BeginInvokeOnMainThread(async () =>
							{
								// Pops every page above the root of the detail stack, without
								// animation.
								await navigationPage.Navigation.PopToRootAsync(false);
							});
						}
							break;

						case ItemType.ArticlePartial:
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);
							});

							// Items of this kind that are not ArticlePartial objects get no page. The loading
							// dialog is then only hidden by the final call after the switch.
							var articlePreview = item as ArticlePartial;

							if (articlePreview != null)
							{
								var article = await App.DataService.FetchFullArticle(articlePreview);

								if (article != null)
								{
									Color bgColor;
									// The item's hex colour wins over white. For example,
									// "#FF0000" gives a red background, while null, empty or blank
									// text gives white.
									if (!string.IsNullOrWhiteSpace(item.PageBackgroundColor))
									{
										bgColor = Color.FromHex(item.PageBackgroundColor);
									}
									else
									{
										bgColor = Color.White;
									}

									var pageToPush = new ArticleTabbedPage(article) { Title = item.Title, BackgroundColor = bgColor };

									Device.BeginInvokeOnMainThread(async () =>
									{
										await navigationPage.Navigation.PushAsync(pageToPush, false);

										UserDialogs.Instance.HideLoading();
									});
								}
								else
								{
									Device.BeginInvokeOnMainThread(async () =>
									{
										UserDialogs.Instance.HideLoading();
										await rootPage.DisplayAlert(
											AppResources.EncounteredErrorMessage,
											AppResources.PleaseTryAgainMessage,
											AppResources.OkMessage
										);
									});
								}
							}
						}
							break;

						case ItemType.Connections:
						{
							// The Connections fetch reports only success or failure. On success
							// the item alone is passed to ConnectionsTabbedPage.
							UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);

							var success = await App.DataService.GetConnections();

							if (success)
							{
								var pageToPush = new ConnectionsTabbedPage(item);

								Device.BeginInvokeOnMainThread(async () =>
								{
									await navigationPage.Navigation.PushAsync(pageToPush, false);
								});

								UserDialogs.Instance.HideLoading();
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									UserDialogs.Instance.HideLoading();
									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										AppResources.PleaseTryAgainMessage,
										AppResources.OkMessage
									);
								});
							}
						}
							break;

						case ItemType.M1CardsPage:
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);
							});

							var success = await App.DataService.GetM1CardsForUser();

							if (success)
							{
								var pageToPush = new M1CardsTabbedPage(item);

								Device.BeginInvokeOnMainThread(async () =>
								{
									await navigationPage.Navigation.PushAsync(pageToPush, false);

									UserDialogs.Instance.HideLoading();
								});
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									UserDialogs.Instance.HideLoading();
									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										AppResources.PleaseTryAgainMessage,
										AppResources.OkMessage
									);
								});
							}
						}
							break;

						case ItemType.QrCodeReader:
						{
							// A new scanner page is built for each selection. Its result handler
							// is attached before the page is pushed.
							var scanPage = new ZXingScannerPage();
							scanPage.OnScanResult += async qrData =>
							{
								// Turning scanning off stops further results, so one read code
								// leads to one ProcessUrl run.
								scanPage.IsScanning = false;

								// Pop the page and show the result
								Device.BeginInvokeOnMainThread(async () =>
								{
									// The scanner page is popped from the navigation stack with
									// the default animation.
									await navigationPage.PopAsync();
								});

								// A null scan result becomes an empty string, which fails every
								// check in ProcessUrl and ends in the "does not belong to this
								// app" image. ProcessUrl runs while the scanner page is still
								// being popped; its errors are reported and hide the loading
								// dialog.
								try
								{
									await ProcessUrl(qrData?.Text ?? string.Empty, navigationPage, rootPage, item);
								}
								catch (Exception ex)
								{
									Device.BeginInvokeOnMainThread(UserDialogs.Instance.HideLoading);
									Insights.Report(ex);
								}
							};

							// The scanner page is pushed without animation and stays until a
							// result arrives and pops it.
							Device.BeginInvokeOnMainThread(async () =>
							{
								await navigationPage.Navigation.PushAsync(scanPage, false);
							});

						}
							break;

						case ItemType.GoToInstallReferrerLocation:
						{
							Device.BeginInvokeOnMainThread(async () =>
							{
								await navigationPage.Navigation.PushAsync(new RedirectToReferrerPage(), false);
							});

							// The install referrer value becomes the action query parameter of the
							// QR-code run URL, so ProcessUrl handles the referrer exactly as it
							// would a scanned code. RedirectToReferrerPage is queued for push
							// first, and whatever ProcessUrl opens lands above it.
							var finalUrl = "https://portal.example/m1controlpanel/pages/run-qr-code.aspx?action=" + InstallReferrerValue.referrer_global;

							await ProcessUrl(finalUrl, navigationPage, rootPage, item);
						}
						break;

						case ItemType.Image:
						{
							var target = item as Target;
							// Image, Video and M1Card items must have the matching runtime type;
							// any other object breaks out without a page.
							if (target == null)
								break;

							var pageToPush = new ImagePage(target);

							Device.BeginInvokeOnMainThread(async () =>
							{
								await navigationPage.Navigation.PushAsync(pageToPush, false);
							});

						}
							break;

						case ItemType.Video:
						{
							var target = item as Target;
							if (target == null)
								break;

							var pageToPush = new VideoPage(target);

							Device.BeginInvokeOnMainThread(async () =>
							{
								await navigationPage.Navigation.PushAsync(pageToPush, false);
							});
						}
							break;

						case ItemType.M1Card:
						{
							var m1Card = item as M1Card;
							if (m1Card == null)
								break;

							var pageToPush = new M1CardDetailTabbedPage(m1Card);

							Device.BeginInvokeOnMainThread(async () =>
							{
								await navigationPage.Navigation.PushAsync(pageToPush, false);
							});
						}
							break;
							
						case ItemType.RegisterNewUser:
						{
							// Registration needs no item data or fetch; the page is pushed as it
							// is.
							var pageToPush = new RegisterPage();

							Device.BeginInvokeOnMainThread(async () =>
							{
								await navigationPage.Navigation.PushAsync(pageToPush, false);
							});
						}
							break;

						case ItemType.Auctions:
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);
							});

							// The auctions fetch reports only success or failure; the list page
							// gets just the item.
							var success = await App.DataService.GetAuctions();

							if (success)
							{
									var pageToPush = new AuctionsListPage(item);

									Device.BeginInvokeOnMainThread(async () =>
									{
										await navigationPage.Navigation.PushAsync(pageToPush, false);

										UserDialogs.Instance.HideLoading();
									});
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									UserDialogs.Instance.HideLoading();
									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										AppResources.PleaseTryAgainMessage,
										AppResources.OkMessage
									);
								});
							}
						}
							break;

						case ItemType.UserProfile:
						{
							// The profile pages and the password page take the item as given and
							// fetch nothing here.
							var pageToPush = new UserProfilePage(item);

							Device.BeginInvokeOnMainThread(async () =>
							{
								await navigationPage.Navigation.PushAsync(pageToPush, false);
							});
						}
							break;

						case ItemType.UserProfileEditWithoutDataFetch:
						{
							var pageToPush = new UserProfileEditPage(item);

							Device.BeginInvokeOnMainThread(async () =>
							{
								await navigationPage.Navigation.PushAsync(pageToPush, false);
							});
						}
							break;

						case ItemType.ChangePassword:
						{
							var pageToPush = new ChangePasswordPage(item);

							Device.BeginInvokeOnMainThread(async () =>
							{
								await navigationPage.Navigation.PushAsync(pageToPush, false);
							});
						}
							break;

						case ItemType.Question:
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);
							});

							// A null answer list means the fetch failed. Otherwise the item and
							// the answers go to QuestionPage.
							var result = await App.DataService.GetAllAnswersForQuestion(item.Id);

							if (result != null)
							{
								var pageToPush = new QuestionPage(item, result);

								Device.BeginInvokeOnMainThread(async () =>
								{
									await navigationPage.Navigation.PushAsync(pageToPush, false);

									UserDialogs.Instance.HideLoading();
								});
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									UserDialogs.Instance.HideLoading();
									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										AppResources.PleaseTryAgainMessage,
										AppResources.OkMessage
									);
								});
							}
						}
							break;

						case ItemType.Search:
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);
							});

							//ovime cistim prethodnu pretragu ako user se vrati te opet zapocne new pretragu preko kategorija
							App.DataService.NewsFeedApps.Clear();
							App.DataService.NewsFeedArticles.Clear();

							// No fetch happens in this case, so the loading dialog is hidden once
							// the push completes.
							var pageToPush = new SearchPage();

							Device.BeginInvokeOnMainThread(async () =>
							{
								await navigationPage.Navigation.PushAsync(pageToPush, false);

								UserDialogs.Instance.HideLoading();
							});
						}
							break;

						case ItemType.ConversationsOverview:
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);
							});

							var result = await App.DataService.GetConversations();

							// Success needs both a payload and an empty ErrorMessage. A payload
							// that comes with a non-empty error message still counts as failure.
							if (result?.Payload != null && string.IsNullOrEmpty(result.ErrorMessage))
							{
								var pageToPush = new ConversationsOverviewPage(item, result.Payload);

								Device.BeginInvokeOnMainThread(async () =>
								{
									await navigationPage.Navigation.PushAsync(pageToPush, false);

									UserDialogs.Instance.HideLoading();
								});
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									UserDialogs.Instance.HideLoading();
									// The alert body is the returned error text. When the result
									// itself is null, the alert has no message body.
									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										result?.ErrorMessage,
										AppResources.OkMessage
									);
								});
							}
						}
							break;

						case ItemType.ConversationDetails:
						{
							// The helper shows and hides its own loading dialog and reports its
							// own errors.
							await GetConversationDetailsAndPushPage(item, navigationPage, rootPage);
							break;
						}

						case ItemType.ConversationDetailsByRecipient:
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);
							});

							// The item's Title is passed as the recipient when the conversation is
							// started. It is also kept as the title of the conversation page that
							// opens.
							var result = await App.DataService.StartNewConversation(item.Title);

							// A positive payload is the new conversation id. The conversation is
							// then opened as a ConversationDetails item, which fetches its details.
							if (result?.Payload != null && result.Payload > 0)
							{
								//conversationId je response tj result.Payload
								var itemWithRealConversationId = new Item()
								{
									Id = (int)result.Payload,
									Title = item.Title,
									ItemType = ItemType.ConversationDetails
								};

								await GetConversationDetailsAndPushPage(itemWithRealConversationId, navigationPage, rootPage);
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									UserDialogs.Instance.HideLoading();
									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										result?.ErrorMessage,
										AppResources.OkMessage
									);
								});
							}
						}
							break;

						case ItemType.ConversationDetailsByArticleId:
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);
							});

							// Same flow as the recipient case, keyed by item.Id as the article.
							// For example, a payload of 42 opens a ConversationDetails item with
							// Id 42. A null result or a payload of zero or below shows the error
							// alert with the returned message.
							var result = await App.DataService.GetConversationDetailsByArticleId(item.Id);

							if (result?.Payload != null && result.Payload > 0)
							{
								//conversationId je response tj result.Payload
								var itemWithRealConversationId = new Item()
								{
									Id = (int)result.Payload,
									Title = item.Title,
									ItemType = ItemType.ConversationDetails
								};

								await GetConversationDetailsAndPushPage(itemWithRealConversationId, navigationPage, rootPage);
							}
							else
							{
								Device.BeginInvokeOnMainThread(async () =>
								{
									UserDialogs.Instance.HideLoading();
									await rootPage.DisplayAlert(
										AppResources.EncounteredErrorMessage,
										result?.ErrorMessage,
										AppResources.OkMessage
									);
								});
							}
						}
							break;

						case ItemType.CreateM1App:
						{
							// The page for creating an app takes the item and fetches nothing
							// before the push.
							var pageToPush = new CreateM1AppPage(item);

							Device.BeginInvokeOnMainThread(async () =>
							{
								await navigationPage.Navigation.PushAsync(pageToPush, false);
							});
						}
							break;
					}
					// This is queued after whatever the case queued. The loading dialog is
					// therefore hidden even for cases that break early, such as a failed cast, and
					// for item types that have no case.
					Device.BeginInvokeOnMainThread(() =>
					{
						UserDialogs.Instance.HideLoading();
					});
				}
				catch (Exception ex)
				{
					// Errors are reported as warnings and the loading dialog is hidden; nothing
					// else is shown to the user. The report is labelled with RootPage as the class
					// name.
					Device.BeginInvokeOnMainThread(() =>
					{
						UserDialogs.Instance.HideLoading();
					});
					Insights.Report(
						ex,
						new Dictionary<string, string>
						{
							{"Class", nameof(RootPage)},
							{"Method", nameof(ItemSelected)},
						},
						Insights.Severity.Warning
					);
				}
			});
		}

		/// <summary>
		/// Fetches the conversation whose id is item.Id and pushes ConversationPage with the item
		/// and the payload. It shows its own loading dialog, so a caller that already shows one
		/// simply keeps the same dialog up. Errors are reported and not rethrown, so the caller's
		/// final HideLoading in ItemSelected still runs.
		/// </summary>
		async Task GetConversationDetailsAndPushPage(Item item, NavigationPage navigationPage, RootPage rootPage)
		{
			try
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					 UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);
				});

				var result = await App.DataService.GetConversationDetails(item.Id);

				// As with the overview, a payload is used only when no error message came with it.
				if (result?.Payload != null && string.IsNullOrEmpty(result.ErrorMessage))
				{
					var pageToPush = new ConversationPage(item, result.Payload);

					Device.BeginInvokeOnMainThread(async () =>
					{
						await navigationPage.Navigation.PushAsync(pageToPush, false);

						UserDialogs.Instance.HideLoading();
					});
				}
				else
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						UserDialogs.Instance.HideLoading();
						// A null result gives an alert with no message body.
						await rootPage.DisplayAlert(
							AppResources.EncounteredErrorMessage,
							result?.ErrorMessage,
							AppResources.OkMessage
						);
					});
				}
			}
			catch (Exception ex)
			{
				Insights.Report(
					ex,
					new Dictionary<string, string>
					{
						{"Class", nameof(RootPage)},
						{"Method", "GetConversationDetailsAndOpenPage"},
					},
					Insights.Severity.Warning
				);
			}
		}

		/// <summary>
		/// Routes a URL or raw scanned text through four checks in order. They are: the QR-code run
		/// URL, other URLs on the portal host that carry a card id, any other http link, and
		/// finally a bare GUID. Each path ends by hiding the loading dialog or by showing a result
		/// image. A null url throws at ToLower; every caller in this class calls this inside a try.
		/// </summary>
		async Task ProcessUrl(string url, NavigationPage navigationPage, RootPage rootPage, Item item = null)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);
			});

			var success = false;

			// The prefix test runs on a lowercased copy, so letter case in the scheme and path
			// does not matter here. The later checks compare case-sensitively. For example, an
			// upper-case scheme still enters this branch.
			if (url.ToLower().StartsWith("https://portal.example/m1controlpanel/pages/run-qr-code.aspx?action="))
			{
				var uri = new Uri(url);
				string action;
				// Only the action query parameter is read from the run URL.
				if (HttpUtility.ParseQueryString(uri.Query).TryGetValue("action", out action))
				{
					//this qr code has a specific action
					if (action.StartsWith("51343"))
					{
						// Only actions with this fixed prefix are looked up as codes.
						// GetItemsByQrCode returns the items to open, and null ends processing
						// with only the dialog hidden.
						var items = await App.DataService.GetItemsByQrCode(action);

						if (items == null)
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								UserDialogs.Instance.HideLoading();
							});
							return;
						}

						// The items are handled one after another on the main thread, in list
						// order, so one code can stack several pushes or a homepage change. Each
						// item has its own try, so one failure is reported and the loop moves on.
						// The dialog is hidden after the last item. ProcessUrl returns right after
						// queuing this, without waiting for it.
						Device.BeginInvokeOnMainThread(async () =>
						{
							foreach (var itemToPush in items)
							{
								try
								{
									switch (itemToPush.ItemType)
									{
										case ItemType.Application:

											var m1App = itemToPush as M1App;

											if (m1App != null)
											{
												// SetM1App makes the scanned app current before the
												// menu is closed and the homepage is reset.
												App.DataService.SetM1App(m1App);
												rootPage.IsPresented = false;
												await rootPage.SetHomepage(false);
											}
											break;

										case ItemType.ArticleFull:

											var fullArticle = itemToPush as ArticleFull;

											if (fullArticle != null)
											{
												Color bgColor;
												// The colour is picked as in the ArticlePartial
												// case: the article's hex colour if it is set,
												// otherwise white.
												if (!string.IsNullOrWhiteSpace(fullArticle.PageBackgroundColor))
												{
													bgColor = Color.FromHex(fullArticle.PageBackgroundColor);
												}
												else
												{
													bgColor = Color.White;
												}

												var pageToPush = new ArticleTabbedPage(fullArticle)
												{
													Title = fullArticle.Title,
													BackgroundColor = bgColor
												};

												await navigationPage.PushAsync(pageToPush, false);
											}
											break;

										case ItemType.Menu:

											var menu = itemToPush as CyvaLix.DataObjects.Menu;

											if (menu != null)
											{
												// A Menu that comes from a code already carries its
												// children, so there is no fetch, unlike the Menu
												// case in ItemSelected.
												var pageToPush = new ItemsTabbedPage(menu, menu.Children);

												await navigationPage.PushAsync(pageToPush, false);
											}
											break;

										default:
											// Any other item type goes through ItemSelected, which
											// moves to a worker thread and does its own fetching
											// and loading dialog.
											await ItemSelected(itemToPush);
											break;
									}
								}
								catch (Exception ex)
								{
									Insights.Report(
												   ex,
												   new Dictionary<string, string>
												   {
													   { "Class", nameof(RootPage) },
													   { "Method", "case ItemType.QrCodeReader" },
													   { "Part", "Xamarin.Forms.Device.BeginInvokeOnMainThread" }
												   },
												   Insights.Severity.Warning);
								}
							}

							UserDialogs.Instance.HideLoading();
						});

						return;
					}
				}

				//not a typical url, so open it in browser and forget it
				Device.BeginInvokeOnMainThread(() =>
				{
					// A run URL without an action, or with an action outside the prefix, is opened
					// in the browser.
					UserDialogs.Instance.HideLoading();
				});
				Device.OpenUri(uri);
				return;
			}

			//will do one of the following:
			//1. Open URL
			//2. Load and push a page

			if (url.Contains("https://portal.example/"))
			{
				// Contains is used rather than StartsWith, so the host may appear anywhere in the
				// text. The id query parameter must parse as a Guid before any card is linked.
				var uri = new Uri(url);
				string idStr;
				if (HttpUtility.ParseQueryString(uri.Query).TryGetValue("id", out idStr))
				{
					Guid m1CardId;
					success = Guid.TryParse(idStr, out m1CardId);
					//finally try to link the card

					if (success)
					{
						// A null card means linking failed. Either outcome is shown as an image
						// for 2000 milliseconds.
						var m1Card = await App.DataService.LinkM1CardAndGetIt(m1CardId);

						Device.BeginInvokeOnMainThread(() =>
						{
							UserDialogs.Instance.HideLoading();
						});

						await Task.Delay(200); //wait for linked success message to appear


						if (m1Card == null)
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.LinkingFailedMessage, 2000);
							});
						}
						else
						{
							var pageToPush = new M1CardDetailTabbedPage(m1Card);

							Device.BeginInvokeOnMainThread(async () =>
							{
								UserDialogs.Instance.ShowImage(App.SuccessImage, AppResources.LinekdMessage, 2000);

								// The card detail page is pushed right after the success image is
								// shown.
								await navigationPage.PushAsync(pageToPush, false);
							});
						}
					}
					else
					{
						// An id that is not a GUID counts as a code from elsewhere.
						Device.BeginInvokeOnMainThread(() =>
						{
							UserDialogs.Instance.ShowImage(
								App.ErrorImage,
								AppResources.ReadCodeDoesNotBelongToThisApp,
								2000
							);
						});
					}

					return;
				}
				else
				{
					// A portal URL with no id parameter shows the error image with LinkingMessage
					// and passes no duration, so the library's default timeout applies.
					Device.BeginInvokeOnMainThread(() =>
					{
						UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.LinkingMessage);
					});

					return;
				}
			}

			//url is not representation of a mCard, so open it if it is a valid url
			if (url.StartsWith("http"))
			{
				// Any remaining text that begins with http, which includes https, opens in the
				// browser. This check is case-sensitive.
				Device.BeginInvokeOnMainThread(() =>
				{
					UserDialogs.Instance.HideLoading();
				});
				Device.OpenUri(new Uri(url));
				return;
			}
			//ok, now I am confused, maybe user has read a code that consist only the guid of an mCard
			//or, if nothing of the above, do nothing
			Guid mCardGuid;
			// The last resort reads the whole text as a GUID. For example, a code holding only
			// "3f2504e0-4f89-11d3-9a0c-0305e82c3301" links that card through the same steps as the
			// id branch above.
			success = Guid.TryParse(url, out mCardGuid);

			if (success)
			{
				var m1Card = await App.DataService.LinkM1CardAndGetIt(mCardGuid);

				Device.BeginInvokeOnMainThread(() =>
				{
					UserDialogs.Instance.HideLoading();
				});

				await Task.Delay(200); //wait for linked success message to appear

				if (m1Card == null)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.LinkingFailedMessage, 2000);
					});
				}
				else
				{
					var pageToPush = new M1CardDetailTabbedPage(m1Card);

					Device.BeginInvokeOnMainThread(async () =>
					{
						UserDialogs.Instance.ShowImage(App.SuccessImage, AppResources.LinekdMessage, 2000);

						await navigationPage.PushAsync(pageToPush, false);
					});
				}
			}
			else
			{
				// Text that matches none of the checks, including empty text, ends with the image
				// saying the code does not belong to this app.
				Device.BeginInvokeOnMainThread(() =>
				{
					UserDialogs.Instance.ShowImage(
						App.ErrorImage,
						AppResources.ReadCodeDoesNotBelongToThisApp,
						2000
					);
				});
			}
		}

		/// <summary>
		/// This resolves the current navigation page off the UI thread and then routes the URL. It
		/// does nothing when the main page is not a RootPage with a NavigationPage detail. Errors
		/// are reported and hide the loading dialog, as callers do not await this.
		/// </summary>
		async Task MakeSenseOfUrlAndDoStuff(string url, Item item = null)
		{
			await Task.Run(async () =>
			{
				var rootPage = Application.Current.MainPage as RootPage;

				if (rootPage == null)
					return;

				var navigationPage = rootPage.Detail as NavigationPage;

				if (navigationPage == null)
					return;

				try
				{
					await ProcessUrl(url, navigationPage, rootPage, item);
				}
				catch (Exception ex)
				{
					Device.BeginInvokeOnMainThread(UserDialogs.Instance.HideLoading);
					Insights.Report(ex);
				}
			});
		}

		/// <summary>
		/// async void so that it fits the MessagingCenter callback; the sender gets no task to wait
		/// on. The paymentView argument is not read.
		/// </summary>
		async void AddToCartAndCheckout(PaymentView paymentView, CartItemDto cartItemDto)
		{
			await Task.Run(async () =>
			{
				var rootPage = Application.Current.MainPage as RootPage;

				if (rootPage == null)
					return;

				var navigationPage = rootPage.Detail as NavigationPage;

				if (navigationPage == null)
					return;

				Device.BeginInvokeOnMainThread(() =>
				{
					UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage);
				});

				// A null request means the cart call failed. Otherwise the request is handed to
				// ChoosePaymentMethodPage. The loading dialog is hidden before either outcome.
				var preprocessedWebshopRequest = await App.DataService.AddToCartAndCheckout(cartItemDto);

				Device.BeginInvokeOnMainThread(() =>
				{
					UserDialogs.Instance.HideLoading();
				});

				if (preprocessedWebshopRequest == null)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						await rootPage.DisplayAlert(
							AppResources.EncounteredErrorMessage,
							AppResources.PleaseTryAgainMessage,
							AppResources.OkMessage
						);
					});
				}
				else
				{
					var pageToPush = new ChoosePaymentMethodPage(preprocessedWebshopRequest);

					Device.BeginInvokeOnMainThread(async () =>
					{
						await navigationPage.Navigation.PushAsync(pageToPush, false);
					});
				}
			});
		}
	}
}
