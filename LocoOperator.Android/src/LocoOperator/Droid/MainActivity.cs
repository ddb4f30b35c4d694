/*
 * Two Android activities form the app's startup path. The launcher activity checks storage and
 * location permissions on API 23 and later, requests any that are missing, and starts the
 * Xamarin.Forms main activity once all of them are granted. The main activity can also be opened
 * by a browsable link with a custom scheme, and it stores that link's host in
 * InfoServiceImplementation.IPAddress before loading the shared App.
 */
using System;
using System.Linq;
using System.Net;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;

using Xamarin.Forms.Platform.Android;

using LocoOperator.Android;

namespace LocoOperator.Droid
{
    /// <summary>
    /// The activity handles screen size and orientation changes itself instead of being recreated,
    /// and the screen is fixed to portrait.
    /// </summary>
    [Activity(Label = "LocoOperator", Icon = "@drawable/icon", Theme = "@style/MainTheme", ResizeableActivity = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "wfitrxloco", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable })]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            // These layouts are set before base.OnCreate, where FormsAppCompatActivity reads them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Intent.Data is null when PermissionActivity starts this activity, so IPAddress keeps
            // its existing value in that case.
            global::Android.Net.Uri ipaddress = Intent.Data;
            if (ipaddress != null)
            {
                // The host is stored before LoadApplication, so App can read it while it starts.
                InfoServiceImplementation.IPAddress = Intent.Data.Host;
            }

            base.OnCreate(bundle);

            global::Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
        }
    }

    /// <summary>
    /// NoHistory keeps this splash activity out of the back stack once it has started MainActivity.
    /// </summary>
    [Activity(Theme = "@style/MyTheme.Splash", MainLauncher = true, NoHistory = true)]
    public class PermissionActivity : Activity
    {
        private static string[] _permissionsRequired = new string[] {
                global::Android.Manifest.Permission.WriteExternalStorage,
                global::Android.Manifest.Permission.ReadExternalStorage,
                global::Android.Manifest.Permission.AccessCoarseLocation,
                global::Android.Manifest.Permission.AccessFineLocation
            };
        private bool _permissionsOK;
        private bool _permissionsResponse;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // In Android API 23+ see if the Permissions are set
            if (global::Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                int permissionsOK = _permissionsRequired.Count(rp => Application.Context.CheckSelfPermission(rp) == Permission.Granted);
                // All four permissions must be granted; for example, three granted out of four
                // leaves the flag false.
                _permissionsOK = (permissionsOK == _permissionsRequired.Length);

                if (!_permissionsOK)
                {
                    // request permisions if not already set
                    string[] permissionsRequired = _permissionsRequired.Where(rp => Application.Context.CheckSelfPermission(rp) != Permission.Granted).ToArray();
                    RequestPermissions(permissionsRequired, 1);
                }
            }
            else
            {
                // Unecessary for < API 23
                _permissionsOK = true;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // _permissionsResponse stops OnResume from starting MainActivity a second time when
            // the activity resumes after the permission dialog, because the result callback has
            // already started it.
            if (_permissionsOK && !_permissionsResponse)
            {
                StartActivity(new Intent(Application.Context, typeof(MainActivity)));
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            _permissionsResponse = true;
            // If any permission is denied, no activity is started and the splash screen stays
            // open.
            _permissionsOK = grantResults.All(gr=> gr == Permission.Granted);
            
            if (_permissionsOK)
            {
                // if permissions set, fire the MainActivity to Run
                StartActivity(new Intent(Application.Context, typeof(MainActivity)));
            }
        }
    }
}
