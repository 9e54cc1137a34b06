/*
 * Builds and places a textured cylinder around a camera as a sky backdrop. init makes one hidden
 * child per config texture, each with its own mesh and material copy on the BackgroundCamera
 * layer. It then fills the meshes with four quarter-circle strips, sized so each texture keeps its
 * aspect ratio over a quarter of the circumference. The strips' yaw comes from a hash of the
 * current level's scene id, so each level gets its own fixed rotation. LateUpdate builds when no
 * meshes exist, and every frame it cancels the parent's pitch and repositions the children.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class SkyCylinder : MonoBehaviour
{
    public SkyCylinderConfig Config;
    /// <summary>
    /// Vertices per quarter arc; values below 2 make the per-step angle divide by zero.
    /// </summary>
    public int SubDivides = 32;
    public float Radius = 90f;
    public float YOffset;
    private Camera cam;

    private int layer;

    /// <summary>
    /// Children and meshes are index-aligned: entry i of each list was created in the same loop
    /// pass.
    /// </summary>
    private List<GameObject> meshGO = new List<GameObject>();
    private List<Mesh> meshs = new List<Mesh>();
    private Quaternion randomOffsetRot;

    /// <summary>
    /// Assigning a config rebuilds the children and meshes immediately.
    /// </summary>
    public void SetConfig(SkyCylinderConfig config)
    {
        Config = config;
        init();
    }

    private void Start()
    {
    }

    private void OnValidate()
    {
        if (gameObject.scene.name != null)
        {
            init();
        }
    }

    /// <summary>
    /// XOR of all character codes; "ab" gives 97 ^ 98 = 3. The result stays in 0..65535 and is
    /// never negative, so the % 360 below gives 0..359. Anagrams produce the same value.
    /// </summary>
    private int StringToIntHash(string str)
    {
        var hash = 0;
        for (var i = 0; i < str.Length; ++i)
        {
            hash ^= str[i];
        }

        return hash;
    }

    private void init()
    {
        if (Config)
        {
            cam = GetComponent<Camera>();

            var splitVerticies = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();

            layer = LayerMask.NameToLayer("BackgroundCamera");

            // init reads the current level through Manager.Instance, so it depends on the level
            // data being set up whenever it runs, including from OnValidate.
            var currentLevel = Manager.Instance.levelData.levelDataObject.levelScene.ID;
            var randomHash = StringToIntHash(currentLevel);

            var randomRot = randomHash % 360;


            randomOffsetRot = Quaternion.Euler(0f, randomRot, 0f);

            // Children built earlier are reused; only the shortfall up to the texture count is
            // created.
            var keptChildren = meshGO.Count;
            while (meshGO.Count < Config.Textures.Count)
            {
                var child = new GameObject();
                child.layer = layer;
                child.hideFlags = HideFlags.HideAndDontSave;
                child.transform.SetParent(transform);
                child.transform.localPosition = Vector3.zero;
                child.transform.localRotation = Quaternion.identity;
                child.transform.localScale = Vector3.one;
                var chMesh = new Mesh();
                meshs.Add(chMesh);

                var chRender = child.AddComponent<MeshRenderer>();
                var chMeshFilter = child.AddComponent<MeshFilter>();
                chMeshFilter.sharedMesh = chMesh;

                // Each child gets its own material copy, so setting its texture leaves the
                // config's material untouched.
                chRender.sharedMaterial = new Material(Config.Material);
                chRender.sharedMaterial.mainTexture = Config.Textures[meshGO.Count];
                chRender.shadowCastingMode = ShadowCastingMode.Off;
                chRender.receiveShadows = false;

                meshGO.Add(child);
            }

            // Children kept from an earlier build take the current config's material and texture,
            // and any beyond its textures are hidden.
            for (var i = 0; i < keptChildren; i++)
            {
                meshGO[i].SetActive(i < Config.Textures.Count);
                if (i < Config.Textures.Count)
                {
                    var chRender = meshGO[i].GetComponent<MeshRenderer>();
                    chRender.sharedMaterial = new Material(Config.Material);
                    chRender.sharedMaterial.mainTexture = Config.Textures[i];
                }
            }

            var r = Radius;
            var c = 2 * Mathf.PI * r;
            // Each texture covers a quarter of the circumference, so its height at this radius is
            // c * height / (4 * width). With radius 90, c is about 565.5; a 1024x512 texture gives
            // 0.125, a total height of about 70.7, split as -35.3 to +35.3.
            var ratioOfImage = ((float) Config.Textures[0].height / (4f * (float) Config.Textures[0].width));
            var hAtRadius = c * ratioOfImage * 0.5f;
            var topV = -hAtRadius;
            var bottomV = hAtRadius;

            // Four strips, one per 90 degrees; strip i starts at i * 90 degrees.
            for (var i = 0; i < 4; i++)
            {
                splitVerticies.Clear();
                uvs.Clear();
                triangles.Clear();
                for (var j = 0; j < SubDivides; j++)
                {
                    // j runs from 0 to SubDivides-1, so the strip spans exactly 90 degrees; with
                    // 32 divides each step is 90/31, about 2.9 degrees.
                    var angle = 90 * Mathf.Deg2Rad * i + 90 * Mathf.Deg2Rad * j / (SubDivides - 1);
                    var x = r * Mathf.Cos(angle);
                    var z = r * Mathf.Sin(angle);
                    // Vertex 2j sits at topV with v = 0 and vertex 2j+1 at bottomV with v = 1,
                    // while u runs from 0 to 1 along the arc, so one texture fills the strip.
                    splitVerticies.Add(new Vector3(x, topV, z));
                    splitVerticies.Add(new Vector3(x, bottomV, z));
                    var uvU = (float) j / (SubDivides - 1);
                    uvs.Add(new Vector2(uvU, 0f));
                    uvs.Add(new Vector2(uvU, 1f));
                }

                // Two triangles per gap between neighbouring columns, SubDivides - 1 gaps in all.
                for (var j = 0; j < SubDivides - 1; ++j)
                {
                    var index = j * 2;
                    triangles.Add(index + 2);
                    triangles.Add(index + 1);
                    triangles.Add(index);
                    triangles.Add(index + 3);
                    triangles.Add(index + 1);
                    triangles.Add(index + 2);
                }

                meshs[i].SetVertices(splitVerticies);
                meshs[i].SetUVs(0, uvs);
                meshs[i].SetTriangles(triangles, 0);
            }
        }
    }


    private void LateUpdate()
    {
        // Builds only when the mesh list is empty; otherwise the geometry from the last init is
        // kept.
        if (meshs == null || meshs.Count == 0)
        {
            init();
        }

        // Uses the negative of the parent's world pitch as the local rotation, so the sky does not
        // tilt with the parent's x rotation; y and z are zeroed.
        transform.localRotation = Quaternion.Euler(-transform.parent.eulerAngles.x, 0f, 0f);

        for (var i = 0; i < meshGO.Count; i++)
        {
            // World rotation is set directly, so the children keep the level's yaw whichever way
            // this object faces.
            meshGO[i].transform.rotation = randomOffsetRot;
            // localPosition is relative to this object, so each child is offset by this object's
            // own local position plus YOffset.
            meshGO[i].transform.localPosition = transform.localPosition + new Vector3(0f, YOffset, 0f);
        }
    }
}
