using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One store page: a panel per available bundle, laid out under content.
/// </summary>
public class CoinsPanel : MonoBehaviour
{
	public GameObject panelPrefab;	//!< Has an IPanelComponent (StorePanel) that takes the bundle
	public Transform content;

	/// <summary>
	/// Replaces the page's panels. Old panels go at the end of the frame.
	/// </summary>
	public void Init(List<Bundle> bundles)
	{
		content.DestroyChildren();
		foreach (Bundle bundle in bundles)
		{
			if (!bundle.IsAvailable())
			{
				continue;
			}
			GameObject panel = this.InstantiateX(panelPrefab, content);
			panel.GetComponent<IPanelComponent>().Init(bundle);
		}
	}
}
