/*
 * Dims an image button while it is disabled. The Enabled setter passes the value to the base
 * button, then sets Alpha to 1 when enabled or to DisabledAlpha, 0.4, when disabled. The three
 * constructors only forward to ImageButton.
 */
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// An image button that looks disabled while it is: its image is dimmed.
    /// </summary>
    public class ImageButtonEx : ImageButton
    {
        private const float DisabledAlpha = 0.4f;

        public ImageButtonEx(Context context) : base(context)
        {
        }

        public ImageButtonEx(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ImageButtonEx(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                base.Enabled = value;
                Alpha = value ? 1f : DisabledAlpha;
            }
        }
    }
}
