/*
 * Config for a crew capsule block: the constructor sets its block type, the getters read adherence
 * and look from the shared crew capsule material and name CrewCapsule as the script to attach, and
 * IsGuestCapsule answers false unless a subclass overrides it.
 */
using UnityEngine;

[System.Serializable]
public class CrewCapsuleConfig : SpecialBlockConfig
{
    public CrewCapsuleConfig()
    {
        specialBlockType = PlayerBlock.BlockType.CREW_CAPSULE;
    }

    public override float GetAdherence()
    {
        return GameMaterialTypesLookup.Instance.crewCapsuleMat.adherence;
    }

    public override BlockLook GetLook()
    {
        return GameMaterialTypesLookup.Instance.crewCapsuleMat.blockLook;
    }

    public override System.Type GetScriptType()
    {
        return typeof(CrewCapsule);
    }

    public virtual bool IsGuestCapsule()
    {
        return false;
    }

    [HideInInspector]
    public System.Collections.Generic.List<PlayerThrowable.BallType> blackList = new System.Collections.Generic.List<PlayerThrowable.BallType>();
}
