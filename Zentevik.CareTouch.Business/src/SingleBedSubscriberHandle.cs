/*
 * Ties one subscription, and the subscriber's mobility service, to a SingleBedSubscriber.
 * Subscribe starts the service and subscribes, and Unsubscribe reverses both. Dispose unsubscribes
 * and then releases the subscriber. A flag makes a repeated Subscribe or Unsubscribe do nothing.
 */
using System;
using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Business
{
    public class SingleBedSubscriberHandle : ISingleBedSubscriberHandle, IDisposable
    {
        private bool _isSubscribed;

        private bool _isDisposed;

        /// <summary>
        /// Unsubscribing comes before Release, so this handle's subscription is ended first. The
        /// flag stops a second Release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // cleanup managed objects by calling their dispose() methods.

                    this.Unsubscribe();
                    this.BedSubscriber.Release();
                }

                _isDisposed = true;
            }
        }

        #region Public Properties
        public BedSubscriptionInfo SubscriptionInfo { get; }
        public SingleBedSubscriber BedSubscriber { get; }
        #endregion

        #region Life Cycle 

        public SingleBedSubscriberHandle(BedSubscriptionInfo subscriptionInfo, SingleBedSubscriber bedSubscriber)
        {
            SubscriptionInfo = subscriptionInfo.CloneJson();
            BedSubscriber = bedSubscriber;
        }

        #endregion
        #region Public Methods

        public virtual void Subscribe()
        {
            // Once disposed, a handle never subscribes again, since its subscriber has already
            // been released.
            if (!_isSubscribed && !_isDisposed)
            {
                BedSubscriber.MobilityService.Start();
                BedSubscriber.Subscribe(this.SubscriptionInfo);
                _isSubscribed = true;
            }
        }

        public virtual void Unsubscribe()
        {
            if (_isSubscribed)
            {
                BedSubscriber.MobilityService.Stop();
                BedSubscriber.Unsubscribe(this.SubscriptionInfo);

                _isSubscribed = false;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion
    }
}
