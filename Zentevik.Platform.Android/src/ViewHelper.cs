/*
 * Extension helpers for Android views. They switch visibility, rewrite margins, enlarge a view's
 * touch target through its parent, and check recursively whether a view group shows anything.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DynamicData;
using ReactiveUI;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace Zentevik.Platform.Android
{
  public static class ViewHelper
  {
    public static void SetIsVisible(this View view, bool isVisible, ViewStates hiddenState = ViewStates.Gone)
    {
      // Gone is the default hidden state, which also frees the view's layout space. Invisible
      // keeps the space.
      if (isVisible)
        view.Visibility = ViewStates.Visible;
      else
        view.Visibility = hiddenState;
    }

    public static void SetMargins(this View view, int left, int top, int right, int bottom)
    {
      // The cast requires that the view already has margin-capable layout parameters.
      var marginParams = (ViewGroup.MarginLayoutParams)view.LayoutParameters;
      marginParams.SetMargins(left, top, right, bottom);
      // Assigning the parameters back applies the new margins and requests a new layout.
      view.LayoutParameters = marginParams;
    }

    public static void SetTouchArea(this View view, int left, int top, int right, int bottom)
    {
      // The rectangle is in the parent's coordinates. Touches inside it are forwarded to this
      // view.
      var delegateArea = new Rect();
      delegateArea.Top = top;
      delegateArea.Left = left;
      delegateArea.Bottom = bottom;
      delegateArea.Right = right;

      // Requires a parent that is a View. It replaces any touch delegate the parent already has,
      // so a parent supports only one enlarged child.
      var expandedArea = new TouchDelegate(delegateArea, view);
      ((View)view.Parent).TouchDelegate = expandedArea;
    }
    
    /// <summary>
    /// Searches depth-first and returns true at the first leaf view that is not Gone. Invisible
    /// counts as visible here.
    /// </summary>
    public static bool HasVisibleChildren(this ViewGroup viewGroup)
    {
      for (int i = 0; i < viewGroup.ChildCount; i++)
      {
        var child = viewGroup.GetChildAt(i);
        if (child is ViewGroup childGroup)
        {
          // A nested group counts only through its children. An empty group, even a visible one,
          // adds nothing, so a layout holding only an empty LinearLayout returns false.
          if (childGroup.HasVisibleChildren())
            return true;
        }
        else
        {
          if (child.Visibility != ViewStates.Gone)
            return true;
        }
      }

      return false;
    }
  }
}
