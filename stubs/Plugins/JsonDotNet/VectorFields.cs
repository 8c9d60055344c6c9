// Part of the Json.NET for Unity converters' stand-in (no type of that SDK): writes and reads the
// named float fields of a JSON object, which the vector and matrix converters are made of.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace JsonDotNet.Extras.CustomConverters
{
	internal static class VectorFields
	{
		public static void Write(JsonWriter writer, string name, float value)
		{
			writer.WritePropertyName(name);
			writer.WriteValue(value);
		}

		/// <summary>
		/// Reads the object the reader is on to its end, handing each number field to set; fields
		/// of other kinds are skipped.
		/// </summary>
		public static void Read(JsonReader reader, Action<string, float> set)
		{
			if (reader.TokenType != JsonToken.StartObject)
				throw new JsonSerializationException("Expected a JSON object, got " + reader.TokenType + " at " + reader.Path);

			while (reader.Read())
			{
				if (reader.TokenType == JsonToken.EndObject)
					return;
				if (reader.TokenType == JsonToken.Comment)
					continue;
				if (reader.TokenType != JsonToken.PropertyName)
					throw new JsonSerializationException("Expected a field name, got " + reader.TokenType + " at " + reader.Path);

				string name = (string)reader.Value;
				if (!reader.Read())
					break;

				if (reader.TokenType == JsonToken.Integer || reader.TokenType == JsonToken.Float)
					set(name, Convert.ToSingle(reader.Value, CultureInfo.InvariantCulture));
				else
					reader.Skip();
			}
			throw new JsonSerializationException("Unexpected end of JSON in an object");
		}
	}
}
