using UnityEngine.EventSystems;

/// <summary>
/// The HUD's touch area for aiming: a drag pulls the sling back and the release throws, both
/// handled by the level controller.
/// </summary>
public class SlingDragArea : DragHandler
{
	public override void OnBeginDrag(PointerEventData eventData)
	{
		Manager.Instance.BeginAim(eventData.pressPosition, eventData.position);
	}

	public override void OnDrag(PointerEventData eventData)
	{
		Manager.Instance.Aim(eventData.position);
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		Manager.Instance.ReleaseAim(eventData.position);
	}
}
