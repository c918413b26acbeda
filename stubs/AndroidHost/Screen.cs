// Stands in for the Android host (the phone's OS that runs the app): its screen and touch input.
// It lists what is on screen (the activity's views and its bar's action views, popups and dialogs above it) and delivers the
// user's touches: taps, long presses, typing, list items, menu items (options menu, popup menu, action mode,
// navigation drawer, the bar's home button) and the back button.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Navigation;
using Google.Android.Material.Tabs;
using SkiaSharp;

namespace AndroidHost
{
    internal sealed class Screen
    {
        private const int HomeId = 16908332;

        private readonly Device _device;
        private readonly Dictionary<int, string> _idNames = new Dictionary<int, string>
        {
            [Android.Resource.Id.Content] = "content",
            [16908299] = "message",
            [(int)DialogButtonType.Negative] = "negative",
            [(int)DialogButtonType.Neutral] = "neutral",
        };
        private readonly List<View> _listed = new List<View>();

        public Screen(Device device, AppResources resources)
        {
            _device = device;
            foreach (var pair in resources.IdNames)
            {
                if (!_idNames.ContainsKey(pair.Key))
                {
                    _idNames[pair.Key] = pair.Value;
                }
            }
        }

        private static List<Dialog> Dialogs()
        {
            lock (PlatformHost.ShowingDialogs)
            {
                return PlatformHost.ShowingDialogs.ToList();
            }
        }

        private static List<Java.Lang.Object> Popups()
        {
            lock (PlatformHost.ShowingPopups)
            {
                return PlatformHost.ShowingPopups.ToList();
            }
        }

        /// <summary>The options menu's shown items that have an action view (it sits in the app bar).</summary>
        private IEnumerable<IMenuItem> BarItems()
        {
            var menu = _device.Top?.OptionsMenu;
            for (int i = 0; menu != null && i < menu.Size(); i++)
            {
                if (menu.GetItem(i).IsVisible && menu.GetItem(i).ActionView != null)
                {
                    yield return menu.GetItem(i);
                }
            }
        }

        /// <summary>What is on screen, bottom first: the activity and its bar's action views, popup windows, dialogs.</summary>
        public IEnumerable<View> Roots()
        {
            if (_device.Top != null)
            {
                yield return _device.Top.ContentFrame;
            }
            foreach (var item in BarItems())
            {
                yield return item.ActionView;
            }
            foreach (var popup in Popups().OfType<PopupWindow>())
            {
                yield return popup.ContentView;
            }
            foreach (var dialog in Dialogs().Where(d => d.Window.DecorView != null))
            {
                yield return dialog.Window.DecorView;
            }
        }

        /// <summary>The views of a tree, parents first; shownOnly leaves out what is gone or invisible.</summary>
        public static IEnumerable<View> Views(View root, bool shownOnly)
        {
            if (root == null || (shownOnly && (root.Visibility != ViewStates.Visible || IsOffscreenPage(root))))
            {
                yield break;
            }
            yield return root;
            if (root is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    foreach (var view in Views(group.GetChildAt(i), shownOnly))
                    {
                        yield return view;
                    }
                }
            }
        }

        /// <summary>A pager's page next to the current one: made, but off the screen.</summary>
        private static bool IsOffscreenPage(View view) => view.Parent is AndroidX.ViewPager.Widget.ViewPager pager && !pager.IsCurrentPage(view);

        private string IdName(int id) => _idNames.TryGetValue(id, out var name) ? name : id == View.NoId ? "-" : id.ToString();

        /// <summary>The screen as text; each listed view gets a number (@n) that tap and type accept.</summary>
        public string Describe()
        {
            _listed.Clear();
            var text = new StringBuilder();
            var top = _device.Top;
            if (top == null)
            {
                text.AppendLine("screen: none (the app shows no activity)");
            }
            else
            {
                var title = (top as AppCompatActivity)?.SupportActionBar?.Title ?? top.Title;
                text.AppendLine("screen: " + top.GetType().Name + (title == null ? string.Empty : " \"" + title + "\""));
                for (int i = 0; i < top.ContentFrame.ChildCount; i++)
                {
                    Describe(top.ContentFrame.GetChildAt(i), 1, text);
                }
                foreach (var item in BarItems())
                {
                    text.AppendLine("bar: " + IdName(item.ItemId));
                    Describe(item.ActionView, 1, text);
                }
            }
            foreach (var popup in Popups())
            {
                if (popup is PopupMenu popupMenu)
                {
                    text.AppendLine("popup menu:");
                    DescribeMenu(popupMenu.Menu, text);
                }
                else if (popup is PopupWindow window)
                {
                    text.AppendLine("popup:");
                    Describe(window.ContentView, 1, text);
                }
            }
            foreach (var dialog in Dialogs())
            {
                text.AppendLine("dialog:" + (dialog.Title == null ? string.Empty : " \"" + dialog.Title + "\""));
                Describe(dialog.Window.DecorView, 1, text);
            }
            return text.ToString();
        }

        private void Describe(View view, int depth, StringBuilder text)
        {
            // Only the Visible flag and pager pages are checked. A view scrolled out of its
            // parent, clipped, or of zero size is still listed and can be tapped, though a device
            // user could neither see nor touch it.
            if (view == null || view.Visibility != ViewStates.Visible || IsOffscreenPage(view))
            {
                return;
            }
            var label = Label(view);
            if (label != null)
            {
                _listed.Add(view);
                text.Append(' ', depth * 2).Append('@').Append(_listed.Count).Append(' ').Append(IdName(view.Id)).Append(' ')
                    .Append(view.GetType().Name).Append(label).Append(view.Enabled ? string.Empty : " (disabled)").AppendLine();
                depth++;
            }
            if (view is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    Describe(group.GetChildAt(i), depth, text);
                }
            }
        }

        /// <summary>What a view shows, or null for a plain container without an id.</summary>
        private static string Label(View view)
        {
            switch (view)
            {
                case CompoundButton button:
                    return (button.Checked ? " [x] \"" : " [ ] \"") + button.Text + "\"";
                case EditText edit:
                    return " \"" + edit.Text + "\"" + (string.IsNullOrEmpty(edit.Hint) ? string.Empty : " hint \"" + edit.Hint + "\"");
                case TextView textView:
                    return " \"" + textView.Text + "\"";
                case AndroidX.AppCompat.Widget.SearchView search:
                    return " \"" + search.Query + "\"" + (search.Iconified ? " (iconified)" : string.Empty);
            }
            if (view.Parent is TabLayout tabs)
            {
                for (int i = 0; tabs.GetTabAt(i) is TabLayout.Tab tab; i++)
                {
                    if (tab.View == view)
                    {
                        return " tab \"" + tab.Text + "\"" + (tab.IsSelected ? " (selected)" : string.Empty);
                    }
                }
            }
            if (view.Parent is AdapterView || view.Parent is RecyclerView)
            {
                return " row " + IndexOf((ViewGroup)view.Parent, view);
            }
            return view.Id != View.NoId ? string.Empty : null;
        }

        private void DescribeMenu(IMenu menu, StringBuilder text)
        {
            for (int i = 0; i < menu.Size(); i++)
            {
                var item = menu.GetItem(i);
                if (item.IsVisible)
                {
                    text.Append("  ").Append(IdName(item.ItemId)).Append(" \"").Append(item.Title).AppendLine("\"");
                }
            }
        }

        /// <summary>A view by id name, by @n from the last listing, or by its text (a bar item's id names its action view); the topmost window first.</summary>
        private View Find(string key)
        {
            if (key.StartsWith("@") && int.TryParse(key.Substring(1), out int n))
            {
                return n >= 1 && n <= _listed.Count ? _listed[n - 1] : null;
            }
            if (BarItems().FirstOrDefault(item => IdName(item.ItemId) == key) is IMenuItem barItem)
            {
                return barItem.ActionView;
            }
            foreach (var root in Roots().Reverse())
            {
                var views = Views(root, true).ToList();
                var found = views.FirstOrDefault(v => v.Id != View.NoId && IdName(v.Id) == key)
                    ?? views.FirstOrDefault(v => v is TextView t && t.Text == key);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static int IndexOf(ViewGroup group, View child)
        {
            for (int i = 0; i < group.ChildCount; i++)
            {
                if (group.GetChildAt(i) == child)
                {
                    return i;
                }
            }
            return -1;
        }

        private static View RootOf(View view)
        {
            while (view.Parent is View parent)
            {
                view = parent;
            }
            return view;
        }

        private bool IsInActivity(View view) => _device.Top != null && (RootOf(view) == _device.Top.ContentFrame || BarItems().Any(item => item.ActionView == RootOf(view)));

        /// <summary>Why what is in this window takes no input while a dialog shows: only the topmost dialog (and a popup) takes it.</summary>
        private string UnderDialog(string key, View root)
        {
            var dialog = Dialogs().LastOrDefault(d => d.Window.DecorView != null);
            return dialog == null || root == dialog.Window.DecorView || Popups().OfType<PopupWindow>().Any(p => p.ContentView == root) ? null
                : key + " is under the open dialog \"" + dialog.Title + "\": only the dialog takes input";
        }

        /// <summary>Why the view takes no touch or typing: it is under an open dialog, or disabled.</summary>
        private string Refused(View view, string key) => UnderDialog(key, RootOf(view)) ?? (view.Enabled ? null : key + " is disabled");

        /// <summary>A tap (or long press) goes to the view, or the nearest parent that takes it (a list takes its row's).</summary>
        public string Tap(string key, bool longPress = false)
        {
            var view = Find(key);
            if (view == null)
            {
                return "no view " + key;
            }
            if (Refused(view, key) is string refused)
            {
                return refused;
            }
            if (IsInActivity(view))
            {
                _device.Top.OnUserInteraction();
            }
            // The target is chosen by name rather than by hit-testing where a finger lands, and
            // both events carry the point 0,0. Code that reads a touch's coordinates sees the same
            // corner every time, unlike on a device.
            var down = MotionEvent.Obtain(0, 0, MotionEventActions.Down, 0, 0, 0);
            // As on Android, a touch passes down through the view's parents first: one that intercepts it (a list's
            // item-touch listener) takes the tap from the view.
            var parents = new List<ViewGroup>();
            for (var parent = view.Parent as ViewGroup; parent != null; parent = parent.Parent as ViewGroup)
            {
                parents.Insert(0, parent);
            }
            // Parents are asked to intercept only the down event. On a device they also see the
            // move and up events and may take the gesture later, as a scrolling list does, which
            // never happens here.
            if (!longPress && parents.Any(parent => parent.OnInterceptTouchEvent(down)))
            {
                return null;
            }
            // A view drawn over it (a later child filling the same FrameLayout) that takes a tap takes it first.
            var over = view.Parent is FrameLayout frame ? Enumerable.Range(0, frame.ChildCount).Select(frame.GetChildAt).SkipWhile(child => child != view).Skip(1)
                .LastOrDefault(child => child.IsShown && child.LayoutParameters?.Width == ViewGroup.LayoutParams.MatchParent && child.LayoutParameters.Height == ViewGroup.LayoutParams.MatchParent) : null;
            if (!longPress && over != null && over.PerformClick())
            {
                return null;
            }
            // The click comes from PerformClick rather than from touch events, so touch listeners
            // and pressed state are skipped unless nothing takes it (see the dispatch below). Only
            // the named view's Enabled is checked, so a disabled parent up the chain still gets a
            // click; on a device, a disabled clickable view swallows the touch.
            for (var target = view; target != null; target = target.Parent as View)
            {
                if (longPress ? target.PerformLongClick() || ClickItem(target, true) : target.PerformClick() || ClickItem(target))
                {
                    return null;
                }
            }
            if (longPress)
            {
                return "nothing took the long press on " + key;
            }
            var up = MotionEvent.Obtain(0, 50, MotionEventActions.Up, 0, 0, 0);
            return view.DispatchTouchEvent(down) | view.DispatchTouchEvent(up) ? null : "nothing took the tap on " + key;
        }

        private static bool ClickItem(View row, bool longPress = false)
        {
            if (row.Parent is AdapterView list)
            {
                // The row's index among the list's children is used as its adapter position. On a
                // device, a scrolled list's first child sits at its first visible position rather
                // than 0, so the two differ once the list scrolls.
                int position = IndexOf(list, row);
                long id = list.GetItemIdAtPosition(position);
                return longPress ? list.PerformItemLongClick(row, position, id) : list.PerformItemClick(row, position, id);
            }
            return false;
        }

        /// <summary>The user taps (or long-presses) row n of a list; a spinner's row n is selected.</summary>
        public string Item(string listKey, int n, bool longPress = false)
        {
            if (!(Find(listKey) is ViewGroup list) || !(list is AdapterView || list is RecyclerView))
            {
                return "no list " + listKey;
            }
            var row = list.GetChildAt(n);
            if (row == null)
            {
                return listKey + " has no row " + n;
            }
            if ((Refused(list, listKey) ?? Refused(row, "row " + n)) is string refused)
            {
                return refused;
            }
            if (IsInActivity(list))
            {
                _device.Top.OnUserInteraction();
            }
            if (longPress)
            {
                return row.PerformLongClick() || ClickItem(row, true) ? null : "nothing took the long press on row " + n;
            }
            return row.PerformClick() || ClickItem(row) ? null : "nothing took the tap on row " + n;
        }

        /// <summary>Writes the frame a drawn view (a TextureView) last posted to a PNG file.</summary>
        public string Png(string key, string file)
        {
            if (!(Find(key) is TextureView view))
            {
                return "no drawn view " + key;
            }
            var bitmap = view.Bitmap;
            if (bitmap == null)
            {
                return key + " has no surface";
            }
            try
            {
                var info = new SKImageInfo(bitmap.Width, bitmap.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
                using (var image = SKImage.FromPixelCopy(info, bitmap.LockPixels(), bitmap.Width * 4))
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                using (var stream = File.Create(file))
                {
                    data.SaveTo(stream);
                }
                return "wrote " + file + " (" + bitmap.Width + "x" + bitmap.Height + ")";
            }
            finally
            {
                bitmap.Recycle();
            }
        }

        /// <summary>The user types into a field: it takes focus and its text becomes the given text.</summary>
        public string Type(string key, string text)
        {
            var view = Find(key);
            if (view != null && Refused(view, key) is string refused)
            {
                return refused;
            }
            if (view != null && IsInActivity(view))
            {
                _device.Top.OnUserInteraction();
            }
            // The new text replaces the field's text in one step, with no key events or keyboard.
            // A text watcher therefore sees one change rather than one per character, and any
            // TextView accepts the text, including one a device keyboard could not edit.
            switch (view)
            {
                case AndroidX.AppCompat.Widget.SearchView search:
                    search.Iconified = false;
                    search.SetQuery(text, false);
                    return null;
                case TextView field:
                    field.RequestFocus();
                    field.Text = text;
                    return null;
                default:
                    return "no text field " + key;
            }
        }

        /// <summary>The menus the user can reach now, with what selecting an item does.</summary>
        private IEnumerable<KeyValuePair<string, KeyValuePair<IMenu, Func<IMenuItem, bool>>>> Menus()
        {
            var popup = Popups().OfType<PopupMenu>().LastOrDefault();
            if (popup != null)
            {
                yield return Entry("popup menu", popup.Menu, popup.PerformItemClick);
                yield break;
            }
            var top = _device.Top;
            if (top == null)
            {
                yield break;
            }
            var mode = (top as AppCompatActivity)?.SupportActionMode;
            if (mode != null)
            {
                yield return Entry("action mode", mode.Menu, mode.PerformItemClick);
            }
            if (top.OptionsMenu == null || top.IsOptionsMenuInvalid)
            {
                top.PerformCreateOptionsMenu();
            }
            yield return Entry("options menu", top.OptionsMenu, top.PerformOptionsItemSelected);
            foreach (var navigation in Views(top.ContentFrame, true).OfType<NavigationView>())
            {
                yield return Entry("drawer " + IdName(navigation.Id) + " " + navigation.GetType().Name, navigation.Menu, navigation.PerformItemSelected);
            }
        }

        private static KeyValuePair<string, KeyValuePair<IMenu, Func<IMenuItem, bool>>> Entry(string name, IMenu menu, Func<IMenuItem, bool> select) =>
            new KeyValuePair<string, KeyValuePair<IMenu, Func<IMenuItem, bool>>>(name, new KeyValuePair<IMenu, Func<IMenuItem, bool>>(menu, select));

        private bool HasHome() => (_device.Top as AppCompatActivity)?.SupportActionBar?.DisplayHomeAsUpEnabled == true;

        public string ListMenus()
        {
            var text = new StringBuilder();
            foreach (var entry in Menus())
            {
                text.AppendLine(entry.Key + ":");
                DescribeMenu(entry.Value.Key, text);
            }
            if (HasHome())
            {
                text.AppendLine("bar:").AppendLine("  home");
            }
            return text.ToString();
        }

        /// <summary>The user selects a menu item (by id name or title), or the bar's home button ("home").</summary>
        public string SelectMenuItem(string key)
        {
            if (!Popups().OfType<PopupMenu>().Any() && UnderDialog("menu " + key, null) is string refused)
            {
                return refused;
            }
            if (key == "home" && _device.Top != null)
            {
                var home = new Android.Views.Menu(_device.Top).Add(0, HomeId, 0, "home");
                if (!_device.Top.PerformOptionsItemSelected(home) && HasHome())
                {
                    ((AppCompatActivity)_device.Top).OnSupportNavigateUp();
                }
                return null;
            }
            foreach (var entry in Menus().ToList())
            {
                var menu = entry.Value.Key;
                for (int i = 0; i < menu.Size(); i++)
                {
                    var item = menu.GetItem(i);
                    if (item.IsVisible && (IdName(item.ItemId) == key || item.Title == key))
                    {
                        entry.Value.Value(item);
                        return null;
                    }
                }
            }
            return "no menu item " + key;
        }

        /// <summary>Back closes the topmost popup or (cancelable) dialog, ends an action mode, or goes to the activity.</summary>
        public void Back()
        {
            var popup = Popups().LastOrDefault();
            var dialog = Dialogs().LastOrDefault();
            if (popup is PopupMenu popupMenu)
            {
                popupMenu.Dismiss();
            }
            else if (popup is PopupWindow window)
            {
                window.Dismiss();
            }
            else if (dialog != null)
            {
                if (dialog.Cancelable)
                {
                    dialog.Cancel();
                }
            }
            else if ((_device.Top as AppCompatActivity)?.SupportActionMode is AndroidX.AppCompat.View.ActionMode mode)
            {
                mode.Finish();
            }
            else
            {
                _device.Top?.OnBackPressed();
            }
        }
    }
}
