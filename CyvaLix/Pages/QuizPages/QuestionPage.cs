/*
 * Shows a quiz question, an optional image and its answers. Tapping an answer sends the opposite
 * of its selected state to the data service and replaces the list with the answers that come back.
 * While the page is visible it also listens for a message carrying an Answer, fetches the users
 * who chose it and pushes a page listing them. Replies are checked in order: no response, then an
 * error message, then an empty payload, each ending in an alert. Image sizing follows the same
 * store-ratio-then-relayout path as the answerers page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using FFImageLoading.Forms;
using CyvaLix.Cells;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using Xamarin.Forms;
using Xamarin;

namespace CyvaLix.Pages.QuizPages
{
	public class QuestionPage : ContentPage
	{
		private double _imageAspectRatio;
		private bool _hasImage;
		private CachedImage _questionImage;
		private readonly Label _questionLabel;
		private readonly Grid _grid;
		private readonly ListView _listView;
		private readonly Item _item;

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			// Subscribing on appearing and unsubscribing on disappearing means only a question
			// page that is showing handles the message. A page left in the navigation stack stops
			// receiving it.
			MessagingCenter.Subscribe<Answer> (this, "ShowListOfUsersThatSelectedAnAnswer", ShowListOfUsersThatSelectedAnAnswer);
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			MessagingCenter.Unsubscribe<Answer> (this, "ShowListOfUsersThatSelectedAnAnswer");
		}

		private async void ShowListOfUsersThatSelectedAnAnswer (Answer answer)
		{
			// UI calls in this handler are posted to the main thread, both before and after the
			// awaited fetch.
			Device.BeginInvokeOnMainThread (() => 
				{
					UserDialogs.Instance.ShowLoading (AppResources.FetchingDataMessage, MaskType.Black);
				});

			// The list page is pushed onto the NavigationPage held as the root page's Detail. If
			// the main page is not a RootPage, or its Detail is not a NavigationPage, the method
			// returns without fetching.
			var rootpage = Application.Current.MainPage as RootPage;
			if (rootpage == null)
				return;

			var navigationpage = rootpage.Detail as NavigationPage;
			if (navigationpage == null)
				return;

			// A null list is treated as a failed fetch. An empty list still opens the page.
			var items = await App.DataService.GetUsersThatSelectedAnAnswer ((int)answer.Id);

			if (items != null)
			{
				var pageToPush = new AnswerersListPage (_item, items, answer);

				Device.BeginInvokeOnMainThread (async () => 
					{
						// The push is not animated, and the loading dialog is hidden only once the
						// push completes.
						await navigationpage.Navigation.PushAsync (pageToPush, false);
						UserDialogs.Instance.HideLoading ();
					});

			}
			else
			{
				Device.BeginInvokeOnMainThread (async () => {
					UserDialogs.Instance.HideLoading ();
					await rootpage.DisplayAlert (AppResources.EncounteredErrorMessage, AppResources.PleaseTryAgainMessage, AppResources.OkMessage);
				});
			}
		}

		public QuestionPage (Item item, List<Answer> answers)
		{
			BackgroundColor = Color.White;
			try
			{
				// The item is kept for the answer status call, for flagging a Question as answered
				// and for building the answerers page.
				_item = item;
				_grid = new Grid {
					RowDefinitions = 
					{
						new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) }, //Question
						new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) }, //Image
						new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }  //Answers
					}
				};

				_questionLabel = new Label {
					Margin = new Thickness (10), 
					Text = item.Title, 
					FontSize = 20
				};
				_grid.Children.Add (_questionLabel, 0, 0);

				_hasImage = !string.IsNullOrWhiteSpace (item.ImageUrl);
				if (_hasImage)
				{
					_questionImage = new CachedImage {
						RetryCount = 10,
						RetryDelay = 250,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
						Source = item.ImageUrl
					};
					_questionImage.Success += _questionImage_Success;
					_grid.Children.Add (_questionImage, 0, 1);
				}
				else
				{
					
					// Without an image URL the image row takes no height and _questionImage stays
					// null. OnSizeAllocated relies on _hasImage to skip it.
					_grid.RowDefinitions.ElementAt (1).Height = 0;
				}

				_listView = new ListView {
					ItemTemplate = new DataTemplate (typeof(AnswerCell)),
					ItemsSource = answers,
					BindingContext = this,
					HasUnevenRows = true
				};
				// Selection is the only input from the list; the handler below turns a tap into a
				// server call.
				_listView.ItemSelected += _listView_ItemSelected;
				_grid.Children.Add (_listView, 0, 2);

				Content = _grid;
			}
			catch (Exception ex)
			{
				Insights.Report (ex, new Dictionary<string, string> {
					{ "Class"							, "QuestionPage"},
					{ "Method"							, "QuestionPage"}
				}, Insights.Severity.Warning);
			}

		}

		private async void _listView_ItemSelected (object sender, SelectedItemChangedEventArgs e)
		{
			try
			{
				// don't do anything if we just de-selected the row
				var answer = e.SelectedItem as Answer;
				if (answer == null)
					return;

				// Show UI to inform the user we are doing stuff
				UserDialogs.Instance.ShowLoading (AppResources.FetchingDataMessage, MaskType.Black);

				// The new state is the negation of the current one, so tapping a selected answer
				// asks to unselect it. The item id is sent along with the answer id.
				var response = await App.DataService.SetAnswerStatus (answer.Id, !answer.Selected, _item.Id);

				UserDialogs.Instance.HideLoading ();

				if (response == null)
				{
					await DisplayAlert (AppResources.EncounteredErrorMessage, AppResources.PleaseTryAgainMessage, AppResources.OkMessage);
				}
				else
				{
					// Display the error message we got in the response
					if (!string.IsNullOrWhiteSpace (response.ErrorMessage))
					{
						await DisplayAlert (AppResources.ThereWasAnErrorMessage, response.ErrorMessage, AppResources.OkMessage);
					}
					else
					{
						if (response.Payload == null)
							await DisplayAlert (AppResources.EncounteredErrorMessage, AppResources.PleaseTryAgainMessage, AppResources.OkMessage);
						else
						{
							// Update the ui	
							var question = _item as Question;
							if (question != null)
								question.QuestionAlreadyAnswered = true;
							// The payload replaces the whole list, so the answers shown and their
							// selected states come from the server, not from local edits.
							_listView.ItemsSource = response.Payload;
						}
					}
				}

				// de-select the row if it's still selected
				var theirListView = sender as ListView;
				// ItemSelected fires only when the selection changes, so clearing it lets the same
				// row be tapped again. The clear itself raises ItemSelected with null, which the
				// early return at the top ignores.
				if (theirListView?.SelectedItem != null)
					theirListView.SelectedItem = null;

			}
			catch (Exception ex)
			{
				Insights.Report (ex, new Dictionary<string, string> {
					{ "Class"							, "QuestionPage"},
					{ "Method"							, "_listView_ItemSelected"}
				}, Insights.Severity.Warning);

				// Hide the loading UI
				UserDialogs.Instance.HideLoading ();
				// Any exception, including one from the data service, ends with the same generic
				// alert as a null response.
				await DisplayAlert (AppResources.EncounteredErrorMessage, AppResources.PleaseTryAgainMessage, AppResources.OkMessage);
			}
		}

		void _questionImage_Success (object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
		{
			_imageAspectRatio = (double)e.ImageInformation.OriginalWidth / (double)e.ImageInformation.OriginalHeight;
			// The image usually loads after the page has been laid out, so the layout is redone
			// for the height and aspect to follow the ratio.
			Device.BeginInvokeOnMainThread (ForceLayout);
		}

		protected override void OnSizeAllocated (double width, double height)
		{
			base.OnSizeAllocated (width, height);

			if (_hasImage)
			{
				// Same rule as on the answerers page: landscape always fits, and portrait fits
				// only tall images with a ratio of 0.5 or less.
				if (width > height)
					_questionImage.Aspect = Aspect.AspectFit;
				else
				if (_imageAspectRatio <= 0.5)
					_questionImage.Aspect = Aspect.AspectFit;
				else
					_questionImage.Aspect = Aspect.AspectFill;

				// Space left for the image is the grid height minus the question label, its top
				// and bottom margins of 10 each, and one row gap. A 600 high grid with a 50 high
				// label leaves 530 before the gap.
				var maxHeight = _grid.Height - _questionLabel.Height - _questionLabel.Margin.Top - _questionLabel.Margin.Bottom - _grid.RowSpacing;

				// Until the image loads the ratio is 0, so this is positive infinity and the image
				// takes the whole maxHeight.
				var heightFromAspect = width / _imageAspectRatio;

				_questionImage.HeightRequest = System.Math.Min (maxHeight, heightFromAspect);
			}
		}
	}
}
