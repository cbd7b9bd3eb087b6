/*
 * Photo or video kind; numbering starts at 1, leaving 0 unnamed.
 */
namespace CyvaLix.Enums
{
    public enum MediaItemType
    {
        Photo = 1,
        Video = 2
    }
}
