// Stands in for Android.App, Android.Content (with .PM and .Res), Android.Net.Uri, Android.Manifest
// and Android.Support.V4.App.ActivityCompat of Mono.Android: the application context, activities and
// their lifecycle, intents, broadcasts and permissions. Every permission is granted.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms.Platform.Android.StandIn;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Default = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly System.Uri _uri;

        private Uri(System.Uri uri)
        {
            _uri = uri;
        }

        /// <summary>
        /// Throws for any string that System.Uri rejects, such as a relative one; Android's
        /// Uri.parse accepts any string without checking it.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(new System.Uri(uriString));

        public string Host => _uri.Host;

        public string Scheme => _uri.Scheme;

        public override string ToString() => _uri.OriginalString;
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string WifiService = "wifi";

        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Handler Handler)> s_receivers =
            new List<(BroadcastReceiver, IntentFilter, Handler)>();

        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Default;

        public Context ApplicationContext => Android.App.Application.Context;

        /// <summary>
        /// Always Granted in this stub; on Android, a dangerous permission that has not yet been
        /// granted gives Denied.
        /// </summary>
        public Permission CheckSelfPermission(string permission) => Permission.Granted;

        public Java.Lang.Object GetSystemService(string name)
        {
            // Only the Wi-Fi service exists in this stub, so any other name gives null, where
            // Android returns the matching system service.
            return name == WifiService ? Android.Net.Wifi.WifiManager.Instance : null;
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => RegisterReceiver(receiver, filter, null, null);

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, string broadcastPermission, Handler scheduler)
        {
            lock (s_receivers)
            {
                // broadcastPermission is dropped here and null is always returned. Android
                // enforces that permission on senders and returns a matching sticky broadcast if
                // one exists.
                s_receivers.Add((receiver, filter, scheduler));
            }
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (s_receivers)
            {
                if (s_receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                {
                    throw new ArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        // Delivered later, on the receiver's handler thread (the main thread if it gave none).
        public void SendBroadcast(Intent intent)
        {
            List<(BroadcastReceiver Receiver, IntentFilter Filter, Handler Handler)> matches;
            lock (s_receivers)
            {
                // Matches on the action alone; Android's intent filters also test categories and
                // data.
                matches = s_receivers.Where(r => r.Filter.HasAction(intent.Action)).ToList();
            }

            foreach (var match in matches)
            {
                (match.Handler ?? new Handler(Looper.MainLooper)).Post(() => match.Receiver.OnReceive(this, intent));
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            Host.StartActivity(intent, null);
        }

        internal static void ClearReceivers()
        {
            lock (s_receivers)
            {
                s_receivers.Clear();
            }
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            _actions.Add(action);
        }

        public void AddAction(string action) => _actions.Add(action);

        public bool HasAction(string action) => _actions.Contains(action);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        // The activity class an explicit intent names.
        internal Type ComponentType { get; set; }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ConfigChanges ConfigurationChanges { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool ResizeableActivity { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    public class Application : Context
    {
        private static readonly Application s_application = new Application();

        // The application's context (not an activity).
        public static Context Context => s_application;
    }

    /// <summary>
    /// An activity; the host (Xamarin.Forms.Platform.Android.StandIn.Host) creates it and runs its
    /// lifecycle on the main thread.
    /// </summary>
    public class Activity : Context
    {
        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public override void StartActivity(Intent intent)
        {
            Host.StartActivity(intent, this);
        }

        public virtual void Finish()
        {
            if (!IsFinishing)
            {
                IsFinishing = true;
                Host.FinishActivity(this);
            }
        }

        // Every permission is granted; the answer comes later on the main thread, as on a phone.
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = permissions.Select(p => Permission.Granted).ToArray();
            // No dialog is shown in this stub. Android asks the user, who may refuse, giving
            // Denied.
            Looper.MainLooper.Post(() => OnRequestPermissionsResult(requestCode, permissions, results), 0);
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        internal void RunCreate(Bundle bundle) => OnCreate(bundle);
        internal void RunStart() => OnStart();
        internal void RunResume() => OnResume();
        internal void RunPause() => OnPause();
        internal void RunStop() => OnStop();
        internal void RunDestroy() => OnDestroy();
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            activity.RequestPermissions(permissions, requestCode);
        }
    }
}
