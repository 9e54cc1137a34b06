using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws nothing but still catches raycasts within its rect, giving an invisible hit area.
/// </summary>
public class RaycastTarget : Graphic
{
    protected override void OnPopulateMesh(VertexHelper vh) { }

    //do not draw anything
    protected override void UpdateGeometry()
    {
        //do nothing here
    }

    public override bool Raycast(Vector2 sp, Camera eventCamera)
    {
        return true;
    }
}
