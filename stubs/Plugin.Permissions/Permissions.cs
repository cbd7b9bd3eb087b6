// Stands in for Plugin.Permissions' Android implementation (runtime permission requests). The
// app only hands it the answers the activity gets to a permission request.
using Android.Content.PM;

namespace Plugin.Permissions
{
	/// <summary>The permissions plugin on Android.</summary>
	public class PermissionsImplementation
	{
		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

		/// <summary>Takes the user's answers to a permission request; the app asks for no
		/// permission at run time, so there are none to keep.</summary>
		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
		}
	}
}
