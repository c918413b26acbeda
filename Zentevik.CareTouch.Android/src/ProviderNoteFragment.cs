/*
 * Lets the user write a provider note inside a chat conversation by choosing a location, entering
 * a patient name and note text, then submitting or cancelling. OnCreate builds the location
 * adapter from serialized locations in the arguments. OnCreateView binds the controls, loads the
 * conversation details and, when a stored draft exists, reuses its ids and prefills the fields
 * from it. OnStop saves the current fields as a draft message under _providerNoteChatId unless
 * cancel or a Pending update has cleared _shouldStorePendingProviderNote. Submit stores and sends
 * the message, and a progress dialog waits until a Pending update for that same id arrives, after
 * which the fragment pops itself off the back stack.
 */
using System;
using System.Reactive.Disposables;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Content.Res;
using Android.Graphics;
using AndroidX.Lifecycle;
using AndroidX.RecyclerView.Widget;
using Android.Text;
using Android.Widget;



using Zentevik.CareTouch.Business;
using Zentevik.CareTouch.Business.Resources.Resx;
using static Zentevik.CareTouch.Business.Singleton;

using Zentevik.CareTouch.InfoObjects;

using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;

using Zentevik.Platform.Android;

namespace Zentevik.CareTouch.Android
{
    public class ProviderNoteFragment : CareTouchFragment
    {
        /// <summary>
        /// Shown while a submit waits for the server; it is closed by a Pending update, a failed
        /// connection or OnPause, and the status it closes with decides which error dialog, if any,
        /// OnMessageDialogDismissed shows.
        /// </summary>
        ProgressDialogEx _progressDialog;

        /// <summary>
        /// Created in OnCreate and disposed in OnDestroy, so it outlives the views that are
        /// disposed in OnDestroyView.
        /// </summary>
        LocationSelectSpinnerAdapter _locationSpinnerAdapter;

        ScrollView _scrollView;
        TextView _toContactsTextView;
        TextView _notesLabelTextView;
        EditText _patientNameEditText;
        EditText _notesEditText;
        Spinner _locationSpinner;
        Button _cancelButton;
        Button _submitButton;

        /// <summary>
        /// Conversation the note belongs to; OnSubmitClicked replaces it with fresh details when
        /// the conversation is temporary.
        /// </summary>
        ChatConversationDetails _chatDetails;

        /// <summary>
        /// Id of the chat message that carries the note. It is new for each fragment instance
        /// unless a stored draft supplies its own id, so drafts, the sent message, OnResume's
        /// status check and the update handler all refer to one id.
        /// </summary>
        Guid _providerNoteChatId = Guid.NewGuid();

        /// <summary>
        /// Id of the provider note event inside the message, likewise taken from a stored draft
        /// when one exists.
        /// </summary>
        Guid _providerNoteId = Guid.NewGuid();

        /// <summary>
        /// Decides whether OnStop saves a draft; cancel and a Pending update clear it, and OnStart
        /// sets it again.
        /// </summary>
        bool _shouldStorePendingProviderNote = true;

        /// <summary>
        /// The spinner position whose patient name is already shown. The spinner reports this
        /// position again on its first layout, and that report is ignored.
        /// </summary>
        int _appliedLocationPosition = -1;

        /// <summary>
        /// Returns false after showing an error dialog for the first empty field it finds;
        /// whitespace-only text counts as empty. A patient name is required only when a location is
        /// selected, while note text is always required.
        /// </summary>
        bool VerifyRequiredFieldsPopulated(EventLocation selectedLocation)
        {
            if (selectedLocation != null && string.IsNullOrWhiteSpace(_patientNameEditText.Text))
            {
                new SimpleDialogFragmentEx(AppResx.ApplicationError, AppResx.ProviderNoteFragmentErrorPopulateName, AppResx.ApplicationOk).Show(ParentFragmentManager, nameof(SimpleDialogFragmentEx));
                return false;
            }

            if (string.IsNullOrWhiteSpace(_notesEditText.Text))
            {
                new SimpleDialogFragmentEx(AppResx.ApplicationError, AppResx.ProviderNoteFragmentErrorPopulateNote, AppResx.ApplicationOk).Show(ParentFragmentManager, nameof(SimpleDialogFragmentEx));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills the patient name from the location at the given position, or clears it when the
        /// adapter returns no location there.
        /// </summary>
        void PopulatePatientNameFromLocation (int locationPosition)
        {
            var selectedLocation = _locationSpinnerAdapter.GetLocationAt(locationPosition);

            if (selectedLocation != null)
            {
                _patientNameEditText.Text = selectedLocation.Patient.DisplayName;
            }
            else
            {
                _patientNameEditText.Text = string.Empty;
            }
        }

        /// <summary>
        /// Parses the locations response from the fragment arguments once per fragment instance, so
        /// the adapter survives view recreation.
        /// </summary>
        public override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var locationsResponse = Parser.GetEventObject(Arguments.GetByteArray("ConversationFragment.ProviderNoteLocationsKey"), out Exception parsingException) as GetProviderNoteLocationsResponse;

            _locationSpinnerAdapter = new LocationSelectSpinnerAdapter(Activity, locationsResponse.Locations);
        }

        /// <summary>
        /// Binds views, wires handlers, selects the first location and restores a stored draft;
        /// ItemSelected is attached later in OnResume, after these selections are made.
        /// </summary>
        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            BaseActivity.SupportActionBar.Title = AppResx.ProviderNoteFragmentTitle;

            var view = InflateWithLightTheme(Resource.Layout.ProviderNoteFragment, container);

            _scrollView = view.FindViewById<ScrollView>(Resource.Id.ScrollViewProviderNote);
            view.FindViewById<TextView>(Resource.Id.TextViewLabelToProviderNote).Text = AppResx.ProviderNoteFragmentLabelTo;
            _toContactsTextView = view.FindViewById<TextView>(Resource.Id.TextViewToContactsProviderNote);
            view.FindViewById<TextView>(Resource.Id.TextViewLabelLocationProviderNote).Text = AppResx.ProviderNoteFragmentLabelLocation;
            _patientNameEditText = view.FindViewById<EditText>(Resource.Id.EditTextPatientNameProviderNote);
            _notesLabelTextView = view.FindViewById<TextView>(Resource.Id.TextViewLabelNotesProviderNote);
            _notesLabelTextView.Text = AppResx.ProviderNoteFragmentLabelNotes;
            _notesEditText = view.FindViewById<EditText>(Resource.Id.EditTextNotesProviderNote);
            _locationSpinner = view.FindViewById<Spinner>(Resource.Id.SpinnerLocationProviderNote);
            view.FindViewById<TextView>(Resource.Id.TextViewLabelPatientNameProviderNote).Text = AppResx.ProviderNoteFragmentLabelPatientName;
            _cancelButton = view.FindViewById<Button>(Resource.Id.ButtonCancelProviderNote);
            _cancelButton.Text = AppResx.ApplicationCancel;
            _submitButton = view.FindViewById<Button>(Resource.Id.ButtonSubmitProviderNote);
            _submitButton.Text = AppResx.ProviderNoteFragmentButtonSubmit;

            // These handlers are detached in OnDestroyView, once for each view creation.
            _cancelButton.Click += OnCancelClicked;
            _submitButton.Click += OnSubmitClicked;
            _notesEditText.FocusChange += OnNotesFocusChanged;

            _progressDialog = new ProgressDialogEx(Activity, 5000);
            _progressDialog.SetTitle(AppResx.ApplicationProcessing);
            _progressDialog.SetMessage(AppResx.EventDetailsActivityProgressDialogDetails);
            _progressDialog.Dismissed += OnMessageDialogDismissed;

            // Make temporary conversation
            Guid conversationId = new Guid(Arguments.GetByteArray(ConversationFragment.ConversationIdKey));

            // Details are looked up by the conversation id from the arguments and the current
            // user, and the To line lists the participants' display names.
            _chatDetails = CareTouchProvider.Instance.GetConversationDetails(conversationId, AuthenticationMgr.Instance.UserId);
            _toContactsTextView.Text = EventMessageHelper.GetUserDisplayNamesString(_chatDetails.UsersDisplayNames);

            _locationSpinner.Adapter = _locationSpinnerAdapter;
            // Passing false selects the first entry without animation. The position is recorded,
            // so its later report from the spinner does not overwrite the patient name.
            _locationSpinner.SetSelection(0, false);
            _appliedLocationPosition = 0;

            // Checks for a stored provider note for this conversation
            var pendingMessage = CareTouchProvider.Instance.GetPendingProviderNoteMessage(_chatDetails.ConversationId);

            // If there is a stored provider note prefill controls and end edited id's
            if (pendingMessage != null)
            {
                // Reusing the draft's ids means a later OnStop or submit writes the same message
                // id, and OnResume can find that message's status.
                _providerNoteChatId = pendingMessage.Id;
                _providerNoteId = pendingMessage.AttachedProviderNoteId;

                // The draft content is a base64 serialized event; if parsing yields no EventInfo,
                // prefill is skipped and the defaults stay.
                var parsedMessage = Parser.GetEventObject(Convert.FromBase64String(pendingMessage.Content), out Exception ex) as EventInfo;

                if (parsedMessage != null)
                {
                    if (!string.IsNullOrEmpty(parsedMessage.Location))
                    {
                        var selectedLocationPosition = _locationSpinnerAdapter.GetLocationPostion(
                            parsedMessage.Institution,
                            parsedMessage.Zone,
                            parsedMessage.Location);

                        // -1 means the draft's institution, zone and location are not among the
                        // offered locations, so the first entry stays selected.
                        if(selectedLocationPosition != -1)
                        {
                            // Setting the selection here runs before OnResume attaches
                            // ItemSelected. The position is recorded, so the draft's patient name
                            // set below is not replaced with the location's patient.
                            _locationSpinner.SetSelection(selectedLocationPosition, false);
                            _appliedLocationPosition = selectedLocationPosition;
                        }
                    }

                    // Applied after the selection, so the draft's own patient name and text are
                    // what the fields show.
                    _patientNameEditText.Text = parsedMessage.PatientDisplayName;
                    _notesEditText.Text = parsedMessage.Text;
                }
            }

            return view;
        }

        /// <summary>
        /// Re-arms draft saving each time the fragment starts, so a clear by cancel or a Pending
        /// update only affects the stop that follows it.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            // If Start is called its due to a new activity being taken to the foreground - create a temporary note
            _shouldStorePendingProviderNote = true;
        }

        /// <summary>
        /// Subscriptions are added to OnPauseDisposables, so each resume's subscriptions end at the
        /// matching pause.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            CareTouchCommunicationService.Instance.ConnectionStatusChanged.Subscribe(OnConnectionStatusChanged).DisposeWith(OnPauseDisposables);
            CareTouchCommunicationService.Instance.ChatMessageUpdateReceived.Subscribe(OnChatMessageUpdateReceived).DisposeWith(OnPauseDisposables);

            _locationSpinner.ItemSelected += OnLocationSelected;

            // Example: the user submits, leaves, then returns before the fragment is popped; the
            // stored message is no longer Draft, so the fragment closes instead of showing an
            // editable note.
            var chatMessage = CareTouchProvider.Instance.GetMessage(_providerNoteChatId);

            // If loading a conversation, and the status of Provider Note message has been updated, navigate back
            if (chatMessage != null &&
                chatMessage.Status != MessageStatuses.Draft)
            {
                Activity.SupportFragmentManager.PopBackStack();
            }
        }

        /// <summary>
        /// Dismissing with Completed makes OnMessageDialogDismissed show nothing; ItemSelected is
        /// detached to match its attachment in OnResume.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();

            _progressDialog.Dismiss(DialogDismissStatuses.Completed, "");
            _locationSpinner.ItemSelected -= OnLocationSelected;
        }

        /// <summary>
        /// A draft is saved only when the flag is set and at least one of location label, patient
        /// name or note text is non-empty; institution and zone come from the adapter through out
        /// parameters.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();

            // Stores provider note message if necessary
            if (_shouldStorePendingProviderNote)
            {
                string selectedProvider = String.Empty;

                var selectedLocation = _locationSpinnerAdapter.GetLocationAt(_locationSpinner.SelectedItemPosition, out string selectedInstName, out string selectedZone);

                if(selectedLocation != null)
                {
                    selectedProvider = selectedLocation.Label;
                }

                // Example: with no location, no name and no text, nothing is stored and any
                // earlier draft is left as it was.
                if (!String.IsNullOrEmpty(selectedProvider) ||
                    !String.IsNullOrEmpty(_patientNameEditText.Text) ||
                    !String.IsNullOrEmpty(_notesEditText.Text))
                {
                    var eventObject = EventMessageHelper.CreateProviderNoteEvent(_providerNoteId, selectedInstName, selectedZone, selectedProvider, _patientNameEditText.Text, _notesEditText.Text);

                    var pendingProviderNoteMessage =
                        EventMessageHelper.CreateProviderNoteChatMessage(
                            _providerNoteChatId,
                            _chatDetails.ConversationId,
                            _chatDetails.RecipientUserIds,
                            eventObject);

                    CareTouchProvider.Instance.StoreChatMessage(ref pendingProviderNoteMessage, AuthenticationMgr.Instance.UserId);
                }
            }
        }

        /// <summary>
        /// Handlers added in OnCreateView are removed before the views are disposed, and the
        /// adapter is detached because it lives on until OnDestroy.
        /// </summary>
        public override void OnDestroyView()
        {
            _cancelButton.Click -= OnCancelClicked;
            _submitButton.Click -= OnSubmitClicked;
            _notesEditText.FocusChange -= OnNotesFocusChanged;
            _progressDialog.Dismissed -= OnMessageDialogDismissed;

            _locationSpinner.Adapter = null;

            Dispose(_progressDialog);
            Dispose(_scrollView);
            Dispose(_toContactsTextView);
            Dispose(_notesLabelTextView);
            Dispose(_patientNameEditText);
            Dispose(_notesEditText);
            Dispose(_locationSpinner);
            Dispose(_cancelButton);
            Dispose(_submitButton);

            base.OnDestroyView();
        }

        /// <summary>
        /// The adapter is disposed here because it was created in OnCreate, not with the view.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            Dispose(_locationSpinnerAdapter);
        }

        /// <summary>
        /// The flag is cleared first so that the OnStop caused by popping does not store again the
        /// draft deleted on the next line.
        /// </summary>
        void OnCancelClicked (object sender, EventArgs args)
        {
            _shouldStorePendingProviderNote = false;

            CareTouchProvider.Instance.DeleteChatMessage(_providerNoteChatId);

            Activity.SupportFragmentManager.PopBackStack();
        }

        /// <summary>
        /// Validates the fields, starts the progress dialog, builds the note message with the
        /// stored ids, stores it locally and sends it; the screen closes only when the matching
        /// Pending update arrives.
        /// </summary>
        void OnSubmitClicked (object sender, EventArgs args)
        {
            string selectedProvider = String.Empty;

            var selectedLocation = _locationSpinnerAdapter.GetLocationAt(_locationSpinner.SelectedItemPosition, out string selectedInstName, out string selectedZone);

            if (VerifyRequiredFieldsPopulated(selectedLocation))
            {
                _progressDialog.Start();

                if(selectedLocation != null)
                {
                    selectedProvider = selectedLocation.Label;
                }

                // If temporary update the conversation to include the User Ids
                if (_chatDetails.IsTemporary)
                {
                    _chatDetails = CareTouchProvider.Instance.GetConversationDetails(_chatDetails.UserIds, AuthenticationMgr.Instance.UserId);
                }

                var eventObject = EventMessageHelper.CreateProviderNoteEvent(_providerNoteId, selectedInstName, selectedZone, selectedProvider, _patientNameEditText.Text, _notesEditText.Text);

                var providerNoteMessage = 
                    EventMessageHelper.CreateProviderNoteChatMessage(
                        _providerNoteChatId,
                        _chatDetails.ConversationId,
                        _chatDetails.RecipientUserIds,
                        eventObject);

                // Storing before sending lets OnResume later find this message and check its
                // status.
                CareTouchProvider.Instance.StoreChatMessage(ref providerNoteMessage, AuthenticationMgr.Instance.UserId);

                // Change conversation id to empty guid for temporary conversation (to indicate to the server the message is new)
                if (_chatDetails.IsTemporary)
                {
                    providerNoteMessage.ConversationId = Guid.Empty;
                }

                CareTouchCommunicationService.Instance.SendMessage(providerNoteMessage);
            }
        }

        /// <summary>
        /// Skips the report for a position already applied. Example: a draft selected position 3 in
        /// OnCreateView, the spinner reports 3 on layout and it is ignored, so the draft's name
        /// stays; choosing 5 then fills the name from location 5.
        /// </summary>
        void OnLocationSelected (object sender, AdapterView.ItemSelectedEventArgs args)
        {
            if (args.Position == _appliedLocationPosition)
            {
                return;
            }

            _appliedLocationPosition = args.Position;
            PopulatePatientNameFromLocation(args.Position);
        }

        /// <summary>
        /// Acts only when the notes field gains focus while the scroll view is still at its top.
        /// </summary>
        void OnNotesFocusChanged (object sender, View.FocusChangeEventArgs args)
        {
            if(args.HasFocus && _scrollView.ScrollY == 0)
            {
                // Scroll to show Labels for EditTexts - does not go to label immediately after the keyboard opens
                _notesEditText.PostDelayed(() => { _scrollView.ScrollTo(_notesLabelTextView.Left, _notesLabelTextView.Top); }, 500);
            }
        }

        #region Server Responses

        /// <summary>
        /// Only an authentication failure or a retrying disconnect ends the wait, closing the
        /// dialog as ConnectionFailed so the unable-to-send error appears.
        /// </summary>
        void OnConnectionStatusChanged(ConnectionUpdateArgs args)
        { 
            if (args.Status == ConnectionStatuses.DisconnectedAuthenticationFailed ||
                args.Status == ConnectionStatuses.DisconnectedRetrying)
            {
                _progressDialog.Dismiss(DialogDismissStatuses.ConnectionFailed, "");
            }
        }

        /// <summary>
        /// Updates for other message ids or other statuses are ignored. For this note, draft saving
        /// is turned off so the OnStop caused by popping does not store the sent note again as a
        /// draft.
        /// </summary>
        void OnChatMessageUpdateReceived(ChatMessageUpdate messageUpdate)
        {
            // Check if the message is the current message
            if (messageUpdate.Id.Equals(_providerNoteChatId) &&
                messageUpdate.UpdateType == MessageStatuses.Pending)
            {
                _shouldStorePendingProviderNote = false;

                DeviceHelper.HideKeyboard(Activity);
                Activity.SupportFragmentManager.PopBackStack();

                _progressDialog.Dismiss(DialogDismissStatuses.Completed, "");
            }
        }

        /// <summary>
        /// Non-empty dismiss text takes precedence and is shown as the error message; otherwise the
        /// status picks the message, and Completed or Cancel show nothing.
        /// </summary>
        void OnMessageDialogDismissed (object sender, DismissedStatusEventArgs args)
        {
            if(string.IsNullOrEmpty(args.DismissText))
            {
                switch (args.Status)
                {
                    case DialogDismissStatuses.Completed:
                    case DialogDismissStatuses.Cancel:
                        break;
                    case DialogDismissStatuses.NoServerResponse:
                        new SimpleDialogFragmentEx(AppResx.ApplicationError, AppResx.ErrorsNoResponse, AppResx.ApplicationOk).Show(ParentFragmentManager, nameof(SimpleDialogFragmentEx));
                        break;
                    case DialogDismissStatuses.ConnectionFailed:
                        new SimpleDialogFragmentEx(AppResx.ApplicationError, AppResx.ErrorsUnableToSend, AppResx.ApplicationOk).Show(ParentFragmentManager, nameof(SimpleDialogFragmentEx));
                        break;
                }
            }
            else
            {
                new SimpleDialogFragmentEx(AppResx.ApplicationError, args.DismissText, AppResx.ApplicationOk).Show(ParentFragmentManager, nameof(SimpleDialogFragmentEx));
            }
        }

        #endregion
    }
}
