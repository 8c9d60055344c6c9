// Stand-in for Unity's UnityEngine.Camera: a view of the scene from its transform, looking along
// its forward axis. It keeps its settings (projection, clip planes, viewport rectangle, culling
// mask, clear flags, target texture...) and does the real conversions between world, viewport
// and screen points, and the matrices, from them; it draws nothing. Camera.main is the first
// enabled camera tagged MainCamera in the scenes.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		float? mAspect;
		Shader mReplacementShader;
		string mReplacementTag;

		#region Settings
		public float fieldOfView { get; set; } = 60f;

		public float nearClipPlane { get; set; } = 0.3f;

		public float farClipPlane { get; set; } = 1000f;

		public bool orthographic { get; set; }

		/// <summary>Half the view's height in world units, for an orthographic camera.</summary>
		public float orthographicSize { get; set; } = 5f;

		/// <summary>The part of the screen or target texture the camera draws to, from 0 to 1.</summary>
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public int cullingMask { get; set; } = -1;

		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

		public DepthTextureMode depthTextureMode { get; set; }

		/// <summary>The render texture the camera draws to instead of the screen.</summary>
		public RenderTexture targetTexture { get; set; }

		/// <summary>Width over height: that of the pixel rectangle unless it has been set.</summary>
		public float aspect
		{
			get
			{
				if (mAspect.HasValue)
					return mAspect.Value;
				return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
			}
			set { mAspect = value; }
		}
		#endregion

		#region Pixel rectangle
		float targetWidth
		{
			get { return targetTexture ? targetTexture.width : Screen.width; }
		}

		float targetHeight
		{
			get { return targetTexture ? targetTexture.height : Screen.height; }
		}

		Rect pixelRect
		{
			get
			{
				Rect r = rect;
				float xMin = Mathf.Clamp01(r.xMin), xMax = Mathf.Clamp01(r.xMax);
				float yMin = Mathf.Clamp01(r.yMin), yMax = Mathf.Clamp01(r.yMax);
				return new Rect(xMin * targetWidth, yMin * targetHeight, Mathf.Max(0f, xMax - xMin) * targetWidth, Mathf.Max(0f, yMax - yMin) * targetHeight);
			}
		}

		public int pixelWidth
		{
			get { return Mathf.RoundToInt(pixelRect.width); }
		}

		public int pixelHeight
		{
			get { return Mathf.RoundToInt(pixelRect.height); }
		}
		#endregion

		#region Cameras
		/// <summary>The first enabled camera tagged MainCamera on an active game object in the scenes.</summary>
		public static Camera main
		{
			get
			{
				foreach (Object o in UnityPlayer.EnumerateObjects(typeof(Camera), false))
				{
					Camera camera = (Camera)o;
					if (camera.enabled && camera.CompareTag("MainCamera"))
						return camera;
				}
				return null;
			}
		}

		/// <summary>The enabled cameras on active game objects in the scenes.</summary>
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> cameras = new List<Camera>();
				foreach (Object o in UnityPlayer.EnumerateObjects(typeof(Camera), false))
				{
					Camera camera = (Camera)o;
					if (camera.enabled)
						cameras.Add(camera);
				}
				return cameras.ToArray();
			}
		}
		#endregion

		#region Conversions
		/// <summary>Half the view's size at distance 1 (perspective) or in world units (orthographic).</summary>
		Vector2 halfExtent
		{
			get
			{
				float halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
				return new Vector2(halfHeight * aspect, halfHeight);
			}
		}

		/// <summary>x, y from 0 to 1 across the view; z is the distance in front of the camera.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			Vector2 half = halfExtent;
			float scale = orthographic ? 1f : local.z;
			if (scale == 0f || half.x == 0f || half.y == 0f)
				return new Vector3(0.5f, 0.5f, local.z);

			float x = local.x / (scale * half.x);
			float y = local.y / (scale * half.y);
			return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 half = halfExtent;
			float scale = orthographic ? 1f : position.z;
			Vector3 local = new Vector3((position.x * 2f - 1f) * half.x * scale, (position.y * 2f - 1f) * half.y * scale, position.z);
			Transform t = transform;
			return t.position + t.rotation * local;
		}

		/// <summary>x, y in pixels from the bottom left of the screen; z is the distance in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect r = pixelRect;
			return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			float x = r.width != 0f ? (position.x - r.x) / r.width : 0f;
			float y = r.height != 0f ? (position.y - r.y) / r.height : 0f;
			return new Vector3(x, y, position.z);
		}

		/// <summary>From the near plane through the screen point: from the eye outwards, or along the view for an orthographic camera.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 viewport = ScreenToViewportPoint(position);
			viewport.z = nearClipPlane;
			Vector3 origin = ViewportToWorldPoint(viewport);
			Transform t = transform;
			return new Ray(origin, orthographic ? t.forward : origin - t.position);
		}
		#endregion

		#region Matrices
		/// <summary>From world space to the camera's space, which looks along -z as the graphics APIs do.</summary>
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Transform t = transform;
				return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(t.position, t.rotation, Vector3.one).inverse;
			}
		}

		public Matrix4x4 cameraToWorldMatrix
		{
			get { return worldToCameraMatrix.inverse; }
		}

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (!orthographic)
					return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);

				Vector2 half = halfExtent;
				return Matrix4x4.Ortho(-half.x, half.x, -half.y, half.y, nearClipPlane, farClipPlane);
			}
		}
		#endregion

		#region Rendering
		/// <summary>Keeps the shader the camera would draw with in place of each object's own.</summary>
		public void SetReplacementShader(Shader shader, string replacementTag)
		{
			mReplacementShader = shader;
			mReplacementTag = replacementTag;
		}

		public void ResetReplacementShader()
		{
			mReplacementShader = null;
			mReplacementTag = null;
		}

		/// <summary>Would draw one frame with the shader; nothing is drawn.</summary>
		public void RenderWithShader(Shader shader, string replacementTag)
		{
		}
		#endregion
	}
}
