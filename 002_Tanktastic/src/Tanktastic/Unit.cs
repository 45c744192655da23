// Owned-vehicle record: a player's unit with its camouflages and modifications.
using System.Collections.Generic;
using MongoDB.Bson;
using uLink;
using static GameData.Vehicles;

namespace Tanktastic {
	public class Unit {
		// One bought upgrade and its level (levels count from 1).
		public class Modification {
			public UpgradesInfo.UpgradeType type;
			public byte level;

			public Modification() { }

			public Modification(UpgradesInfo.UpgradeType type, byte level) {
				this.type = type;
				this.level = level;
			}
		}

		public ObjectId Id = ObjectId.Empty;
		public Species species;
		// The camouflage shown, and every camouflage bought; 0 is the one each unit comes with.
		public byte camouflage;
		public List<byte> camouflages = new List<byte> { 0 };
		// Bought upgrades, and those fitted to the unit.
		public List<Modification> availableModifications = new List<Modification>();
		public List<Modification> installedModifications = new List<Modification>();

		public Unit() { }

		public Unit(Species species) {
			this.species = species;
		}

		/// <summary>
		/// Writes the id, species and shown camouflage, then the camouflage list, then the bought
		/// and the fitted modifications; Deserializer reads the same fields in the same order.
		/// </summary>
		public static void Serializer(BitStream stream, object value, params object[] codecOptions) {
			Unit unit = (Unit)value;
			stream.Write(unit.Id);
			stream.WriteByte((byte)unit.species);
			stream.WriteByte(unit.camouflage);
			// The count goes first, as one byte, so the reader knows how many camouflage bytes
			// follow.
			stream.WriteByte((byte)unit.camouflages.Count);
			foreach (byte c in unit.camouflages)
				stream.WriteByte(c);
			WriteModifications(stream, unit.availableModifications);
			WriteModifications(stream, unit.installedModifications);
		}

		public static object Deserializer(BitStream stream, params object[] codecOptions) {
			Unit unit = new Unit();
			unit.Id = stream.Read<ObjectId>();
			unit.species = (Species)stream.ReadByte();
			unit.camouflage = stream.ReadByte();
			int count = stream.ReadByte();
			// The default list {0} is replaced by exactly what was sent, so camouflage 0 is there
			// only if the sender listed it.
			unit.camouflages = new List<byte>(count);
			for (int i = 0; i < count; i++)
				unit.camouflages.Add(stream.ReadByte());
			unit.availableModifications = ReadModifications(stream);
			unit.installedModifications = ReadModifications(stream);
			return unit;
		}

		/// <summary>
		/// A one-byte count is followed by two bytes per modification, type then level; for
		/// example, two modifications take 1 + 2×2 = 5 bytes.
		/// </summary>
		private static void WriteModifications(BitStream stream, List<Modification> list) {
			stream.WriteByte((byte)list.Count);
			foreach (Modification m in list) {
				stream.WriteByte((byte)m.type);
				stream.WriteByte(m.level);
			}
		}

		private static List<Modification> ReadModifications(BitStream stream) {
			int count = stream.ReadByte();
			List<Modification> list = new List<Modification>(count);
			for (int i = 0; i < count; i++)
				list.Add(new Modification((UpgradesInfo.UpgradeType)stream.ReadByte(), stream.ReadByte()));
			return list;
		}
	}
}
