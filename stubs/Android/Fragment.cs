// Stands in for the Android platform: AndroidX.Fragment.App (fragments, their manager and
// transactions, dialog fragments, pager adapters). A manager runs each fragment through its
// lifecycle to the state of its host (activity or parent fragment); transactions and back-stack
// pops are queued and run on the main thread, or at once by ExecutePendingTransactions.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;

namespace Android.App
{
    public enum DialogFragmentStyle
    {
        Normal = 0,
        NoTitle = 1,
    }
}

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        internal const int Initializing = 0;
        internal const int Attached = 1;
        internal const int Created = 2;
        internal const int ViewCreated = 3;
        internal const int Started = 4;
        internal const int Resumed = 5;

        private FragmentManager _childFragmentManager;

        public Fragment() { }

        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) { }

        internal int State { get; set; }

        /// <summary>The state the fragment goes no further than (a pager's pages beside the current one stay started).</summary>
        internal int MaxState { get; set; } = Resumed;

        internal FragmentManager Manager { get; set; }

        internal int ContainerId { get; set; }

        public Bundle Arguments { get; set; }

        public FragmentActivity Activity => Manager?.Activity;

        public Context Context => Activity;

        public View View { get; private set; }

        public string Tag { get; internal set; }

        public int Id => ContainerId;

        public Fragment ParentFragment => Manager?.ParentFragment;

        public FragmentManager ParentFragmentManager => Manager ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not associated with a fragment manager.");

        public FragmentManager FragmentManager => Manager;

        public FragmentManager ChildFragmentManager => _childFragmentManager ?? (_childFragmentManager = new FragmentManager(this));

        public bool IsAdded => Manager != null && Manager.IsAdded(this);

        public bool IsHidden { get; internal set; }

        public bool IsDetached { get; internal set; }

        public bool IsRemoving { get; internal set; }

        public bool IsResumed => State == Resumed;

        public bool IsVisible => IsAdded && !IsHidden && View != null && View.Visibility == ViewStates.Visible;

        /// <summary>
        /// This stub always reports false, unlike AndroidX, where the fragment reports true once
        /// its manager has saved state.
        /// </summary>
        public bool IsStateSaved => false;

        public bool HasOptionsMenu { get; set; }

        public bool IsMenuVisible { get; private set; } = true;

        /// <summary>
        /// With no context attached, this stub falls back to the application's resources, unlike
        /// AndroidX, whose Fragment.getResources goes through requireContext and throws
        /// IllegalStateException when the fragment is not attached.
        /// </summary>
        public Android.Content.Res.Resources Resources => (Context ?? Application.Context).Resources;

        public LayoutInflater LayoutInflater => new LayoutInflater(Activity);

        public FragmentActivity RequireActivity() => Activity ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to an activity.");

        public string GetString(int resId) => Resources.GetString(resId);

        public void StartActivity(Intent intent) => RequireActivity().StartActivity(intent);

        public void StartActivityForResult(Intent intent, int requestCode) => RequireActivity().StartActivityForResult(intent, requestCode);

        public virtual void SetMenuVisibility(bool menuVisible)
        {
            if (IsMenuVisible != menuVisible)
            {
                IsMenuVisible = menuVisible;
                if (HasOptionsMenu && IsAdded && !IsHidden)
                {
                    Activity?.InvalidateOptionsMenu();
                }
            }
        }

        public virtual void OnAttach(Context context) { }

        public virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }

        public virtual void OnActivityCreated(Bundle savedInstanceState) { }

        public virtual void OnStart() { }

        public virtual void OnResume() { }

        public virtual void OnPause() { }

        public virtual void OnStop() { }

        public virtual void OnDestroyView() { }

        public virtual void OnDestroy() { }

        public virtual void OnDetach() { }

        public virtual void OnHiddenChanged(bool hidden) { }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }

        public virtual void OnPrepareOptionsMenu(IMenu menu) { }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnDestroyOptionsMenu() { }

        public virtual Animation OnCreateAnimation(int transit, bool enter, int nextAnim) => null;

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }

        public virtual void OnSaveInstanceState(Bundle outState) { }

        internal virtual void PerformCreateView(ViewGroup container)
        {
            // This stub always passes null as the saved state to OnCreateView, OnViewCreated and
            // OnActivityCreated, unlike AndroidX, which hands over the restored bundle when the
            // fragment is re-created.
            var view = OnCreateView(new LayoutInflater(Activity), container, null);
            if (view != null)
            {
                if (container != null && view.Parent == null)
                {
                    container.AddView(view);
                }
                if (IsHidden)
                {
                    view.Visibility = ViewStates.Gone;
                }
            }
            View = view;
            if (view != null)
            {
                OnViewCreated(view, null);
            }
            OnActivityCreated(null);
        }

        internal virtual void PerformStart() => OnStart();

        internal virtual void PerformStop() => OnStop();

        internal virtual void PerformDestroyView()
        {
            OnDestroyView();
            if (View?.Parent is ViewGroup parent)
            {
                parent.RemoveView(View);
            }
            View = null;
        }

        /// <summary>Moves this fragment, then its children, up or down its lifecycle to the target state.</summary>
        internal void MoveToState(int target)
        {
            target = Math.Min(target, MaxState);
            while (State < target)
            {
                switch (State)
                {
                    case Initializing:
                        IsRemoving = false;
                        OnAttach(Activity);
                        break;
                    case Attached:
                        OnCreate(null);
                        break;
                    case Created:
                        PerformCreateView(Manager.FindContainer(ContainerId));
                        break;
                    case ViewCreated:
                        PerformStart();
                        break;
                    case Started:
                        OnResume();
                        break;
                }
                State++;
                _childFragmentManager?.DispatchState(State);
            }
            while (State > target)
            {
                _childFragmentManager?.DispatchState(State - 1);
                switch (State)
                {
                    case Resumed:
                        OnPause();
                        break;
                    case Started:
                        PerformStop();
                        break;
                    case ViewCreated:
                        PerformDestroyView();
                        break;
                    case Created:
                        OnDestroy();
                        break;
                    case Attached:
                        OnDetach();
                        break;
                }
                State--;
            }
        }

        internal void CollectOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            if (IsHidden || !IsMenuVisible || State < ViewCreated)
            {
                return;
            }
            if (HasOptionsMenu)
            {
                OnCreateOptionsMenu(menu, inflater);
                OnPrepareOptionsMenu(menu);
            }
            _childFragmentManager?.CollectOptionsMenu(menu, inflater);
        }

        internal bool DispatchOptionsItemSelected(IMenuItem item)
        {
            if (IsHidden || State < ViewCreated)
            {
                return false;
            }
            return (HasOptionsMenu && IsMenuVisible && OnOptionsItemSelected(item)) || (_childFragmentManager?.DispatchOptionsItemSelected(item) ?? false);
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        public const int TransitFragmentOpen = 4097;
        public const int TransitFragmentFade = 4099;

        internal enum OpKind
        {
            Add,
            Remove,
            Hide,
            Show,
            Detach,
            Attach,
        }

        internal sealed class Op
        {
            public OpKind Kind;
            public Fragment Fragment;
            public int ContainerId;
            public string Tag;
        }

        private readonly FragmentManager _manager;
        private bool _isCommitted;

        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        internal List<Op> Ops { get; } = new List<Op>();

        /// <summary>The fragments each op removed from their container when the transaction ran (for a pop).</summary>
        internal List<Op> Executed { get; } = new List<Op>();

        internal bool IsAddedToBackStack { get; private set; }

        public string Name { get; private set; }

        public int Id { get; internal set; } = -1;

        private FragmentTransaction With(OpKind kind, Fragment fragment, int containerId = 0, string tag = null)
        {
            Ops.Add(new Op { Kind = kind, Fragment = fragment, ContainerId = containerId, Tag = tag });
            return this;
        }

        public FragmentTransaction Add(Fragment fragment, string tag) => With(OpKind.Add, fragment, 0, tag);

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => With(OpKind.Add, fragment, containerViewId);

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => With(OpKind.Add, fragment, containerViewId, tag);

        /// <summary>Removes every fragment in the container, then adds this one.</summary>
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            Ops.Add(new Op { Kind = OpKind.Remove, ContainerId = containerViewId });
            return With(OpKind.Add, fragment, containerViewId, tag);
        }

        public FragmentTransaction Remove(Fragment fragment) => With(OpKind.Remove, fragment);

        public FragmentTransaction Hide(Fragment fragment) => With(OpKind.Hide, fragment);

        public FragmentTransaction Show(Fragment fragment) => With(OpKind.Show, fragment);

        public FragmentTransaction Detach(Fragment fragment) => With(OpKind.Detach, fragment);

        public FragmentTransaction Attach(Fragment fragment) => With(OpKind.Attach, fragment);

        public FragmentTransaction AddToBackStack(string name)
        {
            IsAddedToBackStack = true;
            Name = name;
            return this;
        }

        /// <summary>
        /// This stub ignores the transition argument here, and the animation and reordering
        /// arguments below, and just returns the transaction; AndroidX records them for the
        /// transaction to use.
        /// </summary>
        public FragmentTransaction SetTransition(int transition) => this;

        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;

        public FragmentTransaction SetReorderingAllowed(bool reorderingAllowed) => this;

        public int Commit()
        {
            if (_isCommitted)
            {
                throw new Java.Lang.IllegalStateException("commit already called");
            }
            _isCommitted = true;
            return _manager.Enqueue(this);
        }

        public int CommitAllowingStateLoss() => Commit();

        /// <summary>
        /// Unlike AndroidX, this stub does not reject a CommitNow on a transaction added to the
        /// back stack, and it runs every pending transaction and pop. AndroidX throws
        /// IllegalStateException in the first case and executes only this transaction.
        /// </summary>
        public void CommitNow()
        {
            Commit();
            _manager.ExecutePendingTransactions();
        }

        public void CommitNowAllowingStateLoss() => CommitNow();
    }

    /// <summary>The fragments of an activity or of a parent fragment, and their back stack.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        private readonly List<Fragment> _added = new List<Fragment>();
        private readonly List<Fragment> _active = new List<Fragment>();
        private readonly List<FragmentTransaction> _backStack = new List<FragmentTransaction>();
        private readonly List<Action> _pending = new List<Action>();
        private readonly HashSet<Fragment> _queuedAdds = new HashSet<Fragment>();
        private int _state;
        private int _nextId;
        private bool _isExecuting;

        internal FragmentManager(FragmentActivity activity) { HostActivity = activity; }

        internal FragmentManager(Fragment parent) { ParentFragment = parent; }

        private FragmentActivity HostActivity { get; }

        internal Fragment ParentFragment { get; }

        internal FragmentActivity Activity => HostActivity ?? ParentFragment?.Activity;

        public event EventHandler BackStackChanged;

        public int BackStackEntryCount => _backStack.Count;

        public IList<Fragment> Fragments => _added.ToList();

        /// <summary>
        /// This stub always reports false, unlike AndroidX, where the manager reports true after
        /// the host's state is saved and then rejects a plain Commit.
        /// </summary>
        public bool IsStateSaved => false;

        public bool IsDestroyed { get; private set; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal bool IsAdded(Fragment fragment) => _added.Contains(fragment);

        public Fragment FindFragmentById(int id) => _added.LastOrDefault(f => f.ContainerId == id) ?? _active.LastOrDefault(f => f.ContainerId == id);

        public Fragment FindFragmentByTag(string tag) => _added.LastOrDefault(f => f.Tag == tag) ?? _active.LastOrDefault(f => f.Tag == tag);

        internal ViewGroup FindContainer(int containerId)
        {
            if (containerId == 0)
            {
                return null;
            }
            var root = HostActivity != null ? HostActivity.ContentView : ParentFragment.View;
            if (containerId == Android.Resource.Id.Content && HostActivity != null)
            {
                return HostActivity.ContentContainer;
            }
            return root?.FindViewById(containerId) as ViewGroup
                ?? throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + containerId.ToString("x") + " for fragment");
        }

        internal int Enqueue(FragmentTransaction transaction)
        {
            lock (_pending)
            {
                _queuedAdds.UnionWith(transaction.Ops.Where(op => op.Kind == FragmentTransaction.OpKind.Add).Select(op => op.Fragment));
            }
            if (transaction.IsAddedToBackStack)
            {
                transaction.Id = _nextId++;
            }
            Schedule(() => Run(transaction));
            return transaction.Id;
        }

        private void Schedule(Action action)
        {
            lock (_pending)
            {
                _pending.Add(action);
                if (_pending.Count > 1)
                {
                    return;
                }
            }
            PlatformHost.Post(() => ExecutePendingTransactions());
        }

        /// <summary>Runs the queued transactions and pops now; true when there were any.</summary>
        public bool ExecutePendingTransactions()
        {
            // A re-entrant call returns false in this stub, unlike AndroidX, which throws
            // IllegalStateException because the manager is already executing transactions.
            if (_isExecuting)
            {
                return false;
            }
            bool didWork = false;
            _isExecuting = true;
            try
            {
                while (true)
                {
                    Action next;
                    lock (_pending)
                    {
                        if (_pending.Count == 0)
                        {
                            break;
                        }
                        next = _pending[0];
                        _pending.RemoveAt(0);
                    }
                    next();
                    didWork = true;
                }
            }
            finally
            {
                _isExecuting = false;
            }
            return didWork;
        }

        /// <summary>A removal that comes while the fragment's add is queued cancels the add, as reordered transactions do.</summary>
        internal bool CancelQueuedAdd(Fragment fragment)
        {
            lock (_pending)
            {
                return _queuedAdds.Remove(fragment);
            }
        }

        public void PopBackStack() => Schedule(() => Pop(null, 0));

        public void PopBackStack(string name, int flags) => Schedule(() => Pop(name, flags));

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            return Pop(null, 0);
        }

        public bool PopBackStackImmediate(string name, int flags)
        {
            ExecutePendingTransactions();
            return Pop(name, flags);
        }

        private void Run(FragmentTransaction transaction)
        {
            foreach (var op in transaction.Ops)
            {
                switch (op.Kind)
                {
                    case FragmentTransaction.OpKind.Add:
                        if (!CancelQueuedAdd(op.Fragment))
                        {
                            break;
                        }
                        op.Fragment.ContainerId = op.ContainerId;
                        if (op.Tag != null)
                        {
                            op.Fragment.Tag = op.Tag;
                        }
                        AddFragment(op.Fragment);
                        transaction.Executed.Add(op);
                        break;
                    case FragmentTransaction.OpKind.Remove:
                        var removed = op.Fragment != null ? new List<Fragment> { op.Fragment } : _added.Where(f => f.ContainerId == op.ContainerId).ToList();
                        foreach (var fragment in removed)
                        {
                            RemoveFragment(fragment, transaction.IsAddedToBackStack);
                            transaction.Executed.Add(new FragmentTransaction.Op { Kind = FragmentTransaction.OpKind.Remove, Fragment = fragment, ContainerId = fragment.ContainerId });
                        }
                        break;
                    default:
                        Apply(op.Kind, op.Fragment);
                        transaction.Executed.Add(op);
                        break;
                }
            }
            if (transaction.IsAddedToBackStack)
            {
                _backStack.Add(transaction);
                BackStackChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private bool Pop(string name, int flags)
        {
            int index = _backStack.Count - 1;
            if (name != null)
            {
                index = _backStack.FindLastIndex(t => t.Name == name);
                if (index < 0)
                {
                    return false;
                }
                if ((flags & PopBackStackInclusive) == 0)
                {
                    index++;
                }
            }
            else if ((flags & PopBackStackInclusive) != 0)
            {
                index = 0;
            }
            if (index < 0 || index >= _backStack.Count)
            {
                return false;
            }
            while (_backStack.Count > index)
            {
                var transaction = _backStack[_backStack.Count - 1];
                _backStack.RemoveAt(_backStack.Count - 1);
                for (int i = transaction.Executed.Count - 1; i >= 0; i--)
                {
                    var op = transaction.Executed[i];
                    switch (op.Kind)
                    {
                        case FragmentTransaction.OpKind.Add:
                            RemoveFragment(op.Fragment, false);
                            break;
                        case FragmentTransaction.OpKind.Remove:
                            op.Fragment.ContainerId = op.ContainerId;
                            AddFragment(op.Fragment);
                            break;
                        case FragmentTransaction.OpKind.Hide:
                            Apply(FragmentTransaction.OpKind.Show, op.Fragment);
                            break;
                        case FragmentTransaction.OpKind.Show:
                            Apply(FragmentTransaction.OpKind.Hide, op.Fragment);
                            break;
                        case FragmentTransaction.OpKind.Detach:
                            Apply(FragmentTransaction.OpKind.Attach, op.Fragment);
                            break;
                        case FragmentTransaction.OpKind.Attach:
                            Apply(FragmentTransaction.OpKind.Detach, op.Fragment);
                            break;
                    }
                }
            }
            BackStackChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        private void AddFragment(Fragment fragment)
        {
            if (_added.Contains(fragment))
            {
                throw new Java.Lang.IllegalStateException("Fragment already added: " + fragment);
            }
            fragment.Manager = this;
            fragment.IsDetached = false;
            _added.Add(fragment);
            if (!_active.Contains(fragment))
            {
                _active.Add(fragment);
            }
            fragment.MoveToState(_state);
        }

        /// <summary>Caps a fragment's state and moves it there when it is added.</summary>
        internal void SetMaxState(Fragment fragment, int maxState)
        {
            fragment.MaxState = maxState;
            if (_added.Contains(fragment))
            {
                fragment.MoveToState(_state);
            }
        }

        /// <summary>A fragment kept for the back stack only loses its view; any other is destroyed.</summary>
        private void RemoveFragment(Fragment fragment, bool keepForBackStack)
        {
            if (!_added.Remove(fragment))
            {
                return;
            }
            fragment.IsRemoving = true;
            fragment.MoveToState(keepForBackStack ? Math.Min(_state, Fragment.Created) : Fragment.Initializing);
            if (!keepForBackStack)
            {
                _active.Remove(fragment);
                fragment.Manager = null;
            }
        }

        private void Apply(FragmentTransaction.OpKind kind, Fragment fragment)
        {
            switch (kind)
            {
                case FragmentTransaction.OpKind.Hide:
                case FragmentTransaction.OpKind.Show:
                    bool hide = kind == FragmentTransaction.OpKind.Hide;
                    if (fragment.IsHidden != hide)
                    {
                        fragment.IsHidden = hide;
                        if (fragment.View != null)
                        {
                            fragment.View.Visibility = hide ? ViewStates.Gone : ViewStates.Visible;
                        }
                        fragment.OnHiddenChanged(hide);
                    }
                    break;
                case FragmentTransaction.OpKind.Detach:
                    if (_added.Remove(fragment))
                    {
                        fragment.IsDetached = true;
                        fragment.MoveToState(Math.Min(_state, Fragment.Created));
                    }
                    break;
                case FragmentTransaction.OpKind.Attach:
                    if (!_added.Contains(fragment))
                    {
                        fragment.IsDetached = false;
                        fragment.Manager = this;
                        _added.Add(fragment);
                        if (!_active.Contains(fragment))
                        {
                            _active.Add(fragment);
                        }
                        fragment.MoveToState(_state);
                    }
                    break;
            }
        }

        /// <summary>The host moved to a new state: every added fragment follows, detached and back-stack ones up to Created.</summary>
        internal void DispatchState(int state)
        {
            _state = state;
            foreach (var fragment in _active.ToArray())
            {
                fragment.MoveToState(_added.Contains(fragment) ? state : Math.Min(state, Fragment.Created));
            }
            if (state == Fragment.Initializing)
            {
                IsDestroyed = true;
            }
        }

        internal void CollectOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            foreach (var fragment in _added.ToArray())
            {
                fragment.CollectOptionsMenu(menu, inflater);
            }
        }

        internal bool DispatchOptionsItemSelected(IMenuItem item)
        {
            foreach (var fragment in _added.ToArray())
            {
                if (fragment.DispatchOptionsItemSelected(item))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>An activity that hosts fragments: they follow its lifecycle and share its options menu.</summary>
    public class FragmentActivity : Activity
    {
        private FragmentManager _fragmentManager;

        public FragmentActivity() { }

        public FragmentActivity(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public FragmentManager SupportFragmentManager => _fragmentManager ?? (_fragmentManager = new FragmentManager(this));

        internal ViewGroup ContentContainer
        {
            get
            {
                if (!(ContentView is ViewGroup content))
                {
                    content = new Android.Widget.FrameLayout(this) { Id = Android.Resource.Id.Content };
                    SetContentView(content);
                }
                return content;
            }
        }

        public override void PerformCreate(Bundle savedInstanceState)
        {
            base.PerformCreate(savedInstanceState);
            SupportFragmentManager.DispatchState(Fragment.ViewCreated);
        }

        public override void PerformStart()
        {
            base.PerformStart();
            SupportFragmentManager.DispatchState(Fragment.Started);
        }

        public override void PerformResume()
        {
            base.PerformResume();
            SupportFragmentManager.DispatchState(Fragment.Resumed);
        }

        public override void PerformPause()
        {
            SupportFragmentManager.DispatchState(Fragment.Started);
            base.PerformPause();
        }

        public override void PerformStop()
        {
            SupportFragmentManager.DispatchState(Fragment.ViewCreated);
            base.PerformStop();
        }

        public override void PerformDestroy()
        {
            SupportFragmentManager.DispatchState(Fragment.Initializing);
            base.PerformDestroy();
        }

        public override IMenu PerformCreateOptionsMenu()
        {
            var menu = base.PerformCreateOptionsMenu();
            SupportFragmentManager.CollectOptionsMenu(menu, MenuInflater);
            return menu;
        }

        public override bool PerformOptionsItemSelected(IMenuItem item) =>
            base.PerformOptionsItemSelected(item) || SupportFragmentManager.DispatchOptionsItemSelected(item);

        /// <summary>Back pops the fragment back stack first; with none left the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate())
            {
                Finish();
            }
        }
    }

    public class FragmentContainerView : Android.Widget.FrameLayout
    {
        public FragmentContainerView(Context context) : base(context) { }

        public FragmentContainerView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>
    /// A fragment shown in a dialog: the dialog is made by OnCreateDialog, holds the fragment's view,
    /// shows while the fragment is started, and dismissing it removes the fragment. Added to a
    /// container, it shows there as a plain fragment, without a dialog.
    /// </summary>
    public class DialogFragment : Fragment, IDialogInterfaceOnDismissListener
    {
        public const int StyleNoTitle = 1;

        private bool _isDismissed;
        private bool _isViewDestroyed;
        private FragmentManager _shownOn;

        public DialogFragment() { }

        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Dialog Dialog { get; private set; }

        public bool Cancelable { get; set; } = true;

        public int Theme { get; private set; }

        /// <summary>
        /// This stub keeps only the theme and ignores the style argument, so StyleNoTitle has no
        /// effect on the dialog. AndroidX stores the style, and a no-title style requests a window
        /// without a title.
        /// </summary>
        public void SetStyle(int style, int theme) => Theme = theme;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity, Theme);

        public virtual void Show(FragmentManager manager, string tag)
        {
            _isDismissed = false;
            _shownOn = manager;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual void Dismiss() => DismissInternal();

        public virtual void DismissAllowingStateLoss() => DismissInternal();

        private void DismissInternal()
        {
            if (_isDismissed)
            {
                return;
            }
            _isDismissed = true;
            Dialog?.Dismiss();
            if (Manager != null && IsAdded)
            {
                Manager.BeginTransaction().Remove(this).Commit();
            }
            else
            {
                // Dismissed before the add ran: the add is dropped and the dialog never shows.
                _shownOn?.CancelQueuedAdd(this);
            }
        }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!_isViewDestroyed)
            {
                DismissInternal();
            }
        }

        public virtual void OnCancel(IDialogInterface dialog) { }

        internal override void PerformCreateView(ViewGroup container)
        {
            _isViewDestroyed = false;
            if (ContainerId != 0)
            {
                base.PerformCreateView(container);
                return;
            }
            var dialog = OnCreateDialog(null);
            dialog.SetCancelable(Cancelable);
            dialog.CancelEvent += (sender, e) => OnCancel(dialog);
            dialog.DismissEvent += (sender, e) => OnDismiss(dialog);
            Dialog = dialog;
            base.PerformCreateView(null);
            if (View != null)
            {
                dialog.SetContentView(View);
            }
        }

        internal override void PerformStart()
        {
            base.PerformStart();
            Dialog?.Show();
        }

        internal override void PerformStop()
        {
            base.PerformStop();
            Dialog?.Hide();
        }

        internal override void PerformDestroyView()
        {
            _isViewDestroyed = true;
            Dialog?.Dismiss();
            Dialog = null;
            base.PerformDestroyView();
        }
    }

    /// <summary>
    /// Gives a ViewPager its pages as fragments, attached while instantiated and detached otherwise; only
    /// the current (primary) one shows its menu, and with BehaviorResumeOnlyCurrentFragment only it is resumed.
    /// </summary>
    public abstract class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        public const int BehaviorSetUserVisibleHint = 0;
        public const int BehaviorResumeOnlyCurrentFragment = 1;

        private readonly FragmentManager _manager;
        private readonly int _behavior;
        private FragmentTransaction _transaction;
        private Fragment _currentPrimaryItem;

        protected FragmentPagerAdapter(FragmentManager fm) : this(fm, BehaviorSetUserVisibleHint) { }

        protected FragmentPagerAdapter(FragmentManager fm, int behavior)
        {
            _manager = fm;
            _behavior = behavior;
        }

        public abstract Fragment GetItem(int position);

        public virtual long GetItemId(int position) => position;

        private static string MakeFragmentName(int viewId, long id) => "android:switcher:" + viewId + ":" + id;

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            _transaction = _transaction ?? _manager.BeginTransaction();
            var name = MakeFragmentName(container.Id, GetItemId(position));
            var fragment = _manager.FindFragmentByTag(name);
            if (fragment != null)
            {
                _transaction.Attach(fragment);
            }
            else
            {
                fragment = GetItem(position);
                _transaction.Add(container.Id, fragment, name);
            }
            if (fragment != _currentPrimaryItem)
            {
                SetPrimary(fragment, false);
            }
            return fragment;
        }

        /// <summary>Only the primary item shows its menu and, with BehaviorResumeOnlyCurrentFragment, is resumed.</summary>
        private void SetPrimary(Fragment fragment, bool primary)
        {
            // With BehaviorSetUserVisibleHint, this stub only changes menu visibility, unlike
            // AndroidX, which also calls SetUserVisibleHint on the fragment.
            fragment.SetMenuVisibility(primary);
            if (_behavior == BehaviorResumeOnlyCurrentFragment)
            {
                _manager.SetMaxState(fragment, primary ? Fragment.Resumed : Fragment.Started);
            }
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;

        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var fragment = (Fragment)@object;
            if (fragment != _currentPrimaryItem)
            {
                if (_currentPrimaryItem != null)
                {
                    SetPrimary(_currentPrimaryItem, false);
                }
                SetPrimary(fragment, true);
                _currentPrimaryItem = fragment;
            }
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object item)
        {
            _transaction = _transaction ?? _manager.BeginTransaction();
            _transaction.Detach((Fragment)item);
            if (item == _currentPrimaryItem)
            {
                _currentPrimaryItem = null;
            }
        }

        public override void FinishUpdate(ViewGroup container)
        {
            _transaction?.CommitNowAllowingStateLoss();
            _transaction = null;
        }
    }
}
