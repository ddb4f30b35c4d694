// Stands in for Android.OS of Mono.Android: Bundle, Build, Environment (the Downloads folder is
// $HOME/Download on this machine), SystemClock, and Looper/Handler/HandlerThread, the message
// queues that the main (UI) thread and handler threads run.
using System;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Forms.Platform.Android.StandIn;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            // The phone runs Android 9.
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        // Public folders live under HOME; the folder is created on first use.
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            // Unlike Android, which gives a folder on shared external storage and leaves creating
            // it to the caller, this stub puts the folder under the home directory and creates it
            // itself.
            string home = global::System.Environment.GetEnvironmentVariable("HOME");
            if (string.IsNullOrEmpty(home))
            {
                home = global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.UserProfile);
            }

            string path = System.IO.Path.Combine(home, type);
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public static class SystemClock
    {
        // Milliseconds since this process started (Android: since boot); MotionEvent times use it.
        private static readonly System.Diagnostics.Stopwatch s_clock = System.Diagnostics.Stopwatch.StartNew();

        public static long UptimeMillis() => s_clock.ElapsedMilliseconds;
    }

    /// <summary>
    /// A thread's message queue: work runs one item at a time, in order of due time.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private static Looper s_mainLooper;
        [ThreadStatic] private static Looper t_looper;

        private readonly object _lock = new object();
        private readonly List<(long Due, long Seq, Action Action)> _queue = new List<(long, long, Action)>();
        private long _seq;

        private Looper()
        {
        }

        /// <summary>
        /// Null until StartThread has run with main set, unlike Android, where the main looper
        /// exists before any app code runs.
        /// </summary>
        public static Looper MainLooper => s_mainLooper;

        public static Looper MyLooper() => t_looper;

        internal System.Threading.Thread OsThread { get; private set; }

        // Starts a thread running a new looper; the main looper also gets a SynchronizationContext,
        // so awaits on the main thread come back to it.
        internal static Looper StartThread(string name, bool main)
        {
            var looper = new Looper();
            var ready = new ManualResetEventSlim();
            var thread = new System.Threading.Thread(() =>
            {
                t_looper = looper;
                if (main)
                {
                    SynchronizationContext.SetSynchronizationContext(new MainThreadSynchronizationContext(looper));
                }
                ready.Set();
                looper.Loop();
            }) { IsBackground = true, Name = name };
            looper.OsThread = thread;
            thread.Start();
            ready.Wait();
            if (main)
            {
                s_mainLooper = looper;
            }
            return looper;
        }

        internal void Post(Action action, long delayMillis)
        {
            lock (_lock)
            {
                long due = SystemClock.UptimeMillis() + Math.Max(0, delayMillis);
                int i = _queue.Count;
                while (i > 0 && _queue[i - 1].Due > due)
                {
                    i--;
                }
                _queue.Insert(i, (due, _seq++, action));
                Monitor.PulseAll(_lock);
            }
        }

        // True when an item is due now (delayed items not yet due do not count).
        internal bool HasDueWork
        {
            get
            {
                lock (_lock)
                {
                    return _queue.Count > 0 && _queue[0].Due <= SystemClock.UptimeMillis();
                }
            }
        }

        private void Loop()
        {
            while (true)
            {
                Action next;
                lock (_lock)
                {
                    while (true)
                    {
                        if (_queue.Count > 0)
                        {
                            long wait = _queue[0].Due - SystemClock.UptimeMillis();
                            if (wait <= 0)
                            {
                                next = _queue[0].Action;
                                _queue.RemoveAt(0);
                                break;
                            }
                            Monitor.Wait(_lock, (int)Math.Min(wait, int.MaxValue));
                        }
                        else
                        {
                            Monitor.Wait(_lock);
                        }
                    }
                }

                // An exception from a posted item goes to Host.ReportError and the loop goes on,
                // unlike Android, where an uncaught exception ends the thread and the process.
                try
                {
                    next();
                }
                catch (Exception ex)
                {
                    Host.ReportError(ex);
                }
            }
        }

        private sealed class MainThreadSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public MainThreadSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state), 0);

            public override void Send(SendOrPostCallback d, object state) => Host.Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// A thread without a looper falls back to the main looper here, unlike Android, where this
        /// constructor throws on such a thread.
        /// </summary>
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            Looper = looper;
        }

        public Looper Looper { get; }

        public bool Post(Action action)
        {
            Looper.Post(action, 0);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.Post(action, delayMillis);
            return true;
        }
    }

    public class HandlerThread : Java.Lang.Thread
    {
        private Looper _looper;

        public HandlerThread(string name) : base(name)
        {
        }

        public override void Start()
        {
            _looper = Looper.StartThread(Name, false);
        }

        public Looper Looper => _looper;
    }
}
