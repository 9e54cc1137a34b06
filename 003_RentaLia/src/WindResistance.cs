/*
 * Holds the wind upgrade level that Energy reads; GetResistance adds held power-up items when
 * asked, so level 3 with 2 power-ups gives 5.
 */
using UnityEngine;


[DLCGroupByType]
public class WindResistance : MonoBehaviour {
    public UpgradesData upgradesData;
    [UniqueIDRefFilter(typeof (BreakBoxRewardEnviromentStat))]
    public UniqueIDRef powerUpRef;

    [InventorySaveable]
    public int windUpgrade;

    public int GetResistance(bool applyPowerup) {
        int resistance = windUpgrade;
        if (applyPowerup) {
            resistance += PlayerInventory.Instance.GetItemAmount (powerUpRef);
        }
        return resistance;
    }
}
