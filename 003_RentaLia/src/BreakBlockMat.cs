/*
 * Holds break-block tuning: adherence, sound, look and reward currency item.
 */
using UnityEngine;

public class BreakBlockMat : MonoBehaviour
    {
    public int adherence;
    public PhysSFX.PhysSfx audioEffect;
    public BlockLook blockLook;
    public PlayerInventoryItemType breakBlockCurrency;
}
