/*
 * Holds minimap bake settings: a MapTextureBaker reference and layers paired with material names,
 * with an inspector button bound to BakeMinimap.
 */
using UnityEngine;
using System.Collections.Generic;
using NorneFen.GDK;
using NorneFen;

namespace TORRILIO
{
	[ExecuteInEditMode]
	public class SceneMinimapBaker : MonoBehaviour
	{
		[System.Serializable]
		public class MinimapLayer
		{
			[Layer]
			public int layer;
			public List<string> materialNames = new List<string>();
		}

		public MapTextureBaker mapBaker;

		[AdvancedList("", true)]
		public List<MinimapLayer> minimapLayers = new List<MinimapLayer>();

		[EditorButton("BakeMinimap")]
		public bool bakeMinimap;
		public void BakeMinimap()
		{
		}
	}
}
