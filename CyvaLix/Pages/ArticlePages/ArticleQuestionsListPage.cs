/*
 * A tab listing an article's question items in an ItemsListView, titled from the article, with an
 * icon only on iOS.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using CyvaLix.DataObjects;

namespace CyvaLix.Pages.ArticlePages
{
    public class ArticleQuestionsListPage : ContentPage
    {
        public ArticleQuestionsListPage(ArticleFull article, List<Item> items)
        {
            Title = article.QuestionsPageTitle;
            Icon = Device.OnPlatform("ic_quiz_24.png", "", "");

            Content = new ItemsListView(article, items);
        }
    }
}
