namespace CyvaLix.DataObjects
{
    /// <summary>
    /// A checkout: the total to pay, the card token and, once charged, the outcome.
    /// </summary>
    public class TransactionDetails
    {
        public string Currency { get; set; }

        public long TotalPriceInSmallestCurrencyUnit { get; set; }

        /// <summary>
        /// Smallest currency units per unit, e.g. 100 cents per euro.
        /// </summary>
        public int PriceDivider { get; set; }

        public string TokenId { get; set; }

        /// <summary>
        /// Null until the charge was attempted.
        /// </summary>
        public bool? TransactionCompletedSuccesfully { get; set; }

        public string FailureMessage { get; set; }
    }
}
