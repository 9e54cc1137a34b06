/*
 * Keeps a HUD icon in step with break box currency in the level's obtained inventory. Init hides
 * the icon and subscribes to inventory changes, and OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

public class BreakBoxHudIcon : MonoBehaviour
{
	//-----------------------------------------------------------------------------------------
	public GameObject BreakBoxIcon;
	ItemInventory	levelInventory;
	//-----------------------------------------------------------------------------------------
	public void Init()
	{
		BreakBoxIcon.SetActive(false);
		levelInventory = Manager.Instance.gameMode.GetGameGoalProgress().ObtainedInventory;
		// Removing the handler first means calling Init again never subscribes it twice.
		levelInventory.onInventoryModified -= OnLeveLInventoryModified;
		levelInventory.onInventoryModified += OnLeveLInventoryModified;
	}
    //-----------------------------------------------------------------------------------------
    private void OnDestroy()
    {
        // This is null if Init never ran, so there is nothing to unsubscribe.
        if(levelInventory != null)
        {
			levelInventory.onInventoryModified -= OnLeveLInventoryModified;
        }
    }		
	//-----------------------------------------------------------------------------------------
	private void OnLeveLInventoryModified(PlayerInventoryItem itemModification, int deltaQuantity, int previousValue)
	{	
		// Changes to items without a BreakBoxCurrency component leave the icon untouched.
		BreakBoxCurrency currency = itemModification.ItemType.GetComponent<BreakBoxCurrency>();

		if(currency != null)
		{
			BreakBoxIcon.GetComponent<Image>().sprite = currency.rarity.hudIcon;

			// The icon is shown only while the held amount is above zero.
			if(itemModification.Amount > 0)
			{
				BreakBoxIcon.SetActive(true);
			}
			else
			{
				BreakBoxIcon.SetActive(false);
			}

			BreakBoxIcon.RectTransform().anchoredPosition = Vector2.zero;
		}
	}
	//-----------------------------------------------------------------------------------------
}
