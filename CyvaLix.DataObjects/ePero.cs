namespace CyvaLix.DataObjects
{
    /// <summary>
    /// A document waiting for the user's signature; a GDPR row with the same advert columns.
    /// </summary>
    public class ePero : GDPRUser
    {
    }
}
