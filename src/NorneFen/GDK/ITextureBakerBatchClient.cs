/*
 * A batch client lists texture-baker clients. Each client supplies camera info, prepares a
 * Transform for a TextureBaker, receives the baked Texture2D, and releases its resources.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.GDK
{
	public interface ITextureBakerBatchClient
	{
		List<ITextureBakerClient> GetTextureBakerClients ();
	}
	
	public interface ITextureBakerClient : IKeySelection
	{
		PictureCameraInfo pictureBakeInfo { get; }

		void SetBakedTexture(Texture2D texture);
		
		Transform OnPrepareBakeResource(TextureBaker textureBaker);
		void OnReleaseBakeResource();
	}
}
