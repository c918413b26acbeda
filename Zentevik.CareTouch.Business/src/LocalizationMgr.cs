using System;
using System.Globalization;
using Zentevik.iX.DependencyInjection;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The culture the app's texts and dates use: the platform's, or English while "max English" is toggled on.
    /// </summary>
    public class LocalizationMgr : IComponentResolvable
    {
        private static readonly Lazy<LocalizationMgr> _lazy = new Lazy<LocalizationMgr>(() => ComponentResolver.Resolve<LocalizationMgr>());
        public static LocalizationMgr Instance => _lazy.Value;

        private static readonly CultureInfo English = new CultureInfo("en");

        private readonly ILocalize _localize;
        private bool _isMaxEnglish;

        public LocalizationMgr() : this(ComponentResolver.ResolveInterface<ILocalize>())
        {
        }

        public LocalizationMgr(ILocalize localize)
        {
            _localize = localize;
        }

        public CultureInfo GetCultureInfo()
        {
            return _isMaxEnglish ? English : _localize.GetCurrentCultureInfo();
        }

        /// <summary>
        /// Switches between English and the platform's language.
        /// </summary>
        public void ToggleMaxEnglish()
        {
            _isMaxEnglish = !_isMaxEnglish;
        }
    }
}
