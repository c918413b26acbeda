/*
 * Draws text with SkiaSharp so it fits inside a given box, and loads a bitmap and a typeface from
 * resources embedded in the assembly that holds NumericRenderer. The draw methods share one flow:
 * optionally set the paint's size to the larger box dimension, optionally swap in a fallback
 * typeface, then DrawText strips the byte order mark, shrinks the size through GetSizeToFitArea
 * and positions the text by alignment flags. Every method writes the caller's SKPaint, so the
 * shrunken TextSize stays on it after the call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SkiaSharp;

namespace Zentevik.CareTouch.Business
{
    public sealed class SkiaSharpHelper
    {
        private const string BomString = "\uFEFF";
        private const string NumericAlarmsOffLocation = "Images.PngNumericAlarmsOff.png";
        private const string ZentevikFontLocation = "Fonts.Zentevik Healthcare Font 1.0.ttf";

        /// <summary>
        /// Both static fields are loaded once, when the class is first used, and are shared by all
        /// callers; nothing here disposes them.
        /// </summary>
        public static readonly SKBitmap NumericAlarmOffBitmap = GetSkiaBitmap(NumericAlarmsOffLocation);

        public static readonly SKTypeface ZentevikTypeface =
            GetSkTypeface(ZentevikFontLocation);

        public static SKRect DrawTextWithFontFallback(SKCanvas canvas, SKPaint paint, string text, float x,
            float y, float maxWidth, float maxHeight, SkiaAlignments alignment = SkiaAlignments.Left)
        {
            // The count is used as the index of the first character the typeface cannot render;
            // when it covers the whole string, no fallback is needed.
            int glyphs = paint.Typeface.CountGlyphs(text);

            if (glyphs < text.Length)
            {
                var fromTypeFace = paint.Typeface;
                
                // The matched typeface is disposed when the block ends, so the paint's own
                // typeface must be put back before that.
                using (var toTypeface = SKFontManager.Default.MatchCharacter(text[glyphs]))
                {
                    paint.Typeface = toTypeface;
                    var result = DrawText(canvas, paint, text, x, y, maxWidth, maxHeight, alignment);
                    paint.Typeface = fromTypeFace;
                    return result;
                }
            }

            return DrawText(canvas, paint, text, x, y, maxWidth, maxHeight, alignment);
        }
        
        public static SKRect DrawText(SKCanvas canvas, SKPaint paint, string text, float x, float y,
            float maxWidth, float maxHeight, SkiaAlignments alignment = SkiaAlignments.Center)
        {
            // The byte order mark is removed before measuring, so it does not count toward the
            // fitted width.
            text = text.Replace(BomString, string.Empty);

            SKRect textBounds = new SKRect();

            GetSizeToFitArea(paint, text, maxWidth, maxHeight, ref textBounds);

            var xPos = x;
            // Right wins over Left, Bottom wins over Top, and no flag on an axis centers it; for
            // example, maxWidth 100 with text 60 wide centered gives xPos = x + 20.
            if (alignment.HasFlag(SkiaAlignments.Right))
            {
                xPos += (maxWidth - textBounds.Width);
            }
            else if (!alignment.HasFlag(SkiaAlignments.Left))
            {
                xPos += (maxWidth - textBounds.Width) / 2.0f;
            }

            var yPos = y;
            if (alignment.HasFlag(SkiaAlignments.Bottom))
            {
                yPos += (maxHeight - textBounds.Height);
            }
            else if (!alignment.HasFlag(SkiaAlignments.Top))
            {
                yPos += (maxHeight - textBounds.Height) / 2.0f;
            }

            // Measured bounds are relative to the baseline origin, and Top is negative above it;
            // with Top = -30 the baseline goes 30 below yPos, so the glyph tops sit at yPos.
            canvas.DrawText(text, xPos - (textBounds.Left), yPos - (textBounds.Top), paint);

            return textBounds;
        }
        public static SKRect DrawMaxTextWithFontFallback(SKCanvas canvas, SKPaint paint, string text, float x, float y,
            float maxWidth, float maxHeight, SkiaAlignments alignment = SkiaAlignments.Left)
        {
            // Starting from the larger dimension lets the fitting step only shrink the text to its
            // largest fitting size.
            paint.TextSize = maxHeight > maxWidth ? maxHeight : maxWidth;

            return DrawTextWithFontFallback(canvas, paint, text, x, y, maxWidth, maxHeight, alignment);
        }

        public static SKRect DrawMaxText(SKCanvas canvas, SKPaint paint, string text, float x, float y,
            float maxWidth, float maxHeight, SkiaAlignments alignment = SkiaAlignments.Left)
        {
            paint.TextSize = maxHeight > maxWidth ? maxHeight : maxWidth;

            return DrawText(canvas, paint, text, x, y, maxWidth, maxHeight, alignment);
        }

        public static float GetSizeToFitArea(SKPaint paint, string text, float maxWidth, float maxHeight,
            ref SKRect measuredBounds)
        {
            paint.MeasureText(text, ref measuredBounds);

            var ratioWidth = maxWidth / measuredBounds.Width;
            var ratioHeight = maxHeight / measuredBounds.Height;

            // The size only ever shrinks, and in a single step; an empty measurement gives an
            // infinite or NaN ratio, which never compares below 1, so the size stays.
            if (ratioHeight < 1f || ratioWidth < 1f)
            {
                // The tighter ratio wins and is floored: measured 200×40 in a 100×60 box at size
                // 48 gives ratio 0.5 and size 24.
                var ratio = ratioWidth < ratioHeight ? ratioWidth : ratioHeight;

                paint.TextSize = (float) Math.Floor(paint.TextSize * ratio);
                paint.MeasureText(text, ref measuredBounds);
            }

            return paint.TextSize;
        }

        public static float GetMaxCommonFittedTextSize(SKPaint paint, IList<string> texts, float pixelWidthConstraint,
            float pixelHeightConstraint)
        {
            SKRect measuredBounds = new SKRect();
            paint.TextSize = pixelHeightConstraint > pixelWidthConstraint ? pixelHeightConstraint : pixelWidthConstraint;

            // The size shrinks cumulatively across texts, so each one is fitted at whatever size
            // the earlier ones left, and the result is the smallest size any text needed. Null or
            // empty entries are skipped.
            foreach (var text in texts)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    GetSizeToFitArea(paint, text, pixelWidthConstraint, pixelHeightConstraint,
                        ref measuredBounds);
                }
            }

            return paint.TextSize;
        }
        
        public static SKBitmap GetSkiaBitmap(string path)
        {
            var currentAssembly = Assembly.GetAssembly(typeof(NumericRenderer));
            SKBitmap bitmap = null;

            // Open assembly resource stream
            using (var embeddedResourceStream = EmbeddedResourceHelper.GetEmbeddedResourceStream(currentAssembly, path))
            {
                // Create a SkiaSharp managed stream
                using (var managedStream = new SKManagedStream(embeddedResourceStream))
                {
                    // Load bitmap from stream
                    bitmap = SKBitmap.Decode(managedStream);
                }
            }

            return bitmap;
        }

        public static SKTypeface GetSkTypeface(string resourceFileName)
        {
            var currentAssembly = Assembly.GetAssembly(typeof(NumericRenderer));
            SKTypeface skTypeface = null;

            // Open assembly resource stream
            using (var embeddedResourceStream =
                EmbeddedResourceHelper.GetEmbeddedResourceStream(currentAssembly, resourceFileName))
            {
                // The font file is not shipped; without it the text is drawn in Skia's default
                // typeface.
                if (embeddedResourceStream == null)
                {
                    return SKTypeface.Default;
                }

                //needs to be opened inside to be copied into to memory stream.
                using (var memoryStream = new MemoryStream())
                {
                    embeddedResourceStream.CopyTo(memoryStream);

                    // The bytes are copied into an array, so the Skia stream no longer depends on
                    // the resource stream that is disposed when the outer block ends.
                    using (var managedStream = new SKMemoryStream(memoryStream.ToArray()))
                    {
                        // Create typeface from stream
                        skTypeface = SKTypeface.FromStream(managedStream);
                    }
                }
            }

            return skTypeface;
        }
    }
}
