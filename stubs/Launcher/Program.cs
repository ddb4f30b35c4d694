// Stands in for the phone's home-screen launcher (and a link that opens the app): starts the app
// and hands standard input and output to the screen.
//
// Usage: dotnet run --project stubs/Launcher [-- wfitrxloco://ADDRESS]
// Commands: see Screen.Run.
using System;

namespace LocoOperator.Launcher
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var screen = new Screen();
            screen.Start(args.Length > 0 ? args[0] : null);
            screen.Run(Console.In, Console.Out);
            return 0;
        }
    }
}
