/*
 * Sets only its title from the target and gives the page no content.
 */
using CyvaLix.DataObjects;
using Xamarin.Forms;

namespace CyvaLix.Pages
{
    public class VideoPage : ContentPage
    {
        public VideoPage(Target targetItem)
        {
            Title = targetItem.Title;
        }
    }
}
