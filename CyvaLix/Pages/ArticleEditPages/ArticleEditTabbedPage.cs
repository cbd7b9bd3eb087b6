/*
 * Edits one article across three tabs (main properties, body text and gallery), all of which share
 * the same ArticleFull instance. The toolbar Save rebuilds the article's image children from the
 * gallery tab, then adds or updates the article through App.DataService. On success it publishes
 * "ArticleSaved" and pops the page.
 */
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using Xamarin.Forms;

namespace CyvaLix.Pages.ArticleEditPages
{
    public class ArticleEditTabbedPage : TabbedPage
    {
        ArticleFull _article;
        readonly ArticleEditGalleryPage _galleryPage;

        public ArticleEditTabbedPage(ArticleFull article)
        {
            _article = article;

            // Must run before the tabs are built, because the gallery constructor enumerates
            // Children and SaveArticle calls RemoveAll and AddRange on it.
            if (_article.Children == null)
            {
                _article.Children = new List<Item>();
            }

            //MAIN
            var mainPropertiesPage = new ArticleEditMainPropertiesPage(_article);
            Children.Add(mainPropertiesPage);

            //TEXT
            var textPage = new ArticleEditTextPage(_article);
            Children.Add(textPage);

            //GALLERY
            _galleryPage = new ArticleEditGalleryPage(_article);
            Children.Add(_galleryPage);

            ToolbarItems.Add(new ToolbarItem(AppResources.SaveButtonText, "", SaveArticle, ToolbarItemOrder.Primary));
        }


        async void SaveArticle()
        {
            UserDialogs.Instance.ShowLoading(AppResources.SavingMessage, MaskType.Black);

            // Image children are removed and re-added from the gallery list, so the gallery tab
            // decides the final set; non-Image children are kept.
            _article.Children.RemoveAll(x => x.ItemType.Equals(ItemType.Image));

            // Only gallery entries whose ItemType is Image are added back; any other entries in
            // MediaItems are left out.
            _article.Children.AddRange(_galleryPage.MediaItems.Where(x => x.ItemType.Equals(ItemType.Image)));

            bool updateResult = false;
            
            // An Id of 0 marks an article that has not been stored yet, so it is added rather than
            // updated.
            if (_article.Id == 0)
            {
                updateResult = await App.DataService.AddArticle(_article);
            }
            else
            {
                updateResult = await App.DataService.UpdateArticle(_article);
            }

            if (updateResult)
            {
                UserDialogs.Instance.ShowImage(App.SuccessImage, AppResources.SavedMessage, 2000);
                // The short delay lets the success image appear before the page is popped.
                // Listeners get "ArticleSaved" before navigation returns.
                await System.Threading.Tasks.Task.Delay(500);

                MessagingCenter.Send(this, "ArticleSaved");
                await Navigation.PopAsync();
            }
            else
            {
                // On failure the page stays open with the edits kept, but Children has already
                // been rebuilt from the gallery.
                UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);

            }
        }
    }
}
