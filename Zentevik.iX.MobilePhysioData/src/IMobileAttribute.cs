/*
 * Contract for a metric attribute with an Id, numeric PhysioId, Label and equality test.
 */
using System;

namespace Zentevik.iX.MobilePhysioData
{
    public interface IMobileAttribute
    {
        Guid Id { get; set; }

        uint PhysioId { get; set; }

        string Label { get; set; }

        bool IsEqual(IMobileAttribute attribute);
    }
}
