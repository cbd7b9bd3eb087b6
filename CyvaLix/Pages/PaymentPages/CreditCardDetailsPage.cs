/*
 * Collects card details for a purchase and shows the total from the TransactionDetails it was
 * given. On the execute button, the handler checks the card number, shows a loading overlay and
 * asks App.DataService for a Stripe token built from the entered fields. It stores that token on
 * the transaction details and then asks the data service to charge them. A blank token or a null
 * charge result brings an error alert and keeps the user on this page; otherwise the returned
 * details go to PaymentStatusPage.
 */
using System;

using Xamarin.Forms;

using CyvaLix.Resources;
using CyvaLix.Views;
using CyvaLix.DataObjects;
using Acr.UserDialogs;

namespace CyvaLix.Pages.PaymentPages
{
    public class CreditCardDetailsPage : ContentPage
    {
        /// <summary>
        /// Used for every field title, while the entered text uses a fixed grey.
        /// </summary>
        private Color _themingColor;
        private EntryWithTitleLabelAndBottomLine _nameView;
        private EntryWithTitleLabelAndBottomLine _creditCardNumberView;
        private MonthYearPickerWithTitleLabelAndBottomLine _monthYearView;
        private EntryWithTitleLabelAndBottomLine _cvvView;
        private readonly TransactionDetails _transactionDetails;

        public CreditCardDetailsPage (TransactionDetails transactionDetails)
        {
            Title = AppResources.CreditCardDetailsPageTitle;

            _transactionDetails = transactionDetails;

            BackgroundColor = Color.White;

            // An empty or whitespace MainColor falls back to black, so the titles stay readable on
            // the white background.
            _themingColor = string.IsNullOrWhiteSpace(App.DataService.CurrentApp.MainColor) ? Color.Black : Color.FromHex(App.DataService.CurrentApp.MainColor);

            // Five columns: 15-unit side margins, two star columns of equal weight 125 that split
            // the remaining width evenly, and a 39-unit gap between them. The rows hold the name,
            // the card number, expiry with CVV, the total, the execute button (40 on iOS, 60
            // elsewhere) and the disclaimer, with 25 units between rows.
            var mainGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(125, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(39, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(125, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(15, GridUnitType.Absolute) }
                }, 
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(38, GridUnitType.Absolute) },
                    new RowDefinition { Height = new GridLength(38, GridUnitType.Absolute )},
                    new RowDefinition { Height = new GridLength(38, GridUnitType.Absolute )},
                    new RowDefinition { Height = new GridLength(33, GridUnitType.Absolute )},
                    new RowDefinition { Height = new GridLength(Device.OnPlatform<int>(40,60,60), GridUnitType.Absolute )},
                    new RowDefinition { Height = new GridLength(48, GridUnitType.Absolute )}
                },
                RowSpacing = 25,
                ColumnSpacing = 0,
                Margin = new Thickness(0,17)
            };

            //top
            _nameView = new EntryWithTitleLabelAndBottomLine(false)
            {
                Title = {Text = AppResources.FullNameOnCreditCard, TextColor = _themingColor},
                Detail = { TextColor = Color.FromHex("#9b9b9b") }
            };
            _creditCardNumberView = new EntryWithTitleLabelAndBottomLine(false)
            {
                Title = {Text = AppResources.CreditCardNumber, TextColor = _themingColor},
                Detail = { TextColor = Color.FromHex("#9b9b9b"), Keyboard = Keyboard.Numeric }
            };
            _monthYearView = new MonthYearPickerWithTitleLabelAndBottomLine
            {
                Title = { Text = AppResources.CreditCardExpiration, TextColor = _themingColor }
            };
            _cvvView = new EntryWithTitleLabelAndBottomLine(false)
            {
                Title = { Text = AppResources.CreditCardCVV, TextColor = _themingColor },
                Detail = { TextColor = Color.FromHex("#9b9b9b"), Keyboard = Keyboard.Numeric }
            };

            // Children.Add(view, left, right, top, bottom) treats right and bottom as exclusive,
            // so 1, 4 spans columns 1 to 3 and the name and card number stretch across both star
            // columns and the gap.
            mainGrid.Children.Add(_nameView, 1, 4, 0, 1);
            mainGrid.Children.Add(_creditCardNumberView, 1, 4, 1, 2);
            // Expiry sits in the left star column and CVV in the right one of the same row; the
            // two-argument Add takes the column and then the row.
            mainGrid.Children.Add(_monthYearView, 1, 2, 2, 3);
            mainGrid.Children.Add(_cvvView, 3, 2);

            //summary
            var greyBox = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#f9f9f9")
            };

            var totalPriceLabel = new Label
            {
                Text = AppResources.TotalPriceTitleLabel,
                TextColor = Color.FromHex("#3c3c3c"),
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            // The double cast keeps the fraction: 1999 in the smallest unit with a divider of 100
            // becomes 19.99, shown with two decimals after the currency.
            var totalPriceValueLabel = new Label
            {
                Text = string.Format("{0} {1:f2}", _transactionDetails.Currency, (double)_transactionDetails.TotalPriceInSmallestCurrencyUnit/_transactionDetails.PriceDivider),
                TextColor = Color.FromHex("#3c3c3c"),
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };

            var executeButton = new Button
            {
                BackgroundColor = Color.FromHex("#32ab3a"),
                TextColor = Color.White,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                Text = AppResources.CreditCardDetailPageExecuteButtonTitle,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            executeButton.Clicked += executeButton_Clicked;

            // The grey box spans all five columns of the button row. The button is added after it,
            // so it draws over the box and the grey shows only in the side margins.
            mainGrid.Children.Add(greyBox, 0, 5, 4, 5);
            mainGrid.Children.Add(totalPriceLabel, 1, 3);
            mainGrid.Children.Add(totalPriceValueLabel, 3, 3);
            mainGrid.Children.Add(executeButton, 1, 4, 4, 5);

            var disclamerLabel = new Label
            {
                Text = AppResources.CreditCardDetailPageDisclamer,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.FromHex("#3c3c3c"),
                FontSize = 12
            };

            mainGrid.Children.Add(disclamerLabel, 1, 4, 5, 6);

            Content = mainGrid;
        }

        private async void executeButton_Clicked(object sender, EventArgs e)
        {
            // A blank card number stops the click before any overlay or network call.
            if (string.IsNullOrWhiteSpace(_creditCardNumberView.Detail.Text))
            {
                await DisplayAlert("", AppResources.CreditCardNumberRequiredAlert, AppResources.OkMessage);
                return;
            }

            long creditCardNumber;
            // long.TryParse allows only an optional sign, digits and surrounding whitespace, so
            // spaces or dashes inside the number, or a value past long's range, bring up the
            // format alert.
            if (!long.TryParse(_creditCardNumberView.Detail.Text, out creditCardNumber))
            {
                await DisplayAlert("", AppResources.CreditCardNumberInvalidFormatAlert, AppResources.OkMessage);
                return;
            }

            // The overlay appears only after validation, so the alerts above never sit behind it.
            // Month and year are then read as the pickers' item strings at their selected index,
            // and they are sent with the raw card number, CVV and name text to
            // GenerateStripeToken.
            UserDialogs.Instance.ShowLoading(AppResources.FetchingDataMessage, MaskType.Black);

            //month
            var month = _monthYearView.MonthPicker.Items[_monthYearView.MonthPicker.SelectedIndex];
            //year
            var year = _monthYearView.YearPicker.Items[_monthYearView.YearPicker.SelectedIndex];

            //now get the stripe token
            var stripeTokenId = await App.DataService.GenerateStripeToken(_creditCardNumberView.Detail.Text, year, month, _cvvView.Detail.Text, _nameView.Detail.Text);

            // A blank token means token creation failed, so the overlay is hidden before the alert
            // and no charge is attempted.
            if (string.IsNullOrWhiteSpace(stripeTokenId))
            {
                UserDialogs.Instance.HideLoading();
                await DisplayAlert(AppResources.EncounteredErrorMessage, AppResources.PleaseTryAgainMessage, AppResources.OkMessage);
                return;
            }
            // The charge call receives these same transaction details, so the token has to be
            // stored on them first.
            _transactionDetails.TokenId = stripeTokenId;

            //we have the stripe token now we can charge the order
            var chargedTransactionDetails = await App.DataService.ChargeCartContents(_transactionDetails);

            // The overlay is hidden before the result is checked, so both the alert and the pushed
            // status page appear without it.
            UserDialogs.Instance.HideLoading();

            // Only null counts as an error here; a returned object that records a failed charge
            // still goes on to PaymentStatusPage, which reads its completion flag.
            if (chargedTransactionDetails == null)
            {
                await DisplayAlert(AppResources.EncounteredErrorMessage, AppResources.PleaseTryAgainMessage, AppResources.OkMessage);
                return;
            }

            //otherwise we have done the transaction
            await Navigation.PushAsync(new PaymentStatusPage(chargedTransactionDetails));
        }
    }
}
