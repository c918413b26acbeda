using System.Collections.Generic;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Sorts alerts highest priority first: by severity (red, then yellow, then the cyan levels,
    /// alerts without a severity last), and within one severity the newest onset first.
    /// </summary>
    public class MobileAlertComparer : IComparer<MobileAlert>
    {
        public int Compare(MobileAlert x, MobileAlert y)
        {
            var result = GetRank(x.Severity).CompareTo(GetRank(y.Severity));
            if (result == 0)
            {
                result = y.OnsetTime.CompareTo(x.OnsetTime);
            }

            return result;
        }

        /// <summary>
        /// The severity values count up from red (0); Unknown (-1) means no severity and ranks last.
        /// </summary>
        private static int GetRank(MobileAlertTypes severity)
        {
            return severity == MobileAlertTypes.Unknown ? int.MaxValue : (int)severity;
        }
    }
}
