using System;
using System.Collections.Generic;

namespace Zentevik.Platform
{
    /// <summary>
    /// This class is used for import and export functionality
    /// </summary>
    [Serializable]
    public class DefaultStringList : List<string>
    {
        /// <summary>
        /// Indexer for DefaultStringList
        /// </summary>
        /// <param name="index"></param>
        /// <returns>Returns string with index</returns>
        public new string this[int index]
        {
            get
            {
                // Only reads at or past the end fall back to an empty string; a negative index
                // still reaches the base indexer and throws.
                if (Count > index)
                {
                    return base[index];
                }
                
                return string.Empty;
            }
            set
            {
                // Writes get no such leniency, so setting an index at or past Count throws.
                base[index] = value;
            }
        }
    }
}
