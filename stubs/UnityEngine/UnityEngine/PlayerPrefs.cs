// Stand-in for Unity's UnityEngine.PlayerPrefs: keys and values kept in a JSON file under
// Application.persistentDataPath, read on first use and written by Save and at quit.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, JToken> sValues;
		static string sLoadedPath;

		/// <summary>
		/// Unity keeps these values in a platform store, such as the registry on Windows, rather
		/// than in a JSON file under persistentDataPath.
		/// </summary>
		static string filePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, JToken> values
		{
			get
			{
				string path = filePath;
				if (sValues == null || sLoadedPath != path)
				{
					sLoadedPath = path;
					sValues = File.Exists(path)
						? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(path)) ?? new Dictionary<string, JToken>()
						: new Dictionary<string, JToken>();
				}
				return sValues;
			}
		}

		internal static void Unload()
		{
			sValues = null;
		}

		public static bool HasKey(string key)
		{
			return values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			values.Remove(key);
		}

		public static void DeleteAll()
		{
			values.Clear();
		}

		public static void Save()
		{
			if (sValues == null)
				return;

			File.WriteAllText(filePath, JsonConvert.SerializeObject(sValues, Formatting.Indented));
		}

		public static void SetInt(string key, int value)
		{
			values[key] = new JValue(value);
		}

		public static void SetFloat(string key, float value)
		{
			values[key] = new JValue(value);
		}

		public static void SetString(string key, string value)
		{
			values[key] = new JValue(value ?? string.Empty);
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			JToken token;
			return values.TryGetValue(key, out token) && token.Type == JTokenType.Integer ? token.Value<int>() : defaultValue;
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			JToken token;
			return values.TryGetValue(key, out token) && (token.Type == JTokenType.Float || token.Type == JTokenType.Integer) ? token.Value<float>() : defaultValue;
		}

		public static string GetString(string key)
		{
			return GetString(key, string.Empty);
		}

		public static string GetString(string key, string defaultValue)
		{
			JToken token;
			return values.TryGetValue(key, out token) && token.Type == JTokenType.String ? token.Value<string>() : defaultValue;
		}
	}
}
