// Stands in for the Android host (the phone's OS that runs the app): its resource system. It reads
// the app's resource files (layouts, menus, preference screens, values, raw files, assets) as the
// packaged app would have them, finding each file by the name its id has in the app's Resource class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    internal sealed class AppResources : IHostResources
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly XNamespace AppNs = "http://schemas.android.com/apk/res-auto";

        private readonly Type _resource;
        private readonly string[] _resourceDirs;
        private readonly string _assetsDir;
        private readonly Dictionary<int, string> _values = new Dictionary<int, string>();
        private readonly Dictionary<string, Type> _types = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The app's Resource class and its Resources folders, the app's first, then its libraries'.</summary>
        public AppResources(Type resource, string assetsDir, params string[] resourceDirs)
        {
            _resource = resource;
            _assetsDir = assetsDir;
            _resourceDirs = resourceDirs.Where(Directory.Exists).ToArray();
            // Views come from the platform, the app and the app's libraries that build on the platform.
            var platform = typeof(View).Assembly;
            var libraries = resource.Assembly.GetReferencedAssemblies().Select(Assembly.Load)
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == platform.GetName().Name));
            foreach (var assembly in new[] { platform, resource.Assembly }.Concat(libraries))
            {
                foreach (var type in assembly.GetExportedTypes())
                {
                    _types[type.FullName] = type;
                }
            }
            ReadValues();
        }

        /// <summary>The name of each id in the app's Resource.Id (for showing views).</summary>
        public IEnumerable<KeyValuePair<int, string>> IdNames => Fields("Id").Select(f => new KeyValuePair<int, string>((int)f.GetValue(null), f.Name));

        public int? Id(string name) => (int?)Kind("Id")?.GetField(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null);

        public View InflateLayout(Context context, int layoutId, ViewGroup root)
        {
            var file = FindFile("layout", "Layout", layoutId);
            // A layout with no file gives null here, while Android's inflater throws
            // Resources.NotFoundException for an unknown layout id.
            return file == null ? null : CreateView(context, XDocument.Load(file).Root, root);
        }

        public void InflateMenu(Context context, int menuId, IMenu menu)
        {
            var file = FindFile("menu", "Menu", menuId) ?? throw new InflateException("Menu #0x" + menuId.ToString("x") + " not found");
            int order = 0;
            // Nested items are added flat to this one menu, with only their title, id, visibility
            // and action view class, while Android builds submenus and reads attributes such as
            // icon and showAsAction.
            foreach (var element in XDocument.Load(file).Root.Descendants("item"))
            {
                var item = menu.Add(0, IdOf(element) ?? 0, order++, Text((string)element.Attribute(AndroidNs + "title")));
                if ((string)element.Attribute(AndroidNs + "visible") == "false")
                {
                    item.SetVisible(false);
                }
                var actionViewClass = (string)element.Attribute(AppNs + "actionViewClass");
                if (actionViewClass != null)
                {
                    item.SetActionView((View)Construct(ViewType(actionViewClass), context, element));
                }
            }
        }

        public void InflatePreferences(Context context, int xmlId, AndroidX.Preference.PreferenceGroup screen)
        {
            var file = FindFile("xml", "Xml", xmlId) ?? throw new InflateException("Xml #0x" + xmlId.ToString("x") + " not found");
            AddPreferences(context, XDocument.Load(file).Root, screen);
        }

        /// <summary>
        /// An id with no value gives null here, while Android's getString throws
        /// Resources.NotFoundException.
        /// </summary>
        public string GetValue(int id) => _values.TryGetValue(id, out var value) ? value : null;

        public Stream OpenRaw(int id)
        {
            foreach (var name in Names("Raw", id))
            {
                foreach (var dir in _resourceDirs.Select(d => Path.Combine(d, "raw")).Where(Directory.Exists))
                {
                    var file = Directory.GetFiles(dir, name + ".*").FirstOrDefault();
                    if (file != null)
                    {
                        return File.OpenRead(file);
                    }
                }
            }
            // Android's openRawResource throws Resources.NotFoundException for a missing resource,
            // while this returns null.
            return null;
        }

        public Stream OpenAsset(string fileName)
        {
            var path = Path.Combine(_assetsDir, fileName);
            // A missing asset gives null here, while Android's AssetManager.open throws an
            // IOException.
            return File.Exists(path) ? File.OpenRead(path) : null;
        }

        private Type Kind(string kind) => _resource.GetNestedType(kind);

        private IEnumerable<FieldInfo> Fields(string kind) =>
            Kind(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)) ?? Enumerable.Empty<FieldInfo>();

        /// <summary>Every name the app's Resource class gives that id (one resource may have several).</summary>
        private IEnumerable<string> Names(string kind, int id) => Fields(kind).Where(f => (int)f.GetValue(null) == id).Select(f => f.Name);

        private string FindFile(string folder, string kind, int id)
        {
            foreach (var name in Names(kind, id))
            {
                foreach (var dir in _resourceDirs)
                {
                    // Only the unqualified folder is searched, so Android's configuration-specific
                    // folders such as layout-land are never chosen.
                    var path = Path.Combine(dir, folder, name + ".xml");
                    if (File.Exists(path))
                    {
                        return path;
                    }
                }
            }
            return null;
        }

        /// <summary>"@+id/x" or "@id/x": the app's Resource.Id.x.</summary>
        private int? IdOf(XElement element)
        {
            var id = (string)element.Attribute(AndroidNs + "id");
            if (id == null)
            {
                return null;
            }
            var name = id.Substring(id.IndexOf('/') + 1);
            return Id(name) ?? throw new InflateException("No resource id " + name);
        }

        /// <summary>Literal text, or the value of a "@kind/name" reference.</summary>
        private string Text(string text)
        {
            if (text == null || !text.StartsWith("@") || !text.Contains("/"))
            {
                return text;
            }
            var parts = text.Substring(1).Split('/');
            var kind = parts[0] == "dimen" ? "Dimension" : char.ToUpperInvariant(parts[0][0]) + parts[0].Substring(1);
            var field = Kind(kind == "Bool" ? "Boolean" : kind)?.GetField(parts[1], BindingFlags.Public | BindingFlags.Static);
            return field == null ? text : GetValue((int)field.GetValue(null));
        }

        private void ReadValues()
        {
            var kinds = new Dictionary<string, string> { ["bool"] = "Boolean", ["color"] = "Color", ["dimen"] = "Dimension", ["integer"] = "Integer", ["string"] = "String" };
            var texts = new List<KeyValuePair<int, string>>();
            // Only unqualified values folders are read, so Android's configuration-specific ones
            // such as values-night are never chosen. Libraries come first, so an app value with
            // the same id overwrites a library's.
            foreach (var file in _resourceDirs.Reverse().Select(d => Path.Combine(d, "values")).Where(Directory.Exists).SelectMany(Directory.GetFiles))
            {
                foreach (var element in XDocument.Load(file).Root.Elements())
                {
                    var kind = element.Name.LocalName == "item" ? (string)element.Attribute("type") : element.Name.LocalName;
                    if (kind != null && kinds.TryGetValue(kind, out var kindName)
                        && Kind(kindName)?.GetField((string)element.Attribute("name"), BindingFlags.Public | BindingFlags.Static) is FieldInfo field)
                    {
                        texts.Add(new KeyValuePair<int, string>((int)field.GetValue(null), element.Value.Trim()));
                    }
                }
            }
            foreach (var text in texts)
            {
                _values[text.Key] = text.Value;
            }
            foreach (var text in texts)
            {
                _values[text.Key] = Text(text.Value);
            }
        }

        /// <summary>
        /// An element names its view: android.widget / android.view / android.webkit views by their bare
        /// name, others by their Java or C# full name.
        /// </summary>
        private Type ViewType(string name)
        {
            var candidates = name.Contains('.')
                ? new[] { name, name.StartsWith("com.") ? name.Substring(4) : name }
                : new[] { "Android.Widget." + name, "Android.Views." + name, "Android.Webkit." + name, "AndroidX.Preference." + name };
            foreach (var candidate in candidates)
            {
                if (_types.TryGetValue(candidate, out var type))
                {
                    return type;
                }
            }
            throw new InflateException("Binary XML: Error inflating class " + name);
        }

        private static object Construct(Type type, Context context, XElement element)
        {
            var withAttributes = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            // Android's LayoutInflater requires the (Context, AttributeSet) constructor and throws
            // InflateException without it, while this stub also accepts a (Context) one.
            var constructor = withAttributes ?? type.GetConstructor(new[] { typeof(Context) })
                ?? throw new InflateException("Binary XML: Error inflating class " + type.FullName + ": no (Context) constructor");
            try
            {
                return constructor.Invoke(withAttributes != null ? new object[] { context, new LayoutAttributes(element) } : new object[] { context });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private View CreateView(Context context, XElement element, ViewGroup parent)
        {
            var view = (View)Construct(ViewType(element.Name.LocalName), context, element);
            var id = IdOf(element);
            if (id != null)
            {
                view.Id = id.Value;
            }
            switch ((string)element.Attribute(AndroidNs + "visibility"))
            {
                case "gone":
                    view.Visibility = ViewStates.Gone;
                    break;
                case "invisible":
                    view.Visibility = ViewStates.Invisible;
                    break;
            }
            if (view is LinearLayout linear && (string)element.Attribute(AndroidNs + "orientation") == "vertical")
            {
                linear.Orientation = Orientation.Vertical;
            }
            if (parent != null)
            {
                view.LayoutParameters = LayoutParams(parent, element);
            }
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(CreateView(context, child, (ViewGroup)view));
            }
            return view;
        }

        /// <summary>The layout parameters of the parent's kind, with the element's size (and weight).</summary>
        private static ViewGroup.LayoutParams LayoutParams(ViewGroup parent, XElement element)
        {
            int width = Size((string)element.Attribute(AndroidNs + "layout_width"));
            int height = Size((string)element.Attribute(AndroidNs + "layout_height"));
            if (parent is LinearLayout)
            {
                var weight = (string)element.Attribute(AndroidNs + "layout_weight");
                return new LinearLayout.LayoutParams(width, height, weight == null ? 0f : float.Parse(weight, System.Globalization.CultureInfo.InvariantCulture));
            }
            if (parent is FrameLayout)
            {
                return new FrameLayout.LayoutParams(width, height);
            }
            if (parent is RelativeLayout)
            {
                return new RelativeLayout.LayoutParams(width, height);
            }
            // The other layouts' own parameters (lists, drawers, toolbars ...) carry margins.
            return new ViewGroup.MarginLayoutParams(width, height);
        }

        private static int Size(string size)
        {
            switch (size)
            {
                case null:
                case "wrap_content":
                    return ViewGroup.LayoutParams.WrapContent;
                case "match_parent":
                case "fill_parent":
                    return ViewGroup.LayoutParams.MatchParent;
                default:
                    var number = new string(size.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
                    // Units are dropped here, so "16dp" gives 16 pixels, while Android scales dp
                    // and sp by the screen density.
                    return (int)Math.Round(float.Parse(number, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        private void AddPreferences(Context context, XElement parent, AndroidX.Preference.PreferenceGroup group)
        {
            foreach (var element in parent.Elements())
            {
                var preference = (AndroidX.Preference.Preference)Construct(ViewType(element.Name.LocalName), context, element);
                preference.Key = (string)element.Attribute(AndroidNs + "key");
                preference.Title = Text((string)element.Attribute(AndroidNs + "title"));
                group.AddPreference(preference);
                if (preference is AndroidX.Preference.PreferenceGroup child)
                {
                    AddPreferences(context, element, child);
                }
            }
        }

        /// <summary>The element's attributes, handed to view constructors that take them.</summary>
        private sealed class LayoutAttributes : Java.Lang.Object, IAttributeSet
        {
            public LayoutAttributes(XElement element) { Element = element; }

            public XElement Element { get; }
        }
    }
}
