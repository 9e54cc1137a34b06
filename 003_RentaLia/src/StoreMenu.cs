/*
 * Opens the store on a requested page, SPECIAL by default, builds the tab list in a fixed order,
 * and shows the chosen page's bundles in the coins panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class StoreMenu : MenuState, IMenuListListener
{
	public GameObject coinsPanelPrefab;
	public StoreList storeList;
	public CoinsPanel coinsPanel;
	public BundleList[] bundleLists;
	
	BundleType currentPage;

	List<Bundle> allBundles;

	[Serializable]
	public class BundleList
	{
		public List<Bundle> bundleList;			

		/// <summary>
		/// Lets a BundleList be passed wherever a List&lt;Bundle&gt; is expected.
		/// </summary>
		static public implicit operator List<Bundle>(BundleList list)
		{
			return list.bundleList;
		}
	}
	
	public enum BundleType
	{
		COINS = 0,
		DIAMONDS,
		SPECIAL,
		BREAKBOXES,
		
		COUNT
	}
	
	protected override void InitMenu(params object[] parameters)
	{
		if(parameters != null && parameters.Length > 0)
		{
			currentPage = (BundleType)parameters[0];
		}
		else
		{
			currentPage = BundleType.SPECIAL;
		}

		allBundles = DataManager.Instance.LoadObjectsSYNC<Bundle>(DataManager.Instance.GetIDsByType<Bundle>());
	}
	
	protected override void StartMenu()
	{
		// The tab order here differs from the enum order; only the selected type decides which
		// page is shown.
		SelectMenuListItem(storeList.Init(currentPage, BundleType.SPECIAL, BundleType.DIAMONDS,  BundleType.COINS, BundleType.BREAKBOXES));
	}
	
	public void GoToCurrency(BundleType bundelType)
	{
		storeList.SelectTab(bundelType);
	}
	
	public void SelectMenuListItem(object item)
	{
		// Skipped outside play mode.
		if(Application.isPlaying)
		{
			currentPage = (BundleType)item;
			// bundleLists is indexed by the enum value, so its entries must follow the order
			// COINS, DIAMONDS, SPECIAL, BREAKBOXES.
			coinsPanel.Init(bundleLists[(int)currentPage]);
		}
	}

	public void ReInitPage()
	{
		if(Application.isPlaying)
		{
			// Rebuilds the current page, for example after a bundle stops being available.
			coinsPanel.Init(bundleLists[(int)currentPage]);
		}
	}
}
