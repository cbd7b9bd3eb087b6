// Stands in for the Gcm.Client component (Google Cloud Messaging for Xamarin.Android): device
// registration, the broadcast receiver base that hands GCM intents to the app's service, and
// the service base that dispatches them to OnRegistered / OnMessage / OnError.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;

namespace Gcm.Client
{
    /// <summary>Registers the device for push messages.</summary>
    public static class GcmClient
    {
        public const string RegistrationAction = "com.google.android.c2dm.intent.REGISTRATION";
        public const string MessageAction = "com.google.android.c2dm.intent.RECEIVE";
        public const string SendPermission = "com.google.android.c2dm.permission.SEND";

        /// <summary>Checks the device can receive push messages (the stand-in phone always can).</summary>
        public static void CheckDevice(Context context)
        {
        }

        /// <summary>Checks the app declares a receiver for GCM registrations and messages,
        /// guarded by the GCM send permission.</summary>
        public static void CheckManifest(Context context)
        {
            foreach (var action in new[] { RegistrationAction, MessageAction })
            {
                var declared = AndroidSystem.ReceiversOf(action).Any(t => t.GetCustomAttribute<BroadcastReceiverAttribute>().Permission == SendPermission);
                if (!declared)
                    throw new InvalidOperationException("No receiver with permission " + SendPermission + " handles " + action + ".");
            }
        }

        /// <summary>Asks GCM for a registration id: a moment later, on a background thread, GCM
        /// broadcasts a new handle, which the app's receiver hands to its service's OnRegistered.</summary>
        public static void Register(Context context, params string[] senderIds)
        {
            if (senderIds == null || senderIds.Length == 0)
                throw new ArgumentException("No sender id.", nameof(senderIds));
            new Thread(() =>
            {
                Thread.Sleep(100);
                var intent = new Intent(RegistrationAction);
                intent.PutExtra("registration_id", "gcm-" + Guid.NewGuid().ToString("N"));
                AndroidSystem.SendBroadcast(intent);
            }) { IsBackground = true, Name = "gcm" }.Start();
        }
    }

    /// <summary>Receives GCM broadcasts and starts the app's GCM service with them.</summary>
    public abstract class GcmBroadcastReceiverBase<TService> : BroadcastReceiver where TService : GcmServiceBase
    {
        public override void OnReceive(Context context, Intent intent)
        {
            AndroidSystem.StartService(new Intent(intent) { Component = typeof(TService) });
        }
    }

    /// <summary>The app's GCM service: each GCM intent is handled on the service's worker thread.</summary>
    public abstract class GcmServiceBase : IntentService
    {
        protected GcmServiceBase(params string[] senderIds)
        {
        }

        protected override void OnHandleIntent(Intent intent)
        {
            var context = AndroidSystem.ApplicationContext;
            if (intent.Action == GcmClient.RegistrationAction)
            {
                var error = intent.GetStringExtra("error");
                var unregistered = intent.GetStringExtra("unregistered");
                if (error != null)
                {
                    if (!OnRecoverableError(context, error))
                        OnError(context, error);
                }
                else if (unregistered != null)
                    OnUnRegistered(context, unregistered);
                else
                    OnRegistered(context, intent.GetStringExtra("registration_id"));
            }
            else if (intent.Action == GcmClient.MessageAction)
                OnMessage(context, intent);
        }

        protected abstract void OnRegistered(Context context, string registrationId);

        protected abstract void OnUnRegistered(Context context, string registrationId);

        protected abstract void OnMessage(Context context, Intent intent);

        protected abstract void OnError(Context context, string errorId);

        /// <summary>Returns true to retry; the default gives up, so OnError follows.</summary>
        protected virtual bool OnRecoverableError(Context context, string errorId)
        {
            return false;
        }
    }
}
