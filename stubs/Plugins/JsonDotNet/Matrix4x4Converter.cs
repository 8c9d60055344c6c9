// Stand-in for Json.NET for Unity's JsonDotNet.Extras.CustomConverters.Matrix4x4Converter: writes
// a Matrix4x4 as its 16 fields {"m00":..,"m01":..,...,"m33":..} and reads it back (Json.NET's own
// handling would also write its computed properties, and loop through them).
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace JsonDotNet.Extras.CustomConverters
{
	public class Matrix4x4Converter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(Matrix4x4) || objectType == typeof(Matrix4x4?);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value == null)
			{
				writer.WriteNull();
				return;
			}

			Matrix4x4 matrix = (Matrix4x4)value;
			writer.WriteStartObject();
			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 4; column++)
					VectorFields.Write(writer, "m" + row + column, matrix[row, column]);
			}
			writer.WriteEndObject();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return objectType == typeof(Matrix4x4) ? (object)new Matrix4x4() : null;

			Matrix4x4 matrix = (existingValue is Matrix4x4) ? (Matrix4x4)existingValue : new Matrix4x4();
			VectorFields.Read(reader, (name, number) =>
			{
				// m<row><column>, each 0 to 3.
				if (name.Length == 3 && name[0] == 'm' && name[1] >= '0' && name[1] <= '3' && name[2] >= '0' && name[2] <= '3')
					matrix[name[1] - '0', name[2] - '0'] = number;
			});
			return matrix;
		}
	}
}
