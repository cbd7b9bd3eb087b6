/*
 * Builds a list row that shows a group name above its purpose in bold, bound from the context's
 * NAME_OF_GROUP and PURPOSE, over a background colour from RowBackgroundColor through
 * StringToRowBackgroundColor. A one-row outer grid holds a BoxView and a content grid in the same
 * cell, so the box paints behind the text, and the content grid splits its height into two equal
 * rows. Exceptions thrown while building, re-binding or sending the favourite request are reported
 * to Insights at Warning severity, with class and method names. An async handler sends an
 * AppLink's favourite status to App.DataService, behind a guest-user check and a loading overlay.
 */
namespace CyvaLix.Cells
{
    using Acr.UserDialogs;
    using Converters;
    using DataObjects;
    using FFImageLoading.Forms;
    using FFImageLoading.Transformations;
    using Resources;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Views;
    using ViewModels;
    using Xamarin;
    using Xamarin.Forms;

    public class GDPRPurposeCell : ViewCell
    {
        public GDPRPurposeCell()
        {
            try
            {
                // The outer grid has one Auto row, and the box and the content grid share cell
                // (0,0), so the row takes the height of the taller child.
                Grid maingrid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    RowSpacing = 0,

                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition {Height = new GridLength(1,GridUnitType.Auto)},
                    }
                };
                BoxView box = new BoxView
                {
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                };
                // The box is added first, so it is drawn beneath the content grid and colours the
                // whole row; with OneWay binding the colour tracks RowBackgroundColor but is never
                // written back.
                box.SetBinding(VisualElement.BackgroundColorProperty, "RowBackgroundColor", BindingMode.OneWay, new StringToRowBackgroundColor());

                maingrid.Children.Add(box, 0, 0);

                // The two star rows of 0.5 each get equal shares of the height left after the 15
                // top and 15 bottom padding, so at the 110 minimum each row is (110 - 30) / 2 =
                // 40. The single star column takes the full width less 40 of side padding.
                Grid subgrid = new Grid
                {
                    Padding = new Thickness(20, 15, 20, 15),
                    ColumnSpacing = 0,
                    MinimumHeightRequest = 110,
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition {Height = new GridLength(0.5, GridUnitType.Star)},
                        new RowDefinition{Height = new GridLength(0.5, GridUnitType.Star)},
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    }
                };

                // The name sits in row 0, centred vertically in its half, and TailTruncation ends
                // overflowing text with an ellipsis.
                ThreeLinesLabel labelName = new ThreeLinesLabel
                {
                    TextColor = Xamarin.Forms.Color.FromHex("#737373"),
                    FontSize = 16d,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                labelName.SetBinding(Label.TextProperty, "NAME_OF_GROUP");

                subgrid.Children.Add(labelName, 0, 0);

                // The purpose is bold and aligned to the top of row 1, so it sits right under the
                // name.
                ThreeLinesLabel labelPurpose = new ThreeLinesLabel
                {
                    TextColor = Xamarin.Forms.Color.FromHex("#737373"),
                    FontSize = 16d,
                        FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Start,
                    VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                labelPurpose.SetBinding(Label.TextProperty, "PURPOSE");

                subgrid.Children.Add(labelPurpose, 0, 1);

                var IsFavoriteTapGestureRecognizer = new TapGestureRecognizer();
                IsFavoriteTapGestureRecognizer.Tapped += IsFavoriteTapGestureRecognizer_Tapped;

                maingrid.Children.Add(subgrid, 0, 0);

                // The View is assigned last, so a throw anywhere above leaves the cell without a
                // View and goes to the catch.
                this.View = maingrid;
            }
            catch (Exception ex)
            {
                // The report names this class and its constructor and uses Warning severity, and
                // the exception is not rethrown.
                var attributes = new Dictionary<string, string>();
                attributes.Add("Class", "GDPRPurposeCell");
                attributes.Add("Method", "GDPRPurposeCell");
                Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// The handler takes the sender's BindingContext as an AppLink. A sender that is not a
        /// VisualElement throws a null dereference that the catch reports, and any non-AppLink
        /// context is ignored.
        /// </summary>
        private async void IsFavoriteTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                var gdprAapp = (sender as VisualElement).BindingContext as AppLink;
                if (gdprAapp != null)
                {
                    // A guest user gets only an alert, and the handler returns before the overlay
                    // appears or the service is called.
                    if (!App.DataService.SignedInAsRegisteredUser)
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.ChangeFavoriteAppStatusGuestUserErrorMessage, null, AppResources.OkMessage);
                        return;
                    }
                    UserDialogs.Instance.ShowLoading(AppResources.SendingMessage, MaskType.Black);
                    // Sends the toggled state; true lets the service switch the bound AppLink
                    // itself.
                    var result = await App.DataService.SetFavoriteAppStatusForUser(gdprAapp, true);
                    UserDialogs.Instance.HideLoading();

                    // A false result means the request failed, so after a 200 ms pause following
                    // HideLoading, the error image is shown for 2000 ms.
                    if (result == false)
                    {
                        await Task.Delay(200);
                        UserDialogs.Instance.ShowImage(App.ErrorImage, AppResources.ThereWasAnErrorMessage, 2000);
                    }
                }
            }
            catch (Exception ex)
            {
                // Hiding here keeps the black loading mask from staying on screen when
                // SetFavoriteAppStatusForUser throws after ShowLoading.
                UserDialogs.Instance.HideLoading();
                var attributes = new Dictionary<string, string>();
                attributes.Add("Class", "GDPRPurposeCell");
                attributes.Add("Method", "IsFavoriteTapGestureRecognizer_Tapped");
                Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// The base call raises the binding refresh for the new context; wrapping it means a
        /// failing binding is reported to Insights rather than thrown.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();
            }
            catch (Exception ex)
            {
                var attributes = new Dictionary<string, string>();
                attributes.Add("Class", "GDPRPurposeCell");
                attributes.Add("Method", "OnBindingContextChanged");
                Insights.Report(ex, attributes, Xamarin.Insights.Severity.Warning);
            }
        }
    }
}
