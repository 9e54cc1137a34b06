/*
 * Shows or hides the power-up tray each frame and tracks which child menus are expanded. The tray
 * shows only while the break box lockout is off and level select is active. A backdrop fades in
 * when the first menu expands and out when the last one closes. While any menu is expanded and the
 * buff scroll isn't dragging, a press that lands on no NonCollapseList object asks every expanded
 * menu to collapse.
 */
using System.Collections.Generic;
using UnityEngine;

public class PowerUpTray : MonoBehaviour
{
	public List<GameObject> NonCollapseList = new List<GameObject>();
	public BuffScrollList buffScroll;
	public Animator fadeAnim;
	public UnityEngine.UI.GraphicRaycaster screenCaster;
	public GameObject starterPackInventoryItem;

	Animator trayShowHideAnim;
	bool trayShowing = false;

	List<GameObject> unCollapsed = new List<GameObject>();

	void Start()
	{
		trayShowHideAnim = GetComponent<Animator>();

		trayShowing = false;
	}

	/// <summary>
	/// Fade triggers fire only when the count moves between zero and one, but a close for a menu
	/// that is not in the list still fires Out if the list is already empty.
	/// </summary>
	public void ChildMenuStateChange(GameObject go, bool nowUnCollapsed)
	{
		if(nowUnCollapsed) {
			if(unCollapsed.Count == 0) {
				fadeAnim.SetTrigger("In");
			}

			unCollapsed.Add(go);
		} else {
			unCollapsed.Remove(go);

			if(unCollapsed.Count == 0) {
				fadeAnim.SetTrigger("Out");
			}
		}
	}

	public void SetTrayShow(bool show)
	{
		// This guard keeps the animator from getting a repeated trigger for the state it is
		// already in.
		if(show == trayShowing) {
			return;
		}

		trayShowing = show;
		if(show) {
			trayShowHideAnim.SetTrigger("In");
		} else {
			trayShowHideAnim.SetTrigger("Out");
		}
	}

	void Update()
	{
		//	Check tray visibility
		bool shouldBeDisplayed = true;
		if(BreakBoxLockOutChecker.IsLockedOut()) shouldBeDisplayed = false;
		if(!Tabs.levelSelectActive) shouldBeDisplayed = false;
		if(shouldBeDisplayed != trayShowing) {
			SetTrayShow(shouldBeDisplayed);
		}

		//	Handle collapsing
		if(unCollapsed.Count > 0 && !buffScroll.dragging && Input.GetMouseButton(0)) {
			UnityEngine.EventSystems.PointerEventData pointerData = new UnityEngine.EventSystems.PointerEventData(null);
			pointerData.position = Input.mousePosition;

			List<UnityEngine.EventSystems.RaycastResult> results = new List<UnityEngine.EventSystems.RaycastResult>();

			bool hit = false;

			screenCaster.Raycast(pointerData, results);

			foreach(UnityEngine.EventSystems.RaycastResult result in results) {
				if(NonCollapseList.Contains(result.gameObject)) {
					hit = true;
					break;
				}
			}

			if(!hit)
			{
				// ToggleCollapseList may remove entries from unCollapsed, so the list is walked
				// from its end.
				for(int i = unCollapsed.Count - 1; i >= 0; i--) {
					unCollapsed[i].SendMessage("ToggleCollapseList", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
}
