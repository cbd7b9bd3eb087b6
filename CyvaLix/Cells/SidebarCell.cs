/*
 * Builds sidebar rows by copying values from the bound Item into new controls each time the
 * context changes. Each Item gets one of three layouts: a section header, a full-width banner
 * image, or an icon, title and optional badge row. Colors are hex strings on the item, with
 * fallbacks when they are empty. Because nothing here is bound, a later change to an Item's
 * properties shows only when a new context arrives. AnswererCell instead builds one fixed layout
 * in its constructor and binds it to IconUrl, AnswererName and Answer.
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
	public class SidebarCell : ViewCell
	{
		public SidebarCell()
		{
		}

		/// <summary>
		/// Builds a new View on every context change, so a recycled cell never keeps controls from
		/// its previous item.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			var item = BindingContext as Item;
			// A context that is not an Item, null included, leaves the previous View and Height as
			// they were.
			if (item == null)
				return;
			// Only a banner row sets a fixed height; the others size to their view.
			Height = -1;
			
			// The MenuSection check comes first, so a section header ignores any banner, icon or
			// badge fields it carries.
			if (item.ItemType.Equals(ItemType.MenuSection))
			{
				var menuSectionGrid = new Grid()
				{
					MinimumHeightRequest = 50,
				};

				// An empty or whitespace color falls back to light grey. Any other string is
				// parsed by Color.FromHex, for example "#336699".
				if (String.IsNullOrWhiteSpace(item.RowBackgroundColor))
				{
					menuSectionGrid.BackgroundColor = Color.FromHex("#D5D5D5");
				}
				else
				{
					menuSectionGrid.BackgroundColor = Color.FromHex(item.RowBackgroundColor);
				}

				var titleLabel = new Label()
				{
					FontSize = 16,
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.FillAndExpand,
					LineBreakMode = LineBreakMode.WordWrap,
					Margin = new Thickness(30, 15, 20, 15),
					Text = item.Title,

				};

				// A missing text color falls back to black. The same rule applies to the icon rows
				// below.
				if (String.IsNullOrWhiteSpace(item.RowTextColor))
				{
					titleLabel.TextColor = Color.Black;
				}
				else
				{
					titleLabel.TextColor = Color.FromHex(item.RowTextColor);
				}

				menuSectionGrid.Children.Add(titleLabel, 0, 0);

				View = menuSectionGrid;
			}
			else
			{
				// A banner URL turns the whole row into one image with a fixed Height of 60,
				// matching the image's HeightRequest.
				if (!String.IsNullOrWhiteSpace(item.BannerUrl))
				{
					Height = 60;
					var image = new CachedImage()
					{
						HeightRequest = 60,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
						Aspect = Aspect.AspectFill
					};

					if (!String.IsNullOrWhiteSpace(item.BannerUrl))
					{
						image.Source = item.BannerUrl;
					}

					if (!String.IsNullOrWhiteSpace(item.RowBackgroundColor))
					{
						image.BackgroundColor = Color.FromHex(item.RowBackgroundColor);
					}

					View = image;
				}
				else
				{
					//the main grid
					var outterGrid = new Grid()
					{
						MinimumHeightRequest = 62.5,
					};

					// Icon rows without a color stay transparent, unlike section headers, which
					// default to grey.
					if (String.IsNullOrWhiteSpace(item.RowBackgroundColor))
					{
						outterGrid.BackgroundColor = Color.Transparent;
					}
					else
					{
						outterGrid.BackgroundColor = Color.FromHex(item.RowBackgroundColor);
					}

					//the secondary grid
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

					};

					var image = new CachedImage()
					{
						WidthRequest = 32,
						HeightRequest = 32,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						Aspect = Aspect.AspectFit,
						DownsampleUseDipUnits = true,
						DownsampleToViewSize = true
					};

					// Without an IconUrl the image gets no source, but column 0 still keeps its 32
					// units, so the titles stay aligned.
					if (!String.IsNullOrWhiteSpace(item.IconUrl))
					{
						image.Source = item.IconUrl;
						// The tint is applied only when TintIcon is set and a tint color is given.
						// Otherwise the icon keeps its own colors.
						if (item.TintIcon)
						{
							if (!String.IsNullOrWhiteSpace(item?.IconTintColor))
							{
								image.Transformations.Clear();
								var color = Color.FromHex(item.IconTintColor);
								// Color channels are doubles from 0 to 1, so each is scaled to
								// 0–255 and truncated. For example, R = 0.5 gives (int)127.5 =
								// 127. Alpha is always 255.
								var transformation = new TintTransformation((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255), 255);
								transformation.EnableSolidColor = true;
								image.Transformations.Add(transformation);
							}
						}
					}

					// Column 0 holds the 32-wide icon. Columns 1 and 3 are 10-unit gaps, so the
					// title in column 2 gets the remaining width, and column 4 (30 wide) is kept
					// for the badge.
					innerGrid.Children.Add(image, 0, 0);

					var titleLabel = new Label()
					{
						FontSize = 16,
						VerticalTextAlignment = TextAlignment.Center,
						VerticalOptions = LayoutOptions.FillAndExpand,
						LineBreakMode = LineBreakMode.WordWrap,
						Text = item.Title
					};
					if (String.IsNullOrWhiteSpace(item.RowTextColor))
					{
						titleLabel.TextColor = Color.Black;
					}
					else
					{
						titleLabel.TextColor = Color.FromHex(item.RowTextColor);
					}
					innerGrid.Children.Add(titleLabel, 2, 0);

					// A badge appears only for a positive BadgeNumber. Zero or a negative number
					// leaves column 4 empty. The text shown comes from BadgeNumberText, not from
					// the number itself.
					if (item.BadgeNumber > 0)
					{
						
						var badge = new Badge()
						{
							Scale = 0.9,
							BadgeTextColor = Color.FromHex("#FFF"),
							BadgeBackgroundColor = Color.FromHex("F00"),
							HorizontalOptions = LayoutOptions.Center,
							VerticalOptions = LayoutOptions.CenterAndExpand,
							BadgeText = item.BadgeNumberText
						};
						innerGrid.Children.Add(badge, 4, 0);
					}

					// The inner grid's padding of 20/15 sits inside the outer grid, whose
					// background color shows around the content.
					outterGrid.Children.Add(innerGrid, 0, 0);

					View = outterGrid;
				}
			}
		}
	}

	/// <summary>
	/// Answer row laid out once and updated only through bindings, so recycling the cell needs no
	/// rebuild.
	/// </summary>
	public class AnswererCell : ViewCell
	{
		public AnswererCell()
		{
			try
			{
				//the main grid
				var outterGrid = new Grid()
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

				//the secondary grid
				var innerGrid = new Grid()
				{
					Padding = new Thickness(20, 15, 20, 15),
					ColumnSpacing = 0,
					ColumnDefinitions = new ColumnDefinitionCollection()
					{
						new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) },
						new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) },
						new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
						
					},
					RowDefinitions = new RowDefinitionCollection()
					{
						new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) },
						new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
					},
					MinimumHeightRequest = 50,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};

				var image = new CachedImage()
				{
					WidthRequest = 50,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					Aspect = Aspect.AspectFit,
					DownsampleUseDipUnits = true,
					DownsampleToViewSize = true
				};
				image.SetBinding(CachedImage.SourceProperty, new Binding("IconUrl"));
				// Add(view, left, right, top, bottom): the image spans column 0 only and both rows
				// (top 0, bottom 2), so it sits beside the name and the answer.
				innerGrid.Children.Add(image, 0, 1, 0, 2);

				var nameLabel = new Label()
				{
					FontSize = 12,
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.FillAndExpand,
					LineBreakMode = LineBreakMode.WordWrap,
				};
				nameLabel.SetBinding(Label.TextProperty, new Binding("AnswererName"));
				// The name goes in row 0, which is fixed at 20 units high. The answer in row 1 is
				// Auto, so the row grows as the wrapped text grows.
				innerGrid.Children.Add(nameLabel, 2, 0);

				var titleLabel = new Label()
				{
					FontSize = 16,
					VerticalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.FillAndExpand,
					LineBreakMode = LineBreakMode.WordWrap,
					TextColor = Color.Black
				};
				titleLabel.SetBinding(Label.TextProperty, new Binding("Answer"));
				innerGrid.Children.Add(titleLabel, 2, 1);

				outterGrid.Children.Add(innerGrid, 0, 0);

				View = outterGrid;
			}
			catch (Exception ex)
			{
				// A failure while building is reported with class and method tags instead of being
				// thrown. In that case View may never be set.
				Xamarin.Insights.Report(ex, new System.Collections.Generic.Dictionary<string, string>
				{
					{"Class", "AnswererCell"},
					{"Method", "AnswererCell"}
				});
			}
		}
	}
}
