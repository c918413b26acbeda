using Android.Content;
using Android.Content.PM;

namespace Zentevik.CareTouch.Android.Imprivata
{
    public static class ImprivataUtil
    {
        /// <summary>
        /// Package of the identity (OSM) app that hosts the identity service.
        /// </summary>
        public const string OsmPackageName = "com.imprivata.imda";

        public static bool IsOsmAppInstalled(Context context)
        {
            try
            {
                context.PackageManager.GetPackageInfo(OsmPackageName, PackageInfoFlags.None);
                return true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                return false;
            }
        }
    }
}
