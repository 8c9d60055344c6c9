// Stand-in for Json.NET for Unity's JsonDotNet.Extras.CustomConverters.Vector2Converter: writes a
// Vector2 as {"x":..,"y":..} and reads it back (Json.NET's own handling of Unity vectors loops
// through their normalized property).
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace JsonDotNet.Extras.CustomConverters
{
	public class Vector2Converter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(Vector2) || objectType == typeof(Vector2?);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value == null)
			{
				writer.WriteNull();
				return;
			}

			Vector2 vector = (Vector2)value;
			writer.WriteStartObject();
			VectorFields.Write(writer, "x", vector.x);
			VectorFields.Write(writer, "y", vector.y);
			writer.WriteEndObject();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return objectType == typeof(Vector2) ? (object)Vector2.zero : null;

			Vector2 vector = (existingValue is Vector2) ? (Vector2)existingValue : Vector2.zero;
			VectorFields.Read(reader, (name, number) =>
			{
				switch (name)
				{
					case "x": vector.x = number; break;
					case "y": vector.y = number; break;
				}
			});
			return vector;
		}
	}
}
