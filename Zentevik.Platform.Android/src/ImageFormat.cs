/*
 * Exposes Android's PNG bitmap compression format as an untyped object value.
 */
using Android.Graphics;

namespace Zentevik.Platform.Android
{
    public sealed class ImageFormat
  {
    public static object Png => Bitmap.CompressFormat.Png;
  }
}
