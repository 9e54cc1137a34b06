// Stands in for UnityEngine.Gizmos: editor drawing, which never happens here.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
