/*
 * Base reward component that holds the card display data and a cached link to its own inventory
 * entry. Awake finds that entry by this object's UniqueID, and GetAmount repeats the lookup while
 * the cache is still null. AwardToUser adds this object to the inventory, and subclasses may
 * override it.
 */
using UnityEngine;

[DLCGroupByType] // @dlc packaging
public class BreakBoxRewardPowerUp : MonoBehaviour
{
    public Sprite CardIcon;
    public int CardIconOffsetY;
    public string TextMiddle;
    public string TextLower;

    PlayerInventoryItem myItem;

    private void Awake()
    {
        myItem = PlayerInventory.Instance.FindItem(GetComponent<UniqueID>());
    }

    public int GetAmount()
    {
        if(myItem == null)
        {
            myItem = PlayerInventory.Instance.FindItem(GetComponent<UniqueID>());
        }
        return myItem.Amount;
    }

    public virtual void AwardToUser(int numberToReward)
    {
        PlayerInventory.Instance.AddItem(gameObject, numberToReward);
    }
}
