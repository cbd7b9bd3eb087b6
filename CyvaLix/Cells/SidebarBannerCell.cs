/*
 * Shows an Item's banner as a list cell 60 units tall that holds a single CachedImage. The
 * constructor builds the image once. OnBindingContextChanged then copies the item's banner URL
 * into the image source and its row color into the image background. Blank values are skipped, so
 * the image keeps whatever source or color it already had.
 */
using System;
using Xamarin.Forms;
using FFImageLoading.Forms;
using CyvaLix.DataObjects;
using System.Collections.Generic;
using Xamarin;
using Plugin.Geolocator;

namespace CyvaLix.Cells
{
	public class SidebarBannerCell : ViewCell
	{
		CachedImage _image;
		public SidebarBannerCell ()
		{
            try
            {
                // The cell height matches the image's HeightRequest, so the aspect-filled banner
                // fills the whole row.
                Height = 60;

                _image = new CachedImage
                {
                    HeightRequest = 60,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Aspect = Aspect.AspectFill
                };

                this.View = _image;
            }
            catch (Exception ex)
            {
                Dictionary<string, string> excInfo = new Dictionary<string, string>
                {
                    { "Class", "SidebarBannerCell" },
                    { "Method", "SidebarBannerCell" },
                };
                Insights.Report(ex, excInfo, Xamarin.Insights.Severity.Warning);
            }
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();

                Item item = BindingContext as Item;

                if (item != null)
                {
                    if (!String.IsNullOrWhiteSpace(item.BannerUrl))
                    {
                        // The string goes through the implicit string-to-ImageSource conversion in
                        // Xamarin.Forms, and CachedImage loads that source.
                        _image.Source = item.BannerUrl;
                    }

                    if (!String.IsNullOrWhiteSpace(item.RowBackgroundColor))
                    {
                        // Color.FromHex parses the row color string, for example "#FF0000" for
                        // red. This color is visible wherever the banner is transparent or not yet
                        // loaded.
                        _image.BackgroundColor = Color.FromHex(item.RowBackgroundColor);
                    }
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> excInfo = new Dictionary<string, string>
                {
                    { "Class", "SidebarBannerCell" },
                    { "Method", "OnBindingContextChanged" },
                };
                Insights.Report(ex, excInfo, Xamarin.Insights.Severity.Warning);
            }
        }
	}
}
