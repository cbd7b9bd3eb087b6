namespace CyvaLix.DataObjects
{
    /// <summary>
    /// A photo or video shown full screen.
    /// </summary>
    public class MediaItem
    {
        public string MediaUrl { get; set; }
    }
}
