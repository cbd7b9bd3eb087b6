/*
 * A tab that shows a full-page editor two-way bound to the article's Body and focuses it each time
 * the tab appears.
 */
using CyvaLix.DataObjects;
using CyvaLix.Resources;
using Xamarin.Forms;

namespace CyvaLix.Pages.ArticleEditPages
{
	public class ArticleEditTextPage : ContentPage
	{
	    Editor _editor;

	    protected override void OnAppearing()
	    {
	        base.OnAppearing();
            // _editor is created in the constructor, so it is already set when the page appears.
            _editor.Focus();
	    }

	    public ArticleEditTextPage (ArticleFull article)
		{
            Title = AppResources.ArticleEditTextPageTitle;
            Icon = "ic_add_text.png";

            BindingContext = article;

		    _editor = new Editor()
		    {
		        VerticalOptions = LayoutOptions.FillAndExpand,
		        HorizontalOptions = LayoutOptions.FillAndExpand
		    };

		    // TwoWay writes the typed text back to the shared article, which is what SaveArticle
		    // sends.
		    _editor.SetBinding(Editor.TextProperty, "Body", BindingMode.TwoWay);


            Content = _editor;

        }
	}
}
