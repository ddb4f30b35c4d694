/*
 * Keeps one IP address in a static field, written through IPAddress and read through GetIPAddress,
 * so every instance sees the same value; CloseApp finishes the activity held by Forms.Context.
 */
using Contract;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(LocoOperator.Android.InfoServiceImplementation))]
namespace LocoOperator.Android
{
    public class InfoServiceImplementation : IInfoService
    {
        private static string _ipAddress;

        public string GetIPAddress() => _ipAddress;

        public static string IPAddress { set => _ipAddress = value; }


        public void CloseApp() => (Forms.Context as global::Android.App.Activity).Finish();
    }
}
