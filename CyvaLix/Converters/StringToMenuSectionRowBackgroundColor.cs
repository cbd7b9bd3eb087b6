namespace CyvaLix.Converters
{
	/// <summary>
	/// Turns the hex colour text of a side-menu section row into a Color; a blank or missing text
	/// gives Color.Default.
	/// </summary>
	public class StringToMenuSectionRowBackgroundColor : StringToRowBackgroundColor
	{
	}
}
