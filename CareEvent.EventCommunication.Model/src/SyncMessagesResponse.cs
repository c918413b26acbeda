using System;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
	/// <summary>
	/// Sync list of chat messages and their status updates. RequestId is fixed at construction or
	/// by FromXml, and SessionKey ignores writes.
	/// </summary>
	[Serializable]
	public class SyncMessagesResponse : IXmlEventMessage
	{
		public EventMessages Type
		{
			get { return EventMessages.MessageSyncList; }
		}
		public string RequestId => _requestId;
		public string SessionKey
		{
			get { return string.Empty; }
			// Assignments are discarded, so SessionKey always reads back empty.
			set { }
		}
		public bool IsEncrypted => true;
		/// <summary>
		/// Transports a list of ChatMessage objects
		/// </summary>
		public ChatMessageList ChatMessages
		{
			get { return _chatMessages; }
			set { _chatMessages = value; }
		}

		/// <summary>
		/// Transports a list of ChatMessageUpdate objects - for 
		/// managing chat message state for various clients
		/// </summary>
		public ChatMessageUpdateList ChatMessageUpdates
		{
			get { return _chatMessageUpdates; }
			set { _chatMessageUpdates = value; }
		}

		/// <summary>
		/// This is an initialization constructor.
		/// Parameterless constructor is required for serialization.
		/// </summary>
		public SyncMessagesResponse()
		{
		}

		public SyncMessagesResponse(string requestId)
		{
			_requestId = requestId;
		}



		private const double Version = 1.0;
		private string _requestId = string.Empty;
		private ChatMessageList _chatMessages = new ChatMessageList();
		private ChatMessageUpdateList _chatMessageUpdates = new ChatMessageUpdateList();

		/// <summary>
		/// Retrieves a ChatMessageUpdate object from the xml reader. The inverse of
		/// WriteChatMessageUpdate.
		/// </summary>
		static private ChatMessageUpdate ParseChatMessageUpdate(XmlReader reader)
		{
			ChatMessageUpdate chatMessageUpdate = new ChatMessageUpdate();

			chatMessageUpdate.Id = EventXmlParseHelper.GetGuidAttribute(reader, "Id");
			// SeqId and Status default to -1 when absent, matching the -1 defaults used when
			// writing.
			chatMessageUpdate.SequenceId = EventXmlParseHelper.GetLongAttribute(reader, "SeqId", -1);
			chatMessageUpdate.GroupId = EventXmlParseHelper.GetGuidAttribute(reader, "GroupId");
			chatMessageUpdate.SenderId = EventXmlParseHelper.GetGuidAttribute(reader, "SenderId");
			chatMessageUpdate.DateTime = EventXmlParseHelper.GetDateAttribute(reader, "Date");
			chatMessageUpdate.UpdateType = (MessageStatuses)EventXmlParseHelper.GetIntAttribute(reader, "Status", -1);

			// Skip the "empty" element
			reader.Read();
			return chatMessageUpdate;
		}

		/// <summary>
		/// Inverse of ParseChatMessageUpdate; attribute names must stay in step with it.
		/// </summary>
		static private void WriteChatMessageUpdate(XmlWriter writer, ChatMessageUpdate msgUpdate)
		{
			writer.WriteStartElement("MessageStatusUpdate");

			EventXmlParseHelper.WriteAttribute(writer, "Id", msgUpdate.Id);
			EventXmlParseHelper.WriteAttribute(writer, "SeqId", msgUpdate.SequenceId, -1);
			EventXmlParseHelper.WriteAttribute(writer, "GroupId", msgUpdate.GroupId);
			EventXmlParseHelper.WriteAttribute(writer, "SenderId", msgUpdate.SenderId);
			EventXmlParseHelper.WriteAttribute(writer, "Date", msgUpdate.DateTime);
			EventXmlParseHelper.WriteAttribute(writer, "Status", (int)msgUpdate.UpdateType, -1);

			writer.WriteEndElement();
		}

		static private void WriteChatMessages(XmlWriter writer, ChatMessageList chatMessages)
		{
			// Push back each shallow chat message into a structure for handoff to the client
			foreach (ChatMessage chatMessage in chatMessages)
			{
				EventXmlParseHelper.WriteShallowChatMessage(writer, chatMessage, false);
			}
		}

		static private void WriteChatMessageUpdates(XmlWriter writer, ChatMessageUpdateList chatMessageUpdates)
		{
			// Push back each message update  into a structure for handoff to the client
			foreach (ChatMessageUpdate chatMessageUpdate in chatMessageUpdates)
			{
				WriteChatMessageUpdate(writer, chatMessageUpdate);
			}
		}

		public void ToXml(XmlWriter writer)
		{
			writer.WriteStartElement("MessageSyncList");

			EventXmlParseHelper.WriteAttribute(writer, "v", Version.ToString("F1", CultureInfo.InvariantCulture));
			EventXmlParseHelper.WriteAttribute(writer, "RequestId", _requestId);

			// All messages are written before all updates, but FromXml accepts the two in any
			// order.
			WriteChatMessages(writer, _chatMessages);
			WriteChatMessageUpdates(writer, _chatMessageUpdates);
			writer.WriteEndElement();
		}


		public void FromXml(XmlReader reader)
		{
			// structure - <MessageSyncList Version="" RequestId=""> </EventSync>
			// containing zero or more elements in any order of 
			//	<Message/>, or <MessageStatusUpdate/>
			reader.MoveToContent();

			// Read before ReadStartElement, which moves the reader past the attributes.
			_requestId = EventXmlParseHelper.GetStringAttribute(reader, "RequestId");

			reader.ReadStartElement("MessageSyncList");
			if (reader.NodeType != XmlNodeType.None)
			{
				while (reader.NodeType != XmlNodeType.EndElement)
				{
					if (reader.Name == "Message")
					{
						_chatMessages.Add(EventXmlParseHelper.ReadShallowChatMessage(reader));
					}
					else if (reader.Name == "MessageStatusUpdate")
					{
						_chatMessageUpdates.Add(ParseChatMessageUpdate(reader));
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
}
