using System;
using System.Collections.Generic;
using System.Xml;

namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// What an NFC tag written by this app holds.
    /// </summary>
    public enum NfcDataType
    {
        Unknown = 0,
        Configuration = 1
    }

    /// <summary>
    /// The items of an NFC tag's data.
    /// </summary>
    public enum NfcDataItemType
    {
        Hostname = 1,
        Port = 2,
        ConnectionType = 3,
        PatientMonitoringHostname = 4,
        PatientMonitoringPort = 5
    }

    /// <summary>
    /// The data of an NFC tag: its type and its items, written to and read from the tag as XML.
    /// </summary>
    public class NfcDataInfo
    {
        public NfcDataType Type { get; set; }

        public Dictionary<NfcDataItemType, string> Data { get; } = new Dictionary<NfcDataItemType, string>();

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("NfcData");
            writer.WriteAttributeString("Type", Type.ToString());
            foreach (var item in Data)
            {
                writer.WriteStartElement("Item");
                writer.WriteAttributeString("Key", item.Key.ToString());
                writer.WriteString(item.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public void FromXml(XmlReader reader)
        {
            reader.MoveToContent();

            // An unknown type name leaves Unknown, which the reader of the tag turns away.
            Type = Enum.TryParse(reader.GetAttribute("Type"), out NfcDataType type) ? type : NfcDataType.Unknown;
            Data.Clear();

            // An empty <NfcData/> has no end tag and no items.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.ReadStartElement("NfcData");
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Item" &&
                    Enum.TryParse(reader.GetAttribute("Key"), out NfcDataItemType key))
                {
                    Data[key] = reader.ReadElementContentAsString();
                }
                else
                {
                    reader.Skip();
                }
            }
            reader.ReadEndElement();
        }
    }
}
