// Stand-in for Unity's UnityEngine.Renderer: what a game object is drawn with. It keeps its
// materials (material and materials make this renderer's own copies of the shared ones, once),
// its lightmap and shadow settings, and gives its bounds from its mesh. Nothing is drawn; it
// counts as visible while it is enabled and active and its bounds' centre is in the view of an
// enabled camera whose culling mask has its layer.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] mMaterials = new Material[0];
		readonly HashSet<Material> mInstances = new HashSet<Material>();
		bool mEnabled = true;

		public bool enabled
		{
			get { return mEnabled; }
			set { mEnabled = value; }
		}

		#region Materials
		public Material sharedMaterial
		{
			get { return mMaterials.Length > 0 ? mMaterials[0] : null; }
			set
			{
				if (mMaterials.Length == 0)
					mMaterials = new Material[1];
				mMaterials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])mMaterials.Clone(); }
			set { mMaterials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		/// <summary>This renderer's own copy of the first material, made on first use.</summary>
		public Material material
		{
			get { return mMaterials.Length > 0 ? Instance(0) : null; }
			set { sharedMaterial = value; }
		}

		/// <summary>This renderer's own copies of all its materials, made on first use.</summary>
		public Material[] materials
		{
			get
			{
				for (int i = 0; i < mMaterials.Length; i++)
					Instance(i);
				return (Material[])mMaterials.Clone();
			}
			set { sharedMaterials = value; }
		}

		Material Instance(int index)
		{
			Material shared = mMaterials[index];
			if (shared == null || mInstances.Contains(shared))
				return shared;

			Material copy = new Material(shared);
			copy.name = shared.name + " (Instance)";
			mInstances.Add(copy);
			mMaterials[index] = copy;
			return copy;
		}
		#endregion

		#region Settings
		/// <summary>-1 while the renderer has no lightmap.</summary>
		public int lightmapIndex { get; set; } = -1;

		public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

		public bool receiveShadows { get; set; } = true;

		public string sortingLayerName { get; set; } = "Default";
		#endregion

		#region Bounds and visibility
		/// <summary>The mesh whose bounds the renderer has; none for a plain renderer.</summary>
		internal virtual Mesh boundsMesh
		{
			get { return null; }
		}

		/// <summary>The world box around the mesh's bounds; a point at the position without a mesh.</summary>
		public Bounds bounds
		{
			get
			{
				Transform t = transform;
				Mesh mesh = boundsMesh;
				if (mesh == null)
					return new Bounds(t.position, Vector3.zero);

				Bounds local = mesh.bounds;
				Matrix4x4 matrix = t.localToWorldMatrix;
				Bounds world = new Bounds(matrix.MultiplyPoint(local.center), Vector3.zero);
				Vector3 min = local.min, max = local.max;
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
					world.Encapsulate(matrix.MultiplyPoint(corner));
				}
				return world;
			}
		}

		public bool isVisible
		{
			get
			{
				if (!mEnabled || !gameObject.activeInHierarchy)
					return false;

				Vector3 center = bounds.center;
				int layerBit = 1 << gameObject.layer;
				foreach (Camera camera in Camera.allCameras)
				{
					if ((camera.cullingMask & layerBit) == 0)
						continue;

					Vector3 v = camera.WorldToViewportPoint(center);
					if (v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f && v.z >= camera.nearClipPlane && v.z <= camera.farClipPlane)
						return true;
				}
				return false;
			}
		}
		#endregion
	}
}
