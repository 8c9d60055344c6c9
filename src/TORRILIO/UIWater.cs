/*
 * Animates a water effect on a UI Graphic by passing wave speed, scale, offsets and two texture
 * matrices to its material every frame. In play mode it clones the graphic's material so the
 * shared asset is not changed; in edit mode it only updates a material that is assigned directly.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TORRILIO
{
	[ExecuteInEditMode]
	public class UIWater : MonoBehaviour
	{
		public Graphic graphic;
		public Material material;

		public float waveScale = 20;
		public Vector4 waveSpeed = new Vector4(0.03f, 0.1f, -0.1f, 0.15f);

		void Start()
		{
			if (!graphic)
				graphic = GetComponent<Graphic>();

			if (Application.isPlaying && !material && graphic)
			{
				material = new Material(graphic.material);
				material.name = graphic.material.name + "(Clone)";
				graphic.material = material;
			}
		}

		void Update()
		{
			if (!material)
				return;

			//저장된 시간 값을 반복
			float t = Time.time / 20.0f;

			material.SetVector("WaveSpeed", waveSpeed);
			material.SetFloat("WaveScale", waveScale);

			// Each component is speed × scale × t, wrapped into 0 to 1: at Time.time 5, t is 0.25,
			// so x = 0.03 × 20 × 0.25 = 0.15, and z = −0.5 wraps to 0.5.
			Vector4 offsetClamp = waveSpeed * waveScale * t;
			Vector4 offset = new Vector4(Mathf.Repeat(offsetClamp.x, 1.0f), Mathf.Repeat(offsetClamp.y, 1.0f), Mathf.Repeat(offsetClamp.z, 1.0f), Mathf.Repeat(offsetClamp.w, 1.0f));
			material.SetVector("_WaveOffset", offset);

			// Both wave layers tile at 1/waveScale, and the second layer is shrunk to 0.45 of that
			// and scrolled by the z and w offsets.
			Vector3 size = new Vector3(1f / waveScale, 1f / waveScale, 1f);
			Matrix4x4 scale0 = Matrix4x4.TRS(new Vector3(offset.x, offset.y, 0), Quaternion.identity, size);
			material.SetMatrix("_WaveMatrix", scale0);

			Matrix4x4 scale1 = Matrix4x4.TRS(new Vector3(offset.z, offset.w, 0), Quaternion.identity, size * 0.45f);
			material.SetMatrix("_WaveMatrix2", scale1);
		}
	}
}
