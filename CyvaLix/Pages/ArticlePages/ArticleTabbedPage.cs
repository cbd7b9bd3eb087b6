/*
 * Shows one full article as tabs, adding each tab only when the article has content for it: the
 * article view, a gallery, a map, a calendar, related items and questions. Each tab is built in
 * its own try block, so a failure is reported to Insights as a warning and drops only that tab.
 * The "ArticleSaved" message sets a flag, and the next OnAppearing rebuilds the tabs from the same
 * article object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using CyvaLix.DataObjects;
using CyvaLix.Pages.ArticleEditPages;
using CyvaLix.Pages.ItemsPages;
using CyvaLix.Resources;
using Xamarin;

namespace CyvaLix.Pages.ArticlePages
{
    public class ArticleTabbedPage : TabbedPage
    {
        private ArticleFull _article;
        /// <summary>
        /// Set by the "ArticleSaved" message and cleared once RefreshData has rebuilt the tabs.
        /// </summary>
        private bool _refreshData = false;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_refreshData)
            {
                RefreshData();
            }

        }

        public ArticleTabbedPage(ArticleFull article)
        {
            _article = article;

            MessagingCenter.Subscribe<ArticleEditTabbedPage>(this, "ArticleSaved", ArticleSaved);

            AddChildren(_article);

            
            ToolbarItems.Add(new ToolbarItem("", "ic_homeapp_white_28.png", OpenParentAppToolbarItemTapped) { Order = ToolbarItemOrder.Primary, Priority = 1 });
            if (_article.DisplayConversationToolbarItem)
            {
                ToolbarItems.Add(new ToolbarItem("", "ic_chat_white_28.png", OpenConversation) { Order = ToolbarItemOrder.Primary });
            }
            if (_article.CanEdit)
            {
                ToolbarItems.Add(new ToolbarItem(AppResources.ArticleTabbedPageEditArticleToolbarItemName, "ic_edit_white_28.png", EditArticle) { Order = ToolbarItemOrder.Primary, Priority = 1 });
            }
        }

        private void OpenConversation()
        {
            // The conversation is requested by article id through the "ItemSelected" message
            // instead of by navigating from this page.
            var item = new Item
            {
                ItemType = ItemType.ConversationDetailsByArticleId,
                Id = _article.Id,
                Title = _article.Title
            };
            MessagingCenter.Send(item, "ItemSelected");
        }

        async private System.Threading.Tasks.Task RefreshData()
        {
            // Clearing first avoids duplicate tabs, because AddChildren only appends.
            Children.Clear();
            AddChildren(_article);
            _refreshData = false;
        }

        private void AddChildren(ArticleFull article)
        {                   
            // The title comes from the article parameter, while the gallery tab below is given the
            // _article field. Both are the same object in each shown call.
            Title = article.Title;

            try
            {
                Children.Add(new ArticleViewPage(article));
            }
            catch (Exception e)
            {
                Insights.Report(e, new Dictionary<string, string> { { "Class", "ArticleTabbedPage" }, { "Method", "AddChildren" } }, Insights.Severity.Warning);
            }

            try
            {
                // Image and video children go to the gallery. They are also left out of the
                // related items list.
                var articleAttachmentsItems = article.Children.Where(x => x.ItemType.Equals(ItemType.Image) || x.ItemType.Equals(ItemType.Video)).ToList();
                if (articleAttachmentsItems.Any())
                {
                    Children.Add(new ArticleGalleryPage(_article, articleAttachmentsItems));
                }
            }
            catch (Exception e)
            {
                Insights.Report(e, new Dictionary<string, string> { { "Class", "ArticleTabbedPage" }, { "Method", "AddChildren" } }, Insights.Severity.Warning);
            }

            try
            {   
                // Map points are partial-article children that have a location, plus the article
                // itself when it has one. The tab also appears when there are only map elements.
                var mapItems = article.Children.Where(x => x.ItemType.Equals(ItemType.ArticlePartial) && x.HasLocation).ToList();
                if (article.HasLocation)
                {
                    mapItems.Add(article);
                }
                if (mapItems.Any() || (article.MapElements != null && article.MapElements.Any()))
                {
                    Children.Add(new ArticleMapPage(article, mapItems));
                }
            }
            catch (Exception e)
            {
                Insights.Report(e, new Dictionary<string, string> { { "Class", "ArticleTabbedPage" }, { "Method", "AddChildren" } }, Insights.Severity.Warning);
            }


            try
            {
                // The cast inside the filter runs only after the ArticlePartial type check passes,
                // because && short-circuits.
                var calendarItems = article.Children.Where(x => x.ItemType.Equals(ItemType.ArticlePartial) && ((ArticlePartial)x).HasCalendar).Cast<ArticlePartial>().ToList();
                if (article.HasCalendar)
                {
                    calendarItems.Add(article);
                }
                if (calendarItems.Any())
                {
                    Children.Add(new ItemsCalendarPage(article, calendarItems));
                }
            }
            catch (Exception e)
            {
                Insights.Report(e, new Dictionary<string, string> { { "Class", "ArticleTabbedPage" }, { "Method", "AddChildren" } }, Insights.Severity.Warning);
            }

            try
            {
                // Related items are all children except images, videos and questions. Partial
                // articles can therefore appear here as well as on the map and calendar tabs.
                var relatedItems = article.Children.Where(x => x.ItemType != ItemType.Image && x.ItemType != ItemType.Video && x.ItemType != ItemType.Question).ToList();
                if (relatedItems.Any())
                {
                    Children.Add(new RelatedItemsListPage(article, relatedItems));
                }
            }
            catch (Exception e)
            {
                Insights.Report(e, new Dictionary<string, string> { { "Class", "ArticleTabbedPage" }, { "Method", "AddChildren" } }, Insights.Severity.Warning);
            }

            try
            {
                var questionItems = article.Children.Where(x => x.ItemType.Equals(ItemType.Question)).ToList();
                if (questionItems.Any())
                {
                    Children.Add(new ArticleQuestionsListPage(article, questionItems));
                }
            }
            catch (Exception e)
            {
                Insights.Report(e, new Dictionary<string, string> { { "Class", "ArticleTabbedPage" }, { "Method", "AddChildren" } }, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// This only marks the page. The rebuild waits for OnAppearing, when this page is shown
        /// again.
        /// </summary>
        void ArticleSaved(ArticleEditTabbedPage articleEditTabbedPage)
        {
            _refreshData = true;
        }
        
        private async void OpenParentAppToolbarItemTapped()
        {
            // The parent app is identified by the article's AppId, and the item is handled by the
            // "ItemSelected" subscriber.
            var item = new Item
            {
                ItemType = ItemType.AppLink,
                Id = _article.AppId,
            };
            MessagingCenter.Send(item, "ItemSelected");
        }

        private async void EditArticle()
        {
            await Navigation.PushAsync(new ArticleEditTabbedPage(_article));
        }
    }
}
