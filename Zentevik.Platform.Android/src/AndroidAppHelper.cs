using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Zentevik.Platform.Android
{
    public static class AndroidAppHelper
    {
        public static string GetVersionName(Context context)
        {
            return context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.None).VersionName;
        }

        /// <summary>
        /// True when the app is exempt from battery optimisation, so doze mode does not suspend its
        /// connection.
        /// </summary>
        public static bool IsDozeModeDisabled(Context context)
        {
            var powerManager = (PowerManager)context.GetSystemService(Context.PowerService);
            return powerManager.IsIgnoringBatteryOptimizations(context.PackageName);
        }
    }
}
