/*
 * Shows a purchase form for one article: the price, an optional stock line, a quantity entry
 * prefilled with 1, and a buy button. When the button is clicked, the quantity must be present and
 * numeric. If the article does not allow partial items, the quantity must also be whole. Only then
 * is an AddToCartAndCheckout message sent with a Regular cart item holding the article id and the
 * quantity. The orientation overrides move the button between row 2 and a third column, guarded by
 * a portrait flag so each acts only on a real layout change.
 */
using Acr.UserDialogs;
using CyvaLix.DataObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using CyvaLix.Resources;

namespace CyvaLix.Views
{
    public class AddToCartAndCheckoutView : PaymentView
    {
        ArticleFull _articleFull;
        Grid _grid;
        Entry _desiredQuantityEntry;
        Button _executeButton;

        /// <summary>
        /// True while the button occupies row 2. Both reorder methods check and flip it, so
        /// repeated calls leave the grid unchanged.
        /// </summary>
        bool _viewInPortrait;


        public AddToCartAndCheckoutView(ArticleFull articleFull)
        {
            _articleFull = articleFull;

            BackgroundColor = Color.FromHex("#f9f9f9");

            // Row 0 holds the price, row 1 the stock line and row 2 the button. Row 2's height
            // matches the button's platform height: 40 on iOS, 60 elsewhere.
            _grid = new Grid()
            {
                Margin = new Thickness(18, 10),
                RowSpacing = 7,
                ColumnSpacing = 7,
                RowDefinitions = {
                    new RowDefinition(){ Height = new GridLength(40)},
                    new RowDefinition(){ Height = new GridLength(20)},
                    new RowDefinition(){ Height = new GridLength(Device.OnPlatform(40, 60, 60))},
                },
                ColumnDefinitions = {
                    new ColumnDefinition(){ Width = new GridLength(156)},
                    new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star)},
                }
            };

            _viewInPortrait = true;


            // Two spans let the price caption and the price with its currency differ in colour and
            // size within one label.
            FormattedString formattedText = new FormattedString();
            formattedText.Spans.Add(new Span()
            {
                Text = $"{AppResources.Price} ",
                ForegroundColor = Color.FromHex("#3c3c3c"),
                FontSize = 12
            });
            formattedText.Spans.Add(new Span()
            {
                Text = $"{articleFull.Price} {articleFull.Currency}",
                ForegroundColor = Color.FromHex("#32ab3a"),
                FontSize = 16
            });

            Label priceLabel = new Label()
            {
                FormattedText = formattedText
            };

            _grid.Children.Add(priceLabel, 0, 0);

            // When stock is not limited, row 1 stays empty but keeps its 20-unit height.
            if (articleFull.LimitedQuantityAvailableForPurchase)
            {
                Label stockLabel = new Label()
                {
                    Text = $"{AppResources.Stock} {articleFull.QuantityAvailableForPurchase} kom",
                    TextColor = Color.FromHex("#3c3c3c"),
                    FontSize = 12
                };
                _grid.Children.Add(stockLabel, 0, 1);
            }

            StackLayout quantityLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };

            Label quantityLabel = new Label()
            {
                Text = AppResources.Quantity,
                TextColor = Color.FromHex("#3c3c3c"),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.End                
            };
            quantityLayout.Children.Add(quantityLabel);
                       

            // The numeric keyboard does not restrict the text, so the click handler still parses
            // and checks it.
            _desiredQuantityEntry = new Entry()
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
            quantityLayout.Children.Add(_desiredQuantityEntry);

            // Spans column 1 over rows 0 and 1, so the quantity controls sit beside both the price
            // and the stock line.
            _grid.Children.Add(quantityLayout, 1, 2, 0, 2);

            _executeButton = new Button()
            {
                HeightRequest = Device.OnPlatform(40, 60, 60),
                Text = AppResources.BuyButtonTitle,
                BackgroundColor = Color.FromHex("#32ab3a"),
                TextColor = Color.White,
                FontSize = 14,
                BorderRadius = 5,
                BorderColor = Color.FromHex("#32ab3a")             
            };

            _executeButton.Clicked += _executeButton_Clicked;
            // Column span 0 to 2 and row span 2 to 3 place the button across both columns in row
            // 2.
            _grid.Children.Add(_executeButton, 0, 2, 2, 3);
                        

            Content = _grid;
        }


        /// <summary>
        /// Each failed check shows an alert and returns before any message is sent.
        /// </summary>
        async void _executeButton_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_desiredQuantityEntry.Text))
            {
                await UserDialogs.Instance.AlertAsync(AppResources.QuantityIsRequired, null, AppResources.OkMessage);
                return;
            }

            double desiredQuantity;

            // Invariant culture without thousands separators means a comma decimal separator fails
            // to parse. Zero, negative or above-stock quantities are not rejected here.
            if (!double.TryParse(_desiredQuantityEntry.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out desiredQuantity))
            {
                await UserDialogs.Instance.AlertAsync(AppResources.QuantityShouldBeInNumericFormat, null, AppResources.OkMessage);
                return;
            }

            // Truncating to int and comparing detects a fractional part. For example, 3 truncates
            // to 3 and passes, while 2.5 truncates to 2, no longer equals 2.5, and is rejected.
            if (!_articleFull.PartialItemsCanBeBought)
            {
                int toInt = (int)desiredQuantity;
                if (!desiredQuantity.Equals((double)toInt))
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.QuantityShouldBeInteger, null, AppResources.OkMessage);
                    return;
                }
            }

            // Unlike the donation view, no Amount or Currency is set. The sender type PaymentView
            // and the key are the same, so one subscriber handles both views.
            MessagingCenter.Send<PaymentView, CartItemDto>(this, "AddToCartAndCheckout", new CartItemDto()
            {
                ItemId = _articleFull.Id,
                Quantity = desiredQuantity,                
                CartItemType = CartItemType.Regular
            });            
        }

        /// <summary>
        /// Removes row 2 and adds a 90-wide column 2, where the button spans rows 0 and 1 next to
        /// the quantity controls.
        /// </summary>
        public override void ReorderViewForLandscape()
        {
            if (_viewInPortrait)
            {
                _grid.Children.Remove(_executeButton);

                if (_grid.RowDefinitions.Count > 2)
                {
                    _grid.RowDefinitions.RemoveAt(2);
                }

                _grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(90) });                
                _grid.Children.Add(_executeButton, 2, 3, 0, 2);

                _viewInPortrait = false;
            }
        }

        /// <summary>
        /// Removes column 2 and appends a new row. Because rows 0 and 1 are never removed, the new
        /// row becomes row 2 again, and the button goes back across both columns there.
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
                _grid.Children.Add(_executeButton, 0, 2, 2, 3);

                _viewInPortrait = true;
            }
        }
    }
}
