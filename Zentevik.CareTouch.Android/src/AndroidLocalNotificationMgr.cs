/*
 * Shows missed chat messages, events and lab results as grouped Android notifications and turns
 * taps and swipes on them back into app navigation and updates to the missed-item lists. The three
 * Update methods are called with the full list of missed items plus the newly arrived ones. Each
 * cancels notifications whose item is no longer missed, posts or replaces one notification per new
 * item, and then reposts a group summary. Every notification carries broadcast PendingIntents
 * whose actions match the six receivers registered in the constructor. Those receivers prune the
 * base class's missed lists under its locks, or open the main activity on the right screen. The
 * shared counter _availableNotificationId supplies both notification ids and PendingIntent request
 * codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using CareEvent.EventCommunication.Model;
using Newtonsoft.Json;
using Zentevik.CareTouch.Android.Imprivata;
using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.Platform.Android;

namespace Zentevik.CareTouch.Android
{
  public class AndroidLocalNotificationMgr : BaseLocalNotificationManager
  {
    /// <summary>
    /// Channel ids are used from Android O on. Event notifications post to a silent channel, while
    /// chats and labs post to the default-sound channel created in the constructor.
    /// </summary>
    private const string LocalNotificationChannelId = "LocalNotificationMgr.LocalNotificationChannelId";
    private const string EventNotificationChannelId = "LocalNotificationMgr.EventNotificationChannelId";

    //Notification grouping to get rid of default message notification behavior of combining all msg's when 3 or more are active.
    //https://developer.android.com/training/notify-user/build-notification#SimpleNotification
    private const string ChatMessageNotificationGroup = "AndroidLocalNotificationMgr.ChatMessageNotificationGroup";
    /// <summary>
    /// Each category gets its own group key, so Android bundles chats, events and labs separately,
    /// each under its own summary notification.
    /// </summary>
    private const string EventNotificationGroup = "AndroidLocalNotificationMgr.EventNotificationGroup";
    private const string LabsNotificationGroup = "AndroidLocalNotificationMgr.LabsNotificationGroup";

    /// <summary>
    /// These fixed codes sit below the counter's start of 100, so generated ids never collide with
    /// them. Codes 3 to 5 are the notification ids of the three group summaries, so reposting a
    /// summary replaces the previous one.
    /// </summary>
    public const int CommunicationServiceCode = 1;
    public const int StartServiceRequestCode = 2;
    public const int ChatMessageNotificationSummaryCode = 3;
    public const int EventsNotificationSummaryCode = 4;
    public const int LabsNotificationSummaryCode = 5;
    /// <summary>
    /// One receiver per broadcast action, registered in the constructor and unregistered in
    /// Dispose. Deleted receivers fire when a notification is swiped away, and clicked receivers
    /// fire when it is tapped.
    /// </summary>
    private readonly BroadcastReceiverEx _notificationDeletedReceiver = new BroadcastReceiverEx();
    private readonly BroadcastReceiverEx _notificationClickedReceiver = new BroadcastReceiverEx();
    private readonly BroadcastReceiverEx _notificationLabsDeletedReceiver = new BroadcastReceiverEx();
    private readonly BroadcastReceiverEx _notificationLabsClickedReceiver = new BroadcastReceiverEx();
    private readonly BroadcastReceiverEx _notificationEventsDeletedReceiver = new BroadcastReceiverEx();
    private readonly BroadcastReceiverEx _notificationEventsClickedReceiver = new BroadcastReceiverEx();

    /// <summary>
    /// Every value is taken through Interlocked.Increment, so the first id handed out is 101. One
    /// chat update with one new conversation uses 101 and 102 for its PendingIntents, 103 for the
    /// notification, and 104 and 105 for the summary's PendingIntents.
    /// </summary>
    private int _availableNotificationId = 100;

    /// <summary>
    /// These maps link a conversation or event id to the notification id posted for it. A later
    /// update for the same key reuses that id, so Android replaces the notification instead of
    /// adding a second one. The maps are also how stale notifications are found and cancelled.
    /// </summary>
    private readonly Dictionary<Guid, int> _usedChatMsgNotificationIds = new Dictionary<Guid, int>();
    private readonly Dictionary<Guid, int> _usedEventNotificationIds = new Dictionary<Guid, int>();
    private readonly Dictionary<Guid, int> _usedLabNotificationIds = new Dictionary<Guid, int>();

    public AndroidLocalNotificationMgr()
    {
      // Receivers are registered on the application context, so they keep working for as long as
      // this object lives and has not been disposed. The action strings must match the ones the
      // Update methods put in their PendingIntents exactly.
      _notificationDeletedReceiver.RegisterReceiver(Application.Context, new IntentFilter("EventCommunicationService.TextMessageNotificationCleared"), OnTextMessageNotificationCleared);
      _notificationClickedReceiver.RegisterReceiver(Application.Context, new IntentFilter("EventCommunicationService.DisplayMissedTextMessages"), OnDisplayMissedTextMessages);

      _notificationEventsDeletedReceiver.RegisterReceiver(Application.Context, new IntentFilter("EventCommunicationService.EventsNotificationCleared"), OnEventsNotificationCleared);
      _notificationEventsClickedReceiver.RegisterReceiver(Application.Context, new IntentFilter("EventCommunicationService.DisplayMissedEvents"), OnDisplayMissedEvents);

      _notificationLabsDeletedReceiver.RegisterReceiver(Application.Context, new IntentFilter("EventCommunicationService.LabResultNotificationCleared"), OnLabsNotificationCleared);
      _notificationLabsClickedReceiver.RegisterReceiver(Application.Context, new IntentFilter("EventCommunicationService.DisplayMissedLabResults"), OnDisplayMissedLabs);

      // Notification channels exist only from API 26. On older versions the per-notification
      // defaults, vibration and priority set in the Update methods decide the alert behaviour
      // instead.
      if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
      {
        var notificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

        var eventChannel = new NotificationChannel(EventNotificationChannelId, Business.Resources.Resx.AppResx.EventCommunicationEventNotificationsChannelName, NotificationImportance.High);
        // A null sound and an empty vibration pattern make the event channel silent and still. Its
        // High importance still lets notifications pop up.
        eventChannel.SetSound(null, null);
        eventChannel.SetVibrationPattern(new long[0]);
        notificationManager.CreateNotificationChannel(eventChannel);

        var channel = new NotificationChannel(LocalNotificationChannelId, Business.Resources.Resx.AppResx.EventCommunicationLocalNotificationsChannelName, NotificationImportance.High);
        notificationManager.CreateNotificationChannel(channel);
      }
    }

    /// <summary>
    /// Handles a swipe-away of a chat notification. A per-conversation notification carries its
    /// conversation id as 16 Guid bytes, so only that conversation is dropped from the missed list.
    /// The summary's delete intent carries no extras, so dismissing the whole group clears every
    /// missed conversation.
    /// </summary>
    private void OnTextMessageNotificationCleared(Intent intent)
    {
      // The lock is the base class's, shared with other code that changes
      // MissedTextMessageConversations.
      lock (MissedTextMessageConversationsLock)
      {
        if (intent.Extras != null)
        {
          var conversationIdValues = intent.Extras.GetByteArray(ConversationFragment.ConversationIdKey);
          if (conversationIdValues != null)
          {
            var conversationId = new Guid(conversationIdValues);
            MissedTextMessageConversations.RemoveAll(x => x.ConversationId == conversationId);
            // Returning here skips the Clear below. Only a delete intent with no conversation id
            // wipes the whole list.
            return;
          }
        }
        MissedTextMessageConversations.Clear();
      }
    }

    /// <summary>
    /// Handles a tap on a chat notification or on its summary. The summary includes a conversation
    /// id only when exactly one conversation is missed, so with several conversations
    /// SpecificItemToDisplay stays unset and the conversation screen opens without a specific item.
    /// </summary>
    private void OnDisplayMissedTextMessages(Intent intent)
    {
      NavigateToScreenSettings settings = new NavigateToScreenSettings()
      {
        Screen = ApplicationScreens.ConversationDisplay
      };

      byte[] conversationIdValues = intent.GetByteArrayExtra(ConversationFragment.ConversationIdKey);
      if (conversationIdValues != null)
        settings.SpecificItemToDisplay = new Guid(conversationIdValues);

      Intent appIntent = CreateOpenCareAssistIntent(settings);
      Application.Context.StartActivity(appIntent);

      // Runs after the activity start is requested, passing the same id that went into the
      // navigation settings.
      ClearLocalNotification(LocalNotificationTypes.MissedMessageNotification, settings.SpecificItemToDisplay);
    }

    /// <summary>
    /// Same pattern as the chat handler. An event notification's delete intent holds the event Guid
    /// bytes, while the summary's delete intent holds nothing, so dismissing the summary clears all
    /// missed events.
    /// </summary>
    private void OnEventsNotificationCleared(Intent intent)
    {
      lock (MissedEventsNotificationLock)
      {
        if (intent.Extras != null)
        {
          var eventId = intent.Extras.GetByteArray("MainNavigationActivity.DisplaySpecificItem");
          if (eventId != null)
          {
            var eventGuid = new Guid(eventId);
            MissedEventNotifications.RemoveAll(x => x.EventId == eventGuid);
            return;
          }
        }
        MissedEventNotifications.Clear();
      }
    }

    /// <summary>
    /// Unlike the delete path, a tap carries the whole MissedEventNotification as JSON, and only
    /// its EventId is used to pick the item. A summary tap with more than one missed event has no
    /// extra and opens the events screen without a specific item.
    /// </summary>
    private void OnDisplayMissedEvents(Intent intent)
    {
      NavigateToScreenSettings settings = new NavigateToScreenSettings()
      {
        Screen = ApplicationScreens.EventsDisplay,
        IsSelectedByUser = true
      };

      string serializedMissedEvent = intent.GetStringExtra(IntentKeys.JsonSerializedArguments);
      if (!string.IsNullOrEmpty(serializedMissedEvent))
      {
        MissedEventNotification eventNotification = JsonConvert.DeserializeObject<MissedEventNotification>(serializedMissedEvent);
        settings.SpecificItemToDisplay = eventNotification.EventId;
      }

      Intent appIntent = CreateOpenCareAssistIntent(settings);
      Application.Context.StartActivity(appIntent);

      ClearLocalNotification(LocalNotificationTypes.MissedEventNotification, settings.SpecificItemToDisplay);
    }

    /// <summary>
    /// The lab list holds MissedEventNotification items too, so the same
    /// "MainNavigationActivity.DisplaySpecificItem" key and EventId match are used as for events,
    /// under the lab lock.
    /// </summary>
    private void OnLabsNotificationCleared(Intent intent)
    {
      lock (MissedLabsNotificationLock)
      {
        if (intent.Extras != null)
        {
          var eventId = intent.Extras.GetByteArray("MainNavigationActivity.DisplaySpecificItem");
          if (eventId != null)
          {
            var eventGuid = new Guid(eventId);
            MissedLabNotifications.RemoveAll(x => x.EventId == eventGuid);
            return;
          }
        }

        MissedLabNotifications.Clear();
      }
    }

    /// <summary>
    /// Reads the same JSON payload as the event handler, because lab notifications are serialized
    /// from MissedEventNotification as well, and opens the labs screen.
    /// </summary>
    private void OnDisplayMissedLabs(Intent intent)
    {
      NavigateToScreenSettings settings = new NavigateToScreenSettings()
      {
        Screen = ApplicationScreens.LabsDisplay,
        IsSelectedByUser = true
      };

      string serializedMissedEvent = intent.GetStringExtra(IntentKeys.JsonSerializedArguments);
      if (!string.IsNullOrEmpty(serializedMissedEvent))
      {
        MissedEventNotification eventNotification = JsonConvert.DeserializeObject<MissedEventNotification>(serializedMissedEvent);
        settings.SpecificItemToDisplay = eventNotification.EventId;
      }

      Intent appIntent = CreateOpenCareAssistIntent(settings);
      Application.Context.StartActivity(appIntent);

      ClearLocalNotification(LocalNotificationTypes.MissedLabResultNotification, settings.SpecificItemToDisplay);
    }

    /// <summary>
    /// Builds the intent that starts CareTouchMainActivity with the navigation settings serialized
    /// as JSON. The server settings decide whether the keyguard may be dismissed. When it may, an
    /// Imprivata critical notification session is opened before the activity launches.
    /// </summary>
    private Intent CreateOpenCareAssistIntent(NavigateToScreenSettings settings)
    {
      Intent openCareAssistIntent = new Intent(Application.Context, typeof(CareTouchMainActivity));

      // This changes the caller's settings object, so the flag is serialized together with the
      // screen and item chosen by the caller.
      settings.DismissKeygaurd = EventMessageHelper.IsBypassLockScreen(CareTouchProvider.Instance.GetServerSettings());
      if (settings.DismissKeygaurd)
      {
        ImprivataApi.Instance.OpenCriticalNotificationSession();
      }

      openCareAssistIntent.PutExtra(IntentKeys.JsonSerializedArguments, JsonConvert.SerializeObject(settings));
      // NewTask is needed because the activity is started from the application context rather than
      // from an activity. The other flags bring an existing task forward instead of stacking a new
      // one.
      openCareAssistIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.BroughtToFront | ActivityFlags.ResetTaskIfNeeded | ActivityFlags.FromBackground);
      return openCareAssistIntent;
    }

    /// <summary>
    /// Syncs what is on screen with totalMissedChatNotifications, and alerts only for conversations
    /// that appear in newNotifications. Conversations already shown and absent from
    /// newNotifications keep their current notification untouched. The summary is rebuilt on every
    /// call with at least one missed message.
    /// </summary>
    public override void UpdateDisplayedChatNotifications(List<MissedChatNotification> totalMissedChatNotifications,
      List<MissedChatNotification> newNotifications)
    {
      NotificationManagerCompat notificationManagerCompat = NotificationManagerCompat.From(Application.Context);

      // With nothing missed, every tracked notification and the summary are cancelled. The id map
      // itself is left as it is.
      if (totalMissedChatNotifications.Count == 0)
      {
        //Make sure to clear all notifications that are still on screen.
        foreach (int usedNotificationId in _usedChatMsgNotificationIds.Values)
        {
          notificationManagerCompat.Cancel(usedNotificationId);
        }
        notificationManagerCompat.Cancel(ChatMessageNotificationSummaryCode);
        return;
      }

      // GroupBy is lazy, so this sequence is grouped again each time it is enumerated, both here
      // and in the Count() further down.
      var totalMsgPerConversation = totalMissedChatNotifications.GroupBy(x => x.ConversationId);
      // Start from a copy of every tracked conversation and remove the ones that still have missed
      // messages. What is left has been read. Example: tracked {A:103, B:107} and missed messages
      // only for B leaves A, so notification 103 is cancelled and A is untracked.
      var notificationsToClear = new Dictionary<Guid, int>(_usedChatMsgNotificationIds);

      //figure out what chats are read and remove them.
      foreach (var grouping in totalMsgPerConversation)
        notificationsToClear.Remove(grouping.Key);

      // Iterating the copy allows entries to be removed from the real map inside the loop.
      foreach (KeyValuePair<Guid, int> notificationPair in notificationsToClear)
      {
        _usedChatMsgNotificationIds.Remove(notificationPair.Key);
        notificationManagerCompat.Cancel(notificationPair.Value);
      }

      //if we have any new notifications then we need to display some.
      var newGroupedMessages = newNotifications.GroupBy(x => x.ConversationId);
      foreach (IGrouping<Guid, MissedChatNotification> grouping in newGroupedMessages)
      {
        // The last new message in each conversation supplies the title, text and sender. The
        // messaging style still lists every missed message of that conversation from the full
        // list, not just the new ones.
        MissedChatNotification newMissedNotificationInGroup = grouping.Last();
        var allConversationMsg = totalMissedChatNotifications.Where(x => x.ConversationId == newMissedNotificationInGroup.ConversationId);
        // More than two people, meaning the user plus at least two others, marks a group chat and
        // adds the group name as the conversation title.
        bool isGroupConversation = newMissedNotificationInGroup.NumberOfPeople > 2;

        Intent missedMessageIntent = new Intent("EventCommunicationService.DisplayMissedTextMessages");
        missedMessageIntent.PutExtra(ConversationFragment.ConversationIdKey, newMissedNotificationInGroup.ConversationId.ToByteArray());

        // Each PendingIntent gets a fresh request code. Android treats PendingIntents with the
        // same action and request code as one regardless of extras, so a shared code would let one
        // conversation's intent carry another conversation's id.
        PendingIntent missedMessagePendingIntent = PendingIntent.GetBroadcast(Application.Context,
          Interlocked.Increment(ref _availableNotificationId),
          missedMessageIntent,
          PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);

        var notificationClearedIntent = new Intent("EventCommunicationService.TextMessageNotificationCleared");
        notificationClearedIntent.PutExtra(ConversationFragment.ConversationIdKey, newMissedNotificationInGroup.ConversationId.ToByteArray());
        PendingIntent notificationClearedPendingIntent = PendingIntent.GetBroadcast(Application.Context,
          Interlocked.Increment(ref _availableNotificationId),
          notificationClearedIntent,
          PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);

        var messageStyle = new NotificationCompat.MessagingStyle(newMissedNotificationInGroup.Sender);
        messageStyle.SetGroupConversation(isGroupConversation);

        if (isGroupConversation)
          messageStyle.SetConversationTitle(newMissedNotificationInGroup.GroupName);

        foreach (MissedChatNotification missedMessageForLoop in allConversationMsg)
          messageStyle.Messages.Add(new NotificationCompat.MessagingStyle.Message(missedMessageForLoop.Message, missedMessageForLoop.Time, missedMessageForLoop.Sender));

        var notificationBuilder = new NotificationCompat.Builder(Application.Context, LocalNotificationChannelId);
        notificationBuilder.SetDeleteIntent(notificationClearedPendingIntent);
        notificationBuilder.SetContentIntent(missedMessagePendingIntent);
        notificationBuilder.SetContentTitle(newMissedNotificationInGroup.Sender);
        notificationBuilder.SetContentText(newMissedNotificationInGroup.Message);
        notificationBuilder.SetSmallIcon(Resource.Drawable.logo);
        notificationBuilder.SetCategory(NotificationCompat.CategoryMessage);
        notificationBuilder.SetGroup(ChatMessageNotificationGroup);
        notificationBuilder.SetStyle(messageStyle);
        notificationBuilder.SetDefaults((int)NotificationDefaults.All);
        notificationBuilder.SetPriority((int)NotificationPriority.High);
        // allConversationMsg is a deferred Where query, so Count() walks
        // totalMissedChatNotifications again. The result is the number of missed messages in this
        // conversation.
        notificationBuilder.SetNumber(allConversationMsg.Count());

        // Reuse the conversation's notification id when it already exists, so Notify replaces that
        // notification in place. Otherwise take a new id from the counter and remember it.
        if (_usedChatMsgNotificationIds.TryGetValue(newMissedNotificationInGroup.ConversationId, out int notificationId) == false)
        {
          notificationId = Interlocked.Increment(ref _availableNotificationId);
          _usedChatMsgNotificationIds.Add(newMissedNotificationInGroup.ConversationId, notificationId);
        }

        notificationManagerCompat.Notify(notificationId, notificationBuilder.Build());
      }

      // LastOrDefault can only return null here if the list holds null items, because the empty
      // case already returned.
      MissedChatNotification lastMissedMessage = totalMissedChatNotifications.LastOrDefault();
      if (lastMissedMessage != null)
      {
        Intent missedMessageIntent = new Intent("EventCommunicationService.DisplayMissedTextMessages");
        // Only with a single missed conversation can the summary open a specific chat. With
        // several, the tap broadcast has no id and the handler opens the screen without a specific
        // item.
        if (totalMsgPerConversation.Count() == 1)
          missedMessageIntent.PutExtra(ConversationFragment.ConversationIdKey, lastMissedMessage.ConversationId.ToByteArray());

        PendingIntent missedMessagePendingIntent = PendingIntent.GetBroadcast(Application.Context,
          Interlocked.Increment(ref _availableNotificationId),
          missedMessageIntent,
          PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);

        // This summary delete intent deliberately has no conversation id, which makes
        // OnTextMessageNotificationCleared clear every missed conversation.
        var notificationClearedIntent = new Intent("EventCommunicationService.TextMessageNotificationCleared");
        PendingIntent notificationClearedPendingIntent = PendingIntent.GetBroadcast(Application.Context,
          Interlocked.Increment(ref _availableNotificationId),
          notificationClearedIntent,
          PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);

        var builder = new NotificationCompat.Builder(Application.Context, EventNotificationChannelId);
        builder.SetDeleteIntent(notificationClearedPendingIntent);
        builder.SetContentIntent(missedMessagePendingIntent);
        builder.SetContentTitle(lastMissedMessage.Sender);
        builder.SetContentText(lastMissedMessage.Message);
        builder.SetSmallIcon(Resource.Drawable.logo);
        builder.SetCategory(NotificationCompat.CategoryMessage);
        builder.SetGroup(ChatMessageNotificationGroup);
        builder.SetGroupSummary(true);

        // The badge count is the total number of missed messages across all conversations. It is
        // set only when there is more than one.
        if (totalMissedChatNotifications.Count > 1)
          builder.SetNumber(totalMissedChatNotifications.Count);

        // Before Android N, child notifications are not shown as a bundle, so the summary itself
        // alerts when something new arrived. From N on, the children alert and the summary stays
        // silent to avoid a second sound.
        if (newNotifications.Count > 0 && Build.VERSION.SdkInt < BuildVersionCodes.N)
        {
          builder.SetDefaults((int)NotificationDefaults.All);
          builder.SetPriority((int)NotificationPriority.High);
        }
        else
        {
          builder.SetNotificationSilent();
        }

        notificationManagerCompat.Notify(ChatMessageNotificationSummaryCode, builder.Build());
      }
    }

    /// <summary>
    /// Works like the chat update, but keyed per event rather than per conversation. Every item in
    /// newNotifications gets its own notification on the silent event channel, with alarm category
    /// and max priority.
    /// </summary>
    public override void UpdateDisplayedEventNotifications(List<MissedEventNotification> allMissedEventNotifications, List<MissedEventNotification> newNotifications)
    {
      NotificationManagerCompat notificationManagerCompat = NotificationManagerCompat.From(Application.Context);

      if (allMissedEventNotifications.Count == 0)
      {
        //Make sure to clear all notifications that are still on screen.
        foreach (int usedNotificationId in _usedEventNotificationIds.Values)
        {
          notificationManagerCompat.Cancel(usedNotificationId);
        }
        notificationManagerCompat.Cancel(EventsNotificationSummaryCode);
        return;
      }

      // Events still in the missed list are removed from a copy of the tracked ids. The ids that
      // remain belong to events no longer missed and are cancelled and untracked.
      var notificationsToClear = new Dictionary<Guid, int>(_usedEventNotificationIds);

      //figure out what chats are read and remove them.
      foreach (MissedEventNotification singleNotification in allMissedEventNotifications)
        notificationsToClear.Remove(singleNotification.EventId);

      foreach (KeyValuePair<Guid, int> notificationPair in notificationsToClear)
      {
        _usedEventNotificationIds.Remove(notificationPair.Key);
        notificationManagerCompat.Cancel(notificationPair.Value);
      }

      foreach (MissedEventNotification newEventNotification in newNotifications)
      {
        Intent missedEventsIntent = new Intent("EventCommunicationService.DisplayMissedEvents");
        // The whole notification is serialized into the tap intent, and OnDisplayMissedEvents
        // reads its EventId back from it.
        missedEventsIntent.PutExtra(IntentKeys.JsonSerializedArguments, JsonConvert.SerializeObject(newEventNotification));

        PendingIntent missedEventsPendingIntent = PendingIntent.GetBroadcast(Application.Context, Interlocked.Increment(ref _availableNotificationId), missedEventsIntent,
          PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);

        Intent notificationClearedIntent = new Intent("EventCommunicationService.EventsNotificationCleared");
        // The delete intent carries only the event id bytes, which OnEventsNotificationCleared
        // uses to remove that one event.
        notificationClearedIntent.PutExtra("MainNavigationActivity.DisplaySpecificItem", newEventNotification.EventId.ToByteArray());
        PendingIntent notificationClearedPendingIntent = PendingIntent.GetBroadcast(Application.Context, Interlocked.Increment(ref _availableNotificationId), notificationClearedIntent,
          PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);

        var builder = new NotificationCompat.Builder(Application.Context, EventNotificationChannelId);
        builder.SetDeleteIntent(notificationClearedPendingIntent);
        builder.SetContentIntent(missedEventsPendingIntent);
        builder.SetContentTitle(newEventNotification.Title);
        builder.SetContentText(newEventNotification.Content);
        builder.SetWhen(newEventNotification.Time);
        builder.SetDefaults((int)NotificationDefaults.Lights);
        // A single zero-length entry gives a vibration pattern with no vibration, so devices
        // without channels do not vibrate either. Lights stay on through SetDefaults.
        builder.SetVibrate(new long[] { 0 });
        builder.SetPriority((int)NotificationPriority.Max);
        builder.SetSmallIcon(Resource.Drawable.support_cross_color);
        builder.SetCategory(NotificationCompat.CategoryAlarm);
        builder.SetGroup(EventNotificationGroup);

        // Large icon choice: message events always get the patient message icon. Other kinds use
        // the severity image when GetSeverityImageResource returns non-zero. With a zero image,
        // request events fall back to the patient message icon and any other kind gets no large
        // icon.
        if (newEventNotification.Kind == EventKinds.Message)
          builder.SetLargeIcon(ResourceHelper.GetBitmapFromVectorDrawable(Resource.Drawable.patient_message));
        else
        {
          int severityImage = ResourceHelper.GetSeverityImageResource(newEventNotification.Severity, true);
          if (severityImage != 0)
            builder.SetLargeIcon(ResourceHelper.GetBitmapFromVectorDrawable(severityImage));
          else if (newEventNotification.Kind == EventKinds.Request)
            builder.SetLargeIcon(ResourceHelper.GetBitmapFromVectorDrawable(Resource.Drawable.patient_message));
        }

        // Keeps one notification id per event, so a repeated event replaces its earlier
        // notification instead of stacking.
        if (_usedEventNotificationIds.TryGetValue(newEventNotification.EventId, out int notificationId) == false)
        {
          notificationId = Interlocked.Increment(ref _availableNotificationId);
          _usedEventNotificationIds.Add(newEventNotification.EventId, notificationId);
        }

        notificationManagerCompat.Notify(notificationId, builder.Build());
      }

      MissedEventNotification lastMissedEvent = allMissedEventNotifications.LastOrDefault();
      if (lastMissedEvent != null)
      {
        Intent missedEventsIntent = new Intent("EventCommunicationService.DisplayMissedEvents");
        // The summary tap opens a specific event only when exactly one event is missed. Otherwise
        // the intent has no payload and the events screen opens unfiltered.
        if (allMissedEventNotifications.Count == 1)
          missedEventsIntent.PutExtra(IntentKeys.JsonSerializedArguments, JsonConvert.SerializeObject(lastMissedEvent));

        // The summary uses fixed request codes 8 and 0 with CancelCurrent, so each rebuild
        // replaces the previous summary intents. The lab summary uses the same codes but different
        // actions, so the two stay distinct PendingIntents.
        PendingIntent missedEventsPendingIntent = PendingIntent.GetBroadcast(Application.Context, 8, missedEventsIntent,
          PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);

        Intent notificationClearedIntent = new Intent("EventCommunicationService.EventsNotificationCleared");
        PendingIntent notificationClearedPendingIntent = PendingIntent.GetBroadcast(Application.Context, 0, notificationClearedIntent, PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);

        var builder = new NotificationCompat.Builder(Application.Context, EventNotificationChannelId);
        builder.SetDeleteIntent(notificationClearedPendingIntent);
        builder.SetContentIntent(missedEventsPendingIntent);
        builder.SetContentTitle(lastMissedEvent.Title);
        builder.SetContentText(lastMissedEvent.Content);
        builder.SetWhen(lastMissedEvent.Time);
        builder.SetSmallIcon(Resource.Drawable.support_cross_color);
        builder.SetCategory(NotificationCompat.CategoryAlarm);
        builder.SetGroup(EventNotificationGroup);
        builder.SetGroupSummary(true);

        if (allMissedEventNotifications.Count > 1)
          builder.SetNumber(allMissedEventNotifications.Count);

        // Same pre-N rule as chats. When the summary does alert, it copies the children's
        // lights-only, no-vibration, max-priority settings.
        if (newNotifications.Count > 0 && Build.VERSION.SdkInt < BuildVersionCodes.N)
        {
          builder.SetDefaults((int)NotificationDefaults.Lights);
          builder.SetVibrate(new long[] { 0 });
          builder.SetPriority((int)NotificationPriority.Max);
        }
        else
        {
          builder.SetNotificationSilent();
        }

        notificationManagerCompat.Notify(EventsNotificationSummaryCode, builder.Build());
      }
    }

    /// <summary>
    /// Mirrors the event update for lab results, using the lab id map, the lab group and the lab
    /// actions. Unlike events, lab notifications post to the local channel with full defaults, so
    /// they make sound.
    /// </summary>
    public override void UpdateDisplayedLabNotifications(List<MissedEventNotification> allMisseLabNotifications, List<MissedEventNotification> newNotifications)
    {
      NotificationManagerCompat notificationManagerCompat = NotificationManagerCompat.From(Application.Context);

      if (allMisseLabNotifications.Count == 0)
      {
        //Make sure to clear all notifications that are still on screen.
        foreach (int usedNotificationId in _usedLabNotificationIds.Values)
        {
          notificationManagerCompat.Cancel(usedNotificationId);
        }
        notificationManagerCompat.Cancel(LabsNotificationSummaryCode);
        return;
      }

      // Lab ids still present in the missed list are kept, and the rest are cancelled and
      // untracked, as for events.
      var notificationsToClear = new Dictionary<Guid, int>(_usedLabNotificationIds);

      //figure out what chats are read and remove them.
      foreach (MissedEventNotification singleNotification in allMisseLabNotifications)
        notificationsToClear.Remove(singleNotification.EventId);

      foreach (KeyValuePair<Guid, int> notificationPair in notificationsToClear)
      {
        _usedLabNotificationIds.Remove(notificationPair.Key);
        notificationManagerCompat.Cancel(notificationPair.Value);
      }

      foreach (MissedEventNotification newLabNotification in newNotifications)
      {
        Intent missedLabsIntent = new Intent("EventCommunicationService.DisplayMissedLabResults");
        missedLabsIntent.PutExtra(IntentKeys.JsonSerializedArguments, JsonConvert.SerializeObject(newLabNotification));

        PendingIntent missedLabsPendingIntent = PendingIntent.GetBroadcast(Application.Context, Interlocked.Increment(ref _availableNotificationId), missedLabsIntent,
          PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);

        Intent notificationClearedIntent = new Intent("EventCommunicationService.LabResultNotificationCleared");
        notificationClearedIntent.PutExtra("MainNavigationActivity.DisplaySpecificItem", newLabNotification.EventId.ToByteArray());
        PendingIntent notificationClearedPendingIntent = PendingIntent.GetBroadcast(Application.Context, Interlocked.Increment(ref _availableNotificationId), notificationClearedIntent,
          PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);

        var builder = new NotificationCompat.Builder(Application.Context, LocalNotificationChannelId);
        builder.SetDeleteIntent(notificationClearedPendingIntent);
        builder.SetContentIntent(missedLabsPendingIntent);
        builder.SetContentTitle(newLabNotification.Title);
        builder.SetContentText(newLabNotification.Content);
        builder.SetWhen(newLabNotification.Time);
        builder.SetDefaults((int)NotificationDefaults.All);
        builder.SetPriority((int)NotificationPriority.High);
        builder.SetSmallIcon(Resource.Drawable.lab_icon);
        builder.SetCategory(NotificationCompat.CategoryAlarm);
        builder.SetGroup(LabsNotificationGroup);
        // Every lab notification gets the same large icon. There is no per-kind or severity choice
        // as there is for events.
        builder.SetLargeIcon(ResourceHelper.GetBitmapFromVectorDrawable(Resource.Drawable.labs_display));

        // A lab result that is already shown keeps its notification id, so the new content
        // replaces it.
        if (_usedLabNotificationIds.TryGetValue(newLabNotification.EventId, out int notificationId) == false)
        {
          notificationId = Interlocked.Increment(ref _availableNotificationId);
          _usedLabNotificationIds.Add(newLabNotification.EventId, notificationId);
        }

        notificationManagerCompat.Notify(notificationId, builder.Build());
      }

      MissedEventNotification lastMissedLab = allMisseLabNotifications.LastOrDefault();
      if (lastMissedLab != null)
      {
        Intent missedLabsIntent = new Intent("EventCommunicationService.DisplayMissedLabResults");
        // With a single missed lab result, the summary tap carries it so OnDisplayMissedLabs can
        // open that item directly.
        if (allMisseLabNotifications.Count == 1)
          missedLabsIntent.PutExtra(IntentKeys.JsonSerializedArguments, JsonConvert.SerializeObject(lastMissedLab));

        PendingIntent missedLabsPendingIntent = PendingIntent.GetBroadcast(Application.Context, 8, missedLabsIntent,
          PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);

        Intent notificationClearedIntent = new Intent("EventCommunicationService.LabResultNotificationCleared");
        // The summary delete intent has no extras, so dismissing the lab group makes
        // OnLabsNotificationCleared clear the whole lab list.
        PendingIntent notificationClearedPendingIntent = PendingIntent.GetBroadcast(Application.Context, 0, notificationClearedIntent, PendingIntentFlags.Immutable | PendingIntentFlags.CancelCurrent);

        var builder = new NotificationCompat.Builder(Application.Context, LocalNotificationChannelId);
        builder.SetDeleteIntent(notificationClearedPendingIntent);
        builder.SetContentIntent(missedLabsPendingIntent);
        builder.SetContentTitle(lastMissedLab.Title);
        builder.SetContentText(lastMissedLab.Content);
        builder.SetWhen(lastMissedLab.Time);
        builder.SetSmallIcon(Resource.Drawable.lab_icon);
        builder.SetCategory(NotificationCompat.CategoryAlarm);
        builder.SetGroup(LabsNotificationGroup);
        builder.SetGroupSummary(true);

        if (allMisseLabNotifications.Count > 1)
          builder.SetNumber(allMisseLabNotifications.Count);

        // The pre-N rule once more: the summary alerts only when new lab results arrived and
        // children cannot alert on their own.
        if (newNotifications.Count > 0 && Build.VERSION.SdkInt < BuildVersionCodes.N)
        {
          builder.SetDefaults((int)NotificationDefaults.All);
          builder.SetPriority((int)NotificationPriority.High);
        }
        else
        {
          builder.SetNotificationSilent();
        }

        notificationManagerCompat.Notify(LabsNotificationSummaryCode, builder.Build());
      }
    }

    /// <summary>
    /// Opens the events screen on the given event directly. IsSelectedByUser is left unset and no
    /// missed-notification list is touched.
    /// </summary>
    public override void DisplayEvent(EventInfo eventInfo)
    {
      NavigateToScreenSettings settings = new NavigateToScreenSettings()
      {
        Screen = ApplicationScreens.EventsDisplay,
        SpecificItemToDisplay = eventInfo.EventId
      };

      Intent appIntent = CreateOpenCareAssistIntent(settings);
      Application.Context.StartActivity(appIntent);
    }

    /// <summary>
    /// On Android the synced events are left unchanged.
    /// </summary>
    public override void FilterSyncedEvents(ref EventInfoList newSyncedEvents)
    {
    }

    /// <summary>
    /// On Android the synced chat messages are left unchanged.
    /// </summary>
    public override void FilterSyncedChatMessages(ref ChatMessageList newSyncedMessages)
    {
    }

    /// <summary>
    /// Receivers are unregistered from the same application context they were registered on, and
    /// only then disposed. After this no notification tap or swipe reaches this object.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _notificationDeletedReceiver.UnregisterReceiver(Application.Context);
        _notificationClickedReceiver.UnregisterReceiver(Application.Context);
        _notificationLabsDeletedReceiver.UnregisterReceiver(Application.Context);
        _notificationLabsClickedReceiver.UnregisterReceiver(Application.Context);
        _notificationEventsDeletedReceiver.UnregisterReceiver(Application.Context);
        _notificationEventsClickedReceiver.UnregisterReceiver(Application.Context);

        _notificationDeletedReceiver.Dispose();
        _notificationClickedReceiver.Dispose();
        _notificationLabsDeletedReceiver.Dispose();
        _notificationLabsClickedReceiver.Dispose();
        _notificationEventsDeletedReceiver.Dispose();
        _notificationEventsClickedReceiver.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
