// Stands in for the Android platform's Material and Flexbox libraries: Google.Android.Material
// (tabs, floating action buttons, text input layouts, snackbars, navigation views) and
// Android.Flexbox.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;

namespace Google.Android.Material.Tabs
{
    /// <summary>A row of tabs; set up with a ViewPager, there is one tab per page and selecting either moves the other.</summary>
    public class TabLayout : LinearLayout
    {
        private readonly List<Tab> _tabs = new List<Tab>();
        private readonly List<IOnTabSelectedListener> _listeners = new List<IOnTabSelectedListener>();
        private ViewPager _viewPager;
        private PageListener _pageListener;
        private ViewPagerOnTabSelectedListener _tabListener;

        public TabLayout(Context context) : base(context) { }

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Tab GetTabAt(int index) => index >= 0 && index < _tabs.Count ? _tabs[index] : null;

        public Tab NewTab() => new Tab(this);

        public void RemoveAllTabs()
        {
            _tabs.Clear();
            RemoveAllViews();
        }

        public void AddOnTabSelectedListener(IOnTabSelectedListener listener) => _listeners.Add(listener);

        public void RemoveOnTabSelectedListener(IOnTabSelectedListener listener) => _listeners.Remove(listener);

        public void SetupWithViewPager(ViewPager viewPager)
        {
            if (_viewPager != null)
            {
                _viewPager.RemoveOnPageChangeListener(_pageListener);
                _viewPager.AdapterChanged -= OnPagerChanged;
                _viewPager.DataSetChangedEvent -= OnPagerChanged;
                _listeners.Remove(_tabListener);
            }
            _viewPager = viewPager;
            if (viewPager != null)
            {
                _pageListener = new PageListener(this);
                viewPager.AddOnPageChangeListener(_pageListener);
                viewPager.AdapterChanged += OnPagerChanged;
                viewPager.DataSetChangedEvent += OnPagerChanged;
                _tabListener = new ViewPagerOnTabSelectedListener(viewPager);
                _listeners.Add(_tabListener);
                PopulateFromPager();
            }
        }

        private void OnPagerChanged(object sender, EventArgs e) => PopulateFromPager();

        private void PopulateFromPager()
        {
            RemoveAllTabs();
            var adapter = _viewPager.Adapter;
            if (adapter == null)
            {
                return;
            }
            for (int i = 0; i < adapter.Count; i++)
            {
                var tab = NewTab();
                tab.SetText(adapter.GetPageTitleFormatted(i)?.ToString());
                tab.Position = i;
                _tabs.Add(tab);
                AddView(tab.View);
            }
            if (_tabs.Count > 0)
            {
                var current = _tabs[Math.Min(_viewPager.CurrentItem, _tabs.Count - 1)];
                current.IsSelected = true;
            }
        }

        internal void SelectTab(Tab tab)
        {
            var previous = _tabs.Find(t => t.IsSelected);
            if (previous == tab)
            {
                foreach (var listener in _listeners.ToArray())
                {
                    listener.OnTabReselected(tab);
                }
                return;
            }
            if (previous != null)
            {
                previous.IsSelected = false;
                foreach (var listener in _listeners.ToArray())
                {
                    listener.OnTabUnselected(previous);
                }
            }
            tab.IsSelected = true;
            foreach (var listener in _listeners.ToArray())
            {
                listener.OnTabSelected(tab);
            }
        }

        public interface IOnTabSelectedListener : IJavaObject
        {
            void OnTabReselected(Tab tab);

            void OnTabSelected(Tab tab);

            void OnTabUnselected(Tab tab);
        }

        /// <summary>One tab: its text or custom view; the host taps it through Select.</summary>
        public class Tab : Java.Lang.Object
        {
            private readonly TabLayout _parent;

            internal Tab(TabLayout parent)
            {
                _parent = parent;
                View = new FrameLayout(parent.Context) { Clickable = true };
                View.Click += (s, e) => Select();
            }

            /// <summary>The tab's view in the layout; it holds the custom view, if any.</summary>
            public FrameLayout View { get; }

            public string Text { get; private set; }

            public View CustomView { get; private set; }

            public int Position { get; internal set; }

            public bool IsSelected { get; internal set; }

            public Tab SetText(string text)
            {
                // The text is only stored: nothing is added to the tab's view, where the Material
                // tab displays its text.
                Text = text;
                return this;
            }

            public Tab SetCustomView(View view)
            {
                View.RemoveAllViews();
                CustomView = view;
                if (view != null)
                {
                    View.AddView(view);
                }
                return this;
            }

            /// <summary>
            /// The resource id is ignored and the tab gets no icon, where the Material tab shows
            /// the drawable.
            /// </summary>
            public Tab SetIcon(int resId) => this;

            public void Select() => _parent.SelectTab(this);
        }

        /// <summary>Moves the pager to the selected tab's page.</summary>
        public class ViewPagerOnTabSelectedListener : Java.Lang.Object, IOnTabSelectedListener
        {
            private readonly ViewPager _viewPager;

            public ViewPagerOnTabSelectedListener(ViewPager viewPager) { _viewPager = viewPager; }

            public virtual void OnTabSelected(Tab tab) => _viewPager.SetCurrentItem(tab.Position, true);

            public virtual void OnTabUnselected(Tab tab) { }

            public virtual void OnTabReselected(Tab tab) { }
        }

        private sealed class PageListener : Java.Lang.Object, ViewPager.IOnPageChangeListener
        {
            private readonly TabLayout _tabLayout;

            public PageListener(TabLayout tabLayout) { _tabLayout = tabLayout; }

            public void OnPageScrollStateChanged(int state) { }

            public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) { }

            public void OnPageSelected(int position)
            {
                var tab = _tabLayout.GetTabAt(position);
                if (tab != null && !tab.IsSelected)
                {
                    _tabLayout.SelectTab(tab);
                }
            }
        }
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }

        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Visibility changes at once, with no animation, where the Material button animates its
        /// show and hide.
        /// </summary>
        public void Show() => Visibility = ViewStates.Visible;

        public void Hide() => Visibility = ViewStates.Gone;
    }
}

namespace Google.Android.Material.TextField
{
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context) { }

        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Hint and Error are plain stored strings and nothing is drawn, where the Material layout
        /// shows the hint and puts the error text under the field.
        /// </summary>
        public string Hint { get; set; }

        public string Error { get; set; }

        public EditText EditText => FindView(v => v is EditText) as EditText;
    }

    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context) : base(context) { }

        public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Google.Android.Material.Snackbar
{
    /// <summary>A short message at the bottom of a view; shown, it goes to the host's list of messages.</summary>
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthShort = -1;

        private readonly string _text;

        private Snackbar(View parent, string text)
        {
            _text = text;
            View = new FrameLayout(parent.Context);
        }

        /// <summary>
        /// The duration is ignored: a shown bar stays shown until Dismiss, where the Material
        /// snackbar hides itself once its duration runs out.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text);

        /// <summary>The bar's own view.</summary>
        public View View { get; }

        public bool IsShown { get; private set; }

        public void Show()
        {
            IsShown = true;
            PlatformHost.AddMessage(_text);
        }

        public void Dismiss() => IsShown = false;
    }
}

namespace Google.Android.Material.Navigation
{
    /// <summary>A drawer's menu; the host taps an item through PerformItemSelected.</summary>
    public class NavigationView : FrameLayout
    {
        private IOnNavigationItemSelectedListener _listener;

        public NavigationView(Context context) : base(context) { Menu = new Menu(context); }

        /// <summary>
        /// The attributes are ignored, so no menu or header comes from the layout file, where the
        /// Material view inflates those named in XML.
        /// </summary>
        public NavigationView(Context context, IAttributeSet attrs) : this(context) { }

        public IMenu Menu { get; }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public int CheckedItemId { get; private set; }

        public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener) => _listener = listener;

        public void SetCheckedItem(int id) => CheckedItemId = id;

        public View GetHeaderView(int index) => GetChildAt(index);

        public View InflateHeaderView(int res)
        {
            var header = new LayoutInflater(Context).Inflate(res, this, false);
            AddView(header, 0);
            return header;
        }

        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, Menu);

        public bool PerformItemSelected(IMenuItem item)
        {
            bool handled = _listener?.OnNavigationItemSelected(item) ?? false;
            if (NavigationItemSelected != null)
            {
                var args = new NavigationItemSelectedEventArgs(true, item);
                NavigationItemSelected(this, args);
                handled |= args.Handled;
            }
            if (handled)
            {
                CheckedItemId = item.ItemId;
            }
            return handled;
        }

        public interface IOnNavigationItemSelectedListener : IJavaObject
        {
            bool OnNavigationItemSelected(IMenuItem menuItem);
        }

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem)
            {
                Handled = handled;
                MenuItem = menuItem;
            }

            public bool Handled { get; set; }

            public IMenuItem MenuItem { get; }
        }
    }
}

namespace Android.Flexbox
{
    /// <summary>Lays items in rows that wrap; here only the list's order matters.</summary>
    public class FlexboxLayoutManager : AndroidX.RecyclerView.Widget.RecyclerView.LayoutManager
    {
        /// <summary>
        /// The context is unused and this manager lays nothing out, unlike the Flexbox manager,
        /// which places children in wrapping rows.
        /// </summary>
        public FlexboxLayoutManager(Context context) { }
    }
}
