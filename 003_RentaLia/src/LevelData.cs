/*
 * Per-level component whose Start resolves the level's LevelDataObject. It prefers the player's
 * inventory copy, so saved fields such as stars and high score come along, and otherwise loads the
 * object directly. It then grants any blocks named by block-unlock tutorials and, when wind
 * presentation is on, a wind resistance item. Because it runs in edit mode, Update also pins the
 * main camera's field of view outside play.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
/// <summary>
/// This is a temporary LevelData object that retrieves the default values at runtime. This is here so we can have per level configurable
/// items.
/// </summary>
public class LevelData : MonoBehaviour
{
    [HideInInspector]
    public WindTemplate windTemplate;
    public WindTemplate.WindDefinitionPerLevel WindDataPerLevel;
    

    public bool overrideTicksToSettle = false;
    public int ticksToSettle = 0;

    public UniqueIDRef levelDataObjectRef;
    [HideInInspector]
    public LevelDataObject levelDataObject;
    public bool presentWind = false;
    bool UsePresentWindFeature = false;

    public bool ShouldPresentWind {
        get {
            return this.presentWind && UsePresentWindFeature;
        }
    }

    private void Start()
    {
        PlayerInventoryItem item = null;
        if (PlayerInventory.Instance) {
            item = PlayerInventory.Instance.FindItem(levelDataObjectRef);
        }
        if (item != null) {
            levelDataObject = item.ItemType.GetComponent<LevelDataObject>();
        } else {
            levelDataObject = DataManager.Instance.LoadObjectSYNC<LevelDataObject>(levelDataObjectRef);
        }
        
        if (levelDataObject.tutorialObjectsRef != null)
        {
            foreach (UniqueIDRef objref in levelDataObject.tutorialObjectsRef)
            {
                InGameTutorial obj = DataManager.Instance.LoadObjectSYNC<InGameTutorial>(objref);
                // Exact type comparison, so only objects whose runtime type is BlockUnlockTutorial
                // itself match, not subclasses.
                if (obj.GetType() == typeof(BlockUnlockTutorial))
                {
                    PlayerBlock pb = DataManager.Instance.LoadObjectSYNC<PlayerBlock>(((BlockUnlockTutorial)obj).blockRef);
                    // Grants a single copy only when the player holds none, so reloading the level
                    // never stacks extra blocks; without an inventory nothing is granted.
                    if (PlayerInventory.Instance && PlayerInventory.Instance.GetItemAmount(pb.gameObject) <= 0) {
                        PlayerInventory.Instance.AddItem(pb.gameObject, 1);
                    }
                }
            }
        }
        
        if (ShouldPresentWind)
        {
            // Uses the first registered WindResistance ID; an empty ID list makes the indexer
            // throw.
            WindResistance windResistance = DataManager.Instance.LoadObjectSYNC <WindResistance>(DataManager.Instance.GetIDsByType<WindResistance>()[0]);
            if (PlayerInventory.Instance && !PlayerInventory.Instance.HasItem(windResistance.gameObject)) {
                PlayerInventory.Instance.AddItem(windResistance.gameObject, 1);
            }
        }
    }

    public List<UniqueIDRef> GetBalls()
    {
        // Returns the asset's own list rather than a copy, so changes made by callers alter the
        // level data.
        return levelDataObject.ballRefs;
    }

    public float CameraFOV = 63f;
    void Update()
    {
        Camera.main.fieldOfView = CameraFOV;
    }

    public BreakBoxCurrency[] GetBreakBoxTiersForLevel()
    {
        List<UniqueIDRef> breakBoxCurrencies = DataManager.Instance.GetIDsByType<BreakBoxCurrency>();
        List<BreakBoxCurrency> currencies = DataManager.Instance.LoadObjectsSYNC<BreakBoxCurrency>(breakBoxCurrencies);
        BreakBoxCurrency[] currenciesArr = new BreakBoxCurrency[currencies.Count];
        for (int i = 0; i < currenciesArr.Length; ++i)
        {
            currenciesArr[i] = currencies[i];
        }

        // The loaded list is copied into an array because Array.Sort takes one; the comparer sets
        // the tier order by rarity.
        Array.Sort(currenciesArr, new BreakBoxCurrency.RarityCompare());
        return currenciesArr;
    }

}
