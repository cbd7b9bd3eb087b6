/*
 * Lays out a month and year entry in the same field grid as the other titled views: a title line,
 * two borderless pickers separated by a slash, a status image and a gray bottom line. The pickers
 * hold text items, so the chosen month is MonthPicker.SelectedIndex + 1 and the chosen year is the
 * year at construction plus YearPicker.SelectedIndex.
 */
using System;
using Xamarin.Forms;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using FFImageLoading;
using CyvaLix.DataObjects;

namespace CyvaLix.Views
{
	public class MonthYearPickerWithTitleLabelAndBottomLine : ContentView
	{
		public Label Title;
		public Label TitleDetail;
		public BorderlessPicker MonthPicker;
		public BorderlessPicker YearPicker;

		public CachedImage StatusImage;
		public BoxView BottomLine;

		public MonthYearPickerWithTitleLabelAndBottomLine()
		{
			// Rows of 16, 19 and 1 units with 1-unit gaps give a 38-unit field, and column 1
			// reserves 40 units for the image.
			Grid grid = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength (16, GridUnitType.Absolute) },
					new RowDefinition { Height = new GridLength (19, GridUnitType.Absolute) },
					new RowDefinition { Height = new GridLength (1, GridUnitType.Absolute) },
				},
				RowSpacing = 1,
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength (40, GridUnitType.Absolute) },
				},
				ColumnSpacing = 0,
			};

			Title = new Label
			{
				FontSize = 12
			};

			TitleDetail = new Label
			{
				FontSize = 12,
				TextColor = Color.Transparent
			};

			grid.Children.Add(new StackLayout
			{  
				Children = { Title, TitleDetail },
				Orientation = StackOrientation.Horizontal
			}, 0, 0);

			MonthPicker = new BorderlessPicker
			{
				TextColor = Color.FromHex("#9b9b9b"),
				WidthRequest = 20
			};
			// Adds "1" through "12", and index 0 preselects month 1.
			for(var i = 1; i < 13; i++){
				MonthPicker.Items.Add(i.ToString());
			}
			MonthPicker.SelectedIndex = 0;

			YearPicker = new BorderlessPicker
			{
				TextColor = Color.FromHex("#9b9b9b"),
				WidthRequest = 40
			};
			// Offers the current year and the 19 years after it, with the current year
			// preselected. The list is fixed when the view is built and does not change while the
			// view lives.
			for(var i = DateTime.Now.Year; i < DateTime.Now.Year + 20; i++){
				YearPicker.Items.Add(i.ToString());
			}
			YearPicker.SelectedIndex = 0;

			grid.Children.Add(
				new StackLayout {
					Orientation = StackOrientation.Horizontal,
					Children = {
						MonthPicker,
						new Label {
							Text = "  /  ",
							TextColor = Color.FromHex("#9b9b9b"),
							FontSize = 16
						},
						YearPicker
					}
				},
					0, 1);

			StatusImage = new CachedImage
			{
				Margin = new Thickness(5, 5, 0, 5),
				HeightRequest = 25,
				WidthRequest = 25,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.Start,
			};
			grid.Children.Add(StatusImage,
								1, 2,
								0, 2);

			BottomLine = new BoxView
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex("#e6e6e6")
			};
			grid.Children.Add(BottomLine,
								0, 2,
								2, 3);

			Content = grid;
		}
	}
}
