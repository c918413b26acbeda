using Android.Runtime;
using Java.Lang;

namespace Zentevik.Platform.Android
{
    /// <summary>
    /// It is just a way to fool Java that it works with an object, but it is actualy the designated type. Used by View.Tag property.
    /// </summary>
    public class JavaWrapper<T> : Java.Lang.Object
    {
        public T Value { get; set; }

        public JavaWrapper(T value)
        {
            Value = value;
        }
    }
}
