// Stands in for UnityEngine.MeshFilter: the mesh a renderer would draw; `mesh` makes the object's own copy on first use.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        Mesh m_shared;
        bool m_owned;

        public Mesh sharedMesh { get => m_shared; set { m_shared = value; m_owned = false; } }
        public Mesh mesh
        {
            get
            {
                if (!m_owned) { m_shared = m_shared != null ? m_shared.Copy() : new Mesh(); m_owned = true; }
                return m_shared;
            }
            set { m_shared = value; m_owned = true; }
        }
    }
}
