namespace CyvaLix.DataObjects
{
    /// <summary>
    /// An app connected to the current app; Id is the connected app's Id.
    /// </summary>
    public class AppConnection : AppLink
    {
    }
}
