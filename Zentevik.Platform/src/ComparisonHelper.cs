/*
 * Comparison helpers: element-wise array equality, an all-zero check for byte arrays built on that
 * equality, a count of true arguments, and an extension method that tests membership in a list of
 * values.
 */
namespace Zentevik.Platform
{
    using System;
    using System.Linq;

    /// <summary>
    /// Methoden für vergleiche
    /// </summary>
    public static class ComparisonHelper
    {
        public static bool IsEqual<T>(T[] object1, T[] object2) where T : IEquatable<T>
        {
            // Two null arrays are equal, and a null array never equals a non-null one.
            if (object1 == null)
            {
                return object2 == null;
            }
            else
            {
                if (object2 == null)
                {
                    return false;
                }
                else // both objects are not null
                {
                    if (Object.ReferenceEquals(object1, object2))
                    {
                        return true;
                    }
                    else
                    {
                        // Arrays of different lengths are unequal without looking at any elements;
                        // otherwise the first mismatch ends the loop with false.
                        if (object1.Length == object2.Length)
                        {
                            for (int i = 0; i < object1.Length; i++)
                            {
                                if (object1[i].Equals(object2[i]) == false)
                                {
                                    return false;
                                }
                            }
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check if the array is all zeros.
        /// </summary>
        /// <param name="array">byte array to check</param>
        /// <returns>true if all zeros, false otherwise</returns>
        public static bool IsEqualToZero(byte[] array)
        {
            // The input is compared with a zero-filled array of the same length, so an empty array
            // gives true.
            byte[] zeroArray = new byte[array.Length];

            for (int i = 0; i < array.Length; i++)
            {
                zeroArray[i] = 0;
            }

            return IsEqual(array, zeroArray);
        }

        public static int Truth(params bool[] booleans)
        {
            // Counts the true arguments: Truth(true, false, true) returns 2.
            return booleans.Count(b => b);
        }

        public static bool IsOneOf<T>(this T val, params T[] values) where T : struct
        {
            // Used as an extension, for example day.IsOneOf(a, b); LINQ Contains compares with
            // default equality.
            return values.Contains(val);
        }
    }
}
