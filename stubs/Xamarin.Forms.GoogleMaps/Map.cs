// Stands in for Xamarin.Forms.GoogleMaps' Map and its overlays. Nothing is drawn: the map keeps
// its pins, lines, areas, circles and the region it was moved to, for the text host to draw, and
// the host clicks a pin through SendPinClicked.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Xamarin.Forms.GoogleMaps
{
	/// <summary>A map view.</summary>
	public class Map : View
	{
		public bool HasScrollEnabled { get; set; }

		public bool HasZoomEnabled { get; set; }

		/// <summary>True: the user's own location is marked.</summary>
		public bool IsShowingUser { get; set; }

		public MapType MapType { get; set; }

		public IList<Pin> Pins { get; } = new List<Pin>();

		public IList<Polyline> Polylines { get; } = new List<Polyline>();

		public IList<Polygon> Polygons { get; } = new List<Polygon>();

		public IList<Circle> Circles { get; } = new List<Circle>();

		/// <summary>The region last moved to; null before the first move.</summary>
		public MapSpan Region { get; private set; }

		/// <summary>Shows the given region.</summary>
		public void MoveToRegion(MapSpan mapSpan, bool animate = true)
		{
			Region = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
		}

		/// <summary>Clicks a pin of this map, as the user's tap does.</summary>
		public void SendPinClicked(Pin pin)
		{
			if (!Pins.Contains(pin))
			{
				throw new ArgumentException("The pin is not on this map.", nameof(pin));
			}
			pin.SendClicked();
		}
	}

	/// <summary>How the map is drawn.</summary>
	public enum MapType
	{
		Hybrid
	}

	/// <summary>Kind of a pin.</summary>
	public enum PinType
	{
		Generic
	}

	/// <summary>A marker on the map.</summary>
	public class Pin : BindableObject
	{
		public Position Position { get; set; }

		public string Label { get; set; }

		public string Address { get; set; }

		public PinType Type { get; set; }

		/// <summary>Marker image; null for the default marker.</summary>
		public BitmapDescriptor Icon { get; set; }

		/// <summary>Raised when the user clicks the pin.</summary>
		public event EventHandler Clicked;

		internal void SendClicked()
		{
			Clicked?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>Image of a marker (nothing is drawn, so it holds no image).</summary>
	public sealed class BitmapDescriptor
	{
		internal BitmapDescriptor()
		{
		}
	}

	/// <summary>Makes marker images.</summary>
	public static class BitmapDescriptorFactory
	{
		/// <summary>The default marker shape in the given color.</summary>
		public static BitmapDescriptor DefaultMarker(Color color)
		{
			return new BitmapDescriptor();
		}
	}

	/// <summary>A line through positions.</summary>
	public class Polyline
	{
		public float StrokeWidth { get; set; }

		public Color StrokeColor { get; set; }

		public IList<Position> Positions { get; } = new List<Position>();
	}

	/// <summary>An area bounded by positions.</summary>
	public class Polygon
	{
		public float StrokeWidth { get; set; }

		public Color StrokeColor { get; set; }

		public Color FillColor { get; set; }

		/// <summary>True: clicks on the area are reported.</summary>
		public bool IsClickable { get; set; }

		public IList<Position> Positions { get; } = new List<Position>();
	}

	/// <summary>A circle around a position.</summary>
	public class Circle
	{
		public float StrokeWidth { get; set; }

		public Color StrokeColor { get; set; }

		public Color FillColor { get; set; }

		public Position Center { get; set; }

		public Distance Radius { get; set; }
	}
}
