/*
 * Pairs two independent CultureInfo values, one exposed as Language and one as RegionalSetting.
 * Both are plain settable references that are not validated.
 */
namespace Zentevik.Platform
{
    using System.Globalization;

    public class CultureInfoEx
    {
        private CultureInfo _regionalSetting;

        private CultureInfo _language;

        /// <summary>
        /// Leaves both cultures null until they are assigned.
        /// </summary>
        public CultureInfoEx()
        {
        }

        public CultureInfoEx(CultureInfo language, CultureInfo regionalSetting)
        {
            _language = language;
            _regionalSetting = regionalSetting;
        }

        public CultureInfo RegionalSetting
        {
            get
            {
                return _regionalSetting;
            }

            set
            {
                _regionalSetting = value;
            }
        }

        public CultureInfo Language
        {
            get
            {
                return _language;
            }

            set
            {
                _language = value;
            }
        }
    }
}
