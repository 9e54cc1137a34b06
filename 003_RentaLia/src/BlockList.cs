using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// A menu list to display blocks to the user
public class BlockList : MenuList
{
	public GameObject buttonPrefab; //!< List item button without description
	public GameObject iconPrefab;	//!< Icon and description of list button
	public Sprite windSprite;
	public UniqueIDRef windResistanceRef;

	public void Init(List<PlayerBlock> blocks)
	{
        // Initiate the buttons that let the player choose blocks
		foreach (PlayerBlock pb in blocks)
		{
			// Outside play mode every block shows as owned.
			bool have_block = PlayerInventory.Instance.GetItemAmount(pb.gameObject) > 0 || !Application.isPlaying;
			BlockImages blockImages = DataManager.Instance.LoadObjectSYNC<BlockImages>(pb.blockImagesRef);
			GameObject button = this.InstantiateX(buttonPrefab, buttons.transform);
			button.GetComponent<MenuListItem>().menuData = pb;
			GameObject icon = this.InstantiateX(iconPrefab, icons.transform);
			AutoImage autoIcon = icon.GetComponentInChildren<AutoImage>();
			autoIcon.SetSprite(blockImages.icon);
            // Break block ownership ignores inventory: available unless locked out, then shown
            // unowned and its button stops taking raycasts.
            if (pb.blockType == PlayerBlock.BlockType.BREAK_BLOCK)
            {
                if (BreakBoxLockOutChecker.IsLockedOut())
                {
                    // Don't allow the player to use the break block while it is locked out
                    have_block = false;
                    button.GetComponent<Image>().raycastTarget = false;
                }
                else
                {
                    have_block = true;
                }
            }
            // Owned icons draw normally; unowned ones are tinted black.
            autoIcon.Image.color = have_block ? Color.white : Color.black;
		}

        // Initiate the wind resistance button
		WindResistance windResistance = null;
        // The wind entry counts as owned only when found in the inventory.
        PlayerInventoryItem pi = PlayerInventory.Instance.FindItem(windResistanceRef);
        if(pi != null) {
            // If the wind resistance exists in the player's inventory, try to load it from there
            windResistance = pi.ItemType.GetComponent<WindResistance>();
        }
        else
        {
            // Otherwise open it from the local database
		    windResistance = DataManager.Instance.LoadObjectSYNC<WindResistance>(windResistanceRef);
        }
		GameObject windButton = this.InstantiateX(buttonPrefab, buttons.transform);
		windButton.GetComponent<MenuListItem>().menuData = windResistance;
		GameObject windDesc = this.InstantiateX(iconPrefab, icons.transform);
		AutoImage windIcon = windDesc.GetComponentInChildren<AutoImage>();
		windIcon.SetSprite(windSprite);
		windIcon.Image.color = ((pi != null) || !Application.isPlaying) ? Color.white : Color.black;
        // Highlight the first button; with an empty block list it is the wind button, which is
        // always added.
        SetHighlightItem(buttons.transform.GetChild(0).gameObject);
	}

	public void Clean()
	{
		// Buttons and icons are created in step, so both are cleared together.
		buttons.transform.DestroyChildren();
		icons.transform.DestroyChildren();
	}
}
