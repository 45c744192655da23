// Stand-in for uLink's BitStream and BitStreamCodec: typed values appended to a byte list and read back in order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using MongoDB.Bson;
using UnityEngine;

namespace uLink
{
	// Values carry no type tags: a reader must read the types that were written, in the same order.
	// Writing appends at the end; reading starts at the beginning; a read past the end throws.
	// A null string, array or BitStream is written as length -1 and read back as null.
	public class BitStream
	{
		readonly List<byte> data = new List<byte>();
		int position;
		/// <summary>
		/// Stored only: this stub writes and checks no type information whatever its value, while
		/// uLink's type-safe streams tag each value with its type and check it on read.
		/// </summary>
		public readonly bool isTypeSafe;

		public BitStream() { }

		public BitStream(bool isTypeSafe)
		{
			this.isTypeSafe = isTypeSafe;
		}

		public BitStream(byte[] bytes)
		{
			data.AddRange(bytes);
		}

		public bool isEOF {
			get { return position >= data.Count; }
		}

		// Everything written, whatever has been read.
		public byte[] ToArray()
		{
			return data.ToArray();
		}

		// A copy that reads on from where this one stands.
		public BitStream Clone()
		{
			BitStream copy = new BitStream(data.ToArray());
			copy.position = position;
			return copy;
		}

		// The unread rest as a stream of its own; this one is then at its end.
		public BitStream ReadRest()
		{
			return new BitStream(Take(data.Count - position));
		}

		void Put(byte[] bytes)
		{
			data.AddRange(bytes);
		}

		byte[] Take(int count)
		{
			if (count < 0 || position + count > data.Count)
				throw new EndOfStreamException("uLink.BitStream: read past the end");
			byte[] bytes = data.GetRange(position, count).ToArray();
			position += count;
			return bytes;
		}

		public void WriteBoolean(bool value) { data.Add(value ? (byte)1 : (byte)0); }
		public bool ReadBoolean() { return Take(1)[0] != 0; }
		public void WriteByte(byte value) { data.Add(value); }
		public byte ReadByte() { return Take(1)[0]; }
		public void WriteSByte(sbyte value) { data.Add((byte)value); }
		public sbyte ReadSByte() { return (sbyte)Take(1)[0]; }
		public void WriteInt16(short value) { Put(BitConverter.GetBytes(value)); }
		public short ReadInt16() { return BitConverter.ToInt16(Take(2), 0); }
		public void WriteUInt16(ushort value) { Put(BitConverter.GetBytes(value)); }
		public ushort ReadUInt16() { return BitConverter.ToUInt16(Take(2), 0); }
		public void WriteInt32(int value) { Put(BitConverter.GetBytes(value)); }
		public int ReadInt32() { return BitConverter.ToInt32(Take(4), 0); }
		public void WriteUInt32(uint value) { Put(BitConverter.GetBytes(value)); }
		public uint ReadUInt32() { return BitConverter.ToUInt32(Take(4), 0); }
		public void WriteInt64(long value) { Put(BitConverter.GetBytes(value)); }
		public long ReadInt64() { return BitConverter.ToInt64(Take(8), 0); }
		public void WriteUInt64(ulong value) { Put(BitConverter.GetBytes(value)); }
		public ulong ReadUInt64() { return BitConverter.ToUInt64(Take(8), 0); }
		public void WriteSingle(float value) { Put(BitConverter.GetBytes(value)); }
		public float ReadSingle() { return BitConverter.ToSingle(Take(4), 0); }
		public void WriteDouble(double value) { Put(BitConverter.GetBytes(value)); }
		public double ReadDouble() { return BitConverter.ToDouble(Take(8), 0); }
		public void WriteChar(char value) { Put(BitConverter.GetBytes(value)); }
		public char ReadChar() { return BitConverter.ToChar(Take(2), 0); }
		public void WriteDateTime(DateTime value) { WriteInt64(value.ToBinary()); }
		public DateTime ReadDateTime() { return DateTime.FromBinary(ReadInt64()); }
		public void WriteGuid(Guid value) { Put(value.ToByteArray()); }
		public Guid ReadGuid() { return new Guid(Take(16)); }
		public void WriteObjectId(ObjectId value) { Put(value.ToByteArray()); }
		public ObjectId ReadObjectId() { return new ObjectId(Take(12)); }

		public void WriteString(string value)
		{
			if (value == null) {
				WriteInt32(-1);
				return;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			WriteInt32(bytes.Length);
			Put(bytes);
		}

		public string ReadString()
		{
			int length = ReadInt32();
			return length < 0 ? null : Encoding.UTF8.GetString(Take(length));
		}

		public void WriteVector3(Vector3 value)
		{
			WriteSingle(value.x);
			WriteSingle(value.y);
			WriteSingle(value.z);
		}

		public Vector3 ReadVector3()
		{
			return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
		}

		public void WriteQuaternion(Quaternion value)
		{
			WriteSingle(value.x);
			WriteSingle(value.y);
			WriteSingle(value.z);
			WriteSingle(value.w);
		}

		public Quaternion ReadQuaternion()
		{
			return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
		}

		// A nested stream: all that was written into it.
		public void WriteBitStream(BitStream value)
		{
			if (value == null) {
				WriteInt32(-1);
				return;
			}
			WriteInt32(value.data.Count);
			data.AddRange(value.data);
		}

		public BitStream ReadBitStream()
		{
			int length = ReadInt32();
			return length < 0 ? null : new BitStream(Take(length));
		}

		// By the runtime type of the value.
		public void Write<T>(T value, params object[] codecOptions)
		{
			BitStreamCodec.Write(this, value, codecOptions);
		}

		public T Read<T>(params object[] codecOptions)
		{
			return (T)BitStreamCodec.Read(this, typeof(T), codecOptions);
		}

		public object Read(Type type, params object[] codecOptions)
		{
			return BitStreamCodec.Read(this, type, codecOptions);
		}
	}

	// Codecs by type: the built-in ones below, the types the game registers, enums as their underlying
	// type, arrays (an int count, then the elements), and other classes as their public fields in order.
	public static class BitStreamCodec
	{
		public delegate object Deserializer(BitStream stream, params object[] codecOptions);
		public delegate void Serializer(BitStream stream, object value, params object[] codecOptions);

		static readonly Dictionary<Type, Deserializer> readers = new Dictionary<Type, Deserializer>();
		static readonly Dictionary<Type, Serializer> writers = new Dictionary<Type, Serializer>();

		static BitStreamCodec()
		{
			Add<bool>((s, o) => s.ReadBoolean(), (s, v, o) => s.WriteBoolean((bool)v));
			Add<byte>((s, o) => s.ReadByte(), (s, v, o) => s.WriteByte((byte)v));
			Add<sbyte>((s, o) => s.ReadSByte(), (s, v, o) => s.WriteSByte((sbyte)v));
			Add<short>((s, o) => s.ReadInt16(), (s, v, o) => s.WriteInt16((short)v));
			Add<ushort>((s, o) => s.ReadUInt16(), (s, v, o) => s.WriteUInt16((ushort)v));
			Add<int>((s, o) => s.ReadInt32(), (s, v, o) => s.WriteInt32((int)v));
			Add<uint>((s, o) => s.ReadUInt32(), (s, v, o) => s.WriteUInt32((uint)v));
			Add<long>((s, o) => s.ReadInt64(), (s, v, o) => s.WriteInt64((long)v));
			Add<ulong>((s, o) => s.ReadUInt64(), (s, v, o) => s.WriteUInt64((ulong)v));
			Add<float>((s, o) => s.ReadSingle(), (s, v, o) => s.WriteSingle((float)v));
			Add<double>((s, o) => s.ReadDouble(), (s, v, o) => s.WriteDouble((double)v));
			Add<char>((s, o) => s.ReadChar(), (s, v, o) => s.WriteChar((char)v));
			Add<string>((s, o) => s.ReadString(), (s, v, o) => s.WriteString((string)v));
			Add<DateTime>((s, o) => s.ReadDateTime(), (s, v, o) => s.WriteDateTime((DateTime)v));
			Add<Guid>((s, o) => s.ReadGuid(), (s, v, o) => s.WriteGuid((Guid)v));
			Add<ObjectId>((s, o) => s.ReadObjectId(), (s, v, o) => s.WriteObjectId((ObjectId)v));
			Add<Vector3>((s, o) => s.ReadVector3(), (s, v, o) => s.WriteVector3((Vector3)v));
			Add<Quaternion>((s, o) => s.ReadQuaternion(), (s, v, o) => s.WriteQuaternion((Quaternion)v));
			Add<BitStream>((s, o) => s.ReadBitStream(), (s, v, o) => s.WriteBitStream((BitStream)v));
		}

		static void Add<T>(Deserializer deserializer, Serializer serializer)
		{
			readers[typeof(T)] = deserializer;
			writers[typeof(T)] = serializer;
		}

		// Arrays of T need nothing more: every array of a known element type is handled.
		public static void AddAndMakeArray<T>(Deserializer deserializer, Serializer serializer)
		{
			Add<T>(deserializer, serializer);
		}

		internal static void Write(BitStream stream, object value, object[] codecOptions)
		{
			Serializer writer;
			if (value == null) {
				stream.WriteInt32(-1);
				return;
			}
			Type type = value.GetType();
			if (writers.TryGetValue(type, out writer))
				writer(stream, value, codecOptions);
			else if (type.IsEnum)
				Write(stream, Convert.ChangeType(value, Enum.GetUnderlyingType(type)), codecOptions);
			else if (type.IsArray) {
				Array array = (Array)value;
				stream.WriteInt32(array.Length);
				foreach (object item in array)
					Write(stream, item, codecOptions);
			}
			else
				foreach (FieldInfo field in Fields(type))
					Write(stream, field.GetValue(value), codecOptions);
		}

		static IEnumerable<FieldInfo> Fields(Type type)
		{
			if (!type.IsClass || type.GetConstructor(Type.EmptyTypes) == null)
				throw new NotSupportedException("uLink.BitStream: no codec for " + type);
			return type.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(field => field.MetadataToken);
		}

		internal static object Read(BitStream stream, Type type, object[] codecOptions)
		{
			Deserializer reader;
			if (readers.TryGetValue(type, out reader))
				return reader(stream, codecOptions);
			if (type.IsEnum)
				return Enum.ToObject(type, Read(stream, Enum.GetUnderlyingType(type), codecOptions));
			if (type.IsArray) {
				int length = stream.ReadInt32();
				if (length < 0)
					return null;
				Array array = Array.CreateInstance(type.GetElementType(), length);
				for (int i = 0; i < length; i++)
					array.SetValue(Read(stream, type.GetElementType(), codecOptions), i);
				return array;
			}
			IEnumerable<FieldInfo> fields = Fields(type);
			object value = Activator.CreateInstance(type);
			foreach (FieldInfo field in fields)
				field.SetValue(value, Read(stream, field.FieldType, codecOptions));
			return value;
		}
	}
}
