/*
 * Builds the Xamarin.Forms page shown when there is no internet connection: a centered image, a
 * two-line message and a "try again" button. Tapping the button replaces the application's root
 * page with a new SplashPage. Exceptions in the constructor or the button handler are caught and
 * sent to Insights as warnings, tagged with class and method names.
 */
using System;

using Xamarin.Forms;
using FFImageLoading.Forms;
using CyvaLix.Resources;
using System.Collections.Generic;
using Acr.UserDialogs;
using Xamarin;
namespace CyvaLix.Pages
{
	public class NoInternetConnectionPage : ContentPage
	{
		 protected override void OnAppearing(){
            base.OnAppearing();
            // Clears any loading overlay still showing from the page that navigated here.
            UserDialogs.Instance.HideLoading();
}
		public NoInternetConnectionPage(){
            try{
               
			Title = AppResources.NoInternetConnectionPageTitle;
			BackgroundColor = Color.FromHex("#f8f8f8");
			Grid grid = new Grid{ RowSpacing = 0 };
			// Rows 0 and 6 are star rows that share the leftover height equally, so the content
			// block stays vertically centered; rows 2 and 4 are empty spacers. Row 5 is 40 units
			// high on iOS and 60 elsewhere.
			grid.RowDefinitions = new RowDefinitionCollection
			{
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }, //0
				new RowDefinition { Height = new GridLength(71, GridUnitType.Absolute) }, //1
				new RowDefinition { Height = new GridLength(23, GridUnitType.Absolute) }, //2
				new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) }, //3
				new RowDefinition { Height = new GridLength(27, GridUnitType.Absolute) }, //4
				new RowDefinition { Height = new GridLength(Device.OnPlatform<int>(40,60,60) , GridUnitType.Absolute) }, //5
				new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }  //6
			};
			grid.Children.Add(new CachedImage
			{
				HeightRequest = 71,
				WidthRequest = 60,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Source = "no_internet.png"
		   

			}, 0, 1);
			FormattedString fs = new FormattedString();
			fs.Spans.Add(new Span
			{
				Text = string.Format("{0}\n", AppResources.UnableToConnect),
				FontSize = 18,
				ForegroundColor = Color.FromHex("#3c3c3c")
			});
			fs.Spans.Add(new Span
			{
				Text = AppResources.PleaseCheckInternetConnection,
				FontSize = 12,
				ForegroundColor = Color.FromHex("#7b7b7b")
			});
			grid.Children.Add(new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				FormattedText = fs
			}, 0, 3);
            // This button is the third child added, so the cast of Children[2] in the next
            // statement depends on this add order.
            grid.Children.Add(new Button
			{
			Text = AppResources.TryAgainButtonTitle ,
			TextColor = Color.White, 
			BackgroundColor = Color.FromHex("#32ab3a"),
			BorderColor = Color.FromHex("#32ab3a"),
			BorderRadius = 5,
			VerticalOptions = LayoutOptions.FillAndExpand,
			WidthRequest = 153,
			HorizontalOptions = LayoutOptions.CenterAndExpand

			}, 0, 5);
            ((Button)grid.Children[2]).Clicked += TryAgainButton_Clicked;
			Content = grid;
            } catch(Exception e){
                    var properties = new Dictionary<string, string> {
                        { "Class", "NoInternetConnectionPage" },
                        {"Method" , "NoInternetConnectionPage"}
                    };
                    // After a failure, Content may never be set, leaving the page blank.
                    Insights.Report(e, properties, Insights.Severity.Warning);

}
		}

		void TryAgainButton_Clicked(object sender, EventArgs e)
		{
    try{
			// Replacing MainPage drops this page and any navigation stack above it.
			Application.Current.MainPage = new SplashPage();}catch(Exception ex){
                    var properties = new Dictionary<string, string> {
                        { "Class", "NoInternetConnectionPage" },
                        {"Method" , "TryAgainButton_Clicked"}
                    };
                    Insights.Report(ex, properties, Insights.Severity.Warning);
            }
		}
	}
}
