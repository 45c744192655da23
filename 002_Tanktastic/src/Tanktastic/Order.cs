// Shop order: one in-app purchase, sent by CommerceManager to the lobby.
using System;
using MongoDB.Bson;
using uLink;

namespace Tanktastic {
	public class Order {
		public enum State : byte {
			Pending,
			Paid,
			Unpaid
		}

		// The lobby gives the order its id; the client sends it empty.
		public ObjectId Id = ObjectId.Empty;
		public string sku = string.Empty;
		public State state;
		public DateTime created = DateTime.UtcNow;

		public Order() { }

		public Order(string sku) {
			this.sku = sku;
		}

		public static void Serializer(BitStream stream, object value, params object[] codecOptions) {
			Order order = (Order)value;
			stream.Write(order.Id);
			stream.WriteString(order.sku);
			stream.WriteByte((byte)order.state);
			stream.WriteDateTime(order.created);
		}

		public static object Deserializer(BitStream stream, params object[] codecOptions) {
			return new Order {
				Id = stream.Read<ObjectId>(),
				sku = stream.ReadString(),
				state = (State)stream.ReadByte(),
				created = stream.ReadDateTime()
			};
		}
	}
}
