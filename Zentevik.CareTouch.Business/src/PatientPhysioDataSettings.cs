/*
 * Holds one patient's physio display settings for a bed and setting type: which physio ids are
 * removed and the order of the rest. It is identified by a key built from those three values.
 */
using System;
using System.Collections.Generic;

namespace Zentevik.CareTouch.Business {

    public class PatientPhysioDataSettings {

        /// <summary>
        /// For example, patient "P1", bed "B2" and type Unknown give "P1-B2-Unknown".
        /// </summary>
        public string UniqueSettingsKey => string.Format("{0}-{1}-{2}", PatientId, BedId, PhysioSettingType);

        /// <summary>
        /// Same format as the instance key, so a key can be built for lookup without an instance.
        /// </summary>
        public static string GetUniqueSettingsKey(string patientId, string bedId, PatientPhysioSettingType physioSettingType) =>
                                                string.Format("{0}-{1}-{2}", patientId, bedId, physioSettingType);

        public string PatientId { get; set; } = string.Empty;

        public string BedId { get; set; } = string.Empty;

        public PatientPhysioSettingType PhysioSettingType { get; set; } = PatientPhysioSettingType.Unknown;

        public DateTimeOffset UpdateTime { get; set; } = DateTimeOffset.Now;

        public IList<uint> RemovedPhysioIds { get; set; } = new List<uint>();

        public IList<uint> OrderedPhysioIds { get; set; } = new List<uint>();

    }
}
