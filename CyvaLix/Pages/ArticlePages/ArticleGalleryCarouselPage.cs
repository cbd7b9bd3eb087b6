/*
 * Shows a list of gallery items full-screen on black as a horizontally swiped carousel. Each item
 * is drawn with ImageWithDescriptionView, and the carousel opens at a given index.
 */
using System.Collections.Generic;
using CarouselView.FormsPlugin.Abstractions;
using FFImageLoading.Work;
using CyvaLix.DataObjects;
using CyvaLix.Views;
using Xamarin.Forms;

namespace CyvaLix.Pages.ArticlePages
{
    public class ArticleGalleryCarouselPage : ContentPage
    {
        public ArticleGalleryCarouselPage(List<Item> items, int position)
        {
            BackgroundColor = Color.Black;

            var carouselView = new CarouselViewControl
            {
                ItemsSource = items,
                Position = position,
                InterPageSpacing = 10,
                Orientation = CarouselViewOrientation.Horizontal,
                ShowIndicators = true,
                ItemTemplate = new DataTemplate(typeof(ImageWithDescriptionView)),
                BackgroundColor = Color.Black
            };

            Content = carouselView;
        }
    }
}
