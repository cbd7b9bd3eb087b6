using System;
using System.IO;

namespace CyvaLix.Helpers
{
	/// <summary>
	/// App settings: the push handle, kept in a file of the user's app data folder so it lasts
	/// across runs, and the API base URL, read from the environment variable CYVALIX_API_URL.
	/// </summary>
	public static class Settings
	{
		const string DefaultApiBaseUrl = "http://127.0.0.1:5080";

		static readonly object _lock = new object();

		/// <summary>
		/// Base URL of the API server (also the billing service), without a trailing slash.
		/// </summary>
		public static string ApiBaseUrl
		{
			get
			{
				var url = Environment.GetEnvironmentVariable("CYVALIX_API_URL");
				return (string.IsNullOrWhiteSpace(url) ? DefaultApiBaseUrl : url.Trim()).TrimEnd('/');
			}
		}

		/// <summary>
		/// The push notification handle the platform registered; null until one is set.
		/// </summary>
		public static string PnsHandle
		{
			get { return GetValue("PnsHandle"); }
			set { SetValue("PnsHandle", value); }
		}

		static string SettingsFolder
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CyvaLix", "settings"); }
		}

		static string GetValue(string key)
		{
			lock (_lock)
			{
				var path = Path.Combine(SettingsFolder, key);
				return File.Exists(path) ? File.ReadAllText(path) : null;
			}
		}

		static void SetValue(string key, string value)
		{
			lock (_lock)
			{
				var path = Path.Combine(SettingsFolder, key);
				if (value == null)
				{
					if (File.Exists(path))
						File.Delete(path);
					return;
				}
				Directory.CreateDirectory(SettingsFolder);
				File.WriteAllText(path, value);
			}
		}
	}
}
