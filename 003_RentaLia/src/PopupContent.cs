using UnityEngine;

/// <summary>
/// Base of the content prefabs a Popup shows. Dismissing closes the popup unless a subclass does
/// something else (switching back to a previous content, for example).
/// </summary>
public class PopupContent : MonoBehaviour
{
	public virtual void Start()
	{
	}

	/// <summary>
	/// Called by the Popup each time it starts to open with this content.
	/// </summary>
	public virtual void OnPopupOpen()
	{
	}

	public virtual void OnDismissPopup()
	{
		GetComponentInParent<Popup>().ClosePopup();
	}
}
