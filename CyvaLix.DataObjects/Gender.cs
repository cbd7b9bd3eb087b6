namespace CyvaLix.DataObjects
{
    /// <summary>
    /// The values are the positions in App.Genders and in the gender picker.
    /// </summary>
    public enum Gender
    {
        NotSpecified = 0,
        Female = 1,
        Male = 2
    }
}
