using System;
using CyvaLix.Cells;
using CyvaLix.DataObjects;
using Xamarin.Forms;

namespace CyvaLix.Helpers
{
	/// <summary>
	/// Picks the cell of an item row: a promoted full article gets ArticlePromoCell, any other
	/// article ArticleOrdinaryCell, a row with a banner image BannerCell, and every other row
	/// ItemCell.
	/// </summary>
	public class ItemTemplateSelector : DataTemplateSelector
	{
		readonly DataTemplate _articlePromoTemplate = new DataTemplate(typeof(ArticlePromoCell));
		readonly DataTemplate _articleOrdinaryTemplate = new DataTemplate(typeof(ArticleOrdinaryCell));
		readonly DataTemplate _bannerTemplate = new DataTemplate(typeof(BannerCell));
		readonly DataTemplate _itemTemplate = new DataTemplate(typeof(ItemCell));

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			var fullArticle = item as ArticleFull;
			if (fullArticle != null && fullArticle.IsPromoted)
				return _articlePromoTemplate;

			if (item is ArticlePartial)
				return _articleOrdinaryTemplate;

			var row = item as Item;
			if (row != null && !String.IsNullOrWhiteSpace(row.BannerUrl))
				return _bannerTemplate;

			return _itemTemplate;
		}
	}
}
