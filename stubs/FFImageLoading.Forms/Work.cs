// Stands in for FFImageLoading's FFImageLoading.Work types that the app reaches: the size of a
// loaded picture and the transformation type of CachedImage.Transformations.
namespace FFImageLoading.Work
{
	/// <summary>Facts about a loaded picture.</summary>
	public class ImageInformation
	{
		public ImageInformation(int originalWidth, int originalHeight)
		{
			OriginalWidth = originalWidth;
			OriginalHeight = originalHeight;
		}

		/// <summary>Width in pixels before any downsampling.</summary>
		public int OriginalWidth { get; }

		/// <summary>Height in pixels before any downsampling.</summary>
		public int OriginalHeight { get; }
	}

	/// <summary>A change applied to a picture after loading (circle crop, tint, ...).</summary>
	public interface ITransformation
	{
	}
}
