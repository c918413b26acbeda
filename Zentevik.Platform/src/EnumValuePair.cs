using System;
using System.Collections.ObjectModel;

namespace Zentevik.Platform
{
    /// <summary>
    /// This class is used for import and export functionality
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class EnumValuePair<T>
    {
        private readonly T _key = default(T);
        private readonly string _value = string.Empty;

        /// <summary>
        /// Creates a new instance of <see cref="Zentevik.Platform.EnumValuePair{T}"/>
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public EnumValuePair(T key, string value)
        {
            this._key = key;
            this._value = value;
        }

        /// <summary>
        /// Gets the key
        /// </summary>
        public T Key
        {
            get { return this._key; }
        }

        /// <summary>
        /// Gets the value
        /// </summary>
        public string Value
        {
            get { return this._value; }
        }

        /// <summary>
        /// Returns a printable string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The constructor accepts a null value, so this check keeps ToString from returning
            // null.
            if (this._value != null)
            {
                return this._value;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// This class is used for import and export functionality
    /// represents a collection of EnumValuePair objects.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class EnumValuePairList<T> : Collection<EnumValuePair<T>>
    {
        /// <summary>
        /// Finds the first occurence of item
        /// </summary>
        /// <param name="item"></param>
        /// <returns>Returns {EnumValuePair<T>} of the item</returns>
        public EnumValuePair<T> FindItem(T item)
        {
            foreach (EnumValuePair<T> pair in this)
            {
                // Matching uses the Equals method of the stored key, so a pair with a null
                // reference key throws here.
                if (pair.Key.Equals(item))
                {
                    return pair;
                }
            }
           // Null is returned when no key matches, so callers must check before they use the
           // result.
           return null;
        }
    }
}
