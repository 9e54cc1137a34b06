using UnityEngine;

/// <summary>
/// HUD area where releasing an aim cancels the shot instead of throwing. The aim handler reports
/// each pointer position while aiming; the area is active while the pointer is inside it.
/// </summary>
public class CancelArea : MonoBehaviour
{
	bool pointerInside;

	public void Track(Vector2 screenPosition)
	{
		Canvas canvas = GetComponentInParent<Canvas>();
		Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
		pointerInside = RectTransformUtility.RectangleContainsScreenPoint(transform as RectTransform, screenPosition, cam);
	}

	public void Clear()
	{
		pointerInside = false;
	}

	public bool CancelActive()
	{
		return pointerInside;
	}
}
