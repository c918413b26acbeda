/*
 * Supplies localized strings for a conversation screen, along with three visibility flags derived
 * from the communication service's server version and the authentication manager's permissions and
 * disabled features. Each flag is a read-only property fed by a WhenAnyValue pipeline built in the
 * constructor and tied to Disposables, so it recomputes whenever one of its inputs changes.
 */
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.Business.Resources.Resx;
using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;


namespace Zentevik.CareTouch.Business
{
    public class ConversationViewModel : BaseViewModel
    {
        /// <summary>
        /// Each getter reads AppResx on every access instead of copying the value once in the
        /// constructor.
        /// </summary>
        public string ApplicationOk { get { return AppResx.ApplicationOk; } }
        public string ApplicationError { get { return AppResx.ApplicationError; } }
        public string ApplicationProcessing { get { return AppResx.ApplicationProcessing; } }
        public string EventDetailsActivityProgressDialogDetails { get { return AppResx.EventDetailsActivityProgressDialogDetails; } }
        public string ErrorsUnableToConnect { get { return AppResx.ErrorsUnableToConnect; } }
        public string ErrorsNoResponse { get { return AppResx.ErrorsNoResponse; } }
        public string ErrorsUnableToSend { get { return AppResx.ErrorsUnableToSend; } }
        public string ErrorsNoLocationsFound { get { return AppResx.ErrorsNoLocationsFound; } }
        public string ContactsFragmentTitle { get { return AppResx.ContactsFragmentTitle; } }
        public string ConversationFragmentEditViewComposeHint { get { return AppResx.ConversationFragmentEditViewComposeHint; } }
        public string ConversationFragmentProviderNoteContinueRestore { get { return AppResx.ConversationFragmentProviderNoteContinueRestore; } }
        public string ConversationFragmentProviderNoteContinueDiscard { get { return AppResx.ConversationFragmentProviderNoteContinueDiscard; } }
        public string ConversationFragmentProviderNoteContinueMessage { get { return AppResx.ConversationFragmentProviderNoteContinueMessage; } }
        public string ConversationFragmentProviderNoteContinueTitle { get { return AppResx.ConversationFragmentProviderNoteContinueTitle; } }


        [ObservableAsProperty] public bool IsProviderNotesButtonVisible { get; }
        [ObservableAsProperty] public bool IsAttachEventsButtonVisible { get; }
        [ObservableAsProperty] public bool IsMessagingBarVisible { get; }


        private readonly CareTouchCommunicationService _commService;
        private readonly AuthenticationMgr _authMgr;
        /// <summary>
        /// Passes the singleton service and manager to the constructor below, which also accepts
        /// substitutes.
        /// </summary>
        public ConversationViewModel() :
            this(CareTouchCommunicationService.Instance, AuthenticationMgr.Instance)
        {
        }

        public ConversationViewModel(CareTouchCommunicationService commService, AuthenticationMgr authMgr)
        {
            _commService = commService;
            _authMgr = authMgr;

            // The provider notes button needs all three conditions: a server version of at least
            // 4, the CreateProviderNote permission, and the provider-note feature not disabled.
            // For example, server version 3 hides the button regardless of permissions.
            this.WhenAnyValue(x => x._commService.ServerVersion, x => x._authMgr.Permissions, x => x._authMgr.DisabledFeatures,
                (serverVersion, permissions, disabledFeatures)
                    => serverVersion >= 4 && permissions.HasFlag(UserPermissions.CreateProviderNote)
                    && !disabledFeatures.HasFlag(ExcludedFeatures.ProviderNoteFeature))
                .ToPropertyEx(this, x => x.IsProviderNotesButtonVisible)
                .DisposeWith(Disposables);

            // The attach-events button depends only on the provider-note feature flag, not on
            // server version or permission, so it can show while the provider notes button is
            // hidden.
            this.WhenAnyValue(x => x._authMgr.DisabledFeatures)
                .Select(x => !x.HasFlag(ExcludedFeatures.ProviderNoteFeature))
                .ToPropertyEx(this, x => x.IsAttachEventsButtonVisible)
                .DisposeWith(Disposables);

            // The messaging bar hides whenever MessagingFeature is among the disabled features,
            // independently of the other two flags.
            this.WhenAnyValue(x => x._authMgr.DisabledFeatures)
                .Select(x => !x.HasFlag(ExcludedFeatures.MessagingFeature))
                .ToPropertyEx(this, x => x.IsMessagingBarVisible)
                .DisposeWith(Disposables);
        }

    }
}
