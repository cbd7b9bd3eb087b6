// Stands in for Plugin.Geolocator (the device's location). The position is the one set in
// GeolocatorStandIn. Without a geocoding service, the address of a position names its
// coordinates: Thoroughfare is the latitude and Locality the longitude, in invariant digits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
	/// <summary>Where the stand-in device is; set by the host and the tests.</summary>
	public static class GeolocatorStandIn
	{
		public static double Latitude { get; set; } = 45.8150;

		public static double Longitude { get; set; } = 15.9819;
	}

	/// <summary>Entry point of the location service.</summary>
	public static class CrossGeolocator
	{
		/// <summary>The location service of the device.</summary>
		public static IGeolocator Current { get; } = new StandInGeolocator();
	}

	/// <summary>Location service reading <see cref="GeolocatorStandIn"/>.</summary>
	internal sealed class StandInGeolocator : IGeolocator
	{
		public bool IsGeolocationEnabled => true;

		public double DesiredAccuracy { get; set; } = 100;

		public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
		{
			return Task.FromResult(new Position
			{
				Latitude = GeolocatorStandIn.Latitude,
				Longitude = GeolocatorStandIn.Longitude
			});
		}

		public Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey = null)
		{
			if (position == null)
			{
				throw new ArgumentNullException(nameof(position));
			}
			var address = new Address
			{
				Thoroughfare = position.Latitude.ToString(CultureInfo.InvariantCulture),
				Locality = position.Longitude.ToString(CultureInfo.InvariantCulture),
				CountryName = string.Empty
			};
			return Task.FromResult<IEnumerable<Address>>(new[] { address });
		}
	}
}

namespace Plugin.Geolocator.Abstractions
{
	/// <summary>The location service.</summary>
	public interface IGeolocator
	{
		/// <summary>True when the device's location services are on.</summary>
		bool IsGeolocationEnabled { get; }

		/// <summary>Wanted accuracy in metres.</summary>
		double DesiredAccuracy { get; set; }

		/// <summary>The device's position now.</summary>
		Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);

		/// <summary>Addresses at a position, best first.</summary>
		Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey = null);
	}

	/// <summary>A position in degrees.</summary>
	public class Position
	{
		public double Latitude { get; set; }

		public double Longitude { get; set; }
	}

	/// <summary>A postal address.</summary>
	public class Address
	{
		/// <summary>Street (and number).</summary>
		public string Thoroughfare { get; set; }

		/// <summary>Town.</summary>
		public string Locality { get; set; }

		public string CountryName { get; set; }
	}
}
