/*
 * Copies a renderer's lightmap index and scale-offset onto another renderer, in edit mode too, and
 * runs that copy on Awake. Backup and Restore save and put back the target's own values, and Apply
 * writes the stored lightmapIndex and lightmapScaleOffset.
 */
using UnityEngine;
using NorneFen.Util;

namespace NorneFen
{
	[ExecuteInEditMode]
	public class CopyLightmaps : MonoBehaviour
    {
		public Renderer		sourceRenderer;
		public Renderer		targetRenderer;

		public int			originLightmapIndex;
		public Vector4		originLightmapScaleOffset;
		public int			lightmapIndex;
		public Vector4		lightmapScaleOffset;

		[EditorButton("Backup")]
		public bool			backup;
		[EditorButton("Restore")]
		public bool			restore;
		[EditorButton("Apply")]
		public bool			apply;

		// 다음의 copy 옵션을 끄면 source로부터 lightmapIndex와 lightmapScaleOffset 값을 받지 않음 
		[EditorButton("Copy")]
		public bool			copy;
		public bool			copyLightmapValues	= true;

		/// <summary>
		/// Backup, Restore and Apply use targetRenderer without a check, so it must be assigned;
		/// Restore writes whatever Backup last saved.
		/// </summary>
		public void	Backup()
		{
			originLightmapIndex			= targetRenderer.lightmapIndex;
			originLightmapScaleOffset	= targetRenderer.lightmapScaleOffset;
		}

		public void	Restore()
		{
			targetRenderer.lightmapIndex			= originLightmapIndex;
			targetRenderer.lightmapScaleOffset	= originLightmapScaleOffset;
		}

		public void	Apply()
		{
			targetRenderer.lightmapIndex			= lightmapIndex;
			targetRenderer.lightmapScaleOffset	= lightmapScaleOffset;
		}

		public void Copy()
		{
			if (false == sourceRenderer || false == targetRenderer)
				return;

			if (copyLightmapValues)
			{
				targetRenderer.lightmapIndex			= sourceRenderer.lightmapIndex;
				targetRenderer.lightmapScaleOffset	= sourceRenderer.lightmapScaleOffset;

				// Keeping the copied values here lets Apply set them again later, for example
				// after a Restore.
				lightmapIndex			= sourceRenderer.lightmapIndex;
				lightmapScaleOffset		= sourceRenderer.lightmapScaleOffset;
			}
		}

		void	Awake()
		{
			Copy();
		}
	}
}
