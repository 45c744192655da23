// Staff record: an account with chat and room powers, sent by the lobby.
using MongoDB.Bson;
using uLink;

namespace Tanktastic {
	public class Administrator {
		// Ordered by power; Administrator and Developer rank alike.
		public enum Type : byte {
			None,
			SubModerator,
			Moderator,
			Administrator,
			Developer
		}

		public ObjectId Id;
		public Type type;

		public Administrator() { }

		public Administrator(ObjectId Id, Type type) {
			this.Id = Id;
			this.type = type;
		}

		public static void Serializer(BitStream stream, object value, params object[] codecOptions) {
			Administrator admin = (Administrator)value;
			stream.Write(admin.Id);
			stream.WriteByte((byte)admin.type);
		}

		public static object Deserializer(BitStream stream, params object[] codecOptions) {
			return new Administrator {
				Id = stream.Read<ObjectId>(),
				type = (Type)stream.ReadByte()
			};
		}
	}
}
