using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// A message exchanged with the event server. Type names the message, RequestId pairs a
    /// request with its response, and the session key is stamped on by the sender.
    /// </summary>
    public interface IEventMessage
    {
        EventMessages Type { get; }

        string RequestId { get; }

        string SessionKey { get; set; }

        /// <summary>
        /// True when the serialized body is encrypted before it goes on the wire.
        /// </summary>
        bool IsEncrypted { get; }
    }

    /// <summary>
    /// Writes itself to and reads itself from XML.
    /// </summary>
    public interface IXmlConvertible
    {
        void ToXml(XmlWriter writer);

        void FromXml(XmlReader reader);
    }

    /// <summary>
    /// A message sent as XML; its root element is named after its EventMessages member.
    /// </summary>
    public interface IXmlEventMessage : IEventMessage, IXmlConvertible
    {
    }

    /// <summary>
    /// A message sent as JSON; its numeric Type property names it.
    /// </summary>
    public interface IJsonEventMessage : IEventMessage
    {
    }
}
