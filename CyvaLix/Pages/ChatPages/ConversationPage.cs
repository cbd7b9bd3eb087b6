/*
 * Shows one conversation's messages and sends new ones. The list fills the upper row, while an
 * entry and a 60-wide send button share the 60-high lower row. A send calls the data service with
 * the item's Id and, on success, shows the message list it returns.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using Xamarin.Forms;

namespace CyvaLix.Pages.ChatPages
{
	public class ConversationPage : ContentPage
	{
		ListView _listView;
		Entry _messageBox;
		Item _item;

		public ConversationPage(Item item, List<ChatMessage> messages)
		{
			Title = item.Title;
			_item = item;

			var grid = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(60) },
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(60) },
				},
			};

			var itemDataTemplate = new DataTemplate(typeof(ImageCell));
			itemDataTemplate.SetBinding(ImageCell.ImageSourceProperty, "IconUrl");
			itemDataTemplate.SetBinding(TextCell.TextProperty, "SenderName");
			itemDataTemplate.SetBinding(TextCell.DetailProperty, "Text");


			_listView = new ListView
			{
				ItemTemplate = itemDataTemplate,
				ItemsSource = messages,
				IsPullToRefreshEnabled = false,
				HasUnevenRows = true,
			};

			_listView.ItemSelected += ListView_ItemSelected;
			// Spans columns 0 to 1 of row 0, because the right and bottom bounds are exclusive.
			grid.Children.Add(_listView, 0, 2, 0, 1);

			_messageBox = new Entry();
			grid.Children.Add (_messageBox, 0, 1);

			var sendButton = new Button {
				Text = ">"
			};
			sendButton.Clicked += SendButton_Clicked;

			grid.Children.Add (sendButton, 1, 1);

			var scrollView = new ScrollView {
				Content = grid
			};

			Content = scrollView;
		}

		async void SendButton_Clicked (object sender, EventArgs e)
		{
			// Blank or whitespace-only input returns before any loading mask or service call.
			if (string.IsNullOrWhiteSpace (_messageBox.Text))
			{
				return;
			}
			Device.BeginInvokeOnMainThread (() => 
				{
				UserDialogs.Instance.ShowLoading (AppResources.SendingMessage, MaskType.Black);
				});

			var result = await App.DataService.AddMessageToConversation (_item.Id, _messageBox.Text);

			// Success needs a non-null payload and an empty error message; a null result falls to
			// the else branch, where the alert shows a null message.
			if (result?.Payload != null && string.IsNullOrEmpty (result.ErrorMessage))
			{
				Device.BeginInvokeOnMainThread (() => 
					{
					_listView.ItemsSource = result.Payload;

					// The entry is cleared only on success, so after a failure the typed text
					// stays for another try.
					_messageBox.Text = string.Empty;

					UserDialogs.Instance.HideLoading();
					});

			} else
			{
				Device.BeginInvokeOnMainThread (async () => 
					{
					UserDialogs.Instance.HideLoading();
					await DisplayAlert (AppResources.EncounteredErrorMessage, result?.ErrorMessage, AppResources.OkMessage);
					});	
			}
		}

		void ListView_ItemSelected (object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing the selection raises ItemSelected again with null, which this check skips.
			if (e.SelectedItem != null)
			{
				((ListView)sender).SelectedItem = null;
			}
		}
	}
}
