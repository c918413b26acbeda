using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zentevik.Platform
{
    /// <summary>
    /// String comparisons and formatting used across the platform. Equality, prefix and suffix
    /// tests ignore case unless the name says Exactly; formatting uses the invariant culture.
    /// Most members can be called statically or as extensions.
    /// </summary>
    public static class StringHelper
    {
        public static bool IsEqual(this string x, string y)
        {
            return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsExactlyEqual(this string x, string y)
        {
            return string.Equals(x, y, StringComparison.Ordinal);
        }

        public static int Compare(string x, string y)
        {
            return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
        }

        public static bool StartsWith(string text, string value)
        {
            return text != null && text.StartsWith(value, StringComparison.OrdinalIgnoreCase);
        }

        public static bool EndsWith(string text, string value)
        {
            return text != null && text.EndsWith(value, StringComparison.OrdinalIgnoreCase);
        }

        public static bool Contains(string text, string value)
        {
            return text != null && text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static string Format(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Splits on any of the separators and drops empty tokens, e.g. "/logs/a.txt" split on
        /// "://" gives "logs" and "a.txt".
        /// </summary>
        public static string[] Tokenize(string text, char[] separators)
        {
            return text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string Join(string separator, IEnumerable<string> values)
        {
            return string.Join(separator, values);
        }

        public static string Join<T>(string separator, IEnumerable<T> items, Func<T, string> selector)
        {
            return Join(separator, false, items, selector);
        }

        /// <summary>
        /// Joins the selected text of each item; with skipEmpty, null or empty texts are left out.
        /// </summary>
        public static string Join<T>(string separator, bool skipEmpty, IEnumerable<T> items, Func<T, string> selector)
        {
            var values = items.Select(selector);
            if (skipEmpty)
            {
                values = values.Where(x => !string.IsNullOrEmpty(x));
            }
            return string.Join(separator, values);
        }

        /// <summary>
        /// One message per line.
        /// </summary>
        public static string JoinMessages(IEnumerable<string> messages)
        {
            return string.Join(Environment.NewLine, messages);
        }

        /// <summary>
        /// The formatted header on the first line, the messages below it.
        /// </summary>
        public static string JoinHeaderAndBodyMessages(string header, IEnumerable<string> messages, params object[] headerArgs)
        {
            var formattedHeader = headerArgs == null || headerArgs.Length == 0 ? header : Format(header, headerArgs);
            return formattedHeader + Environment.NewLine + JoinMessages(messages);
        }

        public static int AlphaNumericCompare<T>(T x, T y)
        {
            return AlphaNumericCompare(x?.ToString(), y?.ToString());
        }

        /// <summary>
        /// Compares runs of digits by their number and other runs as text ignoring case, so
        /// "Bed 9" comes before "Bed 10". Null comes first.
        /// </summary>
        public static int AlphaNumericCompare(this string x, string y)
        {
            if (x == null || y == null)
            {
                return x == null ? (y == null ? 0 : -1) : 1;
            }

            int i = 0;
            int j = 0;
            while (i < x.Length && j < y.Length)
            {
                var runX = GetRun(x, ref i);
                var runY = GetRun(y, ref j);
                int result;
                if (char.IsDigit(runX[0]) && char.IsDigit(runY[0]))
                {
                    var numberX = runX.TrimStart('0');
                    var numberY = runY.TrimStart('0');
                    result = numberX.Length.CompareTo(numberY.Length);
                    if (result == 0)
                    {
                        result = string.CompareOrdinal(numberX, numberY);
                    }
                }
                else
                {
                    result = string.Compare(runX, runY, StringComparison.CurrentCultureIgnoreCase);
                }

                if (result != 0)
                {
                    return result;
                }
            }
            return (x.Length - i).CompareTo(y.Length - j);
        }

        private static string GetRun(string text, ref int index)
        {
            int start = index;
            bool isDigit = char.IsDigit(text[index]);
            while (index < text.Length && char.IsDigit(text[index]) == isDigit)
            {
                index++;
            }
            return text.Substring(start, index - start);
        }
    }
}
