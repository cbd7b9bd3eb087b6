/*
 * Hosts the Xamarin.Forms app on Android: it sets up the plugins, loads App and registers with
 * GCM. A push action arrives either in the launching intent or, for a running activity, through
 * OnNewIntent. The action is kept in _lastReceivedAction and sent again every 500 ms as
 * "PushMessageWithActionReceived" until NavigationService sends "PushMessageActionHandled", which
 * clears it and stops the timer. Instance lets the push service trigger re-registration.
 * Exceptions from saving state are reported to Insights instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidHUD;
using CarouselView.FormsPlugin.Android;
using ZXing.Net.Mobile.Forms.Android;
using FFImageLoading.Forms.Platform;
using Gcm.Client;
using CyvaLix.DataObjects;
using CyvaLix.Helpers;
using CyvaLix.Models;
using CyvaLix.Services;
using CyvaLix.Views;
using Plugin.Permissions;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.GoogleMaps.Android;

namespace CyvaLix.Droid
{
    /// <summary>
    /// SingleTop makes notification taps reach OnNewIntent on an existing instance instead of
    /// stacking a new activity.
    /// </summary>
    [Activity(Label = "Blue Anchor", Theme = "@style/AppTheme", LaunchMode = LaunchMode.SingleTop, MainLauncher = false, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Set on each OnCreate, so it holds the most recently created activity.
        /// </summary>
        public static MainActivity Instance;

        /// <summary>
        /// An empty value means no action is pending; the timer handler stops the timer when it
        /// sees an empty value.
        /// </summary>
        private string _lastReceivedAction = string.Empty;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not on the UI thread.
        /// </summary>
        readonly Timer _timer = new Timer { Enabled = false, Interval = 500 };

        protected override void OnCreate(Bundle bundle)
        {
            Instance = this;
            _timer.Elapsed += _timer_Elapsed;

            // The subscription is made before the launch action is read, so a handled message can
            // stop the repeats.
            MessagingCenter.Subscribe<NavigationService>(this, "PushMessageActionHandled", navigationService =>
             {
                 _lastReceivedAction = string.Empty;
                 _timer.Stop();
             });

                // The action is read from the launching intent; a blank or missing action starts
                // no timer.
                var action = this.Intent?.Extras?.GetString("action") ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(action))
            {
                _lastReceivedAction = action;
                _timer.Start();
            }

            // These layouts are set before base.OnCreate, which FormsAppCompatActivity uses when
            // it builds its views.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(bundle);

            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            CachedImageRenderer.Init(true);
            UserDialogs.Init(this);
            Xamarin.Forms.Forms.Init(this, bundle);
            CarouselViewRenderer.Init();
            FormsGoogleMaps.Init(this, bundle);

            LoadApplication(new App());

            // Assigned after LoadApplication, so code that runs inside App's constructor does not
            // see this value.
            App.BaseUrl = "file:///android_asset/";

            // Runs on every creation; the result arrives in PushHandlerService.OnRegistered or its
            // error callbacks.
            RegisterWithGCM();

        }

        /// <summary>
        /// Sends the same action on each tick until it is cleared. For example, an action received
        /// at 0 ms is sent at about 500, 1000 and 1500 ms until the handled message arrives. The
        /// else branch stops a timer that is still running after the action was cleared.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_lastReceivedAction))
                MessagingCenter.Send(new Item(), "PushMessageWithActionReceived", _lastReceivedAction);
            else
                _timer.Stop();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwards the result to Plugin.Permissions so its pending permission requests
            // complete.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Exceptions from the base save are reported as warnings and not rethrown.
            try
            {
                base.OnSaveInstanceState(outState);
            }
            catch (Exception e)
            {

                var props = new Dictionary<string, string> {
                    { "Class", "MainActivity" },
                    { "Method", "OnSaveInstanceState(Bundle outState)" }
                };
                Insights.Report(e, props, Insights.Severity.Warning);
            }
        }

        public override void OnSaveInstanceState(Bundle outState, PersistableBundle outPersistentState)
        {
            try
            {
                base.OnSaveInstanceState(outState, outPersistentState);
            }
            catch (Exception e)
            {

                var props = new Dictionary<string, string> {
                    { "Class", "MainActivity" },
                    { "Method", "OnSaveInstanceState(Bundle outState, PersistableBundle outPersistentState)" }
                };
                Insights.Report(e, props, Insights.Severity.Warning);
            }
        }

        /// <summary>
        /// A null intent or blank action is ignored. Otherwise the new action replaces any pending
        /// one and the timer starts.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            if (intent != null)
            {
                var action = intent?.Extras?.GetString("action") ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(action))
                {
                    _lastReceivedAction = action;
                    _timer.Start();
                }
            }





        } 
        /// <summary>
        /// Checks the device and the manifest, then registers. Any exception is reported and
        /// swallowed, so callers such as PushHandlerService never see the failure.
        /// </summary>
        public void RegisterWithGCM()
        {
            try
            {
                GcmClient.CheckDevice(this);
                GcmClient.CheckManifest(this);
                GcmClient.Register(this, M1BroadcastReceiver.SenderIds);
            }
            catch (Exception e)
            {
                var props = new Dictionary<string, string> {
                    { "Class", "MainActivity" },
                                { "Method", "RegisterWithGCM" } };

                Insights.Report(e, props, Insights.Severity.Warning);


            }

        }
    }
}
