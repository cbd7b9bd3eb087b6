// Stands in for FFImageLoading.Transformations (picture transformations of CachedImage). The
// stand-in CachedImage loads no pixels, so a transformation changes nothing.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
	/// <summary>Crops the picture to a circle.</summary>
	public class CircleTransformation : ITransformation
	{
	}

	/// <summary>Tints the picture with a color (components 0-255).</summary>
	public class TintTransformation : ITransformation
	{
		public TintTransformation(int r, int g, int b, int a)
		{
		}

		/// <summary>True: every opaque pixel takes the tint color itself.</summary>
		public bool EnableSolidColor { get; set; }
	}
}
