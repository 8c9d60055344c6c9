// Stand-in for Unity's UnityEngine.Matrix4x4: a 4x4 float transform matrix (fields mRC, row R and column C; column vectors, so M * v).
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Matrix4x4 : IEquatable<Matrix4x4>
	{
		public float m00;
		public float m10;
		public float m20;
		public float m30;

		public float m01;
		public float m11;
		public float m21;
		public float m31;

		public float m02;
		public float m12;
		public float m22;
		public float m32;

		public float m03;
		public float m13;
		public float m23;
		public float m33;

		public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
		{
			m00 = column0.x; m10 = column0.y; m20 = column0.z; m30 = column0.w;
			m01 = column1.x; m11 = column1.y; m21 = column1.z; m31 = column1.w;
			m02 = column2.x; m12 = column2.y; m22 = column2.z; m32 = column2.w;
			m03 = column3.x; m13 = column3.y; m23 = column3.z; m33 = column3.w;
		}

		public static Matrix4x4 zero { get { return new Matrix4x4(); } }

		public static Matrix4x4 identity
		{
			get
			{
				Matrix4x4 m = new Matrix4x4();
				m.m00 = 1f;
				m.m11 = 1f;
				m.m22 = 1f;
				m.m33 = 1f;
				return m;
			}
		}

		#region Element access

		public float this[int row, int column]
		{
			get { return this[row + column * 4]; }
			set { this[row + column * 4] = value; }
		}

		/// <summary>Elements in column order: index = row + column * 4.</summary>
		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return m00;
					case 1: return m10;
					case 2: return m20;
					case 3: return m30;
					case 4: return m01;
					case 5: return m11;
					case 6: return m21;
					case 7: return m31;
					case 8: return m02;
					case 9: return m12;
					case 10: return m22;
					case 11: return m32;
					case 12: return m03;
					case 13: return m13;
					case 14: return m23;
					case 15: return m33;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: m00 = value; break;
					case 1: m10 = value; break;
					case 2: m20 = value; break;
					case 3: m30 = value; break;
					case 4: m01 = value; break;
					case 5: m11 = value; break;
					case 6: m21 = value; break;
					case 7: m31 = value; break;
					case 8: m02 = value; break;
					case 9: m12 = value; break;
					case 10: m22 = value; break;
					case 11: m32 = value; break;
					case 12: m03 = value; break;
					case 13: m13 = value; break;
					case 14: m23 = value; break;
					case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		public Vector4 GetColumn(int index)
		{
			switch (index)
			{
				case 0: return new Vector4(m00, m10, m20, m30);
				case 1: return new Vector4(m01, m11, m21, m31);
				case 2: return new Vector4(m02, m12, m22, m32);
				case 3: return new Vector4(m03, m13, m23, m33);
				default: throw new IndexOutOfRangeException("Invalid column index!");
			}
		}

		public Vector4 GetRow(int index)
		{
			switch (index)
			{
				case 0: return new Vector4(m00, m01, m02, m03);
				case 1: return new Vector4(m10, m11, m12, m13);
				case 2: return new Vector4(m20, m21, m22, m23);
				case 3: return new Vector4(m30, m31, m32, m33);
				default: throw new IndexOutOfRangeException("Invalid row index!");
			}
		}

		public void SetColumn(int index, Vector4 column)
		{
			this[0, index] = column.x;
			this[1, index] = column.y;
			this[2, index] = column.z;
			this[3, index] = column.w;
		}

		public void SetRow(int index, Vector4 row)
		{
			this[index, 0] = row.x;
			this[index, 1] = row.y;
			this[index, 2] = row.z;
			this[index, 3] = row.w;
		}

		#endregion

		#region Applying to points and vectors

		/// <summary>The point transformed, divided by the resulting w (for projections).</summary>
		public Vector3 MultiplyPoint(Vector3 point)
		{
			float x = m00 * point.x + m01 * point.y + m02 * point.z + m03;
			float y = m10 * point.x + m11 * point.y + m12 * point.z + m13;
			float z = m20 * point.x + m21 * point.y + m22 * point.z + m23;
			float w = m30 * point.x + m31 * point.y + m32 * point.z + m33;
			float inv = 1f / w;
			return new Vector3(x * inv, y * inv, z * inv);
		}

		/// <summary>The point transformed by the rotation, scale and translation parts only.</summary>
		public Vector3 MultiplyPoint3x4(Vector3 point)
		{
			return new Vector3(
				m00 * point.x + m01 * point.y + m02 * point.z + m03,
				m10 * point.x + m11 * point.y + m12 * point.z + m13,
				m20 * point.x + m21 * point.y + m22 * point.z + m23);
		}

		/// <summary>The direction transformed, without translation.</summary>
		public Vector3 MultiplyVector(Vector3 vector)
		{
			return new Vector3(
				m00 * vector.x + m01 * vector.y + m02 * vector.z,
				m10 * vector.x + m11 * vector.y + m12 * vector.z,
				m20 * vector.x + m21 * vector.y + m22 * vector.z);
		}

		#endregion

		#region Derived matrices and values

		public Matrix4x4 transpose { get { return Transpose(this); } }
		public Matrix4x4 inverse { get { return Inverse(this); } }
		public float determinant { get { return Determinant(this); } }
		public bool isIdentity { get { return this == identity; } }

		/// <summary>The rotation part, read from the normalized first three columns.</summary>
		public Quaternion rotation
		{
			get
			{
				Vector3 xAxis = new Vector3(m00, m10, m20).normalized;
				Vector3 yAxis = new Vector3(m01, m11, m21).normalized;
				Vector3 zAxis = new Vector3(m02, m12, m22).normalized;
				if (Vector3.Dot(Vector3.Cross(xAxis, yAxis), zAxis) < 0f)
				{
					// A mirroring matrix: treat the X axis as the flipped one.
					xAxis = -xAxis;
				}
				return Quaternion.FromBasis(xAxis, yAxis, zAxis);
			}
		}

		/// <summary>The lengths of the first three columns, the first signed by the matrix's handedness.</summary>
		public Vector3 lossyScale
		{
			get
			{
				Vector3 scale = new Vector3(
					new Vector3(m00, m10, m20).magnitude,
					new Vector3(m01, m11, m21).magnitude,
					new Vector3(m02, m12, m22).magnitude);
				if (Vector3.Dot(Vector3.Cross(new Vector3(m00, m10, m20), new Vector3(m01, m11, m21)), new Vector3(m02, m12, m22)) < 0f)
				{
					scale.x = -scale.x;
				}
				return scale;
			}
		}

		public static Matrix4x4 Transpose(Matrix4x4 m)
		{
			Matrix4x4 t = new Matrix4x4();
			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 4; column++)
				{
					t[row, column] = m[column, row];
				}
			}
			return t;
		}

		public static float Determinant(Matrix4x4 m)
		{
			double[] a = m.ToDoubles();
			double[] cofactor = Cofactors(a);
			// Expansion along the first row.
			return (float)(a[0] * cofactor[0] + a[4] * cofactor[4] + a[8] * cofactor[8] + a[12] * cofactor[12]);
		}

		/// <summary>The inverse matrix, or the zero matrix when m has none.</summary>
		public static Matrix4x4 Inverse(Matrix4x4 m)
		{
			double[] a = m.ToDoubles();
			double[] cofactor = Cofactors(a);
			double det = a[0] * cofactor[0] + a[4] * cofactor[4] + a[8] * cofactor[8] + a[12] * cofactor[12];
			if (det == 0.0 || double.IsNaN(det))
			{
				return zero;
			}
			Matrix4x4 result = new Matrix4x4();
			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 4; column++)
				{
					// The inverse is the transposed cofactor matrix over the determinant.
					result[row, column] = (float)(cofactor[column + row * 4] / det);
				}
			}
			return result;
		}

		double[] ToDoubles()
		{
			double[] a = new double[16];
			for (int i = 0; i < 16; i++)
			{
				a[i] = this[i];
			}
			return a;
		}

		/// <summary>The cofactor of each element, stored at the element's column-order index.</summary>
		static double[] Cofactors(double[] a)
		{
			double[] result = new double[16];
			double[] minor = new double[9];
			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 4; column++)
				{
					int k = 0;
					for (int c = 0; c < 4; c++)
					{
						if (c == column)
						{
							continue;
						}
						for (int r = 0; r < 4; r++)
						{
							if (r == row)
							{
								continue;
							}
							minor[k++] = a[r + c * 4];
						}
					}
					double det3 =
						minor[0] * (minor[4] * minor[8] - minor[7] * minor[5]) -
						minor[3] * (minor[1] * minor[8] - minor[7] * minor[2]) +
						minor[6] * (minor[1] * minor[5] - minor[4] * minor[2]);
					result[row + column * 4] = ((row + column) % 2 == 0) ? det3 : -det3;
				}
			}
			return result;
		}

		#endregion

		#region Construction

		/// <summary>Translation, then rotation, then scale: M * p = pos + q * (s * p).</summary>
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			float x = q.x, y = q.y, z = q.z, w = q.w;
			Matrix4x4 m = new Matrix4x4();
			m.m00 = (1f - 2f * (y * y + z * z)) * s.x;
			m.m10 = (2f * (x * y + w * z)) * s.x;
			m.m20 = (2f * (x * z - w * y)) * s.x;
			m.m01 = (2f * (x * y - w * z)) * s.y;
			m.m11 = (1f - 2f * (x * x + z * z)) * s.y;
			m.m21 = (2f * (y * z + w * x)) * s.y;
			m.m02 = (2f * (x * z + w * y)) * s.z;
			m.m12 = (2f * (y * z - w * x)) * s.z;
			m.m22 = (1f - 2f * (x * x + y * y)) * s.z;
			m.m03 = pos.x;
			m.m13 = pos.y;
			m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}

		public static Matrix4x4 Scale(Vector3 vector)
		{
			Matrix4x4 m = new Matrix4x4();
			m.m00 = vector.x;
			m.m11 = vector.y;
			m.m22 = vector.z;
			m.m33 = 1f;
			return m;
		}

		/// <summary>A matrix placed at from whose Z axis points at to.</summary>
		public static Matrix4x4 LookAt(Vector3 from, Vector3 to, Vector3 up)
		{
			return TRS(from, Quaternion.LookRotation(to - from, up), Vector3.one);
		}

		/// <summary>An orthographic projection onto the [-1, 1] cube (OpenGL convention).</summary>
		public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar)
		{
			Matrix4x4 m = identity;
			m.m00 = 2f / (right - left);
			m.m11 = 2f / (top - bottom);
			m.m22 = -2f / (zFar - zNear);
			m.m03 = -(right + left) / (right - left);
			m.m13 = -(top + bottom) / (top - bottom);
			m.m23 = -(zFar + zNear) / (zFar - zNear);
			return m;
		}

		/// <summary>A perspective projection with fov the vertical field of view in degrees (OpenGL convention).</summary>
		public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
		{
			float cotangent = 1f / (float)Math.Tan(fov * Mathf.Deg2Rad * 0.5f);
			Matrix4x4 m = new Matrix4x4();
			m.m00 = cotangent / aspect;
			m.m11 = cotangent;
			m.m22 = (zFar + zNear) / (zNear - zFar);
			m.m23 = 2f * zFar * zNear / (zNear - zFar);
			m.m32 = -1f;
			return m;
		}

		#endregion

		#region Operators

		public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			Matrix4x4 result = new Matrix4x4();
			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 4; column++)
				{
					result[row, column] =
						lhs[row, 0] * rhs[0, column] +
						lhs[row, 1] * rhs[1, column] +
						lhs[row, 2] * rhs[2, column] +
						lhs[row, 3] * rhs[3, column];
				}
			}
			return result;
		}

		public static Vector4 operator *(Matrix4x4 lhs, Vector4 vector)
		{
			return new Vector4(
				lhs.m00 * vector.x + lhs.m01 * vector.y + lhs.m02 * vector.z + lhs.m03 * vector.w,
				lhs.m10 * vector.x + lhs.m11 * vector.y + lhs.m12 * vector.z + lhs.m13 * vector.w,
				lhs.m20 * vector.x + lhs.m21 * vector.y + lhs.m22 * vector.z + lhs.m23 * vector.w,
				lhs.m30 * vector.x + lhs.m31 * vector.y + lhs.m32 * vector.z + lhs.m33 * vector.w);
		}

		/// <summary>Column by column, with the columns' approximate ==.</summary>
		public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			return lhs.GetColumn(0) == rhs.GetColumn(0) && lhs.GetColumn(1) == rhs.GetColumn(1)
				&& lhs.GetColumn(2) == rhs.GetColumn(2) && lhs.GetColumn(3) == rhs.GetColumn(3);
		}

		public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs) { return !(lhs == rhs); }

		#endregion

		#region Object

		public override bool Equals(object other)
		{
			return other is Matrix4x4 && Equals((Matrix4x4)other);
		}

		/// <summary>Exact comparison, unlike ==.</summary>
		public bool Equals(Matrix4x4 other)
		{
			return GetColumn(0).Equals(other.GetColumn(0)) && GetColumn(1).Equals(other.GetColumn(1))
				&& GetColumn(2).Equals(other.GetColumn(2)) && GetColumn(3).Equals(other.GetColumn(3));
		}

		/// <summary>
		/// HashCode.Combine is seeded anew for each process, so in this stub the same matrix hashes
		/// differently from one run to the next, unlike Unity, which derives the hash from the
		/// columns' hashes alone and gives the same value in every run.
		/// </summary>
		public override int GetHashCode()
		{
			return HashCode.Combine(GetColumn(0), GetColumn(1), GetColumn(2), GetColumn(3));
		}

		public override string ToString()
		{
			return ToString("F5");
		}

		/// <summary>Four lines, one per row, values separated by tabs.</summary>
		public string ToString(string format)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 4; column++)
				{
					if (column > 0)
					{
						sb.Append('\t');
					}
					sb.Append(this[row, column].ToString(format, CultureInfo.InvariantCulture));
				}
				sb.Append('\n');
			}
			return sb.ToString();
		}

		#endregion
	}
}
