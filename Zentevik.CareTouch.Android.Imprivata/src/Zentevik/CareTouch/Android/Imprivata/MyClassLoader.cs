namespace Zentevik.CareTouch.Android.Imprivata
{
    /// <summary>
    /// Class loader handed to the parcel when the identity service's maps are read back.
    /// </summary>
    public class MyClassLoader : Java.Lang.ClassLoader
    {
    }
}
