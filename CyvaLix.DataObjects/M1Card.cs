/*
 * Business card item with contact fields; HasAddress, HasPhoneNumber and HasEmailAddress are each
 * true only when their field holds non-whitespace text.
 */
namespace CyvaLix.DataObjects
{
    /// <summary>
    /// A business card; TargetUrl is the card's web page.
    /// </summary>
    public class M1Card : Target
    {
        public string FullName { get; set; }

        public string CompanyName { get; set; }

        public string JobTitle { get; set; }

        public string PhoneNumber { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Address is inherited from Item, so null, empty or whitespace-only text there counts as
        /// no address.
        /// </summary>
        public bool HasAddress => !string.IsNullOrWhiteSpace(Address);

        public bool HasPhoneNumber => !string.IsNullOrWhiteSpace(PhoneNumber);

        public bool HasEmailAddress => !string.IsNullOrWhiteSpace(Email);

        public M1CardType M1CardType { get; set; }
    }
}
