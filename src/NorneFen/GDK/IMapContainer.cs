/*
 * Names a map with Bounds, accepts a Texture2D, and has pre- and post-make hooks.
 */
using UnityEngine;

namespace NorneFen.GDK
{
	public interface IMapContainer
	{
		string mapName { get; }
		Bounds mapBounds { get; }

		void SetMapTexture(Texture2D mapTexture);
		void OnPreMakeMapTexture();
		void OnPostMakeMapTexture();
	}
}
