using System;

namespace CyvaLix.Models
{
	/// <summary>
	/// What a bid or a donation sends: the auction, the amount and the user who gives it.
	/// </summary>
	public class NewBid
	{
		public Guid AuctionId { get; set; }

		public double Amount { get; set; }

		public int UserId { get; set; }
	}
}
