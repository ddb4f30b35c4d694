using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.StandIn;

namespace LocoOperator.Tests
{
    /// <summary>
    /// Gives a test its own phone: a new HOME (database and Downloads), the Wi-Fi networks the
    /// radio sees, and the stand-in platform started as Forms.Init starts it.
    /// </summary>
    internal static class Phone
    {
        public static string Home { get; private set; }

        public static string Downloads => Path.Combine(Home, "Download");

        public static void Reset(string wifiNetworks = null)
        {
            Home = Directory.CreateTempSubdirectory("loco-").FullName;
            Directory.CreateDirectory(Downloads);
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("LOCO_WIFI_NETWORKS", wifiNetworks);
            // The head's assembly carries the platform's [assembly: Dependency] registrations.
            typeof(LocoOperator.Droid.MainActivity).Assembly.GetTypes();
            // Each app started in this process keeps its controller workers, which hold pool
            // threads for good; enough threads stay ready that later apps don't wait for them.
            System.Threading.ThreadPool.SetMinThreads(1000, 1000);
            Host.Start();
            Host.Reset();
            Host.Invoke(() => Forms.Init(global::Android.App.Application.Context, null));
        }
    }
}
