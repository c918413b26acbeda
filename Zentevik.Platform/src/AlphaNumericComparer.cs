/*
 * Exposes StringHelper.AlphaNumericCompare as a generic IComparer, optionally reversing its result
 * for descending sorts.
 */
namespace Zentevik.Platform
{
    using System.Collections.Generic;

    public class AlphaNumericComparer<T> : IComparer<T>
    {
        private bool _isAscendingSortOrder;

        public AlphaNumericComparer(bool isAscendingSortOrder = true)
        {
            _isAscendingSortOrder = isAscendingSortOrder;
        }

        public int Compare(T x, T y)
        {
            int result = StringHelper.AlphaNumericCompare(x, y);

            if (!_isAscendingSortOrder)
            {
                // Negating the result flips the order, so a result of 1 becomes -1.
                result = 0 - result;
            }

            return result;
        }
    }
}
