// Stands in for ReactiveUI.AndroidX (the ReactiveUI views for AndroidX) and Plugin.CurrentActivity,
// over the stand-in Android platform. The views are IViewFor with change notification and
// ICanActivate, so ReactiveUI's bindings and WhenActivated work with them.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using DynamicData;
using ReactiveUI;

namespace ReactiveUI.AndroidX
{
    /// <summary>A list adapter over a DynamicData change set: each holder gets the view model of its position.</summary>
    public abstract class ReactiveRecyclerViewAdapter<TViewModel> : RecyclerView.Adapter
        where TViewModel : class
    {
        private readonly ReadOnlyObservableCollection<TViewModel> _list;
        private readonly IDisposable _subscription;

        protected ReactiveRecyclerViewAdapter(IObservable<IChangeSet<TViewModel>> backingList)
        {
            _subscription = backingList
                .Bind(out _list)
                .Subscribe(_ => PlatformHost.RunOnMainThread(NotifyDataSetChanged));
        }

        public override int ItemCount => _list.Count;

        public virtual TViewModel GetViewModelByPosition(int position) => position >= 0 && position < _list.Count ? _list[position] : null;

        public override int GetItemViewType(int position) => GetItemViewType(position, GetViewModelByPosition(position));

        public virtual int GetItemViewType(int position, TViewModel viewModel) => base.GetItemViewType(position);

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((IViewFor)holder).ViewModel = GetViewModelByPosition(position);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _subscription.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>A list item's holder, the view for its view model; Selected fires when its item view is tapped.</summary>
    public class ReactiveRecyclerViewViewHolder<TViewModel> : RecyclerView.ViewHolder, IViewFor<TViewModel>, IReactiveObject, ICanActivate
        where TViewModel : class
    {
        private readonly Subject<int> _selected = new Subject<int>();
        private readonly Subject<Unit> _activated = new Subject<Unit>();
        private readonly Subject<Unit> _deactivated = new Subject<Unit>();
        private TViewModel _viewModel;

        protected ReactiveRecyclerViewViewHolder(View view) : base(view)
        {
            view.Click += (sender, e) => _selected.OnNext(AdapterPosition);
            view.PropertyChanged += OnItemViewPropertyChanged;
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        public View View => ItemView;

        public IObservable<int> Selected => _selected.AsObservable();

        public IObservable<Unit> Activated => _activated.AsObservable();

        public IObservable<Unit> Deactivated => _deactivated.AsObservable();

        public TViewModel ViewModel
        {
            get => _viewModel;
            set => this.RaiseAndSetIfChanged(ref _viewModel, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TViewModel)value;
        }

        private void OnItemViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(View.Visibility))
            {
                (ItemView.Visibility == ViewStates.Visible ? _activated : _deactivated).OnNext(Unit.Default);
            }
        }

        void IReactiveObject.RaisePropertyChanging(PropertyChangingEventArgs args) => PropertyChanging?.Invoke(this, args);

        void IReactiveObject.RaisePropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
    }

    /// <summary>A dialog fragment that is the view for its view model; activated while resumed.</summary>
    public class ReactiveDialogFragment<TViewModel> : global::AndroidX.Fragment.App.DialogFragment, IViewFor<TViewModel>, IReactiveObject, ICanActivate
        where TViewModel : class
    {
        private readonly Subject<Unit> _activated = new Subject<Unit>();
        private readonly Subject<Unit> _deactivated = new Subject<Unit>();
        private TViewModel _viewModel;

        protected ReactiveDialogFragment() { }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        public IObservable<Unit> Activated => _activated.AsObservable();

        public IObservable<Unit> Deactivated => _deactivated.AsObservable();

        public TViewModel ViewModel
        {
            get => _viewModel;
            set => this.RaiseAndSetIfChanged(ref _viewModel, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TViewModel)value;
        }

        public override void OnResume()
        {
            base.OnResume();
            _activated.OnNext(Unit.Default);
        }

        public override void OnPause()
        {
            base.OnPause();
            _deactivated.OnNext(Unit.Default);
        }

        void IReactiveObject.RaisePropertyChanging(PropertyChangingEventArgs args) => PropertyChanging?.Invoke(this, args);

        void IReactiveObject.RaisePropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        Android.Content.Context AppContext { get; }

        void Init(Application application);
    }

    /// <summary>The activity last created or resumed, followed through the application's activity callbacks.</summary>
    public sealed class CurrentActivityImplementation : Java.Lang.Object, ICurrentActivity, Application.IActivityLifecycleCallbacks
    {
        private WeakReference<Activity> _activity = new WeakReference<Activity>(null);
        private Application _application;

        public Activity Activity
        {
            get => _activity.TryGetTarget(out var activity) ? activity : null;
            set => _activity.SetTarget(value);
        }

        public Android.Content.Context AppContext => _application ?? Application.Context;

        public void Init(Application application)
        {
            if (_application == null)
            {
                _application = application;
                application.RegisterActivityLifecycleCallbacks(this);
            }
        }

        public void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState) => Activity = activity;

        public void OnActivityResumed(Activity activity) => Activity = activity;

        public void OnActivityStarted(Activity activity) { }

        public void OnActivityPaused(Activity activity) { }

        public void OnActivityStopped(Activity activity) { }

        public void OnActivityDestroyed(Activity activity) { }

        public void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState) { }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }
}
