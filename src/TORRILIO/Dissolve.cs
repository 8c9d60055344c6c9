/*
 * Sets up a dissolve material through the shared shader replacer and drives its dissolve amount
 * from the replacer's alpha. When the material is replaced, it pushes the noise texture, edge
 * color, glow thickness and noise tiling. While playing, the dissolve amount runs opposite to
 * alpha; while stopping, it follows alpha. The shader property ids are static and shared by every
 * instance.
 */
namespace TORRILIO
{
	using UnityEngine;
	using FX = NorneFen.FX;

	public class Dissolve : FX.ShaderReplacer
	{
		#region < Static Variables & Methods >

		public static NorneFen.ShaderPropertyId propertyId_DissolveAmount = new NorneFen.ShaderPropertyId ("_DissolveAmount");
		public static NorneFen.ShaderPropertyId propertyId_Noise = new NorneFen.ShaderPropertyId ("_Noise");
		public static NorneFen.ShaderPropertyId propertyId_DissolveColor = new NorneFen.ShaderPropertyId ("_DissolveColor");
		public static NorneFen.ShaderPropertyId propertyId_GlowThickness = new NorneFen.ShaderPropertyId ("_GlowThickness");

		#endregion

		#region < Member Variables & Methods >

		public Texture2D noiseTexture;
		public Color dissolveColor = Color.white;
		[Range (0f, 10f)]
		public float dissolveThickness = 3f;
		public float tilingX = 1f;
		public float tilingY = 1f;

		/// <summary>
		/// Expects the source to be another Dissolve, since its fields are read through that cast.
		/// </summary>
		public override void CopyFrom (FX.ShaderReplacer _source)
		{
			base.CopyFrom (_source);
			var source = _source as Dissolve;
			noiseTexture = source.noiseTexture;
			dissolveColor = source.dissolveColor;
			dissolveThickness = source.dissolveThickness;
			tilingX = source.tilingX;
			tilingY = source.tilingY;
		}

		protected override void OnReplaceShader (Material material)
		{
			// The null check comes before the base call, so neither the base nor this method
			// touches a missing material.
			if (!material)
				return;

			base.OnReplaceShader (material);
			material.SetTexture (propertyId_Noise.propertyId, noiseTexture);
			material.SetColor (propertyId_DissolveColor.propertyId, dissolveColor);
			material.SetFloat (propertyId_GlowThickness.propertyId, dissolveThickness);
			// Tiling is set as the noise texture's scale, e.g. tilingX 2 repeats the noise twice
			// across U.
			material.SetTextureScale (propertyId_Noise.propertyId, new Vector2 (tilingX, tilingY));
		}

		protected override void OnPlayingShader (Material material, float alpha)
		{
			base.OnPlayingShader (material, alpha);
			// Inverted while playing: alpha 0.25 gives a dissolve amount of 0.75.
			material.SetFloat (propertyId_DissolveAmount.propertyId, 1f - alpha);
		}

		protected override void OnStoppingShader (Material material, float alpha)
		{
			base.OnStoppingShader (material, alpha);
			// Not inverted while stopping: alpha 0.25 gives a dissolve amount of 0.25.
			material.SetFloat (propertyId_DissolveAmount.propertyId, alpha);
		}

		#endregion
	}
}
