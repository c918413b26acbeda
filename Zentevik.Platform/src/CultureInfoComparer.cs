/*
 * Orders cultures by DisplayName using the same alphanumeric comparison that StringHelper provides
 * for strings.
 */
namespace Zentevik.Platform
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;

    public class CultureInfoComparer : IComparer<CultureInfo>
    {
        public int Compare(CultureInfo x, CultureInfo y)
        {
            return StringHelper.AlphaNumericCompare(x.DisplayName, y.DisplayName);
        }
    }
}
