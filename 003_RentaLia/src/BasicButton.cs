/*
 * Base for pointer-driven UI parts: all five pointer handlers are empty virtuals, so subclasses
 * override only the ones they need. It also supplies the shared pointer filter and drag threshold.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;

public class BasicButton : MonoBehaviour, IPointerClickHandler,
    IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler
{
    /// <summary>
    /// Distance in screen pixels between the press position and the current position; subclasses
    /// treat movement beyond it as a drag, not a tap.
    /// </summary>
    public const float DEAD_ZONE = 50f;

    /// <summary>
    /// Only pointer ids -1 and 0 pass; any other id, such as a second finger's 1, is ignored.
    /// </summary>
    public static bool ValidPointer(PointerEventData data)
    {
        return (data.pointerId == -1) ||    // Keyboard
               (data.pointerId == 0);       // Touch or move
    }

    #region IPointerClickHandler Members

    public virtual void OnPointerClick(PointerEventData data)
    {
    }

    #endregion

    #region IPointerEnterHandler Members

    public virtual void OnPointerEnter(PointerEventData data)
    {
    }

    #endregion

    #region IPointerExitHandler Members

    public virtual void OnPointerExit(PointerEventData data)
    {
    }

    #endregion

    #region IPointerDownHandler Members

    public virtual void OnPointerDown(PointerEventData data) { }

    #endregion

    #region IPointerUpHandler Members

    public virtual void OnPointerUp(PointerEventData data) { }

    #endregion
}
