using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;

namespace Zentevik.Platform
{
    /// <summary>
    /// The actions a FunctionQueue holds, oldest first.
    /// </summary>
    public class ActionQueue : Queue<Action>
    {
    }

    /// <summary>
    /// A dictionary keyed by strings that ignores the case of its keys, as the string comparisons
    /// of StringHelper do.
    /// </summary>
    [Serializable]
    public class StringDictionary<T> : Dictionary<string, T>
    {
        public StringDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        protected StringDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class StringToStringDictionary : StringDictionary<string>
    {
        public StringToStringDictionary()
        {
        }

        protected StringToStringDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class GuidList : List<Guid>
    {
    }

    [Serializable]
    public class GuidHashSet : HashSet<Guid>
    {
        public GuidHashSet()
        {
        }

        protected GuidHashSet(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    public class ObjectList : List<object>
    {
    }

    public class UriList : List<Uri>
    {
    }

    public class IPAddressList : List<IPAddress>
    {
    }

    [Serializable]
    public class DayOfWeekList : List<DayOfWeek>
    {
    }

    [Serializable]
    public class ResultInfoList : List<ResultInfo>
    {
    }

    public class DelayedCallbackList : List<DelayedCallback>
    {
    }

    public class DelayedCallbackHeap : Heap<DelayedCallback>
    {
        public DelayedCallbackHeap(Comparison<DelayedCallback> comparison) : base(comparison)
        {
        }
    }

    /// <summary>
    /// Thread id to usage count.
    /// </summary>
    public class UintToIntDictionary : Dictionary<uint, int>
    {
    }

    /// <summary>
    /// Locked object to the threads (and their usage counts) that hold it.
    /// </summary>
    public class ObjectIntToIntDictionary : Dictionary<object, UintToIntDictionary>
    {
    }

    /// <summary>
    /// An IComparer built from a comparison delegate.
    /// </summary>
    public class GenericComparer<T> : IComparer<T>
    {
        private readonly Comparison<T> _comparison;

        public GenericComparer(Comparison<T> comparison)
        {
            _comparison = comparison;
        }

        public int Compare(T x, T y)
        {
            return _comparison(x, y);
        }
    }
}
