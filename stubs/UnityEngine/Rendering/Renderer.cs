// Stands in for UnityEngine.Renderer and its kinds (mesh, skinned, sprite, line): what would be drawn, never drawn.
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        bool m_instanced;

        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        public Material sharedMaterial { get => m_materials.Length > 0 ? m_materials[0] : null; set { m_materials = new[] { value }; m_instanced = false; } }

        // First use gives this renderer its own copies of its materials, as the engine does.
        public Material material { get => materials.FirstOrDefault(); set { m_materials = new[] { value }; m_instanced = true; } }
        public Material[] materials
        {
            get
            {
                if (!m_instanced) { m_materials = m_materials.Select(m => m != null ? new Material(m) { name = m.name + " (Instance)" } : null).ToArray(); m_instanced = true; }
                return (Material[])m_materials.Clone();
            }
            set { m_materials = (Material[])value.Clone(); m_instanced = true; }
        }

        // World box: the mesh's bounds through the transform when there is one, else a point at the position.
        public virtual Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                return mf != null && mf.sharedMesh != null ? WorldBox(mf.sharedMesh.bounds) : new Bounds(transform.position, Vector3.zero);
            }
        }

        internal Bounds WorldBox(Bounds local)
        {
            Vector3 min = Vector3.positiveInfinity, max = Vector3.negativeInfinity, c = local.center, e = local.extents;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = transform.TransformPoint(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z));
                min = Vector3.Min(min, p); max = Vector3.Max(max, p);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public override Bounds bounds => sharedMesh != null ? WorldBox(sharedMesh.bounds) : new Bounds(transform.position, Vector3.zero);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = new Color(1f, 1f, 1f, 1f);
        public override Bounds bounds => sprite != null ? WorldBox(sprite.bounds) : new Bounds(transform.position, Vector3.zero);
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_positions = { Vector3.zero, Vector3.forward };

        /// <summary>
        /// The line always has exactly two points, Unity's default pair, because there is no
        /// positionCount here. Longer arrays are cut to two, and a shorter array overwrites only
        /// the first point.
        /// </summary>
        public void SetPositions(Vector3[] positions) => System.Array.Copy(positions, m_positions, System.Math.Min(positions.Length, m_positions.Length));
        public int GetPositions(Vector3[] positions)
        {
            int n = System.Math.Min(positions.Length, m_positions.Length);
            System.Array.Copy(m_positions, positions, n);
            return n;
        }
    }
}
