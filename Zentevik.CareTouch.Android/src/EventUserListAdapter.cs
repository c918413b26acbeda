/*
 * Shows a list of event users in a RecyclerView, with a status icon, display name, call button and
 * chat button on each row. Set swaps in the whole backing list and asks for a full rebind, so
 * ItemCount and OnBindViewHolder always read whichever list was set last. Each holder created is
 * kept in a list so that Dispose can release all of them once, guarded by a lock and a flag, and
 * then drop the activity reference.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business;
using Zentevik.Platform.Android;
using System.Collections.Generic;

namespace Zentevik.CareTouch.Android
{
    public class EventUserListAdapter : RecyclerView.Adapter
    {
        private BaseCareTouchActivity _context;
        /// <summary>
        /// Starts as an empty list so ItemCount returns 0 before the first call to Set.
        /// </summary>
        private IList<EventUser> _users = new EventUserList();
        private readonly object _lock = new object();
        /// <summary>
        /// Filled only by OnCreateViewHolder and read only by Dispose.
        /// </summary>
        private readonly List<GenericRecyclerViewHolder> _viewHolders = new List<GenericRecyclerViewHolder>();
        private bool _isDisposed;

        public EventUserListAdapter(BaseCareTouchActivity context)
        {
            _context = context;
        }

        public override int ItemCount
        {
            get
            {
                return _users.Count;
            }
        }

        public void Set(IList<EventUser> eventUsers)
        {
            // Stores the caller's list reference rather than a copy.
            _users = eventUsers;
            NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.adapter_view_layout_event_user_list_item, parent, false);
            var holder = new GenericRecyclerViewHolder(view);

            holder.AddView(Resource.Id.status_image);
            holder.AddView(Resource.Id.display_name_textview);
            holder.AddView(Resource.Id.call);
            holder.AddView(Resource.Id.chat);

            // The white tint is applied once, at creation, and stays with the holder across every
            // position it is later bound to.
            holder.GetView<ImageButton>(Resource.Id.call).SetColorFilter(global::Android.Graphics.Color.White);
            holder.GetView<ImageButton>(Resource.Id.chat).SetColorFilter(global::Android.Graphics.Color.White);

            _viewHolders.Add(holder);
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The cast relies on every holder coming from OnCreateViewHolder above.
            var genericHolder = holder as GenericRecyclerViewHolder;
            var user = _users[position];

            // The icon depends on both the status and the connection flag.
            int userStatusResourceId = ResourceHelper.GetUserStatusResource(user.UserStatus, user.IsConnected);
            genericHolder.GetView<ImageView>(Resource.Id.status_image).SetImageResource(userStatusResourceId);

            genericHolder.GetView<TextView>(Resource.Id.display_name_textview).Text = user.DisplayName;

            // Holders are recycled, so the else branch must set Visible again; otherwise a row
            // reused from a user without a number would keep its call button hidden.
            if (string.IsNullOrEmpty(user.Number))
            {
                genericHolder.GetView<ImageButton>(Resource.Id.call).Visibility = ViewStates.Gone;
            }
            else
            {
                genericHolder.GetView<ImageButton>(Resource.Id.call).Visibility = ViewStates.Visible;
                // The lambda captures this row's user, so a tap dials the number of the user bound
                // at that moment.
                genericHolder.RotateEventHandler(Resource.Id.call, (s, args) =>
                {
                    VoiceCommunicationHelper.StartVoiceCall(_context, user.Number);
                });
            }

            // Chat is wired on every bind and opens a conversation whose only participant added
            // here is this user's Id.
            genericHolder.RotateEventHandler(Resource.Id.chat, (s, args) =>
            {
                var conversationScreenArgs = new ConversationScreenArguments();
                conversationScreenArgs.UsersInConversation.Add(user.Id);
                _context.NavigationMgr.DisplayConversation(conversationScreenArgs);
            });
        }

        protected override void Dispose(bool disposing)
        {
            // The lock and the flag make repeated or concurrent Dispose calls dispose the holders
            // only once, while base.Dispose still runs on every call.
            lock (_lock)
            {
                if (!_isDisposed)
                {
                    foreach (var holder in _viewHolders)
                        holder.Dispose();

                    _context = null;
                    _isDisposed = true;
                }
            }
            base.Dispose(disposing);
        }
    }
}
