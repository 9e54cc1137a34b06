// Stands in for UnityEngine.Mesh: holds vertex data and sub-mesh triangles; bounds follow the vertices.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        Vector3[] m_normals = new Vector3[0];
        Vector4[] m_tangents = new Vector4[0];
        Vector2[] m_uv = new Vector2[0], m_uv2 = new Vector2[0];
        Color[] m_colors = new Color[0];
        // Sub-mesh triangles wrapped in a struct so that Instantiate copies them.
        struct Sub { public int[] t; }
        List<Sub> m_sub = new List<Sub> { new Sub { t = new int[0] } };

        public Bounds bounds { get; set; }
        public int vertexCount => m_vertices.Length;

        public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set { m_vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])m_normals.Clone(); set => m_normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])m_uv.Clone(); set => m_uv = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Vector2[] uv2 { get => (Vector2[])m_uv2.Clone(); set => m_uv2 = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Color[] colors { get => (Color[])m_colors.Clone(); set => m_colors = (Color[])(value ?? new Color[0]).Clone(); }
        public Color32[] colors32 { get => m_colors.Select(c => (Color32)c).ToArray(); set => m_colors = (value ?? new Color32[0]).Select(c => (Color)c).ToArray(); }
        public int[] triangles { get => m_sub.SelectMany(s => s.t).ToArray(); set { m_sub = new List<Sub> { new Sub { t = (int[])(value ?? new int[0]).Clone() } }; RecalculateBounds(); } }

        public int subMeshCount
        {
            get => m_sub.Count;
            set { while (m_sub.Count < value) m_sub.Add(new Sub { t = new int[0] }); if (value >= 0 && m_sub.Count > value) m_sub.RemoveRange(value, m_sub.Count - value); }
        }

        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> v) => normals = v.ToArray();
        public void SetColors(List<Color> v) => colors = v.ToArray();
        public void SetColors(List<Color32> v) => colors32 = v.ToArray();
        /// <summary>
        /// Only channels 0 and 1 are kept, and any other channel is dropped without notice. Unity
        /// accepts further UV channels.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> v) { if (channel == 0) uv = v.ToArray(); else if (channel == 1) uv2 = v.ToArray(); }
        public void SetTriangles(int[] t, int submesh, bool calculateBounds = true)
        {
            // A submesh index past the end grows the mesh here. Unity refuses it with an error,
            // and it also rejects triangle indices beyond the vertex count, which this stub does
            // not check.
            if (submesh >= m_sub.Count) subMeshCount = submesh + 1;
            m_sub[submesh] = new Sub { t = (int[])t.Clone() };
            if (calculateBounds) RecalculateBounds();
        }
        public void SetTriangles(List<int> t, int submesh, bool calculateBounds = true) => SetTriangles(t.ToArray(), submesh, calculateBounds);

        public void Clear(bool keepVertexLayout = true)
        {
            m_vertices = new Vector3[0]; m_normals = new Vector3[0]; m_tangents = new Vector4[0];
            m_uv = new Vector2[0]; m_uv2 = new Vector2[0]; m_colors = new Color[0];
            m_sub = new List<Sub> { new Sub { t = new int[0] } };
            bounds = default;
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = default; return; }
            Vector3 min = m_vertices[0], max = m_vertices[0];
            foreach (var v in m_vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Each vertex normal is the normalised sum of the face normals of the triangles that use it.

        // Arrays are never handed out or kept by reference, so the copy may share them.
        internal Mesh Copy() => new Mesh
        {
            name = name + " Instance", m_vertices = m_vertices, m_normals = m_normals, m_tangents = m_tangents, m_uv = m_uv, m_uv2 = m_uv2,
            m_colors = m_colors, m_sub = new List<Sub>(m_sub), bounds = bounds
        };
    }
}
