/*
 * Fills the store's tab buttons with bundle types and selects tabs by type.
 */
using UnityEngine;

public class StoreList : MenuList
{
	public Sprite[] categoryIcons;
	public GameObject saleIndicator;
	
	/// <summary>
	/// Button child i gets the i-th type, so there must be at least as many children as types. The
	/// returned type matches startingPage, or is the first type if none matches; for COINS in
	/// SPECIAL, DIAMONDS, COINS, BREAKBOXES that is index 2.
	/// </summary>
	public StoreMenu.BundleType Init(StoreMenu.BundleType startingPage, params StoreMenu.BundleType[] bundleLists)
	{
		int startingTemp = 0;
		for(int i = 0; i < bundleLists.Length; i++)
		{
			buttons.transform.GetChild(i).GetComponent<MenuListItem>().menuData = bundleLists[i];
			if(startingPage == bundleLists[i])
			{
				startingTemp = i;
			}
		}

		StoreMenu.BundleType startingType = bundleLists[startingTemp];
		
		SetHighlightItem(buttons.transform.GetChild(startingTemp).gameObject);
		
		return startingType;
	}
	
	public void SelectTab(StoreMenu.BundleType bundleType)
	{
		MenuListItem[] menuItems = GetComponentsInChildren<MenuListItem>();
		foreach(var item in menuItems)
		{
			// Stops at the first item whose type matches.
			if((StoreMenu.BundleType)item.menuData == bundleType)
			{
				SelectMenuListItem(item);
				break;
			}
		}
	}

	public void ShowSaleIndicator(bool show)
	{
		saleIndicator.SetActive(show);
	}
	
	public void Clean()
	{
	}
}
