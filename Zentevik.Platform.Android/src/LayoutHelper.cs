/*
 * Rebuilds a LinearLayout as a vertical stack of horizontal rows, flowing the given views left to
 * right. Each view is put in its own wrap-content cell and measured at its natural size. Cells are
 * added to the current row until the running width reaches the main layout's measured width; then
 * the row is added and a new one starts. Call it after the main layout has been measured, since
 * its width is read before anything changes.
 */
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Zentevik.Platform.Android
{
    public sealed class LayoutHelper
    {
        public static void AddViewsToLayout(Context context, LinearLayout mainLayout, View[] views)
        {
            // This is read before RemoveAllViews. If the layout has not been measured yet it is 0,
            // and each row then holds a single view.
            var mainMeasuredWidth = mainLayout.MeasuredWidth;

            mainLayout.RemoveAllViews();

            mainLayout.Orientation = Orientation.Vertical;

            var horizontalLayout = new LinearLayout(context);
            horizontalLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            horizontalLayout.SetGravity(GravityFlags.Left);
            horizontalLayout.Orientation = Orientation.Horizontal;

            var horizontalMeasuredWidth = 0;

            for (var i = 0; i < views.Length; i++)
            {
                var view = new LinearLayout(context);
                view.Orientation = Orientation.Horizontal;
                view.SetGravity(GravityFlags.CenterHorizontal | GravityFlags.Bottom);
                view.LayoutParameters = new LinearLayout.LayoutParams(new AbsListView.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent));

                // Measure(0, 0) passes an unspecified measure spec, so the view reports its
                // natural size.
                views[i].Measure(0, 0); // Without this, MeasuredWidth would be 0
                view.AddView(views[i], new LinearLayout.LayoutParams(views[i].MeasuredWidth, ViewGroup.LayoutParams.WrapContent));
                view.Measure(0, 0); // After the new view has been added

                horizontalMeasuredWidth += view.MeasuredWidth;

                // The equality holds for the first cell, so that cell is placed even when it is
                // wider than the layout. Example with width 300 and cells 120, 120, 100: totals
                // 120 and 240 stay in row one, and 340 starts row two with the 100 cell.
                if (horizontalMeasuredWidth == view.MeasuredWidth || horizontalMeasuredWidth < mainMeasuredWidth)
                {
                    horizontalLayout.AddView(view);
                }
                else
                {
                    mainLayout.AddView(horizontalLayout);
                    horizontalLayout = new LinearLayout(context);
                    horizontalLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    horizontalLayout.Orientation = Orientation.Horizontal;
                    horizontalLayout.SetGravity(GravityFlags.Left);
                    horizontalLayout.AddView(view, new LinearLayout.LayoutParams(view.MeasuredWidth, view.MeasuredHeight));

                    horizontalMeasuredWidth = view.MeasuredWidth;
                }
            }

            // The last row is always added, even when views is empty, which leaves one empty row.
            mainLayout.AddView(horizontalLayout);
        }
    }
}
