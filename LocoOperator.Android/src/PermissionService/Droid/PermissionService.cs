using Android.Support.V4.App;
using Contract.Enum;

namespace PermissionService.Droid
{
    public class PermissionService : Contract.IPermissionService
    {
        /// <summary>
        /// Returns true when the permission is granted; a request started here returns false, so
        /// callers must ask again later.
        /// </summary>
        public bool GetPermission(Permission permission)
        {
            string permName = null;

            switch (permission)
            {
                case Permission.AccessStorage:
                    permName = global::Android.Manifest.Permission.WriteExternalStorage;
                    break;
            }

            // Runtime permission checks exist only from API 23; below that the permission is
            // granted at install. An unmapped permission returns false.
            if (permName != null && global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.M &&
                global::Android.App.Application.Context.CheckSelfPermission(permName) != global::Android.Content.PM.Permission.Granted)
            {
                global::Android.Content.PM.Permission perm = global::Android.App.Application.Context.CheckSelfPermission(permName);
                if (perm == global::Android.Content.PM.Permission.Granted) return true;

                // The request is made through the activity given to Forms.Init.
                ActivityCompat.RequestPermissions(
                  (global::Android.App.Activity)global::Xamarin.Forms.Forms.Context, new string[] { permName }, 1);
                return false;
            }

            return permName != null;
        }
    }
}
