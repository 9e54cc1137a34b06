/*
 * Fires onClick and then plays its press sound as soon as a valid pointer goes down, not on
 * release, unless internalyEnabled is false.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class TouchArea : UnityEngine.MonoBehaviour, IPointerDownHandler
{
    public UnityEvent onClick;
    public UnityEngine.AudioClip pressSound;
    public bool internalyEnabled = true;

    #region IPointerDownHandler Members

    public void OnPointerDown(PointerEventData data)
    {
        if (BasicButton.ValidPointer(data) && internalyEnabled)
        {
            onClick.Invoke();
            AudioManager.Instance.PlaySound(pressSound);
        }
    }

    #endregion
}
