/*
 * A serializable list of ChatMessage items, adding no behavior of its own.
 */
using System;
using System.Collections.Generic;

namespace CareEvent.EventCommunication.Model
{
	[Serializable]
	public class ChatMessageList : List<ChatMessage>
	{
	}
}
