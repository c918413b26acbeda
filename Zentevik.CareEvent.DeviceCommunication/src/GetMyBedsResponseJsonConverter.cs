/*
 * Converts between a JSON bed-list message and a MobileGetMyBedsResponse through Newtonsoft.Json's
 * converter hooks. ReadJson loads the whole object into a JObject, then walks the Units array and
 * each unit's Beds array. It builds one MobilePatientList per unit and collects the ids of beds
 * flagged as assigned. WriteJson emits the same shape back, writing numbers, GUIDs and the
 * assigned flag as strings. It derives each bed's IsAssigned from membership in AssignedBeds
 * rather than from a per-bed field.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zentevik.iX.MobilePhysioData;
using System;
using System.Globalization;

namespace Zentevik.CareEvent.DeviceCommunication
{
    public class GetMyBedsResponseJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Matches the exact type only, so a subclass of MobileGetMyBedsResponse is not routed
            // to this converter.
            return objectType == typeof(MobileGetMyBedsResponse);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObject = JObject.Load(reader);
            MobileGetMyBedsResponse response = new MobileGetMyBedsResponse();

            // Parsing with the invariant culture reads "1.0" as 1.0 under any locale; a missing or
            // unparsable "v" leaves V at its constructed value.
            if (jObject.TryGetValue("v", out var versionToken) && 
                double.TryParse(versionToken.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var version))
                response.V = version;

            if (jObject.TryGetValue("RequestId", out var requestId))
                response.RequestId = requestId.ToString();

            if (jObject.TryGetValue("Units", out var unitsArray))
            {
                foreach (var unitToken in unitsArray)
                {
                    var unit = new MobileUnit();
                    var bedList = new MobilePatientList();
                    // The unit and its list are registered in the map first and filled afterwards;
                    // beds are added to this same list object below.
                    response.UnitToPatients[unit] = bedList;

                    unit.Name = unitToken.SelectToken("Name")?.ToString() ?? string.Empty;
                    // A missing Id or InstitutionId becomes Guid.Empty, but a present value that
                    // is not a valid GUID makes ToObject throw, which is not caught here.
                    unit.Id = unitToken.SelectToken("Id")?.ToObject<Guid>() ?? Guid.Empty;
                    unit.InstitutionId = unitToken.SelectToken("InstitutionId")?.ToObject<Guid>() ?? Guid.Empty;
                    unit.InstitutionName = unitToken.SelectToken("InstitutionName")?.ToString() ?? string.Empty;

                    var bedsArray = unitToken.SelectToken("Beds");
                    if (bedsArray != null)
                    {
                        foreach (var bedToken in bedsArray)
                        {
                            var bed = new MobilePatient();
                            bedList.Add(bed);

                            bed.Bed.Id = bedToken.SelectToken("Id")?.ToString() ?? string.Empty;
                            bed.Bed.Label = bedToken.SelectToken("Label")?.ToString() ?? string.Empty;
                            bed.Bed.MobileBedLabel = bedToken.SelectToken("MobileBedLabel")?.ToString() ?? string.Empty;
                            bed.Info.Id = bedToken.SelectToken("PatientId")?.ToString() ?? string.Empty;
                            bed.Info.DisplayName = bedToken.SelectToken("DisplayName")?.ToString() ?? string.Empty;
                            bed.Info.PrimaryId = bedToken.SelectToken("PrimaryId")?.ToString() ?? string.Empty;

                            string isAssignedString = bedToken.SelectToken("IsAssigned")?.ToString() ?? string.Empty;
                            // Any non-empty value other than "0" counts as assigned: "1" or a JSON
                            // true (read as "True") gives true, while "0" or a missing key gives
                            // false.
                            bool isAssigned = !string.IsNullOrEmpty(isAssignedString) && isAssignedString != "0";
                            // The same bed id can appear under more than one unit, so the Contains
                            // check keeps one entry per id in AssignedBeds.
                            if (isAssigned && !response.AssignedBeds.Contains(bed.Bed.Id))
                            {
                                response.AssignedBeds.Add(bed.Bed.Id);
                            }
                        }
                    }
                }
            }

            return response;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var response = value as MobileGetMyBedsResponse;

            writer.WriteStartObject();
            // V is written with one decimal as a string, e.g. 2 becomes "2.0", which ReadJson
            // parses back as a float.
            writer.WritePropertyName("v"); writer.WriteValue(response.V.ToString("F1", CultureInfo.InvariantCulture));
            // Type is written as its numeric value in a string; ReadJson never reads "Type", so a
            // round trip leaves it at its default.
            writer.WritePropertyName("Type"); writer.WriteValue(((int)response.Type).ToString());
            writer.WritePropertyName("RequestId"); writer.WriteValue(response.RequestId);
            writer.WritePropertyName("Units");

            writer.WriteStartArray();
            foreach (var unitToPatient in response.UnitToPatients)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("Name"); writer.WriteValue(unitToPatient.Key.Name);
                writer.WritePropertyName("Id"); writer.WriteValue(unitToPatient.Key.Id.ToString());
                writer.WritePropertyName("InstitutionName"); writer.WriteValue(unitToPatient.Key.InstitutionName);
                writer.WritePropertyName("InstitutionId"); writer.WriteValue(unitToPatient.Key.InstitutionId.ToString());

                writer.WritePropertyName("Beds");
                writer.WriteStartArray();
                foreach (var bed in unitToPatient.Value)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("Id"); writer.WriteValue(bed.Bed.Id.ToString());
                    writer.WritePropertyName("Label"); writer.WriteValue(bed.Bed.Label);
                    writer.WritePropertyName("MobileBedLabel"); writer.WriteValue(bed.Bed.MobileBedLabel);
                    writer.WritePropertyName("PatientId"); writer.WriteValue(bed.Info.Id);
                    writer.WritePropertyName("DisplayName"); writer.WriteValue(bed.Info.DisplayName);
                    writer.WritePropertyName("PrimaryId"); writer.WriteValue(bed.Info.PrimaryId);

                    // The flag comes from AssignedBeds, so a bed id repeated across units reports
                    // the same value in every unit.
                    var isAssigned = response.AssignedBeds.Contains(bed.Bed.Id);
                    // Convert.ToUInt16 maps true to 1 and false to 0, so the flag is written as
                    // "1" or "0", matching what ReadJson accepts.
                    writer.WritePropertyName("IsAssigned"); writer.WriteValue(Convert.ToUInt16(isAssigned).ToString());

                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            writer.WriteEndArray();

            writer.WriteEndObject();
        }
    }
}
