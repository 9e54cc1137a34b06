using UnityEngine;
using UnityEngine.UI;

public partial class UISafeAreaResizer
{
    /// <summary>
    /// Safe-area figures for a canvas, in canvas units: the safe area's width and height, the width and
    /// height cut off outside it, the scaler's reference resolution, and the canvas scale first seen.
    /// </summary>
    public static void ComputeInfos(Canvas canvas, CanvasScaler scaler, out float wp, out float hp,
        out float right, out float top, out Vector2 referencer, out float scale)
    {
        if (!gotOrgS)
        {
            orgS = canvas.scaleFactor;
            gotOrgS = true;
        }
        Rect safe = Screen.safeArea;
        scale = orgS;
        wp = safe.width / orgS;
        hp = safe.height / orgS;
        right = (Screen.width - safe.width) / orgS;
        top = (Screen.height - safe.height) / orgS;
        referencer = scaler.referenceResolution;
    }
}
