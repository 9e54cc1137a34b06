using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Toggles the active state if this is being dragged by a player
/// </summary>
public class BuffScrollList : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    /// <summary>
    /// True only between the start and end of a drag on this object.
    /// </summary>
    public bool dragging = false;

    public void OnBeginDrag(PointerEventData data)
    {
        dragging = true;
    }
    
    public void OnEndDrag(PointerEventData data)
    {
        dragging = false;
    }
}
