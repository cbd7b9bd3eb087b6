// Stands in for the Android system itself: the app's main (UI) thread and its message loop,
// starting activities and services, delivering broadcasts to the receivers the app declares,
// and the status bar's notifications. The host and the tests drive the phone through it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.Content;
using Android.Content.PM;

namespace Android.App
{
    /// <summary>A notification posted to the status bar.</summary>
    public sealed class PostedNotification
    {
        internal PostedNotification(int id, Notification notification)
        {
            Id = id;
            Notification = notification;
        }

        public int Id { get; }
        public Notification Notification { get; }
    }

    /// <summary>The phone's system: main thread, activities, services, broadcasts, notifications.</summary>
    public static class AndroidSystem
    {
        static readonly BlockingCollection<(SendOrPostCallback, object)> Queue = new BlockingCollection<(SendOrPostCallback, object)>();
        static readonly MainThreadContext Context = new MainThreadContext();
        static readonly Thread MainThread;
        static readonly List<PostedNotification> Posted = new List<PostedNotification>();
        static readonly List<string> CrashLog = new List<string>();
        static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        static int _busy;
        /// <summary>The app's assembly, whose declared receivers get broadcasts.</summary>
        static Assembly _package;

        static AndroidSystem()
        {
            MainThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            MainThread.Start();
        }

        /// <summary>Raised on the main thread after each message it has run.</summary>
        public static event Action MessageDone;

        /// <summary>The activity in front, or null when none runs.</summary>
        public static Activity CurrentActivity { get; private set; }

        /// <summary>The context receivers and services get.</summary>
        public static Context ApplicationContext { get; } = new AppContext();

        /// <summary>The system's notification manager.</summary>
        public static NotificationManager NotificationManager { get; } = new NotificationManager();

        /// <summary>Notifications in the status bar, oldest first.</summary>
        public static IReadOnlyList<PostedNotification> Notifications
        {
            get { lock (Posted) return Posted.ToList(); }
        }

        /// <summary>Exceptions that went unhandled on the main thread (an app crash on a phone).</summary>
        public static IReadOnlyList<string> Crashes
        {
            get { lock (CrashLog) return CrashLog.ToList(); }
        }

        public static bool IsMainThread => Thread.CurrentThread == MainThread;

        /// <summary>True while the main thread has messages queued or is running one.</summary>
        public static bool IsBusy => Queue.Count > 0 || Volatile.Read(ref _busy) > 0;

        /// <summary>Queues an action on the main thread.</summary>
        public static void Post(Action action)
        {
            Queue.Add((_ => action(), null));
        }

        /// <summary>Runs a function on the main thread and waits for it; its exception is rethrown here.</summary>
        public static T Run<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Queue.Add((_ =>
                {
                    try { result = func(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                }, null));
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        /// <summary>Runs an action on the main thread and waits for it.</summary>
        public static void Run(Action action)
        {
            Run<object>(() => { action(); return null; });
        }

        /// <summary>Forgets the state of an earlier run of the app: a fresh process.</summary>
        public static void Reset()
        {
            Run(() =>
            {
                if (CurrentActivity != null)
                    CurrentActivity.Finish();
                CurrentActivity = null;
                lock (Posted) Posted.Clear();
                lock (CrashLog) CrashLog.Clear();
                lock (Services) Services.Clear();
            });
        }

        /// <summary>Starts the intent's activity on the main thread; a running single-top activity
        /// of that class gets the intent through OnNewIntent instead.</summary>
        public static void StartActivity(Intent intent)
        {
            Post(() =>
            {
                var type = intent.Component;
                _package = type.Assembly;
                var attribute = type.GetCustomAttribute<ActivityAttribute>();
                var singleTop = (intent.Flags & ActivityFlags.SingleTop) != 0
                    || (attribute != null && attribute.LaunchMode == LaunchMode.SingleTop);
                var current = CurrentActivity;
                if (current != null && current.GetType() == type && singleTop)
                {
                    current.PerformNewIntent(intent);
                    return;
                }
                if (current != null)
                    current.Finish();
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                CurrentActivity = activity;
                activity.PerformCreate(null);
            });
        }

        /// <summary>Delivers a broadcast on the main thread to each receiver of the app whose
        /// intent filter names the intent's action.</summary>
        public static void SendBroadcast(Intent intent)
        {
            Post(() =>
            {
                foreach (var type in ReceiversOf(intent.Action))
                {
                    var receiver = (BroadcastReceiver)Activator.CreateInstance(type);
                    receiver.OnReceive(ApplicationContext, intent);
                }
            });
        }

        /// <summary>The app's receiver classes whose intent filter names the action.</summary>
        public static IEnumerable<Type> ReceiversOf(string action)
        {
            if (_package == null)
                return Enumerable.Empty<Type>();
            return _package.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttribute<BroadcastReceiverAttribute>() != null
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
        }

        /// <summary>Hands the intent to its IntentService, which handles it on its own worker
        /// thread, one intent after another.</summary>
        public static void StartService(Intent intent)
        {
            Service service;
            lock (Services)
            {
                if (!Services.TryGetValue(intent.Component, out service))
                {
                    service = (Service)Activator.CreateInstance(intent.Component);
                    Services[intent.Component] = service;
                }
            }
            var thread = new Thread(() =>
            {
                lock (service)
                {
                    try { (service as IntentService)?.PerformHandleIntent(intent); }
                    catch (Exception ex) { Crash(ex); }
                }
            }) { IsBackground = true, Name = intent.Component.Name };
            thread.Start();
        }

        /// <summary>Opens the notification at that index (0 = oldest) as a tap on it does.</summary>
        public static void OpenNotification(int index)
        {
            PostedNotification posted;
            lock (Posted)
            {
                if (index < 0 || index >= Posted.Count)
                    throw new ArgumentException("There is no notification " + (index + 1) + ".");
                posted = Posted[index];
                if ((posted.Notification.Flags & NotificationFlags.AutoCancel) != 0)
                    Posted.RemoveAt(index);
            }
            posted.Notification.ContentIntent?.Send();
        }

        internal static void PostNotification(int id, Notification notification)
        {
            lock (Posted)
            {
                var index = Posted.FindIndex(p => p.Id == id);
                if (index >= 0)
                    Posted[index] = new PostedNotification(id, notification);
                else
                    Posted.Add(new PostedNotification(id, notification));
            }
        }

        internal static void ActivityFinished(Activity activity)
        {
            if (CurrentActivity == activity)
                CurrentActivity = null;
        }

        static void Crash(Exception ex)
        {
            lock (CrashLog) CrashLog.Add(ex.ToString());
            Console.Error.WriteLine("Unhandled exception: " + ex);
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            foreach (var (callback, state) in Queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref _busy);
                try
                {
                    callback(state);
                    MessageDone?.Invoke();
                }
                catch (Exception ex)
                {
                    Crash(ex);
                }
                finally
                {
                    Interlocked.Decrement(ref _busy);
                }
            }
        }

        /// <summary>Brings async continuations started on the main thread back to it.</summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                Queue.Add((d, state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                    d(state);
                else
                    Run(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        sealed class AppContext : Context
        {
        }
    }
}
