using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// While the communication service runs, deletes stored data past its retention: patient physio
    /// settings not updated for SharedConstants.PatientPhysioSettingsRetentionInDays.
    /// </summary>
    public class DbPurgeMgr : IDisposable
    {
        private static readonly TimeSpan PurgeInterval = TimeSpan.FromHours(1);

        private readonly CareTouchProvider _provider;
        private readonly IScheduler _scheduler;
        private IDisposable _purging;

        public DbPurgeMgr() : this(CareTouchProvider.Instance, TaskPoolScheduler.Default)
        {
        }

        public DbPurgeMgr(CareTouchProvider provider, IScheduler scheduler)
        {
            _provider = provider;
            _scheduler = scheduler;
        }

        /// <summary>
        /// Purges at once and then every hour; a purge already running is restarted.
        /// </summary>
        public void StartPurging()
        {
            _purging?.Dispose();
            _purging = Observable.Timer(TimeSpan.Zero, PurgeInterval, _scheduler).Subscribe(x => Purge());
        }

        public void StopPurging()
        {
            _purging?.Dispose();
            _purging = null;
        }

        public void Dispose()
        {
            StopPurging();
        }

        private void Purge()
        {
            _provider.DeletePatientPhysioSettingsUpdatedBefore(_scheduler.Now.AddDays(-SharedConstants.PatientPhysioSettingsRetentionInDays));
        }
    }
}
