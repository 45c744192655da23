// Stand-in for the Jboy JSON writer: writes real JSON text through System.Text.Json; ToString gives the text.
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Jboy
{
	public class JsonWriter
	{
		private readonly MemoryStream stream = new MemoryStream();
		private readonly Utf8JsonWriter writer;

		public JsonWriter() {
			writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
		}

		public void WriteObjectStart() { writer.WriteStartObject(); }
		public void WriteObjectEnd() { writer.WriteEndObject(); }
		public void WriteArrayStart() { writer.WriteStartArray(); }
		public void WriteArrayEnd() { writer.WriteEndArray(); }
		public void WritePropertyName(string name) { writer.WritePropertyName(name); }
		public void WriteString(string value) { writer.WriteStringValue(value); }
		public void WriteNumber(int value) { writer.WriteNumberValue(value); }
		public void WriteNumber(float value) { writer.WriteNumberValue(value); }
		public void WriteBoolean(bool value) { writer.WriteBooleanValue(value); }

		public override string ToString() {
			writer.Flush();
			return Encoding.UTF8.GetString(stream.ToArray());
		}
	}
}
