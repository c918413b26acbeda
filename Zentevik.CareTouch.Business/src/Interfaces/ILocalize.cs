using System.Globalization;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The platform's language and time format settings.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        bool IsMilitaryTime();
    }
}
