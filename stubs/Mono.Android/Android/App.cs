// Stands in for Xamarin.Android's Android.App types that the app uses: Activity, Service,
// IntentService, the manifest attributes, Notification, NotificationManager and PendingIntent.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    /// <summary>A screen of the app, as Android's Activity.</summary>
    public class Activity : Context
    {
        /// <summary>The intent that started this activity.</summary>
        public Intent Intent { get; set; }

        /// <summary>True once Finish has been called or the system destroyed the activity.</summary>
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState, PersistableBundle outPersistentState)
        {
            OnSaveInstanceState(outState);
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>Called when the user presses back; the default closes the activity.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void Finish()
        {
            IsFinishing = true;
            AndroidSystem.ActivityFinished(this);
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        internal void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }
    }

    /// <summary>A background component, as Android's Service.</summary>
    public abstract class Service : Context
    {
    }

    /// <summary>A service that handles each start intent in turn on a worker thread, as Android's IntentService.</summary>
    public abstract class IntentService : Service
    {
        protected abstract void OnHandleIntent(Intent intent);

        internal void PerformHandleIntent(Intent intent)
        {
            OnHandleIntent(intent);
        }
    }

    /// <summary>Declares an activity in the manifest.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    /// <summary>Declares a service in the manifest.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    /// <summary>Declares the intents a receiver, activity or service accepts.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    /// <summary>Declares a permission the app uses.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class UsesPermissionAttribute : Attribute
    {
        public UsesPermissionAttribute(string name)
        {
        }
    }

    /// <summary>Notification behaviour flags.</summary>
    [Flags]
    public enum NotificationFlags
    {
        AutoCancel = 16,
    }

    /// <summary>A notification in the status bar, as Android's Notification.</summary>
    public class Notification
    {
        public NotificationFlags Flags { get; set; }
        public PendingIntent ContentIntent { get; private set; }
        public string ContentTitle { get; private set; }
        public string ContentText { get; private set; }

        /// <summary>Builds a notification, as Android's Notification.Builder.</summary>
        public class Builder
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.ContentText = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Notification Build()
            {
                return _notification;
            }
        }
    }

    /// <summary>Posts notifications to the status bar, as Android's NotificationManager.</summary>
    public class NotificationManager
    {
        /// <summary>Posts a notification; one with the same id replaces the earlier one.</summary>
        public void Notify(int id, Notification notification)
        {
            AndroidSystem.PostNotification(id, notification);
        }
    }

    /// <summary>How PendingIntent.GetActivity treats an existing pending intent.</summary>
    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000,
    }

    /// <summary>An intent the system sends later on the app's behalf, as Android's PendingIntent.</summary>
    public sealed class PendingIntent
    {
        static readonly Dictionary<(Type, int), PendingIntent> Existing = new Dictionary<(Type, int), PendingIntent>();

        /// <summary>The intent that Send starts (a copy of the one given).</summary>
        Intent _intent;

        PendingIntent(Intent intent)
        {
            _intent = intent;
        }

        /// <summary>Returns the pending intent that starts an activity; with UpdateCurrent an
        /// existing one of the same target and request code gets the new extras.</summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (Existing)
            {
                var key = (intent.Component, requestCode);
                if (Existing.TryGetValue(key, out var pending))
                {
                    if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                        pending._intent = new Intent(intent);
                    return pending;
                }
                pending = new PendingIntent(new Intent(intent));
                Existing[key] = pending;
                return pending;
            }
        }

        /// <summary>Starts the activity, as the system does when the user opens the notification.</summary>
        public void Send()
        {
            AndroidSystem.StartActivity(_intent);
        }
    }
}
