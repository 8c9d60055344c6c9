// Stand-in for Unity's UnityEngine.Shader: a shader found by its name, the ids of property names
// and the global properties and keywords. Every shader the scripts name is taken as included in
// the player: Find gives the one shader of that name.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> sPropertyIds = new Dictionary<string, int>();
		static readonly List<string> sPropertyNames = new List<string>();
		static readonly Dictionary<string, object> sGlobals = new Dictionary<string, object>();
		static readonly HashSet<string> sKeywords = new HashSet<string>();

		Shader(string name)
		{
			this.name = name;
			UnityPlayer.Register(this);
		}

		/// <summary>The shader of that name; null only for an empty name.</summary>
		public static Shader Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;

			Shader shader;
			if (!sShaders.TryGetValue(name, out shader) || !shader)
			{
				shader = new Shader(name);
				sShaders[name] = shader;
			}
			return shader;
		}

		#region Property ids
		/// <summary>The same id for the same name, for as long as the player runs.</summary>
		public static int PropertyToID(string name)
		{
			int id;
			if (!sPropertyIds.TryGetValue(name, out id))
			{
				id = sPropertyNames.Count;
				sPropertyNames.Add(name);
				sPropertyIds.Add(name, id);
			}
			return id;
		}

		internal static string IDToProperty(int id)
		{
			return id >= 0 && id < sPropertyNames.Count ? sPropertyNames[id] : "#" + id;
		}
		#endregion

		#region Globals
		public static void SetGlobalFloat(string name, float value)
		{
			sGlobals[name] = value;
		}

		public static void SetGlobalFloat(int nameID, float value)
		{
			SetGlobalFloat(IDToProperty(nameID), value);
		}

		public static void SetGlobalColor(string name, Color value)
		{
			sGlobals[name] = value;
		}

		public static void SetGlobalColor(int nameID, Color value)
		{
			SetGlobalColor(IDToProperty(nameID), value);
		}

		/// <summary>The global set under the name, or 0 when none is.</summary>
		public static float GetGlobalFloat(string name)
		{
			object value;
			return sGlobals.TryGetValue(name, out value) && value is float ? (float)value : 0f;
		}

		/// <summary>The global set under the name, or clear when none is.</summary>
		public static Color GetGlobalColor(string name)
		{
			object value;
			return sGlobals.TryGetValue(name, out value) && value is Color ? (Color)value : new Color(0f, 0f, 0f, 0f);
		}

		public static void EnableKeyword(string keyword)
		{
			sKeywords.Add(keyword);
		}

		public static void DisableKeyword(string keyword)
		{
			sKeywords.Remove(keyword);
		}

		public static bool IsKeywordEnabled(string keyword)
		{
			return sKeywords.Contains(keyword);
		}
		#endregion
	}
}
