/*
 * Places dashboard item tiles in a grid sized by the menu's grid setup for the current
 * orientation. SetDashboardItems wraps each item in a template, but tiles are only placed after
 * OnSizeAllocated sets the column count and row height, and every real size change rebuilds the
 * grid. When the items need more rows than the minimum, the grid is shown inside a scroll view.
 */
using System;
using Xamarin.Forms;
using CyvaLix.DataObjects;
using System.Collections.Generic;
using System.Linq;
using CyvaLix.Cells;

namespace CyvaLix.Views
{
	public class ItemsGridView : ContentView
	{
		double _previousHeight;
		double _previousWidth;
		int _columnsCount;
		int _minimalRowsCount;
		int _rowsCount;
		double _rowHeight;
		Grid _grid;
		public DataObjects.Menu Menu { get; set; }
		public List<DashboardItemTemplate> DashboardItemTemplates { get; set; } = new List<DashboardItemTemplate>();
		ScrollView _scrollView;
		public ItemsGridView() : this(null, null) { }
		public ItemsGridView(Item menu, List<Item> items)
		{
			// Null when the item is not a Menu, and then the default grid sizes apply.
			Menu = menu as DataObjects.Menu;
			BackgroundColor = Color.Transparent;
			_grid = new Grid()
			{
				BackgroundColor = Color.Transparent,
				Margin = new Thickness(5, 10, 5, 10),
				RowSpacing = 0,
				ColumnSpacing = 0,
				RowDefinitions = new RowDefinitionCollection(),
				ColumnDefinitions = new ColumnDefinitionCollection(),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			_scrollView = new ScrollView
			{
				BackgroundColor = Color.Transparent,
			};
			
			SetDashboardItems(items);
			Content = _grid;
		}

		public void SetDashboardItems(List<Item> items)
		{
			DashboardItemTemplates.Clear();
			if (items == null)
			{
				return;
			}
			foreach (var item in items)
			{
				DashboardItemTemplates.Add(new DashboardItemTemplate() { BindingContext = item });
			}
			AddDashboardItemsToGrid();
		}
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			if (Math.Abs(_previousHeight - height) < 0.1 && Math.Abs(_previousWidth - width) < 0.1)
			{
				return;
			}

			// A square area counts as landscape. Row height is the height split over the minimum
			// rows and truncated: 802 units high with 4 rows gives 200.
			if (height > width)
			{
				_columnsCount = Menu?.GridSetup?.ColumnsInPortrait ?? 3;
				_minimalRowsCount = Menu?.GridSetup?.RowsInPortrait ?? 4;
				_rowHeight = (int)(height / _minimalRowsCount);
				_previousHeight = height;
				_previousWidth = width;
				AddDashboardItemsToGrid();
			}
			else
			{
				_columnsCount = Menu?.GridSetup?.ColumnsInLandscape ?? 4;
				_minimalRowsCount = Menu?.GridSetup?.RowsInLandscape ?? 3;
				_rowHeight = (int)(height / _minimalRowsCount);
				_previousHeight = height;
				_previousWidth = width;
				AddDashboardItemsToGrid();
			}
		}
		void AddDashboardItemsToGrid()
		{
			// The column count stays zero until the first size allocation, so a call from the
			// constructor stores templates without laying them out.
			if (_columnsCount <= 0)
			{
				return;
			}

			_grid.Children.Clear();
			_grid.RowDefinitions.Clear();
			_grid.ColumnDefinitions.Clear();

			for (int i = 0; i < _columnsCount; i++)
			{
				_grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			}

			// Rows grow past the minimum only when items overflow: 14 items in 3 columns need
			// ceil(4.67) = 5 rows against a minimum of 4.
			_rowsCount = Math.Max((int)Math.Ceiling(DashboardItemTemplates.Count / (double)_columnsCount), _minimalRowsCount);
			for (int i = 0; i < _rowsCount; i++)
			{
				_grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(_rowHeight, GridUnitType.Absolute) });
			}
			for (int i = 0; i < DashboardItemTemplates.Count; i++)
			{
				// Fills row by row: item 7 with 3 columns goes to row 2, column 1.
				var row = i / _columnsCount;
				var column = i % _columnsCount;

				_grid.Children.Add(DashboardItemTemplates.ElementAt(i), column, row);
			}

			if (_rowsCount > _minimalRowsCount)
			{
				_scrollView.Content = _grid;
				Content = _scrollView;
			}
			else
			{
				_scrollView.Content = null;
				Content = _grid;
			}
		}
	}
}
