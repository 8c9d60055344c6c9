// Part of the Unity stand-in (no Unity type): the built-in meshes and default material that
// GameObject.CreatePrimitive gives its objects, made once and shared, as Unity's are. The shapes
// have Unity's sizes: a cube, sphere and quad of 1, a capsule and cylinder of diameter 1 and
// height 2 standing on the y axis, a plane of 10 by 10 on the x-z plane facing up; a quad faces
// the -z side. Triangles wind clockwise seen from outside, as Unity's front faces do.
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class PrimitiveMesh
	{
		const int kSegments = 24;
		const int kRings = 16;

		static readonly Dictionary<PrimitiveType, Mesh> sMeshes = new Dictionary<PrimitiveType, Mesh>();
		static Material sDefaultMaterial;

		public static Material defaultMaterial
		{
			get
			{
				if (!sDefaultMaterial)
					sDefaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
				return sDefaultMaterial;
			}
		}

		public static Mesh Get(PrimitiveType type)
		{
			Mesh mesh;
			if (sMeshes.TryGetValue(type, out mesh) && mesh)
				return mesh;

			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<int> triangles = new List<int>();
			switch (type)
			{
				case PrimitiveType.Cube:
					foreach (Vector3 n in new[] { Vector3.right, Vector3.left, Vector3.forward, Vector3.back })
						AddQuad(n * 0.5f, Vector3.Cross(n, Vector3.up) * 0.5f, Vector3.up * 0.5f, vertices, uvs, triangles);
					AddQuad(Vector3.up * 0.5f, Vector3.right * 0.5f, Vector3.forward * 0.5f, vertices, uvs, triangles);
					AddQuad(Vector3.down * 0.5f, Vector3.right * 0.5f, Vector3.back * 0.5f, vertices, uvs, triangles);
					break;
				case PrimitiveType.Quad:
					AddQuad(Vector3.zero, Vector3.right * 0.5f, Vector3.up * 0.5f, vertices, uvs, triangles);
					break;
				case PrimitiveType.Plane:
					AddGrid(10, 10f, vertices, uvs, triangles);
					break;
				default:
					AddLathe(Profile(type), vertices, uvs, triangles);
					break;
			}

			mesh = new Mesh();
			mesh.name = type.ToString();
			mesh.vertices = vertices.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.triangles = triangles.ToArray();
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			sMeshes[type] = mesh;
			return mesh;
		}

		/// <summary>A square around the centre, with right and up as seen from its front.</summary>
		static void AddQuad(Vector3 center, Vector3 right, Vector3 up, List<Vector3> vertices, List<Vector2> uvs, List<int> triangles)
		{
			int first = vertices.Count;
			vertices.Add(center - right - up);
			vertices.Add(center - right + up);
			vertices.Add(center + right + up);
			vertices.Add(center + right - up);
			uvs.Add(new Vector2(0f, 0f));
			uvs.Add(new Vector2(0f, 1f));
			uvs.Add(new Vector2(1f, 1f));
			uvs.Add(new Vector2(1f, 0f));
			triangles.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
		}

		/// <summary>A square of cells on the x-z plane, centred on the origin, facing up.</summary>
		static void AddGrid(int cells, float size, List<Vector3> vertices, List<Vector2> uvs, List<int> triangles)
		{
			for (int z = 0; z <= cells; z++)
			{
				for (int x = 0; x <= cells; x++)
				{
					vertices.Add(new Vector3(((float)x / cells - 0.5f) * size, 0f, ((float)z / cells - 0.5f) * size));
					uvs.Add(new Vector2((float)x / cells, (float)z / cells));
				}
			}
			for (int z = 0; z < cells; z++)
			{
				for (int x = 0; x < cells; x++)
				{
					int bottomLeft = z * (cells + 1) + x;
					int topLeft = bottomLeft + cells + 1;
					triangles.AddRange(new[] { bottomLeft, topLeft, topLeft + 1, bottomLeft, topLeft + 1, bottomLeft + 1 });
				}
			}
		}

		/// <summary>The outline (radius, height) from top to bottom that a round shape turns about the y axis.</summary>
		static List<Vector2> Profile(PrimitiveType type)
		{
			List<Vector2> profile = new List<Vector2>();
			if (type == PrimitiveType.Cylinder)
			{
				profile.Add(new Vector2(0f, 1f));
				profile.Add(new Vector2(0.5f, 1f));
				profile.Add(new Vector2(0.5f, -1f));
				profile.Add(new Vector2(0f, -1f));
			}
			else if (type == PrimitiveType.Capsule)
			{
				for (int i = 0; i <= kRings / 2; i++)
					profile.Add(Arc(Mathf.PI * 0.5f * i / (kRings / 2), 0.5f));
				for (int i = 0; i <= kRings / 2; i++)
					profile.Add(Arc(Mathf.PI * 0.5f * (1f + (float)i / (kRings / 2)), -0.5f));
			}
			else
			{
				for (int i = 0; i <= kRings; i++)
					profile.Add(Arc(Mathf.PI * i / kRings, 0f));
			}
			return profile;
		}

		/// <summary>The point of a circle of radius 0.5 about (0, centerY), at the angle from the top.</summary>
		static Vector2 Arc(float angle, float centerY)
		{
			return new Vector2(0.5f * Mathf.Sin(angle), centerY + 0.5f * Mathf.Cos(angle));
		}

		static void AddLathe(List<Vector2> profile, List<Vector3> vertices, List<Vector2> uvs, List<int> triangles)
		{
			for (int ring = 0; ring < profile.Count; ring++)
			{
				for (int s = 0; s <= kSegments; s++)
				{
					float angle = 2f * Mathf.PI * s / kSegments;
					vertices.Add(new Vector3(profile[ring].x * Mathf.Cos(angle), profile[ring].y, profile[ring].x * Mathf.Sin(angle)));
					uvs.Add(new Vector2((float)s / kSegments, 1f - (float)ring / (profile.Count - 1)));
				}
			}
			for (int ring = 0; ring + 1 < profile.Count; ring++)
			{
				for (int s = 0; s < kSegments; s++)
				{
					int a = ring * (kSegments + 1) + s;
					int c = a + kSegments + 1;
					triangles.AddRange(new[] { a, a + 1, c, a + 1, c + 1, c });
				}
			}
		}
	}
}
