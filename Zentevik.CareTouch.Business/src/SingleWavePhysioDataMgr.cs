/*
 * Subscribes to one bed's physio-data stream, keeps a bounded history of waves for a single physio
 * id and republishes each accepted wave as a snapshot update. The constructor attaches handlers to
 * the PhysioData and CurrentEnumerations streams before it starts the subscription. Incoming
 * packets go through OnPhysioDataReceived, which fills in missing segment sequences, enqueues the
 * wave under _lock and pushes a SingleWavePhysioDataUpdate. OnNewEnumerations caches enumerations
 * separately, and they are attached only to updates for channel-0 waves. Dispose unsubscribes and
 * releases every subscription once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive.Concurrency;

using DynamicData;

using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using Zentevik.iX.DependencyInjection;
using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Business
{
    public class SingleWavePhysioDataMgr : ISingleWavePhysioDataMgr, IDisposable
    {
        /// <summary>
        /// Capacity for ordinary waves, and also the most waves AllManagedWaves returns.
        /// </summary>
        private const int NumberOfWavesToStore = 30;
        /// <summary>
        /// Capacity used instead when the first wave enqueued is a slow wave.
        /// </summary>
        private const int NumberOfSlowWavesToStore = 120;

        /// <summary>
        /// Seeded with an empty update, so a new subscriber immediately gets either that or the
        /// latest update.
        /// </summary>
        private readonly BehaviorSubject<SingleWavePhysioDataUpdate> _physioDataUpdated = new BehaviorSubject<SingleWavePhysioDataUpdate>(
            new SingleWavePhysioDataUpdate());

        /// <summary>
        /// Guarded by _lock and swapped for a larger queue only while it is still empty.
        /// </summary>
        private FixedSizeQueue<MobileWave> _allWavesQueue = new FixedSizeQueue<MobileWave>(NumberOfWavesToStore);
        private IList<MobileEnumeration> _currentEnumerations = new MobileEnumerationList();

        /// <summary>
        /// Zero disables filtering, so the first wave of each packet is accepted whatever its id.
        /// </summary>
        private readonly uint _wavePhysioId;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private readonly ISingleBedSubscriberHandle _subscriberHandle;
        private readonly object _lock = new object();

        public SingleWavePhysioDataMgr(
            BedSubscriptionInfo subscriptionInfo,
            uint physioId)
            : this(
                subscriptionInfo,
                physioId,
                MobilityConnectionService.Instance,
                ComponentResolver.Resolve<GlobalWaveSweepSync>())
        {
        }

        public SingleWavePhysioDataMgr(BedSubscriptionInfo subscriptionInfo,
            uint physioId,
            MobilityConnectionService mobilityService,
            GlobalWaveSweepSync globalSweepSync
        )
        {
            // The format is forced to physio data plus wave segments on the CloneJson result
            // rather than on subscriptionInfo itself.
            var bedSubscriptionInfo = subscriptionInfo.CloneJson();
            bedSubscriptionInfo.DataFormat = MobileDataFormats.PhysioData | MobileDataFormats.WaveSegment;

            _subscriberHandle = mobilityService.GetBedSubscriber(bedSubscriptionInfo);

            // Both stream subscriptions and the handle go into _disposables, so one Dispose
            // releases them all.
            _subscriberHandle.BedSubscriber.PhysioData.Subscribe(OnPhysioDataReceived).DisposeWith(_disposables);
            _subscriberHandle.BedSubscriber.CurrentEnumerations.ToCollection().Subscribe(OnNewEnumerations).DisposeWith(_disposables);

            _subscriberHandle.DisposeWith(_disposables);

            _wavePhysioId = physioId;

            // Started last, after the handlers are attached and the physio id is stored.
            _subscriberHandle.Subscribe();
        }

        public IObservable<SingleWavePhysioDataUpdate> PhysioDataAvailable => _physioDataUpdated.AsObservable();

        public double TimeWhenLastBufferFilled { get; private set; }

        public ulong LastReceivedSequenceId { get; private set; }

        public List<MobileWave> AllManagedWaves
        {
            get
            {
                // Returns only the newest NumberOfWavesToStore waves: with 120 slow waves queued
                // it skips 90 and returns 30, while with 12 it skips none.
                lock (_lock)
                {
                    return _allWavesQueue
                        .Skip(Math.Max(0, _allWavesQueue.Count() - NumberOfWavesToStore))
                        .ToList();
                }
            }
        }

        private void OnNewEnumerations(IReadOnlyCollection<MobileEnumeration> newEnums)
        {
            _currentEnumerations = newEnums.ToList<MobileEnumeration>();
        }

        private void OnPhysioDataReceived(MobilePhysioData physioData)
        {
            // Recorded for every packet, even one with no matching wave.
            LastReceivedSequenceId = physioData.Sequence;

            foreach (var wave in physioData.Waves)
            {
                var first = wave.WaveAttributes.First();

                // Matching uses only the first attribute's PhysioId.
                if (first.PhysioId == _wavePhysioId || _wavePhysioId == 0)
                {
                    //In some cases the waves may not have a sequence number
                    foreach (var waveSegment in wave.WaveSegments)
                    {
                        // Only leading segments with sequence 0 take the packet's sequence, and
                        // the first nonzero one stops the fill; for example, segments 0,0,7 in
                        // packet 5 become 5,5,7.
                        if (waveSegment.Sequence != 0)
                        {
                            break;
                        }
                        waveSegment.Sequence = physioData.Sequence;
                    }

                    var newUpdate = new SingleWavePhysioDataUpdate();

                    lock (_lock)
                    {
                        //If empty and the wave is a slow wave(interval of time is different), replace the queue
                        if (_allWavesQueue.Count == 0 && first.IsSlowWave)
                        {
                            _allWavesQueue = new FixedSizeQueue<MobileWave>(NumberOfSlowWavesToStore);
                        }

                        _allWavesQueue.Enqueue(wave);

                        // A separate list, so subscribers never iterate the live queue.
                        newUpdate.AllManagedWaves = _allWavesQueue.ToList();

                        // Other channels leave Enumerations as the update's empty default list.
                        if (wave.WaveAttributes.Last().Channel == 0)
                        {
                            newUpdate.Enumerations = _currentEnumerations;
                        }
                    }

                    // Published after the lock is released.
                    _physioDataUpdated.OnNext(newUpdate);
                    // Only the first matching wave in a packet is stored and published.
                    return;
                }
            }
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            // The guard turns repeated calls into no-ops; the handle is unsubscribed before
            // _disposables disposes it along with the stream subscriptions.
            if (!_disposables.IsDisposed)
            {
                _subscriberHandle.Unsubscribe();
                _disposables.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
