using System;
using System.Collections.Generic;

namespace Zentevik.Platform
{
    /// <summary>
    /// The DefaultList class defines a serializable list which returns a default
    /// value for any index greater than what has been set.
    /// </summary>
    [Serializable]
    public class DefaultList<T> : List<T> where T : class, new()
    {
        /// <summary>
        /// One shared instance per T is returned for every out-of-range read, so a change to it
        /// shows on all such reads.
        /// </summary>
        private static readonly T _default = new T();

        /// <summary>
        /// Get item at the specified index.  Return a default value if no item is
        /// found.
        /// </summary>
        public new T this[int index]
        {
            get
            {
                if (Count > index)
                    return base[index];

                return _default;
            }
            set
            {
                // Writing does not grow the list; an index at or beyond Count throws.
                base[index] = value;
            }
        }
    }
}
