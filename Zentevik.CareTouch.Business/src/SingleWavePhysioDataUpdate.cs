/*
 * Holds one published snapshot of managed waves plus, for channel-0 waves, the current
 * enumerations; both default to empty collections instead of null.
 */
using System.Collections.Generic;
using System.Linq;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareTouch.Business
{
    public class SingleWavePhysioDataUpdate
    {
        public IEnumerable<MobileWave> AllManagedWaves { get; set; }= Enumerable.Empty<MobileWave>();
        public IList<MobileEnumeration> Enumerations { get; set; } = new MobileEnumerationList();
    }
}
