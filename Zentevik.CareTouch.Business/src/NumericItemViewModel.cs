/*
 * Holds the display state of one numeric item and turns its commands into calls on the shared
 * IPhysioItemCommands or into events on DisplayControls. The constructor stores the initial
 * values, may start watching Numeric to keep CanInvokeControls current, and builds three commands
 * that read the view model's state when they run. The popup command pushes
 * NumericControlsArguments through a private subject that observers reach via DisplayControls.
 * Dispose completes that stream and ends the Numeric watch.
 */
using System;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.DependencyInjection;
using Zentevik.iX.MobilePhysioData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Business
{
    public class NumericItemViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Source for DisplayControls. It is completed on dispose, so observers get OnCompleted
        /// after the last popup request.
        /// </summary>
        private readonly Subject<NumericControlsArguments> _displayControlsSubject;
        private readonly CompositeDisposable _disposables;

        /// <summary>
        ///  Dispose objects defined inside this class
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // After the first dispose the composite reports IsDisposed, so repeated calls return
            // here and the subject is not completed twice.
            if (_disposables.IsDisposed)
                return;

            // None of fields declared in this class are unmanaged
            // The following part is required when unmanaged objects are defined inside this class
            if (disposing)
            {
                _displayControlsSubject.OnCompleted();
                _disposables.Dispose();
            }
        }

        [Reactive]
        public bool CanInvokeControls { get; set; }
        [Reactive]
        public bool IsDragDropMode { get; set; }
        [Reactive]
        public bool ShouldDisplayRightMargin { get; set; }
        [Reactive]
        public bool IsSelected { get; set; }
        [Reactive]
        public object Numeric { get; set; }

        public IObservable<NumericControlsArguments> DisplayControls => _displayControlsSubject.AsObservable();

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> RemoveNumericCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> GetAvailableControlsCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> GetAvailablePopupControlsCommand { get; }
        public uint PhysioId { get; set; }

        public NumericItemViewModel(object numeric, uint physioId, bool isDragDropMode, bool canInvokeControls, BedSubscriptionInfo subscriptionInfo, IPhysioItemCommands commands)
        {
            _displayControlsSubject = new Subject<NumericControlsArguments>();
            _disposables = new CompositeDisposable();

            Numeric = numeric;
            PhysioId = physioId;
            IsDragDropMode = isDragDropMode;

            // When this is false, no watch is set up and CanInvokeControls keeps its default
            // false. Otherwise each non-null Numeric is checked again: only a MobileNumeric whose
            // first attribute carries one of the two listed physio ids enables controls. A null
            // Numeric is skipped and leaves the last value in place.
            if (canInvokeControls)
            {
                this.WhenAnyValue(x => x.Numeric)
                    .Where(num => num != null)
                    .Select(num => num is MobileNumeric e && e.NumericAttributes[0].PhysioId.IsOneOf(150020u, 192668u))
                    .Subscribe(canInvoke => CanInvokeControls = canInvoke).DisposeWith(_disposables);
            }

            RemoveNumericCommand = ReactiveCommand.Create(() =>
            {
                // Uses the constructor's physioId, so later changes to the PhysioId property do
                // not change which item is removed.
                commands.RemovePhysioItem(physioId);
            });

            GetAvailableControlsCommand = ReactiveCommand.Create(() =>
            {
                commands.GetAvailableControls(Numeric);
            });

            GetAvailablePopupControlsCommand = ReactiveCommand.Create(() =>
            {
                // Emits only while CanInvokeControls is true, sending the current Numeric and the
                // subscription given at construction.
                if (CanInvokeControls)
                {
                    var invertedEd = new NumericControlsArguments
                    {
                        Numeric = (MobileNumeric)Numeric,
                        Subscription = subscriptionInfo,
                    };
                    _displayControlsSubject.OnNext(invertedEd);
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
