using UnityEngine;
using DestructibleStructure;

/// <summary>
/// A block's material as placed in a level: its BlockMaterialType and tier, with the strength
/// values that follow from them. It decides whether a force destroys the block (its material
/// scripts and special block decide; plain blocks are left to the tower's thresholds).
/// </summary>
public class BlockMaterial : MonoBehaviour
{
    /// <summary>
    /// Same order as PlayerInventoryItemTypeblockMat.MatType; BlockTierConfig indexes by it.
    /// </summary>
    public enum BlockMaterialId
    {
        Concrete,
        Explosive,
        Glass,
        Steel,
        Wood,
        Invincible
    }

    public BlockMaterialType materialObject;
    public float density = 1.0f;
    public float adherence = 1.0f;
    public int matTier;
    /// <summary>
    /// Blocks sharing a join id were built as one piece.
    /// </summary>
    public int joinId;
    public BlockLook materialLook;

    /// <summary>
    /// Sets the type, join id and tier. With useAutoTier, a type marked autoTier takes the current
    /// chapter's tier instead. Density and adherence grow by the global tier increments per tier
    /// when the type uses tier modifiers.
    /// </summary>
    public void SetMat(BlockMaterialType type, int joinId, int tier, bool useAutoTier)
    {
        materialObject = type;
        this.joinId = joinId;
        if (useAutoTier && type.autoTier && Chapter.CurrentChapter)
        {
            tier = Chapter.CurrentChapter.chapterBlockTier;
        }
        matTier = tier;

        density = type.density;
        adherence = type.adherence;
        GameMaterialTypesLookup lookup = GameMaterialTypesLookup.Instance;
        if (type.useTierModifiers && lookup && lookup.globalTierConfig)
        {
            density += tier * lookup.globalTierConfig.densityIncrement;
            adherence += tier * lookup.globalTierConfig.adherenceIncriment;
        }

        if (type.tierSettings != null && type.tierSettings.Length > 0)
        {
            materialLook = type.tierSettings[Mathf.Clamp(tier, 0, type.tierSettings.Length - 1)].materialLook;
        }
    }

    /// <summary>
    /// Returns true when the block must be destroyed. Every material script is asked. With
    /// triggerSpecials, a special block hit by a player ball is killed (unless testOnly) and
    /// destroyed.
    /// </summary>
    public bool HandleForce(float force, GameObject src, bool triggerSpecials, float effectDelay = 0.0f, bool testOnly = false)
    {
        bool destroy = false;
        BlockMaterialScript[] scripts = GetComponents<BlockMaterialScript>();
        for (int i = 0; i < scripts.Length; ++i)
        {
            if (scripts[i].HandleForce(force, effectDelay, testOnly))
            {
                destroy = true;
            }
        }

        SpecialBlock special = GetComponent<SpecialBlock>();
        PlayerBall ball;
        if (triggerSpecials && special && src && ComponentCacher.GetPlayerBall(ComponentCacher.UnityObj2ID(src), out ball))
        {
            if (!testOnly)
            {
                special.Kill(ball);
            }
            destroy = true;
        }
        return destroy;
    }

    public float GetMass()
    {
        return density;
    }

    public bool isSpelcialBlock()
    {
        return GetComponent<SpecialBlock>() != null;
    }

    /// <summary>
    /// Turns this block into the config's special block: its script, adherence and look.
    /// </summary>
    public void AddSpecialBlock(SpecialBlockConfig config)
    {
        SpecialBlock special = (SpecialBlock)gameObject.AddComponent(config.GetScriptType());
        special.SetFromConfig(config);
        adherence = config.GetAdherence();
        materialLook = config.GetLook();

        if (Manager.Instance)
        {
            Manager.Instance.levelStats.addSpecialBlock(config);
        }

        DestructibleTowerBlock block = GetComponent<DestructibleTowerBlock>();
        if (block && block.structure)
        {
            DestructibleTowerMeshGen2 meshGen = block.structure.GetComponent<DestructibleTowerMeshGen2>();
            if (meshGen)
            {
                meshGen.RegenerateMesh();
            }
        }
    }
}
