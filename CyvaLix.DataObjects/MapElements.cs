using System.Collections.Generic;

namespace CyvaLix.DataObjects
{
    /// <summary>
    /// Common base of the elements an article draws on its map.
    /// </summary>
    public class MapElementDTO
    {
    }

    /// <summary>
    /// A point on the map.
    /// </summary>
    public class PositionDTO
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    /// <summary>
    /// A map pin; PinColor is a hex colour.
    /// </summary>
    public class PinDTO : MapElementDTO
    {
        public PositionDTO Position { get; set; }

        public string Address { get; set; }

        public string Label { get; set; }

        public string PinColor { get; set; }
    }

    /// <summary>
    /// An open line through its vertices.
    /// </summary>
    public class PolylineDTO : MapElementDTO
    {
        public double StrokeWidth { get; set; }

        public string StrokeColor { get; set; }

        public List<PositionDTO> Vertices { get; set; }
    }

    /// <summary>
    /// A closed, filled shape through its vertices.
    /// </summary>
    public class PolygonDTO : MapElementDTO
    {
        public double StrokeWidth { get; set; }

        public string StrokeColor { get; set; }

        public string FillColor { get; set; }

        public List<PositionDTO> Vertices { get; set; }
    }

    /// <summary>
    /// A circle; Radius is in kilometres.
    /// </summary>
    public class CircleDTO : MapElementDTO
    {
        public PositionDTO Center { get; set; }

        public double Radius { get; set; }

        public double StrokeWidth { get; set; }

        public string StrokeColor { get; set; }

        public string FillColor { get; set; }
    }
}
