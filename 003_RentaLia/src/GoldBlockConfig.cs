/// <summary>
/// Config for a gold block: the constructor sets its block type, and the getters read adherence and
/// look from the shared gold block material and name GoldBlock as the script.
/// </summary>
[System.Serializable]
public class GoldBlockConfig : SpecialBlockConfig
{
    public GoldBlockConfig()
    {
        specialBlockType = PlayerBlock.BlockType.GOLD;
    }


    public override float GetAdherence()
    {
        return GameMaterialTypesLookup.Instance.GoldBlockMat.adherence;
    }

    public override BlockLook GetLook()
    {
        return GameMaterialTypesLookup.Instance.GoldBlockMat.blockLook;
    }

    public override System.Type GetScriptType()
    {
        return typeof(GoldBlock);
    }
}
