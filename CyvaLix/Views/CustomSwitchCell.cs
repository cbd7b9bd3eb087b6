/*
 * Builds a table cell with a themed label on the left and a switch on the right, and flips the
 * switch when the row itself is tapped.
 */
using Xamarin.Forms;

namespace CyvaLix.Views
{
    public class CustomSwitchCell : ViewCellWithoutSelectionColor
    {
        public Switch On { get; set; }
        Label _textLabel { get; set; }

        /// <summary>
        /// Write-only: the value goes straight to the label and cannot be read back.
        /// </summary>
        public string Text
        {
            set
            {
                if(_textLabel != null)
                {
                    _textLabel.Text = value;
                }
            }
        }

        public CustomSwitchCell(Color themingColor)
        {
            On = new Switch()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            _textLabel = new Label()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = themingColor,
                FontSize=12
            };

            Grid grid = new Grid()
            {
                Margin = new Thickness(30, 5, 10 ,5),                
            };

            grid.Children.Add(_textLabel, 0, 0);
            // Shares grid cell 0,0 with the label; the Start and End horizontal options keep the
            // two apart.
            grid.Children.Add(On, 0, 0);

            View = grid;
        }

        protected override void OnTapped()
        {
            base.OnTapped();
            // Setting IsToggled raises the switch's Toggled event, so tapping the row behaves like
            // toggling the switch directly.
            On.IsToggled = !On.IsToggled;
        }
    }
}
