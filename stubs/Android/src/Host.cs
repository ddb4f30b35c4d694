// Stands in for the Android phone itself (its main thread, activity manager, screen and touch
// screen) for the launcher and tests: the host API of this stand-in. It is not part of Mono.Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android.StandIn
{
    using global::Android.App;
    using global::Android.Content;
    using global::Android.OS;
    using global::Android.Views;

    /// <summary>
    /// The phone as the launcher and tests see it. The main thread runs one item at a time from its
    /// queue; Forms' main-thread calls, timers, activity lifecycles, broadcasts without a handler,
    /// view drawing and gesture timers all run there.
    /// </summary>
    public static class Host
    {
        private const int DoubleTapTimeout = 300;
        private const int LongPressTimeout = 500;

        private static readonly object s_lock = new object();
        private static readonly List<Activity> s_activities = new List<Activity>();
        private static readonly Dictionary<VisualElement, IVisualElementRenderer> s_renderers = new Dictionary<VisualElement, IVisualElementRenderer>();
        private static readonly List<AlertArguments> s_alerts = new List<AlertArguments>();
        private static readonly List<Uri> s_openedUris = new List<Uri>();
        private static readonly List<Exception> s_errors = new List<Exception>();
        private static Page s_page;
        private static bool s_launched;
        private static long s_downTime;

        // ---- Main thread ----

        /// <summary>Starts the main thread (once).</summary>
        public static void Start()
        {
            lock (s_lock)
            {
                if (Looper.MainLooper == null)
                {
                    // The app blocks pool threads while it waits on the network; a phone's runtime
                    // starts enough threads that this does not hold up its other work.
                    ThreadPool.SetMinThreads(64, 64);
                    Looper.StartThread("main", true);
                }
            }
        }

        public static bool IsMainThread => Looper.MainLooper != null && Thread.CurrentThread == Looper.MainLooper.OsThread;

        /// <summary>Queues work on the main thread.</summary>
        public static void Post(Action action) => Post(action, 0);

        public static void Post(Action action, long delayMillis)
        {
            Start();
            Looper.MainLooper.Post(action, delayMillis);
        }

        /// <summary>Runs work on the main thread and waits for it; its exception is rethrown here.</summary>
        public static void Invoke(Action action)
        {
            Invoke<object>(() =>
            {
                action();
                return null;
            });
        }

        public static T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
            {
                return func();
            }

            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
            {
                throw new AggregateException(error);
            }
            return result;
        }

        /// <summary>Waits until the main thread has no work due now (later timer ticks do not count).</summary>
        public static void WaitIdle()
        {
            for (int i = 0; i < 1000; i++)
            {
                if (!Invoke(() => Looper.MainLooper.HasDueWork))
                {
                    return;
                }
            }
        }

        /// <summary>Exceptions thrown by queued work on the main thread (also written to stderr).</summary>
        public static IReadOnlyList<Exception> Errors
        {
            get { lock (s_lock) return s_errors.ToList(); }
        }

        internal static void ReportError(Exception ex)
        {
            lock (s_lock)
            {
                s_errors.Add(ex);
            }
            Console.Error.WriteLine("[main thread] " + ex);
        }

        // ---- Activities ----

        /// <summary>
        /// Starts the activity marked [Activity(MainLauncher = true)] in the assembly, as the phone's
        /// launcher does, and waits until the main thread is idle.
        /// </summary>
        public static Activity Launch(Assembly assembly)
        {
            Type type = assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            return Launch(type);
        }

        public static Activity Launch(Type activityType)
        {
            Start();
            StartActivity(new Intent(global::Android.App.Application.Context, activityType) { Action = Intent.ActionMain }, null);
            WaitIdle();
            return CurrentActivity;
        }

        /// <summary>The activity on top, or null.</summary>
        public static Activity CurrentActivity
        {
            get { lock (s_lock) return s_activities.LastOrDefault(); }
        }

        /// <summary>True once an activity was launched and every activity has finished (the app closed).</summary>
        public static bool IsFinished
        {
            get { lock (s_lock) return s_launched && s_activities.Count == 0; }
        }

        /// <summary>The phone's back button.</summary>
        public static void Back()
        {
            Invoke(() => CurrentActivity?.OnBackPressed());
            WaitIdle();
        }

        // Creates the intent's activity on the main thread and runs OnCreate, OnStart, OnResume;
        // the activity below pauses and stops, and finishes if it is [Activity(NoHistory = true)].
        internal static void StartActivity(Intent intent, Activity from)
        {
            if (intent.ComponentType == null)
            {
                Console.Error.WriteLine("[phone] no activity for intent " + intent.Action);
                return;
            }

            Post(() =>
            {
                Activity previous = CurrentActivity;
                var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
                activity.Intent = intent;
                previous?.RunPause();
                lock (s_lock)
                {
                    s_activities.Add(activity);
                    s_launched = true;
                }
                activity.RunCreate(null);
                activity.RunStart();
                activity.RunResume();
                if (previous != null)
                {
                    previous.RunStop();
                    if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    {
                        previous.Finish();
                    }
                }
            });
        }

        internal static void FinishActivity(Activity activity)
        {
            Post(() =>
            {
                bool wasOnTop = CurrentActivity == activity;
                if (wasOnTop)
                {
                    activity.RunPause();
                }
                lock (s_lock)
                {
                    s_activities.Remove(activity);
                }
                if (wasOnTop)
                {
                    Activity next = CurrentActivity;
                    if (next != null)
                    {
                        next.RunStart();
                        next.RunResume();
                    }
                    activity.RunStop();
                }
                activity.RunDestroy();
            });
        }

        // ---- Forms ----

        public static Xamarin.Forms.Application Application => Xamarin.Forms.Application.Current;

        /// <summary>The page on the screen (the application's MainPage).</summary>
        public static Page Page => s_page;

        /// <summary>The native view of an element that has a renderer ([assembly: ExportRenderer]), else null.</summary>
        public static View GetNativeView(VisualElement element) => GetRenderer(element)?.View;

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            lock (s_lock)
            {
                return s_renderers.TryGetValue(element, out var renderer) ? renderer : null;
            }
        }

        public static IReadOnlyDictionary<VisualElement, View> NativeViews
        {
            get { lock (s_lock) return s_renderers.ToDictionary(r => r.Key, r => r.Value.View); }
        }

        // Puts the page on the screen: every element in its tree, now and later, is platform-enabled
        // and gets its renderer; then the page is laid out to the screen's size.
        internal static void ShowPage(Page page)
        {
            if (s_page != null)
            {
                s_page.DescendantAdded -= OnDescendantAdded;
            }
            s_page = page;
            if (page == null)
            {
                return;
            }

            page.DescendantAdded += OnDescendantAdded;
            Attach(page);
            foreach (Element element in ((IElementController)page).Descendants().ToList())
            {
                Attach(element);
            }
            Post(() => page.Layout(new Rectangle(0, 0, Device.Info.ScaledScreenSize.Width, Device.Info.ScaledScreenSize.Height)));
        }

        private static void OnDescendantAdded(object sender, ElementEventArgs e) => Attach(e.Element);

        private static void Attach(Element element)
        {
            if (!(element is VisualElement visualElement))
            {
                return;
            }

            visualElement.IsPlatformEnabled = true;
            Type rendererType = Registrar.Registered.GetHandlerTypeForObject(visualElement);
            if (rendererType == null || !typeof(IVisualElementRenderer).IsAssignableFrom(rendererType))
            {
                return;
            }
            lock (s_lock)
            {
                if (s_renderers.ContainsKey(visualElement))
                {
                    return;
                }
            }

            var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType);
            lock (s_lock)
            {
                s_renderers[visualElement] = renderer;
            }
            renderer.SetElement(visualElement);
        }

        // ---- Alerts and opened URIs (what the screen shows) ----

        /// <summary>The oldest alert waiting for its answer, or null.</summary>
        public static AlertArguments PendingAlert
        {
            get { lock (s_lock) return s_alerts.FirstOrDefault(); }
        }

        /// <summary>Raised (on the thread that called DisplayAlert) when an alert appears.</summary>
        public static event Action<AlertArguments> AlertShown;

        /// <summary>Presses the pending alert's accept (true) or cancel (false) button.</summary>
        public static void AnswerAlert(bool accept)
        {
            AlertArguments alert;
            lock (s_lock)
            {
                alert = s_alerts.FirstOrDefault();
                if (alert == null)
                {
                    throw new InvalidOperationException("No alert is shown.");
                }
                s_alerts.RemoveAt(0);
            }
            Invoke(() => alert.SetResult(accept));
            WaitIdle();
        }

        internal static void ShowAlert(AlertArguments alert)
        {
            lock (s_lock)
            {
                s_alerts.Add(alert);
            }
            AlertShown?.Invoke(alert);
        }

        /// <summary>Every URI given to Device.OpenUri, in order.</summary>
        public static IReadOnlyList<Uri> OpenedUris
        {
            get { lock (s_lock) return s_openedUris.ToList(); }
        }

        /// <summary>Raised when Device.OpenUri is called.</summary>
        public static event Action<Uri> UriOpened;

        internal static void OpenUri(Uri uri)
        {
            lock (s_lock)
            {
                s_openedUris.Add(uri);
            }
            UriOpened?.Invoke(uri);
        }

        // ---- Touch screen (call these from a thread other than the main thread) ----

        /// <summary>Delivers one touch event at (x, y) in the view's pixels, on the main thread.</summary>
        public static bool Touch(View view, MotionEventActions action, float x, float y)
        {
            long now = SystemClock.UptimeMillis();
            if (action == MotionEventActions.Down)
            {
                s_downTime = now;
            }
            MotionEvent e = MotionEvent.Obtain(s_downTime, now, action, x, y, 0);
            return Invoke(() => view.DispatchTouchEvent(e));
        }

        /// <summary>Down then up at the view's centre; returns once a confirmed single tap would have arrived.</summary>
        public static void Tap(View view)
        {
            Touch(view, MotionEventActions.Down, view.Width / 2f, view.Height / 2f);
            Touch(view, MotionEventActions.Up, view.Width / 2f, view.Height / 2f);
            Thread.Sleep(DoubleTapTimeout + 20);
            WaitIdle();
        }

        /// <summary>A long press at the view's centre: down, held past 500 ms, up.</summary>
        public static void Hold(View view)
        {
            Touch(view, MotionEventActions.Down, view.Width / 2f, view.Height / 2f);
            Thread.Sleep(LongPressTimeout + 20);
            Touch(view, MotionEventActions.Up, view.Width / 2f, view.Height / 2f);
            WaitIdle();
        }

        /// <summary>
        /// Forgets activities, the page and its renderers, alerts, opened URIs and errors, and turns
        /// the Wi-Fi radio back to its starting state (LOCO_WIFI_NETWORKS is read again). The main
        /// thread and the Forms registrations stay.
        /// </summary>
        public static void Reset()
        {
            Invoke(() =>
            {
                if (s_page != null)
                {
                    s_page.DescendantAdded -= OnDescendantAdded;
                    s_page = null;
                }
                lock (s_lock)
                {
                    s_activities.Clear();
                    s_renderers.Clear();
                    s_alerts.Clear();
                    s_openedUris.Clear();
                    s_errors.Clear();
                    s_launched = false;
                }
                global::Android.Net.Wifi.WifiManager.Reset();
            });
        }
    }
}
