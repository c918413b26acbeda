/*
 * Extends the ViewPager tab listener so that, besides the page switching done by the base class,
 * the selected tab's image turns white at the larger selected size and an unselected tab's image
 * turns gray at the normal size. Both sizes are read once from dimension resources, and tabs
 * without a custom view are left alone.
 */
using Android.Content.Res;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Tabs;

namespace Zentevik.CareTouch.Android
{
    public class PatientDetailsSelectedTabListener : TabLayout.ViewPagerOnTabSelectedListener
    {
        private readonly int normalImageTabSize;
        private readonly int selectedImageTabSize;

        public PatientDetailsSelectedTabListener(ViewPager viewPager, Resources resources) : base(viewPager)
        {
            // Dimensions are converted to whole pixels, and each is used for both width and
            // height, so the tab image stays square.
            normalImageTabSize = (int)resources.GetDimension(Resource.Dimension.patient_details_fragment_framelayout_width);
            selectedImageTabSize = (int)resources.GetDimension(Resource.Dimension.patient_details_fragment_framelayout_selected_width);
        }

        public void UpdateUIForSelectedTab(TabLayout.Tab tab)
        {
            if (tab.CustomView != null)
            {
                ImageView image = tab.CustomView.FindViewById<ImageView>(Resource.Id.patient_details_fragment_imageview);
                image.SetColorFilter(global::Android.Graphics.Color.White);
                global::Android.Views.ViewGroup.LayoutParams layoutParams = image.LayoutParameters;
                layoutParams.Height = selectedImageTabSize;
                layoutParams.Width = selectedImageTabSize;
                // Assigning the changed params back to the image is what makes the new size take
                // effect in layout.
                image.LayoutParameters = layoutParams;
            }
        }

        public override void OnTabSelected(TabLayout.Tab tab)
        {
            // The image is restyled before the base listener switches the ViewPager page.
            UpdateUIForSelectedTab(tab);
            base.OnTabSelected(tab);
        }

        public override void OnTabUnselected(TabLayout.Tab tab)
        {
            // As in the selected path, a tab without a custom view is skipped.
            if (tab.CustomView != null)
            {
                ImageView image = tab.CustomView.FindViewById<ImageView>(Resource.Id.patient_details_fragment_imageview);
                // The gray tint and the normal size undo what UpdateUIForSelectedTab applied.
                image.SetColorFilter(global::Android.Graphics.Color.Gray);
                global::Android.Views.ViewGroup.LayoutParams layoutParams = image.LayoutParameters;
                layoutParams.Height = normalImageTabSize;
                layoutParams.Width = normalImageTabSize;
                image.LayoutParameters = layoutParams;
            }
            base.OnTabUnselected(tab);
        }
    }
}
