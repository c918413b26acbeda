using System.Globalization;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Java.Util;
using SkiaSharp;

namespace Zentevik.Platform.Android
{
    /// <summary>
    /// Conversions between the app's values and the platform's: HTML text, density-independent
    /// pixels, colours, the hosting activity and the device's culture.
    /// </summary>
    public static class Utils
    {
        public static ISpanned FromHtml(this string html)
        {
            return Html.FromHtml(html ?? string.Empty, FromHtmlOptions.ModeLegacy);
        }

        public static float GetPixelsFromDp(this Context context, float dp)
        {
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, context.Resources.DisplayMetrics);
        }

        /// <summary>
        /// Converts with the application's display metrics.
        /// </summary>
        public static float GetPixelsFromDp(this float dp)
        {
            return Application.Context.GetPixelsFromDp(dp);
        }

        public static Color GetAndroidColor(this SKColor color)
        {
            return new Color(color.Red, color.Green, color.Blue, color.Alpha);
        }

        /// <summary>
        /// The activity a context belongs to, looking through context wrappers; null when there is
        /// none.
        /// </summary>
        public static Activity GetHostActivity(this Context context)
        {
            while (context != null)
            {
                if (context is Activity activity)
                {
                    return activity;
                }

                context = (context as ContextWrapper)?.BaseContext;
            }

            return null;
        }

        /// <summary>
        /// The culture of the device's locale, its language alone when the region is unknown to
        /// .NET, and the current culture when the language is unknown too.
        /// </summary>
        public static CultureInfo GetCurrentCulture()
        {
            var locale = Locale.Default;
            try
            {
                return string.IsNullOrEmpty(locale.Country)
                    ? new CultureInfo(locale.Language)
                    : new CultureInfo(locale.Language + "-" + locale.Country);
            }
            catch (CultureNotFoundException)
            {
                try
                {
                    return new CultureInfo(locale.Language);
                }
                catch (CultureNotFoundException)
                {
                    return CultureInfo.CurrentCulture;
                }
            }
        }
    }
}
