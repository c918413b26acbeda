using System;
using System.Collections.Generic;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The live data of one wave of a bed.
    /// </summary>
    public interface ISingleWavePhysioDataMgr : IDisposable
    {
        IObservable<SingleWavePhysioDataUpdate> PhysioDataAvailable { get; }

        List<MobileWave> AllManagedWaves { get; }
    }
}
