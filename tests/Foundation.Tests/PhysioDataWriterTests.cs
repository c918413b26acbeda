/*
 * Checks that a heart-rate numeric serialises to XML and JSON with the same values, that its
 * cached XML can be copied into an enclosing writer, and that copies made by the data contract
 * serializer can still produce cached XML. CreateHeartRate builds the shared fixture: one
 * attribute with one limit, and one compound with one value, linked by the attribute id.
 * DataContractCopy performs the round trip that the last test relies on.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;

namespace Foundation.Tests
{
    public class PhysioDataWriterTests
    {
        private static MobileNumeric CreateHeartRate()
        {
            // The compound refers back to the attribute through this id, so both objects must be
            // given the same value.
            var attributeId = Guid.NewGuid();
            var attribute = new MobileNumericAttribute
            {
                Id = attributeId, PhysioId = 147842, Label = "HR", UnitLabel = "bpm", Color = Color.Lime, MaxValues = 1, Scale = 0
            };
            attribute.NumericLimits.Add(new MobileNumericLimit { PhysioId = 147842, LowerLimit = 50.5f, UpperLimit = 120 });
            var compound = new MobileNumericCompound
            {
                AttributeId = attributeId, DisplayValue = "72", Time = new DateTimeOffset(2024, 1, 2, 3, 4, 5, 500, TimeSpan.FromHours(1))
            };
            compound.NumericValues.Add(new MobileNumericValue { PhysioId = 147842, Label = "HR", Value = 72.5f, DisplayValue = "72", IsOngoing = true });
            var numeric = new MobileNumeric { Id = Guid.NewGuid(), BasePhysioId = 147842 };
            numeric.NumericAttributes.Add(attribute);
            numeric.NumericCompounds.Add(compound);
            return numeric;
        }

        [Fact]
        public void NumericXmlAndJsonCarryTheSameValues()
        {
            var numeric = CreateHeartRate();

            var xml = XElement.Parse(numeric.GetXml(XmlHelper.InteroperabilityWriterSettings));
            Assert.Equal("Numeric", xml.Name.LocalName);
            Assert.Equal("HR", xml.Element("NumericAttributes").Element("NumericAttribute").Element("Label").Value);
            // Color.Lime is written as its alpha-red-green-blue hex value.
            Assert.Equal("FF00FF00", xml.Descendants("Color").Single().Value);
            Assert.Equal("50.5", xml.Descendants("LowerLimit").Single().Value);
            var compound = xml.Element("NumericCompounds").Element("NumericCompound");
            Assert.Equal("2024-01-02T03:04:05.5+01:00", compound.Element("Time").Value);
            Assert.Equal("72.5", compound.Descendants("Value").Single().Value);
            // A true boolean is expected as "1" in the interoperability XML.
            Assert.Equal("1", compound.Descendants("IsOngoing").Single().Value);

            // DateParseHandling.None keeps Time as the raw string, so the offset and the trimmed
            // fraction can be compared exactly instead of being turned into a DateTime.
            var json = JObject.Load(new JsonTextReader(new StringReader(numeric.ToJson())) { DateParseHandling = DateParseHandling.None });
            Assert.Equal(numeric.Id.ToString(), (string)json["Id"]);
            Assert.Equal("147842", (string)json["BasePhysioId"]);
            Assert.Equal("HR", (string)json["NumericAttribute"][0]["Label"]);
            Assert.Equal("50.5", (string)json["NumericAttribute"][0]["NumericLimit"][0]["LowerLimit"]);
            Assert.Equal("2024-01-02T03:04:05.5+01:00", (string)json["NumericCompound"][0]["Time"]);
        }

        [Fact]
        public void CachedXmlCanBeCopiedIntoAnOuterMessage()
        {
            // Messages embed each metric's cached XML node by node, written with the message
            // writer's own settings, so the fragment must carry no XML declaration.
            var numeric = CreateHeartRate();
            var output = new MemoryStream();
            using (var writer = XmlWriter.Create(output, XmlHelper.InteroperabilityWriterSettings))
            {
                writer.WriteStartElement("Numerics");
                using (var reader = XmlReader.Create(new StringReader(numeric.GetCachedXml(writer.Settings))))
                {
                    writer.WriteNode(reader, true);
                }
                writer.WriteEndElement();
            }

            var bytes = output.ToArray();
            // A first byte of '<' shows that the writer puts no byte order mark in front of the
            // markup.
            Assert.Equal((byte)'<', bytes[0]);
            var message = XElement.Parse(Encoding.UTF8.GetString(bytes));
            Assert.Equal("72", message.Element("Numeric").Descendants("DisplayValue").First().Value);
        }

        private static T DataContractCopy<T>(T value)
        {
            // The write-then-read round trip creates a new instance, so fields that are not part
            // of the contract keep their default values.
            var serializer = new DataContractSerializer(typeof(T));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, value);
            stream.Position = 0;
            return (T)serializer.ReadObject(stream);
        }

        [Fact]
        public void DataContractCopiesCanBeWrittenAgain()
        {
            // The data contract serializer runs no constructor or field initializer.
            var settings = XmlHelper.InteroperabilityWriterSettings;
            // Each metric type is copied and then asked for cached XML, so state that is only set
            // up during construction must not be required.
            Assert.Equal("72", XElement.Parse(DataContractCopy(CreateHeartRate()).GetCachedXml(settings)).Descendants("DisplayValue").First().Value);
            Assert.StartsWith("<Enumeration", DataContractCopy(new MobileEnumeration { BasePhysioId = 1 }).GetCachedXml(settings));
            Assert.StartsWith("<Alert", DataContractCopy(new MobileAlert { Label = "HR high" }).GetCachedXml(settings));
            Assert.StartsWith("<Wave", DataContractCopy(new MobileWave { BasePhysioId = 1 }).GetCachedXml(settings));

            var samples = DataContractCopy(new MobileUshortCollection(new ushort[] { 1, 0x1234 }));
            // Copying the already deserialised collection again checks that Samples survive a
            // second round trip, not just the first.
            Assert.Equal(new ushort[] { 1, 0x1234 }, DataContractCopy(samples).Samples);
        }
    }
}
