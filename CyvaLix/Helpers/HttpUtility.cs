using System;
using System.Collections.Generic;

namespace CyvaLix.Helpers
{
	/// <summary>
	/// Reads the name=value pairs of a URL query.
	/// </summary>
	public static class HttpUtility
	{
		/// <summary>
		/// Parses a query such as Uri.Query ("?a=1&amp;b=2", the leading "?" is optional) into its
		/// decoded pairs; names ignore letter case, and a repeated name keeps its last value.
		/// </summary>
		public static IDictionary<string, string> ParseQueryString(string query)
		{
			var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (string.IsNullOrEmpty(query))
				return result;

			foreach (var pair in query.TrimStart('?').Split('&'))
			{
				if (pair.Length == 0)
					continue;

				var eq = pair.IndexOf('=');
				var name = eq < 0 ? pair : pair.Substring(0, eq);
				var value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
				result[Decode(name)] = Decode(value);
			}

			return result;
		}

		static string Decode(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}
	}
}
