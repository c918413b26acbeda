using System;
using System.Drawing;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// A numeric (vital sign) sent with an event, made of one or more elements.
    /// </summary>
    [Serializable]
    public class EventNumeric
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public uint BasePhysioId { get; set; }

        public uint PhysioId { get; set; }

        public string Label { get; set; } = string.Empty;

        public string DisplayValue { get; set; } = string.Empty;

        public Color Color { get; set; } = Color.White;

        public string UnitLabel { get; set; } = string.Empty;

        public bool IsAperiodic { get; set; }

        public DateTimeOffset AperiodicTime { get; set; } = DateTimeOffset.MinValue;

        public short MaxValues { get; set; }

        public ushort Scale { get; set; }

        public EventNumericElementList NumericElements { get; set; } = new EventNumericElementList();
    }

    /// <summary>
    /// One value of a numeric with its limits. NaN stands for no value.
    /// </summary>
    [Serializable]
    public class EventNumericElement
    {
        public uint PhysioId { get; set; }

        public string Label { get; set; } = string.Empty;

        public float Value { get; set; } = float.NaN;

        public string DisplayValue { get; set; } = string.Empty;

        public float LowerLimit { get; set; } = float.NaN;

        public float UpperLimit { get; set; } = float.NaN;

        public EventValidityTypes Validity { get; set; }

        public bool IsAlarmingOff { get; set; }
    }
}
