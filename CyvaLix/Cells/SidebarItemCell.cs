/*
 * Builds one sidebar row in the constructor and binds each part to the context, so a recycled cell
 * updates through its bindings rather than being rebuilt. A BoxView carrying the row color and the
 * content grid share the outer grid's single cell and are stacked. Only the icon tint is not
 * bound. OnBindingContextChanged sets or clears the tint on the kept _image and asks the outer
 * grid to lay out again. Errors in either step are reported rather than thrown.
 */
using System;

using Xamarin.Forms;
using CyvaLix.DataObjects;
using CyvaLix.Views.Common;
using FFImageLoading.Forms;
using CyvaLix.Converters;
using FFImageLoading.Transformations;

namespace CyvaLix.Cells
{
	public class SidebarItemCell : ViewCell
	{
		/// <summary>
		/// Kept as fields so OnBindingContextChanged can reach the image and grid long after the
		/// constructor has run.
		/// </summary>
		CachedImage _image;
		Grid _outterGrid;

		public SidebarItemCell()
		{
			try
			{

				_outterGrid = new Grid()
				{
					Margin = new Thickness(0),
					Padding = new Thickness(0),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					RowDefinitions = new RowDefinitionCollection()
					{
						new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}
					},
					RowSpacing = 0,
					MinimumHeightRequest = 62.5,
				};

				BoxView boxview = new BoxView
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				};

				// The BoxView is added before the inner grid in the same cell, so it is drawn
				// underneath as the row background.
				boxview.SetBinding(BoxView.BackgroundColorProperty, new Binding("RowBackgroundColor", BindingMode.OneWay, new StringToRowBackgroundColor()));

				_outterGrid.Children.Add(boxview, 0, 0);

				//the main grid
				var innerGrid = new Grid()
				{
					Padding = new Thickness(20, 15, 20, 15),
					ColumnSpacing = 0,
					ColumnDefinitions = new ColumnDefinitionCollection()
					{
						
						new ColumnDefinition { Width = new GridLength(32, GridUnitType.Absolute) },
						new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) },
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) },
						new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) }
					},
					MinimumHeightRequest = 32,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};

				_image = new CachedImage()
				{
					WidthRequest = 32,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					Aspect = Aspect.AspectFit,
					DownsampleUseDipUnits = true,
					DownsampleToViewSize = true
				};
				_image.SetBinding(CachedImage.SourceProperty, new Binding("IconUrl"));

				innerGrid.Children.Add(_image, 0, 0);

				var titleLabel = new Label()
				{
					FontSize = 16,
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.FillAndExpand,
					LineBreakMode = LineBreakMode.WordWrap,
				};
				titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
				// The text color comes from the RowTextColor string through
				// StringToTextColorConverter, so the Item supplies text, not Color values.
				titleLabel.SetBinding(Label.TextColorProperty, new Binding("RowTextColor", BindingMode.OneWay, new StringToTextColorConverter()));
				innerGrid.Children.Add(titleLabel, 2, 0);

				var badge = new Badge()
				{
					Scale = 0.9,
					BadgeTextColor = Color.FromHex("#FFF"),
					BadgeBackgroundColor = Color.FromHex("F00"),
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.CenterAndExpand,

				};

				badge.SetBinding(Badge.BadgeTextProperty, new Binding("BadgeNumberText"));
				// The badge is always present in column 4. Its visibility comes from BadgeNumber
				// through a converter, while its text comes from BadgeNumberText.
				badge.SetBinding(Badge.IsVisibleProperty, new Binding("BadgeNumber", BindingMode.OneWay, new BadgeNumberToIsVisibleConverter()));

				innerGrid.Children.Add(badge, 4, 0);

				_outterGrid.Children.Add(innerGrid, 0, 0);

				View = _outterGrid;
			}
			catch(Exception ex)
			{
				Xamarin.Insights.Report(ex, new System.Collections.Generic.Dictionary<string, string>
				{
					{"Class", "SidebarItemCell"},
					{"Method", "SidebarItemCell"}
				});
			}

		}

		protected override void OnBindingContextChanged()
		{
			try
			{
				base.OnBindingContextChanged();
				var item = BindingContext as Item;
				if (item == null)
					return;

				// When the tint is not requested, the else branch clears the transformations. This
				// matters because the cell is reused, and a tinted item would otherwise leave its
				// tint on the next item's icon.
				if (item.TintIcon && !String.IsNullOrWhiteSpace(item?.IconTintColor))
				{
					_image.Transformations.Clear();
					var color = Color.FromHex(item.IconTintColor);
					// Same scaling as elsewhere: 0–1 channels are multiplied by 255 and truncated,
					// with alpha fixed at 255.
					var transformation = new TintTransformation((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255), 255);
					transformation.EnableSolidColor = true;
					_image.Transformations.Add(transformation);
				}
				else
				{
					_image.Transformations.Clear();
				}

				// Asks the outer grid to lay out again after the new context's values and tint are
				// in place, since the wrapped title may need a different height.
				_outterGrid.ForceLayout();
			}
			catch (Exception ex)
			{
				Xamarin.Insights.Report(ex, new System.Collections.Generic.Dictionary<string, string>
				{
					{"Class", "SidebarItemCell"},
					{"Method", "OnBindingContextChanged"}
				});
			}
		}

		/// <summary>
		/// Adds nothing beyond the base tap handling.
		/// </summary>
		protected override void OnTapped()
		{
			base.OnTapped();
		}
	}
}
