using UnityEngine;

namespace NorneFen
{
	public static class TerrainUtil
	{
		/// <summary>
		/// A mesh of the terrain's height map: one vertex per height sample, spread over the
		/// terrain's size, two triangles per cell, uv over the whole terrain.
		/// </summary>
		public static Mesh ToMesh(TerrainData terrainData)
		{
			int resolution = terrainData.heightmapResolution;
			float[,] heights = terrainData.GetHeights(0, 0, resolution, resolution);
			Vector3 size = terrainData.size;
			float step = resolution > 1 ? 1f / (resolution - 1) : 0f;

			var vertices = new Vector3[resolution * resolution];
			var uv = new Vector2[resolution * resolution];
			for (int z = 0; z < resolution; ++z)
			{
				for (int x = 0; x < resolution; ++x)
				{
					int index = z * resolution + x;
					// The height map is indexed [y, x], y running along the terrain's z.
					vertices[index] = new Vector3(x * step * size.x, heights[z, x] * size.y, z * step * size.z);
					uv[index] = new Vector2(x * step, z * step);
				}
			}

			int cells = resolution > 1 ? resolution - 1 : 0;
			var triangles = new int[cells * cells * 6];
			int t = 0;
			for (int z = 0; z < cells; ++z)
			{
				for (int x = 0; x < cells; ++x)
				{
					int i = z * resolution + x;
					// Clockwise seen from above, so the surface faces up.
					triangles[t++] = i;
					triangles[t++] = i + resolution;
					triangles[t++] = i + resolution + 1;
					triangles[t++] = i;
					triangles[t++] = i + resolution + 1;
					triangles[t++] = i + 1;
				}
			}

			var mesh = new Mesh();
			mesh.name = "Terrain";
			mesh.vertices = vertices;
			mesh.uv = uv;
			mesh.triangles = triangles;
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			return mesh;
		}
	}
}
