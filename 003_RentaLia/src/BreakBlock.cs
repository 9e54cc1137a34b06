/*
 * Defines the break block: its config reads adherence and look from the shared break-block
 * material and names BreakBlock as the script type to use.
 */
using UnityEngine;

[System.Serializable]
public class BreakBlockConfig : SpecialBlockConfig
{
    public BreakBlockConfig() : base()
    {
        this.specialBlockType = PlayerBlock.BlockType.BREAK;
    }

    public override float GetAdherence()
    {
        return GameMaterialTypesLookup.Instance.breakBlockMat.adherence;
    }

    public override BlockLook GetLook()
    {
        return GameMaterialTypesLookup.Instance.breakBlockMat.blockLook;
    }

    public override System.Type GetScriptType()
    {
        return typeof(BreakBlock);
    }
}

public class BreakBlock : SpecialBlock
{
    protected override void RewardSpecial(bool luckyFind)
    {
        // Gives one unit of the material's currency, whatever luckyFind is.
        PlayerInventory.Instance.AddItem(GameMaterialTypesLookup.Instance.breakBlockMat.breakBlockCurrency, 1);
    }

    /// <summary>
    /// Empty and with no base call, so no destroy effect plays here.
    /// </summary>
    protected override void PlayDestroyEffect(bool luckyFind)
    {
    }
}
