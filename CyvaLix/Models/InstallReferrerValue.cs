namespace CyvaLix.Models
{
	/// <summary>
	/// The install referrer handed over by the platform's referrer receiver. Fields, not
	/// properties: the receiver passes the semaphore by ref to Interlocked.Exchange.
	/// </summary>
	public static class InstallReferrerValue
	{
		/// <summary>
		/// "notyet" until the receiver stores the first referrer.
		/// </summary>
		public static string referrer_global = "notyet";

		/// <summary>
		/// -100 = free, 100 = held by the receiver.
		/// </summary>
		public static int referrer_global_semaphore = -100;
	}
}
