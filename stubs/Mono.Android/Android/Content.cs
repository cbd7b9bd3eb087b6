// Stands in for Xamarin.Android's Android.Content types that the app uses: Context, Intent,
// ActivityFlags, BroadcastReceiver and the BroadcastReceiver attribute, and Android.Content.PM's
// LaunchMode, ConfigChanges and Permission.
using System;
using Android.OS;

namespace Android.Content
{
    /// <summary>Access to the system, as Android's Context.</summary>
    public abstract class Context
    {
        public const string NotificationService = "notification";

        /// <summary>Returns the system service of that name (only the notification manager here).</summary>
        public virtual object GetSystemService(string name)
        {
            return name == NotificationService ? Android.App.AndroidSystem.NotificationManager : null;
        }
    }

    /// <summary>Flags that say how an intent starts an activity.</summary>
    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        SingleTop = 0x20000000,
    }

    /// <summary>A message to start an activity or service or to deliver a broadcast, as Android's Intent.</summary>
    public class Intent
    {
        Bundle _extras;

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(Intent other)
        {
            Action = other.Action;
            Component = other.Component;
            Flags = other.Flags;
            if (other._extras != null)
                _extras = new Bundle(other._extras);
        }

        /// <summary>The action a broadcast or filter names, e.g. com.android.vending.INSTALL_REFERRER.</summary>
        public string Action { get; set; }

        /// <summary>The class (activity, service) the intent targets, if explicit.</summary>
        public Type Component { get; set; }

        public ActivityFlags Flags { get; set; }

        /// <summary>The extras, or null when none were put.</summary>
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        public Intent PutExtra(string name, string value)
        {
            if (_extras == null)
                _extras = new Bundle();
            _extras.PutString(name, value);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return _extras?.GetString(name);
        }
    }

    /// <summary>Receives broadcast intents, as Android's BroadcastReceiver.</summary>
    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>Declares a broadcast receiver in the manifest.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Permission { get; set; }
    }
}

namespace Android.Content.PM
{
    /// <summary>How an activity is launched.</summary>
    public enum LaunchMode
    {
        SingleTop = 1,
    }

    /// <summary>Configuration changes an activity handles itself.</summary>
    [Flags]
    public enum ConfigChanges
    {
        KeyboardHidden = 0x20,
        Orientation = 0x80,
    }

    /// <summary>The result of a permission request.</summary>
    public enum Permission
    {
    }
}
