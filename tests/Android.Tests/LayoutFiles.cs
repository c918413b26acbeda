/*
 * Builds view trees for the platform's layouts from XML files copied beside the test assembly.
 * InflateLayout turns a layout id back into its resource field name and loads that file, and
 * Create then makes one widget per element, depth first. Only the android:id and
 * android:visibility="gone" attributes are applied. Menus and preferences throw, while values, raw
 * resources and assets give null.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.Tests
{
    /// <summary>
    /// Reads Zentevik.Platform.Android's layout files as a host would: each element becomes the widget of that name and
    /// android:id="@+id/x" takes Zentevik.Platform.Android's Resource.Id.x.
    /// </summary>
    internal sealed class LayoutFiles : IHostResources
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public View InflateLayout(Context context, int layoutId, ViewGroup root)
        {
            var name = ResourceName(typeof(Zentevik.Platform.Android.Resource.Layout), layoutId);
            // For example, a layout id whose Resource.Layout field is named foo loads
            // BaseDirectory/layout/foo.xml.
            var path = Path.Combine(AppContext.BaseDirectory, "layout", name + ".xml");
            return Create(context, XDocument.Load(path).Root);
        }

        private static View Create(Context context, XElement element)
        {
            // With throwOnError set to true, an element naming no Android.Widget class throws here
            // rather than giving null. That includes a plain View or a fully qualified custom
            // class. The class also needs a constructor taking just a Context.
            var type = typeof(View).Assembly.GetType("Android.Widget." + element.Name.LocalName, true);
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
            {
                // For example, "@+id/cancel" takes the text after '/', "cancel", and uses
                // Resource.Id.cancel's value. An id with no such field makes GetField return null,
                // and GetValue then throws.
                view.Id = (int)typeof(Zentevik.Platform.Android.Resource.Id).GetField(id.Substring(id.IndexOf('/') + 1)).GetValue(null);
            }
            // Only "gone" is mapped. Any other value leaves the widget's default visibility.
            if ((string)element.Attribute(AndroidNs + "visibility") == "gone")
            {
                view.Visibility = ViewStates.Gone;
            }
            // Children are added through a cast, so an element with children whose widget is not a
            // ViewGroup throws an InvalidCastException.
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Create(context, child));
            }
            return view;
        }

        /// <summary>
        /// A linear search over the public static int fields of the given Resource class; the first
        /// field holding the id wins. An id that no field holds throws an ArgumentException.
        /// </summary>
        private static string ResourceName(Type kind, int id)
        {
            foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if ((int)field.GetValue(null) == id)
                {
                    return field.Name;
                }
            }
            throw new ArgumentException("No resource " + id);
        }

        public void InflateMenu(Context context, int menuId, IMenu menu) => throw new NotSupportedException();

        public void InflatePreferences(Context context, int xmlId, AndroidX.Preference.PreferenceGroup screen) => throw new NotSupportedException();

        /// <summary>
        /// Lookups for values, raw files and assets give null, so code asking for them gets nothing
        /// rather than an exception.
        /// </summary>
        public string GetValue(int id) => null;

        public Stream OpenRaw(int id) => null;

        public Stream OpenAsset(string fileName) => null;
    }
}
