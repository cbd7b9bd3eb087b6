/*
 * Shows a donation form for one article: a label naming the currency, a numeric entry prefilled
 * with 1, and a donate button below them. When the button is clicked, the handler checks that the
 * entry has text and parses it as a number. Only then does it send an AddToCartAndCheckout message
 * carrying a Donation cart item with the article's id, the amount and the article's currency. The
 * two orientation overrides move the button between its own row and a third column. A shared
 * portrait flag makes each override act only when the layout really has to change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using CyvaLix.DataObjects;
using Newtonsoft.Json;
using Xamarin.Forms;
using CyvaLix.Resources;

namespace CyvaLix.Views
{
    public class AddDonationAndCheckoutView : PaymentView
    {
        ArticleFull _articleFull;
        Grid _grid;
        Entry _desiredAmountEntry;
        Button _executeButton;

        /// <summary>
        /// True while the button sits in row 1 below the entry. Both reorder methods check and flip
        /// this flag, so calling either one twice does not add a second column or row.
        /// </summary>
        bool _viewInPortrait;
        

        public AddDonationAndCheckoutView(ArticleFull articleFull)
        {
            _articleFull = articleFull;

            BackgroundColor = Color.FromHex("#f9f9f9");

            // Row 1 and the button both use Device.OnPlatform(40, 60, 60), which gives 40 on iOS
            // and 60 on Android and Windows Phone, so the row fits the button exactly.
            _grid = new Grid()
            {
                Margin = new Thickness(18, 10),
                RowSpacing = 7,
                ColumnSpacing = 7,
                RowDefinitions = {
                    new RowDefinition(){ Height = new GridLength(40)},
                    new RowDefinition(){ Height = new GridLength(Device.OnPlatform(40, 60, 60))},
                },
                ColumnDefinitions = {
                    new ColumnDefinition(){ Width = new GridLength(156)},
                    new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star)},
                }
            };

            _viewInPortrait = true;

            Label desiredAmountLabel = new Label()
            {
                Text = $"{AppResources.DonationAmount} ({_articleFull.Currency}):",
                TextColor = Color.FromHex("#32ab3a"),
                FontSize = 16,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            _grid.Children.Add(desiredAmountLabel, 0, 0);



            // The numeric keyboard only steers input; the text can still be anything, which is why
            // the click handler validates it.
            _desiredAmountEntry = new Entry()
            {
                Text = "1",
                Keyboard = Keyboard.Numeric,
                WidthRequest = 50,
                FontSize = 16,
                TextColor = Color.FromHex("#3c3c3c"),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            _grid.Children.Add(_desiredAmountEntry, 1, 0);

            
            _executeButton = new Button()
            {
                HeightRequest = Device.OnPlatform(40, 60, 60),
                Text = AppResources.DonateButtonTitle,
                BackgroundColor = Color.FromHex("#32ab3a"),
                TextColor = Color.White,
                FontSize = 14,
                BorderRadius = 5,
                BorderColor = Color.FromHex("#32ab3a")                
            };

            _executeButton.Clicked += _executeButton_Clicked;
            // Column span 0 to 2 and row span 1 to 2 place the button across both columns in row
            // 1.
            _grid.Children.Add(_executeButton, 0, 2, 1, 2);
            

            Content = _grid;
        }


        /// <summary>
        /// Each failed check shows an alert and returns before any message is sent.
        /// </summary>
        async void _executeButton_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_desiredAmountEntry.Text))
            {
                await UserDialogs.Instance.AlertAsync(AppResources.DonationAmountIsRequiredAlert, null, AppResources.OkMessage);
                return;
            }

            double desiredAmount;

            // Invariant culture without thousands separators means "12.5" parses but "12,5" does
            // not. NumberStyles.Float also accepts a sign, so zero and negative amounts pass this
            // check.
            if (!double.TryParse(_desiredAmountEntry.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out desiredAmount))
            {
                await UserDialogs.Instance.AlertAsync(AppResources.DonationAmountShouldBeInNumericFormat, null, AppResources.OkMessage);
                return;
            }

            // The message is sent with PaymentView as the sender type, so one subscription for
            // PaymentView and this key receives it from either checkout view. A donation sets
            // Amount and Currency rather than Quantity.
            MessagingCenter.Send<PaymentView, CartItemDto>(this, "AddToCartAndCheckout", new CartItemDto()
            {
                ItemId = _articleFull.Id,
                Amount = desiredAmount,
                Currency = _articleFull.Currency,
                CartItemType = CartItemType.Donation
            });
        }

        /// <summary>
        /// Removes the button, drops row 1 and adds a 90-wide column 2. This turns the 2 by 2 grid
        /// into one row of three cells with the button at the end.
        /// </summary>
        public override void ReorderViewForLandscape()
        {
            if (_viewInPortrait)
            {
                _grid.Children.Remove(_executeButton);

                if (_grid.RowDefinitions.Count > 1)
                {
                    _grid.RowDefinitions.RemoveAt(1);
                }

                _grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(90) });
                _grid.Children.Add(_executeButton, 2, 0);

                _viewInPortrait = false;
            }
        }

        /// <summary>
        /// Reverses the landscape layout: column 2 is removed, a row sized as in the constructor is
        /// appended as row 1, and the button again spans both columns there. The Count checks skip
        /// removing a definition that is already gone.
        /// </summary>
        public override void ReorderViewForPortrait()
        {
            if (!_viewInPortrait)
            {
                _grid.Children.Remove(_executeButton);

                if (_grid.ColumnDefinitions.Count > 2)
                {
                    _grid.ColumnDefinitions.RemoveAt(2);
                }

                _grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength((Device.OnPlatform(40, 60, 60))) });
                _grid.Children.Add(_executeButton, 0, 2, 1, 2);

                _viewInPortrait = true;
            }
        }
    }
}
