/*
 * Presents a dialog in which the user picks display options and a column count for assignments,
 * each list shown by a RecyclerView whose adapter wraps a view-model collection. The constructor
 * creates the view model and both adapters before any view exists. OnCreateDialog inflates the
 * layout, attaches the adapters, fills texts from the view model and binds Save and Cancel to its
 * commands. The view model's DismissPopup signal closes the dialog. OnPause dismisses it as well,
 * and OnDestroy releases the view model, widgets, adapters and layout managers.
 */
using System;
using System.Diagnostics;
using System.Reactive.Disposables;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using ReactiveUI;
using ReactiveUI.AndroidX;
using Zentevik.CareTouch.Business;
using Color = Android.Graphics.Color;

namespace Zentevik.CareTouch.Android
{
    public class MyAssignmentsDisplaySettingsFragment : ReactiveDialogFragment<MyAssignmentsDisplaySettingsViewModel>
    {
        /// <summary>
        /// Created in the constructor over ViewModel.DisplayOptionsCollection, so it exists before
        /// the RecyclerView it is attached to.
        /// </summary>
        readonly AssignmentsDisplaySettingsListAdapter _displayOptionsAdapter;
        RecyclerView _displayOptionsView;

        LinearLayoutManager _displayOptionsLayoutMgr;

        readonly AssignmentsColumnSettingsListAdapter _columnOptionsAdapter;
        RecyclerView _columnOptionsView;

        LinearLayoutManager _columnOptionsLayoutMgr;

        /// <summary>
        /// Set to Gone when AreDisplaySettingsVisible is false, hiding the whole display-options
        /// section.
        /// </summary>
        LinearLayout _displayOptionsLayout;
        Button _saveBtn;
        Button _cancelBtn;


        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var customSizeDialogView = Activity.LayoutInflater.Inflate(Resource.Layout.my_assignments_display_settings, null);
            _saveBtn = customSizeDialogView.FindViewById<Button>(Resource.Id.saveBtn);
            _cancelBtn = customSizeDialogView.FindViewById<Button>(Resource.Id.cancelBtn);
            _displayOptionsLayout = customSizeDialogView.FindViewById<LinearLayout>(Resource.Id.displayOptionsLayout);
            _displayOptionsView = customSizeDialogView.FindViewById<RecyclerView>(Resource.Id.displayOptionsRecyclerView);
            _columnOptionsView = customSizeDialogView.FindViewById<RecyclerView>(Resource.Id.columnOptionsRecyclerView);

            _displayOptionsLayoutMgr = new LinearLayoutManager(Activity);
            _displayOptionsView.SetAdapter(_displayOptionsAdapter);
            _displayOptionsView.SetLayoutManager(_displayOptionsLayoutMgr);
            _displayOptionsView.NestedScrollingEnabled = true;

            _columnOptionsLayoutMgr = new LinearLayoutManager(Activity);
            _columnOptionsView.SetAdapter(_columnOptionsAdapter);
            _columnOptionsView.SetLayoutManager(_columnOptionsLayoutMgr);
            _columnOptionsView.NestedScrollingEnabled = true;


            // No builder buttons are added; Save and Cancel come from the inflated layout and are
            // bound to commands below.
            var alert = new AlertDialog.Builder(Activity);
            alert.SetView(customSizeDialogView);

            var dialog = alert.Create();


            customSizeDialogView.FindViewById<TextView>(Resource.Id.displaySettingTitle).Text = ViewModel.DisplaySettingTitle;
            customSizeDialogView.FindViewById<TextView>(Resource.Id.columnCountTitle).Text = ViewModel.ColumnCountTitle;
            _saveBtn.Text = ViewModel.SaveText;
            _cancelBtn.Text = ViewModel.CancelText;

            // These bindings are disposed with ViewModel.Disposables, so their lifetime follows
            // the view model rather than the dialog view.
            this.BindCommand(ViewModel, vm => vm.CancelCommand, x => x._cancelBtn, nameof(_cancelBtn.Click)).DisposeWith(ViewModel.Disposables);
            this.BindCommand(ViewModel, vm => vm.SaveChangesCommand, x => x._saveBtn, nameof(_saveBtn.Click)).DisposeWith(ViewModel.Disposables);
            this.OneWayBind(ViewModel, vm => vm.AreDisplaySettingsVisible, v => v._displayOptionsLayout.Visibility, value => value ? ViewStates.Visible : ViewStates.Gone).DisposeWith(ViewModel.Disposables);
            // Whenever the view model emits DismissPopup, the dialog is closed, for example after
            // a save or cancel command signals it.
            ViewModel.DismissPopup.Subscribe(x => { Dismiss(); }).DisposeWith(ViewModel.Disposables);

            return dialog;
        }

        public override void OnPause()
        {
            base.OnPause();
            // Closes the dialog whenever the fragment pauses, such as when the app leaves the
            // foreground.
            Dismiss();
        }

        public override void OnDestroy()
        {
            // The view model is released first, and base.OnDestroy runs only after every widget,
            // adapter and layout manager has been disposed.
            ViewModel.Dispose();

            _saveBtn.Dispose();
            _cancelBtn.Dispose();


            _displayOptionsView.Dispose();
            _displayOptionsAdapter.Dispose();
            _displayOptionsLayoutMgr.Dispose();

            _columnOptionsView.Dispose();
            _columnOptionsAdapter.Dispose();
            _columnOptionsLayoutMgr.Dispose();

            base.OnDestroy();
        }

        /// <summary>
        /// ViewModel must be assigned before the adapters, because each adapter is built from one
        /// of its collections.
        /// </summary>
        public MyAssignmentsDisplaySettingsFragment()
        {
            ViewModel = new MyAssignmentsDisplaySettingsViewModel();
            _displayOptionsAdapter = new AssignmentsDisplaySettingsListAdapter(ViewModel.DisplayOptionsCollection);
            _columnOptionsAdapter = new AssignmentsColumnSettingsListAdapter(ViewModel.ColumnOptionsCollection);
        }
    }
}
