// Stands in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity that hosts
// a Xamarin.Forms Application (LoadApplication, the back button, the app's start).
using System;
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>An activity that shows a Xamarin.Forms Application.</summary>
    public class FormsAppCompatActivity : Activity
    {
        /// <summary>Layout of the tab bar (read by OnCreate on a real phone).</summary>
        public static int TabLayoutResource { get; set; }

        /// <summary>Layout of the toolbar (read by OnCreate on a real phone).</summary>
        public static int ToolbarResource { get; set; }

        /// <summary>The Application this activity shows, once loaded.</summary>
        public Application Application { get; private set; }

        /// <summary>True once the Application got OnStart; its pages are shown from then on.</summary>
        internal bool Started { get; private set; }

        /// <summary>Shows the app: it becomes Application.Current and gets OnStart once OnCreate returns.</summary>
        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init (Context, Bundle) before LoadApplication.");
            if (application == null)
                throw new ArgumentNullException(nameof(application));
            Application = application;
            Application.SetCurrentApplication(application);
            PlatformStandIn.Attach(this, application);
            AndroidSystem.Post(() =>
            {
                if (IsFinishing)
                    return;
                application.SendStart();
                Started = true;
            });
        }

        /// <summary>Lets the pages handle back (pop, close the menu or a modal page); else the activity closes.</summary>
        public override void OnBackPressed()
        {
            if (!PlatformStandIn.HandleBackPressed(this))
                base.OnBackPressed();
        }

        public override void Finish()
        {
            PlatformStandIn.Detach(this);
            base.Finish();
        }
    }
}
