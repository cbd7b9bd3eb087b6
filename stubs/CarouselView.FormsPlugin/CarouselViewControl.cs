// Stands in for CarouselView.FormsPlugin's CarouselViewControl (a swiping pager). It shows the
// item at Position through ItemTemplate as its Content; the host swipes by setting Position.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
	/// <summary>Direction the pages swipe in.</summary>
	public enum CarouselViewOrientation
	{
		Horizontal
	}

	/// <summary>Pages through ItemsSource, one item at a time.</summary>
	public class CarouselViewControl : ContentView
	{
		IEnumerable _itemsSource;
		DataTemplate _itemTemplate;
		int _position;

		/// <summary>The items to page through.</summary>
		public IEnumerable ItemsSource
		{
			get { return _itemsSource; }
			set { _itemsSource = value; ShowCurrent(); }
		}

		/// <summary>Template of the view of one item.</summary>
		public DataTemplate ItemTemplate
		{
			get { return _itemTemplate; }
			set { _itemTemplate = value; ShowCurrent(); }
		}

		/// <summary>Index of the item shown.</summary>
		public int Position
		{
			get { return _position; }
			set { _position = value; ShowCurrent(); }
		}

		/// <summary>Space between pages.</summary>
		public int InterPageSpacing { get; set; }

		public CarouselViewOrientation Orientation { get; set; }

		/// <summary>True: dots show the position.</summary>
		public bool ShowIndicators { get; set; }

		/// <summary>Makes the view of the item at Position the Content; none when out of range.</summary>
		void ShowCurrent()
		{
			object item = _itemsSource?.Cast<object>().ElementAtOrDefault(_position);
			if (item == null || _itemTemplate == null)
			{
				Content = null;
				return;
			}
			var view = (View)_itemTemplate.CreateContent();
			view.BindingContext = item;
			Content = view;
		}
	}
}
