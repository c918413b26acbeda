using System;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using ReactiveUI;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using LocalResource = Zentevik.CareTouch.Business.Resources.Resx.AppResx;

namespace Zentevik.CareTouch.Business
{
   public class RootControllerViewModel : BaseViewModel
   {
      private readonly CompositeDisposable _disposables = new CompositeDisposable();
      private readonly IScheduler _mainScheduler;
      private readonly MobilityConnectionService _mobilityService;
      private readonly AuthenticationMgr _authMgr;

      /// <summary>
      /// The subscriptions are released only on an explicit dispose, and only once; the base class
      /// is always called so its own cleanup still runs.
      /// </summary>
      protected override void Dispose(bool isCalledByUser)
      {
         if (!_disposables.IsDisposed)
         {
            if (isCalledByUser)
            {
               _disposables.Dispose();
            }
         }
         base.Dispose(isCalledByUser);
      }

      /// <summary>
      /// Uses the app-wide main-thread scheduler and the shared service and authentication manager
      /// instances.
      /// </summary>
      public RootControllerViewModel() : this(RxApp.MainThreadScheduler, MobilityConnectionService.Instance, AuthenticationMgr.Instance)
      {
      }

      public RootControllerViewModel(IScheduler mainScheduler, MobilityConnectionService mobilityService, AuthenticationMgr authMgr)
      {
         _mobilityService = mobilityService;
         _authMgr = authMgr;
         _mainScheduler = mainScheduler;
      }

      public override void OnViewVisible()
      {
         // Re-evaluates whenever either the last sign-in result or the user status changes, and
         // handles it on the main scheduler because it may navigate to a screen.
         this.WhenAnyValue(x => x._mobilityService.AuthenticationResult, x => x._authMgr.UserStatus).ObserveOn(_mainScheduler).Subscribe(x =>
        {
           MobileResult authResult = x.Item1;
           UserStatuses userStatus = x.Item2;
           // If the user is offline we don't want to complain they have a bad password, but we do when starting a patient connection as the iX server DOES check passwords and won't provide data.
           if (authResult.ResultCode.IsOneOf(MobileResultCodes.BadUserOrPassword, MobileResultCodes.BadSiteOrPassword) && userStatus != UserStatuses.Offline && _authMgr.ShouldPasswordScreenDisplay && _mobilityService.PicVersion >= 3.5)
           {
              UserCredentials creds = _authMgr.GetCredentials();
              // If this is a mobility logon (as opposed to patient), and the password is empty, it means LDAP auth  is used so we shouldn't display the change password screen.
              if (authResult.ResultCode == MobileResultCodes.BadUserOrPassword && string.IsNullOrEmpty(creds.Password))
              {
                 return;
              }

              // Cleared before navigating so the next change of either value does not open the
              // change password screen a second time.
              _authMgr.ShouldPasswordScreenDisplay = false;

              var passwordPopupSettings = new ChangePasswordScreenArguments();
              passwordPopupSettings.Username = _authMgr.Username;
              passwordPopupSettings.UserDisplayName = _authMgr.DisplayName;
              passwordPopupSettings.ChangePasswordServer = ConnectionInfoType.Mobility;
              // The server's result subject is passed as the password requirement text shown on
              // the change password screen.
              passwordPopupSettings.PasswordRequirement = authResult.ResultSubject;
              NavigationMgr.DisplayChangePasswordScreen(passwordPopupSettings);
           }

        }).DisposeWith(HiddenStateDisposables);
      }
   }
}
