// Stands in for the Android platform: Android.Widget (and TextureView of Android.Views). Widgets keep
// what is set on them; text and checked state raise PropertyChanged and their change events; list
// widgets ask their adapters for item views as Android does, so the item views are their children.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public class TextView : View
    {
        private string _text = string.Empty;
        private ISpanned _spanned;

        public TextView(Context context) : base(context) { }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        /// <summary>Setting it (the host types by setting it) raises the text change events and PropertyChanged.</summary>
        public string Text
        {
            get => _text;
            set
            {
                var text = value ?? string.Empty;
                _spanned = null;
                // Setting text equal to the current text returns here with no event; Android's
                // setText notifies its text watchers on every call, even with the same text.
                if (text == _text)
                {
                    return;
                }
                var old = _text;
                BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, 0, old.Length, text.Length));
                _text = text;
                TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, old.Length, text.Length));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new SpannableStringBuilder(text)));
                RaisePropertyChanged(nameof(Text));
                RaisePropertyChanged(nameof(TextFormatted));
            }
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            // Reading gives plain text with no spans; Android's getText returns the spanned text
            // that was set.
            get => new Java.Lang.String(_text);
            set
            {
                Text = value?.ToString();
                _spanned = value as ISpanned;
            }
        }

        public string Hint { get; set; }

        public Color TextColor { get; private set; }

        public float TextSize { get; private set; } = 14f;

        public Typeface Typeface { get; private set; }

        public TypefaceStyle TypefaceStyle { get; private set; }

        public GravityFlags Gravity { get; set; }

        public TextUtils.TruncateAt Ellipsize { get; set; }

        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }

        public Paint Paint { get; } = new Paint();

        public void SetText(string text) => Text = text;

        /// <summary>A touch on text with spans goes to the movement method (a link's tap opens it).</summary>
        public override bool OnTouchEvent(MotionEvent e) => (MovementMethod != null && _spanned != null && MovementMethod.OnTouchEvent(this, _spanned, e)) || base.OnTouchEvent(e);

        public void SetTextColor(Color color) => TextColor = color;

        /// <summary>
        /// The unit is ignored and the size kept as given; Android converts the size by its unit,
        /// such as sp or dp, to pixels before storing it.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size)
        {
            TextSize = size;
            Paint.TextSize = size;
        }

        public void SetTypeface(Typeface typeface, TypefaceStyle style)
        {
            Typeface = typeface;
            TypefaceStyle = style;
        }

        /// <summary>
        /// Both are empty here; Android switches the view to single-line input and selects all text
        /// on focus.
        /// </summary>
        public void SetSingleLine(bool singleLine) { }

        public void SetSelectAllOnFocus(bool selectAllOnFocus) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public int SelectionStart { get; private set; }

        /// <summary>
        /// Any index is kept, even past the end of the text; Android throws
        /// IndexOutOfBoundsException for an index outside the text.
        /// </summary>
        public void SetSelection(int index) => SelectionStart = index;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class CompoundButton : Button
    {
        private bool _checked;

        public CompoundButton(Context context) : base(context) { }

        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                    RaisePropertyChanged(nameof(Checked));
                }
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        /// <summary>A tap toggles the state, then the click listeners run; the toggle takes the tap.</summary>
        public override bool PerformClick()
        {
            // The disabled check and the fixed true result differ from Android, whose performClick
            // toggles whatever the enabled state and returns what View.performClick returns, which
            // is false with no click listener.
            if (!Enabled)
            {
                return false;
            }
            Toggle();
            base.PerformClick();
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }

        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>A radio button is checked, not toggled, by a tap; its group unchecks the others.</summary>
        public override void Toggle()
        {
            // The group's Check sets Checked on every radio button whose Id equals this one's, so
            // buttons left at NoId all end up checked together; Android's RadioGroup gives id-less
            // buttons a generated id when they are added.
            if (!Checked)
            {
                Checked = true;
                (Parent as RadioGroup)?.Check(Id);
            }
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public Drawable Drawable { get; private set; }

        public Color? ColorFilter { get; private set; }

        public void SetImageResource(int resId) => Drawable = new Drawable { ResourceId = resId };

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;

        public void SetImageBitmap(Bitmap bitmap) => Drawable = bitmap == null ? null : new BitmapDrawable(bitmap);

        public void SetColorFilter(Color color) => ColorFilter = color;

        public void SetAdjustViewBounds(bool adjustViewBounds) { }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Orientation Orientation { get; set; }

        public GravityFlags Gravity { get; private set; }

        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

            public float Weight { get; set; }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }

        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public int CheckedRadioButtonId { get; private set; } = NoId;

        /// <summary>Checks the button of that id and unchecks the group's other radio buttons.</summary>
        public void Check(int id)
        {
            for (int i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) is RadioButton button)
                {
                    button.Checked = button.Id == id;
                }
            }
            if (CheckedRadioButtonId != id)
            {
                CheckedRadioButtonId = id;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }

            public int CheckedId { get; }
        }
    }

    public interface IAdapter : IJavaObject
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);

        void RegisterDataSetObserver(Android.Database.DataSetObserver observer);

        void UnregisterDataSetObserver(Android.Database.DataSetObserver observer);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        private readonly List<Android.Database.DataSetObserver> _observers = new List<Android.Database.DataSetObserver>();

        protected BaseAdapter() { }

        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) { }

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);

        public virtual bool HasStableIds => false;

        public void RegisterDataSetObserver(Android.Database.DataSetObserver observer) => _observers.Add(observer);

        public void UnregisterDataSetObserver(Android.Database.DataSetObserver observer) => _observers.Remove(observer);

        public void NotifyDataSetChanged()
        {
            foreach (var observer in _observers.ToArray())
            {
                observer.OnChanged();
            }
        }
    }

    public interface IExpandableListAdapter : IJavaObject
    {
        int GroupCount { get; }

        int GetChildrenCount(int groupPosition);

        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);

        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);

        long GetGroupId(int groupPosition);

        long GetChildId(int groupPosition, int childPosition);

        long GetCombinedGroupId(long groupId);

        long GetCombinedChildId(long groupId, long childId);

        void RegisterDataSetObserver(Android.Database.DataSetObserver observer);
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        private readonly List<Android.Database.DataSetObserver> _observers = new List<Android.Database.DataSetObserver>();

        public abstract int GroupCount { get; }

        public abstract int GetChildrenCount(int groupPosition);

        public abstract Java.Lang.Object GetGroup(int groupPosition);

        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);

        public abstract long GetGroupId(int groupPosition);

        public abstract long GetChildId(int groupPosition, int childPosition);

        /// <summary>
        /// The stub returns the group id as it is, and for a child puts the group id in the upper
        /// 32 bits beside the child id: group 1, child 2 gives 4294967298. Android shifts the group
        /// id into the upper half for group ids as well, and sets the top bit on child ids.
        /// </summary>
        public virtual long GetCombinedGroupId(long groupId) => groupId;

        public virtual long GetCombinedChildId(long groupId, long childId) => (groupId << 32) | (uint)childId;

        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);

        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);

        public abstract bool IsChildSelectable(int groupPosition, int childPosition);

        public abstract bool HasStableIds { get; }

        public void RegisterDataSetObserver(Android.Database.DataSetObserver observer) => _observers.Add(observer);

        public void NotifyDataSetChanged()
        {
            foreach (var observer in _observers.ToArray())
            {
                observer.OnChanged();
            }
        }
    }

    /// <summary>A list whose children are the views its adapter gives for each position.</summary>
    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;

        private readonly Android.Database.DataSetObserver _observer;

        protected AdapterView(Context context) : base(context) { _observer = new Android.Database.DataSetObserver(Refresh); }

        protected AdapterView(Context context, IAttributeSet attrs) : this(context) { }

        protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public int SelectedItemPosition { get; private set; } = InvalidPosition;

        protected IAdapter ItemAdapter { get; private set; }

        protected void SetItemAdapter(IAdapter adapter)
        {
            ItemAdapter?.UnregisterDataSetObserver(_observer);
            ItemAdapter = adapter;
            adapter?.RegisterDataSetObserver(_observer);
            Refresh();
        }

        protected Android.Database.DataSetObserver Observer => _observer;

        /// <summary>Rebuilds the children from the adapter.</summary>
        protected virtual void Refresh()
        {
            RemoveAllViews();
            if (ItemAdapter == null)
            {
                return;
            }
            for (int position = 0; position < ItemAdapter.Count; position++)
            {
                // Every position gets a view at once, and no recycled view is passed in; Android's
                // lists create views only for visible rows and pass scrapped views back as
                // convertView.
                var child = ItemAdapter.GetView(position, null, this);
                if (child.Parent is ViewGroup oldParent)
                {
                    oldParent.RemoveView(child);
                }
                AddView(child);
            }
            if (SelectedItemPosition == InvalidPosition && ItemAdapter.Count > 0 && this is Spinner)
            {
                SetSelection(0);
            }
        }

        public virtual void SetSelection(int position)
        {
            // ItemSelected fires on every in-range call, even for the current position; Android's
            // AdapterView notifies its listener only when the selected position changes.
            SelectedItemPosition = position;
            if (ItemAdapter != null && position >= 0 && position < ItemAdapter.Count)
            {
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(position), position, ItemAdapter.GetItemId(position)));
            }
        }

        public virtual long GetItemIdAtPosition(int position) => ItemAdapter?.GetItemId(position) ?? position;

        /// <summary>The host's tap on the item at that position.</summary>
        public virtual bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null)
            {
                return false;
            }
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        public bool PerformItemLongClick(View view, int position, long id)
        {
            if (ItemLongClick == null)
            {
                return false;
            }
            ItemLongClick(this, new ItemLongClickEventArgs(true, this, view, position, id));
            return true;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }
    }

    public abstract class AbsListView : AdapterView
    {
        protected AbsListView(Context context) : base(context) { }

        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected AbsListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public IListAdapter Adapter
        {
            get => ItemAdapter as IListAdapter;
            set => SetItemAdapter(value);
        }
    }

    /// <summary>Group rows, each followed by its child rows while the group is expanded.</summary>
    public class ExpandableListView : ListView
    {
        private readonly HashSet<int> _expanded = new HashSet<int>();
        private readonly List<KeyValuePair<int, int>> _rows = new List<KeyValuePair<int, int>>();
        private IExpandableListAdapter _expandableAdapter;

        public ExpandableListView(Context context) : base(context) { }

        public ExpandableListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ChildClickEventArgs> ChildClick;

        public event EventHandler<GroupClickEventArgs> GroupClick;

        public void SetAdapter(IExpandableListAdapter adapter)
        {
            _expandableAdapter = adapter;
            _expanded.Clear();
            adapter?.RegisterDataSetObserver(Observer);
            Refresh();
        }

        public bool ExpandGroup(int groupPosition)
        {
            bool changed = _expanded.Add(groupPosition);
            Refresh();
            return changed;
        }

        public bool CollapseGroup(int groupPosition)
        {
            bool changed = _expanded.Remove(groupPosition);
            Refresh();
            return changed;
        }

        public bool IsGroupExpanded(int groupPosition) => _expanded.Contains(groupPosition);

        protected override void Refresh()
        {
            if (_expandableAdapter == null)
            {
                base.Refresh();
                return;
            }
            RemoveAllViews();
            _rows.Clear();
            for (int group = 0; group < _expandableAdapter.GroupCount; group++)
            {
                bool expanded = _expanded.Contains(group);
                AddRow(_expandableAdapter.GetGroupView(group, expanded, null, this), group, -1);
                if (expanded)
                {
                    int count = _expandableAdapter.GetChildrenCount(group);
                    for (int child = 0; child < count; child++)
                    {
                        AddRow(_expandableAdapter.GetChildView(group, child, child == count - 1, null, this), group, child);
                    }
                }
            }
        }

        private void AddRow(View view, int group, int child)
        {
            if (view.Parent is ViewGroup oldParent)
            {
                oldParent.RemoveView(view);
            }
            AddView(view);
            _rows.Add(new KeyValuePair<int, int>(group, child));
        }

        /// <summary>A row's id as item listeners get it: the adapter's combined group or child id.</summary>
        public override long GetItemIdAtPosition(int position)
        {
            if (_expandableAdapter == null)
            {
                return base.GetItemIdAtPosition(position);
            }
            var row = _rows[position];
            long groupId = _expandableAdapter.GetGroupId(row.Key);
            return row.Value < 0 ? _expandableAdapter.GetCombinedGroupId(groupId)
                : _expandableAdapter.GetCombinedChildId(groupId, _expandableAdapter.GetChildId(row.Key, row.Value));
        }

        /// <summary>A tap on a row: a group row raises GroupClick or toggles the group, a child row raises ChildClick.</summary>
        public override bool PerformItemClick(View view, int position, long id)
        {
            if (_expandableAdapter == null)
            {
                return base.PerformItemClick(view, position, id);
            }
            var row = _rows[position];
            if (row.Value < 0)
            {
                var args = new GroupClickEventArgs(this, view, row.Key, _expandableAdapter.GetGroupId(row.Key));
                GroupClick?.Invoke(this, args);
                if (!args.Handled)
                {
                    if (IsGroupExpanded(row.Key))
                    {
                        CollapseGroup(row.Key);
                    }
                    else
                    {
                        ExpandGroup(row.Key);
                    }
                }
                return true;
            }
            var childArgs = new ChildClickEventArgs(this, view, row.Key, row.Value, _expandableAdapter.GetChildId(row.Key, row.Value));
            ChildClick?.Invoke(this, childArgs);
            return childArgs.Handled;
        }

        public class ChildClickEventArgs : EventArgs
        {
            public ChildClickEventArgs(ExpandableListView parent, View clickedView, int groupPosition, int childPosition, long id)
            {
                Parent = parent;
                ClickedView = clickedView;
                GroupPosition = groupPosition;
                ChildPosition = childPosition;
                Id = id;
            }

            public bool Handled { get; set; } = true;

            public ExpandableListView Parent { get; }

            public View ClickedView { get; }

            public int GroupPosition { get; }

            public int ChildPosition { get; }

            public long Id { get; }
        }

        public class GroupClickEventArgs : EventArgs
        {
            public GroupClickEventArgs(ExpandableListView parent, View clickedView, int groupPosition, long id)
            {
                Parent = parent;
                ClickedView = clickedView;
                GroupPosition = groupPosition;
                Id = id;
            }

            public bool Handled { get; set; }

            public ExpandableListView Parent { get; }

            public View ClickedView { get; }

            public int GroupPosition { get; }

            public long Id { get; }
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ISpinnerAdapter Adapter
        {
            get => ItemAdapter as ISpinnerAdapter;
            set => SetItemAdapter(value);
        }

        public void SetSelection(int position, bool animate) => SetSelection(position);

        /// <summary>A tap on an item of the spinner's drop-down selects it.</summary>
        public override bool PerformItemClick(View view, int position, long id)
        {
            SetSelection(position);
            return true;
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>Shown toasts go to the host's list of messages.</summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text) { _text = text; }

        /// <summary>
        /// The duration is ignored, and Show only hands the text to the host; Android displays the
        /// toast for a short or long time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));

        public void Show() => PlatformHost.AddMessage(_text);
    }

    /// <summary>A menu over an anchor view; while shown it is on the host's list of popups.</summary>
    public class PopupMenu : Java.Lang.Object
    {
        private IOnMenuItemClickListener _itemClickListener;
        private IOnDismissListener _dismissListener;

        public PopupMenu(Context context, View anchor)
        {
            Context = context;
            Anchor = anchor;
            Menu = new Menu(context);
        }

        public Context Context { get; }

        public View Anchor { get; }

        public IMenu Menu { get; }

        public MenuInflater MenuInflater => new MenuInflater(Context);

        public bool IsShowing { get; private set; }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public void Inflate(int menuRes) => MenuInflater.Inflate(menuRes, Menu);

        public void SetOnMenuItemClickListener(IOnMenuItemClickListener listener) => _itemClickListener = listener;

        public void SetOnDismissListener(IOnDismissListener listener) => _dismissListener = listener;

        public virtual void Show()
        {
            if (!IsShowing)
            {
                IsShowing = true;
                lock (PlatformHost.ShowingPopups)
                {
                    PlatformHost.ShowingPopups.Add(this);
                }
            }
        }

        public void Dismiss()
        {
            if (IsShowing)
            {
                IsShowing = false;
                lock (PlatformHost.ShowingPopups)
                {
                    PlatformHost.ShowingPopups.Remove(this);
                }
                _dismissListener?.OnDismiss(this);
            }
        }

        /// <summary>The host's tap on an item: the listener hears of it, then the menu closes.</summary>
        public bool PerformItemClick(IMenuItem item)
        {
            bool handled = _itemClickListener?.OnMenuItemClick(item) ?? false;
            if (MenuItemClick != null)
            {
                MenuItemClick(this, new MenuItemClickEventArgs(item));
                handled = true;
            }
            Dismiss();
            return handled;
        }

        public interface IOnMenuItemClickListener : IJavaObject
        {
            bool OnMenuItemClick(IMenuItem item);
        }

        public interface IOnDismissListener : IJavaObject
        {
            void OnDismiss(PopupMenu menu);
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(IMenuItem item) { Item = item; }

            public IMenuItem Item { get; }

            public bool Handled { get; set; } = true;
        }
    }

    /// <summary>A window over an anchor view; while shown it is on the host's list of popups.</summary>
    public class PopupWindow : Java.Lang.Object
    {
        private IOnDismissListener _dismissListener;

        /// <summary>
        /// Width and height are dropped here; Android sizes the popup window by them.
        /// </summary>
        public PopupWindow(View contentView, int width, int height)
        {
            ContentView = contentView;
        }

        public View ContentView { get; }

        public int AnimationStyle { get; set; }

        public bool Focusable { get; set; }

        public float Elevation { get; set; }

        public bool IsShowing { get; private set; }

        public void SetOnDismissListener(IOnDismissListener listener) => _dismissListener = listener;

        public void ShowAsDropDown(View anchor)
        {
            if (!IsShowing)
            {
                IsShowing = true;
                lock (PlatformHost.ShowingPopups)
                {
                    PlatformHost.ShowingPopups.Add(this);
                }
            }
        }

        public void Dismiss()
        {
            if (IsShowing)
            {
                IsShowing = false;
                lock (PlatformHost.ShowingPopups)
                {
                    PlatformHost.ShowingPopups.Remove(this);
                }
                _dismissListener?.OnDismiss();
            }
        }

        public interface IOnDismissListener : IJavaObject
        {
            void OnDismiss();
        }
    }
}

namespace Android.Database
{
    public class DataSetObserver : Java.Lang.Object
    {
        private readonly Action _changed;

        public DataSetObserver() { }

        internal DataSetObserver(Action changed) { _changed = changed; }

        public virtual void OnChanged() => _changed?.Invoke();
    }

    /// <summary>Hears of changes to content it is registered for; the change is posted to its handler.</summary>
    public class ContentObserver : Java.Lang.Object
    {
        private readonly Android.OS.Handler _handler;

        public ContentObserver(Android.OS.Handler handler) { _handler = handler; }

        public virtual void OnChange(bool selfChange) { }

        internal void DispatchChange(bool selfChange)
        {
            if (_handler != null)
            {
                _handler.Post(() => OnChange(selfChange));
            }
            else
            {
                OnChange(selfChange);
            }
        }
    }
}

namespace Android.Views
{
    /// <summary>
    /// A view drawn on a texture. Its surface becomes available once it is attached and has a size (on
    /// Android, at its first draw); a locked canvas draws into a new frame of the view's size, and posting
    /// it makes it the frame that Bitmap copies.
    /// </summary>
    public class TextureView : View
    {
        private readonly object _frameLock = new object();
        private SurfaceTexture _surface;
        private Bitmap _posted;

        public TextureView(Context context) : base(context) { }

        public TextureView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public TextureView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public ISurfaceTextureListener SurfaceTextureListener { get; set; }

        public bool IsAvailable => _surface != null;

        /// <summary>A copy of the last posted frame (blank before the first), or null without a surface.</summary>
        public Bitmap Bitmap
        {
            get
            {
                lock (_frameLock)
                {
                    return _surface == null ? null : _posted == null ? Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888)
                        : Bitmap.CreateBitmap(_posted, 0, 0, _posted.Width, _posted.Height);
                }
            }
        }

        public void SetOpaque(bool opaque) { }

        public Canvas LockCanvas()
        {
            lock (_frameLock)
            {
                return _surface == null ? null : new Canvas(Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888));
            }
        }

        public void UnlockCanvasAndPost(Canvas canvas)
        {
            if (canvas?.Target == null)
            {
                return;
            }
            Bitmap old;
            lock (_frameLock)
            {
                old = _posted;
                // Posting does not call OnSurfaceTextureUpdated; Android calls it when the texture
                // takes a new frame.
                _posted = canvas.Target;
            }
            old?.Recycle();
        }

        private void MakeAvailable()
        {
            if (_surface == null && IsAttachedToWindow && Width > 0 && Height > 0)
            {
                _surface = new SurfaceTexture();
                SurfaceTextureListener?.OnSurfaceTextureAvailable(_surface, Width, Height);
            }
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            if (_surface != null)
            {
                SurfaceTextureListener?.OnSurfaceTextureSizeChanged(_surface, w, h);
            }
            MakeAvailable();
        }

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            MakeAvailable();
        }

        internal override void DispatchDetachedFromWindow()
        {
            var surface = _surface;
            if (surface != null)
            {
                lock (_frameLock)
                {
                    _surface = null;
                    _posted?.Recycle();
                    _posted = null;
                }
                // The listener's return value is ignored and the frame is freed regardless; on
                // Android, a false return means the listener releases the surface itself.
                SurfaceTextureListener?.OnSurfaceTextureDestroyed(surface);
            }
            base.DispatchDetachedFromWindow();
        }

        public interface ISurfaceTextureListener : IJavaObject
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);

            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);

            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);

            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }
    }
}
