/*
 * Shows a target's image full screen through FFImageLoading's CachedImage, titled with the
 * target's title and loaded straight from its TargetUrl.
 */
using FFImageLoading.Forms;
using CyvaLix.DataObjects;
using Xamarin.Forms;

namespace CyvaLix.Pages
{
    public class ImagePage : ContentPage
    {
        public ImagePage(Target targetItem)
        {
            Title = targetItem.Title;

            var cachedImage = new CachedImage()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = targetItem.TargetUrl
            };

            Content = cachedImage;
        }
    }
}
