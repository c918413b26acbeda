using Android.Views;
using AndroidX.AppCompat.View;
using Zentevik.CareTouch.Business;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// The contextual bar shown while events are selected: it deletes the selected events or
    /// selects all of them, and closing it clears the selection.
    /// </summary>
    public class EventsListActionCallback : Java.Lang.Object, ActionMode.ICallback
    {
        private readonly EventsViewModel _viewModel;
        private bool _isDestroying;

        public EventsListActionCallback(EventsViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            mode.MenuInflater.Inflate(Resource.Menu.MenuEventsActionMode, menu);
            return true;
        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return false;
        }

        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_clear:
                    _viewModel.DeleteSelected();
                    return true;

                case Resource.Id.action_select_all:
                    _viewModel.SelectAll();
                    return true;

                default:
                    return false;
            }
        }

        public void OnDestroyActionMode(ActionMode mode)
        {
            // Clearing the selection hides the bar, which finishes this mode again; that second
            // call has nothing left to do.
            if (_isDestroying)
            {
                return;
            }

            _isDestroying = true;
            try
            {
                _viewModel.ClearSelected();
            }
            finally
            {
                _isDestroying = false;
            }
        }
    }
}
