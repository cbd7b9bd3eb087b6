/*
 * Captures the Play Store install referrer broadcast and passes a non-blank referrer to the app
 * through the shared InstallReferrerValue, announcing it only on the first write. Writes are
 * guarded by a spin lock on referrer_global_semaphore. Interlocked.Exchange stores 100, and only
 * the caller that reads back -100 owns the lock; other callers retry every 50 ms. The owner writes
 * the value, then stores -100 again to release the lock. The file also declares app-wide
 * permissions.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System;
using Xamarin.Forms;
using CyvaLix.DataObjects;
using Gcm.Client;
using CyvaLix.Models;
using System.Threading;



[assembly: UsesPermission(Android.Manifest.Permission.Internet)]
[assembly: UsesPermission(Android.Manifest.Permission.AccessWifiState)]
[assembly: UsesPermission(Android.Manifest.Permission.AccessNetworkState)]


[assembly: UsesPermission("android.permission.WAKE_LOCK")]
[assembly: UsesPermission("android.permission.WRITE_SETTINGS")]




namespace CyvaLix.Droid
{
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new string[] { "com.android.vending.INSTALL_REFERRER" })]
    public class MyReferrerReceiver : BroadcastReceiver
    {
        // Static and shared by all instances; each broadcast overwrites it.
        private static string referrer = "";

        public override void OnReceive(Context context, Intent intent)
        {
            referrer = intent.GetStringExtra("referrer");

            // A missing extra becomes an empty string, so Trim does not throw and blank referrers
            // are skipped.
            if (referrer == null)
            {
                referrer = "";
            }
            if (referrer.Trim() != "")
            {
                while (true)
                {
                    // Swaps in the busy marker and reads the previous value in one atomic step.
                    int val = Interlocked.Exchange(ref InstallReferrerValue.referrer_global_semaphore, 100);
                    if (val == -100)
                    {   
                        // The referrer message goes out only on the first write, while the
                        // value still holds the "notyet" marker.
                        if (InstallReferrerValue.referrer_global == "notyet")
                        {
                            InstallReferrerValue.referrer_global = referrer;
                            // Tells "ItemSelected" subscribers to navigate to the referrer
                            // location.
                            MessagingCenter.Send(new Item { ItemType = ItemType.GoToInstallReferrerLocation }, "ItemSelected");
                        }
                        else
                        {
                            InstallReferrerValue.referrer_global = referrer;
                        }

                        // Releases the lock by putting the free marker back.
                        Interlocked.Exchange(ref InstallReferrerValue.referrer_global_semaphore, -100);
                        break;
                    }

                    Thread.Sleep(50);
                }

            }
        }
    }


}
