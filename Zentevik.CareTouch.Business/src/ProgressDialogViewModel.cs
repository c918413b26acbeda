/*
 * Tracks a progress dialog whose visibility is tied to a one-shot timer. Start arms the timer on
 * the task scheduler. The timer firing, or an explicit Dismiss call, is moved onto the main
 * scheduler, where it clears the timer and publishes a dismiss event. IsShowing follows whether
 * the timer subscription is non-null, and IsCancelButtonVisible follows whether the cancel text is
 * non-empty.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive.Linq;

namespace Zentevik.CareTouch.Business
{
    public class ProgressDialogViewModel : ReactiveObject, IDisposable
    {
        private readonly IScheduler _mainScheduler;
        private readonly IScheduler _taskScheduler;
        private readonly int _timeout;

        private readonly Subject<ProgressDialogDismissArgs> _dismissedSubject;

        /// <summary>
        /// Non-null only between Start and the first dismissal, and its changes drive IsShowing.
        /// </summary>
        [Reactive] private IDisposable TimerSubscription { get; set; }

        protected virtual void Dispose(bool isCalledByUser)
        {
            if (isCalledByUser)
            {
                if (TimerSubscription != null)
                {
                    TimerSubscription.Dispose();
                    TimerSubscription = null;
                }

                // Ends the two derived-property pipelines set up in the constructor.
                Disposables.Dispose();
            }
        }

        [ObservableAsProperty] public bool IsShowing { get; }

        [ObservableAsProperty] public bool IsCancelButtonVisible { get; }

        [Reactive] public string Title { get; set; }

        [Reactive] public string ProgressMessage { get; set; }

        [Reactive] public string CancelButtonText { get; set; }

        public IObservable<ProgressDialogDismissArgs> Dismissed => _dismissedSubject;

        public CompositeDisposable Disposables { get; }

        public ProgressDialogViewModel(int timeout = 5000) : this(timeout,
            RxApp.MainThreadScheduler, RxApp.TaskpoolScheduler)
        {

        }

        public ProgressDialogViewModel(int timeout, IScheduler mainScheduler, IScheduler taskScheduler)
        {
            _dismissedSubject = new Subject<ProgressDialogDismissArgs>();
            Title = AppResx.ApplicationProcessing;
            ProgressMessage = AppResx.StandardProgressDialogDetails;
            CancelButtonText = string.Empty;
            Disposables = new CompositeDisposable();
            
            _timeout = timeout;
            _mainScheduler = mainScheduler;
            _taskScheduler = taskScheduler;


            // For example, Start sets the subscription so IsShowing becomes true, and Dismiss sets
            // it to null so IsShowing returns to false.
            this.WhenAnyValue(vm => vm.TimerSubscription)
                .Select(x => x != null)
                .ObserveOn(_mainScheduler)
                .ToPropertyEx(this, x => x.IsShowing)
                .DisposeWith(Disposables);

            // Setting a non-empty CancelButtonText is what makes the cancel button visible; the
            // constructor's empty default keeps it hidden.
            this.WhenAnyValue(vm => vm.CancelButtonText)
                .Select(x => !string.IsNullOrEmpty(x))
                .ObserveOn(_mainScheduler)
                .ToPropertyEx(this, x => x.IsCancelButtonVisible)
                .DisposeWith(Disposables);
        }

        public void Start()
        {
            // With the default timeout of 5000, the timer fires after five seconds and dismisses
            // the dialog with the Timeout status.
            TimerSubscription = Observable.Timer(TimeSpan.FromMilliseconds(_timeout), _taskScheduler)
                .Subscribe(x =>
                {
                    Dismiss(ProgressDialogDismissStatuses.Timeout);
                });
        }

        public void Dismiss(ProgressDialogDismissStatuses dimissStatus = ProgressDialogDismissStatuses.None, string dismissText = "")
        {
            // The check, reset and event all run on the main scheduler, whichever thread calls
            // Dismiss, including the timer callback from the task scheduler.
            _mainScheduler.Schedule(() =>
            {
                // Only the first Dismiss after Start emits an event; later calls find a null
                // subscription and do nothing.
                if (TimerSubscription != null)
                {
                    TimerSubscription.Dispose();
                    TimerSubscription = null;
                    ProgressDialogDismissArgs dismissArgs = new ProgressDialogDismissArgs
                    {
                        DismissReason = dimissStatus,
                        DismissText = dismissText
                    };
                    // Subscribers get Timeout when the timer expired; otherwise they get the
                    // caller's status, which is None by default.
                    _dismissedSubject.OnNext(dismissArgs);
                }
            });
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
