// Stands in for Xamarin.Forms.GoogleMaps' geographic types (Position, Distance, MapSpan) and its
// Geocoder. Without a geocoding service the geocoder understands coordinates as text: an address
// "45.8150, 15.9819" (latitude, longitude, then anything) gives that position, and a position
// gives back such a text. Other addresses give no positions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
	/// <summary>A point on the earth in degrees.</summary>
	public struct Position
	{
		public Position(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; }

		public double Longitude { get; }
	}

	/// <summary>A length on the earth.</summary>
	public struct Distance
	{
		public Distance(double meters)
		{
			Meters = meters;
		}

		public double Meters { get; }

		public static Distance FromKilometers(double kilometers)
		{
			return new Distance(kilometers * 1000);
		}
	}

	/// <summary>A region of the map: a center and a radius.</summary>
	public sealed class MapSpan
	{
		MapSpan(Position center, Distance radius)
		{
			Center = center;
			Radius = radius;
		}

		public Position Center { get; }

		public Distance Radius { get; }

		public static MapSpan FromCenterAndRadius(Position center, Distance radius)
		{
			return new MapSpan(center, radius);
		}
	}

	/// <summary>Turns addresses into positions and back.</summary>
	public class Geocoder
	{
		/// <summary>The address of a position: its coordinates as "latitude, longitude".</summary>
		public Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position)
		{
			string address = string.Format(CultureInfo.InvariantCulture, "{0}, {1}", position.Latitude, position.Longitude);
			return Task.FromResult<IEnumerable<string>>(new[] { address });
		}

		/// <summary>
		/// The position of an address that starts with "latitude, longitude"; none for any other.
		/// </summary>
		public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
		{
			var positions = new List<Position>();
			string[] parts = (address ?? string.Empty).Split(',');
			if (parts.Length >= 2
				&& double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double latitude)
				&& double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double longitude)
				&& Math.Abs(latitude) <= 90 && Math.Abs(longitude) <= 180)
			{
				positions.Add(new Position(latitude, longitude));
			}
			return Task.FromResult<IEnumerable<Position>>(positions);
		}
	}
}
