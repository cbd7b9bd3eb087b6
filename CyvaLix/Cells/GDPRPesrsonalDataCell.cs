/*
 * Builds one list row that shows two bound text values side by side over a background whose colour
 * comes from the bound RowBackgroundColor string, with an image and a tap target in a narrow
 * right-hand column. The constructor lays out every view once and wires its bindings, so all
 * displayed data comes from the cell's BindingContext. A tap in the right-hand column walks up
 * from the tapped view to this cell and reads its context as a GDPRUser. When that succeeds, the
 * handler broadcasts an edit request through MessagingCenter and clears the enclosing ListView's
 * selection. The constructor, the tap handler and OnBindingContextChanged each catch exceptions
 * and report them to Insights as warnings instead of letting them escape.
 */
using System;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using CyvaLix.Converters;
using CyvaLix.Views;
using FFImageLoading.Forms;
using System.Collections.Generic;
using CyvaLix.DataObjects;

namespace CyvaLix.Cells
{
    public class GDPRPesrsonalDataCell : ViewCell
    {
        /// <summary>
        /// The whole view tree is built here up front; if any step throws, the catch reports it and
        /// View is never assigned, so the cell is left without a view.
        /// </summary>
        public GDPRPesrsonalDataCell()
        {
            try
            {
                BoxView rowBackground = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The one-way background binding goes through StringToRowBackgroundColor. It
                // shares grid cell (0,0) with the content grid and is added first, so it is drawn
                // beneath the content.
                rowBackground.SetBinding(BoxView.BackgroundColorProperty, new Binding("RowBackgroundColor", BindingMode.OneWay, new StringToRowBackgroundColor()));

                ThreeLinesLabel personalDataLabel = new ThreeLinesLabel
                {   
                    FontSize= 16,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.FromHex("#737373")
                };
                // Both labels take their text from the row's BindingContext with identical font
                // and colour; TailTruncation cuts off text that does not fit its star column.
                personalDataLabel.SetBinding(Label.TextProperty, "PERSONAL_DATA", BindingMode.Default);

                ThreeLinesLabel userDataLabel = new ThreeLinesLabel
                {   
                    FontSize= 16,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.FromHex("#737373")
                };
                userDataLabel.SetBinding(Label.TextProperty, "USER_DATA", BindingMode.Default);

                // This recognizer is attached only to the transparent BoxView in column 4, not to
                // editImage, and the handler depends on the sender being that BoxView.
                TapGestureRecognizer editTapGestureRecognizer = new TapGestureRecognizer();
                editTapGestureRecognizer.Tapped += IsEditTapGestureRecognizer_Tapped;

                CachedImage editImage = new CachedImage
                {   
                    HeightRequest = 30,
                    WidthRequest=30,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.End,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true
                };
                // The image source comes from the bound ADDS_URL value; downsampling to the 30x30
                // view size in DIP units keeps the decoded bitmap no larger than the view.
                editImage.SetBinding(CachedImage.SourceProperty, "ADDS_URL", BindingMode.Default);

                // The single Auto row holds both the background and the content grid at (0,0), so
                // the row grows to fit the content and the background stretches to fill the same
                // area.
                Grid mainGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) } },
                    Children = {
                        {
                            rowBackground,
                            0,
                            0
                        },
                        {
                            new Grid
                            {
                                // The five star columns add up to 1.0, so they split the width
                                // left after the 20-unit side paddings. For a 360-wide row that
                                // leaves 320: 128 for the first label, 3.2 for each gap, 160 for
                                // the second label and 25.6 for the edit column.
                                MinimumHeightRequest = 110,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Padding = new Thickness(20, 15, 20, 15),
                                ColumnSpacing = 0,
                                ColumnDefinitions = {
                                    new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) },
                                    new ColumnDefinition { Width = new GridLength(0.01, GridUnitType.Star) },
                                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                                    new ColumnDefinition { Width = new GridLength(0.01, GridUnitType.Star) },
                                    new ColumnDefinition { Width = new GridLength(0.08, GridUnitType.Star) },
                                },
                                RowDefinitions = {
                                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                                },
                                Children =
                                {
                                    {
                                        personalDataLabel,
                                        0,
                                        0
                                    },
                                    {
                                        userDataLabel,
                                        2,
                                        0
                                    }, 
                                    {
                                        new BoxView
                                        {
                                            // This invisible tap target fills column 4. It is
                                            // added before editImage, so the image is drawn over
                                            // it in the same cell.
                                            BackgroundColor = Color.Transparent,
                                            Color = Color.Transparent,
                                            VerticalOptions = LayoutOptions.FillAndExpand,
                                            HorizontalOptions = LayoutOptions.FillAndExpand,
                                            GestureRecognizers =
                                            {
                                                editTapGestureRecognizer
                                            }
                                        },
                                        4,
                                        0
                                    },   
                                    {
                                        editImage,
                                        4,
                                        0
                                    }   

                                },
                            },
                            0,
                            0
                        }
                    }
                };
                // Assigning View makes this cell the parent of mainGrid, which completes the
                // parent chain that the tap handler walks back up.
                View = mainGrid;
            }
            catch (Exception ex)
            {
                // Constructor failures are tagged with class and method names and reported at
                // Warning severity, without being rethrown.
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("Class", "GDPRPesrsonalDataCell");
                data.Add("Method", "GDPRPesrsonalDataCell");

                Insights.Report(ex, data, Insights.Severity.Warning);
            }
        }
         
        /// <summary>
        /// Runs for taps on the transparent BoxView in column 4; nothing is sent unless the owning
        /// cell's BindingContext is a GDPRUser.
        /// </summary>
        async void IsEditTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The three Parent steps go from the BoxView to the inner grid, then to mainGrid,
                // then to this cell, so changing how the layout is nested changes what this finds.
                // If it yields null, the next line throws and the catch reports the exception.
                GDPRPesrsonalDataCell cell = ((BoxView)sender).Parent.Parent.Parent as GDPRPesrsonalDataCell;
                GDPRUser data = cell.BindingContext as GDPRUser;

                if (data != null)
                {
                    // The edit request goes out on the "ItemSelected" message with
                    // ItemType.GDPRUserDataEditSelected; subscribers must listen for that exact
                    // message name and Item type.
                    MessagingCenter.Send<Item>(new Item { ItemType = ItemType.GDPRUserDataEditSelected, gdprUserItem = data }, "ItemSelected");
                    // After publishing, the selection is cleared so the row is left unselected;
                    // this step is skipped when the cell's parent is not a ListView.
                    ListView listView = cell.Parent as ListView;
                    if (listView != null)
                        listView.SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("Class", "GDPRPesrsonalDataCell");
                data.Add("Method", "IsEditTapGestureRecognizer_Tapped");

                Insights.Report(ex, data, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// Only forwards to the base class, which passes the new context down to View and its
        /// bindings; any exception from that is reported instead of propagating.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
            }
            catch (Exception ex)
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("Class", "GDPRPesrsonalDataCell");
                data.Add("Method", "OnBindingContextChanged");
                Insights.Report(ex, data, Insights.Severity.Warning);
            }
        }
    }
}
