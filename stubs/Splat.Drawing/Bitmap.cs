// Stands in for Splat.Drawing's IBitmap and BitmapLoader: loading a resource decodes no pixels,
// so a bitmap here holds nothing.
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

	/// <summary>A bitmap loaded from a resource; it holds no pixels.</summary>
	internal sealed class ResourceBitmap : IBitmap
	{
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
			return Task.FromResult<IBitmap>(new ResourceBitmap());
		}
	}
}
