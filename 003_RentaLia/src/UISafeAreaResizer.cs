/*
 * At startup, passes the parent Canvas and CanvasScaler to ComputeInfos, applies the returned
 * reference resolution to that scaler, then sizes this rect to the returned width and height.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class UISafeAreaResizer : MonoBehaviour
{
    /// <summary>
    /// Static, so all instances share it, and each Start overwrites it with the final out value of
    /// ComputeInfos.
    /// </summary>
    private static float orgS = 1f;
    private static bool gotOrgS = false;

    // Start is called before the first frame update
    void Start()
    {
        float wp;
        float hp;
        float right, top;
        Vector2 referencer;
        ComputeInfos(GetComponentInParent<Canvas>(), GetComponentInParent<CanvasScaler>(),
            out wp, out hp, out right, out top, out referencer, out orgS);
        GetComponentInParent<CanvasScaler>().referenceResolution = referencer;

        RectTransform rt = GetComponent<RectTransform>();
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, wp);
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, hp);
    }
}
