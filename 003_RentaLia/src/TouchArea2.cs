/*
 * Fires onClick and plays the press sound on pointer down rather than on release, only for valid
 * pointers and only while internalyEnabled is true.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class TouchArea2 : MonoBehaviour, IPointerDownHandler
{
    public UnityEvent onClick;
    public AudioClip pressSound;
    public bool internalyEnabled = true;

    public void OnPointerDown(PointerEventData data)
    {
        if (BasicButton.ValidPointer(data) && this.internalyEnabled)
        {
            this.onClick.Invoke();            
            AudioManager.Instance.PlaySound(pressSound);
        }
    }
}
