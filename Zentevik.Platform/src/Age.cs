/*
 * Holds an age as years, months and days, plus a separate total day count. All four values are
 * stored exactly as passed, and the constructor does not check them against each other.
 */
namespace Zentevik.Platform
{
    public class Age
    {
        private int _years;

        private int _months;

        private int _days;

        /// <summary>
        /// Set by the caller on its own; it is not derived from the years, months and days fields.
        /// </summary>
        private int _totalDays;

        public Age(int years, int months, int days, int totalDays)
        {
            _years = years;
            _months = months;
            _days = days;
            _totalDays = totalDays;
        }

        public int TotalDays
        {
            get
            {
                return _totalDays;
            }
        }

        public int Days
        {
            get
            {
                return _days;
            }
        }

        public int Months
        {
            get
            {
                return _months;
            }
        }

        public int TotalMonths
        {
            get
            {
                // Derived, not stored: 2 years and 5 months gives 2 * 12 + 5 = 29, and days are
                // ignored.
                return _years * 12 + _months;
            }
        }

        public int Years
        {
            get
            {
                return _years;
            }
        }
    }
}
