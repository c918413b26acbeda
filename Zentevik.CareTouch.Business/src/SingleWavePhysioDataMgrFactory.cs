/*
 * Creates managers through the constructor that resolves the default mobility service and sweep
 * sync; Create is virtual so subclasses can return another implementation.
 */
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareTouch.Business
{
    using System;
    using System.Reactive;

    using Zentevik.CareTouch.InfoObjects;

    public class SingleWavePhysioDataMgrFactory
    {
        public virtual ISingleWavePhysioDataMgr Create(BedSubscriptionInfo subscriptionInfo, UInt32 physioId)
        {
            return new SingleWavePhysioDataMgr(subscriptionInfo, physioId);
        }
    }
}
