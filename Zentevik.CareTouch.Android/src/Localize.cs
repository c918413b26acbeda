using System.Globalization;
using Android.App;
using Android.Text.Format;
using Java.Util;
using Zentevik.CareTouch.Business;
using Zentevik.iX.DependencyInjection;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Maps the Android default locale to a .NET CultureInfo and caches the result until the locale
    /// changes.
    /// </summary>
    public class Localize : ILocalize, IComponentResolvable
    {
        private string _currentCultrueString = string.Empty;
        private CultureInfo _currentCulture;

        /// <summary>
        ///     Converts platform-specific language codes and locales to basic .NET culture names.
        /// </summary>
        private string AndroidToDotnetLanguage(string androidLanguage)
        {
            // Locale codes with no switch case are returned unchanged.
            var lang = androidLanguage;

            switch (androidLanguage)
            {
                // The Malay regional locales collapse to neutral "ms".
                case "ms-BN":
                case "ms-MY":
                case "ms-SG":
                    lang = "ms";
                    break;

                // Android reports Indonesian as "in", while .NET expects "id".
                case "in-ID":
                    lang = "id-ID";
                    break;

                // Swiss German is mapped to Swiss Standard German, so that it resolves to a .NET
                // culture.
                case "gsw-CH":
                    lang = "de-CH";
                    break;
            }

            return lang;
        }

        /// <summary>
        ///     Finds the nearest .NET culture for a platform culture, falling back to English.
        /// </summary>
        /// <param name="platCulture"></param>
        /// <returns></returns>
        private CultureInfo ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            // first try the full language-locale combo
            if (platCulture.HasThirdIdentifier)
            {
                try
                {
                    // Tries the language and locale together first, for example "pt-BR"; an
                    // unknown pair falls through to the language alone.
                    return new CultureInfo(platCulture.LanguageCode + "-" + platCulture.LocaleCode);
                }
                catch
                {
                    // continue...
                }
            }

            // try the language code
            var tryCode = platCulture.LanguageCode;
            if (platCulture.LanguageCode == "gsw")
            {
                tryCode = "de-CH";
            }

            try
            {
                // If the language code alone is also unknown, English is used, so this never
                // throws for an unrecognized locale.
                return new CultureInfo(tryCode);
            }
            catch
            {
                // continue...
            }

            // default to English
            return new CultureInfo("en");
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            // Android writes locales with an underscore, for example "en_US", so they are
            // converted to "en-US" before the lookup.
            var androidLang = Locale.Default.ToString();

            // if we have already figured it out, don't bother computing it again
            if ((_currentCulture != null) && (StringHelper.IsEqual(_currentCultrueString, androidLang)))
            {
                return _currentCulture;
            }

            _currentCultrueString = androidLang;

            var dotNetLang = AndroidToDotnetLanguage(_currentCultrueString.Replace("_", "-"));

            // now find the nearest match
            try
            {
                _currentCulture = new CultureInfo(dotNetLang);
            }
            catch (CultureNotFoundException)
            {
                _currentCulture = ToDotnetFallbackLanguage(new PlatformCulture(dotNetLang));
            }

            return _currentCulture;
        }

        public bool IsMilitaryTime()
        {
            // Follows the device's 12-hour or 24-hour clock setting.
            return DateFormat.Is24HourFormat(Application.Context);
        }
    }
}
