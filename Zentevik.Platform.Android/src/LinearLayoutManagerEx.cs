/*
 * A LinearLayoutManager that reports no support for predictive item animations.
 */
using Android.Content;
using AndroidX.RecyclerView.Widget;

namespace Zentevik.Platform.Android
{
  public class LinearLayoutManagerEx : LinearLayoutManager
  {
    public LinearLayoutManagerEx(Context context)
      : base(context)
    {
    }

    public override bool SupportsPredictiveItemAnimations()
    {
      // With false, RecyclerView does not run the predictive pre-layout pass for item animations
      // in this list.
      return false;
    }
  }
}
