/*
 * Shows one card as two tabs, its details and its articles. For individual cards it adds a
 * secondary toolbar action that emails the card. Sending is a chain of dialogs: prompt for a
 * recipient address, then an action sheet for the card's language. The chosen label is mapped to a
 * culture name, and the data service sends the card. Any step that is cancelled or left blank ends
 * the chain without sending. If the constructor throws, the exception is reported with class and
 * method tags, and the page keeps whatever tabs and items were added before the throw.
 */
using CyvaLix.Enums;
using CyvaLix.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace CyvaLix.Pages.M1CardPages
{
    public class M1CardDetailTabbedPage : TabbedPage
    {
        M1Card _m1Card;

        public M1CardDetailTabbedPage(M1Card m1Card)
        {
            try
            {
                _m1Card = m1Card;
                Title = m1Card.FullName;

                Children.Add(new M1CardDetailPage(m1Card));
                Children.Add(new M1CardDetailArticlesListPage(m1Card));

                // Only Individual cards get the email action; other card types show just the two
                // tabs.
                if (m1Card.M1CardType.Equals(M1CardType.Individual))
                {
                    ToolbarItems.Add(new ToolbarItem(CyvaLix.Resources.AppResources.SendM1CardByEMailToolbarItemName, "", () =>
                    {
                        SendM1CardByEmail();
                    }
                    , order: ToolbarItemOrder.Secondary));
                }

            }
            catch (Exception e)
            {
                var properties = new Dictionary<string, string> { { "Class", "M1CardDetailTabbedPage" }, { "Method", "M1CardDetailTabbedPage" } };
                Insights.Report(e, properties);
            }
        }

        /// <summary>
        /// Each await is a dialog step, and the card id comes from the field set in the
        /// constructor.
        /// </summary>
        async void SendM1CardByEmail()
        {
            var destinationEmailAddress = await UserDialogs.Instance.PromptAsync(CyvaLix.Resources.AppResources.SendM1CardByEMailEnterRecipientEmailAddressText, null,
                CyvaLix.Resources.AppResources.SendM1CardByEMailContinueText, CyvaLix.Resources.AppResources.SendM1CardByEMailCancelText, "", InputType.Email);

            // Ok is false when the prompt was cancelled, so nothing is shown and nothing is sent.
            if (!destinationEmailAddress.Ok)
                return;
            // Only a blank address is rejected here; any other text is passed on to the send call
            // as typed.
            if (String.IsNullOrWhiteSpace(destinationEmailAddress.Value))
            {
                UserDialogs.Instance.ShowImage(App.ErrorImage, CyvaLix.Resources.AppResources.SendM1CardByEmaiDestinationEMailNotValidMessage);
                return;
            }

            // Keys are the localized labels shown in the sheet, and values say which language each
            // label means. A tapped label is looked up here to recover its language, and Add
            // throws if two labels are equal.
            Dictionary<string, ActionSheetActions> actions = new Dictionary<string, ActionSheetActions>();
            actions.Add(CyvaLix.Resources.AppResources.ActionSheetEnglishLanguage, ActionSheetActions.EnglishLanguage);
            actions.Add(CyvaLix.Resources.AppResources.ActionSheetSpanishLanguage, ActionSheetActions.SpanishLanugage);
            actions.Add(CyvaLix.Resources.AppResources.ActionSheetFrenchLanguage, ActionSheetActions.FrenchLanguage);
            actions.Add(CyvaLix.Resources.AppResources.ActionSheetGermanLanguage, ActionSheetActions.GermanLanguage);
            actions.Add(CyvaLix.Resources.AppResources.ActionSheetCroatianLanguage, ActionSheetActions.CroatianLanguage);

            // The same cancel text is given to the sheet so that a tap on cancel can be told apart
            // below.
            var result = await DisplayActionSheet(CyvaLix.Resources.AppResources.SendM1CardByEmailChooseM1CardLanguageMessage, CyvaLix.Resources.AppResources.SendM1CardByEMailCancelText, null, actions.Keys.ToArray());

            // Croatian is the fallback for a result that is not one of the keys.
            string locale = "hr-HR";
            // Dismissing the sheet returns null and its cancel button the cancel text; both stop
            // the send.
            if (String.IsNullOrWhiteSpace(result) || result == CyvaLix.Resources.AppResources.SendM1CardByEMailCancelText)
                return;

            ActionSheetActions actionSheetAction = ActionSheetActions.NoAction;
            // A result that is not one of the labels keeps the hr-HR fallback.
            if (actions.TryGetValue(result, out actionSheetAction))
            {
                // Example: the German label maps to GermanLanguage, which maps to "de-DE".
                switch (actionSheetAction)
                {
                    case ActionSheetActions.EnglishLanguage:
                        locale = "en-US";
                        break;
                    case ActionSheetActions.SpanishLanugage:
                        locale = "es-ES";
                        break;
                    case ActionSheetActions.FrenchLanguage:
                        locale = "fr-FR";
                        break;
                    case ActionSheetActions.GermanLanguage:
                        locale = "de-DE";
                        break;
                    case ActionSheetActions.CroatianLanguage:
                        locale = "hr-HR";
                        break;
                    default:
                        locale = "hr-HR";
                        break;
                }
            }

            // The boolean result only chooses between the success and error toasts; nothing is
            // retried.
            if (await App.DataService.SendM1CardThroughEmail(_m1Card.Id, destinationEmailAddress.Value, locale))
                UserDialogs.Instance.ShowImage(App.SuccessImage, CyvaLix.Resources.AppResources.SentMessage);
            else
                UserDialogs.Instance.ShowImage(App.ErrorImage, CyvaLix.Resources.AppResources.ErrorSendingMessage);
        }
    }
}
