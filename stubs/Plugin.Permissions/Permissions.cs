// Stands in for Plugin.Permissions' Android implementation (runtime permission requests). The
// app only hands it the answers the activity gets to a permission request.
using System.Collections.Generic;
using Android.Content.PM;

namespace Plugin.Permissions
{
	/// <summary>The permissions plugin on Android.</summary>
	public class PermissionsImplementation
	{
		readonly Dictionary<string, Permission> _results = new Dictionary<string, Permission>();

		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

		/// <summary>Takes the user's answers to a permission request, one per permission.</summary>
		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			lock (_results)
			{
				for (var i = 0; i < permissions.Length && i < grantResults.Length; i++)
				{
					_results[permissions[i]] = grantResults[i];
				}
			}
		}
	}
}
