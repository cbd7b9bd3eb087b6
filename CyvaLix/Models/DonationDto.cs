using System;

namespace CyvaLix.Models
{
	/// <summary>
	/// One donation to an auction; Detail is the line shown under the amount (who gave, and when).
	/// </summary>
	public class DonationDto
	{
		public double Amount { get; set; }

		public string Detail { get; set; }

		public DateTimeOffset DonatedAt { get; set; }
	}
}
