/*
 * Camera image effect that draws each visible ScreenSpacePointLight as one full-screen shader
 * pass. It passes the shader the camera position, the inverse view-projection matrix and each
 * light's color, attenuation, radius and position. Passes ping-pong between the source and a
 * temporary texture, so each pass reads the previous pass's output, and the last pass writes to
 * the destination.
 */
namespace NorneFen.ImageEffect
{
	using UnityEngine;

	[RequireComponent(typeof(Camera))]
	public class ScreenSpacePointLightRenderer : MonoBehaviour
    {
		public Material material;
		public bool useWorldSpace = true;

		private Camera camera;

		protected virtual void Awake()
		{
			camera = GetComponent<Camera>();

			var shader = Shader.Find("NorneFen/SSPL2");
			if (!shader)
			{
				LogMon.LogError("ScreenSpacePointLightRenderer.Awake() error : cant' find shader 'NorneFen/SSPL2' !!!");
				enabled = false;
				return;
			}
			// When the shader is found, a new material replaces any material assigned in the
			// inspector.
			material = new Material(shader);
		}

		protected virtual void OnEnable()
		{
			// Requests the depth-normals texture for the shader. The flag is OR-ed in, so other
			// depth modes the camera already has are kept.
			camera.depthTextureMode |= DepthTextureMode.DepthNormals;
		}

		protected virtual void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			var pointLightCount = ScreenSpacePointLight.pointLightList.Count;
			// With no visible lights the image is copied unchanged.
			if (pointLightCount == 0)
			{
				Graphics.Blit(source, destination);
				return;
			}

			// VP-1 계산 추가
			var worldToCamera = camera.worldToCameraMatrix;
			// GetGPUProjectionMatrix adapts the projection to the graphics API's conventions
			// before the product P·V is inverted.
			var projMatrix = GL.GetGPUProjectionMatrix(camera.projectionMatrix, false);
			var matViewProjInv = (projMatrix * worldToCamera).inverse;

			// ViewPos 추가(카메라 절대좌표)
			material.SetVector("_ViewPos", camera.transform.position);

			// 역 VP 변환
			material.SetMatrix("_ViewProjectInverse", matViewProjInv);

			// 카메라 행렬
			material.SetMatrix("_CameraMV", camera.cameraToWorldMatrix);

			// The temporary target matches the source's size, depth and format.
			var rt = RenderTexture.GetTemporary(source.width, source.height, source.depth, source.format);
			for (int i = 0; i < pointLightCount; i++)
			{
				var isLastPass = (i == pointLightCount - 1);

				var pointLight = ScreenSpacePointLight.pointLightList[i];

				// light의 중심점 계산
				var center = pointLight.transform.position;
				if (useWorldSpace == false)
				{
					center = camera.WorldToViewportPoint(center);
					// In viewport mode, depth is remapped from eye distance to 0..1 between the
					// near and far planes. For example, near 0.3, far 1000 and depth 500 give
					// about 0.4998.
					center.z = Mathf.InverseLerp(camera.nearClipPlane, camera.farClipPlane, center.z);
				}

				// Light Color
				material.SetColor("_LightColor", pointLight.lightColor);

				// Light Atten
				material.SetFloat("_LightAtten", pointLight.lightAttenuation);

				// Light Radius
				material.SetFloat("_LightRadius", pointLight.radius);

				// 전달(상수버퍼에 center)
				material.SetVector("_LightPos", center);

				// Even passes read source and odd passes read rt. Three lights therefore run
				// source→rt, rt→source, source→destination, and one light goes straight from
				// source to destination. Odd passes overwrite the source texture.
				var isEven = (i % 2 == 0);
				if (isEven == true)
					Graphics.Blit(source, (isLastPass == true) ? destination : rt, material);
				else
					Graphics.Blit(rt, (isLastPass == true) ? destination : source, material);
			}

			RenderTexture.ReleaseTemporary(rt);
		}
	}
}
