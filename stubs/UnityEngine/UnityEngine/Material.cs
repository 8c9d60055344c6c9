// Stand-in for Unity's UnityEngine.Material: a shader and the property values set on it
// (colours, floats, vectors, matrices, textures with their offset and scale, tags), kept by
// property name. A copy made from another material takes its shader and values.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		const string kMainTex = "_MainTex";

		Shader mShader;
		readonly Dictionary<string, object> mValues = new Dictionary<string, object>();
		readonly Dictionary<string, Vector2> mTextureOffsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> mTextureScales = new Dictionary<string, Vector2>();
		readonly Dictionary<string, string> mTags = new Dictionary<string, string>();

		public Material(Shader shader)
		{
			mShader = shader;
			UnityPlayer.Register(this);
		}

		public Material(Material source)
		{
			mShader = source.mShader;
			name = source.name;
			foreach (KeyValuePair<string, object> pair in source.mValues)
				mValues[pair.Key] = pair.Value;
			foreach (KeyValuePair<string, Vector2> pair in source.mTextureOffsets)
				mTextureOffsets[pair.Key] = pair.Value;
			foreach (KeyValuePair<string, Vector2> pair in source.mTextureScales)
				mTextureScales[pair.Key] = pair.Value;
			foreach (KeyValuePair<string, string> pair in source.mTags)
				mTags[pair.Key] = pair.Value;
			UnityPlayer.Register(this);
		}

		public Shader shader
		{
			get { return mShader; }
			set { mShader = value; }
		}

		/// <summary>
		/// A value stored under another type gives default here, so a property set with SetVector
		/// reads as all zeros from GetColor. Unity keeps colours and vectors in one store and
		/// returns the value either way.
		/// </summary>
		T Get<T>(string name)
		{
			object value;
			return mValues.TryGetValue(name, out value) && value is T ? (T)value : default(T);
		}

		#region Colours, floats, vectors, matrices
		public void SetColor(string name, Color value)
		{
			mValues[name] = value;
		}

		public void SetColor(int nameID, Color value)
		{
			SetColor(Shader.IDToProperty(nameID), value);
		}

		public Color GetColor(string name)
		{
			return Get<Color>(name);
		}

		public void SetFloat(string name, float value)
		{
			mValues[name] = value;
		}

		public void SetFloat(int nameID, float value)
		{
			SetFloat(Shader.IDToProperty(nameID), value);
		}

		public float GetFloat(string name)
		{
			return Get<float>(name);
		}

		public void SetVector(string name, Vector4 value)
		{
			mValues[name] = value;
		}

		public void SetVector(int nameID, Vector4 value)
		{
			SetVector(Shader.IDToProperty(nameID), value);
		}

		public void SetMatrix(string name, Matrix4x4 value)
		{
			mValues[name] = value;
		}

		public void SetMatrix(int nameID, Matrix4x4 value)
		{
			SetMatrix(Shader.IDToProperty(nameID), value);
		}
		#endregion

		#region Textures
		public void SetTexture(string name, Texture value)
		{
			mValues[name] = value;
		}

		public void SetTexture(int nameID, Texture value)
		{
			SetTexture(Shader.IDToProperty(nameID), value);
		}

		public Texture GetTexture(string name)
		{
			Texture texture = Get<Texture>(name);
			return texture ? texture : null;
		}

		public Texture mainTexture
		{
			get { return GetTexture(kMainTex); }
			set { SetTexture(kMainTex, value); }
		}

		public void SetTextureOffset(string name, Vector2 value)
		{
			mTextureOffsets[name] = value;
		}

		public Vector2 GetTextureOffset(string name)
		{
			Vector2 value;
			return mTextureOffsets.TryGetValue(name, out value) ? value : Vector2.zero;
		}

		public void SetTextureScale(string name, Vector2 value)
		{
			mTextureScales[name] = value;
		}

		public void SetTextureScale(int nameID, Vector2 value)
		{
			SetTextureScale(Shader.IDToProperty(nameID), value);
		}

		public Vector2 mainTextureOffset
		{
			get { return GetTextureOffset(kMainTex); }
			set { SetTextureOffset(kMainTex, value); }
		}
		#endregion

		public void SetOverrideTag(string tag, string val)
		{
			mTags[tag] = val;
		}

		/// <summary>Would activate a pass for drawing; every pass is there, and nothing is drawn.</summary>
		public bool SetPass(int pass)
		{
			return mShader != null && pass >= 0;
		}
	}
}
