// Stands in for Splat.Drawing's IBitmap and BitmapLoader: a bitmap here is the name of the
// resource it was loaded from; no pixels are decoded.
using System;
using System.Threading.Tasks;

namespace Splat
{
	/// <summary>A loaded image.</summary>
	public interface IBitmap
	{
	}

	/// <summary>Loads images.</summary>
	public interface IBitmapLoader
	{
		/// <summary>Loads the app resource named <paramref name="source"/>.</summary>
		Task<IBitmap> LoadFromResource(string source, float? desiredWidth, float? desiredHeight);
	}

	/// <summary>The loader of the running platform.</summary>
	public static class BitmapLoader
	{
		/// <summary>The loader in use.</summary>
		public static IBitmapLoader Current { get; set; } = new ResourceBitmapLoader();
	}

	/// <summary>A bitmap known by its resource name.</summary>
	internal sealed class ResourceBitmap : IBitmap
	{
		public ResourceBitmap(string source)
		{
			Source = source;
		}

		public string Source { get; }

		public override string ToString() => Source;
	}

	/// <summary>Hands out bitmaps by resource name.</summary>
	internal sealed class ResourceBitmapLoader : IBitmapLoader
	{
		public Task<IBitmap> LoadFromResource(string source, float? desiredWidth, float? desiredHeight)
		{
			if (string.IsNullOrWhiteSpace(source))
			{
				throw new ArgumentException("A resource name is required.", nameof(source));
			}
			return Task.FromResult<IBitmap>(new ResourceBitmap(source));
		}
	}
}
