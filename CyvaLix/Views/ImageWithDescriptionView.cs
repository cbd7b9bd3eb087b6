/*
 * Shows one image on black inside a zoomable web view, with a white title label over its bottom 60
 * units. When the binding context becomes a Target, its URL is HTML-encoded into a fixed page
 * whose CSS centers and scales the image.
 */
using Xamarin.Forms;
using CyvaLix.DataObjects;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;


namespace CyvaLix.Views
{
	public class ImageWithDescriptionView : ContentView
	{
		WebView _webView;

		public ImageWithDescriptionView()
		{
			BackgroundColor = Color.Black;

			Grid grid = new Grid
			{
				RowDefinitions =
					{
						new RowDefinition { Height = new GridLength (1, GridUnitType.Star) },
						new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute)}
					}
			};
			_webView = new ZoomableWebView()
			{
				BackgroundColor = Color.Black,
			};
			// Spans both rows, so the title label in row 1 draws over the image area.
			grid.Children.Add(_webView, 0, 1, 0, 2);

			var label = new Label
			{
				TextColor = Color.White,
			};
			label.SetBinding(Label.TextProperty, "Title");
			grid.Children.Add(label, 0, 1);

			Content = grid;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			var target = BindingContext as Target;
			// Any other binding context leaves the previous page in place.
			if (target == null)
			{
				return;
			}
			// Doubled braces escape the CSS braces for string.Format, so only {0} is replaced.
			var html = string.Format(@"<!DOCTYPE html><html><head lang=""en""><meta charset=""UTF-8""></head><style> .container {{position: relative; width: 100%;}} .dummy {{padding-top: 98vh;}} .img-container {{position: absolute; top: 0; bottom: 0; left: 0; right: 0; text-align:center; font: 0/0 a;}} .img-container:before {{content: ' '; display: inline-block; vertical-align: middle; height: 98%;}} .img-container img {{ vertical-align: middle; display: inline-block;max-width:100%;max-height:100vh;height: auto;}}</style><body bgcolor=""#000000""><div style=""container""><div class=""dummy""></div><div class=""img-container""><img src=""{0}""  /></div></div></body></html>",
				EncodeAttribute(target.TargetUrl?.ToString()));
			_webView.Source = new HtmlWebViewSource()
				{
					Html = html,
					BaseUrl = App.BaseUrl,
				};
		}

		static string EncodeAttribute(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}
			// The ampersand is replaced first so that entities added by the later replacements are
			// not encoded again; for example a"b becomes a&quot;b.
			return value
				.Replace("&", "&amp;")
				.Replace("\"", "&quot;")
				.Replace("'", "&#39;")
				.Replace("<", "&lt;")
				.Replace(">", "&gt;");
		}
	}
}
