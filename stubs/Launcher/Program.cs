// Stands in for the phone's home-screen launcher (and a link that opens the app): starts the app
// and hands standard input and output to the screen.
//
// Usage: dotnet run --project stubs/Launcher [-- wfitrxloco://ADDRESS]
// Commands: see Screen.Run.
using System;
using System.Threading;
using Xamarin.Forms.Platform.Android.StandIn;

namespace LocoOperator.Launcher
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var screen = new Screen();
            screen.Start(args.Length > 0 ? args[0] : null);
            screen.Run(Console.In, Console.Out);
            // Android keeps the process after its last activity finishes, so what the app queued
            // on its way out (e.g. a loco's stop) still goes out before this process ends.
            if (Host.IsFinished)
            {
                Thread.Sleep(2000);
            }
            return 0;
        }
    }
}
