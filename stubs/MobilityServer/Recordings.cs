// Stand-in for the hospital's Mobility server: the recorded monitoring data it replays, read from its data folder
// (by default the app's Mobility demo files, Zentevik.CareTouch.Business/Resources/DemoXMLFiles): the unit named in GetMyBedsResponse.xml
// and, for each bed, VitalsResponse.<bed>.<n>.xml, n = 1 the patient update, 2 the physio configuration, 3 onward
// the physio data (waves, numerics, alarms).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Zentevik.CareEvent.DeviceCommunication;
using Zentevik.CareTouch.Business;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;

namespace MobilityServer
{
    public sealed class Recordings
    {
        private const string VitalsPrefix = "VitalsResponse.";

        /// <summary> The file names' bed part for each bed id. </summary>
        private readonly Dictionary<string, string> _fileKeys = new Dictionary<string, string>();
        private readonly Dictionary<string, int> _fileCounts = new Dictionary<string, int>();
        private readonly string _folder;

        public Recordings(string folder)
        {
            _folder = folder;
            using (var reader = XmlReader.Create(Path.Combine(folder, "GetMyBedsResponse.xml"), XmlHelper.InteroperabilityReaderSettings))
            {
                reader.ReadToFollowing("Unit");
                Unit = new MobileUnit
                {
                    Name = reader.GetAttribute("Name"),
                    Id = Guid.Parse(reader.GetAttribute("Id")),
                    InstitutionName = reader.GetAttribute("InstitutionName"),
                    InstitutionId = Guid.Parse(reader.GetAttribute("InstitutionId"))
                };
            }

            var beds = new List<MobilePatient>();
            foreach (var group in Directory.GetFiles(folder, VitalsPrefix + "*.xml").Select(Path.GetFileNameWithoutExtension)
                         .GroupBy(name => name.Substring(VitalsPrefix.Length, name.LastIndexOf('.') - VitalsPrefix.Length)))
            {
                var patient = ((MobilePatientUpdateResponse)ReadFile(group.Key, 1)).Patient;
                _fileKeys[patient.Bed.Id] = group.Key;
                _fileCounts[patient.Bed.Id] = group.Count();
                beds.Add(patient);
            }

            Beds = beds.OrderBy(x => x.Bed.Label, StringComparer.OrdinalIgnoreCase).ToList();
        }

        public MobileUnit Unit { get; }

        /// <summary> Each bed with its patient, as its first recording (the patient update) gives them. </summary>
        public IReadOnlyList<MobilePatient> Beds { get; }

        public bool IsBed(string bedId) => bedId != null && _fileKeys.ContainsKey(bedId);

        public int FileCount(string bedId) => _fileCounts[bedId];

        /// <summary> A bed's recorded message n (1-based). </summary>
        public IMobileDeviceResponse Read(string bedId, int n) => ReadFile(_fileKeys[bedId], n);

        private IMobileDeviceResponse ReadFile(string fileKey, int n)
        {
            using (var reader = XmlReader.Create(Path.Combine(_folder, $"{VitalsPrefix}{fileKey}.{n}.xml"), XmlHelper.InteroperabilityReaderSettings))
            {
                switch (MobilityServerDataFormatter.ExtractResponseType(reader))
                {
                    case MobileDeviceResponses.PatientUpdateResponse:
                        return MobilePatientUpdateResponse.FromXml(reader);
                    case MobileDeviceResponses.PhysioConfigResponse:
                        return MobilePhysioConfigResponse.FromXml(reader);
                    case MobileDeviceResponses.PhysioDataResponse:
                        return MobilePhysioDataResponse.FromXml(reader);
                    default:
                        throw new InvalidDataException($"{fileKey}.{n}: not a patient update, physio configuration or physio data");
                }
            }
        }
    }
}
