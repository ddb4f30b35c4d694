// Stands in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android: Forms.Init gives Forms the
// phone's platform: one main thread with a queue (Device.BeginInvokeOnMainThread, StartTimer and
// animations post to it), Android's named font sizes, a 1080x1920 portrait screen at 2.625 pixels
// a unit, Device.OpenUri recorded for the screen (StandIn.Host), alerts kept until answered, and
// the [assembly: ExportRenderer] (ExportRendererAttribute is defined here, as in the platform
// assembly) and [assembly: Dependency] registrations of the loaded assemblies.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android.StandIn;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        private static readonly object s_alertSubscriber = new object();

        public static bool IsInitialized { get; private set; }

        // The activity given to Init.
        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Host.Start();
            Context = activity;
            // The app's personal folder always exists on a phone; here it is $HOME/Documents, where
            // .NET's MyDocuments points once the folder exists.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(global::System.Environment.GetEnvironmentVariable("HOME") ?? string.Empty, "Documents"));
            if (IsInitialized)
            {
                return;
            }

            Device.PlatformServices = new PhonePlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, PhoneSystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            MessagingCenter.Subscribe<Page, AlertArguments>(s_alertSubscriber, Page.AlertSignalName, (page, arguments) => Host.ShowAlert(arguments));
            IsInitialized = true;
        }

        private sealed class PhonePlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !Host.IsMainThread;

            /// <summary>
            /// Fixed at Light in this stub; on a phone it follows the system's dark theme setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Host.Post(action);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                long delay = (long)interval.TotalMilliseconds;
                Action tick = null;
                tick = () =>
                {
                    if (callback())
                    {
                        Host.Post(tick, delay);
                    }
                };
                Host.Post(tick, delay);
            }

            public Ticker CreateTicker() => new MainThreadTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    var sb = new StringBuilder();
                    foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(input)))
                    {
                        sb.Append(b.ToString("x2"));
                    }
                    return sb.ToString();
                }
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Default:
                        return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) ? 18 : 14;
                    case NamedSize.Micro:
                        return 10;
                    case NamedSize.Small:
                        return 14;
                    case NamedSize.Medium:
                        return 17;
                    case NamedSize.Large:
                        return 22;
                    case NamedSize.Body:
                    case NamedSize.Subtitle:
                        return 16;
                    case NamedSize.Caption:
                        return 12;
                    case NamedSize.Header:
                        return 96;
                    case NamedSize.Title:
                        return 24;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(size));
                }
            }

            /// <summary>
            /// Every name gives Color.Default in this stub; the Android platform maps the names of
            /// its system colours.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;

            // The phone has no network beyond the controllers; images from URLs stay empty.
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(null);

            /// <summary>
            /// Throws in this stub, where the Android platform returns the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            public void OpenUriAction(Uri uri) => Host.OpenUri(uri);

            public void QuitApplication() => (Context as global::Android.App.Activity)?.Finish();

            // Every view without a native measure asks for 100x40 units, within the constraints.
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                return new SizeRequest(new Size(Math.Min(100, widthConstraint), Math.Min(40, heightConstraint)));
            }
        }

        private sealed class PhoneDeviceInfo : DeviceInfo
        {
            private const double Scale = 2.625;

            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(1080 / Scale, 1920 / Scale);

            public override double ScalingFactor => Scale;
        }

        private sealed class PhoneSystemResourcesProvider : ISystemResourcesProvider
        {
            /// <summary>
            /// Empty in this stub, so keys from Device.Styles find nothing. The Android platform
            /// fills them from its text appearances.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        // Animation frames, every 16 ms on the main thread.
        private sealed class MainThreadTicker : Ticker
        {
            private int _generation;
            private bool _enabled;

            protected override void EnableTimer()
            {
                if (!_enabled)
                {
                    _enabled = true;
                    int generation = ++_generation;
                    Action tick = null;
                    tick = () =>
                    {
                        if (_enabled && generation == _generation)
                        {
                            SendSignals(-1);
                            Host.Post(tick, 16);
                        }
                    };
                    Host.Post(tick, 16);
                }
            }

            protected override void DisableTimer()
            {
                _enabled = false;
            }
        }
    }
}
