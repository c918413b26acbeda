using System;

namespace Zentevik.Platform
{
    /// <summary>
    /// Event arguments that carry one value.
    /// </summary>
    public class GenericEventArgs<T> : EventArgs
    {
        public GenericEventArgs(T obj)
        {
            Object = obj;
        }

        public T Object { get; }
    }

    /// <summary>
    /// Event arguments that carry two values.
    /// </summary>
    public class GenericEventArgs<T1, T2> : EventArgs
    {
        public GenericEventArgs(T1 obj1, T2 obj2)
        {
            Object1 = obj1;
            Object2 = obj2;
        }

        public T1 Object1 { get; }

        public T2 Object2 { get; }
    }

    /// <summary>
    /// Event arguments that carry three values.
    /// </summary>
    public class GenericEventArgs<T1, T2, T3> : EventArgs
    {
        public GenericEventArgs(T1 obj1, T2 obj2, T3 obj3)
        {
            Object1 = obj1;
            Object2 = obj2;
            Object3 = obj3;
        }

        public T1 Object1 { get; }

        public T2 Object2 { get; }

        public T3 Object3 { get; }
    }
}
