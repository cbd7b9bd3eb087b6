/*
 * Whether a menu lays out its children as a list or a grid.
 */
namespace CyvaLix.DataObjects
{
    public enum MenuDisplayType
    {
        List,
        Grid
    }
}
