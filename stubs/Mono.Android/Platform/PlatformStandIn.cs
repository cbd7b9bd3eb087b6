// Stands in for the renderers of Xamarin.Forms.Platform.Android: shows pages headlessly (page
// appearing/disappearing as the visible pages change), Xamarin.Forms' own alerts and action
// sheets, the back button, and records the URIs the app opens.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>A dialog on the screen, waiting for the user: one Xamarin.Forms shows
    /// (DisplayAlert, DisplayActionSheet) or, derived from it, a dialog library's.</summary>
    public class PlatformDialog
    {
        readonly Action<string> _answer;
        readonly Action _cancel;

        protected internal PlatformDialog(string kind, string title, string message, IReadOnlyList<string> options, Action<string> answer, Action cancel)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Options = options;
            _answer = answer;
            _cancel = cancel;
        }

        /// <summary>"alert", "sheet" or "prompt".</summary>
        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }

        /// <summary>The button texts (a sheet's cancel last; a prompt's OK first, then cancel).</summary>
        public IReadOnlyList<string> Options { get; }

        /// <summary>Closes the dialog as the user would: with the button of that text, or for a
        /// prompt with the text typed and then OK.</summary>
        public void Answer(string optionOrText)
        {
            var value = Pick(optionOrText);
            Close();
            _answer(value);
        }

        /// <summary>Dismisses the dialog (back button or its cancel button).</summary>
        public void Cancel()
        {
            Close();
            _cancel();
        }

        /// <summary>The button of that text (case ignored; else the first that contains it).</summary>
        protected virtual string Pick(string optionOrText)
        {
            var wanted = (optionOrText ?? "").Trim();
            var option = Options.FirstOrDefault(o => string.Equals(o, wanted, StringComparison.OrdinalIgnoreCase))
                ?? Options.FirstOrDefault(o => o.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0);
            if (option == null)
                throw new ArgumentException("The dialog has no button \"" + optionOrText + "\"; it has: " + string.Join(", ", Options));
            return option;
        }

        /// <summary>Takes the dialog off the screen; false when it was no longer open.</summary>
        protected virtual bool Remove()
        {
            return PlatformStandIn.Close(this);
        }

        void Close()
        {
            if (!Remove())
                throw new InvalidOperationException("The dialog is no longer open.");
        }
    }

    /// <summary>The headless platform's state and controls, used by the host and the tests.</summary>
    public static class PlatformStandIn
    {
        static readonly object Gate = new object();
        static readonly object Subscriber = new object();
        static readonly List<string> Uris = new List<string>();
        static readonly List<PlatformDialog> OpenDialogs = new List<PlatformDialog>();
        static List<Page> _appeared = new List<Page>();
        static FormsAppCompatActivity _activity;

        static PlatformStandIn()
        {
            AndroidSystem.MessageDone += SyncPages;
        }

        /// <summary>URIs the app opened (browser, dialler, maps), oldest first.</summary>
        public static IReadOnlyList<string> OpenedUris
        {
            get { lock (Gate) return Uris.ToList(); }
        }

        /// <summary>Xamarin.Forms dialogs open now, oldest first.</summary>
        public static IReadOnlyList<PlatformDialog> Dialogs
        {
            get { lock (Gate) return OpenDialogs.ToList(); }
        }

        /// <summary>The activity showing an Application now, or null.</summary>
        public static FormsAppCompatActivity Activity => _activity;

        /// <summary>Forgets the phone's state of an earlier run of the app: activity,
        /// notifications, Application.Current, dialogs, opened URIs.</summary>
        public static void Reset()
        {
            AndroidSystem.Reset();
            AndroidSystem.Run(() =>
            {
                Application.ClearCurrent();
                lock (Gate)
                {
                    Uris.Clear();
                    OpenDialogs.Clear();
                }
                _appeared = new List<Page>();
                _activity = null;
            });
        }

        /// <summary>The pages on screen now, outermost first (the one in front last).</summary>
        public static IReadOnlyList<Page> VisiblePages()
        {
            var pages = new List<Page>();
            var app = _activity?.Application;
            if (app?.MainPage == null || !_activity.Started)
                return pages;
            var modals = app.MainPage.Navigation.ModalStack;
            Collect(modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage, pages);
            return pages;
        }

        internal static void RecordOpenedUri(string uri)
        {
            lock (Gate) Uris.Add(uri);
        }

        internal static bool Close(PlatformDialog dialog)
        {
            lock (Gate) return OpenDialogs.Remove(dialog);
        }

        internal static void Attach(FormsAppCompatActivity activity, Application application)
        {
            _activity = activity;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, args) =>
            {
                var options = new List<string>();
                if (args.Accept != null)
                    options.Add(args.Accept);
                if (args.Cancel != null)
                    options.Add(args.Cancel);
                Open(new PlatformDialog("alert", args.Title, args.Message, options,
                    answer => args.SetResult(answer == args.Accept),
                    () => args.SetResult(false)));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, args) =>
            {
                var options = (args.Buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToList();
                if (args.Destruction != null)
                    options.Add(args.Destruction);
                if (args.Cancel != null)
                    options.Add(args.Cancel);
                Open(new PlatformDialog("sheet", args.Title, null, options,
                    answer => args.SetResult(answer),
                    () => args.SetResult(args.Cancel)));
            });
        }

        internal static void Detach(FormsAppCompatActivity activity)
        {
            if (_activity != activity)
                return;
            _activity = null;
            SyncPages();
            activity.Application?.SendSleep();
        }

        /// <summary>Back on a phone: the open dialog is cancelled, the menu closed, the modal or
        /// navigation page popped; false when nothing was left to go back to.</summary>
        internal static bool HandleBackPressed(FormsAppCompatActivity activity)
        {
            var dialog = Dialogs.LastOrDefault();
            if (dialog != null)
            {
                dialog.Cancel();
                return true;
            }
            var app = activity.Application;
            if (app?.MainPage == null)
                return false;
            var modals = app.MainPage.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                var top = modals[modals.Count - 1];
                if (!CloseMenu(top) && !top.SendBackButtonPressed())
                    app.MainPage.Navigation.PopModalAsync();
                return true;
            }
            return CloseMenu(app.MainPage) || app.MainPage.SendBackButtonPressed();
        }

        static bool CloseMenu(Page page)
        {
            if (page is FlyoutPage flyout && flyout.IsPresented)
            {
                flyout.IsPresented = false;
                return true;
            }
            return false;
        }

        static void Open(PlatformDialog dialog)
        {
            lock (Gate) OpenDialogs.Add(dialog);
        }

        /// <summary>Raises Appearing on pages that came on screen and Disappearing on those that
        /// left it, as the renderers do; runs on the main thread after each message.</summary>
        static void SyncPages()
        {
            for (var round = 0; round < 10; round++)
            {
                var visible = VisiblePages().ToList();
                var gone = _appeared.Where(p => !visible.Contains(p)).Reverse().ToList();
                var come = visible.Where(p => !_appeared.Contains(p)).ToList();
                if (gone.Count == 0 && come.Count == 0)
                    return;
                _appeared = visible;
                foreach (var page in gone)
                    page.SendDisappearing();
                foreach (var page in come)
                {
                    // A renderer now shows the page: Xamarin.Forms holds back its alerts until then.
                    page.IsPlatformEnabled = true;
                    page.SendAppearing();
                }
            }
        }

        static void Collect(Page page, List<Page> pages)
        {
            if (page == null)
                return;
            pages.Add(page);
            switch (page)
            {
                case NavigationPage navigation:
                    Collect(navigation.CurrentPage, pages);
                    break;
                case FlyoutPage flyout:
                    Collect(flyout.Flyout, pages);
                    Collect(flyout.Detail, pages);
                    break;
                case IPageContainer<Page> container:
                    Collect(container.CurrentPage, pages);
                    break;
            }
        }
    }
}
