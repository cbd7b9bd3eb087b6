using System;

namespace CyvaLix.Models
{
	/// <summary>
	/// One bid on an auction; Detail is the line shown under the amount (who bid, and when).
	/// </summary>
	public class BidDto
	{
		public double Amount { get; set; }

		public string Detail { get; set; }

		public DateTimeOffset BidAt { get; set; }
	}
}
