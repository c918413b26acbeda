using System;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// A platform culture name ("pt-BR", "sr-Latn-XK", underscores allowed) split into its
    /// language and locale codes.
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            if (string.IsNullOrEmpty(platformCultureString))
            {
                throw new ArgumentException("Expected culture identifier", nameof(platformCultureString));
            }

            var parts = platformCultureString.Replace("_", "-").Split('-');
            LanguageCode = parts[0];
            LocaleCode = parts.Length > 1 ? parts[1] : string.Empty;
            // With a third part the language and locale codes alone name a culture the full name
            // may not.
            HasThirdIdentifier = parts.Length > 2;
        }

        public string LanguageCode { get; }

        public string LocaleCode { get; }

        public bool HasThirdIdentifier { get; }
    }
}
