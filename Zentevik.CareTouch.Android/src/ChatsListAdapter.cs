/*
 * Backs a list of chat conversations. It holds one message per conversation id in insertion order
 * and a set of selected conversation ids. Each row shows the message text, the local time, read or
 * unread styling, a presence icon and participant names. Callers change the list through Add, Set,
 * RemoveSelected and Clear, and the selection through SelectAll, SetSelectedAt and ClearSelected.
 * Each of these raises count events and calls NotifyDataSetChanged so the list redraws. GetView
 * reuses rows through a ConversationViewHolder kept in the view's Tag. It waits to fit participant
 * names until a pre-draw listener runs, because the name view's measured width is only known then.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Text.Format;
using Android.Views;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.Platform;
using Zentevik.Platform.Android;
using Adapter = Android.Widget.BaseAdapter;
using View = Android.Views.View;
using TextView = Android.Widget.TextView;
using ImageView = Android.Widget.ImageView;
using Platform = Zentevik.Platform;
using AUri = Android.Net.Uri;
using AndroidX.Core.Content;
using CareEvent.EventCommunication.Model;

namespace Zentevik.CareTouch.Android
{
	public class ChatsListAdapter : Adapter
	{
		/// <summary>
		/// Keyed by ConversationId; GetView, GetConversationAt and SetSelectedAt read it by index,
		/// so row positions follow insertion order.
		/// </summary>
		private readonly OrderedDictionary<Guid, ChatMessage> _conversations =
			new OrderedDictionary<Guid, ChatMessage>();

		private bool _isDisposed;

		/// <summary>
		/// Replaced as a whole by Set; GetView looks up display names and presence here, skipping
		/// ids that are not present.
		/// </summary>
		private Dictionary<Guid, EventUser> _usersInConversation = new Dictionary<Guid, EventUser>();
		/// <summary>
		/// Can outlive Set: only ids of messages in Set's computed removal list are dropped from it
		/// there.
		/// </summary>
		private readonly GuidHashSet _selectedConversations = new GuidHashSet();
		/// <summary>
		/// _isDisposed makes repeated calls release context, inflater and holders only once.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			lock (_lock)
			{
				if (!_isDisposed)
				{
					_context = null;
					_inflater = null;
					ClearViews();
					_isDisposed = true;
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Every holder GetView creates is kept here so ClearViews can dispose it. GetView's reuse
		/// path stops binding once this is emptied.
		/// </summary>
		private readonly List<ConversationViewHolder> _viewHolders = new List<ConversationViewHolder>();

		public ICollection<ChatMessage> Conversations => _conversations.Values;
		public event EventHandler<IntEventArgs> SelectedConversationsChanged;
		public event EventHandler<IntEventArgs> ConversationsNumberChanged;

		private Context _context;
		private LayoutInflater _inflater;
		private const string TruncatedUsersSeparator = "+";
		private const char EllipsisCharacter = '…';
		private readonly CultureInfo _currentCulture;
		private readonly bool _isMilitaryTime;
		/// <summary>
		/// Messages sent by this user are drawn as read whatever their status.
		/// </summary>
		private readonly Guid _currentUserId = Guid.Empty;
		private readonly object _lock = new object();

		public ChatsListAdapter(Context context)
		{
			_context = context;
			_inflater = (LayoutInflater) _context.GetSystemService(Context.LayoutInflaterService);
			// Passed to the time formatter so row times follow the device's 12/24-hour setting.
			_isMilitaryTime = DateFormat.Is24HourFormat(_context);
			_currentCulture = Platform.Android.Utils.GetCurrentCulture();
			_currentUserId = AuthenticationMgr.Instance.UserId;
		}

		/// <summary>
		/// Position is an index in insertion order, the same order GetView uses.
		/// </summary>
		public ChatMessage GetConversationAt(int position)
		{
			return _conversations[position].Value;
		}

		public void Add(ChatMessage message)
		{
			_conversations.Add(message.ConversationId, message);
			DelegateHelper.Fire(
				ConversationsNumberChanged, this, new IntEventArgs(_conversations.Count));
			NotifyDataSetChanged();
		}
		/// <summary>
		/// The removal list is built only when something is selected, since with no selection there
		/// is nothing to prune. It holds old messages not equal to any message in the new list.
		/// </summary>
		public void Set(ChatMessageList conversations, Dictionary<Guid, EventUser> usersInConversation)
		{
			//Select the ones that will be removed
			var toRemove = _selectedConversations.Count != 0
				? _conversations.Values.Except(conversations)
				: new ChatMessageList();
			// Passing false keeps the selection, but still raises ConversationsNumberChanged with
			// 0 before the refill below raises it again.
			Clear(false);

			//Add others
			foreach (var message in conversations)
			{
				_conversations.Add(message.ConversationId, message);
			}
			DelegateHelper.Fire(
				ConversationsNumberChanged, this, new IntEventArgs(_conversations.Count));

			//Remove current selection
			foreach (var m in toRemove)
			{
				_selectedConversations.Remove(m.ConversationId);
			}
			// Raised even when no id was removed, so listeners always get the current selection
			// size.
			DelegateHelper.Fire(SelectedConversationsChanged,
				this, new IntEventArgs(_selectedConversations.Count));

			// Swapped before NotifyDataSetChanged so redrawn rows use the new participants.
			_usersInConversation = usersInConversation;

			NotifyDataSetChanged();
		}

		/// <summary>
		/// Returns every selected id, then empties the selection; only ConversationsNumberChanged
		/// is raised here.
		/// </summary>
		public GuidList RemoveSelected()
		{
			var removedConversations = new GuidList();
			foreach (var guid in _selectedConversations)
			{
				removedConversations.Add(guid);
				_conversations.Remove(guid);
			}
			_selectedConversations.Clear();
			DelegateHelper.Fire(
				ConversationsNumberChanged, this, new IntEventArgs(_conversations.Count));
			NotifyDataSetChanged();
			return removedConversations;

		}

		public void SelectAll()
		{
			// UnionWith keeps ids already selected and adds every current key.
			_selectedConversations.UnionWith(_conversations.Keys);
			DelegateHelper.Fire(SelectedConversationsChanged,
				this, new IntEventArgs(_selectedConversations.Count));
			NotifyDataSetChanged();
		}

		/// <summary>
		/// Only adds; calling again for a selected position does not deselect it.
		/// </summary>
		public void SetSelectedAt(int position)
		{
			_selectedConversations.Add(_conversations[position].Key);
			DelegateHelper.Fire(SelectedConversationsChanged,
				this, new IntEventArgs(_selectedConversations.Count));
			NotifyDataSetChanged();
		}

		public void ClearSelected()
		{
			_selectedConversations.Clear();
			DelegateHelper.Fire(SelectedConversationsChanged,
				this, new IntEventArgs(_selectedConversations.Count));
			NotifyDataSetChanged();
		}

		/// <summary>
		/// Empties the list; the selection is also cleared unless the caller passes false, as Set
		/// does.
		/// </summary>
		public void Clear(bool clearSelected = true)
		{
			_conversations.Clear();
			if (clearSelected)
			{
				_selectedConversations.Clear();
				DelegateHelper.Fire(SelectedConversationsChanged,
					this, new IntEventArgs(_selectedConversations.Count));
			}
			DelegateHelper.Fire(
				ConversationsNumberChanged, this, new IntEventArgs(_conversations.Count));
			NotifyDataSetChanged();
		}

		/// <summary>
		///     Get the message conversation participants string within the name view of item and display
		///     proper amount of users
		/// </summary>
		public static string GetDisplayNameStringToFitView(
			TextView textView, ref List<string> displayNames, int totalUsersCount)
		{
			// Space available for text, excluding horizontal padding. It is 0 before the view has
			// been measured, which drives the loop down to one name.
			var textViewWidth = textView.MeasuredWidth - textView.PaddingLeft - textView.PaddingRight;
			string formatedNames;
			var displayString = string.Empty;

			// Each pass drops the last name until the text fits or one name is left. Example:
			// names Ann, Bob, Cy with a total of 3. If the text for all three is too wide, Cy is
			// removed; the two remaining names plus "+1" are then measured. The list is changed
			// through ref, so the caller keeps the shortened list. An empty list skips the loop
			// and returns an empty string.
			for (var index = displayNames.Count - 1; index >= 0; index--)
			{
				formatedNames = EventMessageHelper.GetUserDisplayNamesString(displayNames);
				// The total can exceed the name count when some group ids had no known user, so
				// the "+N" suffix also counts those.
				var removedUsersCount = totalUsersCount - displayNames.Count;

				if (removedUsersCount > 0)
				{
					displayString = formatedNames + TruncatedUsersSeparator + removedUsersCount;
				}
				else
				{
					displayString = formatedNames;
				}
					
				var displayStringLength = textView.Paint.MeasureText(displayString);

				// A single name is accepted even when too wide, so the loop always ends by this
				// branch.
				if (displayStringLength <= textViewWidth || displayNames.Count == 1)
				{
					// With nothing removed there is no suffix to keep, so a too-wide single name
					// is returned untrimmed.
					if (removedUsersCount <= 0)
					{
						break;
					}
					// Stops one character short of the full length, so at least one character of
					// the names survives the trimming.
					var numberOfIterationsToEllipsis = formatedNames.Length - 1;

					// Cuts one character per pass and appends an ellipsis before the suffix, e.g.
					// "Annabel+2" then "Annabe…+2", until it fits or the limit is reached.
					while (numberOfIterationsToEllipsis > 0 && displayStringLength > textViewWidth)
					{
						formatedNames = formatedNames.Substring(0, formatedNames.Length - 1);
						displayString = formatedNames + EllipsisCharacter + TruncatedUsersSeparator + removedUsersCount;
						displayStringLength = textView.Paint.MeasureText(displayString);
						numberOfIterationsToEllipsis--;
					}

					break;
				}

				displayNames.RemoveAt(index);
			}

			return displayString;
		}

		/// <summary>
		/// Called from Dispose; afterwards GetView returns recycled views without rebinding them.
		/// </summary>
		public void ClearViews()
		{
			foreach (var viewHolder in _viewHolders)
			{
				viewHolder.Dispose();
			}
			_viewHolders.Clear();
		}
		
		#region Overrides

		public override int Count => _conversations.Count;

		public override Java.Lang.Object GetItem(int position)
		{
			// Rows are read through GetConversationAt, not through this.
			return null;
		}

		public override long GetItemId(int position)
		{
			// Ids are positions, so they change when items are added or removed.
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			ConversationViewHolder viewHolder;
			var message = _conversations[position].Value;

			if (convertView == null)
			{
				viewHolder = new ConversationViewHolder();
				// The holder is created once per inflated row and found again through Tag on
				// reuse.
				convertView = _inflater.Inflate(Resource.Layout.ListLayoutConversation, null);
				viewHolder.StatusImage = convertView.FindViewById<ImageView>(Resource.Id.chatStatusImage);
				viewHolder.NameView = convertView.FindViewById<TextView>(Resource.Id.chatTitle);
				viewHolder.MessageView = convertView.FindViewById<TextView>(Resource.Id.conversationMessage);
				viewHolder.TimeView = convertView.FindViewById<TextView>(Resource.Id.conversationTimeText);
				convertView.Tag = viewHolder;
				_viewHolders.Add(viewHolder);
			}
			else
			{
				// After ClearViews a recycled row is returned as is, keeping its previous content.
				if (_viewHolders.Count == 0) return convertView;
				viewHolder = (ConversationViewHolder) convertView.Tag;
			}

			// get message text
			if (string.IsNullOrEmpty(message.Message) &&
				message.ContentType == MessageContentTypes.ProviderNote)
			{
				// An empty provider note shows a fixed notification text instead of a blank line.
				viewHolder.MessageView.Text = AppResx.ProviderNoteNewNotificationText;
			}
			else
			{
				viewHolder.MessageView.Text = message.Message;
			}

			// The timestamp is converted to device local time before formatting.
			viewHolder.TimeView.Text = EventMessageHelper.GetFormatedTimeStringWithDay(
				message.DateTime.ToLocalTime().DateTime,
				_currentCulture,
				_isMilitaryTime);

			// bold font for unread conversations
			if (message.SenderId == _currentUserId || message.Status == MessageStatuses.Read)
			{
				viewHolder.MessageView.SetTypeface(null, TypefaceStyle.Normal);
				viewHolder.TimeView.SetTypeface(null, TypefaceStyle.Normal);
				viewHolder.MessageView.SetTextColor(new Color(ContextCompat.GetColor(_context, Resource.Color.colorThemeDark)));
				viewHolder.TimeView.SetTextColor(new Color(ContextCompat.GetColor(_context, Resource.Color.colorThemeDark)));
			}
			else
			{
				viewHolder.MessageView.SetTypeface(null, TypefaceStyle.Bold);
				viewHolder.TimeView.SetTypeface(null, TypefaceStyle.Bold);
				viewHolder.MessageView.SetTextColor(new Color(ContextCompat.GetColor(_context, Resource.Color.colorBlue5)));
				viewHolder.TimeView.SetTextColor(new Color(ContextCompat.GetColor(_context, Resource.Color.colorBlue5)));
			}

			// More than one id gets the group icon; exactly one known user gets a presence colour;
			// anything else gets grey.
			var conversationGoup = EventMessageHelper.GetConversationGroup(message, false);

			// status indicators
			if (conversationGoup.Count > 1)
			{
				// group conversation
				viewHolder.StatusImage.SetImageResource(Resource.Drawable.ic_group_chat);
			}
			else if ((conversationGoup.Count == 1) && (_usersInConversation.TryGetValue(conversationGoup[0], out var user)))
			{
				if (user.IsConnected)
				{
					// Connected users show green when Free, blue when Occupied and grey for any
					// other status.
					switch (user.UserStatus)
					{
						case UserStatuses.Free:
							viewHolder.StatusImage.SetImageResource(Resource.Drawable.ic_light_green);
							
							break;
						case UserStatuses.Occupied:
							viewHolder.StatusImage.SetImageResource(Resource.Drawable.ic_light_blue);
							
							break;
						default:
							viewHolder.StatusImage.SetImageResource(Resource.Drawable.ic_light_grey);
							
							break;
					}
					
				}
				else
				{
					viewHolder.StatusImage.SetImageResource(Resource.Drawable.ic_light_grey);
				}
			}
			else
			{
				viewHolder.StatusImage.SetImageResource(Resource.Drawable.ic_light_grey);
			}

			// fit user display names to destination view
			var displayNamesInConversation = new List<string>();
			// Ids missing from the user map are skipped, so this list may be shorter than the
			// group.
			foreach (var eventUserId in conversationGoup)
			{
				if (_usersInConversation.TryGetValue(eventUserId, out var eventUser))
					displayNamesInConversation.Add(eventUser.DisplayName);
			}

			// sort String alphabetically, but put the special character in the end
			displayNamesInConversation.Sort(new AlphaNumericComparer<string>(true));

			// The property setter calls RemoveView on the previous listener, so a recycled row
			// drops the name callback bound for its old conversation. The captured list is
			// shortened by ref on each call, so later calls start from the trimmed names.
			viewHolder.GlobalLayoutListener = new ViewGlobalLayoutListener(viewHolder.NameView, () =>
			{
				if (displayNamesInConversation.Count != 0)
				{
					viewHolder.NameView.Text =
						GetDisplayNameStringToFitView(viewHolder.NameView, ref displayNamesInConversation,
							conversationGoup.Count);
				}
				else
				{
					viewHolder.NameView.Text = AppResx.ConversationFragmentUnknownUser;
				}
			});

			viewHolder.NameView.ViewTreeObserver.AddOnPreDrawListener(viewHolder.GlobalLayoutListener);

			return convertView;
		}

		#endregion
	}

	/// <summary>
	/// Derives from Java.Lang.Object so it can be stored in View.Tag.
	/// </summary>
	public class ConversationViewHolder : Java.Lang.Object
	{
		public EventHandler ClickHandler
		{
			get => _clickHandler;
			set => _clickHandler = value;
		}

		public TextView NameView
		{
			get => _nameView;
			set => _nameView = value;
		}

		public TextView MessageView
		{
			get => _messageView;
			set => _messageView = value;
		}

		public TextView TimeView
		{
			get => _timeView;
			set => _timeView = value;
		}

		public ImageView StatusImage
		{
			get => _statusImage;
			set => _statusImage = value;
		}


		/// <summary>
		/// Replacing the listener detaches the old one first.
		/// </summary>
		public ViewGlobalLayoutListener GlobalLayoutListener
		{
			get => _globalLayoutListener;
			set
			{
				if (_globalLayoutListener != null)
				{
					_globalLayoutListener.RemoveView();
				}
				_globalLayoutListener = value;
			}
		}

		private EventHandler _clickHandler;
		private TextView _nameView;
		private TextView _messageView;
		private TextView _timeView;
		private ImageView _statusImage;
		private ViewGlobalLayoutListener _globalLayoutListener;
		private bool _isDisposed;

		/// <summary>
		/// Detaches the name listener before disposing the wrapped views; _isDisposed makes this
		/// run once.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (_globalLayoutListener != null)
				{
					_globalLayoutListener.RemoveView();
					_globalLayoutListener = null;
				}

				_nameView.Dispose();
				_messageView.Dispose();
				_timeView.Dispose();
				_statusImage.Dispose();
				_clickHandler = null;
				_isDisposed = true;
			}

			base.Dispose(disposing);
		}
	}
}
