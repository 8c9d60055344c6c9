// Stand-in for Unity's UnityEngine.Mesh: vertex data (positions, normals, tangents, colours, four
// UV sets) and the triangles of each submesh, with the bounds and normals computed from them.
// The arrays are copied in and out, as Unity does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] mVertices = new Vector3[0];
		Vector3[] mNormals = new Vector3[0];
		Vector4[] mTangents = new Vector4[0];
		Color[] mColors = new Color[0];
		readonly Vector2[][] mUVs = { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
		readonly List<int[]> mSubMeshes = new List<int[]> { new int[0] };
		Bounds mBounds;

		public Mesh()
		{
			UnityPlayer.Register(this);
		}

		static T[] Copy<T>(T[] array)
		{
			return array != null ? (T[])array.Clone() : new T[0];
		}

		#region Vertex data
		/// <summary>Setting the positions recomputes the bounds.</summary>
		public Vector3[] vertices
		{
			get { return Copy(mVertices); }
			set
			{
				mVertices = Copy(value);
				RecalculateBounds();
			}
		}

		public Vector3[] normals
		{
			get { return Copy(mNormals); }
			set { mNormals = Copy(value); }
		}

		public Vector4[] tangents
		{
			get { return Copy(mTangents); }
			set { mTangents = Copy(value); }
		}

		public Color[] colors
		{
			get { return Copy(mColors); }
			set { mColors = Copy(value); }
		}

		public Vector2[] uv
		{
			get { return Copy(mUVs[0]); }
			set { mUVs[0] = Copy(value); }
		}

		public Vector2[] uv2
		{
			get { return Copy(mUVs[1]); }
			set { mUVs[1] = Copy(value); }
		}

		public Vector2[] uv3
		{
			get { return Copy(mUVs[2]); }
			set { mUVs[2] = Copy(value); }
		}

		public Vector2[] uv4
		{
			get { return Copy(mUVs[3]); }
			set { mUVs[3] = Copy(value); }
		}
		#endregion

		#region Triangles
		/// <summary>The triangles of all submeshes in order; setting them leaves one submesh.</summary>
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] sub in mSubMeshes)
					all.AddRange(sub);
				return all.ToArray();
			}
			set
			{
				CheckIndices(value);
				mSubMeshes.Clear();
				mSubMeshes.Add(Copy(value));
			}
		}

		/// <summary>Raising the count adds empty submeshes; lowering it drops the last ones.</summary>
		public int subMeshCount
		{
			get { return mSubMeshes.Count; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("value");
				while (mSubMeshes.Count < value)
					mSubMeshes.Add(new int[0]);
				if (mSubMeshes.Count > value)
					mSubMeshes.RemoveRange(value, mSubMeshes.Count - value);
			}
		}

		public int[] GetTriangles(int submesh)
		{
			if (submesh < 0 || submesh >= mSubMeshes.Count)
				throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
			return Copy(mSubMeshes[submesh]);
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			if (submesh < 0)
				throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
			CheckIndices(triangles);
			if (submesh >= mSubMeshes.Count)
				subMeshCount = submesh + 1;
			mSubMeshes[submesh] = Copy(triangles);
		}

		void CheckIndices(int[] indices)
		{
			if (indices == null)
				return;
			if (indices.Length % 3 != 0)
				throw new ArgumentException("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
			foreach (int index in indices)
			{
				if (index < 0 || index >= mVertices.Length)
					throw new ArgumentException("Failed setting triangles. Some indices are referencing out of bounds vertices.");
			}
		}
		#endregion

		#region Computed data
		/// <summary>The box around the vertices, in the mesh's own space.</summary>
		public Bounds bounds
		{
			get { return mBounds; }
		}

		public void RecalculateBounds()
		{
			if (mVertices.Length == 0)
			{
				mBounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}

			Vector3 min = mVertices[0], max = mVertices[0];
			foreach (Vector3 v in mVertices)
			{
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			mBounds = new Bounds((min + max) * 0.5f, max - min);
		}

		/// <summary>Each vertex gets the normalized sum of the area-weighted normals of its triangles.</summary>
		public void RecalculateNormals()
		{
			Vector3[] sums = new Vector3[mVertices.Length];
			foreach (int[] sub in mSubMeshes)
			{
				for (int i = 0; i + 2 < sub.Length; i += 3)
				{
					Vector3 a = mVertices[sub[i]], b = mVertices[sub[i + 1]], c = mVertices[sub[i + 2]];
					Vector3 n = Vector3.Cross(b - a, c - a);
					sums[sub[i]] += n;
					sums[sub[i + 1]] += n;
					sums[sub[i + 2]] += n;
				}
			}
			for (int i = 0; i < sums.Length; i++)
				sums[i] = sums[i].normalized;
			mNormals = sums;
		}

		/// <summary>Would upload to the GPU; the data stays readable here.</summary>
		public void UploadMeshData(bool markNoLongerReadable)
		{
		}
		#endregion
	}
}
