/*
 * Hosts a list of staff assignments in a RecyclerView, along with a loading spinner, a status
 * message and toolbar actions to save or clear, all driven by a StaffAssignmentsViewModel. The
 * view model and list adapter are created once in OnCreate and outlive individual views.
 * OnCreateView rebuilds the widgets and bindings, and those subscriptions end through
 * OnDestroyViewDisposables. OnDestroyView releases only view-level objects and leaves the adapter
 * for OnDestroy, which disposes it together with the view model. Menu choices and the back button
 * are forwarded to view-model commands.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;

using DynamicData.Binding;

using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;

using ReactiveUI;

namespace Zentevik.CareTouch.Android
{
    using Widget = global::Android.Widget;

    public class StaffAssignmentsFragment : CareTouchFragmentReactive<StaffAssignmentsViewModel>
    {
        private StaffAssignmentsListAdapter _adapter;
        private LinearLayoutManager _layoutManager;

        private ProgressDialogView _progressDialog;

        private ProgressBar _progressBar;
        private TextView _errorMessageView;

        private RecyclerView _assignmentsList;

        public override void OnCreate(global::Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ViewModel = new StaffAssignmentsViewModel();

            // Built here rather than in OnCreateView so that one adapter and its change-set
            // subscription persist across view recreation. ToObservableChangeSet turns the
            // collection into incremental add and remove notifications.
            _adapter = new StaffAssignmentsListAdapter(ViewModel.AssignmentItemsCollection.ToObservableChangeSet());
        }

        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, global::Android.OS.Bundle savedInstanceState)
        {
            BaseActivity.SupportActionBar.Title = AppResx.StaffAssignmentsFragmentTitle;

            var view = InflateWithLightTheme(Resource.Layout.staff_assignments_fragment_reactive, container);

            _progressDialog = new ProgressDialogView(Activity, ViewModel.ProgressDialog);
            // Tied to the view-scoped disposables so the progress dialog is torn down with the
            // view, not with the fragment.
            _progressDialog.DisposeWith(OnDestroyViewDisposables);

            // Get the UI views
            _assignmentsList = view.FindViewById<RecyclerView>(Resource.Id.assignments_table);

            _progressBar = view.FindViewById<Widget.ProgressBar>(Resource.Id.progress_indicator);
            _errorMessageView = view.FindViewById<TextView>(Resource.Id.error_message);

            // init the layout manager and the adapter
            _layoutManager = new LinearLayoutManager(Activity);

            _assignmentsList.SetLayoutManager(_layoutManager);
            _assignmentsList.SetAdapter(_adapter);

            this.OneWayBind(ViewModel, vm => vm.IsLoadingIndicatorVisible, view => view._progressBar.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone)
                .DisposeWith(OnDestroyViewDisposables);

            this.OneWayBind(ViewModel, vm => vm.StatusMessageText, view => view._errorMessageView.Text)
                .DisposeWith(OnDestroyViewDisposables);
            // The same property drives both text and visibility: a null or empty StatusMessageText
            // hides the view with Gone, and any other text shows it.
            this.OneWayBind(ViewModel, vm => vm.StatusMessageText, view => view._errorMessageView.Visibility, value => string.IsNullOrEmpty(value) ? ViewStates.Gone : ViewStates.Visible)
                .DisposeWith(OnDestroyViewDisposables);

            // Without this flag Android does not call OnCreateOptionsMenu for this fragment, so
            // the save and clear items would not appear.
            HasOptionsMenu = true;

            return view;
        }

        public override void OnDestroyView()
        {
            // Adapter views are cleared before the RecyclerView and layout manager are disposed,
            // because the adapter object itself carries over into the next OnCreateView.
            _adapter.ClearViews();

            Dispose(_layoutManager);
            Dispose(_assignmentsList);
            Dispose(_progressBar);
            Dispose(_errorMessageView);

            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            ViewModel.Dispose();

            Dispose(_adapter);

            base.OnDestroy();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.toolbar_menu, menu);

            // The titles come from the view model and replace whatever the menu resource defines
            // for these two items.
            menu.FindItem(Resource.Id.action_clear).SetTitle(ViewModel.ClearButtonHintText);
            menu.FindItem(Resource.Id.action_save).SetTitle(ViewModel.SaveButtonHintText);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_save)
            {
                // Execute on a ReactiveCommand is lazy, so the empty Subscribe is what actually
                // starts it. Returning true marks the item as consumed so the base handler is
                // skipped.
                ViewModel.SaveAssignmentsCommand.Execute().Subscribe();

                return true;
            }

            if (item.ItemId == Resource.Id.action_clear)
            {
                ViewModel.ClearAllCommand.Execute().Subscribe();

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override bool HandleBackButtonPress()
        {
            // Reports the press as handled in every case, so what a back press does depends
            // entirely on BackButtonCommand.
            ViewModel.BackButtonCommand.Execute().Subscribe();

            return true;
        }
    }
}
