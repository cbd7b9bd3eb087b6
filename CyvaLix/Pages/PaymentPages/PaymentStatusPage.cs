/*
 * Shows the result of a charge: an icon, a success or failure message, then either the formatted
 * amount or the failure text from the TransactionDetails, and a return button. A missing
 * completion flag counts as failure, and every visual choice branches on that one bool. After a
 * success, the return button removes the payment pages below this one from the navigation stack
 * before popping; after a failure, it does a plain pop.
 */
using System;
using System.Linq;

using Xamarin.Forms;

using CyvaLix.Resources;
using CyvaLix.DataObjects;

namespace CyvaLix.Pages.PaymentPages
{
	public class PaymentStatusPage : ContentPage
	{
        private readonly TransactionDetails _transactionDetails;
        /// <summary>
        /// False by default, and it stays false when TransactionCompletedSuccesfully is null, so an
        /// unknown outcome is shown as a failure.
        /// </summary>
        private readonly bool _transactionCompletedSuccessfuly;

		public PaymentStatusPage (TransactionDetails transactionDetails)
        {
            _transactionDetails = transactionDetails;
            if (_transactionDetails.TransactionCompletedSuccesfully.HasValue)
            {
                _transactionCompletedSuccessfuly = _transactionDetails.TransactionCompletedSuccesfully.Value;
            }
            if (_transactionCompletedSuccessfuly)
            {
                BackgroundColor = Color.White;
            }
            else
            {
                BackgroundColor = Color.FromHex("#f8f8f8");
            }

            // One column and nine rows. The absolute rows hold the 79-unit icon (row 1), the
            // message (row 3), the amount or failure text (row 5) and the button (row 7, 40 on
            // iOS, 60 elsewhere). The star rows, weighted 71, 41, 16, 62 and 73, share the
            // leftover height in that ratio as spacing.
            var mainGrid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(71, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(79, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(41, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(48, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(16, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(48, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(62, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(Device.OnPlatform<int>(40, 60, 60), GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(73, GridUnitType.Star)}
                },
                RowSpacing = 0
            };

            var iconImage = new FFImageLoading.Forms.CachedImage
            {
                HeightRequest = 79,
                WidthRequest = 79,
                HorizontalOptions = LayoutOptions.Center,
                Source = _transactionCompletedSuccessfuly ? "verified.png" : "warning_big.png"
            };

            var messageLabel = new Label
            {
                Text = _transactionCompletedSuccessfuly ? AppResources.TransactionWasSuccessful : AppResources.TransactionWasUnsuccessful,
                TextColor = Color.FromHex("#3c3c3c"),
                FontSize = 18,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };

            mainGrid.Children.Add(iconImage, 0,1);
            mainGrid.Children.Add(messageLabel, 0, 3);

            if (_transactionCompletedSuccessfuly)
            {
                // The heading span ends in a newline, so the bold amount appears on its own line
                // below it. The amount uses the same smallest-unit-over-divider calculation as
                // CreditCardDetailsPage.
                var formattedString = new FormattedString();
                formattedString.Spans.Add(new Span
                {
                    Text = string.Format("{0}\n", AppResources.TransactionAmount),
                    FontSize = 18,
                    ForegroundColor = Color.FromHex("#3c3c3c")
                });
                formattedString.Spans.Add(new Span
                {
                    Text = string.Format("{0} {1:f2}", _transactionDetails.Currency, (double)_transactionDetails.TotalPriceInSmallestCurrencyUnit / _transactionDetails.PriceDivider),
                    FontSize = 18,
                    ForegroundColor = Color.FromHex("#3c3c3c"),
                    FontAttributes = FontAttributes.Bold
                });
                var priceLabel = new Label
                {
                    FormattedText = formattedString,
                    HorizontalTextAlignment = TextAlignment.Center
                };

                mainGrid.Children.Add(priceLabel, 0, 5);
            }
            else
            {
                // FailureMessage is shown as is, in the slot the amount uses on success.
                var failureLabel = new Label
                {
                    TextColor = Color.FromHex("#3c3c3c"),
                    FontSize = 18,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = _transactionDetails.FailureMessage
                };

                mainGrid.Children.Add(failureLabel, 0, 5);
            }

            var returnButton = new Button
            {
                BackgroundColor = Color.White,
                TextColor = Color.FromHex("#32ab3a"),
                Text = AppResources.ReturnButton,
                FontSize = 14,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 153,
                HorizontalOptions = LayoutOptions.Center
            };
            returnButton.Clicked += ReturnButton_Clicked;

            mainGrid.Children.Add(returnButton, 0,7);

            Content = mainGrid;
        }

        /// <summary>
        /// Removal matches the exact type, and only the first page of each type is taken out. For
        /// example, a stack of A, ChoosePaymentMethodPage, CreditCardDetailsPage, PaymentStatusPage
        /// becomes A, PaymentStatusPage, and the pop then shows A. After a failure nothing is
        /// removed, so the pop returns to the page that pushed this one.
        /// </summary>
        private async void ReturnButton_Clicked(object sender, EventArgs e)
        {
            //if it was successful we want to remove the current stack to the details page
            if (_transactionCompletedSuccessfuly)
            {
                //remove chooes payment method page
                var choosePaymentMethodPage = Navigation.NavigationStack.FirstOrDefault(x => x.GetType().Equals(typeof(ChoosePaymentMethodPage)));
                // Either page may be absent from the stack, so each removal is guarded by a null
                // check.
                if (choosePaymentMethodPage != null)
                {
                    Navigation.RemovePage(choosePaymentMethodPage);
                }

                //remove credit card details page
                var creditCardDetailsPage = Navigation.NavigationStack.FirstOrDefault(x => x.GetType().Equals(typeof(CreditCardDetailsPage)));
                if (creditCardDetailsPage != null)
                {
                    Navigation.RemovePage(creditCardDetailsPage);
                }
            }

            // Pops this status page itself; the removals above happen first, so the pop lands past
            // them.
            await Navigation.PopAsync();
        }
    }
}
