/*
 * Shows one auction, switches its grid layout between landscape and portrait, and lets a signed-in
 * registered user bid on or donate to that auction. The constructor binds the page to the auction
 * and keeps it in a field so the button handlers can read its Id, CurrentBid, BidStep and
 * MinimumBid. Each handler checks registration, prompts for a decimal amount, validates it, shows
 * a loading mask around the App.DataService call, and then shows a two-second success or error
 * image. Exceptions are reported to Xamarin.Insights tagged with class and method names, the mask
 * is hidden and the same error image is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Acr.UserDialogs;

using CyvaLix.Models;
using CyvaLix.Resources;

using Xamarin.Forms;

namespace CyvaLix.Pages.Auctions
{
    public partial class AuctionPage : ContentPage
    {
        /// <summary>
        /// Last size the layout was applied for; both start at 0, so the first real allocation
        /// always applies a layout.
        /// </summary>
        double _previousWidth;
        double _previousHeight;
        readonly AuctionDto _auction;

        public AuctionPage(AuctionDto auction)
        {
            Title = AppResources.AuctionPageTitle;

            // Must run before the handler wiring below, because it creates the named controls such
            // as _bidButton and _grid.
            InitializeComponent();

            BindingContext = auction;

            _auction = auction;

            _bidButton.Clicked += _bidButton_Clicked;
            _donateButton.Clicked += _donateButton_Clicked;

            _minimumBidLabel.Text = $"${_auction.MinimumBid}";
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // OnSizeAllocated can fire repeatedly with the same size, so the grid is only changed
            // when either dimension moves by more than 0.1.
            if (Math.Abs(width - _previousWidth) > 0.1 || Math.Abs(height - _previousHeight) > 0.1)
            {
                _previousWidth = width;
                _previousHeight = height;

                // A square size (width equal to height) takes the portrait branch.
                if (width > height) // landscape
                {
                    // Landscape collapses row 0 to zero height and gives row 3 the star-sized
                    // space; portrait does the reverse, and rows 1 and 2 are left as they are.
                    _grid.RowDefinitions.ElementAt(0).Height = new GridLength(0d, GridUnitType.Absolute);
                    _grid.RowDefinitions.ElementAt(3).Height = new GridLength(1, GridUnitType.Star);
                }
                else // portrait
                {
                    _grid.RowDefinitions.ElementAt(0).Height = new GridLength(1, GridUnitType.Star);
                    _grid.RowDefinitions.ElementAt(3).Height = new GridLength(0d, GridUnitType.Absolute);
                }
            }
        }

        async void _donateButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Unregistered users get an alert and are never prompted for an amount.
                if (!App.DataService.SignedInAsRegisteredUser)
                {
                    await DisplayAlert(AppResources.CannotDonateAsAnUnregisteredUserMessageTitle, AppResources.CannotDonateAsAnUnregisteredUserMessageDetail, AppResources.OkMessage);

                    return;
                }

                var donationAmount = await UserDialogs.Instance.PromptAsync(AppResources.DonationAmountPromptDetail, AppResources.DonationAmountPromptTitle, AppResources.DonationAmountPromptOkButtonText, AppResources.Cancel, string.Empty, InputType.DecimalNumber);
                // Ok is false when the user cancels, and then nothing else happens.
                if (donationAmount.Ok)
                {
                    if (string.IsNullOrWhiteSpace(donationAmount.Value))
                    {
                        UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.AmountCannotBeEmptyMessage, 2000);
                    }
                    else if (double.TryParse(donationAmount.Value, out double donationValue))
                    {
                        // Only a value that parses to exactly zero is rejected here, so input such
                        // as "0.00" is caught too.
                        if (donationValue.Equals(0d))
                        {
                            UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.AmountCannotBeZero, 2000);
                        }
                        else
                        {
                            UserDialogs.Instance.ShowLoading(AppResources.DonatingMessage, MaskType.Black);

                            // HideLoading is called on both outcomes, and again in the catch
                            // block, so the black mask is removed on every exit path after it is
                            // shown.
                            if (await App.DataService.Donate(_auction.Id, donationValue))
                            {
                                UserDialogs.Instance.HideLoading();
                                UserDialogs.Instance.ShowImage(App.SuccessImage, AppResources.DonatedMessage, 2000);
                            }
                            else
                            {
                                UserDialogs.Instance.HideLoading();
                                UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // These two entries identify the failing handler in the Insights report.
                var properties = new Dictionary<string, string>
                {
                    {"Class", "AuctionPage"},
                    {"Method", "_donateButton_Clicked"}
                };

                Xamarin.Insights.Report(ex, properties);

                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
            }
        }

        async void _bidButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!App.DataService.SignedInAsRegisteredUser)
                {
                    await DisplayAlert(AppResources.CannotBidAsAnUnregisteredUserMessageTitle, AppResources.CannotBidAsAnUnregisteredUserMessageDetail, AppResources.OkMessage);

                    return;
                }

                // The lowest acceptable bid is the larger of one step above the current bid and
                // the auction minimum: CurrentBid 40, BidStep 5, MinimumBid 30 gives 45, while
                // CurrentBid 0, BidStep 5, MinimumBid 30 gives 30.
                var minimumBidAmount = Math.Max(_auction.CurrentBid + _auction.BidStep, _auction.MinimumBid);

                // The prompt text ends with that minimum formatted to two decimals and a period,
                // for example "...45.00.".
                var bidAmount = await UserDialogs.Instance.PromptAsync($"{AppResources.BidAmountPromptDetail}{minimumBidAmount:F2}.", AppResources.BidAmountPromptTitle, AppResources.BidAmountPromptOkButtonText, AppResources.Cancel, string.Empty, InputType.DecimalNumber);
                if (bidAmount.Ok)
                {
                    if (string.IsNullOrWhiteSpace(bidAmount.Value))
                    {
                        UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.AmountCannotBeEmptyMessage, 2000);
                    }
                    else if (double.TryParse(bidAmount.Value, out double bidValue))
                    {
                        // check if minimum bid amount is met

                        if (bidValue < minimumBidAmount)
                        {
                            // A bid equal to the minimum is accepted; with a minimum of 45, 44.99
                            // is rejected and the message ends with "45.00".
                            UserDialogs.Instance.ShowImage(App.ErrorImage, $"{AppResources.AmountMustBeAtLeastMessage}{minimumBidAmount:f2}", 2000);
                        }
                        else
                        {
                            UserDialogs.Instance.ShowLoading(AppResources.BiddingMessage, MaskType.Black);

                            // A false result from Bid and a thrown exception both end with the
                            // same generic error image, so the user cannot tell them apart.
                            if (await App.DataService.Bid(_auction.Id, bidValue))
                            {
                                UserDialogs.Instance.HideLoading();
                                UserDialogs.Instance.ShowImage(App.SuccessImage, AppResources.BidMessage, 2000);
                            }
                            else
                            {
                                UserDialogs.Instance.HideLoading();
                                UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string>
                {
                    {"Class", "AuctionPage"},
                    {"Method", "_bidButton_Clicked"}
                };

                Xamarin.Insights.Report(ex, properties);

                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
            }
        }
    }
}
