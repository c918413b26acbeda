/*
 * Shows a reorderable list of physiological waves for one bed subscription, whose JSON arguments
 * build a MultiPhysioWavesViewModel in OnCreate. The adapter is created once per fragment from the
 * view model's wave collection. The RecyclerView, floating buttons, touch helper and bindings are
 * rebuilt in each OnCreateView and released in OnDestroyView. Double taps over the list reach a
 * GestureDetector through the item touch listener and are published by WaveDoubleClicked. The
 * fragment passes itself to the view model, which can then open popup menus through
 * ShowSimplePopupMenu.
 */
using System;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.FloatingActionButton;
using Zentevik.CareTouch.Business;
using Android.Views;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ReactiveUI;
using ReactiveUI.AndroidX;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using Zentevik.iX.MobilePhysioData;
using Newtonsoft.Json;
using Zentevik.CareTouch.InfoObjects;
using System.Reactive;
using Zentevik.Platform.Android;
using DynamicData.Binding;

namespace Zentevik.CareTouch.Android
{
    public class MultiPhysioWavesFragment : CareTouchFragmentReactive<MultiPhysioWavesViewModel>, RecyclerView.IOnItemTouchListener, ISimplePopupMenuViewer
    {
        PhysioWaveListAdapter _adapter;
        LinearLayoutManager _layoutManager;
        RecyclerView _recyclerView;
        FloatingActionButton _addFab;
        FloatingActionButton _refreshFab;
        GestureDetector _gestureDetector;
        readonly Subject<Unit> _doubleClickSubject = new Subject<Unit>();
        readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// If drag-and-drop mode is on, a back press only turns it off and consumes the event;
        /// otherwise the base handling decides.
        /// </summary>
        protected override bool HandleBackButtonPress()
        {
            if (ViewModel.IsDragDropMode)
            {
                ViewModel.IsDragDropMode = false;
                return true;
            }
            return base.HandleBackButtonPress();
        }

        /// <summary>
        /// Once _disposables has been disposed, later calls return early, so the owned resources
        /// are torn down only on the first disposing call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposables.IsDisposed)
                return;
            if (disposing)
            {
                _disposables.Dispose();
                ViewModel.Dispose();
            }
            base.Dispose(disposing);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Arguments must hold a JSON string under this key; it is deserialized into the
            // subscription info that, together with this fragment as popup viewer, seeds the view
            // model.
            var info = JsonConvert.DeserializeObject<BedSubscriptionInfo>(Arguments.GetString("IntentKeys.JsonSerializedArguments"));
            ViewModel = new MultiPhysioWavesViewModel(info, this);

            //This adapter instance binds to an observable collection created from the DisplayedWavesCollection of the ViewMode.
            //When the collection changes the adapter will update the UI.
            _adapter = new PhysioWaveListAdapter(ViewModel.DisplayedWavesCollection.ToObservableChangeSet());
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated with a null root, so the view is not attached here and the caller adds it
            // to the container.
            View view = inflater.Inflate(Resource.Layout.WavesFragment, null);
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.rv_waves);
            _addFab = view.FindViewById<FloatingActionButton>(Resource.Id.fab_add);
            _refreshFab = view.FindViewById<FloatingActionButton>(Resource.Id.fab_rebuild);

            // The plain listener handles nothing itself; only the DoubleTap event below is hooked,
            // and it feeds _doubleClickSubject.
            _gestureDetector = new GestureDetector(Activity, new GestureDetector.SimpleOnGestureListener());
            _gestureDetector.DoubleTap += OnWavesDoubleClicked;

            // Registering the fragment as item touch listener routes each touch on the list
            // through OnInterceptTouchEvent into the gesture detector.
            _recyclerView.AddOnItemTouchListener(this);

            _layoutManager = new LinearLayoutManagerEx(Activity);

            // Up and Down are the drag directions used for reordering and Left and Right the swipe
            // directions; the callback gets the view model so it can apply moves and swipes to it.
            ItemTouchHelper itemTouchHelper = new ItemTouchHelper(new ItemTouchHelperCallback(ViewModel, ItemTouchHelper.Up | ItemTouchHelper.Down, ItemTouchHelper.Left | ItemTouchHelper.Right));
            itemTouchHelper.AttachToRecyclerView(_recyclerView);

            _recyclerView.SetLayoutManager(_layoutManager);
            _recyclerView.SetAdapter(_adapter);

            // Each binding goes into OnDestroyViewDisposables because the bound views are replaced
            // whenever the view is recreated.
            this.OneWayBind(ViewModel, vm => vm.IsAddWavesButtonVisible, x => x._addFab.Visibility, visible => visible ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(OnDestroyViewDisposables);

            this.OneWayBind(ViewModel, vm => vm.IsResetWavesButtonVisible, x => x._refreshFab.Visibility, visible => visible ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(OnDestroyViewDisposables);

            // The buttons' Click events run the view model commands.
            this.BindCommand(ViewModel, vm => vm.ShowAvailableWavesCommand, x => x._addFab, nameof(_addFab.Click))
                .DisposeWith(OnDestroyViewDisposables);
            this.BindCommand(ViewModel, vm => vm.ResetPhysioWavesCommand, x => x._refreshFab, nameof(_refreshFab.Click))
                .DisposeWith(OnDestroyViewDisposables);

            return view;
        }

        public override void OnDestroyView()
        {
            // The listener and adapter views are released here, while the adapter itself lives on
            // until OnDestroy.
            _recyclerView.RemoveOnItemTouchListener(this);
            _adapter.ClearViews();
            Dispose(_recyclerView);
            Dispose(_addFab);
            Dispose(_refreshFab);
            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            ViewModel.Dispose();
            // Disposed here rather than in OnDestroyView, since it was created in OnCreate and
            // survives view recreation.
            Dispose(_adapter);
            base.OnDestroy();
        }

        /// <summary>
        /// Exposed through AsObservable so subscribers can listen but cannot push values into the
        /// subject.
        /// </summary>
        public IObservable<Unit> WaveDoubleClicked => _doubleClickSubject.AsObservable();

        /// <summary>
        /// Reads fresh data from the view model on each access.
        /// </summary>
        public List<MobileWave[]> FrozenWavesInfo => ViewModel.GetAllWavesData();

        void OnWavesDoubleClicked(object sender, GestureDetector.DoubleTapEventArgs e)
        {
            _doubleClickSubject.OnNext(Unit.Default);
        }

        #region recyclerview item touch listener interface
        /// <summary>
        /// Every touch goes to the gesture detector; a true result makes RecyclerView intercept the
        /// gesture and deliver its remaining events to OnTouchEvent, which does nothing.
        /// </summary>
        public bool OnInterceptTouchEvent(RecyclerView recyclerView, MotionEvent motionEvent)
        {
            return _gestureDetector.OnTouchEvent(motionEvent);
        }

        public void OnRequestDisallowInterceptTouchEvent(bool disallow)
        {
        }

        public void OnTouchEvent(RecyclerView recyclerView, MotionEvent @event)
        {

        }

        #endregion

        #region Popup menu interface

        /// <summary>
        /// Each call builds a new popup themed with the PopupMenu style and anchored to the add
        /// button.
        /// </summary>
        public void ShowSimplePopupMenu(ReadOnlyObservableCollection<ISimplePopupMenuItem> items, ISimplePopupMenuItemClickHandler clickHandler)
        {
            SimplePopupMenuReactive popupMenu = new SimplePopupMenuReactive(new ContextThemeWrapper(Context, Resource.Style.PopupMenu), _addFab, items, clickHandler);

            popupMenu.Show();
        }
        #endregion
    }
}
