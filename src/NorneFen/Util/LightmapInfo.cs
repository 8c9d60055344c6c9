/*
 * Keeps lightmap texture pairs on a component and writes them into LightmapSettings.lightmaps,
 * either replacing the scene's set or appending after it. ImportFromScene captures the scene's
 * current set, ExportToScene writes the stored set back, also on Start when exportOnStart is set,
 * and ClearLightmaps leaves the scene with none. When appending, lightmapIndex of every renderer
 * under this transform is shifted so that it points at the appended entries.
 */
using UnityEngine;
using System;

namespace NorneFen.Util
{
	public class LightmapInfo : MonoBehaviour
    {
		[Serializable]
		public class _LightmapData
		{
			/// <summary>
			/// Holds the color lightmap; lightmapNear holds the directional one, matching
			/// lightmapColor and lightmapDir in import and export.
			/// </summary>
			public Texture2D	lightmapFar;
			public Texture2D	lightmapNear;
		}

        [EditorButton("ImportFromScene")]
        public bool             importFromScene;
        [EditorButton("ExportToScene")]
        public bool             exportToScene;
        [EditorButton("ClearLightmaps")]
        public bool             clearLightmaps;
		public bool				overwriteLightmaps	= true;
		public bool				exportOnStart		= true;

        public _LightmapData[]  lightmaps = new _LightmapData[0];
	    
		protected virtual void	Start()
		{
			if (exportOnStart)
				ExportToScene();
		}
	    
        public void ImportFromScene()
        {
            lightmaps = new _LightmapData[LightmapSettings.lightmaps.Length];
            for (int index = 0; index < lightmaps.Length; ++index)
            {
				lightmaps[index] = new _LightmapData();
                lightmaps[index].lightmapFar = LightmapSettings.lightmaps[index].lightmapColor;
                lightmaps[index].lightmapNear = LightmapSettings.lightmaps[index].lightmapDir;
            }
        }

        public void ExportToScene()
        {
			LightmapData[] container;
			int offset = 0;
			// Appending copies the existing entries into new LightmapData objects first: 3 scene
			// lightmaps and 2 stored ones give 5 entries, with the stored ones at 3 and 4.
			if (overwriteLightmaps == false)
			{
				offset = LightmapSettings.lightmaps.Length;
				container = new LightmapData[offset + lightmaps.Length];
				for (int index = 0; index < offset; ++index)
				{
					container[index] = new LightmapData();
					container[index].lightmapColor = LightmapSettings.lightmaps[index].lightmapColor;
					container[index].lightmapDir = LightmapSettings.lightmaps[index].lightmapDir;
				}
			}
			else
			{
				container = new LightmapData[lightmaps.Length];
			}
				
            for (int index = 0; index < lightmaps.Length; ++index)
            {
				container[offset + index] = new LightmapData();
                container[offset + index].lightmapColor = lightmaps[index].lightmapFar;
                container[offset + index].lightmapDir = lightmaps[index].lightmapNear;
            }
            LightmapSettings.lightmaps = container;

            // Indices are shifted only in append mode, by the old count: with 3 existing
            // lightmaps, a renderer at index 1 moves to 4.
            if (offset != 0) 
            {   
                AddLightmapIndex(transform, offset);
            }
        }

        public void ClearLightmaps()
        {
            LightmapSettings.lightmaps = new LightmapData[0];
        }

        private void AddLightmapIndex(Transform transform, int offset)
        {
            // Includes this object's own renderer before recursing into every child.
            Renderer renderer = transform.GetComponent<Renderer>();
            if (renderer)
                renderer.lightmapIndex += offset;

            for (int index = 0; index < transform.childCount; ++index)
            {
                Transform child = transform.GetChild(index);
                AddLightmapIndex(child, offset);
            }
        }
    }
}
