// Stand-in for Json.NET for Unity's JsonDotNet.Extras.CustomConverters.Vector3Converter: writes a
// Vector3 as {"x":..,"y":..,"z":..} and reads it back (Json.NET's own handling of Unity vectors
// loops through their normalized property).
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace JsonDotNet.Extras.CustomConverters
{
	public class Vector3Converter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(Vector3) || objectType == typeof(Vector3?);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value == null)
			{
				writer.WriteNull();
				return;
			}

			Vector3 vector = (Vector3)value;
			writer.WriteStartObject();
			VectorFields.Write(writer, "x", vector.x);
			VectorFields.Write(writer, "y", vector.y);
			VectorFields.Write(writer, "z", vector.z);
			writer.WriteEndObject();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return objectType == typeof(Vector3) ? (object)Vector3.zero : null;

			Vector3 vector = (existingValue is Vector3) ? (Vector3)existingValue : Vector3.zero;
			VectorFields.Read(reader, (name, number) =>
			{
				switch (name)
				{
					case "x": vector.x = number; break;
					case "y": vector.y = number; break;
					case "z": vector.z = number; break;
				}
			});
			return vector;
		}
	}
}
