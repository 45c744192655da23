// Friend request: one player asking another to be friends.
using System;
using MongoDB.Bson;
using uLink;

namespace Tanktastic {
	public class FriendInvitation {
		public ObjectId Id;
		public Account sender;
		public Account receiver;
		public DateTime created;

		/// <summary>
		/// Deserializer needs this parameterless constructor to build the invitation with an object
		/// initializer.
		/// </summary>
		public FriendInvitation() { }

		public FriendInvitation(ObjectId Id, Account sender, Account receiver, DateTime created) {
			this.Id = Id;
			this.sender = sender;
			this.receiver = receiver;
			this.created = created;
		}

		// Two copies of one invitation are equal, so a repeated delivery is found in a list.
		public override bool Equals(object obj) {
			FriendInvitation other = obj as FriendInvitation;
			// Sender, receiver and created play no part in equality.
			return other != null && other.Id == Id;
		}

		public override int GetHashCode() {
			// Hashing only Id keeps GetHashCode consistent with Equals, so copies of one
			// invitation agree as hash-set members or dictionary keys.
			return Id.GetHashCode();
		}

		/// <summary>
		/// Writes Id, sender, receiver, then created; Deserializer reads them back in that same
		/// order, so adding or moving a field here must be mirrored there.
		/// </summary>
		public static void Serializer(BitStream stream, object value, params object[] codecOptions) {
			FriendInvitation invitation = (FriendInvitation)value;
			stream.Write(invitation.Id);
			stream.Write(invitation.sender);
			stream.Write(invitation.receiver);
			stream.WriteDateTime(invitation.created);
		}

		public static object Deserializer(BitStream stream, params object[] codecOptions) {
			return new FriendInvitation {
				Id = stream.Read<ObjectId>(),
				sender = stream.Read<Account>(),
				receiver = stream.Read<Account>(),
				created = stream.ReadDateTime()
			};
		}
	}
}
