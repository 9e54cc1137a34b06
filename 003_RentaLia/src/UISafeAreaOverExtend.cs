/*
 * Extends this element's rect at startup by the right and top margins that
 * UISafeAreaResizer.ComputeInfos derives from the parent Canvas and CanvasScaler.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISafeAreaOverExtend : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        float wp;
        float hp;
        float right, top;
        Vector2 srr;
        float iphoneXNotchScale;
        UISafeAreaResizer.ComputeInfos(GetComponentInParent<Canvas>(), GetComponentInParent<CanvasScaler>(),
            out wp, out hp, out right, out top, out srr, out iphoneXNotchScale);

        RectTransform rt = GetComponent<RectTransform>();
        // Half of each margin goes to each side, so right 100 gives offsets of -50 and +50.
        rt.offsetMin = new Vector2(-right / 2.0f, -top / 2.0f);
        rt.offsetMax = new Vector2(right / 2.0f, top / 2.0f);
    }
}
