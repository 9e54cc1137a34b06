using UnityEngine;

/// <summary>
/// The menu tabs. Each child Tab carries a MenuRef naming the menu it opens; the tab of the menu
/// that comes in is selected by SyncTabs.
/// </summary>
public class LeftTabs : Tabs, ITabListener
{
	public MenuStateMachine menuStateMachine;

	/// <summary>
	/// Opens the tab's menu. A tab whose menu is already shown is not handled.
	/// </summary>
	public bool TabSelected(Tab tab)
	{
		string menuName = tab.GetComponent<MenuRef>().menuName;
		if (menuStateMachine.currentMenu != null && menuStateMachine.currentMenu.name == menuName)
		{
			return false;
		}

		menuStateMachine.ChangeMenu(menuName, tab.attemptMenuRestoration);
		return true;
	}

	public void SyncTabs()
	{
		MenuState menu = menuStateMachine.currentMenu;
		if (menu == null)
		{
			return;
		}

		foreach (Transform child in transform)
		{
			MenuRef menuRef = child.GetComponent<MenuRef>();
			if (menuRef != null && menuRef.menuName == menu.name)
			{
				Tab tab = child.GetComponent<Tab>();
				if (tab != selectedTab)
				{
					SelectTab(tab);
				}
				return;
			}
		}
	}
}
