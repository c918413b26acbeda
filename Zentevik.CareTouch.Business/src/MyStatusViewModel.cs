/*
 * Exposes the my status screen's localized texts and two visibility flags, and shows the log off
 * confirmation. The constructor turns the connection manager's PrimaryConnectionInfo and the
 * authentication manager's DisabledFeatures into read-only ObservableAsProperty values. These are
 * tied to the base class Disposables, so the subscriptions end with the view model. The
 * parameterless constructor uses the two shared instances, and the other lets callers pass their
 * own. The string properties read AppResx on every get and hold no copy.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// View model of the my status screen: the user's status and delegation, the texts the screen shows and the
    /// log off confirmation.
    /// </summary>
    public class MyStatusViewModel : BaseViewModel
    {
        /// <summary>
        /// Status and delegation are kept by the event server, so they show only on its connections.
        /// </summary>
        [ObservableAsProperty]
        public bool IsUserStatusDetailsVisible { get; }

        /// <summary>
        /// Texting the delegate needs the messaging feature.
        /// </summary>
        [ObservableAsProperty]
        public bool IsTextMessageButtonVisible { get; }

        public string ApplicationCancel => AppResx.ApplicationCancel;
        public string ApplicationConfirm => AppResx.ApplicationConfirm;
        public string ApplicationError => AppResx.ApplicationError;
        public string ApplicationOk => AppResx.ApplicationOk;
        public string ErrorsFailedToUpdateUserSettings => AppResx.ErrorsFailedToUpdateUserSettings;
        public string ErrorsNoResponse => AppResx.ErrorsNoResponse;
        public string ErrorsUnableToSend => AppResx.ErrorsUnableToSend;
        public string MyStatusFragmentBusyConfirm => AppResx.MyStatusFragmentBusyConfirm;
        public string MyStatusFragmentButtonLogoff => AppResx.MyStatusFragmentButtonLogoff;
        public string MyStatusFragmentCancelDelegation => AppResx.MyStatusFragmentCancelDelegation;
        public string MyStatusFragmentDelegate => AppResx.MyStatusFragmentDelegate;
        public string MyStatusFragmentDelegateConfirmationDelegate => AppResx.MyStatusFragmentDelegateConfirmationDelegate;
        public string MyStatusFragmentDelegateConfirmationDelegator => AppResx.MyStatusFragmentDelegateConfirmationDelegator;
        public string MyStatusFragmentDelegatedBy => AppResx.MyStatusFragmentDelegatedBy;
        public string MyStatusFragmentDelegatedTo => AppResx.MyStatusFragmentDelegatedTo;
        public string MyStatusFragmentDelegationRequestAccept => AppResx.MyStatusFragmentDelegationRequestAccept;
        public string MyStatusFragmentDelegationRequestMessage => AppResx.MyStatusFragmentDelegationRequestMessage;
        public string MyStatusFragmentDelegationRequestReject => AppResx.MyStatusFragmentDelegationRequestReject;
        public string MyStatusFragmentDelegationRequestTitle => AppResx.MyStatusFragmentDelegationRequestTitle;
        public string MyStatusFragmentEndDelegation => AppResx.MyStatusFragmentEndDelegation;
        public string MyStatusFragmentNoDelegatesAvailable => AppResx.MyStatusFragmentNoDelegatesAvailable;
        public string MyStatusFragmentNoDelegatesConfigured => AppResx.MyStatusFragmentNoDelegatesConfigured;
        public string MyStatusFragmentSelectUser => AppResx.MyStatusFragmentSelectUser;

        public MyStatusViewModel() : this(AuthenticationMgr.Instance, ConnectionConfigurationMgr.Instance)
        {
        }

        public MyStatusViewModel(AuthenticationMgr authMgr, ConnectionConfigurationMgr connectionConfigMgr)
        {
            // WhenAnyValue emits the current value at once, so the flag is set during
            // construction; it is true only for DirectUnitCommunication, and every other
            // connection type hides the status details.
            connectionConfigMgr.WhenAnyValue(x => x.PrimaryConnectionInfo)
                .Select(x => x.ConnectionType == ConnectionInfoType.DirectUnitCommunication)
                .ToPropertyEx(this, x => x.IsUserStatusDetailsVisible)
                .DisposeWith(Disposables);

            // DisabledFeatures is a flag set: the button shows unless TextMessaging is among the
            // disabled flags, whatever other flags are set.
            authMgr.WhenAnyValue(x => x.DisabledFeatures)
                .Select(x => !x.HasFlag(ExcludedFeatures.TextMessaging))
                .ToPropertyEx(this, x => x.IsTextMessageButtonVisible)
                .DisposeWith(Disposables);
        }

        /// <summary>
        /// Asks the user to confirm the log off; <paramref name="logOffAction"/> runs on confirmation.
        /// </summary>
        public void ShowLogOffConfirmation(Action logOffAction)
        {
            // Cancel has no action, so dismissing only closes the alert; the positive button runs
            // the caller's log off step.
            AlertHandler.ShowAlert(new AlertHandlerArguments
            {
                Title = AppResx.ApplicationConfirm,
                Message = AppResx.MyStatusFragmentLogOffConfirm,
                PositiveButtonText = AppResx.ApplicationOk,
                PositiveButtonAction = logOffAction,
                NegativeButtonText = AppResx.ApplicationCancel
            });
        }
    }
}
