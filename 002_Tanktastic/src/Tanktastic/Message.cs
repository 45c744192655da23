// Chat message: what ChatManager sends and the lobby passes on.
using System;
using MongoDB.Bson;
using uLink;

namespace Tanktastic {
	public class Message {
		// The first letter of the channel tells its kind: "l" lobby, "c" clan, "r" room.
		public string channel = string.Empty;
		public string text = string.Empty;
		// The sender and time are filled in by the lobby; the client sends them empty.
		public ObjectId sender = ObjectId.Empty;
		public string username = string.Empty;
		public DateTime time = DateTime.UtcNow;

		public Message() { }

		public Message(string channel, string text) {
			this.channel = channel;
			this.text = text;
		}

		public static void Serializer(BitStream stream, object value, params object[] codecOptions) {
			Message message = (Message)value;
			stream.WriteString(message.channel);
			stream.WriteString(message.text);
			stream.Write(message.sender);
			stream.WriteString(message.username);
			stream.WriteDateTime(message.time);
		}

		public static object Deserializer(BitStream stream, params object[] codecOptions) {
			return new Message {
				channel = stream.ReadString(),
				text = stream.ReadString(),
				sender = stream.Read<ObjectId>(),
				username = stream.ReadString(),
				time = stream.ReadDateTime()
			};
		}
	}
}
