/*
 * Lays out an article's image and video items as tappable cells in a scrolling grid. Tapping a
 * cell opens the carousel page at that item. SetItems builds one MediaItemCell per item, and the
 * grid is rebuilt from those cells both then and on each real size change. Portrait uses 3 columns
 * and landscape 4, with rows sized so that 4 or 3 of them fill the page height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using CyvaLix.Cells;
using CyvaLix.DataObjects;

namespace CyvaLix.Pages.ArticlePages
{
    public class ArticleGalleryPage : ContentPage
    {
        /// <summary>
        /// The last size that OnSizeAllocated handled, kept so repeated calls with the same size
        /// can be skipped.
        /// </summary>
        double _previousHeight;
        double _previousWidth;

        int _rowsCount;
        /// <summary>
        /// Absolute row height taken from the page height. It is 0 until the first size allocation.
        /// </summary>
        double _rowHeight;

        int _columnsCount = 3;
        int _minimalRowsCount = 4;


        public List<MediaItemCell> MediaItemCells { get; set; } = new List<MediaItemCell>();
        private readonly ArticleFull _article;
        private List<Item> _items;


        private Grid _grid;
        private ScrollView _scrollView;

        public ArticleGalleryPage(ArticleFull item, List<Item> items)
        {
            Title = item.GalleryPageTitle;
            Icon = Device.OnPlatform("ic_photo_library.png", "", "");

            _article = item;
            _items = items;

            _grid = new Grid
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
            _scrollView = new ScrollView { BackgroundColor = Color.Transparent, Content = _grid };


            SetItems(items);

            Content = _scrollView;
        }

        public void SetItems(List<Item> items)
        {
            // Clearing first makes repeated calls replace the cells instead of appending. A null
            // list leaves the cell list empty but returns before the grid is rebuilt.
            MediaItemCells.Clear();

            if(items == null)
                return;

            foreach (var i in items)
            {
                var cell = new MediaItemCell
                {
                    BindingContext = i
                };

                cell.TapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;

                MediaItemCells.Add(cell);
            }

            AddDashboardItemsToGrid();
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var mic = sender as MediaItemCell;

            if (mic == null)
                return;
            
            var i = mic.BindingContext as Item;
            if (i == null)
                return;

            // The index is looked up in the list given to the constructor, so the carousel opens
            // on the tapped item. It is -1 if the item is not in that list.
            var position = _items.IndexOf(i);

            // The carousel page is not pushed here. It is sent with this page as sender under
            // "PushNewPage", leaving navigation to whatever subscribes.
            MessagingCenter.Send<ContentPage, object>(this, "PushNewPage", new ArticleGalleryCarouselPage(_items, position));

        }


        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Sizes within 0.1 of the last handled size in both dimensions cause no grid rebuild.
            if (Math.Abs(_previousHeight - height) < 0.1 && Math.Abs(_previousWidth - width) < 0.1)
                return;

            if (height > width)
            {
                _columnsCount = 3;
                _minimalRowsCount = 4;

                // For example, a portrait page 600 high gives 600 / 4 = 150 per row, so four rows
                // fill it. The cast drops any fraction.
                _rowHeight = (int)(height / _minimalRowsCount);

                _previousHeight = height;
                _previousWidth = width;

                AddDashboardItemsToGrid();
            }
            else
            {
                _columnsCount = 4;
                _minimalRowsCount = 3;

                _rowHeight = (int)(height / _minimalRowsCount);

                _previousHeight = height;
                _previousWidth = width;

                AddDashboardItemsToGrid();
            }
        }


        private void AddDashboardItemsToGrid()
        {
            _grid.Children.Clear();
            _grid.RowDefinitions.Clear();
            _grid.ColumnDefinitions.Clear();

            for (var i = 0; i < _columnsCount; i++)
            {
                _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            // At least _minimalRowsCount rows are created even for few items. For example, 7 items
            // in 3 columns give ceil(7/3) = 3, which is raised to 4.
            _rowsCount = Math.Max((int)Math.Ceiling(((double)MediaItemCells.Count) / ((double)_columnsCount)), _minimalRowsCount);

            for (var i = 0; i < _rowsCount; i++)
            {
                _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(_rowHeight) });
            }

            for (var i = 0; i < MediaItemCells.Count; i++)
            {
                // Cells fill row by row. With 3 columns, item 4 goes to row 1, column 1.
                var row = i / _columnsCount;
                var column = i % _columnsCount;

                _grid.Children.Add(MediaItemCells.ElementAt(i), column, row);
            }
        }
    }
}
