// Stand-in for Json.NET for Unity's JsonDotNet.Extras.CustomConverters.Vector4Converter: writes a
// Vector4 as {"x":..,"y":..,"z":..,"w":..} and reads it back (Json.NET's own handling of Unity
// vectors loops through their normalized property).
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace JsonDotNet.Extras.CustomConverters
{
	public class Vector4Converter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(Vector4) || objectType == typeof(Vector4?);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value == null)
			{
				writer.WriteNull();
				return;
			}

			Vector4 vector = (Vector4)value;
			writer.WriteStartObject();
			VectorFields.Write(writer, "x", vector.x);
			VectorFields.Write(writer, "y", vector.y);
			VectorFields.Write(writer, "z", vector.z);
			VectorFields.Write(writer, "w", vector.w);
			writer.WriteEndObject();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return objectType == typeof(Vector4) ? (object)Vector4.zero : null;

			Vector4 vector = (existingValue is Vector4) ? (Vector4)existingValue : Vector4.zero;
			VectorFields.Read(reader, (name, number) =>
			{
				switch (name)
				{
					case "x": vector.x = number; break;
					case "y": vector.y = number; break;
					case "z": vector.z = number; break;
					case "w": vector.w = number; break;
				}
			});
			return vector;
		}
	}
}
