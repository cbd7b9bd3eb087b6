/*
 * Shows a cell whose image height follows the proportions of the picture that was loaded. The
 * constructor loads the XAML layout and then listens for the image's Success event. When loading
 * succeeds, the handler turns the source's original size into a width-to-height ratio. It sets the
 * image's height request from the image's current width and gives the cell the same height. Each
 * step reports exceptions to Insights instead of letting them escape.
 */
using FFImageLoading.Forms;
using CyvaLix.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CyvaLix.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BannerCell : ViewCell
    {
        double _imageAspectRatio;

		public BannerCell()
		{
            try
            {
                InitializeComponent();
                // Subscribing comes after InitializeComponent, because _image is assigned by the
                // XAML load.
                _image.Success += _image_Success;
            }
            catch (Exception ex)
            {
                Xamarin.Insights.Report(ex, new Dictionary<string, string>
                {
                    {"Class", "BannerCell"},
                    {"Method","BannerCell"}
                });
            }
		}

        void _image_Success(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            try
            {
                // For a 1200x400 source the ratio is 3, so a 360-wide image gets a height request
                // of 120.
                _imageAspectRatio = (double)e.ImageInformation.OriginalWidth / (double)e.ImageInformation.OriginalHeight;
                _image.HeightRequest = _image.Width / _imageAspectRatio;
                Height = _image.HeightRequest;
            }
            catch (Exception ex)
            {
                Xamarin.Insights.Report(ex, new Dictionary<string, string>
                {
                    {"Class", "BannerCell"},
                    {"Method", "_image_Success"}
                });
            }
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
            }
            catch (Exception ex)
            {
                Xamarin.Insights.Report(ex, new Dictionary<string, string>
                {
                    {"Class", "BannerCell"},
                    {"Method","OnBindingContextChanged"}
                });
            }
        }
    }
}
