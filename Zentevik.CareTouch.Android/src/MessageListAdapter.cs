/*
 * Binds chat messages to a RecyclerView, one chat_message_container_view per message, where a
 * message's position is its index in the OrderedDictionary keyed by message id. Own messages are
 * right-aligned with delivery status in one-to-one chats; others are left-aligned with the sender
 * name in group chats. An attachment is shown as an inflated event, a provider note, or a loader
 * while its content is requested. Binding reads _chatDetails, which only SetChatDetails assigns,
 * and GetVisibleMessages needs SetLayoutManager first. Created holders are tracked so Clear and
 * Dispose can recycle bitmaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using CareEvent.EventCommunication;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform;
using Zentevik.Platform.Android;
using Utils = Zentevik.Platform.Android.Utils;

namespace Zentevik.CareTouch.Android
{
	public class MessageListAdapter : RecyclerView.Adapter
	{
		private ConversationFragment _context;
		private LayoutInflater _inflater;
		private LinearLayoutManager _layoutManager;
		private ChatConversationDetails _chatDetails;

		/// <summary>
		/// Index in this collection is the adapter position used by GetMessageAt and the Notify
		/// calls.
		/// </summary>
		private readonly OrderedDictionary<Guid, ChatMessage> _messages = new OrderedDictionary<Guid, ChatMessage>();
		private readonly List<GenericRecyclerViewHolder> _viewHolders = new List<GenericRecyclerViewHolder>();
		private readonly bool _isMilitaryTime;
		/// <summary>
		/// _furtherPadding and _closerPadding are swapped by sender side in OnBindViewHolder, so a
		/// bubble gets the smaller inset on the side it is aligned to.
		/// </summary>
		private readonly int _furtherPadding;
		private readonly int _closerPadding;
		private readonly Guid _currentUserId = Guid.Empty;
		private bool _isGroupChat;
		private bool _isDisposed;
		/// <summary>
		/// Only Dispose takes this lock, so repeated disposal runs its cleanup once.
		/// </summary>
		private readonly object _lock = new object();

		private View GetAttachedEventView(string eventContent)
		{
			EventInfo eventInfo;
			Exception innerException;

			// The Base64 content is parsed into an event and filled through LayoutInflaterHelper;
			// the layout's notification box is hidden in the chat.
			eventInfo = Singleton.Parser.GetEventObject(Convert.FromBase64String(eventContent), out innerException) as EventInfo;

			var eventView = _inflater.Inflate(Resource.Layout.event_information_view, null);

			LayoutInflaterHelper.InflateEventInfoView(_context.Activity, eventInfo, eventView);

			var notificationBoxContainer = eventView.FindViewById<ImageButton>(Resource.Id.notificationBoxContainer);

			notificationBoxContainer.Visibility = ViewStates.Gone;

			return eventView;
		}

		private View GetProviderNoteView(EventInfo providerNoteEvent, bool isSentMessage)
		{
			View providerNoteView = _inflater.Inflate(Resource.Layout.provider_note_view, null);

			providerNoteView.FindViewById<TextView>(Resource.Id.providerNoteTitleTextView).Text = Business.Resources.Resx.AppResx.ProviderNoteFragmentTitle;

			var locationTextView = providerNoteView.FindViewById<TextView>(Resource.Id.locationTextView);
			var nameTextView = providerNoteView.FindViewById<TextView>(Resource.Id.nameTextView);
			var timestampTextView = providerNoteView.FindViewById<TextView>(Resource.Id.timestampTextView);
			var noteTextView = providerNoteView.FindViewById<TextView>(Resource.Id.noteTextView);

			// The accept button appears only on received notes that allow Accept and are still
			// active; a received note that is no longer active shows the accepted text instead. A
			// click sends an Accept update for the event.
			if (!isSentMessage && providerNoteEvent.Actions.ContainsKey(EventActions.Accept))
			{
				if (providerNoteEvent.IsActiveEvent)
				{
					var acceptButton = providerNoteView.FindViewById<ImageButtonEx>(Resource.Id.acceptButton);

					acceptButton.Visibility = ViewStates.Visible;
					acceptButton.Enabled = true;
					acceptButton.Click += (sender, args) =>
					{
						var request = EventMessageHelper.CreateEventUpdateRequest(EventActions.Accept, providerNoteEvent.EventId);

						CareTouchCommunicationService.Instance.SendMessage(request);
					};
				}
				else
				{
					var acceptedNoteTextView = providerNoteView.FindViewById<TextView>(Resource.Id.acceptedNoteTextView);
					acceptedNoteTextView.Text = Business.Resources.Resx.AppResx.ConversationFragmentProviderNoteAccepted;
					acceptedNoteTextView.Visibility = ViewStates.Visible;
				}
			}

			locationTextView.Text = providerNoteEvent.Location;
			nameTextView.Text = providerNoteEvent.PatientDisplayName;
			timestampTextView.Text = EventMessageHelper.GetFormattedTimeString(providerNoteEvent, Utils.GetCurrentCulture(), _isMilitaryTime);
			noteTextView.Text = providerNoteEvent.Text;

			// The name is made visible only when non-blank; otherwise the layout's own visibility
			// stands.
			if (!string.IsNullOrWhiteSpace(nameTextView.Text))
			{
				nameTextView.Visibility = ViewStates.Visible;
			}

			return providerNoteView;
		}

		/// <summary>
		/// Returns all sent messages newer than the sequence id of the last read message by the recipient.
		/// If the recipient has never read any message, then all sent messages are returned.
		/// </summary>
		private ChatMessageList GetAllSentMessagesSince(long lastSequenceId)
		{
			// Walks back from the newest message and stops at the first whose sequence id is at or
			// below lastSequenceId, so it relies on ascending sequence order; results come newest
			// first. Example: ids 10 to 13 with lastSequenceId 11 yield 13 and 12 when sent by the
			// current user.
			var sentMessages = new ChatMessageList();

			for (int i = _messages.Count - 1; i >= 0; i--)
			{
				ChatMessage message = _messages[i].Value;

				if (message.SequenceId <= lastSequenceId)
				{
					break;
				}

				if (message.SenderId == _currentUserId)
				{
					sentMessages.Add(message);
				}
			}

			return sentMessages;
		}

		private string GetMessageStatusText(ChatMessage message)
		{
			// Precedence is delivery failure, then the first recipient's read and delivered
			// watermarks (server version 6 or newer), then the message's own status, else Sending.
			// Example: read watermark 40 and delivered 45 make message 43 Delivered, while 46
			// falls through to its own status.
			if (message.Status == MessageStatuses.FailedToDeliver)
			{
				return Business.Resources.Resx.AppResx.ConversationFragmentMessageStatusFailedToDeliver;
			}

			if (CareTouchCommunicationService.Instance.ServerVersion >= 6d && _chatDetails.UsersToStatusTimesDictionary.TryGetValue(_chatDetails.RecipientUserIds.First(), out var statusTimes))
			{
				if (message.SequenceId <= statusTimes.LastReadSequenceId)
				{
					return Business.Resources.Resx.AppResx.ConversationFragmentMessageStatusRead;
				}

				if (message.SequenceId <= statusTimes.LastDeliveredSequenceId)
				{
					return Business.Resources.Resx.AppResx.ConversationFragmentMessageStatusDelivered;
				}
			}

			switch (message.Status)
			{
				case MessageStatuses.Delivered:
					return Business.Resources.Resx.AppResx.ConversationFragmentMessageStatusDelivered;

				case MessageStatuses.Read:
					return Business.Resources.Resx.AppResx.ConversationFragmentMessageStatusRead;
			}

			return Business.Resources.Resx.AppResx.ConversationFragmentMessageStatusSending;
		}

		protected override void Dispose(bool disposing)
		{
			lock (_lock)
			{
				if (!_isDisposed)
				{
					// Clear(false) releases bitmaps without a notify during teardown. base.Dispose
					// runs on every call, even after cleanup was done.
					Clear(false);

					foreach (GenericRecyclerViewHolder holder in _viewHolders)
					{
						holder.Dispose();
					}

					_inflater = null;
					_context = null;

					_isDisposed = true;
				}
			}

			base.Dispose(disposing);
		}

		public MessageListAdapter(ConversationFragment context)
		{
			_context = context;

			_inflater = (LayoutInflater)context.Activity.GetSystemService(Context.LayoutInflaterService);

			_isMilitaryTime = DateFormat.Is24HourFormat(context.Activity);

			_currentUserId = AuthenticationMgr.Instance.UserId;

			float density = context.Resources.DisplayMetrics.Density;

			_furtherPadding = context.Resources.GetDimensionPixelSize(Resource.Dimension.right_bottom_drop_shadow_width);
			// 5 dp rounded to pixels: density 2.625 gives 13.125 + 0.5, truncated to 13.
			_closerPadding = (int)((5 * density) + 0.5);//dp to pixel
		}

		public void SetLayoutManager(LinearLayoutManager layoutManager)
		{
			_layoutManager = layoutManager;
		}

		public ChatMessage GetMessageAt(int position)
		{
			return _messages[position].Value;
		}

		/// <summary>
		/// Returns currently visible messages, ie. messages in the viewport
		/// </summary>
		public ChatMessageList GetVisibleMessages()
		{
			var visibleMessages = new ChatMessageList();

			// Without a layout manager, or with nothing visible, the list is empty; the range is
			// also capped at the message count.
			if (_layoutManager != null)
			{
				int firstVisibleItemPosition = _layoutManager.FindFirstVisibleItemPosition();
				int lastVisibleItemPosition = _layoutManager.FindLastVisibleItemPosition();

				if (firstVisibleItemPosition != RecyclerView.NoPosition && firstVisibleItemPosition < _messages.Count)
				{
					for (int i = firstVisibleItemPosition; i <= lastVisibleItemPosition && i < _messages.Count; i++)
					{
						visibleMessages.Add(_messages[i].Value);
					}
				}
			}

			return visibleMessages;
		}

		public void Update(ChatMessageList updatedMessages)
		{
			// A single message is updated in place with only its row notified, or, when its id is
			// new, stored and notified as inserted at the last position. Several messages are
			// upserted by id and the whole list is refreshed.
			if (updatedMessages.Count == 1)
			{
				ChatMessage message = updatedMessages[0];

				int position = _messages.UpdateItem(message.Id, message);

				if (position != -1)
				{
					NotifyItemChanged(position);
				}
				else
				{
					_messages[message.Id] = message;
					NotifyItemInserted(_messages.Count - 1);
				}
			}
			else
			{
				foreach (var message in updatedMessages)
				{
					_messages[message.Id] = message;
				}

				NotifyDataSetChanged();
			}
		}

		/// <summary>
		/// Returns the live collection; changes made through it send no adapter notifications.
		/// </summary>
		public OrderedDictionary<Guid, ChatMessage> Messages
		{
			get
			{
				return _messages;
			}
		}

		public void SetChatDetails(ChatConversationDetails chatDetails)
		{
			// More than one recipient makes it a group chat, which changes what the sender line
			// shows.
			_isGroupChat = chatDetails.RecipientUsers.Count > 1;

			// Old details are compared before being replaced. The list refreshes on the first
			// call, on a changed participant count, or on a changed display name sequence;
			// otherwise the new details are stored silently.
			bool updateList = _chatDetails == null || _chatDetails.UsersInConversation.Count != chatDetails.UsersInConversation.Count;

			if (!updateList)
			{
				updateList = !chatDetails.UsersDisplayNames.SequenceEqual(_chatDetails.UsersDisplayNames);
			}

			_chatDetails = chatDetails;

			if (updateList)
			{
				NotifyDataSetChanged();
			}
		}

		public void UpdateChatMessageStatus(ChatMessageUpdate statusUpdate)
		{
			if (!_isGroupChat)
			{
				long lastSequenceId = -1;

				// A single-message update sets that message's status if present. Otherwise the
				// sender's delivered or read watermark is advanced and the old one kept; an update
				// type that is neither leaves it at -1.
				if (statusUpdate.IsSingleMessageUpdate)
				{
					int position = _messages.FindIndexOf(statusUpdate.Id);

					if (position != -1)
					{
						_messages[position].Value.Status = statusUpdate.UpdateType;
						NotifyItemChanged(position);
					}
				}
				else if (_chatDetails.UsersToStatusTimesDictionary.TryGetValue(statusUpdate.SenderId, out var statusTimes))
				{
					if (statusUpdate.UpdateType == MessageStatuses.Delivered)
					{
						lastSequenceId = statusTimes.LastDeliveredSequenceId;
						statusTimes.LastDeliveredSequenceId = statusUpdate.SequenceId;
					}
					else if (statusUpdate.UpdateType == MessageStatuses.Read)
					{
						lastSequenceId = statusTimes.LastReadSequenceId;
						statusTimes.LastReadSequenceId = statusUpdate.SequenceId;
					}

					// Every sent message newer than the old watermark is affected. Exactly one
					// re-binds just that row through Update; zero or several refresh everything.
					// Example: read moving from 40 to 42 with sent messages 41 and 42 gives a full
					// refresh.
					var updatedMessages = GetAllSentMessagesSince(lastSequenceId);

					if (updatedMessages.Count == 1)
					{
						Update(updatedMessages);
					}
					else
					{
						NotifyDataSetChanged();
					}
				}
			}
		}

		/// <summary>
		/// Clears all messages from the collection and the content shown in the view holders
		/// </summary>
		public void Clear(bool notifyDataSetChanged = true)
		{
			// Holders are kept in _viewHolders so their bitmaps can be released here. The
			// RecyclerView may bind them again, so they stay tracked until Dispose disposes them.
			foreach (var holder in _viewHolders)
			{
				// Only the first child of contentView is the attached content, so only it is
				// disposed before all children are removed.
				var contentView = holder.GetView<FrameLayout>(Resource.Id.contentView);

				if (contentView.ChildCount != 0)
				{
					LayoutInflaterHelper.DisposeAllChildViews(contentView.GetChildAt(0), true);
				}

				contentView.RemoveAllViews();
			}

			_messages.Clear();

			if (notifyDataSetChanged)
			{
				NotifyDataSetChanged();
			}
		}

		public override int ItemCount => _messages.Count;

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			// Child views are registered by id for GetView in OnBindViewHolder, and the holder is
			// kept in _viewHolders for Clear and Dispose.
			var holder = new GenericRecyclerViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.chat_message_container_view, parent, false));
			holder.AddView(Resource.Id.content);
			holder.AddView(Resource.Id.messageContainer);
			holder.AddView(Resource.Id.text);
			holder.AddView(Resource.Id.contentView);
			holder.AddView(Resource.Id.sender);
			holder.AddView(Resource.Id.timestamp);
			holder.AddView(Resource.Id.contentContainer);

			_viewHolders.Add(holder);
			return holder;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var viewHolder = holder as GenericRecyclerViewHolder;

			ChatMessage message = GetMessageAt(position);

			var contentLayout = viewHolder.GetView<LinearLayout>(Resource.Id.content);
			var messageContainer = viewHolder.GetView<LinearLayout>(Resource.Id.messageContainer);
			var textView = viewHolder.GetView<AndroidX.AppCompat.Widget.AppCompatTextView>(Resource.Id.text);
			var contentView = viewHolder.GetView<FrameLayout>(Resource.Id.contentView);
			var sender = viewHolder.GetView<TextView>(Resource.Id.sender);
			var timeStamp = viewHolder.GetView<TextView>(Resource.Id.timestamp);
			var contentContainer = viewHolder.GetView<LinearLayout>(Resource.Id.contentContainer);

			var contentLayoutParams = (LinearLayout.LayoutParams)contentLayout.LayoutParameters;
			var contentContainerParams = (LinearLayout.LayoutParams)contentContainer.LayoutParameters;

			var isSentMessage = _currentUserId == message.SenderId;

			if (isSentMessage)
			{
				contentLayoutParams.Gravity = GravityFlags.Right;
				contentContainerParams.Gravity = GravityFlags.Right;

				contentLayout.SetBackgroundResource(Resource.Drawable.card_background_steel_blue_40);
				messageContainer.SetPadding(_furtherPadding, 0, _closerPadding, 0);

				textView.SetTextColor(Color.White);

				if (_isGroupChat)
				{
					sender.Visibility = ViewStates.Gone;
				}
				else
				{
					sender.Visibility = ViewStates.Visible;
					sender.Text = GetMessageStatusText(message);
				}
			}
			else
			{
				contentLayoutParams.Gravity = GravityFlags.Left;
				contentContainerParams.Gravity = GravityFlags.Left;

				contentLayout.SetBackgroundResource(Resource.Drawable.card_background_aqua);
				messageContainer.SetPadding(_closerPadding, 0, _furtherPadding, 0);

				textView.SetTextColor(Color.Black);

				// Received group messages show the participant's display name, falling back to the
				// message's own sender name when the sender is not in the conversation.
				if (_isGroupChat)
				{
					sender.Visibility = ViewStates.Visible;

					if (_chatDetails.UsersInConversation.TryGetValue(message.SenderId, out var user))
					{
						sender.Text = user.DisplayName;
					}
					else
					{
						sender.Text = message.SenderName;
					}
				}
				else
				{
					sender.Visibility = ViewStates.Gone;
					sender.Text = string.Empty;
				}
			}

			// A recycled holder still carries the previous message's content, so its bitmaps are
			// released before new content is added.
			if (contentView.ChildCount != 0)
			{
				LayoutInflaterHelper.DisposeAllChildViews(contentView.GetChildAt(0), true);
			}

			contentView.RemoveAllViews();

			// A known content type without content yet shows a loader and asks the server for the
			// message details; the request is sent on each bind while Content stays empty.
			if (message.ContentType != MessageContentTypes.Unknown && string.IsNullOrEmpty(message.Content))
			{
				var loaderView = (ProgressBar)_context.InflateWithLightTheme(Resource.Layout.content_loader, null);
				contentView.AddView(loaderView);

				var request = new GenericRequest("GenericRequest.GetMessageDetails", GenericRequestTypes.GetMessageDetails);
				request.Id = message.Id;
				CareTouchCommunicationService.Instance.SendMessage(request);
			}
			else if (message.ContentType == MessageContentTypes.AttachedEvent)
			{
				View view = GetAttachedEventView(message.Content);

				contentView.AddView(view);
			}
			else if (message.ContentType == MessageContentTypes.AttachedProviderNote)
			{
				// The note is looked up locally by id; if it is not found, nothing is attached and
				// contentView is hidden below.
				EventInfo providerNoteEvent = CareTouchProvider.Instance.GetEvent(message.AttachedProviderNoteId);

				if (providerNoteEvent != null)
				{
					View providerNoteView = GetProviderNoteView(providerNoteEvent, isSentMessage);

					contentView.AddView(providerNoteView);

					contentLayout.SetBackgroundResource(Resource.Drawable.provider_note_background);

					// An unread note is marked read on the server and in the local provider, so
					// later binds skip the request.
					if (!providerNoteEvent.IsRead)
					{
						var readEventRequest = EventMessageHelper.CreateEventUpdateRequest(EventActions.Read, providerNoteEvent.EventId);

						CareTouchCommunicationService.Instance.SendMessage(readEventRequest);

						CareTouchProvider.Instance.SetRead(providerNoteEvent.EventId);
					}
				}
			}

			ViewHelper.SetIsVisible(contentView, contentView.ChildCount != 0, ViewStates.Gone);

			// The text line is hidden only when it is empty and an attachment type is set;
			// Unknown-type messages always show it.
			if (string.IsNullOrEmpty(message.Message) && message.ContentType != MessageContentTypes.Unknown)
			{
				textView.Visibility = ViewStates.Gone;
			}
			else
			{
				textView.Visibility = ViewStates.Visible;
			}

			textView.Text = message.Message;
			// Message time is converted to local time and formatted with the device's 12/24-hour
			// setting.
			timeStamp.Text = EventMessageHelper.GetFormatedTimeStringWithDay(message.DateTime.ToLocalTime().DateTime, Utils.GetCurrentCulture(), _isMilitaryTime);
		}
	}
}
