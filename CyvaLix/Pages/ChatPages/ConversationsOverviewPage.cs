/*
 * Lists an item's conversations and starts new ones; both paths end by sending an Item on the
 * "ItemSelected" message rather than navigating from this page. A toolbar button prompts for a
 * recipient, and tapping a row forwards that conversation's Title and Id.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using Xamarin.Forms;

namespace CyvaLix.Pages.ChatPages
{
	public class ConversationsOverviewPage : ContentPage
	{
		public ConversationsOverviewPage(Item item, List<Conversation> conversations)
		{
			Title = item.Title;
			// Empty text, so the toolbar button shows only its icon; taps run AddNewConversation.
			var newConversationButton = new ToolbarItem ("", "ic_add_white_28.png", AddNewConversation, ToolbarItemOrder.Primary);
			ToolbarItems.Add(newConversationButton);

			var itemDataTemplate = new DataTemplate(typeof(ImageCell));
			itemDataTemplate.SetBinding(ImageCell.ImageSourceProperty, "IconUrl");
			itemDataTemplate.SetBinding(TextCell.TextProperty, "Title");
			itemDataTemplate.SetBinding(TextCell.DetailProperty, "Detail");

			var listView = new ListView {
				ItemTemplate = itemDataTemplate,
				ItemsSource = conversations,
				IsPullToRefreshEnabled = false,
				HasUnevenRows = true,
			};
			listView.ItemSelected += ListView_ItemSelected;

			Content = listView;
		}

		async void AddNewConversation()
		{
			var promptResult = await UserDialogs.Instance.PromptAsync (AppResources.SendM1CardByEMailEnterRecipientEmailAddressText, null, AppResources.SendM1CardByEMailContinueText, AppResources.SendM1CardByEMailCancelText);

			// Cancel ends the flow without sending any message.
			if(!promptResult.Ok)
			{
				return;
			}

			// Only blank input is rejected, shown as an error image for 2000 ms; any other text is
			// passed on as the recipient without further checks.
			if (string.IsNullOrWhiteSpace(promptResult.Value))
			{
				UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.SendM1CardByEmaiDestinationEMailNotValidMessage, 2000);
				return;
			}

			//send through messagecenter to MainPage.
			MessagingCenter.Send(new Item {Title =promptResult.Value, ItemType = ItemType.ConversationDetailsByRecipient}, "ItemSelected");
		}

		void ListView_ItemSelected (object sender, SelectedItemChangedEventArgs e)
		{
			var conversation = e.SelectedItem as Conversation;
			// Null arrives when the selection is cleared below, and any item that is not a
			// Conversation is also ignored.
			if (conversation == null)
			{
				return;
			}

			//relayed through MainPage for checking premium.
			MessagingCenter.Send(new Item {Title =conversation.Title , Id = (int)conversation.Id, ItemType = ItemType.ConversationDetails}, "ItemSelected");

			//Clear selection
			((ListView)sender).SelectedItem = null;
		}
	}
}
