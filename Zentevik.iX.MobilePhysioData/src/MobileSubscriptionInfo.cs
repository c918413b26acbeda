using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zentevik.iX.MobilePhysioData
{
    /// <summary>
    /// Class for issuing subscription information for numriecs
    /// and waves.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoBuf.ProtoContract]
    public class MobileSubscriptionInfo
    {
        private string _bedId = string.Empty;
        private MobileDataFormats _dataTypes;
        private ushort _maxNumerics;
        private ushort _maxWaves;
        private ushort _dataDelay;
        private bool _isDeduplicated;

        /// <summary>
        /// The bed id of the patient in which subscription needed
        /// </summary>
        [DataMember]
        [ProtoBuf.ProtoMember(1)]
        public string BedId
        {
            get => _bedId;
            set => _bedId = value;
        }

        /// <summary>
        /// The format of the data. 
        /// If Numerics then MaxNumerics are considered while filtering the data.
        /// If Waves then MaxWaves are considered while filtering the data.
        /// If Both then both MaxNumerics and MaxWaves are considered while fitering the data.
        /// </summary>
        [DataMember]
        [ProtoBuf.ProtoMember(2)]
        public MobileDataFormats DataTypes
        {
            get => _dataTypes;
            set => _dataTypes = value;
        }

        /// <summary>
        /// The maxiumum limit per payload for Numerics.
        /// </summary>
        [DataMember]
        [ProtoBuf.ProtoMember(3)]
        public ushort MaxNumerics
        {
            get => _maxNumerics;
            set => _maxNumerics = value;
        }

        /// <summary>
        /// The maxiumum limit per payload for Waves.
        /// </summary>
        [DataMember]
        [ProtoBuf.ProtoMember(4)]
        public ushort MaxWaves
        {
            get => _maxWaves;
            set => _maxWaves = value;
        }

        /// <summary>
        /// Inidcates data delay for payloads.
        /// </summary>
        [DataMember]
        [ProtoBuf.ProtoMember(5)]
        public ushort DataDelay
        {
            get => _dataDelay;
            set => _dataDelay = value;
        }

        /// <summary>
        /// Flag to indicate subscription as deduplicated
        /// </summary>
        [DataMember]
        [ProtoBuf.ProtoMember(6)]
        public bool IsDeduplicated
        {
            get => _isDeduplicated;
            set => _isDeduplicated = value;
        }

        /// <summary>
        /// This method aggregates the individual subscription info into a single consolidated
        /// subscription info.
        /// </summary>
        public static MobileSubscriptionInfo Aggregate(IEnumerable<MobileSubscriptionInfo> subscriptions)
        {
            // For an empty sequence the result keeps these defaults: empty BedId, no data types,
            // zero limits and not deduplicated.
            var result = new MobileSubscriptionInfo();

            foreach (var si in subscriptions)
            {
                // The last subscription's BedId wins, so the inputs are expected to share one bed.
                result.BedId = si.BedId;
                // Example: one input with Numerics and one with Waves give both flags.
                result.DataTypes |= si.DataTypes;
                // Example: MaxNumerics of 5 and 12 give 12, and MaxWaves of 0 and 3 give 3.
                result.MaxNumerics = Math.Max(result.MaxNumerics, si.MaxNumerics);
                result.MaxWaves = Math.Max(result.MaxWaves, si.MaxWaves);
                // The longest requested delay is kept.
                result.DataDelay = Math.Max(result.DataDelay, si.DataDelay);
                // The merged request is deduplicated as soon as any one input asks for it.
                result.IsDeduplicated = result.IsDeduplicated || si.IsDeduplicated;
            }

            return result;
        }
    }
}
