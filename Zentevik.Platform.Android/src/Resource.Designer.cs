#pragma warning disable 1591

namespace Zentevik.Platform.Android
{
    /// <summary>
    /// This library's resources (Resources/). The app's build gives each the app's id, through
    /// ResourceIdManager.UpdateIdValues.
    /// </summary>
    public partial class Resource
    {
        static Resource()
        {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

        public partial class Id
        {
            public static int ProgressDialogExButtonCancel = 2131230932;

            public static int ProgressDialogExMessage = 2131230933;

            static Id()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
        }

        public partial class Layout
        {
            public static int LayoutProgressDialogEx = 2131427422;

            static Layout()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
        }
    }
}
#pragma warning restore 1591
