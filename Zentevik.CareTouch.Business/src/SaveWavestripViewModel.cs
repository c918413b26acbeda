/*
 * Drives a popup that saves a wavestrip under a title the user can edit. The constructor builds
 * the default title from the arguments' title and local timestamp, listens for save responses from
 * the mobility service, and creates the save and cancel commands. A save clears the error, starts
 * a five-second response timer, tags the request with a fresh id and sends it off the main thread.
 * The matching response, or the timer firing first, then either dismisses the popup or shows an
 * error. The command's execution state, the connection status and the title feed the loading and
 * save-button flags.
 */
using System;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using Zentevik.CareTouch.InfoObjects;
using LocalResource = Zentevik.CareTouch.Business.Resources.Resx.AppResx;
using System.Threading;
using System.Linq;
using CareEvent.EventCommunication.Model;
using DynamicData;
using DynamicData.Binding;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using ReactiveUI.Fody.Helpers;
using Splat;
using Zentevik.iX.DependencyInjection;

namespace Zentevik.CareTouch.Business
{
   public class SaveWavestripViewModel : BaseViewModel
   {
      private const string DateTimeFormat12 = "h:mm:ss tt";
      private const string DateTimeFormat24 = "H:mm:ss";
      /// <summary> The value of the bound flags until their subscription starts (it is deferred). </summary>
      private const bool WhenHidden = false;

      private readonly IScheduler _mainScheduler;
      private readonly IScheduler _taskScheduler;
      private readonly Subject<bool> _dismissPopupSubject;
      private readonly SaveWavestripArguments _popupSettings;
      private readonly MobilityConnectionService _mobilityService;

      /// <summary>
      /// Id of the latest save request; responses carrying any other id are ignored, so a reply to
      /// an earlier attempt cannot close or fail the current one.
      /// </summary>
      private string _requestId;

      [Reactive]
      private IDisposable ServerResponseTimerSubscription { get; set; }

      [ObservableAsProperty] public bool IsLoadingVisible { get; }
      [ObservableAsProperty] public bool IsSaveButtonEnabled { get; }

      public string PopupHeaderText { get; private set; }
      public string WavestripTitlePlaceholder => LocalResource.SaveWavestripPlaceholder;
      public string SaveText => LocalResource.ApplicationSave;
      public string CancelText => LocalResource.ApplicationCancel;

      [Reactive]
      public string WavestripTitle { get; set; }

      [Reactive]
      public string ErrorMessage { get; private set; }

      /// <summary>
      /// Emits true to close the popup, after cancel or a successful save, always delivered on the
      /// main scheduler.
      /// </summary>
      public IObservable<bool> DismissPopup => _dismissPopupSubject.ObserveOn(_mainScheduler);

      public ReactiveCommand<Unit, Unit> SaveWavestripCommand { get; }
      public ReactiveCommand<Unit, Unit> CancelCommand { get; }

      /// <inheritdoc />
      public SaveWavestripViewModel(SaveWavestripArguments settings) : this(settings, RxApp.MainThreadScheduler, RxApp.TaskpoolScheduler, LocalizationMgr.Instance, MobilityConnectionService.Instance)
      {
      }

      /// <inheritdoc />
      public override void OnViewVisible()
      {
         _mobilityService.Start();
      }

      /// <inheritdoc />
      public override void OnViewHidden()
      {
         _mobilityService.Stop();
      }

      private Unit SendWavestripImpl()
      {
         ErrorMessage = string.Empty;

         // Started before the request goes out, so a request that gets no answer shows the
         // no-response error after 5000 ms unless a matching response stops the timer first.
         ServerResponseTimerSubscription = Observable
            .Timer(TimeSpan.FromMilliseconds(5000), _taskScheduler)
            .ObserveOn(_mainScheduler)
            .Subscribe(x =>
            {
               // Clears the stored subscription, so a later matching response has no timer left to
               // stop.
               DisposeTimerSubscription();

               ErrorMessage = LocalResource.ErrorsNoResponse;

            });
         // Assigned before the send starts, so the response to this request can be matched against
         // it.
         _requestId = Guid.NewGuid().ToString();

         // The send runs on the task scheduler to keep the network call off the main thread.
         Observable.Start(() =>
         {
            _mobilityService.SendSaveWavestripRequest(_popupSettings, WavestripTitle, _requestId);
         }, _taskScheduler);

         return Unit.Default;
      }

      private Unit CancelActionImpl()
      {
         _dismissPopupSubject.OnNext(true);
         return Unit.Default;
      }

      private void DisposeTimerSubscription()
      {
         // Set to null after disposal, so repeated calls from the timer, a response, the exception
         // handler or Dispose do nothing more.
         ServerResponseTimerSubscription?.Dispose();
         ServerResponseTimerSubscription = null;
      }
      protected override void Dispose(bool isCalledByUser)
      {
         if (isCalledByUser)
         {
            DisposeTimerSubscription();
         }
         base.Dispose(isCalledByUser);
      }
      private void OnSaveWavestripResponseReceived(MobileSaveWavestripResponse response)
      {
         // Matching by request id drops stale replies; only the current request stops the timer.
         if (StringHelper.IsEqual(response.RequestId, _requestId))
         {
            DisposeTimerSubscription();

            // Any result code other than OK keeps the popup open with an error; only OK dismisses
            // it.
            if (response.Result.ResultCode != MobileResultCodes.OK)
            {
               ErrorMessage = LocalResource.ErrorUnableToProcess;
            }
            else
            {
               _dismissPopupSubject.OnNext(true);
            }
         }
      }

      public SaveWavestripViewModel(SaveWavestripArguments settings, IScheduler mainScheduler, IScheduler taskScheduler, LocalizationMgr localizationMgr, MobilityConnectionService mobilityService)
      {
         _mainScheduler = mainScheduler;
         _taskScheduler = taskScheduler;
         _dismissPopupSubject = new Subject<bool>();
         _popupSettings = settings;
         _mobilityService = mobilityService;
         PopupHeaderText = LocalResource.SaveWavestrip;
         var timeFormat = ComponentResolver.ResolveInterface<ILocalize>().IsMilitaryTime() ? DateTimeFormat24 : DateTimeFormat12;
         // Example: default title "Strip" at local 15:05:07 gives "Strip 3:05:07 PM" in 12-hour
         // format with an en-US culture, or "Strip 15:05:07" in 24-hour format.
         WavestripTitle = $"{settings.DefaultTitle} {settings.Timestamp.ToLocalTime().ToString(timeFormat, localizationMgr.GetCultureInfo())}";

         _mobilityService.SaveWavestripResponseReceived
            .ObserveOn(_mainScheduler)
            .Subscribe(OnSaveWavestripResponseReceived)
            .DisposeWith(Disposables);

         SaveWavestripCommand = ReactiveCommand.CreateFromObservable(() =>
         {
            // With a null or blank title this observable emits nothing and the command keeps
            // executing until the title becomes non-blank; the first non-blank value triggers
            // exactly one send, e.g. "  " trims to empty and is filtered out.
            return this
               .WhenAnyValue(x => x.WavestripTitle)
               .Where(x => x != null)
               .Select(x => string.Empty == x.Trim()).Where(x => !x)
               .Take(1)
               .Select(x => SendWavestripImpl());
         }, outputScheduler: _mainScheduler);
         CancelCommand = ReactiveCommand.CreateFromObservable(() => Observable.Select(Observable.Return<bool>(true), x => CancelActionImpl()), outputScheduler: mainScheduler);

         // An exception in the save pipeline stops the timer and shows the send error instead of
         // the no-response error.
         SaveWavestripCommand.ThrownExceptions.ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
         {
            DisposeTimerSubscription();
            ErrorMessage = LocalResource.ErrorsUnableToSend;
         });

         // Loading shows only while a save is executing and the connection is not Connected; e.g.
         // executing while connecting gives true, executing while Connected gives false.
         SaveWavestripCommand.IsExecuting
            .CombineLatest(
               _mobilityService.WhenAnyValue(x => x.ConnectionStatus),
               (isLoading, connStatus) => isLoading && connStatus != ConnectionStatuses.Connected)
            .Do(isLoading =>
            {
               // Showing the loading state clears any error left from an earlier attempt.
               if (isLoading)
               {
                  ErrorMessage = string.Empty;
               }
            })
            .ToPropertyEx(this, x => x.IsLoadingVisible, WhenHidden, true);

         SaveWavestripCommand.IsExecuting
            .Select(x => !x)
            .ToPropertyEx(this, x => x.IsSaveButtonEnabled, WhenHidden, true);

         // Enabled only when nothing is loading and the title has a non-whitespace character; e.g.
         // a title of "  " gives false.
         this.WhenAnyValue(
            x => x.WavestripTitle,
            x => x.IsLoadingVisible,
            (title, isLoading) => !isLoading && !(string.IsNullOrWhiteSpace(title)))
             .ToPropertyEx(this, x => x.IsSaveButtonEnabled, WhenHidden, true);
      }
   }
}
