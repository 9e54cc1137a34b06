/*
 * Tracks which item prefabs the player holds and how many of each, and tests counts against
 * configurable rules. ItemInventory keeps each held item twice: in the Items list, in insertion
 * order, and in ID2Item, keyed by the UniqueID string of the prefab. Every add and remove must
 * update both collections together. AddItem clones the prefab under this transform the first time
 * it is seen, then clamps the count. RemoveItem can destroy that clone and drop both entries. Both
 * paths notify the item's PlayerInventoryItemType and the onInventoryModified listeners.
 * InventoryRequirement reads counts through PlayerInventory.Instance.FindItem, and
 * InventoryItemRequirements combines such rules into all-must-pass checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class InventoryRequirement
{
    public enum Condition
    {
        /// <summary>
        /// NotFound is the only condition that ignores amount; it tests for the absence of the
        /// entry, not for a zero count.
        /// </summary>
        LessThan,LessThanOrEqual,GreaterThan,GreaterThanOrEqual,Equal,NotEqual,NotFound
    }
    public PlayerInventoryItemType requiredItem;
    public Condition condition;
    public int amount;

    public InventoryRequirement()
    {
    }

    public bool ConditionMet()
    {
        // FindItem takes the prefab's GameObject because the inventory is keyed by the prefab's
        // UniqueID, not by a cloned instance.
        PlayerInventoryItem item = PlayerInventory.Instance.FindItem(requiredItem.gameObject);
        int invAmount = 0;
        if (item != null)
        {
            // A missing entry counts as 0, so LessThan 1 is true for an item never picked up,
            // while Equal 0 also matches an entry kept at zero.
            invAmount = item.Amount;
        }

        // Example: amount 3 with GreaterThanOrEqual passes when the inventory holds 5, and fails
        // when it holds 2 or has no entry at all.
        switch (condition)
        {
            case Condition.LessThan:
                return invAmount < amount;
            case Condition.LessThanOrEqual:
                return invAmount <= amount;
            case Condition.GreaterThan:
                return invAmount > amount;
            case Condition.GreaterThanOrEqual:
                return invAmount >= amount;
            case Condition.Equal:
                return invAmount == amount;
            case Condition.NotEqual:
                return invAmount != amount;
            case Condition.NotFound:
                return item == null;
        }
        return false;
    }
}

public class InventoryItemRequirements : MonoBehaviour
{
    public List<InventoryRequirement> acquisitionRequirements = new List<InventoryRequirement>();
    public List<InventoryRequirement> forfeitRequirements = new List<InventoryRequirement>();

    public int amountGained = 1;

    public InventoryItemRequirements() { }

    public virtual bool AcqusitionRequirementsMet()
    {
        // An empty list returns false rather than vacuously true, so an object with no acquisition
        // rules can never be acquired through this check.
        if (acquisitionRequirements.Count == 0)
        {
            return false;
        }

        foreach (InventoryRequirement req in acquisitionRequirements)
        {
            if (!req.ConditionMet())
            {
                return false;
            }
        }
        return true;
    }
    
    public bool ForfeitRequirementsMet()
    {
        // Like the acquisition check, no rules means false, so forfeiting needs at least one rule,
        // and all of them must pass.
        if (forfeitRequirements.Count == 0)
        {
            return false;
        }
        bool allRequirementsMet = true;
        foreach (InventoryRequirement req in forfeitRequirements)
        {
            if (!req.ConditionMet())
            {
                allRequirementsMet = false;
                break;
            }
        }
        return allRequirementsMet;
    }
}



[Serializable]
public class PlayerInventoryItem
{
    public int Amount;
    public GameObject ItemType;
}

// This is used in the inspector as a property like [Range(0,10)]
// It's not used and does not do anything within the code.
// It's just shorthand for showing what data should be saved for this local inventory datum
public class InventorySaveable : PropertyAttribute
{

}

[Serializable]
public class PlayerInventoryItemRef
{
    public int Amount;
    [UniqueIDRefFilter(FilterType = typeof(PlayerInventoryItemType))]
    public UniqueIDRef ItemType;
}

[Serializable]
public class ItemInventory : MonoBehaviour
{
    public List<PlayerInventoryItem> Items = new List<PlayerInventoryItem>();
    /// <summary>
    /// Unity does not serialize Dictionary fields, so only Items survives inspector serialization;
    /// the lookup map is filled solely by AddItem.
    /// </summary>
    public Dictionary<string, PlayerInventoryItem> ID2Item = new Dictionary<string, PlayerInventoryItem>();
    
    /// <summary>
    /// deltaQuantity is the change actually applied after clamping, which can differ from the
    /// amount requested.
    /// </summary>
    public delegate void OnInventoryModified(PlayerInventoryItem itemModification, int deltaQuantity, int previousValue);
    public event OnInventoryModified onInventoryModified;
    public void AddItem(GameObject itemType, int amount)
    {
        // The lookup uses the prefab's ID, which keeps the Dictionary.Add below from throwing on a
        // duplicate key.
        var item = FindItem(itemType);

        if (item == null)
        {
            item = new PlayerInventoryItem();
            // The inventory holds a clone of the prefab parented under this object, so the
            // per-item components on it can carry state for this inventory.
            item.ItemType = UnityEngine.Object.Instantiate(itemType);
            item.ItemType.transform.SetParent(this.transform);
            Items.Add(item);
            ID2Item.Add(itemType.GetComponent<UniqueID>().ID,item);
        }
        // Unity's bool conversion on ItemType makes this false for a destroyed clone, which skips
        // the update.
        if (item != null && item.ItemType)
        {
            PlayerInventoryItemType itemT = item.ItemType.GetComponent<PlayerInventoryItemType>();
            int maxAmount = itemT.MaxAmount;
            int prevAmount = item.Amount;
            item.Amount += amount;
            // Clamp to the range 0..MaxAmount. Example: holding 8 with MaxAmount 10 and adding 5
            // stores 10, and listeners get delta 2 with previous value 8. A negative amount lowers
            // the count but leaves the entry in place, even at zero.
            if (item.Amount < 0)
                item.Amount = 0;
            if (item.Amount > maxAmount)
                item.Amount = maxAmount;
            // The message carries the requested amount, not the clamped delta.
            item.ItemType.SendMessage("OnAddToInventory", amount, SendMessageOptions.DontRequireReceiver);
            itemT.itemAmountModified(prevAmount, item.Amount);
            if(onInventoryModified != null)
            {
                onInventoryModified(item, item.Amount - prevAmount, prevAmount);
            }
        }       
    }

    public void AddItem(PlayerInventoryItemType itemType, int amount)
    {
        AddItem(itemType.gameObject,amount);
    }

    public bool RemoveItem(UniqueIDRef itemRef, int amount)
    {
        var invItem = FindItem(itemRef);       
        return RemoveItem(invItem, amount);
    }

    public bool RemoveItem(GameObject itemType, int amount)
    {
        var invItem = FindItem(itemType);
        return RemoveItem(invItem, amount);
    }

    bool RemoveItem(PlayerInventoryItem invItem, int amount)
    {        
        // Removal happens only when the inventory holds at least the requested amount. Otherwise
        // nothing changes and false is returned. Example: holding 2 and removing 3 fails.
        if (invItem != null && amount <= invItem.Amount)
        {
            int prevAmount = invItem.Amount;
            int newAmount = Mathf.Max(invItem.Amount - amount, 0);
            invItem.Amount = newAmount;
            PlayerInventoryItemType itemT = invItem.ItemType.GetComponent<PlayerInventoryItemType>();
            itemT.itemAmountModified(prevAmount, invItem.Amount);

            if(onInventoryModified != null)
            {
                // Listeners run before any destruction below, so during the callback the item is
                // still in Items and ID2Item.
                onInventoryModified(invItem, (newAmount - prevAmount), prevAmount);
            }
            // An item whose type does not allow zero is dropped when it reaches 0. Example:
            // holding 3 and removing 3 sets 0, reports delta -3, then destroys the clone.
            if (invItem.Amount < 0 || (itemT.AllowZero == false && invItem.Amount == 0))
            {
                //Destroy the item inventory object
                for (int i = 0; i < Items.Count; ++i)
                {
                    var item = Items[i];
                    // The match is by UniqueID string, so the entry is removed from both Items and
                    // ID2Item before the clone is passed to Destroy.
                    if (item.ItemType.GetComponent<UniqueID>().ID == invItem.ItemType.GetComponent<UniqueID>().ID)
                    {
                        invItem.ItemType.SendMessage("OnRemoveFromInventory", amount, SendMessageOptions.DontRequireReceiver);
                        ID2Item.Remove(item.ItemType.GetComponent<UniqueID>().ID);
                        // Unity's Destroy is deferred to the end of the frame, so the clone still
                        // exists for the rest of this call.
                        Destroy(item.ItemType);
                        Items.RemoveAt(i);
                        break;
                    }
                }
            }

            return true;
        }
        return false;
    }

    public bool RemoveItem (PlayerInventoryItemType itemType, int amount)
    {
        return RemoveItem(itemType.gameObject, amount);        
    }

    public bool HasItem(PlayerInventoryItemType itemType)
    {
        // Unlike the GameObject overload, this one guards against null before dereferencing.
        if (itemType == null)
            return false;
        return FindItem(itemType.gameObject) != null;
    }

    public bool HasItem(GameObject obj)
    {
        return FindItem(obj) != null;
    }

    public PlayerInventoryItem FindItem(GameObject itemType)
    {
        PlayerInventoryItem item = null;
        // The GameObject must carry a UniqueID component, because the ID it holds is the
        // dictionary key.
        string s = itemType.GetComponent<UniqueID>().ID;
        ID2Item.TryGetValue(s,out item);
        return item;
    }

    public PlayerInventoryItem FindItem(UniqueIDRef id)
    {
        PlayerInventoryItem item = null;
        ID2Item.TryGetValue(id.ID,out item);
        return item;
    }

    public PlayerInventoryItem FindItemByType<T> () where T : MonoBehaviour
    {        
        // This is a linear scan in insertion order, so the first held item whose clone has a T
        // component wins.
        for (int i = 0; i < Items.Count; ++i)
        {
            var item = Items[i];
            if(item.ItemType.GetComponent<T>())
            {
                return item;
            }
        }
        return null;
    }

    public T FindItemDataByType<T>() where T : MonoBehaviour
    {
        for (int i = 0; i < Items.Count; ++i)
        {
            var item = Items[i];
            if (item.ItemType.GetComponent<T>())
            {
                return item.ItemType.GetComponent<T>();
            }
        }
        return null;
    }

    /// <summary>
    /// Results are appended to the caller's list without clearing it, in Items order.
    /// </summary>
    public void FindItemsByType<T>(List<T> items) where T : MonoBehaviour
    {
        for (int i = 0; i < Items.Count; ++i)
        {
            var item = Items[i];
            if (item.ItemType.GetComponent<T>())
            {
                items.Add(item.ItemType.GetComponent<T>());
            }
        }
    }

    public List<T> FindItemsByType<T>() where T: MonoBehaviour
    {
        List<T> items = new List<T>();
        FindItemsByType<T>(items);
        return items;
    }
    
    public int GetItemAmount(GameObject itemType)
    {
        PlayerInventoryItem item = FindItem(itemType);
        // A missing entry and an entry kept at zero both return 0.
        if (item == null)
            return 0;
        return item.Amount;
    }

    public int GetItemAmount(UniqueIDRef refId)
    {
        PlayerInventoryItem invItem;
        ID2Item.TryGetValue(refId.ID, out invItem);
        if (invItem != null)
            return invItem.Amount;
        return 0;
    }
    
    /// <summary>
    /// Only the bookkeeping is cleared here. The cloned GameObjects under this transform are left
    /// in place, and no events or notifications are raised.
    /// </summary>
    public void RemoveAll()
    {
        ID2Item.Clear();
        Items.Clear();
    }
}
