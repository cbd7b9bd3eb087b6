// Stands in for Xamarin.Insights (the crash and error reporting service): a report is written
// to standard error instead of being sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin
{
	/// <summary>
	/// Error reports of the app; each report goes to standard error as one block.
	/// </summary>
	public static class Insights
	{
		/// <summary>How serious a reported error is.</summary>
		public enum Severity
		{
			Warning,
			Error
		}

		/// <summary>Reports an exception with extra data such as the class and method.</summary>
		public static void Report(Exception exception = null, IDictionary<string, string> extraData = null, Severity warningLevel = Severity.Warning)
		{
			string data = extraData == null
				? string.Empty
				: string.Join(", ", extraData.Select(x => $"{x.Key}={x.Value}"));
			Console.Error.WriteLine($"[Insights {warningLevel}] {data}{Environment.NewLine}{exception}");
		}
	}
}
