using UnityEngine;

[DLCGroupByType]
public class DataGameModeBigBreakBox : DataGameMode
{
    [UniqueIDRefFilter(typeof(BigBreakBoxData))]
    public UniqueIDRef BigBreakBoxDataref;
    public BreakBoxRewardsConfig rewardData;
    /// <summary>
    /// Popup content (BigBreakBoxFailPopup) shown when the squad runs out.
    /// </summary>
    public UniqueIDRef loseUiPrefabRef;

    /// <summary>
    /// The week's big break box level keeps its board between visits, saved under its own id.
    /// </summary>
    public override string GetLevelIdToLoad()
    {
        PlayerInventoryItem item = PlayerInventory.Instance.FindItem(BigBreakBoxDataref);
        BigBreakBoxData data = item != null ? item.ItemType.GetComponent<BigBreakBoxData>() : DataManager.Instance.LoadObjectSYNC<BigBreakBoxData>(BigBreakBoxDataref);
        return data.CurrentBreakBoxLevel.ID;
    }
}
