/*
 * Checks whether an activity holds every listed runtime permission and asks the system for any
 * that are missing, using request code 0. It returns true only if all were already granted when it
 * checked. On Android versions below 6.0 it always returns true.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Java.Lang;
using System.Linq;

namespace TellaVan.Droid
{
    public static class AndroidPermissionChecker
    {
        public static bool CheckIfUserGrantPermission(Activity activity, string[] permissions)
        {
            var isPermissionGranted = false;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                var anyPermissionMissing = permissions.Any(x => activity.CheckSelfPermission(x) != Permission.Granted);

                if (anyPermissionMissing)
                {
                    activity.RequestPermissions(permissions, 0);
                }

                // RequestPermissions returns before the user answers, so this re-check still sees
                // the grants from before the prompt.
                if (!permissions.Any(x => activity.CheckSelfPermission(x) != Permission.Granted))
                {
                    isPermissionGranted = true;
                }
            }
            else
            {
                isPermissionGranted = true;
            }

            return isPermissionGranted;
        }
    }
}
