/*
 * Spawns one camera from the prefab as a child at this object's local origin, also while editing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class StartPoint : MonoBehaviour
{
    public GameObject cameraPrefab;

    private GameObject cameraObj;

    public bool resetFlag;

    private bool camCreated = false;

    public void Start()
    {
        // Prevents a second camera if Start runs again.
        if (camCreated)
        {
            return;
        }

        cameraObj = Instantiate(cameraPrefab) as GameObject;

        cameraObj.name = "Camera";
        // DontSave keeps the spawned camera out of the saved scene.
        cameraObj.hideFlags = HideFlags.DontSave;

        cameraObj.transform.SetParent(transform);
        cameraObj.transform.localPosition = Vector3.zero;
        cameraObj.transform.localRotation = Quaternion.identity;

        camCreated = true;
    }
}
