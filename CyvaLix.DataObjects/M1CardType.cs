/*
 * Kinds of business card that M1Card.M1CardType can hold.
 */
namespace CyvaLix.DataObjects
{
    public enum M1CardType
    {
        MyCard,
        SentCard,
        ReceivedCard,
        Individual
    }
}
