/*
 * Builds a list row for an answer: a checkbox image, wrapping text and an optional badge, all
 * bound to the row's BindingContext. The layout is a two-column wrapper grid holding a coloured
 * background, a five-column content grid and a transparent tap target. Tapping the target sends
 * the bound Answer through MessagingCenter so a listener can show who selected it.
 */
using System;
using CyvaLix.Converters;
using CyvaLix.DataObjects;
using Xamarin.Forms;

namespace CyvaLix.Cells
{
    public class AnswerCell : ViewCell
    {
        public AnswerCell()
        {
            try
            {
                // The single auto-height row lets the row grow with its text. The star column
                // takes the width left after the fixed 50-unit right column, which the tap target
                // covers later.
                var wrapperGrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition(){ Width = new GridLength(50, GridUnitType.Absolute) },
                    },
                    RowSpacing = 0,
                    MinimumHeightRequest = 62.5,
                };

                // Background Row
                wrapperGrid.Children.Add(new BoxView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                }
                , 0, 2, 0, 1);
                // Children[0] is the background BoxView just added. This lookup and the later
                // index lookups depend on the order of the Children.Add calls, so inserting a
                // child earlier would bind the wrong view.
                wrapperGrid.Children[0].SetBinding(BoxView.BackgroundColorProperty, new Binding("RowBackgroundColor", BindingMode.OneWay, new StringToRowBackgroundColor(), null));

                // Columns are 32 for the image, 10 as a gap, star for the text, 10 as a gap and 30
                // for the badge. With ColumnSpacing 0 and a 10 margin on each side, the fixed
                // parts use 102 units and the label gets the rest.
                var mainGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(){ Width = new GridLength(32, GridUnitType.Absolute) },
                        new ColumnDefinition(){ Width = new GridLength(10, GridUnitType.Absolute) },
                        new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition(){ Width = new GridLength(10, GridUnitType.Absolute) },
                        new ColumnDefinition(){ Width = new GridLength(30, GridUnitType.Absolute) },
				    },
                    MinimumHeightRequest = 32,
                    ColumnSpacing = 0,
                    Margin = new Thickness(10.0),
                };

                mainGrid.Children.Add(new FFImageLoading.Forms.CachedImage
                {
                    WidthRequest = 32,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Aspect = Aspect.AspectFit,
                    DownsampleUseDipUnits = true,
                    DownsampleToViewSize = true
                }
                    , 0, 0);
                // The checkbox picture comes from Selected through the converter, so it changes
                // whenever that value changes.
                mainGrid.Children[0].SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("Selected", BindingMode.Default, new CheckboxImageSourceConverter(), null));

                mainGrid.Children.Add(new Label
                {
                    FontSize = 16,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap,
                }
                    , 2, 0);
                mainGrid.Children[1].SetBinding(Label.TextProperty, "Text");
                mainGrid.Children[1].SetBinding(Label.TextColorProperty, new Binding("RowTextColor", BindingMode.OneWay, new StringToTextColorConverter(), null));

                // InputTransparent lets taps on the badge pass through it rather than stopping
                // there.
                mainGrid.Children.Add(new CyvaLix.Views.Common.Badge
                {
                    Scale = 1.2,
                    BadgeTextColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BadgeText = ">",
                    InputTransparent = true,
                }
                    , 4, 0);
                // Visibility and enabled state follow the same flag. The badge colour reuses the
                // text-colour conversion, so it matches the label.
                mainGrid.Children[2].SetBinding(CyvaLix.Views.Common.Badge.IsVisibleProperty, "ShowWhoSelectedThisAnswerButton");
                mainGrid.Children[2].SetBinding(CyvaLix.Views.Common.Badge.IsEnabledProperty, "ShowWhoSelectedThisAnswerButton");
                mainGrid.Children[2].SetBinding(CyvaLix.Views.Common.Badge.BadgeBackgroundColorProperty, new Binding("RowTextColor", BindingMode.OneWay, new StringToTextColorConverter(), null));

                // The content grid spans both wrapper columns and lies over the background.
                wrapperGrid.Children.Add(mainGrid, 0, 2, 0, 1);

                // This view is added last, so it sits on top in the 50-unit right column over the
                // badge and receives the taps.
                wrapperGrid.Children.Add(new BoxView
                {
                    Color = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    GestureRecognizers =
                    {
                        new TapGestureRecognizer
					    {
						    Command = new Command(ShowWhoSelectedThisAnswer),
					    }
                    }
                }
                    , 1, 0);
                // Its index is 2 because the content grid took index 1. When the flag is false it
                // is hidden and disabled, so taps there do nothing.
                wrapperGrid.Children[2].SetBinding(VisualElement.IsVisibleProperty, "ShowWhoSelectedThisAnswerButton");
                wrapperGrid.Children[2].SetBinding(VisualElement.IsEnabledProperty, "ShowWhoSelectedThisAnswerButton");


                View = wrapperGrid;
            }
            catch (Exception ex)
            {
                // If any step fails, the exception is reported as a warning tagged with class and
                // method, and View is never assigned.
                var props = new System.Collections.Generic.Dictionary<string, string>();
                props.Add("Class", "AnswerCell");
                props.Add("Method", "AnswerCell");
                Xamarin.Insights.Report(ex, props, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// The method reads the BindingContext at tap time and checks the flag again. A context
        /// that is not an Answer sends nothing. Subscribers to this message name with sender type
        /// Answer receive the answer as the sender.
        /// </summary>
        private void ShowWhoSelectedThisAnswer()
        {
            var answer = this.BindingContext as Answer;
            if (answer != null && answer.ShowWhoSelectedThisAnswerButton)
            {
                MessagingCenter.Send<Answer>(answer, "ShowListOfUsersThatSelectedAnAnswer");
            }
        }
    }
}
