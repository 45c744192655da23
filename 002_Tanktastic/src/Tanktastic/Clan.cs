// Clan record: a clan with its leader, members, applicants, treasury and ratings.
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using uLink;

namespace Tanktastic {
	public class Clan {
		public enum Perk : byte {
			ACADEMY
		}

		public const byte MIN_CAPACITY = 16;
		public const byte MAX_CAPACITY = 128;

		/// <summary>
		/// Stays empty until a record is read in, and Deserializer replaces it.
		/// </summary>
		public ObjectId Id = ObjectId.Empty;
		// The short tag, at least 3 upper-case letters; the clan chat channel is "c" + code.
		public string code = string.Empty;
		public string name = string.Empty;
		public Account leader;
		public Perk perk;
		// Grows by 16 places per upgrade, up to 128.
		public byte capacity = MIN_CAPACITY;
		public DateTime created;
		public uint gold;
		public uint silver;
		public uint dailyrating;
		public uint weeklyrating;
		public uint monthlyrating;
		// Members include the leader.
		public List<Account> members = new List<Account>();
		public List<Account> applicants = new List<Account>();

		/// <summary>
		/// Writes the fields in a fixed order that Deserializer reads back field by field. Adding,
		/// removing or reordering a field must change both methods together, or every later field
		/// is read wrongly.
		/// </summary>
		public static void Serializer(BitStream stream, object value, params object[] codecOptions) {
			Clan clan = (Clan)value;
			stream.Write(clan.Id);
			stream.WriteString(clan.code);
			stream.WriteString(clan.name);
			// The leader is written with the stream's generic Write, the same way WriteAccounts
			// writes each member and applicant.
			stream.Write(clan.leader);
			stream.WriteByte((byte)clan.perk);
			stream.WriteByte(clan.capacity);
			stream.WriteDateTime(clan.created);
			stream.WriteUInt32(clan.gold);
			stream.WriteUInt32(clan.silver);
			stream.WriteUInt32(clan.dailyrating);
			stream.WriteUInt32(clan.weeklyrating);
			stream.WriteUInt32(clan.monthlyrating);
			WriteAccounts(stream, clan.members);
			WriteAccounts(stream, clan.applicants);
		}

		public static object Deserializer(BitStream stream, params object[] codecOptions) {
			return new Clan {
				Id = stream.Read<ObjectId>(),
				code = stream.ReadString(),
				name = stream.ReadString(),
				leader = stream.Read<Account>(),
				perk = (Perk)stream.ReadByte(),
				capacity = stream.ReadByte(),
				created = stream.ReadDateTime(),
				gold = stream.ReadUInt32(),
				silver = stream.ReadUInt32(),
				dailyrating = stream.ReadUInt32(),
				weeklyrating = stream.ReadUInt32(),
				monthlyrating = stream.ReadUInt32(),
				members = ReadAccounts(stream),
				applicants = ReadAccounts(stream)
			};
		}

		private static void WriteAccounts(BitStream stream, List<Account> accounts) {
			// The count goes first as a 16-bit value so ReadAccounts knows how many entries
			// follow; an empty list is sent as just a count of 0.
			stream.WriteUInt16((ushort)accounts.Count);
			foreach (Account account in accounts)
				stream.Write(account);
		}

		private static List<Account> ReadAccounts(BitStream stream) {
			int count = stream.ReadUInt16();
			// Created with the read count as its capacity. A count of 0 yields an empty list, not
			// null, so members and applicants are never null after reading.
			List<Account> accounts = new List<Account>(count);
			for (int i = 0; i < count; i++)
				accounts.Add(stream.Read<Account>());
			return accounts;
		}
	}
}
