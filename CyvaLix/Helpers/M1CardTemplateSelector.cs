using System;
using CyvaLix.Cells;
using CyvaLix.DataObjects;
using Xamarin.Forms;

namespace CyvaLix.Helpers
{
	/// <summary>
	/// Picks the cell of a row of the user's own cards: a card with neither a company nor a name
	/// shows only its picture (M1CardPromoCell); any other row gets M1CardOrdinaryCell.
	/// </summary>
	public class M1CardTemplateSelector : DataTemplateSelector
	{
		readonly DataTemplate _promoTemplate = new DataTemplate(typeof(M1CardPromoCell));
		readonly DataTemplate _ordinaryTemplate = new DataTemplate(typeof(M1CardOrdinaryCell));

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			var card = item as M1Card;
			if (card != null && String.IsNullOrWhiteSpace(card.CompanyName) && String.IsNullOrWhiteSpace(card.FullName))
				return _promoTemplate;

			return _ordinaryTemplate;
		}
	}
}
