/*
 * Contract for a metric such as MobileWave: Id, BasePhysioId, equality test, attribute enumeration
 * and a periodic-data check.
 */
using System;
using System.Collections.Generic;

namespace Zentevik.iX.MobilePhysioData
{
    public interface IMobileMetric
    {
        Guid Id { get; set; }

        uint BasePhysioId { get; set; }

        bool IsEqual(IMobileMetric metric);

        IEnumerable<IMobileAttribute> GetAttributes();

        bool ContainsPeriodics();
    }
}
