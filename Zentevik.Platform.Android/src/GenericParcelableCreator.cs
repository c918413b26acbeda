/*
 * Implements Android's Parcelable creator contract: reading an object from a Parcel is delegated
 * to the supplied function, and NewArray allocates a T array.
 */
using System;
using Android.OS;
using Java.Lang;

namespace Zentevik.Platform.Android
{
  public class GenericParcelableCreator<T> : Java.Lang.Object, IParcelableCreator
    where T : Java.Lang.Object, new()
  {
    public GenericParcelableCreator(Func<Parcel, T> createFromParcelFunc)
    {
      _createFunc = createFromParcelFunc;
    }

    public Java.Lang.Object CreateFromParcel(Parcel source)
    {
      return _createFunc(source);
    }

    public Java.Lang.Object[] NewArray(int size)
    {
      // The T[] is returned as Java.Lang.Object[] through array covariance, and its elements start
      // as null.
      var ret = new T[size];
      return ret;
    }

    private readonly Func<Parcel, T> _createFunc;
  }
}
