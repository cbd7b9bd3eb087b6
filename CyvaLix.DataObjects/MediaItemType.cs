/*
 * Kinds of full-screen media; values start at 1, so 0 matches no member.
 */
namespace CyvaLix.DataObjects
{
    public enum MediaItemType
    {
        Photo = 1,
        Video = 2,
    }
}
