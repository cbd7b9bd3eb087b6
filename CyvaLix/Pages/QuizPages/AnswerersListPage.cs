/*
 * Shows a question with its optional image above a list of the users who picked one answer. Each
 * row repeats that answer's text next to the user's name and icon. The image row collapses when
 * the question has no image URL. When the image loads, its ratio is stored and a layout pass
 * resizes it in OnSizeAllocated. Its height there is capped by what the grid leaves under the
 * question.
 */
using System.Collections.Generic;
using System.Linq;
using FFImageLoading.Forms;
using CyvaLix.Cells;
using CyvaLix.DataObjects;
using CyvaLix.ViewModels;
using Xamarin.Forms;
using Xamarin;

namespace CyvaLix.Pages.QuizPages
{
	public class AnswerersListPage : ContentPage
	{
		private double _imageAspectRatio;
		private bool _hasImage;
		private CachedImage _questionImage;
		private readonly Label _questionLabel;
		private readonly Grid _grid;

		public AnswerersListPage (Item item, List<Item> items, Answer answer)
		{
			BackgroundColor = Color.White;

			try {

				_grid = new Grid {
					RowDefinitions = 
					{
						new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) }, //Question
						new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) }, //Image
						new RowDefinition { Height = new GridLength (1, GridUnitType.Star) }  //Users
					}
				};

				_questionLabel = new Label { 
					Margin = new Thickness (10), 
					Text = item.Title, 
					FontSize = 20
				};
				_grid.Children.Add (_questionLabel, 0, 0);

				// A blank or whitespace URL counts as no image. The flag also keeps
				// OnSizeAllocated from touching _questionImage, which is only created in this
				// branch.
				_hasImage = !string.IsNullOrWhiteSpace (item.ImageUrl);
				if (_hasImage)
				{
					_questionImage = new CachedImage {
						RetryCount = 10,
						RetryDelay = 250,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
						Source = item.ImageUrl
					};
					_questionImage.Success += _questionImage_Success;
					_grid.Children.Add (_questionImage, 0, 1);
				}
				else
				{
					// Row 1 is the image row, so a height of 0 puts the list directly under the
					// question.
					_grid.RowDefinitions.ElementAt (1).Height = 0;
				}

				var itemlist = new List<AnswererViewModel> ();
				foreach (var x in items)
				{
					// Each user Item becomes one row. A blank icon URL falls back to the bundled
					// IconUser.gif.
					itemlist.Add (new AnswererViewModel { 
						Answer = answer.Text, 
						AnswererName = x.Title, 
						IconUrl = string.IsNullOrWhiteSpace (x.IconUrl) ? "IconUser.gif" : x.IconUrl
					});
				}

				var listView = new ListView {
					ItemTemplate = new DataTemplate (typeof(AnswererCell)),
					ItemsSource = itemlist,
					BindingContext = this,
					HasUnevenRows = true
				};
				_grid.Children.Add (listView, 0, 2);

				Content = _grid;
			}
			catch (System.Exception ex)
			{
				// Any failure while building the page is reported to Insights as a warning tagged
				// with class and method, rather than being thrown to the caller.
				Insights.Report (ex, new Dictionary<string, string> {
					{ "Class"							, "AnswerersListPage"},
					{ "Method"							, "AnswerersListPage"}
				}, Insights.Severity.Warning);
			}

		}

		void _questionImage_Success (object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
		{
			// Width over height, so 1.5 for a 300 by 200 image. Until this fires the ratio stays
			// 0; once known, the layout is redone so the height and aspect follow it.
			_imageAspectRatio = (double)e.ImageInformation.OriginalWidth / (double)e.ImageInformation.OriginalHeight;
			Device.BeginInvokeOnMainThread (ForceLayout);
		}

		protected override void OnSizeAllocated (double width, double height)
		{
			base.OnSizeAllocated (width, height);

			if (_hasImage)
			{
				// In landscape the whole image is fitted. In portrait, images at most half as wide
				// as tall, such as 200 by 500 (0.4), are fitted, and wider ones fill and crop.
				if (width > height)
					_questionImage.Aspect = Aspect.AspectFit;
				else
					if (_imageAspectRatio <= 0.5)
						_questionImage.Aspect = Aspect.AspectFit;
					else
						_questionImage.Aspect = Aspect.AspectFill;

				var maxHeight = _grid.Height - _questionLabel.Height - _questionLabel.Margin.Top - _questionLabel.Margin.Bottom - _grid.RowSpacing;

				// With a ratio of 1.5 and a width of 360 this asks for 240. Before the image loads
				// the ratio is 0, so the division gives positive infinity and maxHeight wins.
				var heightFromAspect = width / _imageAspectRatio;

				_questionImage.HeightRequest = System.Math.Min (maxHeight, heightFromAspect);
			}
		}
	}
}
