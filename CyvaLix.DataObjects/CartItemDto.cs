namespace CyvaLix.DataObjects
{
    /// <summary>
    /// What kind of cart entry: a purchase of an article or a donation.
    /// </summary>
    public enum CartItemType
    {
        Regular,
        Donation
    }

    /// <summary>
    /// One cart entry: a quantity of an article, or a donation of an amount.
    /// </summary>
    public class CartItemDto
    {
        public int ItemId { get; set; }

        public double Quantity { get; set; }

        public double Amount { get; set; }

        public string Currency { get; set; }

        public CartItemType CartItemType { get; set; }
    }
}
