/*
 * A special block that, when killed, adds the current chapter's gold reward of the gold currency
 * item to the game goal's obtained inventory and notifies the manager; a lucky kill swaps in the
 * lucky sound and effect.
 */
using UnityEngine;


public class GoldBlock : SpecialBlock
{
    protected override void RewardSpecial(bool luckyFind)
    {
        // SpecialBlock.Kill calls this once and again on a lucky find, so a lucky kill pays the
        // reward twice.
        Manager.Instance.gameMode.GetGameGoalProgress().ObtainedInventory.AddItem(GameMaterialTypesLookup.Instance.GoldBlockMat.goldCurrencyItem, Chapter.CurrentChapter.goldBlockReward);
        Manager.Instance.GoldBlockDestroyed();
    }

    protected override void PlayDestroyEffect(bool luckyFind)
    {
        if (luckyFind)
        {
            AudioManager.Instance.PlaySound(GameMaterialTypesLookup.Instance.GoldBlockMat.luckyDestroySfx, 0);
        }
        else
        {
            AudioManager.Instance.PlaySound(GameMaterialTypesLookup.Instance.GoldBlockMat.destroySfx, 0);
        }

        if (!luckyFind)
            Instantiate(GameMaterialTypesLookup.Instance.GoldBlockMat.destroyEffectPrefeb, transform.position, Quaternion.identity);
        else
            Instantiate(GameMaterialTypesLookup.Instance.GoldBlockMat.destroyLuckyEffectPrefeb, transform.position, Quaternion.identity);
    }

    public override void CopyFrom(SpecialBlock go)
    {
        // no need to copy
        
    }

    public override void SetFromConfig(SpecialBlockConfig config)
    {
    }

}
