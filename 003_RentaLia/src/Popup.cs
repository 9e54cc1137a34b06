using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// The popup shell. Content prefabs are instantiated under popup; InitPrefab stacks the current
/// content (and its image) so PopPrefab can go back to it. The panel scales in and out; Active is
/// true only while it is fully open. A popup opens itself on Start if nothing opened it before.
/// </summary>
public class Popup : MonoBehaviour, IPointerClickHandler
{
	class Page
	{
		public PopupContent content;
		public Sprite image;
	}

	public AutoImage popupImage;
	public GameObject popup;            //!< The panel that opens and closes; content goes under it
	public GameObject closeButton;      //!< Shown by the third Options flag
	public float transitionTime = 0.2f;

	public bool TouchDismiss = true;     //!< A touch on the panel dismisses
	public bool BackgroundDismiss = true;//!< A touch outside the panel dismisses
	public float dismissTime;            //!< Seconds open before dismissing itself, 0 = never

	public event UnityAction OnClose;

	PopupContent content;
	readonly Stack<Page> previous = new Stack<Page>();
	bool opened;
	bool closing;
	float openAmount;
	float targetAmount;
	float openTimer;
	UnityAction onTransitionDone;

	public bool Active
	{
		get { return opened && !closing && onTransitionDone == null && openAmount >= 1f; }
	}

	void Start()
	{
		if (!opened)
		{
			OpenPopup();
		}
	}

	void Update()
	{
		if (openAmount != targetAmount)
		{
			float step = transitionTime > 0f ? Time.unscaledDeltaTime / transitionTime : 1f;
			openAmount = Mathf.MoveTowards(openAmount, targetAmount, step);
			ApplyScale();
		}

		if (openAmount == targetAmount && onTransitionDone != null)
		{
			UnityAction done = onTransitionDone;
			onTransitionDone = null;
			done();
		}
		else if (Active && dismissTime > 0f)
		{
			openTimer += Time.unscaledDeltaTime;
			if (openTimer >= dismissTime)
			{
				DismissPopup();
			}
		}
	}

	void ApplyScale()
	{
		popup.transform.localScale = Vector3.one * openAmount;
	}

	public T InitPrefab<T>(UniqueIDRef contentRef) where T : PopupContent
	{
		T prefab = DataManager.Instance.LoadObjectSYNC<T>(contentRef);
		if (content != null)
		{
			previous.Push(new Page { content = content, image = popupImage.Image.sprite });
			content.gameObject.SetActive(false);
		}

		GameObject obj = (GameObject)Instantiate(prefab.gameObject, popup.transform, false);
		T newContent = obj.GetComponent<T>();
		content = newContent;
		return newContent;
	}

	/// <summary>
	/// Sets the dismiss rules; the third flag shows the close button.
	/// </summary>
	public void Options(bool touchDismiss, bool backgroundDismiss, bool showClose = false)
	{
		TouchDismiss = touchDismiss;
		BackgroundDismiss = backgroundDismiss;
		if (closeButton != null)
		{
			closeButton.SetActive(showClose);
		}
	}

	public void OpenPopup()
	{
		opened = true;
		openTimer = 0f;
		targetAmount = 1f;
		onTransitionDone = null;
		ApplyScale();

		if (content != null)
		{
			content.OnPopupOpen();
		}
		else
		{
			popup.SendMessage("OnPopupOpen", SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// The content decides what a dismissal does; without content the popup closes.
	/// </summary>
	public void DismissPopup()
	{
		if (closing)
		{
			return;
		}

		if (content != null)
		{
			content.OnDismissPopup();
		}
		else
		{
			ClosePopup();
		}
	}

	public void ClosePopup()
	{
		if (closing)
		{
			return;
		}
		closing = true;

		if (content == null)
		{
			popup.SendMessage("OnPopupClose", SendMessageOptions.DontRequireReceiver);
		}
		targetAmount = 0f;
		onTransitionDone = Closed;
	}

	void Closed()
	{
		if (OnClose != null)
		{
			OnClose();
		}

		// A popup holding the HUD's popup slot lets the HUD destroy it and show the next one.
		HUD hud = GetComponentInParent<HUD>();
		if (hud != null && hud.popupObj == gameObject)
		{
			hud.ClosePopup();
		}
		else
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Closes the panel, then calls onSwitched, which is expected to change the content and
	/// reopen.
	/// </summary>
	public void SwitchPrefab(UnityAction onSwitched)
	{
		targetAmount = 0f;
		onTransitionDone = onSwitched;
	}

	/// <summary>
	/// Destroys the current content and brings back the one it replaced, with its image.
	/// </summary>
	public void PopPrefab()
	{
		if (content != null)
		{
			Destroy(content.gameObject);
		}
		content = null;

		if (previous.Count > 0)
		{
			Page page = previous.Pop();
			content = page.content;
			content.gameObject.SetActive(true);
			popupImage.SetSprite(page.image);
		}
	}

	public void DestroyPrevious()
	{
		while (previous.Count > 0)
		{
			Destroy(previous.Pop().content.gameObject);
		}
	}

	public void OnPointerClick(PointerEventData data)
	{
		if (!Active)
		{
			return;
		}

		GameObject hit = data.rawPointerPress != null ? data.rawPointerPress : data.pointerPress;
		bool onPanel = hit != null && hit.transform.IsChildOf(popup.transform);
		if (onPanel ? TouchDismiss : BackgroundDismiss)
		{
			DismissPopup();
		}
	}
}
