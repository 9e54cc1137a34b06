/*
 * Expands a bundle on OnAddToInventory: each listed reference is loaded synchronously and added
 * with that entry's own Amount, and entries that do not load as GameObjects are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerInventoryItemTypeBundle : MonoBehaviour
{
    public List<PlayerInventoryItemRef> items = new List<PlayerInventoryItemRef>();

    public void OnAddToInventory(int amount)
    {
        foreach (var item in items)
        {
            Object p = DataManager.Instance.LoadObjectSYNC(item.ItemType, false);
            GameObject go = p as GameObject;
            if (go != null)
                PlayerInventory.Instance.AddItem(go, item.Amount);
        }
    }
}
