/*
 * Shows one article in a list. It sizes the grid's second column from the bound article's donation
 * and purchase flags, or hides the detail views when no article is bound. A registered user can
 * tap the favourite image to flip the article's favourite state. The constructor wires the tap
 * recognizer once, while OnBindingContextChanged runs again whenever the cell gets a new item.
 * Errors are reported to Insights as warnings instead of being thrown.
 */
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyvaLix.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ArticleOrdinaryCell : ViewCell
	{
		public ArticleOrdinaryCell()
		{
			try
			{
				InitializeComponent();

				var isFavoriteTapGestureRecognizer = new TapGestureRecognizer();

				isFavoriteTapGestureRecognizer.Tapped += IsFavoriteTapGestureRecognizer_Tapped;

				_isFavoriteArticleImage.GestureRecognizers.Add(isFavoriteTapGestureRecognizer);
			}
			catch (Exception ex)
			{
				Insights.Report(ex, new System.Collections.Generic.Dictionary<string, string> { { "Class", "ArticleOrdinaryCell" }, { "Method", "ArticleOrdinaryCell" } }, Insights.Severity.Warning);
			}
		}

		/// <summary>
		/// Reads the article again each time the cell is given a new binding context, so the column
		/// width follows the current item.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			try
			{
				base.OnBindingContextChanged();

				var article = this.BindingContext as ArticlePartial;

				if (article != null)
				{
					// Donations win over purchase, so an article that allows both gets the fixed
					// 40-unit column. ElementAt(1) needs at least two column definitions; with
					// fewer it throws, and the catch below reports it.
					if (article.AllowDonations)
					{
						ColumnDefinition iconColumnDefinition = _grid.ColumnDefinitions.ElementAt(1);

						if (iconColumnDefinition != null)
						{
							iconColumnDefinition.Width = new GridLength(40, GridUnitType.Absolute);
						}
					}
					else if (article.AllowPurchase)
					{
						ColumnDefinition iconColumnDefinition = _grid.ColumnDefinitions.ElementAt(1);

						if (iconColumnDefinition != null)
						{
							// A star width gives this column the grid's leftover space instead of
							// a fixed size.
							iconColumnDefinition.Width = new GridLength(1, GridUnitType.Star);
						}
					}
					else
					{
						ColumnDefinition iconColumnDefinition = _grid.ColumnDefinitions.ElementAt(1);

						if (iconColumnDefinition != null)
						{
							iconColumnDefinition.Width = new GridLength(17, GridUnitType.Absolute);
						}
					}
				}
				else
				{
					// With no article bound, every detail view is hidden; the article branch above
					// does not change visibility.
					_priceLabel.IsVisible = false;
					_donationsImage.IsVisible = false;
					_authorLabel.IsVisible = false;
					_authorImage.IsVisible = false;
					_publishedAtLabel.IsVisible = false;
					_isFavoriteArticleImage.IsVisible = false;
				}
			}
			catch (Exception ex)
			{
				Insights.Report(ex, new System.Collections.Generic.Dictionary<string, string> { { "Class", "ArticleOrdinaryCell" }, { "Method", "OnBindingContextChanged" } }, Insights.Severity.Warning);
			}
		}

		/// <summary>
		/// Async void event handler, so every failure must be caught here or it would escape the
		/// handler.
		/// </summary>
		private async void IsFavoriteTapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			try
			{
				if (!App.DataService.SignedInAsRegisteredUser)
				{
					await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.YouNeedToBeLoggedInToRateAnArticleMessage, null, AppResources.OkMessage);

					return;
				}

				// Reads the article from the tapped image's own binding context, not from the
				// cell.
				var article = ((VisualElement)sender).BindingContext as ArticlePartial;

				if (article != null)
				{
					if (!App.DataService.SignedInAsRegisteredUser)
					{
						await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.ChangeFavoriteAppStatusGuestUserErrorMessage, null, AppResources.OkMessage);

						return;
					}
					else
					{
						Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.SendingMessage, Acr.UserDialogs.MaskType.Black);

						// Sends the target state, the opposite of the current flag. The local flag
						// flips only when the call succeeds, so a failed request leaves it as it
						// was.
						var saveArticleResult = await App.DataService.FavorArticle(article.Id, !article.IsFavorite);

						Acr.UserDialogs.UserDialogs.Instance.HideLoading();

						if (saveArticleResult)
						{
							article.IsFavorite = !article.IsFavorite;
						}
						else
						{
							await Task.Delay(200);

							Acr.UserDialogs.UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Dismisses the loading mask in case FavorArticle threw while it was showing.
				Acr.UserDialogs.UserDialogs.Instance.HideLoading();
				Insights.Report(ex, new System.Collections.Generic.Dictionary<string, string> { { "Class", "ArticleOrdinaryCell" }, { "Method", "IsFavoriteTapGestureRecognizer_Tapped" } }, Insights.Severity.Warning);
			}
		}
	}
}
