using System;
using Zentevik.CareTouch.InfoObjects;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// One user's share of a bed subscriber. Disposing the handle unsubscribes and releases it.
    /// </summary>
    public interface ISingleBedSubscriberHandle : IDisposable
    {
        BedSubscriptionInfo SubscriptionInfo { get; }

        SingleBedSubscriber BedSubscriber { get; }

        void Subscribe();

        void Unsubscribe();
    }
}
