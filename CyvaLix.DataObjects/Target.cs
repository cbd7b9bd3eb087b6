namespace CyvaLix.DataObjects
{
    /// <summary>
    /// An item that points at a URL: a link, an image or a video.
    /// </summary>
    public class Target : Item
    {
        public string TargetUrl { get; set; }
    }
}
