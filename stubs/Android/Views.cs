// Stands in for the Android platform: Android.Views, Android.Views.Animations and
// Android.Views.InputMethods. Views keep what is set on them, raise their events when the host
// delivers a touch (PerformClick, PerformLongClick, DispatchTouchEvent) and raise PropertyChanged for
// the properties that bindings watch; nothing is measured or drawn.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Top = 48,
        Bottom = 80,
        Start = 8388611,
        End = 8388613,
    }

    public interface IViewParent : IJavaObject
    {
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }

        /// <summary>
        /// The theme id is ignored in this stub; Android's ContextThemeWrapper applies that theme
        /// to the resources and styles it resolves.
        /// </summary>
        public ContextThemeWrapper(Context baseContext, int themeResId) : base(baseContext) { }
    }

    public class View : Java.Lang.Object, INotifyPropertyChanged
    {
        public const int NoId = -1;

        private ViewStates _visibility = ViewStates.Visible;
        private bool _enabled = true;
        private bool _selected;
        private bool _activated;
        private ViewTreeObserver _viewTreeObserver;
        private readonly List<IOnLayoutChangeListener> _layoutChangeListeners = new List<IOnLayoutChangeListener>();

        public View(Context context) { Context = context; }

        /// <summary>
        /// The attribute set is dropped here, so no XML attribute reaches the view; Android reads
        /// them into the view's properties.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context) { }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) { Context = Application.Context; }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public Context Context { get; }

        public int Id { get; set; } = NoId;

        public Java.Lang.Object Tag { get; set; }

        public IViewParent Parent { get; internal set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public ViewStates Visibility
        {
            get => _visibility;
            set => SetAndRaise(ref _visibility, value);
        }

        public virtual bool Enabled
        {
            get => _enabled;
            set => SetAndRaise(ref _enabled, value);
        }

        public bool Selected
        {
            get => _selected;
            set => SetAndRaise(ref _selected, value);
        }

        public bool Activated
        {
            get => _activated;
            set => SetAndRaise(ref _activated, value);
        }

        public bool Clickable { get; set; }

        public bool Focusable { get; set; }

        public bool IsFocused { get; private set; }

        public bool IsShown => Visibility == ViewStates.Visible && (!(Parent is View parent) || parent.IsShown);

        public float Alpha { get; set; } = 1f;

        public float Elevation { get; set; }

        public Drawable Background { get; set; }

        public TouchDelegate TouchDelegate { get; set; }

        public int MeasuredWidth { get; private set; }

        public int MeasuredHeight { get; private set; }

        /// <summary>
        /// Width and Height here equal the measured size, which only Layout sets; on Android,
        /// Measure sets the measured size and Layout alone sets Width and Height.
        /// </summary>
        public int Width => MeasuredWidth;

        public int Height => MeasuredHeight;

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public int ScrollY { get; private set; }

        public int ScrollBarFadeDuration { get; set; } = 250;

        public bool VerticalScrollBarEnabled { get; set; } = true;

        public bool HorizontalScrollBarEnabled { get; set; } = true;

        /// <summary>
        /// Each view gets its own new Binder, even when detached; on Android the token belongs to
        /// the window, is shared by its views, and is null when not attached.
        /// </summary>
        public IBinder WindowToken { get; } = new Binder();

        /// <summary>
        /// Each view creates its own observer here, so listeners added on two views of one screen
        /// stay apart; Android gives attached views the window's shared observer.
        /// </summary>
        public ViewTreeObserver ViewTreeObserver => _viewTreeObserver ?? (_viewTreeObserver = new ViewTreeObserver());

        public Resources Resources => Context.Resources;

        protected void SetAndRaise<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                RaisePropertyChanged(propertyName);
            }
        }

        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public View FindViewById(int id) => id == NoId ? null : FindView(v => v.Id == id);

        /// <summary>
        /// A null tag matches the first view whose Tag is null; Android's findViewWithTag returns
        /// null for a null tag.
        /// </summary>
        public View FindViewWithTag(Java.Lang.Object tag) => FindView(v => Equals(v.Tag, tag));

        internal virtual View FindView(Predicate<View> match) => match(this) ? this : null;

        public View FindFocus() => FindView(v => v.IsFocused);

        public bool RequestFocus()
        {
            // Focus is always taken and true returned; Android's requestFocus returns false for a
            // view that is not focusable or not visible.
            var root = this;
            while (root.Parent is View parent)
            {
                root = parent;
            }
            root.FindFocus()?.SetFocused(false);
            SetFocused(true);
            return true;
        }

        private void SetFocused(bool focused)
        {
            if (IsFocused != focused)
            {
                IsFocused = focused;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(focused));
            }
        }

        /// <summary>The host's tap: listeners and Click handlers run; false when none is set.</summary>
        public virtual bool PerformClick()
        {
            // A disabled view returns false here without running Click; Android's performClick
            // calls the click listener whatever the enabled state.
            if (!Enabled)
            {
                return false;
            }
            var handled = Click != null;
            Click?.Invoke(this, EventArgs.Empty);
            return handled;
        }

        public virtual bool PerformLongClick()
        {
            var args = new LongClickEventArgs(true);
            LongClick?.Invoke(this, args);
            return LongClick != null && args.Handled;
        }

        /// <summary>The host's touch: Touch handlers first, then OnTouchEvent.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // Touch handlers run here even on a disabled view; Android skips the touch listener
            // while the view is disabled.
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return OnTouchEvent(e);
        }

        /// <summary>
        /// Always false here, and no click follows; Android's onTouchEvent consumes touches on a
        /// clickable, enabled view and calls performClick when the finger lifts.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetBackgroundResource(int resid) => Background = new Drawable { ResourceId = resid };

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>
        /// Does nothing here; Android's measure asks the view for its size and sets MeasuredWidth
        /// and MeasuredHeight.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) { }

        public virtual void ScrollTo(int x, int y)
        {
            // Only the vertical offset is kept, the old horizontal one is passed as 0, and the
            // callback runs even without movement; Android calls OnScrollChanged only on a change.
            int oldY = ScrollY;
            ScrollY = y;
            OnScrollChanged(x, y, 0, oldY);
        }

        protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt) { }

        protected virtual void OnAttachedToWindow() { }

        protected virtual void OnDetachedFromWindow() { }

        /// <summary>In a view tree: set when added to a parent, cleared when it or a parent is removed.</summary>
        public bool IsAttachedToWindow { get; private set; }

        internal virtual void DispatchAttachedToWindow()
        {
            if (!IsAttachedToWindow)
            {
                IsAttachedToWindow = true;
                OnAttachedToWindow();
            }
        }

        internal virtual void DispatchDetachedFromWindow()
        {
            if (IsAttachedToWindow)
            {
                IsAttachedToWindow = false;
                OnDetachedFromWindow();
            }
        }

        public bool Post(Action action)
        {
            PlatformHost.RunOnMainThread(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            PlatformHost.PostDelayed(action, delayMillis);
            return true;
        }

        public void AddOnLayoutChangeListener(IOnLayoutChangeListener listener) => _layoutChangeListeners.Add(listener);

        /// <summary>The host's layout pass gave the view this place: its size is kept and layout listeners hear of it.</summary>
        public void Layout(int left, int top, int right, int bottom)
        {
            int oldLeft = Left, oldTop = Top, oldRight = Left + MeasuredWidth, oldBottom = Top + MeasuredHeight;
            Left = left;
            Top = top;
            MeasuredWidth = right - left;
            MeasuredHeight = bottom - top;
            if (MeasuredWidth != oldRight - oldLeft || MeasuredHeight != oldBottom - oldTop)
            {
                OnSizeChanged(MeasuredWidth, MeasuredHeight, oldRight - oldLeft, oldBottom - oldTop);
            }
            foreach (var listener in _layoutChangeListeners.ToArray())
            {
                listener.OnLayoutChange(this, left, top, right, bottom, oldLeft, oldTop, oldRight, oldBottom);
            }
            LayoutChange?.Invoke(this, new LayoutChangeEventArgs(left, top, right, bottom, oldLeft, oldTop, oldRight, oldBottom));
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

        public void RemoveOnLayoutChangeListener(IOnLayoutChangeListener listener) => _layoutChangeListeners.Remove(listener);

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }

        public interface IOnLayoutChangeListener : IJavaObject
        {
            void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }

            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }

            public bool HasFocus { get; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
                OldLeft = oldLeft;
                OldTop = oldTop;
                OldRight = oldRight;
                OldBottom = oldBottom;
            }

            public int Left { get; }

            public int Top { get; }

            public int Right { get; }

            public int Bottom { get; }

            public int OldLeft { get; }

            public int OldTop { get; }

            public int OldRight { get; }

            public int OldBottom { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => _children.Count;

        /// <summary>A touch passing down to a child: true takes it from the child.</summary>
        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        /// <summary>Attaching or detaching a view does the same to the views in it.</summary>
        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            new List<View>(_children).ForEach(child => child.DispatchAttachedToWindow());
        }

        internal override void DispatchDetachedFromWindow()
        {
            base.DispatchDetachedFromWindow();
            new List<View>(_children).ForEach(child => child.DispatchDetachedFromWindow());
        }

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null)
            {
                throw new Java.Lang.IllegalStateException("The specified child already has a parent.");
            }
            // An index past the end appends here; Android throws IndexOutOfBoundsException for it
            // and appends only for a negative index.
            if (index < 0 || index > _children.Count)
            {
                _children.Add(child);
            }
            else
            {
                _children.Insert(index, child);
            }
            child.Parent = this;
            // The child counts as attached as soon as it has a parent, even when the parent is not
            // attached; Android dispatches attachment only when the parent is itself attached to a
            // window.
            child.DispatchAttachedToWindow();
        }

        public void AddView(View child, LayoutParams layoutParams)
        {
            child.LayoutParameters = layoutParams;
            AddView(child);
        }

        public void AddView(View child, int width, int height) => AddView(child, new LayoutParams(width, height));

        public virtual void RemoveView(View child)
        {
            if (_children.Remove(child))
            {
                child.Parent = null;
                child.DispatchDetachedFromWindow();
            }
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in _children.ToArray())
            {
                RemoveView(child);
            }
        }

        internal override View FindView(Predicate<View> match)
        {
            if (match(this))
            {
                return this;
            }
            foreach (var child in _children.ToArray())
            {
                var found = child.FindView(match);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public MarginLayoutParams(LayoutParams source) : base(source) { }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message) { }
    }

    /// <summary>Layouts are the host's to read: Inflate hands the resource to PlatformHost.Resources.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        public LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);

        public LayoutInflater CloneInContext(Context newContext) => new LayoutInflater(newContext);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var host = PlatformHost.Resources ?? throw new InflateException("No host reads layout #0x" + resource.ToString("x"));
            var view = host.InflateLayout(Context, resource, root) ?? throw new InflateException("Layout #0x" + resource.ToString("x") + " not found");
            if (attachToRoot && root != null)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context _context;

        public MenuInflater(Context context) { _context = context; }

        public void Inflate(int menuRes, IMenu menu)
        {
            var host = PlatformHost.Resources ?? throw new InflateException("No host reads menu #0x" + menuRes.ToString("x"));
            host.InflateMenu(_context, menuRes, menu);
        }
    }


    public interface IMenu : IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);

        IMenuItem FindItem(int id);

        IMenuItem GetItem(int index);

        int Size();

        void Clear();
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }

        string Title { get; }

        bool IsVisible { get; }

        int IconResourceId { get; }

        View ActionView { get; }

        IMenuItem SetTitle(string title);

        IMenuItem SetVisible(bool visible);

        IMenuItem SetIcon(int iconRes);

        IMenuItem SetIcon(Drawable icon);

        IMenuItem SetActionView(View view);

    }

    /// <summary>The items of an options or popup menu, in the order added.</summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        private readonly List<IMenuItem> _items = new List<IMenuItem>();

        public Menu(Context context) { Context = context; }

        public Context Context { get; }

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            // The group id and order are dropped and items stay in insertion order; Android keeps
            // the group and sorts items by their order value.
            var item = new MenuItem(groupId, itemId, title);
            _items.Add(item);
            return item;
        }

        public IMenuItem FindItem(int id) => _items.Find(item => item.ItemId == id);

        public IMenuItem GetItem(int index) => _items[index];

        public int Size() => _items.Count;

        public void Clear() => _items.Clear();


        private sealed class MenuItem : Java.Lang.Object, IMenuItem
        {
            public MenuItem(int groupId, int itemId, string title)
            {
                ItemId = itemId;
                Title = title;
            }

            public int ItemId { get; }

            public string Title { get; private set; }

            public bool IsVisible { get; private set; } = true;

            public int IconResourceId { get; private set; }

            public View ActionView { get; private set; }

            private IMenuItem Change(Action change)
            {
                change();
                return this;
            }

            public IMenuItem SetTitle(string title) => Change(() => Title = title);

            public IMenuItem SetVisible(bool visible) => Change(() => IsVisible = visible);

            public IMenuItem SetIcon(int iconRes) => Change(() => IconResourceId = iconRes);

            public IMenuItem SetIcon(Drawable icon) => Change(() => IconResourceId = icon?.ResourceId ?? 0);

            public IMenuItem SetActionView(View view) => Change(() => ActionView = view);

        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float _x;

        private MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            _x = x;
        }

        /// <summary>
        /// The down time, y and meta state are dropped; Android's obtain keeps all of them on the
        /// event.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent(action, x, y) { EventTime = eventTime };

        public long EventTime { get; private set; }

        public MotionEventActions Action { get; set; }

        public float GetX() => _x;
    }

    /// <summary>Listeners for layout passes; the host calls Dispatch* once a screen is shown.</summary>
    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        private readonly List<IOnGlobalLayoutListener> _globalLayoutListeners = new List<IOnGlobalLayoutListener>();
        private readonly List<IOnPreDrawListener> _preDrawListeners = new List<IOnPreDrawListener>();

        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => _globalLayoutListeners.Add(listener);

        public void RemoveOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => _globalLayoutListeners.Remove(listener);

        public void AddOnPreDrawListener(IOnPreDrawListener listener) => _preDrawListeners.Add(listener);

        public void RemoveOnPreDrawListener(IOnPreDrawListener listener) => _preDrawListeners.Remove(listener);

        public void DispatchOnGlobalLayout()
        {
            foreach (var listener in _globalLayoutListeners.ToArray())
            {
                listener.OnGlobalLayout();
            }
        }

        /// <summary>
        /// Returns true when every listener agreed to draw; Android's dispatchOnPreDraw returns the
        /// opposite, true when some listener cancelled the draw.
        /// </summary>
        public bool DispatchOnPreDraw()
        {
            bool proceed = true;
            foreach (var listener in _preDrawListeners.ToArray())
            {
                proceed &= listener.OnPreDraw();
            }
            return proceed;
        }

        public interface IOnGlobalLayoutListener : IJavaObject
        {
            void OnGlobalLayout();
        }

        public interface IOnPreDrawListener : IJavaObject
        {
            bool OnPreDraw();
        }
    }

    public sealed class ViewConfiguration : Java.Lang.Object
    {
        private ViewConfiguration() { }

        public static ViewConfiguration Get(Context context) => new ViewConfiguration();

        public int ScaledTouchSlop => 8;
    }

    public class TouchDelegate : Java.Lang.Object
    {
        public TouchDelegate(Rect bounds, View delegateView)
        {
            Bounds = bounds;
            DelegateView = delegateView;
        }

        public Rect Bounds { get; }

        public View DelegateView { get; }
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 16,
    }

    /// <summary>A screen's or dialog's window: its root view.</summary>
    public class Window : Java.Lang.Object
    {
        public View DecorView { get; set; }

        public IWindowManager WindowManager { get; } = new HostWindowManager();

        public void SetLayout(int width, int height) { }

        public void SetSoftInputMode(SoftInput mode) { }

        private sealed class HostWindowManager : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();

            public WindowMetrics CurrentWindowMetrics { get; } = new WindowMetrics();
        }
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }

        WindowMetrics CurrentWindowMetrics { get; }
    }

    /// <summary>The host's screen size, in pixels.</summary>
    public sealed class Display : Java.Lang.Object
    {
        public const int Width = 1080;
        public const int Height = 1920;

        public void GetSize(Point outSize)
        {
            outSize.X = Width;
            outSize.Y = Height;
        }
    }

    public sealed class WindowMetrics : Java.Lang.Object
    {
        public Rect Bounds { get; } = new Rect(0, 0, Display.Width, Display.Height);
    }

    /// <summary>Finds gestures in touches: a second Down within 300 ms of the first is a double tap.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        private const long DoubleTapTimeout = 300;
        private readonly IOnGestureListener _listener;
        private long? _lastDownTime;

        public GestureDetector(Context context, IOnGestureListener listener) { _listener = listener; }

        public event EventHandler<DoubleTapEventArgs> DoubleTap;

        public bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action != MotionEventActions.Down)
            {
                return false;
            }
            // Only the time between two downs is checked; Android also requires the second tap
            // near the first and a lift in between, and reports other gestures too.
            if (_lastDownTime.HasValue && e.EventTime - _lastDownTime.Value <= DoubleTapTimeout)
            {
                _lastDownTime = null;
                var args = new DoubleTapEventArgs(true, e);
                DoubleTap?.Invoke(this, args);
                bool handled = DoubleTap != null && args.Handled;
                return ((_listener as SimpleOnGestureListener)?.OnDoubleTap(e) ?? false) || handled;
            }
            _lastDownTime = e.EventTime;
            return false;
        }

        public interface IOnGestureListener : IJavaObject
        {
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDoubleTap(MotionEvent e) => false;
        }

        public class DoubleTapEventArgs : EventArgs
        {
            public DoubleTapEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }

        public IInterpolator Interpolator { get; set; }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha) { }
    }

    public interface IInterpolator : IJavaObject
    {
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsSoftInputShown { get; private set; }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            IsSoftInputShown = false;
            return true;
        }

        public bool HideSoftInputFromWindow(IBinder windowToken, int flags) => HideSoftInputFromWindow(windowToken, (HideSoftInputFlags)flags);
    }
}
