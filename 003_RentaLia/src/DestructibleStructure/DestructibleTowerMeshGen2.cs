/*
 * Rebuilds one tower's mesh from its block list. Each block's six neighbours are looked up through
 * the tower's grid index, and a quad is added for each side whose neighbour cell is empty. The
 * finished buffers are then uploaded to this object's MeshFilter. The buffers are static and are
 * cleared at the start of every RegenerateMesh, so one rebuild must finish before another begins.
 * Awake has to run first, since it caches the tower and makes sure a MeshFilter and MeshRenderer
 * exist.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DestructibleStructure
{
    /// <summary>
    /// Builds a tower's single mesh: one quad for every block face whose neighbouring cell is
    /// empty, textured from the block's look. The vertex buffers are shared by all towers.
    /// </summary>
    public class DestructibleTowerMeshGen2 : MonoBehaviour
    {
        /// <summary>
        /// Equals 0.25: a face sits 0.25 from its block's centre, and its quad spans 0.5.
        /// </summary>
        private const float HalfCell = DestructibleTowerBlock.CellSize * 0.5f;

        private static List<Vector3> vertices = new List<Vector3>();
        private static List<Vector3> normals = new List<Vector3>();
        private static List<Vector2> uvs = new List<Vector2>();
        private static List<Color> colors = new List<Color>();
        private static List<int> triangles = new List<int>();

        /// <summary>
        /// Face normals in the tower's direction order (up, down, left, right, forward, backward).
        /// </summary>
        private static readonly Vector3[] faceNormals =
        {
            Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.back, Vector3.forward
        };

        private DestructibleTower tower;
        private MeshFilter meshFilter;

        void Awake()
        {
            tower = GetComponent<DestructibleTower>();
            meshFilter = GetComponent<MeshFilter>();
            if (!meshFilter)
            {
                meshFilter = gameObject.AddComponent<MeshFilter>();
            }
            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
            if (!meshRenderer)
            {
                meshRenderer = gameObject.AddComponent<MeshRenderer>();
            }
            if (GameMaterialTypesLookup.Instance)
            {
                meshRenderer.sharedMaterial = GameMaterialTypesLookup.Instance.GetSingleMeshMat();
            }
        }

        public void RegenerateMesh()
        {
            vertices.Clear();
            normals.Clear();
            uvs.Clear();
            colors.Clear();
            triangles.Clear();

            int px = tower.structuredimensionsPaddedX;
            int pxy = tower.structuredimensionsPaddedX * tower.structuredimensionsPaddedY;
            // The layout is index = x + px*y + pxy*z. For example, px = 10 and a padded Y of 12
            // gives offsets 10, -10, -1, 1, -120, 120. There is no bounds check, so every block's
            // six neighbours must fall inside gridIndex2BlockIndex.
            int[] neighbourOffset = { px, -px, -1, 1, -pxy, pxy };

            for (int i = 0; i < tower.blockListCount; ++i)
            {
                DestructibleTowerBlock block = tower.blockList[i];
                BlockMaterial mat = tower.blockMat[i];
                BlockLook look = mat ? mat.materialLook : null;
                Color color = Color.white;
                if (GameMaterialTypesLookup.stressVisualize)
                {
                    // Color.Lerp clamps its factor, so stress at or above the threshold is pure
                    // red. For example, 3 + 1 against a threshold of 8 gives a factor of 0.5,
                    // halfway to red.
                    color = Color.Lerp(Color.white, Color.red, (block.currentStress + block.currentStressBelow) / tower.towerStressThreshold);
                }
                // The centre is in tower-local space, the same cell spacing that
                // DestructibleTowerBlock.Init uses to place blocks.
                Vector3 center = new Vector3(block.gridPos.x, block.gridPos.y, block.gridPos.z) * DestructibleTowerBlock.CellSize;

                for (int dir = 0; dir < 6; ++dir)
                {
                    // An occupied neighbour hides this face, so only outer faces of the tower get
                    // quads.
                    if (tower.gridIndex2BlockIndex[block.gridIndex + neighbourOffset[dir]] != -1)
                    {
                        continue;
                    }
                    Rect uv = look != null ? look.GetFaceUV(dir) : new Rect(0f, 0f, 1f, 1f);
                    AddQuad(center, faceNormals[dir], uv, color);
                }
            }

            // In Unity, reading .mesh gives this filter its own mesh instance. Clearing before
            // SetVertices stops old triangle indices from pointing past a shorter vertex list.
            Mesh mesh = meshFilter.mesh;
            mesh.Clear();
            mesh.SetVertices(vertices);
            mesh.SetNormals(normals);
            mesh.SetUVs(0, uvs);
            mesh.SetColors(colors);
            mesh.SetTriangles(triangles, 0);
        }

        /// <summary>
        /// Corners go round so that both triangles face along normal.
        /// </summary>
        private static void AddQuad(Vector3 center, Vector3 normal, Rect uv, Color color)
        {
            // v must not be parallel to the normal, so up and down faces use forward. For normal =
            // up, u = up × forward = right.
            Vector3 v = Mathf.Abs(normal.y) > 0.5f ? Vector3.forward : Vector3.up;
            Vector3 u = Vector3.Cross(normal, v);
            Vector3 face = center + normal * HalfCell;
            // The triangle indices below are offsets from this first new vertex.
            int first = vertices.Count;

            vertices.Add(face + (-u - v) * HalfCell);
            vertices.Add(face + (-u + v) * HalfCell);
            vertices.Add(face + (u + v) * HalfCell);
            vertices.Add(face + (u - v) * HalfCell);
            uvs.Add(new Vector2(uv.xMin, uv.yMin));
            uvs.Add(new Vector2(uv.xMin, uv.yMax));
            uvs.Add(new Vector2(uv.xMax, uv.yMax));
            uvs.Add(new Vector2(uv.xMax, uv.yMin));
            for (int i = 0; i < 4; ++i)
            {
                normals.Add(normal);
                colors.Add(color);
            }

            // The two triangles share the diagonal from corner 0 to corner 2.
            triangles.Add(first);
            triangles.Add(first + 1);
            triangles.Add(first + 2);
            triangles.Add(first);
            triangles.Add(first + 2);
            triangles.Add(first + 3);
        }

        /// <summary>
        /// Frees the shared buffers (they grow back on the next rebuild).
        /// </summary>
        public static void ReleaseAllStaticData()
        {
            // These are fresh lists rather than cleared ones, so the capacity grown by large
            // towers is let go.
            vertices = new List<Vector3>();
            normals = new List<Vector3>();
            uvs = new List<Vector2>();
            colors = new List<Color>();
            triangles = new List<int>();
        }
    }
}
