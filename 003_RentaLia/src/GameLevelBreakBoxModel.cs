/*
 * Replaces the box visual with a fresh instance of a model prefab under childAnchor, both in play
 * mode and in the editor. Outside play, Awake rebuilds the model from the serialized prefabs so it
 * shows in the scene. Init records the model's height, which callers use to place effects above
 * the box.
 */
using UnityEngine;
using TMPro;

[ExecuteInEditMode()]
public class GameLevelBreakBoxModel : MonoBehaviour 
{
    public Transform childAnchor;
    public GameObject modelPrefab;
    public GameObject hiLightPrefab;

    public float modelHeight;

    void Awake()
    {
        if(!Application.isPlaying)
        {
            Init(modelPrefab, hiLightPrefab);
        }
    }

    public void Init(GameObject modelPrefab, GameObject hiLightPrefab)
    {
        // destroy all children, last first, as DestroyImmediate shrinks childCount at once
        for (int i = childAnchor.childCount - 1; i >= 0; --i)
        {
            // In play mode, Destroy is deferred to the end of the frame. In edit mode,
            // DestroyImmediate is required.
            if (Application.isPlaying)
            {
                Destroy(childAnchor.GetChild(i).gameObject);
            }
            else
            {
                DestroyImmediate(childAnchor.GetChild(i).gameObject);
            }
        }

        GameObject boxModel = null;
        if (Application.isPlaying)
        {
            boxModel = Instantiate(modelPrefab) as GameObject;
        }
        else
        {
            boxModel = Instantiate(modelPrefab) as GameObject;
        }

        // Bounds extents are half-sizes, so an extents.y of 0.5 gives a height of 1. The prefab
        // root must have a MeshFilter with a mesh.
        modelHeight = boxModel.GetComponent<MeshFilter>().sharedMesh.bounds.extents.y * 2;

        if (Application.isPlaying && hiLightPrefab != null)
        {
            // The highlight is added only in play mode, at half the model's height, as a child of
            // the model.
            Vector3 textPos = new Vector3(0, modelHeight / 2.0f, 0.0f);
            GameObject text = Instantiate(hiLightPrefab, textPos, Quaternion.identity, boxModel.transform) as GameObject;
        }

        //initialize rotation which will cause transform matrix updates
        boxModel.transform.SetParent(childAnchor);
        boxModel.transform.localPosition = Vector3.zero;
        boxModel.transform.localRotation = Quaternion.identity;
        // DontSave keeps the generated model out of the saved scene.
        boxModel.hideFlags = HideFlags.DontSave;
    }
}
