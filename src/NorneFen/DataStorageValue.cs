/*
 * Stored value with an access level, a timestamp and a JSON payload held as a JToken. OptIn
 * serialization writes only accessLevel, time and dataValue, while isParsed and rawData stay
 * local.
 */
using System;

using UnityEngine;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NorneFen.Network;

namespace NorneFen
{
	[JsonObject(MemberSerialization.OptIn)]
	public struct DataStorageValue
	{
		public bool isParsed;

		[JsonProperty]
		public DataAccessLevel accessLevel;
		[JsonProperty]
		public long time;

		public string rawData;

		[JsonProperty]
		public JToken dataValue;

		public bool isValid
		{
			get { return dataValue != null && dataValue.Type != JTokenType.Null; }
		}

		/// <summary>
		/// The getter returns only the payload's JSON. The setter parses its text as a whole
		/// DataStorageValue, replacing every field, and then keeps the text in rawData.
		/// </summary>
		public string dataString
		{
			get
			{
				return dataValue != null ? dataValue.ToString() : string.Empty;
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					SetDefault();
				}

				this = JsonDotNetHelper.FromJson<DataStorageValue>(value);
				rawData = value;
			}
		}

		/// <summary>
		/// Yields 0 when there is no payload or it cannot convert to double, so callers never see
		/// an exception.
		/// </summary>
		public double number
		{
			get
			{
				if (dataValue == null)
					return 0;

				try
				{
					return dataValue.ToObject<double>();
				}
				catch (Exception)
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Empty input resets to a default struct and counts as success. A parse exception is
		/// logged and returns false, leaving rawData already set to the input.
		/// </summary>
		public static bool TryParseValue(string value, ref DataStorageValue storageValue)
		{
			if (string.IsNullOrEmpty(value))
			{
				storageValue = new DataStorageValue();
				return true;
			}

			storageValue.rawData = value;

			try
			{
				storageValue.dataString = value;
			}
			catch (Exception e)
			{
				LogMon.LogError(e.ToString());
				LogMon.LogWarning("DataStorageValue.TryParseValue() warning : exception '" + e + "' !!!");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Null clears the payload, which makes isValid false.
		/// </summary>
		public void MakeData(object data)
		{
			if (data == null)
			{
				dataValue = null;
				return;
			}

			dataValue = JsonDotNetHelper.ToJToken(data);
		}

		public void ParseData(object data)
		{
			JsonDotNetHelper.FromJson(data, dataString);
		}

		public T ParseData<T>()
		{
			return JsonDotNetHelper.FromJson<T>(dataString);
		}

		public void SetDefault()
		{
			accessLevel = DataAccessLevel.Private;
			time = 0;

			rawData = null;
			dataValue = null;
		}

		public override string ToString()
		{
			return JsonDotNetHelper.ToJson(this);
		}
	}

} // namespace
