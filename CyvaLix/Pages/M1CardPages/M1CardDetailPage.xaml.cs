/*
 * Shows one M1Card through a view model and stretches its card image to the page width while
 * keeping the loaded image's proportions. The image's Success event records the ratio and requests
 * a layout pass, and OnSizeAllocated then applies it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using CyvaLix.Resources;

namespace CyvaLix.Pages.M1CardPages
{
	public partial class M1CardDetailPage : ContentPage
	{
        /// <summary>
        /// Stays zero until the image loads, so layout leaves the image's size alone until then.
        /// </summary>
        double _imageAspectRatio;

        public M1CardDetailPage(DataObjects.M1Card m1Card)
		{
            try
            {
                Title = AppResources.M1CardDetailPageTitle;
                BindingContext = new M1CardViewModel(m1Card);

                Icon = Device.OnPlatform("ic_people.png", "", "");

                InitializeComponent();

                // Must follow InitializeComponent, because M1CardImage is only assigned once the
                // XAML is loaded.
                M1CardImage.Success += M1CardImage_Success;
            }
            catch (Exception ex)
            {
                // Setup errors are reported as warnings rather than thrown, so the page can still
                // open partly built.
                var data = new Dictionary<string, string>
                {
                    {"Class", "M1CardDetailPage"},
                    {"Method", "M1CardDetailPage"}
                };
                Xamarin.Insights.Report(ex, data, Xamarin.Insights.Severity.Warning);
            }
		}

        private void M1CardImage_Success(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            // An image 800 wide and 500 high gives 1.6.
            _imageAspectRatio = (double)e.ImageInformation.OriginalWidth / e.ImageInformation.OriginalHeight;
            // The image usually loads after the page has been laid out, so a layout pass is
            // asked for to size it now.
            Device.BeginInvokeOnMainThread(ForceLayout);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (_imageAspectRatio > 0)
            {
                M1CardImage.WidthRequest = width;
                // A page 360 wide with a ratio of 1.6 gives a height of 225.
                M1CardImage.HeightRequest = width / _imageAspectRatio;
            }
		}
	}
}
