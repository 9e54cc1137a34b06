/*
 * Shows the unlock popup for a block: the block is found in the player's inventory, the shared
 * popup prefab is opened through the HUD, its content gets the block's loaded image and
 * upper-cased name, and an analytics event is logged.
 */
using UnityEngine;
using I2.Loc;
using Newtonsoft.Json.Linq;

public class BlockUnlockTutorial : InGameTutorial{
	[UniqueIDRefFilter(typeof(PlayerBlock))]
	public UniqueIDRef blockRef;

	[UniqueIDRefFilter(typeof(UnlockDescription))]
	public UniqueIDRef unlockBlockPrefabRef;

	public override void Init ()
	{
		PlayerBlock block = PlayerInventory.Instance.FindItem (blockRef).ItemType.GetComponent<PlayerBlock>();
		GameObject temp = Manager.Instance.hud.OpenPopup ((GameObject)DataManager.Instance.LoadObjectSYNC(Manager.Instance.hud.popupRef, false));
		Popup popup = temp.GetComponent<Popup> ();
		UnlockDescription unlockBlockDescription = popup.InitPrefab<UnlockDescription>(unlockBlockPrefabRef);
		BlockImages blockImages = DataManager.Instance.LoadObjectSYNC<BlockImages> (block.blockImagesRef);

		popup.popupImage.SetSprite (blockImages.image);
		unlockBlockDescription.label.text = block.GetBlockName().ToUpper ();

		popup.Options (false, true, true);

		// The event name is the lowercased block name with spaces removed, so "Steel Beam" logs
		// "BlockUnlock_steelbeam".
		GameMetrics.Instance.LogEvent ("BlockUnlock_" + block.GetBlockName().ToLower().Replace(" ", string.Empty), new JObject ());
	}
}
