// Stands in for FFImageLoading's root namespace FFImageLoading, which the app imports but from
// which it calls nothing.
namespace FFImageLoading
{
	/// <summary>The image loading service; the stand-in loads nothing, so it has no members.</summary>
	public static class ImageService
	{
	}
}
