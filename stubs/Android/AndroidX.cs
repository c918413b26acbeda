// Stands in for the Android platform's support libraries: AndroidX.AppCompat, .RecyclerView,
// .ViewPager, .DrawerLayout, .Preference, .Lifecycle, .Core, .LocalBroadcastManager and .Transitions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace Android
{
    /// <summary>The platform's own resource ids.</summary>
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int SelectableItemBackground = 16843534;
        }

        public sealed class Id
        {
            public const int Content = 16908290;
            public const int Home = 16908332;
        }
    }
}

namespace AndroidX.AppCompat
{
    /// <summary>The library's own resource ids.</summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public static int search_close_btn = 2131296866;
        }
    }
}

namespace AndroidX.AppCompat.App
{
    /// <summary>The bar at the top of the screen: its title and which buttons it shows.</summary>
    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }

        public bool IsShowing { get; private set; } = true;

        public bool DisplayHomeAsUpEnabled { get; private set; }

        public bool DisplayShowHomeEnabled { get; private set; }

        public bool DisplayShowTitleEnabled { get; private set; } = true;

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;

        public void SetDisplayShowHomeEnabled(bool showHome) => DisplayShowHomeEnabled = showHome;

        public void SetDisplayShowTitleEnabled(bool showTitle) => DisplayShowTitleEnabled = showTitle;

        public void Show() => IsShowing = true;

        public void Hide() => IsShowing = false;
    }

    public class AppCompatActivity : FragmentActivity
    {
        private ActionBar _supportActionBar;

        public AppCompatActivity() { }

        public AppCompatActivity(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        /// <summary>
        /// The bar of the app's theme (it has one), or the bar set with SetSupportActionBar.
        /// </summary>
        public ActionBar SupportActionBar => _supportActionBar ?? (_supportActionBar = new ActionBar());

        public AndroidX.AppCompat.Widget.Toolbar SupportToolbar { get; private set; }

        /// <summary>The action mode on screen, if any.</summary>
        public AndroidX.AppCompat.View.ActionMode SupportActionMode { get; private set; }

        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            SupportToolbar = toolbar;
            // The new bar is not tied to the toolbar, so its Title and display flags never reach
            // the toolbar. In the library, the bar set from a toolbar writes its title and buttons
            // to that toolbar.
            _supportActionBar = new ActionBar();
        }

        /// <summary>The host's tap on the bar's up button.</summary>
        public virtual bool OnSupportNavigateUp()
        {
            // Always goes back and returns true. The library's AppCompatActivity instead looks for
            // a parent activity intent, navigates up to it, and returns false when there is none.
            OnBackPressed();
            return true;
        }

        public AndroidX.AppCompat.View.ActionMode StartSupportActionMode(AndroidX.AppCompat.View.ActionMode.ICallback callback)
        {
            var mode = new AndroidX.AppCompat.View.ActionMode(this, callback);
            if (!callback.OnCreateActionMode(mode, mode.Menu))
            {
                return null;
            }
            callback.OnPrepareActionMode(mode, mode.Menu);
            SupportActionMode = mode;
            return mode;
        }

        internal void ActionModeFinished(AndroidX.AppCompat.View.ActionMode mode)
        {
            if (SupportActionMode == mode)
            {
                SupportActionMode = null;
            }
        }
    }

    public class AlertDialog : Android.App.AlertDialog
    {
        protected AlertDialog(Context context, Content content) : base(context, content) { }

        public new class Builder : AlertDialogBuilderBase<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context) { }

            protected override AlertDialog CreateDialog() => new AlertDialog(Context, Content);
        }
    }

    /// <summary>Ties the bar's home button to a drawer: tapping it opens or closes the drawer while the indicator shows.</summary>
    public class ActionBarDrawerToggle : Java.Lang.Object
    {
        private readonly AndroidX.DrawerLayout.Widget.DrawerLayout _drawerLayout;

        public ActionBarDrawerToggle(Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, AndroidX.AppCompat.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            // Only the drawer layout is kept; the toolbar and the description resources are
            // ignored. The library's toggle takes over the toolbar's navigation button clicks and
            // uses those descriptions.
            _drawerLayout = drawerLayout;
        }

        public ActionBarDrawerToggle(Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
            : this(activity, drawerLayout, null, openDrawerContentDescRes, closeDrawerContentDescRes) { }

        public bool DrawerIndicatorEnabled { get; set; } = true;

        /// <summary>
        /// Does nothing in this stub. The library's SyncState sets the indicator to match whether
        /// the drawer is open.
        /// </summary>
        public void SyncState() { }

        public bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item?.ItemId != HomeItemId || !DrawerIndicatorEnabled)
            {
                return false;
            }
            if (_drawerLayout.IsDrawerOpen((int)GravityFlags.Start))
            {
                _drawerLayout.CloseDrawers();
            }
            else
            {
                _drawerLayout.OpenDrawer((int)GravityFlags.Start);
            }
            return true;
        }

        /// <summary>The id of the bar's home button item.</summary>
        public const int HomeItemId = 16908332;
    }
}

namespace AndroidX.AppCompat.Content.Res
{
    public static class AppCompatResources
    {
        /// <summary>
        /// No resource is read: any id gives a new Drawable that only carries the id. The library
        /// loads the drawable and fails on an id that does not exist.
        /// </summary>
        public static Drawable GetDrawable(Context context, int resId) => new Drawable { ResourceId = resId };
    }
}

namespace AndroidX.AppCompat.View
{
    /// <summary>A contextual bar over the action bar, with its own title and menu.</summary>
    public class ActionMode : Java.Lang.Object
    {
        private readonly AndroidX.AppCompat.App.AppCompatActivity _activity;
        private readonly ICallback _callback;

        internal ActionMode(AndroidX.AppCompat.App.AppCompatActivity activity, ICallback callback)
        {
            _activity = activity;
            _callback = callback;
            Menu = new Android.Views.Menu(activity);
        }

        public string Title { get; set; }

        public IMenu Menu { get; }

        public MenuInflater MenuInflater => new MenuInflater(_activity);

        /// <summary>The host's tap on one of the mode's items.</summary>
        public bool PerformItemClick(IMenuItem item) => _callback.OnActionItemClicked(this, item);

        public void Finish()
        {
            _callback.OnDestroyActionMode(this);
            _activity.ActionModeFinished(this);
        }

        public interface ICallback : IJavaObject
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);

            bool OnCreateActionMode(ActionMode mode, IMenu menu);

            void OnDestroyActionMode(ActionMode mode);

            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Title { get; set; }
    }

    /// <summary>A search field: iconified it is a button; expanded it takes a query.</summary>
    public class SearchView : LinearLayout
    {
        private bool _iconified = true;
        private string _query = string.Empty;
        private global::Android.Views.View.IOnClickListener _searchClickListener;

        public SearchView(Context context) : base(context)
        {
            var closeButton = new ImageView(context) { Id = AndroidX.AppCompat.Resource.Id.search_close_btn };
            closeButton.Click += (s, e) =>
            {
                if (_query.Length > 0)
                {
                    SetQuery(string.Empty, false);
                }
                else
                {
                    Iconified = true;
                }
            };
            AddView(closeButton);
        }

        public SearchView(Context context, IAttributeSet attrs) : this(context) { }

        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;

        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;

        public event EventHandler<CloseEventArgs> Close;

        public string Query => _query;

        /// <summary>Setting it false (the host's tap on the search button) expands the field.</summary>
        public bool Iconified
        {
            get => _iconified;
            set
            {
                if (value == _iconified)
                {
                    return;
                }
                if (value)
                {
                    var args = new CloseEventArgs(false);
                    Close?.Invoke(this, args);
                    if (!args.Handled)
                    {
                        SetQuery(string.Empty, false);
                        _iconified = true;
                    }
                }
                else
                {
                    _iconified = false;
                    _searchClickListener?.OnClick(this);
                }
            }
        }

        public void SetIconifiedByDefault(bool iconified) => _iconified = iconified;

        public void SetOnSearchClickListener(global::Android.Views.View.IOnClickListener listener) => _searchClickListener = listener;

        /// <summary>The host types a query by setting it: QueryTextChange is raised, and QueryTextSubmit if submitted.</summary>
        public void SetQuery(string query, bool submit)
        {
            query = query ?? string.Empty;
            if (query != _query)
            {
                _query = query;
                // QueryTextSubmit is raised even for an empty query. The library submits only when
                // the query is not empty.
                QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, query));
            }
            if (submit)
            {
                QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, query));
            }
        }

        public void OnActionViewCollapsed()
        {
            SetQuery(string.Empty, false);
            _iconified = true;
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText)
            {
                Handled = handled;
                NewText = newText;
            }

            public bool Handled { get; set; }

            public string NewText { get; }
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query)
            {
                Handled = handled;
                Query = query;
            }

            public bool Handled { get; set; }

            public string Query { get; }
        }

        public class CloseEventArgs : EventArgs
        {
            public CloseEventArgs(bool handled) { Handled = handled; }

            public bool Handled { get; set; }
        }
    }

    public class AppCompatTextView : TextView
    {
        public AppCompatTextView(Context context) : base(context) { }

        public AppCompatTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class PopupMenu : Android.Widget.PopupMenu
    {
        public PopupMenu(Context context, global::Android.Views.View anchor) : base(context, anchor) { }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    /// <summary>
    /// A list that asks its adapter for a view holder per item, binds each, and shows their item views
    /// as its children; holders of items that go are kept in the pool for reuse, by view type.
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;

        private readonly List<IOnItemTouchListener> _itemTouchListeners = new List<IOnItemTouchListener>();
        private readonly List<ViewHolder> _holders = new List<ViewHolder>();
        private RecycledViewPool _pool;
        private Adapter _adapter;
        private bool _isLayoutPosted;

        public RecyclerView(Context context) : base(context) { }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        internal LayoutManager CurrentLayoutManager { get; private set; }

        public bool HasFixedSize { get; set; }

        public bool NestedScrollingEnabled { get; set; } = true;

        public Adapter GetAdapter() => _adapter;

        public void SetAdapter(Adapter adapter)
        {
            _adapter?.DetachFrom(this);
            RecycleAll();
            _adapter = adapter;
            _adapter?.AttachTo(this);
            RequestItemsLayout();
        }

        public void SetLayoutManager(LayoutManager layout)
        {
            if (CurrentLayoutManager != null)
            {
                CurrentLayoutManager.RecyclerView = null;
            }
            CurrentLayoutManager = layout;
            if (layout != null)
            {
                layout.RecyclerView = this;
            }
            RequestItemsLayout();
        }

        public RecycledViewPool GetRecycledViewPool() => _pool ?? (_pool = new RecycledViewPool());

        public void SetRecycledViewPool(RecycledViewPool pool) => _pool = pool;

        public void AddOnItemTouchListener(IOnItemTouchListener listener) => _itemTouchListeners.Add(listener);

        public void RemoveOnItemTouchListener(IOnItemTouchListener listener) => _itemTouchListeners.Remove(listener);

        public void ScrollToPosition(int position) => CurrentLayoutManager?.ScrollToPosition(position);

        /// <summary>A touch on the list or passing down to a row: an item-touch listener that intercepts it takes it.</summary>
        public override bool OnInterceptTouchEvent(MotionEvent e)
        {
            foreach (var listener in _itemTouchListeners.ToArray())
            {
                if (listener.OnInterceptTouchEvent(this, e))
                {
                    listener.OnTouchEvent(this, e);
                    return true;
                }
            }
            return false;
        }

        /// <summary>The host's touch: item-touch listeners may take it before the list does.</summary>
        public override bool DispatchTouchEvent(MotionEvent e) => OnInterceptTouchEvent(e) || base.DispatchTouchEvent(e);

        internal void RequestItemsLayout()
        {
            if (_isLayoutPosted)
            {
                return;
            }
            _isLayoutPosted = true;
            PlatformHost.RunOnMainThread(() =>
            {
                _isLayoutPosted = false;
                LayoutItems();
            });
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            RequestItemsLayout();
        }

        /// <summary>Lays the items out now: one bound holder per adapter position, in order; a list out of the view tree is not laid out.</summary>
        public void LayoutItems()
        {
            if (!IsAttachedToWindow)
            {
                return;
            }
            // Each layout pass recycles every holder, then creates or reuses and binds one for
            // every adapter position, not only those that fit on screen. The library lays out and
            // binds only the visible items and reuses the rest as they scroll.
            RecycleAll();
            if (_adapter == null || CurrentLayoutManager == null)
            {
                return;
            }
            int count = _adapter.ItemCount;
            for (int position = 0; position < count; position++)
            {
                int viewType = _adapter.GetItemViewType(position);
                var holder = GetRecycledViewPool().GetRecycledView(viewType) ?? _adapter.CreateViewHolder(this, viewType);
                holder.Bind(position, viewType, this);
                _adapter.OnBindViewHolder(holder, position);
                if (holder.ItemView.Parent is ViewGroup oldParent)
                {
                    oldParent.RemoveView(holder.ItemView);
                }
                AddView(holder.ItemView);
                _holders.Add(holder);
            }
        }

        private void RecycleAll()
        {
            foreach (var holder in _holders)
            {
                RemoveView(holder.ItemView);
                _adapter?.OnViewRecycled(holder);
                holder.Unbind();
                GetRecycledViewPool().PutRecycledView(holder);
            }
            _holders.Clear();
        }

        public interface IOnItemTouchListener : IJavaObject
        {
            bool OnInterceptTouchEvent(RecyclerView recyclerView, MotionEvent e);

            void OnTouchEvent(RecyclerView recyclerView, MotionEvent e);

            void OnRequestDisallowInterceptTouchEvent(bool disallow);
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(global::Android.Views.View itemView)
            {
                ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null");
            }

            public global::Android.Views.View ItemView { get; }

            public int AdapterPosition { get; private set; } = NoPosition;

            public int ItemViewType { get; private set; }

            internal RecyclerView Owner { get; private set; }

            internal void Bind(int position, int viewType, RecyclerView owner)
            {
                AdapterPosition = position;
                ItemViewType = viewType;
                Owner = owner;
            }

            internal void Unbind()
            {
                AdapterPosition = NoPosition;
                Owner = null;
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            private readonly List<RecyclerView> _recyclerViews = new List<RecyclerView>();

            protected Adapter() { }

            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) { }

            public abstract int ItemCount { get; }

            public virtual int GetItemViewType(int position) => 0;

            public virtual long GetItemId(int position) => NoPosition;

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual void OnViewRecycled(Java.Lang.Object holder) { }

            internal ViewHolder CreateViewHolder(ViewGroup parent, int viewType) => OnCreateViewHolder(parent, viewType);

            internal void AttachTo(RecyclerView recyclerView) => _recyclerViews.Add(recyclerView);

            internal void DetachFrom(RecyclerView recyclerView) => _recyclerViews.Remove(recyclerView);

            private void Changed()
            {
                foreach (var recyclerView in _recyclerViews.ToArray())
                {
                    recyclerView.RequestItemsLayout();
                }
            }

            public void NotifyDataSetChanged() => Changed();

            /// <summary>
            /// Each item-level notification ignores its positions and lays out the whole list
            /// again, just as NotifyDataSetChanged does. The library updates or animates only the
            /// named items.
            /// </summary>
            public void NotifyItemChanged(int position) => Changed();

            public void NotifyItemInserted(int position) => Changed();

            public void NotifyItemRemoved(int position) => Changed();

            public void NotifyItemMoved(int fromPosition, int toPosition) => Changed();

            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Changed();
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView RecyclerView { get; set; }

            public int ItemCount => RecyclerView?.GetAdapter()?.ItemCount ?? 0;

            public virtual bool SupportsPredictiveItemAnimations() => false;

            public virtual void ScrollToPosition(int position) { }
        }

        /// <summary>Holders kept for reuse, up to a number per view type (5 unless set).</summary>
        public class RecycledViewPool : Java.Lang.Object
        {
            private readonly Dictionary<int, Stack<ViewHolder>> _holders = new Dictionary<int, Stack<ViewHolder>>();
            private readonly Dictionary<int, int> _maxByType = new Dictionary<int, int>();

            public void SetMaxRecycledViews(int viewType, int max)
            {
                _maxByType[viewType] = max;
                if (_holders.TryGetValue(viewType, out var stack))
                {
                    while (stack.Count > max)
                    {
                        stack.Pop();
                    }
                }
            }

            public ViewHolder GetRecycledView(int viewType) => _holders.TryGetValue(viewType, out var stack) && stack.Count > 0 ? stack.Pop() : null;

            public void PutRecycledView(ViewHolder scrap)
            {
                int max = _maxByType.TryGetValue(scrap.ItemViewType, out var m) ? m : 5;
                if (!_holders.TryGetValue(scrap.ItemViewType, out var stack))
                {
                    stack = new Stack<ViewHolder>();
                    _holders[scrap.ItemViewType] = stack;
                }
                if (stack.Count < max)
                {
                    stack.Push(scrap);
                }
            }

            public void Clear() => _holders.Clear();
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        public int Orientation { get; set; }

        public bool ReverseLayout { get; set; }

        public bool StackFromEnd { get; set; }

        /// <summary>The position scrolled to last; every item counts as laid out.</summary>
        public int ScrolledToPosition { get; private set; }

        /// <summary>
        /// Only records the position; nothing moves, since every item is laid out. The library
        /// scrolls so that the item is shown.
        /// </summary>
        public override void ScrollToPosition(int position) => ScrolledToPosition = position;

        /// <summary>
        /// Every item counts as visible, so this gives 0 and the last-item call gives ItemCount -
        /// 1, for example 0 and 19 for 20 items. The library reports only the items actually on
        /// screen.
        /// </summary>
        public int FindFirstVisibleItemPosition() => ItemCount == 0 ? RecyclerView.NoPosition : 0;

        public int FindLastVisibleItemPosition() => ItemCount - 1;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }

        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout) { SpanCount = spanCount; }

        public int SpanCount { get; set; }

        /// <summary>
        /// Stays null until set, and no span size is ever asked for here. The library's grid starts
        /// with a default lookup of one span per item and uses it in layout.
        /// </summary>
        public SpanSizeLookup SpanSizeLookupInstance { get; private set; }

        public void SetSpanSizeLookup(SpanSizeLookup spanSizeLookup) => SpanSizeLookupInstance = spanSizeLookup;

        public abstract class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);
        }
    }

    public static class DiffUtil
    {
        public abstract class ItemCallback : Java.Lang.Object
        {
            public abstract bool AreItemsTheSame(Java.Lang.Object oldItem, Java.Lang.Object newItem);

            public abstract bool AreContentsTheSame(Java.Lang.Object oldItem, Java.Lang.Object newItem);
        }
    }

    /// <summary>An adapter over a submitted list: a new list replaces the old, and the items that differ are rebound.</summary>
    public abstract class ListAdapter : RecyclerView.Adapter
    {
        private readonly DiffUtil.ItemCallback _diffCallback;
        private IList<Java.Lang.Object> _items = new List<Java.Lang.Object>();

        protected ListAdapter(DiffUtil.ItemCallback diffCallback) { _diffCallback = diffCallback; }

        public override int ItemCount => _items.Count;

        protected Java.Lang.Object GetItem(int position) => _items[position];

        public void SubmitList(System.Collections.IList list)
        {
            // The new list is compared and swapped in at once, on the calling thread, and any
            // difference rebinds every item. The library computes the difference on a background
            // thread and then notifies only the items that changed.
            var items = list?.Cast<Java.Lang.Object>().ToList() ?? new List<Java.Lang.Object>();
            bool same = items.Count == _items.Count
                && items.Zip(_items, (n, o) => _diffCallback.AreItemsTheSame(o, n) && _diffCallback.AreContentsTheSame(o, n)).All(x => x);
            _items = items;
            if (!same)
            {
                NotifyDataSetChanged();
            }
        }
    }

    /// <summary>Drag and swipe of a list's items; the host moves or swipes an item through the callback.</summary>
    public class ItemTouchHelper : Java.Lang.Object
    {
        public const int Up = 1;
        public const int Down = 2;
        public const int Left = 4;
        public const int Right = 8;

        private readonly Callback _callback;

        public ItemTouchHelper(Callback callback) { _callback = callback; }

        public RecyclerView AttachedRecyclerView { get; private set; }

        public void AttachToRecyclerView(RecyclerView recyclerView) => AttachedRecyclerView = recyclerView;

        public const int ActionStateIdle = 0;
        public const int ActionStateDrag = 2;

        /// <summary>The host's drag of one item onto another's place: picked up, moved, let go.</summary>
        public bool PerformMove(RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
        {
            _callback.OnSelectedChanged(viewHolder, ActionStateDrag);
            bool moved = _callback.OnMove(AttachedRecyclerView, viewHolder, target);
            _callback.OnSelectedChanged(null, ActionStateIdle);
            _callback.ClearView(AttachedRecyclerView, viewHolder);
            return moved;
        }

        /// <summary>The host's swipe of an item off the list.</summary>
        public void PerformSwipe(RecyclerView.ViewHolder viewHolder, int direction) => _callback.OnSwiped(viewHolder, direction);

        public abstract class Callback : Java.Lang.Object
        {
            /// <summary>
            /// Drag and swipe are packed in other places than in the library. For drag Up|Down (3)
            /// and swipe Left|Right (12), this gives 3 | 3072 | 983040 = 986115. The library puts
            /// both sets in the low byte, swipe in the second and drag in the third: 15 | 3072 |
            /// 196608 = 199695.
            /// </summary>
            public static int MakeMovementFlags(int dragFlags, int swipeFlags) => (swipeFlags << 8) | dragFlags | ((swipeFlags | dragFlags) << 16);

            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);

            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);

            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);

            public virtual void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState) { }

            public virtual void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) { }
        }

        public abstract class SimpleCallback : Callback
        {
            private readonly int _dragDirs;
            private readonly int _swipeDirs;

            protected SimpleCallback(int dragDirs, int swipeDirs)
            {
                _dragDirs = dragDirs;
                _swipeDirs = swipeDirs;
            }

            public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) => MakeMovementFlags(_dragDirs, _swipeDirs);
        }
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        private readonly List<ViewPager> _pagers = new List<ViewPager>();

        public abstract int Count { get; }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => null;

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object item) { }

        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);

        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }

        public virtual void StartUpdate(ViewGroup container) { }

        public virtual void FinishUpdate(ViewGroup container) { }

        internal void AttachTo(ViewPager pager) => _pagers.Add(pager);

        internal void DetachFrom(ViewPager pager) => _pagers.Remove(pager);

        public void NotifyDataSetChanged()
        {
            foreach (var pager in _pagers.ToArray())
            {
                pager.DataSetChanged();
            }
        }
    }

    /// <summary>Pages from an adapter, one current; the current page's item and those next to it (the offscreen page limit, 1) are instantiated.</summary>
    public class ViewPager : ViewGroup
    {
        private const int OffscreenPageLimit = 1;

        private readonly List<IOnPageChangeListener> _listeners = new List<IOnPageChangeListener>();
        private readonly SortedDictionary<int, Java.Lang.Object> _items = new SortedDictionary<int, Java.Lang.Object>();
        private PagerAdapter _adapter;
        private int _primaryPosition = -1;
        private bool _isPopulatePosted;

        public ViewPager(Context context) : base(context) { }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal event EventHandler AdapterChanged;

        internal event EventHandler DataSetChangedEvent;

        public int CurrentItem { get; private set; }

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null)
                {
                    _adapter.DetachFrom(this);
                    DestroyItems(int.MaxValue, int.MinValue);
                }
                _adapter = value;
                CurrentItem = 0;
                _adapter?.AttachTo(this);
                AdapterChanged?.Invoke(this, EventArgs.Empty);
                PostPopulate();
            }
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener) => _listeners.Add(listener);

        public void RemoveOnPageChangeListener(IOnPageChangeListener listener) => _listeners.Remove(listener);

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (_adapter == null || _adapter.Count == 0)
            {
                return;
            }
            item = Math.Max(0, Math.Min(item, _adapter.Count - 1));
            bool changed = item != CurrentItem;
            CurrentItem = item;
            PostPopulate();
            // Only OnPageSelected is raised, and only when the page changes. The library's pager
            // also reports OnPageScrolled and scroll state changes while a page moves.
            if (changed)
            {
                foreach (var listener in _listeners.ToArray())
                {
                    listener.OnPageSelected(item);
                }
            }
        }

        internal void DataSetChanged()
        {
            if (_adapter != null && CurrentItem >= _adapter.Count)
            {
                CurrentItem = Math.Max(0, _adapter.Count - 1);
            }
            DataSetChangedEvent?.Invoke(this, EventArgs.Empty);
            PostPopulate();
        }

        private void PostPopulate()
        {
            if (_isPopulatePosted)
            {
                return;
            }
            _isPopulatePosted = true;
            PlatformHost.Post(() =>
            {
                _isPopulatePosted = false;
                Populate();
            });
        }

        /// <summary>Whether a child is the current page's view (the pages next to it are laid out off the screen).</summary>
        public bool IsCurrentPage(View child) => _items.TryGetValue(CurrentItem, out var item) && _adapter.IsViewFromObject(child, item);

        /// <summary>Instantiates the current page, then those next to it, and drops the others, now.</summary>
        public void Populate()
        {
            int first = Math.Max(0, CurrentItem - OffscreenPageLimit);
            int last = Math.Min(CurrentItem + OffscreenPageLimit, (_adapter?.Count ?? 0) - 1);
            if (_adapter == null || (_primaryPosition == CurrentItem && _items.Count == last - first + 1 && _items.Keys.All(p => p >= first && p <= last)))
            {
                return;
            }
            _adapter.StartUpdate(this);
            DestroyItems(first, last);
            foreach (int position in Enumerable.Range(first, Math.Max(0, last - first + 1)).OrderBy(p => p != CurrentItem))
            {
                if (!_items.ContainsKey(position))
                {
                    _items[position] = _adapter.InstantiateItem(this, position);
                }
            }
            if (_items.TryGetValue(CurrentItem, out var current))
            {
                _adapter.SetPrimaryItem(this, CurrentItem, current);
                _primaryPosition = CurrentItem;
            }
            _adapter.FinishUpdate(this);
        }

        /// <summary>Destroys the items outside first..last (every item when last is below first).</summary>
        private void DestroyItems(int first, int last)
        {
            foreach (var position in _items.Keys.Where(p => p < first || p > last).ToList())
            {
                _adapter.DestroyItem(this, position, _items[position]);
                _items.Remove(position);
            }
            _primaryPosition = _items.ContainsKey(_primaryPosition) ? _primaryPosition : -1;
        }

        public interface IOnPageChangeListener : IJavaObject
        {
            void OnPageScrollStateChanged(int state);

            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);

            void OnPageSelected(int position);
        }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    /// <summary>A layout with a drawer that the host opens and closes.</summary>
    public class DrawerLayout : ViewGroup
    {
        private readonly List<IDrawerListener> _listeners = new List<IDrawerListener>();
        private bool _isOpen;

        public DrawerLayout(Context context) : base(context) { }

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;

        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        public void AddDrawerListener(IDrawerListener listener) => _listeners.Add(listener);

        public void RemoveDrawerListener(IDrawerListener listener) => _listeners.Remove(listener);

        /// <summary>
        /// The gravity is ignored; one flag stands for the only drawer. The library checks the
        /// drawer placed at the given gravity.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => _isOpen;

        public const int StateIdle = 0;
        public const int StateSettling = 2;

        /// <summary>The drawer moves (settling), is open, and rests (idle).</summary>
        public void OpenDrawer(int gravity)
        {
            if (_isOpen)
            {
                return;
            }
            // The drawer is taken to be the last child. The library finds the drawer child by its
            // layout gravity.
            var drawer = GetChildAt(ChildCount - 1);
            // The drawer opens at once: OnDrawerSlide is never called and no dragging state is
            // reported. The library animates the drawer and reports slide offsets as it moves.
            NotifyStateChanged(StateSettling);
            _isOpen = true;
            foreach (var listener in _listeners.ToArray())
            {
                listener.OnDrawerOpened(drawer);
            }
            DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawer));
            NotifyStateChanged(StateIdle);
        }

        public void CloseDrawers()
        {
            if (!_isOpen)
            {
                return;
            }
            var drawer = GetChildAt(ChildCount - 1);
            NotifyStateChanged(StateSettling);
            _isOpen = false;
            foreach (var listener in _listeners.ToArray())
            {
                listener.OnDrawerClosed(drawer);
            }
            DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawer));
            NotifyStateChanged(StateIdle);
        }

        private void NotifyStateChanged(int newState)
        {
            foreach (var listener in _listeners.ToArray())
            {
                listener.OnDrawerStateChanged(newState);
            }
        }

        public interface IDrawerListener : IJavaObject
        {
            void OnDrawerClosed(global::Android.Views.View drawerView);

            void OnDrawerOpened(global::Android.Views.View drawerView);

            void OnDrawerSlide(global::Android.Views.View drawerView, float slideOffset);

            void OnDrawerStateChanged(int newState);
        }

        public class DrawerOpenedEventArgs : EventArgs
        {
            public DrawerOpenedEventArgs(global::Android.Views.View drawerView) { DrawerView = drawerView; }

            public global::Android.Views.View DrawerView { get; }
        }

        public class DrawerClosedEventArgs : EventArgs
        {
            public DrawerClosedEventArgs(global::Android.Views.View drawerView) { DrawerView = drawerView; }

            public global::Android.Views.View DrawerView { get; }
        }
    }
}

namespace AndroidX.Preference
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
    }

    /// <summary>One setting: shown as a row with its title and summary.</summary>
    public class Preference : Java.Lang.Object
    {
        private string _title;
        private string _summary;
        private bool _enabled = true;

        public Preference(Context context) { Context = context; }

        public Preference(Context context, IAttributeSet attrs) : this(context) { }

        public Context Context { get; }

        public string Key { get; set; }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                ShowInRow();
            }
        }

        public Java.Lang.ICharSequence TitleFormatted
        {
            get => Title == null ? null : new Java.Lang.String(Title);
            set => Title = value?.ToString();
        }

        public string Summary
        {
            get => _summary;
            set
            {
                _summary = value;
                ShowInRow();
            }
        }

        /// <summary>A preference is enabled only while its group is.</summary>
        public bool Enabled
        {
            get => _enabled && (Parent?.Enabled ?? true);
            set
            {
                _enabled = value;
                ShowInRow();
            }
        }

        public bool Visible { get; set; } = true;

        /// <summary>The row listing it, once shown: its title, then its summary (gone when empty).</summary>
        internal LinearLayout Row { get; set; }

        internal virtual void ShowInRow()
        {
            if (Row != null)
            {
                var title = (TextView)Row.GetChildAt(0);
                var summary = (TextView)Row.GetChildAt(1);
                title.Text = Title;
                Row.Enabled = title.Enabled = summary.Enabled = Enabled;
                summary.Text = Summary;
                summary.Visibility = string.IsNullOrEmpty(Summary) ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        public PreferenceGroup Parent { get; internal set; }

        public ISharedPreferences SharedPreferences => PreferenceManager.GetDefaultSharedPreferences(Context);

        internal virtual void OnAttached() { }

        /// <summary>The host's tap on the row.</summary>
        public virtual void PerformClick() { }
    }

    public class PreferenceGroup : Preference
    {
        private readonly List<Preference> _preferences = new List<Preference>();

        public PreferenceGroup(Context context) : base(context) { }

        public PreferenceGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int PreferenceCount => _preferences.Count;

        /// <summary>Its rows and its preferences' rows, which follow its enabled state.</summary>
        internal override void ShowInRow()
        {
            base.ShowInRow();
            _preferences.ForEach(preference => preference.ShowInRow());
        }

        public Preference GetPreference(int index) => _preferences[index];

        public bool AddPreference(Preference preference)
        {
            _preferences.Add(preference);
            preference.Parent = this;
            preference.OnAttached();
            return true;
        }

        public bool RemovePreference(Preference preference)
        {
            // A preference in a nested group is removed too, and its Parent is left set. The
            // library's RemovePreference looks only at direct children and detaches the one it
            // removes; nested ones need RemovePreferenceRecursively.
            if (_preferences.Remove(preference))
            {
                return true;
            }
            return _preferences.OfType<PreferenceGroup>().Any(group => group.RemovePreference(preference));
        }

        public Preference FindPreference(string key)
        {
            foreach (var preference in _preferences)
            {
                if (preference.Key == key)
                {
                    return preference;
                }
                if (preference is PreferenceGroup group && group.FindPreference(key) is Preference found)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class PreferenceScreen : PreferenceGroup
    {
        public PreferenceScreen(Context context) : base(context) { }
    }

    public class PreferenceCategory : PreferenceGroup
    {
        public PreferenceCategory(Context context) : base(context) { }

        public PreferenceCategory(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>A text setting kept in the shared preferences under its key; a tap opens a dialog to edit it.</summary>
    public class EditTextPreference : Preference
    {
        private string _text;

        public EditTextPreference(Context context) : base(context) { }

        public EditTextPreference(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string DialogTitle { get; set; }

        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                if (Key != null)
                {
                    SharedPreferences.Edit().PutString(Key, value).Apply();
                }
            }
        }

        internal override void OnAttached()
        {
            if (Key != null)
            {
                _text = SharedPreferences.GetString(Key, _text);
            }
        }

        public override void PerformClick()
        {
            var input = new EditText(Context) { Text = Text };
            new Android.App.AlertDialog.Builder(Context)
                .SetTitle(DialogTitle ?? Title)
                .SetView(input)
                .SetPositiveButton("OK", (s, e) => Text = input.Text)
                .SetNegativeButton("Cancel", null)
                .Show();
        }
    }

    /// <summary>A fragment listing a preference screen: one row per preference, tapped to edit it.</summary>
    public abstract class PreferenceFragmentCompat : global::AndroidX.Fragment.App.Fragment
    {
        public PreferenceScreen PreferenceScreen { get; private set; }

        public abstract void OnCreatePreferences(Bundle savedInstanceState, string rootKey);

        public void AddPreferencesFromResource(int preferencesResId)
        {
            var screen = PreferenceScreen ?? (PreferenceScreen = new PreferenceScreen(Activity));
            var host = PlatformHost.Resources ?? throw new InflateException("No host reads preferences #0x" + preferencesResId.ToString("x"));
            host.InflatePreferences(Activity, preferencesResId, screen);
        }

        public Preference FindPreference(string key) => PreferenceScreen?.FindPreference(key);

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The root key is always null here. The library passes the root key from the
            // fragment's arguments.
            OnCreatePreferences(savedInstanceState, null);
        }

        public override global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The rows are built once, when the view is made, with nested groups flattened into
            // one list. Preferences added, removed or made visible later get no change in rows,
            // unlike the library, whose list follows changes to the hierarchy.
            var list = new LinearLayout(Activity) { Orientation = Orientation.Vertical };
            AddRows(list, PreferenceScreen);
            return list;
        }

        private void AddRows(LinearLayout list, PreferenceGroup group)
        {
            if (group == null)
            {
                return;
            }
            for (int i = 0; i < group.PreferenceCount; i++)
            {
                var preference = group.GetPreference(i);
                if (!preference.Visible)
                {
                    continue;
                }
                var row = new LinearLayout(Activity) { Orientation = Orientation.Vertical, Tag = preference };
                row.AddView(new TextView(Activity));
                row.AddView(new TextView(Activity));
                preference.Row = row;
                preference.ShowInRow();
                row.Click += (s, e) => preference.PerformClick();
                list.AddView(row);
                if (preference is PreferenceGroup child)
                {
                    AddRows(list, child);
                }
            }
        }
    }
}

namespace AndroidX.Lifecycle
{
    public interface ILifecycleObserver : IJavaObject
    {
    }

    /// <summary>Observers' methods marked with Event.OnStart / Event.OnStop run when the app comes to or leaves the foreground.</summary>
    public class Lifecycle : Java.Lang.Object
    {
        private readonly List<ILifecycleObserver> _observers = new List<ILifecycleObserver>();

        /// <summary>
        /// An observer added after the app has started gets no start call until the next
        /// DispatchStart. The library's lifecycle brings a new observer up to its current state
        /// when it is added.
        /// </summary>
        public void AddObserver(ILifecycleObserver observer) => _observers.Add(observer);

        public void RemoveObserver(ILifecycleObserver observer) => _observers.Remove(observer);

        internal void Dispatch(Type eventAttribute)
        {
            foreach (var observer in _observers.ToArray())
            {
                foreach (var method in observer.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (method.GetCustomAttributes(eventAttribute, true).Length > 0 && method.GetParameters().Length == 0)
                    {
                        method.Invoke(observer, null);
                    }
                }
            }
        }

        public sealed class Event
        {
            [AttributeUsage(AttributeTargets.Method)]
            public sealed class OnStartAttribute : Attribute
            {
            }

            [AttributeUsage(AttributeTargets.Method)]
            public sealed class OnStopAttribute : Attribute
            {
            }
        }
    }

    /// <summary>The whole app's lifecycle; the host dispatches its start and stop.</summary>
    public class ProcessLifecycleOwner : Java.Lang.Object
    {
        private static readonly ProcessLifecycleOwner _instance = new ProcessLifecycleOwner();

        public static ProcessLifecycleOwner Get() => _instance;

        public Lifecycle Lifecycle { get; } = new Lifecycle();

        public void DispatchStart() => Lifecycle.Dispatch(typeof(Lifecycle.Event.OnStartAttribute));

        public void DispatchStop() => Lifecycle.Dispatch(typeof(Lifecycle.Event.OnStopAttribute));
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// Always false here. The library returns true after the user has denied the permission
        /// without asking not to be asked again.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }

    public static class NotificationCompat
    {
        public const string CategoryAlarm = "alarm";
        public const string CategoryMessage = "msg";

        public abstract class Style : Java.Lang.Object
        {
        }

        public class MessagingStyle : Style
        {
            public MessagingStyle(string userDisplayName) { UserDisplayName = userDisplayName; }

            public string UserDisplayName { get; }

            public string ConversationTitle { get; private set; }

            public bool IsGroupConversation { get; private set; }

            public IList<Message> Messages { get; } = new List<Message>();

            public MessagingStyle SetConversationTitle(string conversationTitle)
            {
                ConversationTitle = conversationTitle;
                return this;
            }

            public MessagingStyle SetGroupConversation(bool isGroupConversation)
            {
                IsGroupConversation = isGroupConversation;
                return this;
            }

            public class Message : Java.Lang.Object
            {
                public Message(string text, long timestamp, string sender)
                {
                    Text = text;
                    Timestamp = timestamp;
                    Sender = sender;
                }

                public string Text { get; }

                public long Timestamp { get; }

                public string Sender { get; }
            }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId) { _notification.ChannelId = channelId; }

            private Builder Set(Action change)
            {
                change();
                return this;
            }

            public Builder SetContentTitle(string title) => Set(() => _notification.Title = title);

            public Builder SetContentText(string text) => Set(() => _notification.Text = text);

            /// <summary>The text announced when the notification is posted; nothing shows it on the host.</summary>
            public Builder SetTicker(string tickerText) => this;

            public Builder SetContentIntent(PendingIntent intent) => Set(() => _notification.ContentIntent = intent);

            public Builder SetDeleteIntent(PendingIntent intent) => Set(() => _notification.DeleteIntent = intent);

            /// <summary>
            /// Like SetTicker, the setters that return this leave the notification unchanged here:
            /// small icon, group summary, style, defaults, priority, when, vibrate, large icon and
            /// silent. The library records each one in the built notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetCategory(string category) => Set(() => _notification.Category = category);

            public Builder SetGroup(string groupKey) => Set(() => _notification.Group = groupKey);

            public Builder SetGroupSummary(bool isGroupSummary) => this;

            public Builder SetStyle(Style style) => this;

            public Builder SetDefaults(int defaults) => this;

            public Builder SetPriority(int priority) => this;

            public Builder SetNumber(int number) => Set(() => _notification.Number = number);

            public Builder SetWhen(long when) => this;

            public Builder SetVibrate(long[] pattern) => this;

            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;

            public Builder SetNotificationSilent() => this;

            /// <summary>
            /// Each call returns the same Notification, so setters called after Build also change
            /// the one already built. The library builds a new notification on every call.
            /// </summary>
            public Notification Build() => _notification;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        private readonly NotificationManager _manager;

        private NotificationManagerCompat(NotificationManager manager) { _manager = manager; }

        public static NotificationManagerCompat From(Context context) =>
            new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));

        public void Notify(int id, Notification notification) => _manager.Notify(id, notification);

        public void Cancel(int id) => _manager.Cancel(id);

        public void CancelAll() => _manager.CancelAll();
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);

        public static int GetColor(Context context, int id) => context.Resources.GetColor(id, null);

        public static Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id, null);

        public static void StartForegroundService(Context context, Intent intent) => context.StartForegroundService(intent);
    }
}

namespace AndroidX.Core.Widget
{
    public static class TextViewCompat
    {
        /// <summary>
        /// Does nothing here. The library applies the text appearance style to the view.
        /// </summary>
        public static void SetTextAppearance(TextView textView, int resId) { }
    }
}

namespace AndroidX.Transitions
{
    public static class TransitionManager
    {
        /// <summary>
        /// Does nothing here. The library animates the layout changes made to the scene root after
        /// this call.
        /// </summary>
        public static void BeginDelayedTransition(ViewGroup sceneRoot) { }
    }
}

namespace AndroidX.LocalBroadcastManager.Content
{
    /// <summary>Broadcasts within the app: sent intents reach the receivers registered here.</summary>
    public class LocalBroadcastManager : Java.Lang.Object
    {
        private static readonly LocalBroadcastManager _instance = new LocalBroadcastManager();
        private readonly BroadcastRegistry _registry = new BroadcastRegistry();

        public static LocalBroadcastManager GetInstance(Context context) => _instance;

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => _registry.Register(receiver, filter);

        public void UnregisterReceiver(BroadcastReceiver receiver) => _registry.Unregister(receiver);

        public bool SendBroadcast(Intent intent) => _registry.Send(Application.Context, intent);
    }
}
