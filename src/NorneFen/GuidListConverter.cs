using System;
using System.Linq;
using System.Runtime.CompilerServices;

using Newtonsoft;
using Http = Newtonsoft.Json;
using Newtonsoft.Json;

namespace NorneFen
{
    /// <summary>
    /// Stores a GuidList in JSON as one string made from its ToString form.
    /// </summary>
    public class GuidListConverter : Http.JsonConverter
    {
        //
        // 요약:
        //     Writes the JSON representation of the object.
        //
        // 매개 변수:
        //   writer:
        //     The System.Newtonsoft.Json.JsonWriter to write to.
        //
        //   value:
        //     The value.
        //
        //   serializer:
        //     The calling serializer.
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            GuidList groupId = (GuidList)value;
            writer.WriteValue(groupId.ToString());
        }

        //
        // 요약:
        //     Determines whether this instance can convert the specified object type.
        //
        // 매개 변수:
        //   objectType:
        //     Type of the object.
        //
        // 반환 값:
        //     true if this instance can convert the specified object type; otherwise, false.
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(GuidList);
        }
        
        //
        // 요약:
        //     Reads the JSON representation of the object.
        //
        // 매개 변수:
        //   reader:
        //     The System.Newtonsoft.Json.JsonReader to read from.
        //
        //   objectType:
        //     Type of the object.
        //
        //   existingValue:
        //     The existing value of object being read.
        //
        //   serializer:
        //     The calling serializer.
        //
        // 반환 값:
        //     The object value.
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string value = reader.Value as string;
            // A null or empty JSON string becomes GuidList.Empty, not null.
            if (string.IsNullOrEmpty(value)) return GuidList.Empty;
            
            return new GuidList(value);
        }
    }
}
