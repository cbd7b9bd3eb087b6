/*
 * Builds a list cell for one complaint record as a two-row grid. The header row holds a title, a
 * complaint time and a right-hand tap area with an image over it, and the body row holds the
 * complaint text rendered as HTML. Both row backgrounds bind to the same "color" property. Tapping
 * the right-hand area finds the cell's bound GDPRUser and broadcasts it on MessagingCenter so
 * another part of the app can open an editor, then clears the ListView selection. Exceptions in
 * construction, tap handling and binding-context changes are reported to Insights as warnings and
 * not rethrown.
 */
using System;
using FFImageLoading.Forms;
using CyvaLix.Views;
using Xamarin.Forms;
using Xamarin;
using System.Collections.Generic;
using CyvaLix.DataObjects;

namespace CyvaLix.Cells
{
    public class GDPRComplaintsCell : ViewCell
    {
        public GDPRComplaintsCell()
        {
            try
            {
				// The body row sizes to the complaint text. The header row is the only star row,
				// so it takes all remaining height whatever its .07 factor, since star values only
				// weigh against other star rows.
				var mainGrid = new Grid
				{
					RowSpacing = 0,
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					RowDefinitions =
					{
						//add row for the Header and one for the body.
					   new RowDefinition{Height = new GridLength(.07, GridUnitType.Star)},
					   new RowDefinition{Height = new GridLength(1, GridUnitType.Auto)},
					}
				};

				// Added first so it sits behind the title grid, which is later placed in the same
				// row.
				var headerBackground = new BoxView
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand // - import to fill all area that available to us.
				};
				headerBackground.SetBinding(BoxView.BackgroundColorProperty, "color");
				mainGrid.Children.Add(headerBackground, 0, 0);

                var bodyBackground = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand // - import to fill all area that available to us.
                };
                bodyBackground.SetBinding(BoxView.BackgroundColorProperty, "color");
                mainGrid.Children.Add(bodyBackground, 0, 1);

                // The star widths .4, .01, .5, .01 and .08 add up to 1, so each is a direct share
                // of the space left after padding. For example, 340 units wide minus 40 padding
                // leaves 300: title 120, gap 3, time 150, gap 3, tap column 24.
                var TilteGrid = new Grid
                {
                    Padding = new Thickness(20, 15, 20, 15),
                    ColumnSpacing = 0,
                    ColumnDefinitions = new ColumnDefinitionCollection { 
						
                        new ColumnDefinition { Width = new GridLength(.4, GridUnitType.Star) },     // text. Left Title
						new ColumnDefinition { Width = new GridLength(.01, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) },     // Arrow | text icon. Right Title

						new ColumnDefinition { Width = new GridLength(.01, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(.08, GridUnitType.Star) },  // arrow icon | text. Right complaints arrow

					},
					RowDefinitions = 
					{
						new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},  // one row for the Left and right Tag grids.
					},
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,

					MinimumHeightRequest = 110
					};

                var titleLabel = new ThreeLinesLabel
                {
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.FromHex("#737373"),
                    VerticalOptions = LayoutOptions.FillAndExpand,

                };
                titleLabel.SetBinding(Label.TextProperty, "TITLE");
                TilteGrid.Children.Add(titleLabel, 0, 0);

                var timeLabel = new ThreeLinesLabel
                {
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.FromHex("#737373"),
                    VerticalOptions = LayoutOptions.FillAndExpand,

                };
                timeLabel.SetBinding(Label.TextProperty, "TIME_COMPLAINT");
                TilteGrid.Children.Add(timeLabel, 2, 0);


                // One recognizer is attached only to the transparent box in column 4, so only that
                // column opens the editor.
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += IsEditTapGestureRecognizer_Tapped;

                // This box is invisible and exists only to catch taps. It fills column 4 even
                // where its 60-unit request is wider than the column share.
                TilteGrid.Children.Add(new BoxView
                {
                    WidthRequest = 60,
                    HeightRequest = 60,
                    BackgroundColor = Color.Transparent,
                    Color = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    GestureRecognizers = { tapGestureRecognizer }
                },
                4, 0);


                // Not added to the title grid; it is placed alone in body row 1 below.
                var complaintsLabel = new HtmlLabel()
                {
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.FromHex("#737373"),
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                complaintsLabel.SetBinding(Label.TextProperty, "COMPLAINT");

                var addsImage = new CachedImage
                {
                    HeightRequest = 30,
                    WidthRequest = 30,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.End,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true

                };
                addsImage.SetBinding(CachedImage.SourceProperty, "ADDS_URL");
                // Added after the tap box in the same cell, so the image is drawn above it.
                TilteGrid.Children.Add(addsImage, 4, 0);

                // Children added later draw on top, so the title grid covers headerBackground, and
                // the complaint label covers bodyBackground.
                mainGrid.Children.Add(TilteGrid, 0, 0);
                mainGrid.Children.Add(complaintsLabel, 0, 1);


                // View is assigned only when every step above succeeds; if one throws, the cell is
                // left without content.
                View = mainGrid;
			}
			catch(Exception e)
			{
				var attributes = new Dictionary<string, string>
					{
						{ "Class", "GDPRComplaintsCell" },
						{ "Method", "GDPRComplaintsCell" }
					};

				// Reports with fixed class and method tags so the failing spot can be found in
				// Insights.
				Insights.Report(e, attributes, Xamarin.Insights.Severity.Warning);
			}
        }

		private async void IsEditTapGestureRecognizer_Tapped(object sender, EventArgs e)
		{

            try
            {
                // Walks box to title grid to main grid to cell; mainGrid's parent is the cell
                // because it was assigned as View. If the layout changes, "as" yields null and the
                // BindingContext access throws, which the catch below reports.
                var gdprUser = (((BoxView)sender).Parent.Parent.Parent as GDPRComplaintsCell).BindingContext as GDPRUser;
                if (gdprUser != null)
                {


                    gdprUser.ID_COMPLAINTS_PER_CONSENT = gdprUser.ID_COMPLAINTS_PER_CONSENT;
                    gdprUser.COMPLAINT = gdprUser.COMPLAINT;

                    // Subscribers listen on the "ItemSelected" key and open the editor when
                    // ItemType is GDPRComplaintEditSelected. The key string must match the subscriber's
                    // exactly.
                    MessagingCenter.Send(new Item { ItemType = ItemType.GDPRComplaintEditSelected, gdprUserItem = gdprUser }, "ItemSelected");

                    // Cleared only when the cell sits directly in a ListView.
                    ListView listView = ((BoxView)sender).Parent.Parent.Parent.Parent as ListView;
                    // One more parent above the cell; any other container gives null and the
                    // selection is left as is.
                    if (listView != null)
                        listView.SelectedItem = null;

                }
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string>
                    {
                        { "Class", "GDPRComplaintsCell" },
                        { "Method", "IsEditTapGestureRecognizer_Tapped" }
                    };

                Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
		}

        /// <summary>
        /// Bindings set in the constructor refresh against the new context through the base call;
        /// any exception there is only reported.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
            }

            catch (Exception e)
            {
                var attributes = new Dictionary<string, string>
					{
						{ "Class", "GDPRPesrsonalDataCell" },
						{ "Method", "OnBindingContextChanged" }
					};

                Insights.Report(e, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

    }
}
