namespace CyvaLix.Converters
{
	/// <summary>
	/// Turns a row's hex text colour into a Color; a blank or missing text gives Color.Default,
	/// the platform's text colour.
	/// </summary>
	public class StringToTextColorConverter : StringToRowBackgroundColor
	{
	}
}
