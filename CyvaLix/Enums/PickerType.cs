/*
 * Picker kinds without explicit values: Month is 0, Year is 1.
 */
namespace CyvaLix.Enums
{
    public enum PickerType
    {
        Month,
        Year
    }
}
