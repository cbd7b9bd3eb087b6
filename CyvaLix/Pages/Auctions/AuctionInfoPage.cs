/*
 * Builds one scrolling, read-only text block from an auction's Description, AdditionalDetails,
 * Shipping and Legal fields. Each field that is not null, empty or whitespace adds a bold 20-point
 * heading, its text and a blank line, always in that fixed order. A blank field leaves no heading
 * behind.
 */
using System;
using Xamarin.Forms;
using CyvaLix.Resources;
using CyvaLix.DataObjects;
using CyvaLix.Models;

namespace CyvaLix.Pages.Auctions
{
	public class AuctionInfoPage : ContentPage
	{
		public AuctionInfoPage (AuctionDto auction)
		{
			Title = AppResources.AuctionInfoPageTitle;
			Icon = "ic_info_24";

			var formatString = new FormattedString();


			// Example: with only Description and Legal filled, the label shows two sections,
			// Description then Legal, and neither the AdditionalDetails nor the Shipping heading
			// appears.
			if (!string.IsNullOrWhiteSpace(auction.Description))
			{
				formatString.Spans.Add(new Span
					{ 
						Text = $"{AppResources.AuctionInfoPageDescriptionSectionTitle}\n", 
						FontSize = 20, 
						FontAttributes = FontAttributes.Bold
					});
				formatString.Spans.Add(new Span{ Text = auction.Description });
				// This trailing blank line separates the section from the next one; the last
				// section ends with it too.
				formatString.Spans.Add(new Span { Text = "\n\n" });
			}

			if (!string.IsNullOrWhiteSpace(auction.AdditionalDetails))
			{
				formatString.Spans.Add(new Span
					{ 
						Text = $"{AppResources.AuctionInfoPageAdditionalDetailsSectionTitle}\n", 
						FontSize = 20, 
						FontAttributes = FontAttributes.Bold
					});
				formatString.Spans.Add(new Span { Text = auction.AdditionalDetails });
				formatString.Spans.Add(new Span { Text = "\n\n" });
			}

			if (!string.IsNullOrWhiteSpace(auction.Shipping))
			{
				formatString.Spans.Add(new Span
					{ 
						Text = $"{AppResources.AuctionInfoPageShippingSectionTitle}\n", 
						FontSize = 20, 
						FontAttributes = FontAttributes.Bold
					});
				formatString.Spans.Add(new Span { Text = auction.Shipping });
				formatString.Spans.Add(new Span { Text = "\n\n" });
			}

			if (!string.IsNullOrWhiteSpace(auction.Legal))
			{
				formatString.Spans.Add(new Span
					{ 
						Text = $"{AppResources.AuctionInfoPageLegalSectionTitle}\n", 
						FontSize = 20, 
						FontAttributes = FontAttributes.Bold
					});
				formatString.Spans.Add(new Span { Text = auction.Legal });
				formatString.Spans.Add(new Span { Text = "\n\n" });
			}

			// If every field is blank, the label gets an empty FormattedString and the page shows
			// no text.
			var infosLabel = new Label
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FormattedText = formatString,
				Margin = new Thickness (10),
			};

			// Scroll view goes on ContentPage:
			Content = new ScrollView
				{
					Content = infosLabel
				};
		}
	}
}
