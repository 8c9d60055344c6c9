/*
 * Builds and converts Unity meshes through two intermediate containers. MeshInfo holds fixed-size
 * parallel arrays with one slot per vertex. The generators MakePlaneMesh, MakeBillboardMesh and
 * MakeRandomVerticalMesh size those arrays with Init and fill them, and ToMesh or UpdateMesh later
 * copy them into a Mesh. MeshConverter reads the channel arrays of an existing mesh plus one index
 * list and grows lists one unshared vertex at a time; SplitSubMeshes uses it to turn each submesh
 * into its own mesh, and PolygonToMeshInfo uses it for triangulated flat outlines. The random
 * generators reseed UnityEngine.Random with a fixed value, so repeated calls with the same
 * arguments give the same layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace NorneFen
{
    public static class MeshUtil
    {
        /// <summary>
        /// Bit flags that select which vertex channels UpdateMesh copies; combine them with |, so
        /// Vertex | UV gives 17 and copies positions and first UVs only.
        /// </summary>
        public enum MeshInfoElement : int
        {
            Vertex = 1 << 0, Normal = 1 << 1, Tangent = 1 << 2, Color = 1 << 3,
            UV = 1 << 4, UV2 = 1 << 5, UV3 = 1 << 6, UV4 = 1 << 7,
            None = 0,
            /// <summary>
            /// Sets the low sixteen bits, so it includes every flag above.
            /// </summary>
            All = 0xFFFF,
        }

        /// <summary>
        /// Parallel arrays describing one mesh; after Init every per-vertex array has the same
        /// length, and triangles holds three vertex indices per triangle.
        /// </summary>
        public class MeshInfo
        {
            public int[] triangles = null;
            public Vector3[] vertices = null;
            public Vector3[] normals = null;
            public Vector4[] tangents = null;
            public Color[] colors = null;
            public Vector2[] uvs = null;
            public Vector2[] uv2s = null;
            public Vector2[] uv3s = null;
            public Vector2[] uv4s = null;

            public MeshInfo()
            {
            }

            /// <summary>
            /// 배열들을 초기화한다.
            /// </summary>
            /// <param name="vertexCount">vertices 배열의 길이</param>
            /// <param name="triangleCount">triangles 배열의 길이</param>
            public void Init(int vertexCount, int triangleCount)
            {
                // Every channel is allocated, not just the ones a caller will fill, so unfilled
                // channels hold zeros (zero normals, transparent black colors) rather than null.
                triangles = new int[triangleCount];
                vertices = new Vector3[vertexCount];
                normals = new Vector3[vertexCount];
                tangents = new Vector4[vertexCount];
                colors = new Color[vertexCount];
                uvs = new Vector2[vertexCount];
                uv2s = new Vector2[vertexCount];
                uv3s = new Vector2[vertexCount];
                uv4s = new Vector2[vertexCount];
            }

            /// <summary>
            /// Drops every array reference; Init has to run again before the arrays can be filled
            /// or converted.
            /// </summary>
            public void Clear()
            {
                triangles = null;
                vertices = null;
                normals = null;
                tangents = null;
                colors = null;
                uvs = null;
                uv2s = null;
                uv3s = null;
                uv4s = null;
            }

            /// <summary>
            /// Uses the identity matrix, so positions reach the mesh unchanged.
            /// </summary>
            public Mesh ToMesh(MeshInfoElement elements = MeshInfoElement.All)
            {
                return ToMesh(mDefaultMatrix, elements);
            }
            public Mesh ToMesh(Matrix4x4 matrix, MeshInfoElement elements = MeshInfoElement.All)
            {
                var mesh = new Mesh();
                UpdateMesh(mesh, matrix, elements);
                // SetTriangles after UpdateMesh has already assigned triangles places the indices
                // explicitly in submesh 0 of a one-submesh mesh.
                mesh.subMeshCount = 1;
                mesh.SetTriangles(triangles, 0);
                // Normals are recomputed from the triangles, so any normals copied by UpdateMesh
                // are replaced in the result.
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                // Passing false keeps the mesh readable from scripts after upload;
                // CalculateNormals reads mesh.normals back from it.
                mesh.UploadMeshData(false);
                return mesh;
            }

            public void UpdateMesh(Mesh mesh, MeshInfoElement elements = MeshInfoElement.All)
            {
                UpdateMesh(mesh, mDefaultMatrix, elements);
            }
            /// <summary>
            /// Assigns each flagged channel to the mesh and leaves unflagged channels on the mesh
            /// as they were, while triangles are assigned on every call.
            /// </summary>
            public void UpdateMesh(Mesh mesh, Matrix4x4 matrix, MeshInfoElement elements = MeshInfoElement.All)
            {
                if ((elements & MeshInfoElement.Vertex) == MeshInfoElement.Vertex)
                {
                    // With an identity matrix the stored array is handed over as is; otherwise
                    // positions go into a new array, so this MeshInfo's own vertices never change.
                    if (matrix.isIdentity == true)
                    {
                        mesh.vertices = vertices;
                    }
                    else
                    {
                        var newVertices = new Vector3[vertices.Length];
                        for (int i = 0; i < vertices.Length; i++)
                        {
                            // MultiplyPoint applies translation too: a matrix that translates by
                            // (0,2,0) moves a vertex at (1,0,0) to (1,2,0). Normals and tangents
                            // below are not transformed by the matrix.
                            newVertices[i] = matrix.MultiplyPoint(vertices[i]);
                        }
                        mesh.vertices = newVertices;
                    }
                }
                if ((elements & MeshInfoElement.Normal) == MeshInfoElement.Normal)
                {
                    mesh.normals = normals;
                }
                if ((elements & MeshInfoElement.Tangent) == MeshInfoElement.Tangent)
                {
                    mesh.tangents = tangents;
                }
                if ((elements & MeshInfoElement.Color) == MeshInfoElement.Color)
                {
                    mesh.colors = colors;
                }
                if ((elements & MeshInfoElement.UV) == MeshInfoElement.UV)
                {
                    mesh.uv = uvs;
                }
                if ((elements & MeshInfoElement.UV2) == MeshInfoElement.UV2)
                {
                    mesh.uv2 = uv2s;
                }
                if ((elements & MeshInfoElement.UV3) == MeshInfoElement.UV3)
                {
                    mesh.uv3 = uv3s;
                }
                if ((elements & MeshInfoElement.UV4) == MeshInfoElement.UV4)
                {
                    mesh.uv4 = uv4s;
                }
                mesh.triangles = triangles;
            }

            /// <summary>
            /// meshInfo가 가지고 있는 Vertex들을 복사한다. 복사될 대상은 baseVertex로 시작한다. 다른 Vertex들은 영향을 받지 않음.
            /// meshInfo의 triangles는 값을 baseTriangle부터 VertexPos+baseVertex로 바꿔서 복사한다.
            /// </summary>
            public void AppendTo(MeshInfo meshInfo, int baseVertex, int baseTriangle)
            {
                // triangles
                if (triangles != null && triangles.Length > 0)
                {
                    // The whole index block is written only if the target can hold it from
                    // baseTriangle on; otherwise this step does nothing. Example: appending 4
                    // vertices and 6 indices with baseVertex 8 and baseTriangle 12 writes index 3
                    // as 11 into slot 15.
                    if (meshInfo.triangles != null && meshInfo.triangles.Length >= baseTriangle + triangles.Length)
                    {
                        for (int i = 0; i < triangles.Length; i++)
                        {
                            meshInfo.triangles[baseTriangle + i] = triangles[i] + baseVertex;
                        }
                    }
                }

                // vertices
                if (vertices != null && vertices.Length > 0)
                {
                    // The same all-or-nothing check applies to vertices. Each channel below copies
                    // vertices.Length items, so every source and target channel must be at least
                    // that long, as they are after Init.
                    if (meshInfo.vertices != null && meshInfo.vertices.Length >= baseVertex + vertices.Length)
                    {
                        Array.Copy(vertices, 0, meshInfo.vertices, baseVertex, vertices.Length);
                        Array.Copy(normals, 0, meshInfo.normals, baseVertex, vertices.Length);
                        Array.Copy(tangents, 0, meshInfo.tangents, baseVertex, vertices.Length);
                        Array.Copy(colors, 0, meshInfo.colors, baseVertex, vertices.Length);
                        Array.Copy(uvs, 0, meshInfo.uvs, baseVertex, vertices.Length);
                        Array.Copy(uv2s, 0, meshInfo.uv2s, baseVertex, vertices.Length);
                        Array.Copy(uv3s, 0, meshInfo.uv3s, baseVertex, vertices.Length);
                        Array.Copy(uv4s, 0, meshInfo.uv4s, baseVertex, vertices.Length);
                    }
                }
            }

            /// <summary>
            /// Normal 벡터를 계산해 normals에 저장한다.
            /// </summary>
            public void CalculateNormals()
            {
                // Builds a throwaway mesh from every channel; ToMesh has already recalculated its
                // normals, and those are read back into normals.
                var mesh = ToMesh();
                mesh.RecalculateNormals();
                normals = mesh.normals;
            }

            /// <summary>
            /// Tangent 벡터를 계산해 tangents에 저장한다.
            /// </summary>
            public void CalculateTangents()
            {
                // Needs vertices, normals, uvs and tangents sized to the vertex count, and a
                // triangles length that is a multiple of three; tangents is written in place
                // rather than reallocated.
                var triangleCount = triangles.Length;
                var vertexCount = vertices.Length;

                Vector3[] tan1 = new Vector3[vertexCount];
                Vector3[] tan2 = new Vector3[vertexCount];

                // First pass: for each triangle, solve for the directions in which u (sdir) and v
                // (tdir) increase across its surface and add them to all three corners, so shared
                // vertices sum the faces around them.
                for (long i = 0; i < triangleCount; i += 3)
                {
                    long i0 = triangles[i + 0];
                    long i1 = triangles[i + 1];
                    long i2 = triangles[i + 2];

                    Vector3 v0 = vertices[i0];
                    Vector3 v1 = vertices[i1];
                    Vector3 v2 = vertices[i2];

                    Vector2 w0 = uvs[i0];
                    Vector2 w1 = uvs[i1];
                    Vector2 w2 = uvs[i2];

                    // Edge vectors from corner 0 in position space.
                    float x1 = v1.x - v0.x;
                    float x2 = v2.x - v0.x;
                    float y1 = v1.y - v0.y;
                    float y2 = v2.y - v0.y;
                    float z1 = v1.z - v0.z;
                    float z2 = v2.z - v0.z;

                    // The matching edge deltas in UV space.
                    float s1 = w1.x - w0.x;
                    float s2 = w2.x - w0.x;
                    float t1 = w1.y - w0.y;
                    float t2 = w2.y - w0.y;

                    // Inverse of the UV determinant. For UVs (0,0), (1,0) and (0,1) it is 1/(1*1 -
                    // 0*0) = 1, so sdir is simply the edge from corner 0 to corner 1.
                    float r = 1f / (s1 * t2 - s2 * t1);

                    Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
                    Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

                    tan1[i0] += sdir;
                    tan1[i1] += sdir;
                    tan1[i2] += sdir;

                    tan2[i0] += tdir;
                    tan2[i1] += tdir;
                    tan2[i2] += tdir;
                }

                // Second pass: make each accumulated tangent perpendicular to its normal and of
                // unit length.
                for (long i = 0; i < vertexCount; i++)
                {
                    Vector3 n = normals[i];
                    Vector3 t = tan1[i];

                    Vector3.OrthoNormalize(ref n, ref t);
                    tangents[i].x = t.x;
                    tangents[i].y = t.y;
                    tangents[i].z = t.z;

                    // w records handedness: -1 when cross(n, t) points away from the accumulated v
                    // direction in tan2, otherwise 1.
                    tangents[i].w = (Vector3.Dot(Vector3.Cross(n, t), tan2[i]) < 0.0f) ? -1.0f : 1.0f;
                }
            }
            /// <summary>
            /// Identity matrix shared by the overloads that take no matrix.
            /// </summary>
            static private Matrix4x4 mDefaultMatrix = Matrix4x4.identity;
        }

        /// <summary>
        /// Builds a new mesh from chosen corners of a source mesh. The origin arrays are read once
        /// in the constructor. Each AddVertex appends one vertex to the lists and one index equal
        /// to its position, so output triangles run 0, 1, 2, ... and no vertex is shared between
        /// triangles.
        /// </summary>
        public class MeshConverter
        {
            public Vector3[] originVertices = null;
            public Vector3[] originNormals = null;
            public Vector4[] originTangents = null;
            public Color[] originColors = null;
            public Vector2[] originUvs = null;
            public Vector2[] originUv2s = null;
            public Vector2[] originUv3s = null;
            public Vector2[] originUv4s = null;
            public int[] originTriangles = null;
            public List<Vector3> vertices = new List<Vector3>();
            public List<Vector3> normals = new List<Vector3>();
            public List<Vector4> tangents = new List<Vector4>();
            public List<Color> colors = new List<Color>();
            public List<Vector2> uvs = new List<Vector2>();
            public List<Vector2> uv2s = new List<Vector2>();
            public List<Vector2> uv3s = new List<Vector2>();
            public List<Vector2> uv4s = new List<Vector2>();
            public List<int> triangles = new List<int>();

            public MeshConverter()
            {
            }
            /// <summary>
            /// originTriangles is the index list that AddVertex positions refer to, usually one
            /// submesh's triangles, and is stored as given; the channel arrays are read from the
            /// mesh here.
            /// </summary>
            public MeshConverter(Mesh originMesh, int[] originTriangles)
            {
                this.originTriangles = originTriangles;
                originVertices = originMesh.vertices;
                originNormals = originMesh.normals;
                originTangents = originMesh.tangents;
                originColors = originMesh.colors;
                originUvs = originMesh.uv;
                originUv2s = originMesh.uv2;
                originUv3s = originMesh.uv3;
                originUv4s = originMesh.uv4;
            }

            /// <summary>
            /// Each has* property reports whether the source carried that channel, and AddVertex
            /// uses them to decide which lists grow; with the parameterless constructor all of them
            /// are false.
            /// </summary>
            public bool hasNormal
            {
                get { return originNormals != null && originNormals.Length > 0; }
            }
            public bool hasTangent
            {
                get { return originTangents != null && originTangents.Length > 0; }
            }
            public bool hasColor
            {
                get { return originColors != null && originColors.Length > 0; }
            }
            public bool hasUv
            {
                get { return originUvs != null && originUvs.Length > 0; }
            }
            public bool hasUv2
            {
                get { return originUv2s != null && originUv2s.Length > 0; }
            }
            public bool hasUv3
            {
                get { return originUv3s != null && originUv3s.Length > 0; }
            }
            public bool hasUv4
            {
                get { return originUv4s != null && originUv4s.Length > 0; }
            }

            /// <summary>
            /// Channels with an empty list are passed as null so the mesh does not carry them; as
            /// long as vertices came through AddVertex, each present channel's length equals the
            /// vertex count.
            /// </summary>
            public Mesh ToMesh()
            {
                var mesh = new Mesh();

                mesh.vertices = vertices.ToArray();
                mesh.triangles = triangles.ToArray();
                mesh.subMeshCount = 1;
                // Assigns the same indices again, explicitly as submesh 0.
                mesh.SetTriangles(triangles.ToArray(), 0);
                mesh.normals = normals.Count > 0 ? normals.ToArray() : null;
                mesh.tangents = tangents.Count > 0 ? tangents.ToArray() : null;
                mesh.colors = colors.Count > 0 ? colors.ToArray() : null;
                mesh.uv = uvs.Count > 0 ? uvs.ToArray() : null;
                mesh.uv2 = uv2s.Count > 0 ? uv2s.ToArray() : null;
                mesh.uv3 = uv3s.Count > 0 ? uv3s.ToArray() : null;
                mesh.uv4 = uv4s.Count > 0 ? uv4s.ToArray() : null;

                // Normals are computed from the triangles only when none were collected, for
                // example when the source had no normals or PolygonToMeshInfo filled the vertices
                // directly.
                if(normals.Count == 0)
                {
                    mesh.RecalculateNormals();
                }

                mesh.RecalculateBounds();
                // Passing false keeps the mesh readable by scripts after upload.
                mesh.UploadMeshData(false);

                return mesh;
            }

            // 정점을 추가하기만 합니다. 정점을 구성하는 데이터는 전부 입력받아야 합니다. 사용하는 쪽에서 그런 데이터들을 준비해주어야 함.
            // 이 함수를 사용하면 triangles 도 추가됨을 유의할 것.
            public void AddVertex(Vector3 vertex, Vector3 normal, Vector4 tangent, Color color, Vector2 uv, Vector2 uv2, Vector2 uv3, Vector2 uv4)
            {
                // The new index equals the vertex's position before it is added, so the fifth call
                // appends 4 to triangles.
                triangles.Add(vertices.Count);

                vertices.Add(vertex);
                if (hasNormal) { normals.Add(normal); }
                if (hasTangent) { tangents.Add(tangent); }
                // Colors grow on every call and fall back to white, so any vertex added this way
                // gives the output a color channel.
                if (hasColor) { colors.Add(color); }
                else { colors.Add(Color.white); }
                if (hasUv) { uvs.Add(uv); }
                if (hasUv2) { uv2s.Add(uv2); }
                if (hasUv3) { uv3s.Add(uv3); }
                if (hasUv4) { uv4s.Add(uv4); }
            }

            // 기존 메쉬에서 그대로 가져온다. originIndex 는 트라이엥글의 인덱스.
            public void AddVertex(int originIndex)
            {
                // originIndex is a position in originTriangles, not a vertex index; an
                // out-of-range position throws here, outside the try.
                int originVertexIndex = originTriangles[originIndex];
                try
                {
                    // The attribute lookups run while the arguments are evaluated. If one throws,
                    // for example because a channel is shorter than the vertex array, nothing is
                    // added for this corner and the exception is only logged.
                    AddVertex(originVertices[originVertexIndex], 
                        hasNormal ? originNormals[originVertexIndex] : Vector3.zero, 
                        hasTangent ? originTangents[originVertexIndex] : Vector4.zero, 
                        hasColor ? originColors[originVertexIndex] : Color.white, 
                        hasUv ? originUvs[originVertexIndex] : Vector2.zero, 
                        hasUv2 ? originUv2s[originVertexIndex] : Vector2.zero, 
                        hasUv3 ? originUv3s[originVertexIndex] : Vector2.zero, 
                        hasUv4 ? originUv4s[originVertexIndex] : Vector2.zero);
                }
                catch (Exception e)
                {
                    LogMon.LogException(e);
                }
            }

            // 두 인덱스의 정보를 합쳐, 새 버텍스로 만든다.
            public void AddVertex(int index1, int index2, float alpha)
            {
                // An out-of-range alpha is only logged; the Lerp calls below clamp it to 0..1, so
                // 1.5 behaves like 1.
                if (alpha < 0 || alpha > 1) { LogMon.LogError("SceneOptimizer.MeshInfo.AddVertex() error : alpha is not proper (" + alpha + ") !!!"); }

                // Both arguments are positions in originTriangles and are turned into vertex
                // indices here before blending.
                index1 = originTriangles[index1];
                index2 = originTriangles[index2];

                // Every present channel is blended with the same alpha, so alpha 0.25 between
                // positions (0,0,0) and (4,0,0) gives (1,0,0); Vector4.Lerp blends the tangent's w
                // as well.
                AddVertex(Vector3.Lerp(originVertices[index1], originVertices[index2], alpha),
                    hasNormal ? Vector3.Lerp(originNormals[index1], originNormals[index2], alpha) : Vector3.zero,
                    hasTangent ? Vector4.Lerp(originTangents[index1], originTangents[index2], alpha) : Vector4.zero,
                    hasColor ? Color.Lerp(originColors[index1], originColors[index2], alpha) : Color.white, // 흰색이 기본 색상이 되도록.
                    hasUv ? Vector2.Lerp(originUvs[index1], originUvs[index2], alpha) : Vector2.zero,
                    hasUv2 ? Vector2.Lerp(originUv2s[index1], originUv2s[index2], alpha) : Vector2.zero,
                    hasUv3 ? Vector2.Lerp(originUv3s[index1], originUv3s[index2], alpha) : Vector2.zero,
                    hasUv4 ? Vector2.Lerp(originUv4s[index1], originUv4s[index2], alpha) : Vector2.zero);
            }
        }

        // 판(Plane) 모델을 만든다.
        public static void MakePlaneMesh(this MeshInfo meshInfo, int resX, int resZ, Rect rect)
        {
            // A grid of resX by resZ cells has one more vertex than cells along each axis and two
            // triangles of three indices per cell, so resX 2 and resZ 1 give 6 vertices and 12
            // indices.
            var vertexCount = (resX + 1) * (resZ + 1);
            var triangleCount = resX * resZ * 2 * 3;

            meshInfo.Init(vertexCount, triangleCount);

            for (int z = 0; z <= resZ; z++)
            {
                for (int x = 0; x <= resX; x++)
                {
                    // Vertices are stored row by row along x, so column x of row z sits at z *
                    // (resX + 1) + x.
                    var index = z * (resX + 1) + x;
                    // UV runs from 0 to 1 across the grid and also places the vertex: rect's x
                    // range maps to world x and its y range to world z, at height 0.
                    meshInfo.uvs[index] = new Vector2(x / (float)resX, z / (float)resZ);
                    meshInfo.vertices[index] = new Vector3(
                        Mathf.Lerp(rect.xMin, rect.xMax, meshInfo.uvs[index].x),
                        0,
                        Mathf.Lerp(rect.yMin, rect.yMax, meshInfo.uvs[index].y));
                    meshInfo.normals[index] = Vector3.up;
                    // up × forward is (1, 0, 0), so every tangent points along +X with a w of -1.
                    var dir = Vector3.Cross(Vector3.up, Vector3.forward);
                    meshInfo.tangents[index] = new Vector4(dir.x, dir.y, dir.z, -1f);
                    meshInfo.colors[index] = Color.white;
                }
            }
            for (int z = 0; z < resZ; z++)
            {
                for (int x = 0; x < resX; x++)
                {
                    // Each cell owns six consecutive index slots; with resX 2, the cell at x 1, z
                    // 0 starts at slot 6 and has corners a 1, b 2, c 4 and d 5.
                    var index = (z * resX + x) * 2 * 3;
                    var a = z * (resX + 1) + x;
                    var b = z * (resX + 1) + (x + 1);
                    var c = (z + 1) * (resX + 1) + x;
                    var d = (z + 1) * (resX + 1) + (x + 1);
                    // The order a, c, b then b, c, d makes each face's front point up, matching
                    // the normals set above.
                    meshInfo.triangles[index + 0] = a;
                    meshInfo.triangles[index + 1] = c;
                    meshInfo.triangles[index + 2] = b;
                    meshInfo.triangles[index + 3] = b;
                    meshInfo.triangles[index + 4] = c;
                    meshInfo.triangles[index + 5] = d;
                }
            }
        }

        // 빌보드 모델을 만든다.
        public static void MakeBillboardMesh(this MeshInfo meshInfo, float billboardOffset, Vector2 meshHeight, Vector2 meshWidth, Vector2 rectSize)
        {
            var points = new List<Vector3>();
            var triangles = new List<int>();
            int currentTriangle = 0;
            List<Vector2> uvs = new List<Vector2>();
            List<Vector2> uvs2 = new List<Vector2>();
            List<Vector2> uvs3 = new List<Vector2>();
            List<Color> colors = new List<Color>();
            List<Vector4> tangents = new List<Vector4>();

            // Reseeding makes the layout repeat for the same arguments; it also resets Unity's
            // shared generator for every later caller.
            Random.InitState(123456);

            // Walks a grid centered on the origin in steps of billboardOffset, with rectSize.y
            // running along z. For rectSize (2, 2) and step 1, x and y each take -1 and 0, giving
            // four quads, 16 vertices and 24 indices.
            for (float x = -rectSize.x / 2f; x < rectSize.x / 2f; x += billboardOffset)
            {
                for (float y = -rectSize.y / 2f; y < rectSize.y / 2f; y += billboardOffset)
                {
                    // bl, tl, tr, br
                    var basePos = new Vector3(x + Random.Range(-billboardOffset * 0.5f, billboardOffset * 0.5f), 0f, y + Random.Range(-billboardOffset * 0.5f, billboardOffset * 0.5f));
                    // Width is drawn from meshWidth.x..y and height from meshHeight.x..y. Each
                    // quad stands in a plane of constant z, with its bottom edge centered on a
                    // base point jittered by up to half a step in x and z.
                    var size = new Vector2(Random.Range(meshWidth.x, meshWidth.y), Random.Range(meshHeight.x, meshHeight.y));
                    var p1 = new Vector3(-0.5f * size.x, 0, 0); // bl
                    var p2 = new Vector3(-0.5f * size.x, size.y, 0); // tl
                    var p3 = new Vector3(0.5f * size.x, size.y, 0); // tr
                    var p4 = new Vector3(0.5f * size.x, 0, 0); // br

                    points.Add(p1 + basePos);
                    points.Add(p2 + basePos);
                    points.Add(p3 + basePos);
                    points.Add(p4 + basePos);

                    // back × up is (1, 0, 0), the same +X tangent as the plane.
                    var dir = Vector3.Cross(Vector3.back, Vector3.up);
                    tangents.Add(new Vector4(dir.x, dir.y, dir.z, -1f));
                    tangents.Add(new Vector4(dir.x, dir.y, dir.z, -1f));
                    tangents.Add(new Vector4(dir.x, dir.y, dir.z, -1f));
                    tangents.Add(new Vector4(dir.x, dir.y, dir.z, -1f));

                    // UV2 holds each corner's offset from the base point, not its world position,
                    // so the top-right corner of a quad 1 wide and 2 high gets (0.5, 2).
                    uvs2.Add(new Vector2(p1.x, p1.y)); // bl
                    uvs2.Add(new Vector2(p2.x, p2.y)); // tl
                    uvs2.Add(new Vector2(p3.x, p3.y)); // tr
                    uvs2.Add(new Vector2(p4.x, p4.y)); // br

                    // Texture v is flipped relative to height: bottom corners get v 1 and top
                    // corners v 0.
                    var uv1 = new Vector2(0f, 1f); // bl
                    var uv2 = new Vector2(0, 0f); // tl
                    var uv3 = new Vector2(1f, 0f); // tr
                    var uv4 = new Vector2(1f, 1f); // br
                    uvs.Add(uv1);
                    uvs.Add(uv2);
                    uvs.Add(uv3);
                    uvs.Add(uv4);

                    // One random tint per quad, shared by its four corners: first a mix between
                    // green and yellow, then pulled part way toward (0.5, 0.5, 1).
                    var color = Color.Lerp(Color.green, Color.yellow, Random.Range(0f, 1f));
                    color = Color.Lerp(color, new Color(0.5f, 0.5f, 1f), Random.Range(0f, 1f));
                    colors.Add(color);
                    colors.Add(color);
                    colors.Add(color);
                    colors.Add(color);

                    // The int overload of Random.Range excludes the maximum, so each quad gets a
                    // whole number from 0 to 63 in UV3.x, shared by its corners.
                    var randomUv3 = new Vector2(Random.Range(0, 64), 0f);
                    uvs3.Add(randomUv3);
                    uvs3.Add(randomUv3);
                    uvs3.Add(randomUv3);
                    uvs3.Add(randomUv3);

                    // The triangles are bl, tl, tr and tr, br, bl; with this winding the front
                    // face looks toward -Z.
                    triangles.Add(currentTriangle);
                    triangles.Add(currentTriangle + 1);
                    triangles.Add(currentTriangle + 2);
                    triangles.Add(currentTriangle + 2);
                    triangles.Add(currentTriangle + 3);
                    triangles.Add(currentTriangle);

                    // Each quad adds four vertices, so the next quad's indices start four higher.
                    currentTriangle += 4;
                }
            }

            // Init sizes every channel, then the collected arrays replace all of them except
            // normals and uv4s, which keep Init's zero values.
            meshInfo.Init(points.Count, triangles.Count);
            meshInfo.vertices = points.ToArray();

            meshInfo.uvs = uvs.ToArray();
            meshInfo.uv2s = uvs2.ToArray();
            meshInfo.uv3s = uvs3.ToArray();
            meshInfo.colors = colors.ToArray();
            meshInfo.tangents = tangents.ToArray();
            meshInfo.triangles = triangles.ToArray();
        }

        // 세로 모델을 만든다.
        public static void MakeRandomVerticalMesh(this MeshInfo meshInfo, Vector2 meshHeight, int meshCount, Vector2 rectSize)
        {
            var points = new List<Vector3>();
            var triangles = new List<int>();
            int currentTriangle = 0;
            List<Vector2> uvs = new List<Vector2>();
            List<Vector2> uvs3 = new List<Vector2>();
            List<Color> colors = new List<Color>();
            List<Vector4> tangents = new List<Vector4>();

            // Uses the same fixed seed as MakeBillboardMesh, so both start from the same random
            // sequence.
            Random.InitState(123456);

            // Makes exactly meshCount quads, giving 4 * meshCount vertices and 6 * meshCount
            // indices.
            for (int i = 0; i < meshCount; i++)
            {
                // Drawing from ±size and then halving keeps both feet inside a rectangle of
                // rectSize centered on the origin. Each wall spans two independent feet, so its
                // direction and width vary.
                var basePos1 = new Vector3(Random.Range(-rectSize.x, rectSize.x), 0f, Random.Range(-rectSize.y, rectSize.y)) / 2f;
                var basePos2 = new Vector3(Random.Range(-rectSize.x, rectSize.x), 0f, Random.Range(-rectSize.y, rectSize.y)) / 2f;
                var height = Random.Range(meshHeight.x, meshHeight.y);
                var p1 = basePos1;
                // p1 and p4 are the feet, and p2 and p3 are the same points raised by one random
                // height, in the same bl, tl, tr, br order as the billboards.
                var p2 = basePos1 + Vector3.up * height;
                var p3 = basePos2 + Vector3.up * height;
                var p4 = basePos2;

                points.Add(p1);
                points.Add(p2);
                points.Add(p3);
                points.Add(p4);

                // The tangent stays at +X however the wall is turned.
                var dir = Vector3.Cross(Vector3.back, Vector3.up);
                tangents.Add(new Vector4(dir.x, dir.y, dir.z, -1f));
                tangents.Add(new Vector4(dir.x, dir.y, dir.z, -1f));
                tangents.Add(new Vector4(dir.x, dir.y, dir.z, -1f));
                tangents.Add(new Vector4(dir.x, dir.y, dir.z, -1f));

                var uv1 = new Vector2(0f, 1f); // bl
                var uv2 = new Vector2(0, 0f); // tl
                var uv3 = new Vector2(1f, 0f); // tr
                var uv4 = new Vector2(1f, 1f); // br
                uvs.Add(uv1);
                uvs.Add(uv2);
                uvs.Add(uv3);
                uvs.Add(uv4);

                var color = Color.Lerp(Color.green, Color.yellow, Random.Range(0f, 1f));
                color = Color.Lerp(color, new Color(0.5f, 0.5f, 1f), Random.Range(0f, 1f));
                colors.Add(color);
                colors.Add(color);
                colors.Add(color);
                colors.Add(color);

                var randomUv3 = new Vector2(Random.Range(0, 64), 0f);
                uvs3.Add(randomUv3);
                uvs3.Add(randomUv3);
                uvs3.Add(randomUv3);
                uvs3.Add(randomUv3);

                triangles.Add(currentTriangle);
                triangles.Add(currentTriangle + 1);
                triangles.Add(currentTriangle + 2);
                triangles.Add(currentTriangle + 2);
                triangles.Add(currentTriangle + 3);
                triangles.Add(currentTriangle);

                currentTriangle += 4;
            }

            // Only uvs, uv3s, colors, tangents and triangles replace Init's arrays; normals, uv2s
            // and uv4s stay zero.
            meshInfo.Init(points.Count, triangles.Count);
            meshInfo.vertices = points.ToArray();
            meshInfo.uvs = uvs.ToArray();
            meshInfo.uv3s = uvs3.ToArray();
            meshInfo.colors = colors.ToArray();
            meshInfo.tangents = tangents.ToArray();
            meshInfo.triangles = triangles.ToArray();
        }

        public static List<Mesh> SplitSubMeshes(GameObject go)
        {
            var meshFilter = go.GetComponent<MeshFilter>();
            // An object without a MeshFilter yields an empty list; otherwise its shared mesh is
            // split.
            if (meshFilter == null) { return new List<Mesh>(); }
            return SplitSubMeshes(meshFilter.sharedMesh);
        }

        // mesh 의 서브 메쉬별로 분리된 메쉬들을 만든다.
        public static List<Mesh> SplitSubMeshes(Mesh mesh)
        {
            // Holds one mesh per submesh, in submesh order.
            List<Mesh> splittedMeshList = new List<Mesh>();
            for (int i = 0; i < mesh.subMeshCount; i++)
            {
                // The submesh's indices become the source list; the converter reads every channel
                // of the full mesh but copies only the corners those indices reach.
                var newMesh = new MeshConverter(mesh, mesh.GetTriangles(i));
                // The bound Length - 2 stops at the last full triangle, so a six-index submesh
                // visits j 0 and 3. Each corner becomes its own vertex, so the new mesh has as
                // many vertices as the submesh has indices.
                for (int j = 0; j < newMesh.originTriangles.Length - 2; j += 3)
                {
                    newMesh.AddVertex(j);
                    newMesh.AddVertex(j + 1);
                    newMesh.AddVertex(j + 2);
                }
                splittedMeshList.Add(newMesh.ToMesh());
            }
            return splittedMeshList;
        }

        // 버텍스풀이 같고 트라이앵그 풀만 다른 모델을 서브메쉬를 하나씩 뽑아 별도의 모델로 생성한다.
        public static List<GameObject> SplitSubMeshes(GameObject go, Transform parent)
        {
            List<GameObject> splittedMeshList = new List<GameObject>();
            var mf = go.GetComponent<MeshFilter>();
            var mr = go.GetComponent<MeshRenderer>();

            // Nothing is created unless the object has both a MeshFilter and a MeshRenderer.
            if (mf == null || mr == null)
            {
                return splittedMeshList;
            }

            for (int i = 0; i < mf.sharedMesh.subMeshCount; i++)
            {
                var newMesh = new MeshConverter(mf.sharedMesh, mf.sharedMesh.GetTriangles(i));
                for (int j = 0; j < newMesh.originTriangles.Length - 2; j += 3)
                {
                    newMesh.AddVertex(j);
                    newMesh.AddVertex(j + 1);
                    newMesh.AddVertex(j + 2);
                }

                // Each child is named after the source object and its submesh number, such as
                // "Rock_1", and gets an identity local transform under parent.
                var go2 = new GameObject(go.name  + "_" + i.ToString());
                var mf2 = go2.AddComponent<MeshFilter>();
                var mr2 = go2.AddComponent<MeshRenderer>();
                go2.transform.SetParent(parent);
                go2.transform.localPosition = Vector3.zero;
                go2.transform.localRotation = Quaternion.identity;
                go2.transform.localScale = Vector3.one;
                mf2.sharedMesh = newMesh.ToMesh();
                // Material i comes from the source renderer, so the renderer needs at least as
                // many materials as the mesh has submeshes.
                mr2.sharedMaterial = mr.sharedMaterials[i];
                splittedMeshList.Add(go2);
            }

            return splittedMeshList;
        }

        // http://wiki.unity3d.com/index.php/Triangulator
        // 평면의 점들을 입력받아 폴리곤을 만들어낸다.
        public static MeshConverter PolygonToMeshInfo(Vector2[] points)
        {
            // The converter has no source mesh, so its has* flags are all false and only vertices
            // and triangles get filled.
            var mesh = new MeshConverter();
            var tri = new Triangulator(points);
            // The indices returned by Triangulate refer to positions in points and become the
            // triangle list directly.
            mesh.triangles = new List<int>(tri.Triangulate());

            for (int i = 0; i < points.Length; i++)
            {
                // Point (x, y) is placed at (x, 0, y), so the polygon lies flat on the XZ plane.
                mesh.vertices.Add(new Vector3(points[i].x, 0f, points[i].y));
            }
            return mesh;
        }

        // http://wiki.unity3d.com/index.php/Triangulator
        // 평면의 점들을 입력받아 폴리곤을 만들어낸다.
        public static Mesh PolygonToMesh(Vector2[] points)
        {
            // With no normals collected, ToMesh recalculates them, and the empty color and UV
            // lists become absent channels.
            var me = PolygonToMeshInfo(points);
            return me.ToMesh();
        }
    }
}
