/*
 * Defines two section-row cells for the sidebar, and both report exceptions rather than throw
 * them. SidebarMenuSectionCell binds a title over a background BoxView and asks its grid to lay
 * out again on each context change. SidebarMenuSectionZeroHeightCell only sets Height to 0 and has
 * no View.
 */
using System;
using Xamarin.Forms;
using CyvaLix.Converters;

namespace CyvaLix.Cells
{
	public class SidebarMenuSectionCell : ViewCell
	{
		Grid _outterGrid;
		public SidebarMenuSectionCell()
		{
			try
			{
				//the main grid
				_outterGrid = new Grid()
				{
					MinimumHeightRequest = 50,
				};

				BoxView boxview = new BoxView
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				};

				// The BoxView and the title share cell 0,0. The BoxView is added first, so the
				// title draws on top of it.
				boxview.SetBinding(BoxView.BackgroundColorProperty, new Binding("RowBackgroundColor", BindingMode.OneWay, new StringToRowBackgroundColor()));

				_outterGrid.Children.Add(boxview, 0, 0);

				var titleLabel = new Label()
				{
					FontSize = 16,
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.FillAndExpand,
					LineBreakMode = LineBreakMode.WordWrap,
					Margin = new Thickness(30, 15, 20, 15)
				};
				titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
				// The text color is converted by StringToMenuSectionRowBackgroundColor, a
				// different converter from the BoxView's background one.
				titleLabel.SetBinding(Label.TextColorProperty, new Binding("RowTextColor", BindingMode.OneWay, new StringToMenuSectionRowBackgroundColor()));
				_outterGrid.Children.Add(titleLabel, 0, 0);

				View = _outterGrid;
			}
			catch (Exception ex)
			{
				Xamarin.Insights.Report(ex, new System.Collections.Generic.Dictionary<string, string>
				{
					{"Class", "SidebarMenuSectionCell"},
					{"Method", "SidebarMenuSectionCell"}
				});
			}
		}

		protected override void OnBindingContextChanged()
		{
			try
			{
				base.OnBindingContextChanged();
				// Lays out the grid again once the new context's bound title and colors apply,
				// since the wrapped title may change the row height.
				_outterGrid.ForceLayout();
			}
			catch (Exception ex)
			{
				Xamarin.Insights.Report(ex, new System.Collections.Generic.Dictionary<string, string>
				{
					{"Class", "SidebarMenuSectionCell"},
					{"Method", "OnBindingContextChanged"}
				});
			}
		}
	}

	public class SidebarMenuSectionZeroHeightCell : ViewCell
	{
		public SidebarMenuSectionZeroHeightCell()
		{
			try
			{
				// The requested row height is 0, and no View is assigned.
				Height = 0;
			}
			catch (Exception ex)
			{
				Xamarin.Insights.Report(ex, new System.Collections.Generic.Dictionary<string, string>
				{
					{"Class", "SidebarMenuSectionZeroHeightCell"},
					{"Method", "SidebarMenuSectionZeroHeightCell"}
				});
			}
		}

		/// <summary>
		/// Only calls the base method. The try block exists so that a failure there is reported
		/// instead of thrown.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			try
			{
				base.OnBindingContextChanged();
			}
			catch (Exception ex)
			{
				Xamarin.Insights.Report(ex, new System.Collections.Generic.Dictionary<string, string>
				{
					{"Class", "SidebarMenuSectionZeroHeightCell"},
					{"Method", "OnBindingContextChanged"}
				});
			}
		}
	}
}
