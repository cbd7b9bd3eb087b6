/*
 * Shows the amount due for a transaction and a single credit card button that opens the card
 * details page for the same transaction. The constructor builds the whole layout once. The amount
 * is worked out from the stored total in smallest currency units and the divider.
 */
using System;
using FFImageLoading.Forms;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using Xamarin.Forms;

namespace CyvaLix.Pages.PaymentPages
{
	public class ChoosePaymentMethodPage : ContentPage
	{
		/// <summary>
		/// Kept so the click handler can pass the same transaction on to the next page.
		/// </summary>
		private TransactionDetails _transactionDetails;
		public ChoosePaymentMethodPage (TransactionDetails transactionDetails)
		{
			_transactionDetails = transactionDetails;
			Title = AppResources.ChoosePaymentMethodPageTitle;

			// Star rows share the height left after the fixed rows in the proportion 62:79:62:72,
			// so the picture, label and button keep fixed sizes while the gaps between them scale.
			// Device.OnPlatform makes the button row 40 high on iOS and 60 on Android and Windows
			// Phone.
			var grid = new Grid { 
				RowSpacing = 0,
				RowDefinitions = {
					new RowDefinition { Height = new GridLength (62, GridUnitType.Star) }, //spacer,
					new RowDefinition { Height = new GridLength (79, GridUnitType.Absolute) }, //picture
					new RowDefinition { Height = new GridLength (79, GridUnitType.Star) }, //spacer
					new RowDefinition { Height = new GridLength (48, GridUnitType.Absolute) }, //label
					new RowDefinition { Height = new GridLength (62, GridUnitType.Star) }, //spacer
					new RowDefinition { Height = new GridLength (Device.OnPlatform(40,60,60), GridUnitType.Absolute) }, //button
					new RowDefinition { Height = new GridLength (72, GridUnitType.Star) }  //spacer

				}
			};

			var image = new CachedImage {
				HeightRequest = 79,
				WidthRequest = 79,
				HorizontalOptions = LayoutOptions.Center,
				Source = "receipt.png"
			};
			// Grid.Children.Add takes the column and then the row, so the picture goes in row 1.
			// The label and button go in rows 3 and 5, which leaves the even rows as spacers.
			grid.Children.Add (image, 0, 1);

			var formattedString = new FormattedString ();
			formattedString.Spans.Add (new Span { 
				Text = string.Format ("{0}\n", AppResources.TransactionAmount), 
				FontSize = 18,
				ForegroundColor = Color.FromHex("#3c3c3c")
			});
			// The cast to double keeps the fraction and f2 rounds it to two places. A total of
			// 1999 with a divider of 100 shows the currency followed by 19.99.
			formattedString.Spans.Add (new Span { 
				Text = string.Format ("{0} {1:f2}", _transactionDetails.Currency, ((double)_transactionDetails.TotalPriceInSmallestCurrencyUnit)/_transactionDetails.PriceDivider), 
				FontSize = 18,
				ForegroundColor = Color.FromHex("#3c3c3c"),
				FontAttributes = FontAttributes.Bold
			});

			var label = new Label {
				FormattedText = formattedString,
				HorizontalTextAlignment = TextAlignment.Center
			};
			grid.Children.Add (label, 0, 3);

			var button = new Button {
				BackgroundColor = Color.White,
				TextColor = Color.FromHex ("#2398d9"),
				Text = AppResources.CreditCard,
				FontSize = 14,
				VerticalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = 93,
				HorizontalOptions = LayoutOptions.Center
			};
			button.Clicked += CreditCardButton_Clicked;
			grid.Children.Add (button, 0, 5);

			Content = grid;
		}

		/// <summary>
		/// Pushes onto this page's own navigation stack, so going back from the card page returns
		/// here.
		/// </summary>
		async void CreditCardButton_Clicked (object sender, EventArgs e)
		{
			await Navigation.PushAsync (new CreditCardDetailsPage (_transactionDetails));
		}


	}
}
