/*
 * Shows a single media item's image by loading its MediaUrl into the _image element from the XAML
 * layout.
 */
using CyvaLix.DataObjects;
using Xamarin.Forms;

namespace CyvaLix.Pages.ArticlePages
{
    public partial class ImagePreviewPage : ContentPage
    {
        public ImagePreviewPage(MediaItem mediaItem)
        {
            InitializeComponent();

            _image.Source = mediaItem.MediaUrl;
        }
    }
}
