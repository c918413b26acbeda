// Stands in for the Android platform: Android.Graphics and Android.Graphics.Drawables. Bitmaps hold
// real pixel memory (the app renders into it); a canvas over a bitmap clears it and draws bitmaps on
// it; drawables draw nothing.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Android.Runtime;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb)
        {
            A = (byte)(argb >> 24);
            R = (byte)(argb >> 16);
            G = (byte)(argb >> 8);
            B = (byte)argb;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255) { }

        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

        public static Color Black => new Color(0, 0, 0);
        public static Color DarkBlue => new Color(0, 0, 139);
        public static Color DarkGray => new Color(169, 169, 169);
        public static Color Gold => new Color(255, 215, 0);
        public static Color Gray => new Color(128, 128, 128);
        public static Color LightGray => new Color(211, 211, 211);
        public static Color LightSeaGreen => new Color(32, 178, 170);
        public static Color Transparent => new Color(0, 0, 0, 0);
        public static Color White => new Color(255, 255, 255);

        /// <summary>#RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            // Hex digits are parsed with or without the leading #, and colour names fail in
            // uint.Parse, whereas Android needs the # for hex and also accepts names such as red.
            var hex = colorString.TrimStart('#');
            uint value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (hex.Length == 6)
            {
                value |= 0xFF000000;
            }
            else if (hex.Length != 8)
            {
                throw new ArgumentException("Unknown color " + colorString);
            }
            return new Color(unchecked((int)value));
        }

        public static implicit operator int(Color color) => color.ToArgb();
    }

    public struct Point
    {
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect() { }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
    }

    public class Typeface : Java.Lang.Object
    {
    }

    public static class PorterDuff
    {
        public enum Mode
        {
            Clear = 0,
        }
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }

        public float TextSize { get; set; } = 14f;

        /// <summary>Text has no font here: a character is taken as half the text size wide.</summary>
        public float MeasureText(string text) => (text?.Length ?? 0) * TextSize / 2f;
    }

    /// <summary>Pixels in unmanaged memory, 4 bytes each, that the app's renderer writes into.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        private IntPtr _pixels;

        private Bitmap(int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("width and height must be > 0");
            }
            Width = width;
            Height = height;
            _pixels = Marshal.AllocHGlobal(width * height * 4);
            Erase();
        }

        public int Width { get; }

        public int Height { get; }

        public int Density { get; set; } = 160;

        public bool IsRecycled => _pixels == IntPtr.Zero;

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            // The rectangle is not checked against the source's size here, while Android throws
            // IllegalArgumentException when the rectangle reaches past the source bitmap.
            var bitmap = new Bitmap(width, height);
            var row = new byte[width * 4];
            for (int i = 0; i < height; i++)
            {
                Marshal.Copy(source._pixels + ((y + i) * source.Width + x) * 4, row, 0, row.Length);
                Marshal.Copy(row, 0, bitmap._pixels + i * width * 4, row.Length);
            }
            bitmap.Density = source.Density;
            return bitmap;
        }

        public IntPtr LockPixels() => _pixels;

        /// <summary>Makes every pixel transparent.</summary>
        internal void Erase()
        {
            var zeros = new byte[Width * 4];
            for (int row = 0; row < Height; row++)
            {
                Marshal.Copy(zeros, 0, _pixels + row * Width * 4, zeros.Length);
            }
        }

        public void UnlockPixels() { }

        public void Recycle()
        {
            if (_pixels != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_pixels);
                _pixels = IntPtr.Zero;
            }
        }

        protected override void Dispose(bool disposing)
        {
            Recycle();
            base.Dispose(disposing);
        }

        public sealed class Config : Java.Lang.Object
        {
            private Config() { }

            public static Config Argb8888 { get; } = new Config();
        }

        public enum CompressFormat
        {
            Png = 1,
        }
    }

    /// <summary>Draws on its bitmap, whose pixels are premultiplied RGBA (as the app's renderers write them).</summary>
    public class Canvas : Java.Lang.Object
    {
        public Canvas() { }

        public Canvas(Bitmap bitmap)
        {
            Target = bitmap;
            Width = bitmap.Width;
            Height = bitmap.Height;
        }

        internal Bitmap Target { get; }

        public int Width { get; }

        public int Height { get; }

        /// <summary>Clear (the one mode there is) makes every pixel transparent.</summary>
        public void DrawColor(Color color, PorterDuff.Mode mode) => Target?.Erase();

        /// <summary>Draws the bitmap over the canvas's pixels (source over).</summary>
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            // The paint and the bitmaps' densities are not used: the bitmap is copied pixel for
            // pixel at the truncated offsets, whereas Android scales a bitmap whose density
            // differs from the canvas's.
            if (Target == null)
            {
                return;
            }
            IntPtr source = bitmap.LockPixels(), pixels = Target.LockPixels();
            int x0 = (int)left, y0 = (int)top;
            int right = Math.Min(Width, x0 + bitmap.Width), bottom = Math.Min(Height, y0 + bitmap.Height);
            for (int y = Math.Max(0, y0); y < bottom; y++)
            {
                for (int x = Math.Max(0, x0); x < right; x++)
                {
                    // A pixel read as a little-endian int has its alpha in the top byte.
                    uint color = (uint)Marshal.ReadInt32(source, ((y - y0) * bitmap.Width + x - x0) * 4);
                    uint keep = 255 - (color >> 24);
                    if (keep == 255)
                    {
                        continue;
                    }
                    int offset = (y * Width + x) * 4;
                    uint under = keep == 0 ? 0 : (uint)Marshal.ReadInt32(pixels, offset);
                    uint blended = 0;
                    for (int shift = 0; shift < 32; shift += 8)
                    {
                        blended |= (((color >> shift) & 255) + ((under >> shift) & 255) * keep / 255) << shift;
                    }
                    Marshal.WriteInt32(pixels, offset, (int)blended);
                }
            }
        }
    }

    /// <summary>The texture behind a TextureView, handed out when its surface becomes available.</summary>
    public class SurfaceTexture : Java.Lang.Object
    {
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>A drawable resource or colour; nothing is drawn.</summary>
    public class Drawable : Java.Lang.Object
    {
        public int ResourceId { get; set; }

        /// <summary>
        /// A fixed 24 in this stub; Android's base Drawable and its ColorDrawable report -1,
        /// meaning they have no intrinsic size.
        /// </summary>
        public int IntrinsicWidth { get; set; } = 24;

        public int IntrinsicHeight { get; set; } = 24;

        /// <summary>
        /// Bounds are not kept in this stub, while Android stores them and hands them back from
        /// Bounds.
        /// </summary>
        public void SetBounds(int left, int top, int right, int bottom) { }

        public void Draw(Canvas canvas) { }

        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }

        public void SetCallback(ICallback callback) { }

        public interface ICallback : IJavaObject
        {
        }
    }

    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable(Shapes.Shape shape) { Shape = shape; }

        public Shapes.Shape Shape { get; }

        public Paint Paint { get; } = new Paint();
    }

    public class LayerDrawable : Drawable
    {
        public LayerDrawable(Drawable[] layers) { Layers = layers; }

        public Drawable[] Layers { get; }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }

        public Color Color { get; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }

        public Bitmap Bitmap { get; }
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object
    {
    }

    public class RectShape : Shape
    {
    }
}
