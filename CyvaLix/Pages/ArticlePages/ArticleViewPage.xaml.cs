/*
 * Shows one article: a title, an optional image, an author/date row, a rating control, the HTML
 * body in a web view, and an optional purchase or donation panel in the outer grid's second row.
 * The constructor binds the page to the article and collapses grid rows for the parts the article
 * does not display. Tapping the favorite image and changing the rating each call the data service
 * only for registered users, behind a loading mask. The local article is updated only when the
 * call succeeds. The image's load event records its aspect ratio, and OnSizeAllocated uses that
 * ratio to size and fit the image and to reorder the payment panel for landscape or portrait.
 */
using System;
using CyvaLix.DataObjects;
using Xamarin.Forms;
using System.Linq;
using System.Collections.Generic;
using Acr.UserDialogs;
using Xamarin;
using CyvaLix.Views;
using FFImageLoading.Forms;
using CyvaLix.Resources;

namespace CyvaLix.Pages.ArticlePages
{
    public partial class ArticleViewPage : ContentPage
    {
        /// <summary>
        /// Stays 0 until the image load succeeds, so portrait layout fits the image and the
        /// width-based height becomes positive infinity until then.
        /// </summary>
        private double _imageAspectRatio;
        private bool _hasImage;
		private ArticleFull _item;
        /// <summary>
        /// Stays null unless the article allows purchase or donations, which is why the size
        /// handler calls it with the null-conditional operator.
        /// </summary>
        private PaymentView _paymentView;

        public ArticleViewPage(ArticleFull article)
        {
            Title = article.ArticlePageTitle;
            _item = article;
            
            #region Initialize Controls

            Icon = Device.OnPlatform("ic_description.png", "", "");
            BindingContext = _item;

            InitializeComponent();

            _isFavoriteArticleImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
                Command = new Command(IsFavoriteImageTapped)
            });

            // Makes row 4 a star row so it takes all the height left over by the other rows.
            _grid.RowDefinitions.ElementAt(4).Height = new GridLength(1, GridUnitType.Star);

            webView.VerticalOptions = LayoutOptions.FillAndExpand;

            // If neither author are published at is set to be displayed
            // Set the height of the author grid to 0
            if (!article.DisplayAuthor && !article.DisplayPublishedAt)
            {
                _grid.RowDefinitions.ElementAt(2).Height = 0;
            }

            _hasImage = !string.IsNullOrWhiteSpace(article.ImageUrl);

            if (!article.DisplayRating)
			{
                // The ValueChanged handler is attached only in the other branch, so a hidden
                // rating never sends a request.
                _grid.RowDefinitions.ElementAt(3).Height = 0;
                rating.IsVisible = false;
            }
            else
            {
                rating.ValueChanged += _rating_ValueChanged;
            }

            webView.Source = new HtmlWebViewSource { Html = article.Body };
            
            if (_hasImage)
            {
                // With no image URL, the success handler is never attached and the ratio keeps its
                // value of 0.
                _articleImage.Success += _articleImage_Success;
            }
            else
            {
                _grid.RowDefinitions.ElementAt(1).Height = 0;
            }
            
            // Purchase takes precedence: when both flags are set, only the cart view is added to
            // column 0, row 1 of the outer grid.
            if (_item.AllowPurchase)
            {
                _paymentView = new AddToCartAndCheckoutView(_item);
                _outterGrid.Children.Add(_paymentView, 0, 1);
            }
            else if(_item.AllowDonations)
            {
                _paymentView = new AddDonationAndCheckoutView(_item);

                _outterGrid.Children.Add(_paymentView, 0, 1);
            }
            #endregion
        }

        private async void IsFavoriteImageTapped(object obj)
        {
            try
            {
                if (!App.DataService.SignedInAsRegisteredUser)
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.YouNeedToBeLoggedInToFavorAnArticleMessage, null, AppResources.OkMessage);
                }
                else
                {
                    UserDialogs.Instance.ShowLoading(AppResources.SendingMessage, MaskType.Black);

                    // Asks for the opposite of the current state, so each tap toggles it; the
                    // local flag flips only when the service reports success.
                    var doFavor = await App.DataService.FavorArticle(_item.Id, !_item.IsFavorite);

                    UserDialogs.Instance.HideLoading();

                    if (doFavor)
                    {
                        _item.IsFavorite = !_item.IsFavorite;

                        // The partial copy is changed only when it exists and its flag already
                        // holds a value.
                        if (_item.ArticlePartial != null && _item.ArticlePartial.IsFavorite != null)
                        {
                            _item.ArticlePartial.IsFavorite = _item.IsFavorite;
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ErrorSendingMessage, 2000);
                    }
                }
            }
            catch (Exception ex)
            {
                // Hides the mask in case the exception was thrown after ShowLoading ran.
                UserDialogs.Instance.HideLoading();

                var properties = new Dictionary<string, string>
                {
                    { "Class", "ArticleViewPage" },
                    { "Method", "IsFavoriteImageTapped" }
                };
                Insights.Report(ex, properties);
            }

        }

        private async void _rating_ValueChanged(object sender, Syncfusion.SfRating.XForms.ValueEventArgs e)
        {
            // Returns when the new value already equals the stored rating, so the resets below,
            // which put the stored rating back, do not send another request if they raise this
            // event again.
            if (e.Value.Equals(_item.Rating))
                return;
         
            if (!App.DataService.SignedInAsRegisteredUser)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.YouNeedToBeLoggedInToRateAnArticleMessage, null, AppResources.OkMessage);
                // Guests get the alert and the control snaps back to the last stored rating.
                rating.Value = _item.Rating;
            }
            else
            {
                UserDialogs.Instance.ShowLoading(AppResources.SendingMessage, MaskType.Black);

                var didRate = await App.DataService.RateArticle(_item.Id, e.Value);

                UserDialogs.Instance.HideLoading();

                if (didRate)
                {
                    _item.Rating = e.Value;
                }
                else
                {
                    rating.Value = _item.Rating;
                    UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ErrorSendingMessage, 2000);
                }
            }
        }

        private void _articleImage_Success(object sender, CachedImageEvents.SuccessEventArgs e)
        {
            // Width over height, so an 800x400 image gives 2.0. OnSizeAllocated divides the page
            // width by this value to get the image height; the image usually loads after the page
            // has been laid out, so a layout pass is asked for.
            _imageAspectRatio = (double)e.ImageInformation.OriginalWidth / (double)e.ImageInformation.OriginalHeight;
            Device.BeginInvokeOnMainThread(ForceLayout);
        }
        
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (_hasImage)
            {
                // Treats the page as landscape only when its width is strictly greater than its
                // height; a square page takes the portrait branch.
                if (width > height)
                {
                    _articleImage.Aspect = Aspect.AspectFit;

                    _paymentView?.ReorderViewForLandscape();
                }
                else
                {
                    // Images whose width is at most half their height are fitted,
                    // all others fill the available space
                    _articleImage.Aspect = _imageAspectRatio <= 0.5
    					? Aspect.AspectFit
    					: Aspect.AspectFill;

                    _paymentView?.ReorderViewForPortrait();
                }

                // Available height is the scroll view height minus the title label's height, its
                // top and bottom margins, and one grid row spacing.
                double yHeight = (_scrollView.Height - _titleLabel.Height - _titleLabel.Margin.Top -
                      _titleLabel.Margin.Bottom - _grid.RowSpacing);

                // For example, a 400 wide page and a ratio of 2.0 give 200; the smaller of this
                // and the available height is requested, so a tall image never exceeds the visible
                // area.
                double xHeight = width / _imageAspectRatio;
                _articleImage.HeightRequest = Math.Min(yHeight, xHeight);
            }
        }
    }
}
