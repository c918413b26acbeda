using Android.Views;
using AndroidX.AppCompat.View;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// The contextual bar shown while contacts are selected: it starts a conversation with them,
    /// and closing it clears the selection.
    /// </summary>
    public class ContactsExpandableListActionCallback : Java.Lang.Object, ActionMode.ICallback
    {
        private readonly ContactsExpandableListAdapter _adapter;
        private bool _isDestroying;

        public ContactsExpandableListActionCallback(ContactsExpandableListAdapter adapter)
        {
            _adapter = adapter;
        }

        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            mode.MenuInflater.Inflate(Resource.Menu.MenuContactsFragment, menu);
            return true;
        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return false;
        }

        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            if (item.ItemId == Resource.Id.chat)
            {
                _adapter.StartConversationWithSelectedContacts();
                return true;
            }

            return false;
        }

        public void OnDestroyActionMode(ActionMode mode)
        {
            // Clearing the selection finishes this mode again; that second call has nothing left
            // to do.
            if (_isDestroying)
            {
                return;
            }

            _isDestroying = true;
            try
            {
                _adapter.ClearSelected();
            }
            finally
            {
                _isDestroying = false;
            }
        }
    }
}
