/*
 * Reward that finds the player's inventory item for the referenced BigBreakBoxData and adds the
 * rewarded number of extra characters to it.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

[DLCGroupByType]
public class BreakBoxExtraBigBoxCharacterReward : BreakBoxRewardPowerUp {

	public UniqueIDRef BigBreakBoxData;

	public override void AwardToUser (int numberToReward)
	{
		var inventoryItem = PlayerInventory.Instance.FindItem(this.BigBreakBoxData);
		BigBreakBoxData breakBoxData = inventoryItem.ItemType.GetComponent<BigBreakBoxData>();
		breakBoxData.GainFreeCharacter (numberToReward);
	}
}
