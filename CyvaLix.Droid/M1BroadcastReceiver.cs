/*
 * Receives GCM push broadcasts and registration results, saves the registration id, and turns
 * incoming push messages into notifications that reopen MainActivity carrying an "action" extra.
 * The receiver class hands the matching intents to PushHandlerService, and both sides use the same
 * SenderIds array. On registration the service stores the id, waits until App.DataService exists,
 * then writes Settings.PnsHandle and announces "PnsHandleChanged". On unregistration or errors it
 * asks MainActivity.Instance, when one exists, to register again.
 */
using System;
using Gcm.Client;
using Android.Content;
using CyvaLix.Helpers;
using Android.App;
using Xamarin.Forms;
using Android.OS;
using CyvaLix.Models;

namespace CyvaLix.Droid
{
	[BroadcastReceiver(Permission = "com.google.android.c2dm.permission.SEND")]
    [IntentFilter(new[] { "com.google.android.c2dm.intent.RECEIVE" }, Categories = new[] { "@PACKAGE_NAME@" })]
	[IntentFilter(new[] { "com.google.android.c2dm.intent.REGISTRATION" }, Categories = new[] { "@PACKAGE_NAME@" })]
	[IntentFilter(new[] { "com.google.android.gcm.intent.RETRY" }, Categories = new[] { "@PACKAGE_NAME@" })]
	public class M1BroadcastReceiver : GcmBroadcastReceiverBase<PushHandlerService>
	{
        // Used both by the service constructor and by MainActivity.RegisterWithGCM, so
        // registration and message handling use the same sender list.
        public static string[] SenderIds = new string[] { "YOUR_GCM_SENDER_ID" };
	}

    [Service]
    public class PushHandlerService : GcmServiceBase
    {
        /// <summary>
        /// Overwritten on every successful registration; only this class can set it.
        /// </summary>
        public static string RegistrationID { get; private set; }
        public PushHandlerService() : base(M1BroadcastReceiver.SenderIds)
        {
        }

        protected override void OnRegistered(Context context, string registrationId)
        {
            RegistrationID = registrationId;
            // Blocks the callback and checks again every 200 ms until the shared App.DataService
            // is set, so the handle is saved and announced only after it exists.
            while (App.DataService == null)
            {
                System.Threading.Tasks.Task.Run(async () => { 
                    await System.Threading.Tasks.Task.Delay(200);
                 }).Wait();
            }
            Settings.PnsHandle = registrationId;
            // Subscribers read the new handle from Settings.PnsHandle; the message itself carries
            // no value.
            MessagingCenter.Send(Xamarin.Forms.Application.Current, "PnsHandleChanged");
        }

        protected override void OnMessage(Context context, Intent intent)
        {
            // A missing intent, extras bundle or key each become an empty string, so the
            // notification never gets null text.
            var title = intent?.Extras?.GetString("title") ?? string.Empty;
            var message = intent?.Extras?.GetString("message") ?? string.Empty;

            var action = intent?.Extras?.GetString("action") ?? string.Empty;
            var notificationId = intent?.Extras?.GetString("notificationId") ?? string.Empty;

            CreateNotification(title, message, action, notificationId);
            
        }

        /// <summary>
        /// The parsed notificationIdParam is both the PendingIntent request code and the
        /// notification id. Pushes with the same id therefore replace each other. For example, "7"
        /// gives 7, while an empty or non-numeric value gives 0, because TryParse writes 0 on
        /// failure.
        /// </summary>
        void CreateNotification(string title, string message, string action, string notificationIdParam)
        {
            var intent = new Intent(this, typeof(MainActivity));
            intent.PutExtra("action", action);
            // Together with MainActivity's SingleTop launch mode, these flags reuse a running
            // activity, which then gets the action in OnNewIntent.
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.AddFlags(ActivityFlags.SingleTop);
            
            int notificationId = 0;

            int.TryParse(notificationIdParam, out notificationId);
            
            // UpdateCurrent replaces the extras of an existing pending intent with the same
            // request code, so a tap delivers the latest action for that id.
            var pendingIntent = PendingIntent.GetActivity(this, notificationId, intent, PendingIntentFlags.UpdateCurrent);

            var notification = new Notification.Builder(this)
                                                   .SetContentIntent(pendingIntent)
                                                   .SetContentTitle(title)
                                                   .SetContentText(message)
                                                   .SetSmallIcon(Resource.Drawable.icon)
                                                   .Build();

            // AutoCancel removes the notification when it is tapped. The plain assignment replaces
            // any flags that Build had set.
            notification.Flags = NotificationFlags.AutoCancel;

            NotificationManager notificationManager = GetSystemService(Context.NotificationService) as NotificationManager;
            notificationManager.Notify(notificationId, notification);

        }
        protected override void OnUnRegistered(Context context, string registrationId)
        {
            // Registers again straight away using the static activity; when MainActivity has not
            // been created in this process, its OnCreate registers instead.
            MainActivity.Instance?.RegisterWithGCM();
        }


        //When registration to GCM fails
        protected override bool OnRecoverableError(Context context, string errorId)
        {
            //Try again i.e register for GCM again
            MainActivity.Instance?.RegisterWithGCM();
            // The base result is passed back to the GCM client unchanged.
            return base.OnRecoverableError(context, errorId);
        }

        /// <summary>
        /// Non-recoverable errors also start a new registration attempt if an activity instance
        /// exists.
        /// </summary>
        protected override void OnError(Context context, string errorId)
        {
            MainActivity.Instance?.RegisterWithGCM();
        }
    }
}
