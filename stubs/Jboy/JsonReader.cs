// Stand-in for the Jboy JSON reader: reads JSON text token by token through System.Text.Json; a token other than the one asked for throws.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace Jboy
{
	public class JsonReader
	{
		private readonly List<JsonTokenType> types = new List<JsonTokenType>();
		private readonly List<string> texts = new List<string>();
		private int next;

		public JsonReader(string json) {
			Utf8JsonReader reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(json));
			while (reader.Read()) {
				types.Add(reader.TokenType);
				texts.Add(reader.TokenType == JsonTokenType.PropertyName || reader.TokenType == JsonTokenType.String ? reader.GetString() : Encoding.UTF8.GetString(reader.ValueSpan));
			}
		}

		public void ReadObjectStart() { Take(JsonTokenType.StartObject); }
		public void ReadObjectEnd() { Take(JsonTokenType.EndObject); }
		public bool TryReadObjectEnd() { return TryTake(JsonTokenType.EndObject); }
		public void ReadArrayStart() { Take(JsonTokenType.StartArray); }
		public bool TryReadArrayEnd() { return TryTake(JsonTokenType.EndArray); }
		public string ReadPropertyName() { return Take(JsonTokenType.PropertyName); }

		public double ReadNumber() {
			return double.Parse(Take(JsonTokenType.Number), System.Globalization.CultureInfo.InvariantCulture);
		}

		private bool TryTake(JsonTokenType type) {
			if (next >= types.Count || types[next] != type)
				return false;
			next++;
			return true;
		}

		private string Take(JsonTokenType type) {
			if (!TryTake(type))
				throw new FormatException("JSON: expected " + type + " at token " + next);
			return texts[next - 1];
		}
	}
}
