using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace Zentevik.Platform.Android
{
    /// <summary>
    /// It is just a way to fool Java that it works with an object, but it is actualy the designated type. Necessary when the type can be null. Used by View.Tag property.
    /// </summary>
    public class ValueWrapper<T> : Java.Lang.Object where T : struct
    {
        public T Value { get; set; }

        public ValueWrapper(T value)
        {
            Value = value;
        }
    }
}
