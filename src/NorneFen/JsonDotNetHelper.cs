/*
 * Wraps Json.NET so objects can be written to, and filled from, JSON text, JToken trees and BSON
 * bytes through three shared serializers. Each public method picks a mode (plain, network or
 * observable) and calls a private worker for its format. The worker gets the Serializer for that
 * mode from GetSerializer, pushes the caller's flags into it, then serializes or populates. All
 * three Serializer instances share one converter list and build their settings lazily, so
 * AddJsonConverter has to reset them before a new converter takes effect. Readers treat empty
 * input as success and warn when content remains after the first value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using JsonDotNet.Extras.CustomConverters;

namespace NorneFen
{
    public static class JsonDotNetHelper
    {
        /// <summary>
        /// Holds one contract resolver and lazily builds the Json.NET settings and serializer from
        /// it and the converter list; Reset discards both so the next access rebuilds them.
        /// </summary>
        public class Serializer
        {
            /// <summary>
            /// Shared by reference with the static list, so converters added later are seen once
            /// Reset forces the settings to be rebuilt.
            /// </summary>
            private List<JsonConverter> mJsonConverterList;
            private JsonSerializerSettings mJsonSettings;
            private JsonSerializer mJsonSerializer;
            private IContractResolver mContractResolver;
            /// <summary>
            /// Kept apart from mContractResolver so the flags property can reach the data-container
            /// resolver; stays null for the plain serializer.
            /// </summary>
            private DataContainerContractResolver mDataContainerContractResolver;

            /// <summary>
            /// Uses a DataContainerContractResolver built from the two include switches, which
            /// makes flags meaningful for this instance.
            /// </summary>
            public Serializer(List<JsonConverter> jsonConverterList, bool includeNetworkData, bool includeObservableData)
            {
                mJsonConverterList = jsonConverterList;
                mDataContainerContractResolver = new DataContainerContractResolver(includeNetworkData, includeObservableData);
                mContractResolver = mDataContainerContractResolver;
            }

            /// <summary>
            /// Plain mode: Json.NET's DefaultContractResolver, no data-container resolver, so flags
            /// are ignored.
            /// </summary>
            public Serializer(List<JsonConverter> jsonConverterList)
            {
                mJsonConverterList = jsonConverterList;
                mDataContainerContractResolver = null;
                mContractResolver = new DefaultContractResolver();
            }

            /// <summary>
            /// Built on first use; the converter list is copied to an array at that moment, so
            /// later list changes need Reset. Replace makes Populate swap in new collections and
            /// objects instead of merging into existing ones.
            /// </summary>
            public JsonSerializerSettings jsonSettings
            {
                get
                {
                    if (mJsonSettings == null)
                    {
                        mJsonSettings = new JsonSerializerSettings()
                        {
                            Converters = mJsonConverterList.ToArray(),
                            ContractResolver = mContractResolver,
                            ObjectCreationHandling = ObjectCreationHandling.Replace
                        };
                    }
                    return mJsonSettings;
                }
            }

            /// <summary>
            /// Created once from jsonSettings and reused until Reset clears it.
            /// </summary>
            public JsonSerializer jsonSerializer
            {
                get
                {
                    if (mJsonSerializer == null)
                    {
                        mJsonSerializer = JsonSerializer.Create(jsonSettings);
                    }
                    return mJsonSerializer;
                }
            }

            /// <summary>
            /// Forwards to the data-container resolver; on the plain serializer the getter returns
            /// null and the setter does nothing.
            /// </summary>
            public List<string> flags
            {
                get
                {
                    return mDataContainerContractResolver != null ? mDataContainerContractResolver.flags : null;
                }
                set
                {
                    if (mDataContainerContractResolver != null)
                    {
                        mDataContainerContractResolver.flags = value;
                    }
                }
            }

            /// <summary>
            /// Clears only the cached objects; the resolver and its flags are kept.
            /// </summary>
            public void Reset()
            {
                mJsonSettings = null;
                mJsonSerializer = null;
            }
        }

        /// <summary>
        /// One builder reused by every ToJson call; its text is copied out before the next call
        /// clears it.
        /// </summary>
        static private StringBuilder mStringBuilder = new StringBuilder(128);
		static private StringWriter mStringWriter;
		/// <summary>
		/// Lazily wraps the same shared builder with invariant culture, so text written here and by
		/// ToJson lands in one buffer.
		/// </summary>
		static public StringWriter stringWriter
		{
			get 
			{ 
				if (mStringWriter == null)
				{
					mStringWriter = new StringWriter(mStringBuilder, CultureInfo.InvariantCulture);
				}
				return mStringWriter; 
			}
		}
        /// <summary>
        /// Converters for Unity matrix and vector types and GUID lists, applied by all three
        /// serializers.
        /// </summary>
        static private List<JsonConverter> mJsonConverterList
        = new List<JsonConverter>(new JsonConverter[]
            {
                new Matrix4x4Converter(),
                new Vector2Converter(),
                new Vector3Converter(),
                new Vector4Converter(),
                new GuidListConverter(),
            }
        );

        /// <summary>
        /// Plain mode serializer, also used by every generic FromJson, FromJToken and FromBson
        /// overload.
        /// </summary>
        static private Serializer mSerializer_Default = new Serializer(mJsonConverterList);
        static public Serializer serializer_Default { get { return mSerializer_Default; } }

        static private Serializer mSerializer_Network = new Serializer(mJsonConverterList, true, false);
        static public Serializer serializer_Network { get { return mSerializer_Network; } }

        static private Serializer mSerializer_Observable = new Serializer(mJsonConverterList, false, true);
        static public Serializer serializer_Observable { get { return mSerializer_Observable; } }

        /// <summary>
        /// A converter whose type is already listed is only warned about and still added, so the
        /// list can hold two of one type. All three serializers are reset so each one's next use
        /// picks up the new list.
        /// </summary>
        static public void AddJsonConverter(JsonConverter jsonConverter)
        {
            if (mJsonConverterList.Exists(x => x.GetType() == jsonConverter.GetType()))
            {
                LogMon.LogWarning("DotNetJsonHelper.AddJsonConverter() warning : already added JsonConverter (" + jsonConverter.GetType().Name + ") !!!");
            }
            mJsonConverterList.Add(jsonConverter);
            mSerializer_Default.Reset();
            mSerializer_Network.Reset();
            mSerializer_Observable.Reset();
        }

        /// <summary>
        /// When both switches are true the network serializer wins, e.g. (true, true) returns
        /// mSerializer_Network.
        /// </summary>
        static private Serializer GetSerializer(bool includeNetworkData, bool includeObservableData)
        {
            if (!includeNetworkData && !includeObservableData)
            {
                return mSerializer_Default;
            }
            else if (includeNetworkData)
            {
                return mSerializer_Network;
            }
            else if (includeObservableData)
            {
                return mSerializer_Observable;
            }
            return null;
        }

        #region Json to object

        /// <summary>
        /// Plain mode; flags pass through, but the plain serializer ignores them.
        /// </summary>
        static public string ToJson(object value, List<string> flags = null, bool indented = false)
        {
            return ToJson(value, false, false, flags, indented);

        }

        static public string NetworkDataToJson(IDataContainer dataContainer, List<string> flags = null, bool indented = false)
        {
            return ToJson(dataContainer, true, false, flags, indented);
        }

        static public string ObservableDataToJson(IDataContainer dataContainer, List<string> flags = null, bool indented = false)
        {
            return ToJson(dataContainer, false, true, flags, indented);
        }

        /// <summary>
        /// The flags are assigned on every call, null included, so flags from an earlier call on
        /// the same serializer do not carry over.
        /// </summary>
        static private string ToJson(object value, bool includeNetworkData, bool includeObservableData, List<string> flags, bool indented = false)
        {
            var serializer = GetSerializer(includeNetworkData, includeObservableData);
            if (serializer == null)
            {
                LogMon.LogError("JsonDotNetHelper.ToJson() error : can't find Serializer !!!");
                return string.Empty;
            }

            serializer.flags = flags;

			// Empties the shared builder so the result holds only this value's text.
			mStringBuilder.Length = 0;
            var stringWriter = new StringWriter(mStringBuilder, CultureInfo.InvariantCulture);
            // Disposing the JsonTextWriter flushes pending output into the builder before it is
            // read below.
            using (var jsonTextWriter = new JsonTextWriter(stringWriter))
            {
                jsonTextWriter.Formatting = (indented ? Formatting.Indented : Formatting.None);
                serializer.jsonSerializer.Serialize(jsonTextWriter, value);
            }
            // ToString copies the builder contents, so the returned string survives the next
            // call's reset.
            return stringWriter.ToString();
        }

        /// <summary>
        /// Fills the existing object in place rather than creating a new one.
        /// </summary>
        static public bool FromJson(object value, string json)
        {
            return FromJson(value, json, false, false);
        }

        static public bool JsonToNetworkData(IDataContainer dataContainer, string json)
        {
            return FromJson(dataContainer, json, true, false);
        }

        static public bool JsonToObservableData(IDataContainer dataContainer, string json)
        {
            return FromJson(dataContainer, json, false, true);
        }

        /// <summary>
        /// Returns true for null or empty json without touching value, false when no serializer is
        /// found or parsing throws (the exception is logged). Trailing content only produces a
        /// warning and still returns true.
        /// </summary>
        static private bool FromJson(object value, string json, bool includeNetworkData, bool includeObservableData)
        {
            if (string.IsNullOrEmpty(json))
            {
                return true;
            }

            var serializer = GetSerializer(includeNetworkData, includeObservableData);
            if (serializer == null)
            {
                LogMon.LogError("JsonDotNetHelper.FromJson() error : can't find Serializer !!!");
                return false;
            }

            try
            {
                var reader = new StringReader(json);
                using (var jsonReader = new JsonTextReader(reader))
                {
                    serializer.jsonSerializer.Populate(jsonReader, value);
                    // A further readable token that is not a comment means the text held more than
                    // one value, e.g. "{}{}".
                    if (jsonReader.Read() && jsonReader.TokenType != JsonToken.Comment)
                    {
                        LogMon.LogWarning("JsonDotNetHelper.FromJson() warning : Additional text found in JSON string after finishing deserializing object.");
                    }
                }
                return true;
            }
            catch(Exception e)
            {
                LogMon.LogException(e);
            }
            return false;
        }

        /// <summary>
        /// Creates a new instance with the plain serializer; empty input or any exception (logged)
        /// yields default(T), such as null for reference types.
        /// </summary>
        static public T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            T value = default(T);

            try
            {
                var reader = new StringReader(json);
                using (var jsonReader = new JsonTextReader(reader))
                {
					value = (T)serializer_Default.jsonSerializer.Deserialize(jsonReader, typeof(T));
                    if (jsonReader.Read() && jsonReader.TokenType != JsonToken.Comment)
                    {
                        LogMon.LogWarning("JsonDotNetHelper.FromJson() warning : Additional text found in JSON string after finishing deserializing object.");
                    }
                }
            }
            catch(Exception e)
            {
                LogMon.LogException(e);
            }
            return value;
        }

        #endregion

        #region Json to token

        /// <summary>
        /// Builds a JToken tree instead of text, with the same mode selection as ToJson.
        /// </summary>
        static public JToken ToJToken(object value, List<string> flags = null)
        {
            return ToJToken(value, false, false, flags);
        }

        static public JToken NetworkDataToJToken(IDataContainer dataContainer, List<string> flags = null)
        {
            return ToJToken(dataContainer, true, false, flags);
        }

        static public JToken ObservableDataToJToken(IDataContainer dataContainer, List<string> flags = null)
        {
            return ToJToken(dataContainer, false, true, flags);
        }

        /// <summary>
        /// Unlike the text path, serialization errors are caught here; the token written so far,
        /// possibly null, is still returned.
        /// </summary>
        static private JToken ToJToken(object value, bool includeNetworkData, bool includeObservableData, List<string> flags)
        {
            var serializer = GetSerializer(includeNetworkData, includeObservableData);
            if (serializer == null)
            {
                LogMon.LogError("JsonDotNetHelper.ToJToken() error : can't find Serializer !!!");
                return string.Empty;
            }

            serializer.flags = flags;

            using (var jsonTokenWriter = new JTokenWriter())
            {
                try
                {
                    jsonTokenWriter.Formatting = Formatting.None;
                    serializer.jsonSerializer.Serialize(jsonTokenWriter, value);
                }
                catch (Exception e)
                {
                    LogMon.LogException(e);
                }
                // The token is read after the try block, so the partial tree is returned even when
                // Serialize threw.
                return jsonTokenWriter.Token;
            }
        }

        static public bool FromJToken(object value, JToken token)
        {
            return FromJToken(value, token, false, false);
        }

        static public bool JTokenToNetworkData(IDataContainer dataContainer, JToken token)
        {
            return FromJToken(dataContainer, token, true, false);
        }

        static public bool JTokenToObservableData(IDataContainer dataContainer, JToken token)
        {
            return FromJToken(dataContainer, token, false, true);
        }

        /// <summary>
        /// Same contract as the text FromJson: a null token counts as success, exceptions are
        /// logged and give false.
        /// </summary>
        static private bool FromJToken(object value, JToken token, bool includeNetworkData, bool includeObservableData)
        {
            if (token == null)
            {
                return true;
            }

            var serializer = GetSerializer(includeNetworkData, includeObservableData);
            if (serializer == null)
            {
                LogMon.LogError("JsonDotNetHelper.FromJToken() error : can't find Serializer !!!");
                return false;
            }

            try
            {
                using (var jsonTokenReader = new JTokenReader(token))
                {
                    serializer.jsonSerializer.Populate(jsonTokenReader, value);
                    if (jsonTokenReader.Read() && jsonTokenReader.TokenType != JsonToken.Comment)
                    {
                        LogMon.LogWarning("JsonDotNetHelper.FromJToken() warning : Additional token found in JToken after finishing deserializing object.");
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                LogMon.LogException(e);
            }
            return false;
        }

        /// <summary>
        /// No try block here, so deserialization errors propagate to the caller; a null token gives
        /// default(T).
        /// </summary>
        static public T FromJToken<T>(JToken token)
        {
            if (token == null)
            {
                return default(T);
            }

            using (var jsonTokenReader = new JTokenReader(token))
            {
				T value = (T)serializer_Default.jsonSerializer.Deserialize(jsonTokenReader, typeof(T));
                if (jsonTokenReader.Read() && jsonTokenReader.TokenType != JsonToken.Comment)
                {
                    LogMon.LogWarning("JsonDotNetHelper.FromJToken() warning : Additional token found in JToken after finishing deserializing object.");
                }
                return value;
            }
        }

        #endregion

        #region Bson to object

        /// <summary>
        /// Encodes the value as BSON bytes through the chosen mode's serializer.
        /// </summary>
        static public byte[] ToBson(object value, List<string> flags = null)
        {
            return ToBson(value, false, false, flags);
        }

        static public byte[] NetworkDataToBson(IDataContainer dataContainer, List<string> flags = null)
        {
            return ToBson(dataContainer, true, false, flags);
        }

        static public byte[] ObservableDataToBson(IDataContainer dataContainer, List<string> flags = null)
        {
            return ToBson(dataContainer, false, true, flags);
        }

        /// <summary>
        /// Returns null, not an empty array, when no serializer is found.
        /// </summary>
        static private byte[] ToBson(object value, bool includeNetworkData, bool includeObservableData, List<string> flags)
        {
            var serializer = GetSerializer(includeNetworkData, includeObservableData);
            if (serializer == null)
            {
                LogMon.LogError("JsonDotNetHelper.ToBson() error : can't find Serializer !!!");
                return null;
            }

            serializer.flags = flags;

            var stream = new MemoryStream();
            using (var bsonWriter = new BsonWriter(stream))
            {
                serializer.jsonSerializer.Serialize(bsonWriter, value);
            }
            // MemoryStream.ToArray still returns the written bytes after the BsonWriter has closed
            // the stream.
            return stream.ToArray();
        }

        static public bool FromBson(object value, byte[] bson)
        {
            return FromBson(value, bson, false, false);
        }

        static public bool BsonToNetworkData(IDataContainer dataContainer, byte[] bson)
        {
            return FromBson(dataContainer, bson, true, false);
        }

        static public bool BsonToObservableData(IDataContainer dataContainer, byte[] bson)
        {
            return FromBson(dataContainer, bson, false, true);
        }

        /// <summary>
        /// A null or zero-length array counts as success with the target unchanged; exceptions are
        /// logged and return false.
        /// </summary>
        static private bool FromBson(object value, byte[] bson, bool includeNetworkData, bool includeObservableData)
        {
            if (bson == null || bson.Length == 0)
            {
                return true;
            }

            var serializer = GetSerializer(includeNetworkData, includeObservableData);
            if (serializer == null)
            {
                LogMon.LogError("JsonDotNetHelper.FromBson() error : can't find Serializer !!!");
                return false;
            }

            try
            {
                var stream = new MemoryStream(bson);
                using (var bsonReader = new BsonReader(stream))
                {
                    serializer.jsonSerializer.Populate(bsonReader, value);
                    if (bsonReader.Read() && bsonReader.TokenType != JsonToken.Comment)
                    {
                        LogMon.LogWarning("JsonDotNetHelper.FromBson() warning : Additional token found in BSON string after finishing deserializing object.");
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                LogMon.LogException(e);
            }

            return false;
        }

        /// <summary>
        /// Errors propagate here too; empty input gives default(T).
        /// </summary>
        static public T FromBson<T>(byte[] bson)
        {
            if (bson == null || bson.Length == 0)
            {
                return default(T);
            }

            var stream = new MemoryStream(bson);
            using (var bsonReader = new BsonReader(stream))
            {
				T value = (T)serializer_Default.jsonSerializer.Deserialize(bsonReader, typeof(T));
                if (bsonReader.Read() && bsonReader.TokenType != JsonToken.Comment)
                {
                    LogMon.LogWarning("JsonDotNetHelper.FromBson() warning : Additional token found in BSON string after finishing deserializing object.");
                }
                return value;
            }
        }

        /// <summary>
        /// Round-trips through a JToken with the plain serializer; an empty array yields a null
        /// token, which serializes to the text null.
        /// </summary>
        static public string BsonToJson(byte[] bson)
        {
            JToken token = FromBson<JToken>(bson);
            return JsonDotNetHelper.ToJson(token);
        }

        /// <summary>
        /// Parses text into a JToken, then writes it as BSON; parse errors are logged inside
        /// FromJson&lt;T&gt; and leave a null token to encode.
        /// </summary>
        static public byte[] JsonToBson(string json)
        {
            JToken token = FromJson<JToken>(json);
            return JsonDotNetHelper.ToBson(token);
        }

        #endregion

        /// <summary>
        /// Copies by writing source as plain-mode JSON and populating target from it; the JSON is
        /// logged, and the success result of FromJson is discarded.
        /// </summary>
        static public void CopyWithJson(object source, object target)
        {
            string json = JsonDotNetHelper.ToJson(source);
			LogMon.Log("JSON : " + json);
            JsonDotNetHelper.FromJson(target, json);
        }

        /// <summary>
        /// Same copy through a JToken tree, which skips formatting and parsing text.
        /// </summary>
        static public void CopyWithJToken(object source, object target)
        {
            JToken token = JsonDotNetHelper.ToJToken(source);
            JsonDotNetHelper.FromJToken(target, token);
        }

        /// <summary>
        /// Same copy through BSON bytes; the result of FromBson is not checked.
        /// </summary>
        static public void CopyWithBson(object source, object target)
        {
            byte[] bson = JsonDotNetHelper.ToBson(source);
            JsonDotNetHelper.FromBson(target, bson);
        }
    }
}
