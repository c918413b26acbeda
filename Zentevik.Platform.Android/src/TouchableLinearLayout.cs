using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Zentevik.Platform.Android
{
    public class TouchableLinearLayout : LinearLayout
    {
        public TouchableLinearLayout(Context context, IAttributeSet attrs)
           : base(context, attrs)
        {
        }

        /// <summary>
        /// The result of the base handling is returned unchanged; only the event's action is
        /// rewritten to Cancel afterwards.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            var ret = base.OnTouchEvent(e);
            // Reset event action to get children UI weirdo touch events failed issue.
            e.Action = global::Android.Views.MotionEventActions.Cancel;
            return ret;
        }
    }
}
