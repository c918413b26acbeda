using System;
using System.Collections.Generic;
using CareEvent.EventCommunication.Model;
using SkiaSharp;
using Bitmap = Android.Graphics.Bitmap;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Turns the images of an event (base64 encoded image files) into bitmaps to show.
    /// </summary>
    public static class EventImageHelper
    {
        /// <summary>
        /// A bitmap of an event image; disposing it frees the bitmap.
        /// </summary>
        public sealed class EventImage : IDisposable
        {
            public EventImage(Bitmap bitmap)
            {
                AndroidBitmap = bitmap;
            }

            public Bitmap AndroidBitmap { get; set; }

            public void Dispose()
            {
                AndroidBitmap?.Recycle();
                AndroidBitmap?.Dispose();
            }
        }

        /// <summary>
        /// The image of the info, or null when it has none or it cannot be read.
        /// </summary>
        public static EventImage GetImage(ImageInfo info)
        {
            return Decode(info.ImageString);
        }

        /// <summary>
        /// The overlays of the info in their order; null for one that cannot be read.
        /// </summary>
        public static IEnumerable<EventImage> GetOverlays(ImageInfo info)
        {
            foreach (var overlay in info.OverlayStrings)
            {
                yield return Decode(overlay);
            }
        }

        private static EventImage Decode(string imageString)
        {
            if (string.IsNullOrEmpty(imageString))
            {
                return null;
            }

            try
            {
                using (var skBitmap = SKBitmap.Decode(Convert.FromBase64String(imageString.Trim())))
                {
                    if (skBitmap == null)
                    {
                        return null;
                    }

                    var bitmap = Bitmap.CreateBitmap(skBitmap.Width, skBitmap.Height, Bitmap.Config.Argb8888);
                    var info = new SKImageInfo(skBitmap.Width, skBitmap.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
                    using (var pixmap = skBitmap.PeekPixels())
                    {
                        pixmap.ReadPixels(info, bitmap.LockPixels(), info.RowBytes, 0, 0);
                    }
                    bitmap.UnlockPixels();
                    return new EventImage(bitmap);
                }
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
