/*
 * Represents one waveform item that owns its own data manager. The manager is created from the
 * subscription and physio id at construction and released on dispose, and removal is handed to the
 * shared IPhysioItemCommands.
 */
using Zentevik.CareTouch.InfoObjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;

namespace Zentevik.CareTouch.Business
{
    public class SinglePhysioWaveItemViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Guards Dispose so the data manager is disposed at most once.
        /// </summary>
        private bool _isDisposed;

        /// <summary>
        ///  Dispose objects defined inside this class
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            // None of unManaged fields declared in class are unmanaged
            // The following part is required when unmanaged object are defined inside this class
            if (disposing)
            {
                // The manager comes from the factory in the constructor and is owned by this
                // instance. The null check covers a factory that returned null.
                PhysioDataManager?.Dispose();
            }

            // Set even when disposing is false, so any later call returns at the guard.
            _isDisposed = true;
        }

        [Reactive]
        public bool IsDragDropMode { get; set; }
        [Reactive]
        public bool ShouldDisplayLowerMargin { get; set; }
        [Reactive]
        public bool IsSelected { get; set; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> RemovePhysioWaveCommand { get; }
        public uint PhysioId { get; }
        public ISingleWavePhysioDataMgr PhysioDataManager { get; }

        public SinglePhysioWaveItemViewModel(BedSubscriptionInfo subscriptionInfo, uint physioId, bool isDragDropMode, bool isSelected, IPhysioItemCommands commander, SingleWavePhysioDataMgrFactory factory)
        {
            PhysioDataManager = factory.Create(subscriptionInfo, physioId);
            PhysioId = physioId;
            IsDragDropMode = isDragDropMode;
            IsSelected = isSelected;

            RemovePhysioWaveCommand = ReactiveCommand.Create(() =>
            {
                // Passes the constructor's physioId, which always matches PhysioId because that
                // property has no setter.
                commander.RemovePhysioItem(physioId);
            });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
