using System;
using System.Collections.Generic;
using UnityEngine;

namespace TORRILIO
{
	/// <summary>
	/// Shader values that belong to a scene (its light and fog colours...). Apply sets them as
	/// shader globals, keeping the values they replace, and Restore puts those back. Apply with a
	/// target sets them on the materials of that object's renderers only, for a model shown
	/// outside its scene.
	/// </summary>
	public class ShaderGlobalSetter : MonoBehaviour
	{
		[Serializable]
		public class ColorProperty
		{
			public string name;
			public Color value = Color.white;
		}

		[Serializable]
		public class FloatProperty
		{
			public string name;
			public float value;
		}

		public List<ColorProperty> colors = new List<ColorProperty>();
		public List<FloatProperty> floats = new List<FloatProperty>();

		bool mApplied = false;
		List<Color> mOldColors = new List<Color>();
		List<float> mOldFloats = new List<float>();
		List<Renderer> mRenderers = new List<Renderer>();

		public void Apply()
		{
			// The old values are kept only by the first Apply, so a second one before Restore
			// does not take the applied values for the old ones.
			if (!mApplied)
			{
				mOldColors.Clear();
				for (int i = 0; i < colors.Count; ++i)
					mOldColors.Add(Shader.GetGlobalColor(colors[i].name));

				mOldFloats.Clear();
				for (int i = 0; i < floats.Count; ++i)
					mOldFloats.Add(Shader.GetGlobalFloat(floats[i].name));

				mApplied = true;
			}

			for (int i = 0; i < colors.Count; ++i)
				Shader.SetGlobalColor(colors[i].name, colors[i].value);

			for (int i = 0; i < floats.Count; ++i)
				Shader.SetGlobalFloat(floats[i].name, floats[i].value);
		}

		public void Apply(GameObject target)
		{
			if (!target)
				return;

			mRenderers.Clear();
			target.GetComponentsInChildren<Renderer>(true, mRenderers);
			for (int r = 0; r < mRenderers.Count; ++r)
			{
				Material[] materials = mRenderers[r].materials;
				for (int m = 0; m < materials.Length; ++m)
				{
					Material material = materials[m];
					if (!material)
						continue;

					for (int i = 0; i < colors.Count; ++i)
						material.SetColor(colors[i].name, colors[i].value);

					for (int i = 0; i < floats.Count; ++i)
						material.SetFloat(floats[i].name, floats[i].value);
				}
			}
			mRenderers.Clear();
		}

		public void Restore()
		{
			if (!mApplied)
				return;

			for (int i = 0; i < colors.Count && i < mOldColors.Count; ++i)
				Shader.SetGlobalColor(colors[i].name, mOldColors[i]);

			for (int i = 0; i < floats.Count && i < mOldFloats.Count; ++i)
				Shader.SetGlobalFloat(floats[i].name, mOldFloats[i]);

			mApplied = false;
		}
	}
}
