namespace CyvaLix.Interfaces
{
    /// <summary>
    /// The media service for our app
    /// The implementation will be different on Android and iOS
    /// </summary>
    public interface IMediaService
    {
        /// <summary>
        /// Takes encoded image bytes and returns resized bytes; each platform supplies its own
        /// implementation.
        /// </summary>
        byte[] ResizeImage(byte[] imageData, float width, float height);
    }
}
