// Stand-in for Unity's UnityEngine.LayerMask: a bit mask of the 32 layers, with the names of Unity's built-in layers.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		/// <summary>One bit per layer: bit n set for layer n.</summary>
		public int value;

		/// <summary>The layers every Unity project has; the project's own layers are set in the editor, which this stand-in has not.</summary>
		static readonly string[] sLayerNames = new string[32]
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"", "", "", "", "", "", "", "",
			"", "", "", "", "", "", "", "",
			"", "", "", "", "", "", "", "",
		};

		public static implicit operator int(LayerMask mask) { return mask.value; }

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask;
			mask.value = intVal;
			return mask;
		}

		/// <summary>The layer's name, or "" for an unnamed or out-of-range layer.</summary>
		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= sLayerNames.Length)
			{
				return "";
			}
			return sLayerNames[layer];
		}

		/// <summary>The layer with the given name, or -1 for an unknown or empty name.</summary>
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			for (int i = 0; i < sLayerNames.Length; i++)
			{
				if (sLayerNames[i] == layerName)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>The mask of the named layers; unknown names add nothing.</summary>
		public static int GetMask(params string[] layerNames)
		{
			if (layerNames == null)
			{
				throw new ArgumentNullException("layerNames");
			}
			int mask = 0;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer != -1)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}
	}
}
