/*
 * Holds the shared tuning and assets for gold blocks: reward values, adherence, look, currency
 * item, effect prefabs and sounds.
 */
using UnityEngine;


public class GoldBlockMat : MonoBehaviour
{
    public int goldRewarded;
    public int adherence;
    public BlockLook blockLook;

    public PlayerInventoryItemType goldCurrencyItem;

    public GameObject destroyEffectPrefeb;
    public GameObject destroyLuckyEffectPrefeb;
    public AudioClip luckyDestroySfx;
    public AudioClip destroySfx;
}
