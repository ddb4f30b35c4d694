using Android.Support.V4.App;
using Contract.Enum;

namespace PermissionService.Droid
{
    public class PermissionService : Contract.IPermissionService
    {
        /// <summary>
        /// Returns true only if an already granted permission is seen between the two checks; a
        /// request started here always returns false, so callers must ask again later.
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

            // Runtime permission checks exist only from API 23; below that, or for an unmapped
            // permission, this returns false.
            if (permName != null && (int)global::Android.OS.Build.VERSION.SdkInt >= 23 &&
                global::Android.App.Application.Context.CheckSelfPermission(permName) != global::Android.Content.PM.Permission.Granted)
            {
                global::Android.Content.PM.Permission perm = global::Android.App.Application.Context.CheckSelfPermission(permName);
                if (perm == global::Android.Content.PM.Permission.Granted) return true;

                // Casting the application context to Activity assumes the context is an activity.
                ActivityCompat.RequestPermissions(
                  (global::Android.App.Activity)global::Android.App.Application.Context, new string[] { permName }, 1);
            }

            return false;
        }
    }
}
