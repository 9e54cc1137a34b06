/*
 * Keeps one selected tab among its children and records in a static flag, shared by every Tabs,
 * whether that tab is the level select tab.
 */
using UnityEngine;
using DG.Tweening;

public class Tabs : MonoBehaviour 
{
	public GameObject levelSelectTab;
	[HideInInspector]
	public Tab selectedTab;

	[HideInInspector]
	public static bool levelSelectActive = false;
	
	public void Init()
	{
		SelectTab(0);
	}

	public void SelectTab(int index)
	{
		SelectTab(transform.GetChild(index).GetComponent<Tab>());
	}
	
	public void SelectTab(Tab tab)
	{
		if(selectedTab != null)
		{
			selectedTab.Deselect();
		}
		
		selectedTab = tab;
		selectedTab.Select();

		levelSelectActive = tab.gameObject == levelSelectTab; 
	}
	
	/// <summary>
	/// An ITabListener on this object may veto the change; without one every tab is accepted, and
	/// the press sound plays only on acceptance.
	/// </summary>
	public void TrySelectTab(Tab tab)
	{
		bool validTab = true;
		ITabListener tabListener = GetComponent<ITabListener>();
		if(tabListener != null)
		{
			validTab = tabListener.TabSelected(tab);
		}

		if(validTab)
		{
			SelectTab(tab);
			AudioManager.Instance.PlaySound(tab.pressSound);
		}
	}
}
