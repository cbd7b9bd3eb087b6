/*
 * Shows one article in a list. One grid column is sized by whether the bound article accepts
 * donations, and a signed-in registered user can tap the favorite image to toggle the article's
 * favorite flag. The constructor wires the tap handler once. Each change of binding context
 * re-applies the column width. The handler sends the requested state to the data service and flips
 * the local flag only when the service reports success. Exceptions in any of these three paths are
 * reported to Insights as warnings instead of propagating.
 */
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using System;
using System.Linq;
using Xamarin;
using Xamarin.Forms;
using Acr.UserDialogs;
using System.Threading.Tasks;

namespace CyvaLix.Cells
{
    public partial class ArticlePromoCell : ViewCell
    {
        public ArticlePromoCell()
        {
            try
            {
                InitializeComponent();

                // The recognizer is attached only to the favorite image, so the handler's sender
                // is that image and its BindingContext is the cell's article.
                TapGestureRecognizer isFavoriteGestureRecognizer = new TapGestureRecognizer();
                isFavoriteGestureRecognizer.Tapped +=
                      IsFavoriteTapGestureRecognizer_Tapped;
                _isFavoriteArticleImage.GestureRecognizers.Add(isFavoriteGestureRecognizer);
            }
            catch (Exception ex)
            {
                var data = new System.Collections.Generic.Dictionary<string, string>() {
                    { "Class", "ArticlePromoCell" },
                    { "Method", "ArticlePromoCell" }
                };
                Insights.Report(ex, data, Insights.Severity.Warning);
            }
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
                // Any other binding context leaves the column width as it already was.
                if (BindingContext is ArticlePartial)
                {
                    var article = BindingContext as ArticlePartial;
                    if (article.AllowDonations)
                    {
                        // The second column gets a fixed 40 units when donations are allowed.
                        // Otherwise it gets a proportional star share. ElementAt throws if the
                        // grid has fewer than two columns, and that exception is caught and
                        // reported below.
                        ColumnDefinition column = _upperInfoGrid.ColumnDefinitions.ElementAt(1);
                        if (column != null)
                        {
                            column.Width = new GridLength(40, GridUnitType.Absolute);
                        }
                    }
                    else
                    {
                        ColumnDefinition column = _upperInfoGrid.ColumnDefinitions.ElementAt(1);
                        if (column != null)
                        {
                            column.Width = new GridLength(1, GridUnitType.Star);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                var data = new System.Collections.Generic.Dictionary<string, string>() {
                    { "Class", "ArticlePromoCell" },
                    { "Method", "OnBindingContextChanged" }
                };
                Insights.Report(ex, data, Insights.Severity.Warning);
            }
        }

        private async void IsFavoriteTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Guests get an alert and no request is sent.
                if (!App.DataService.SignedInAsRegisteredUser)
                {
                    await UserDialogs.Instance.AlertAsync(
                        AppResources.YouNeedToBeLoggedInToRateAnArticleMessage,
                        null,
                        AppResources.OkMessage);
                    return;
                }
                var article = (sender as VisualElement).BindingContext as ArticlePartial;

                if (article != null)
                {
                    if (!App.DataService.SignedInAsRegisteredUser)
                    {
                        await UserDialogs.Instance.AlertAsync(
                            AppResources.ChangeFavoriteAppStatusGuestUserErrorMessage,
                            null,
                            AppResources.OkMessage);
                        return;
                    }
                    UserDialogs.Instance.ShowLoading(AppResources.SendingMessage, MaskType.Black);
                    // This sends the desired new state, not the current one: an article with
                    // IsFavorite false requests true.
                    var result = await App.DataService.FavorArticle(article.Id, !article.IsFavorite);
                    UserDialogs.Instance.HideLoading();

                    if (result)
                    {
                        // The local flag flips only after the service returns true, so a failed
                        // call leaves IsFavorite unchanged.
                        article.IsFavorite = !article.IsFavorite;
                    }
                    else
                    {
                        // After the loading dialog hides, this waits 200 ms before showing the
                        // error image for 2000 ms.
                        await Task.Delay(200);
                        UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                    }
                }
            }
            catch (Exception ex)
            {
                // The loading mask is hidden here too, because an exception thrown by FavorArticle
                // skips the HideLoading call above.
                UserDialogs.Instance.HideLoading();
                var data = new System.Collections.Generic.Dictionary<string, string>() {
                    { "Class", "ArticlePromoCell" },
                    { "Method", "IsFavoriteTapGestureRecognizer_Tapped" }
                };
                Insights.Report(ex, data, Insights.Severity.Warning);
            }
        }
    }
}
