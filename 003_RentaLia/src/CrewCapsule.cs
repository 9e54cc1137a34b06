/*
 * A special block that, when killed, grants the manager one ball type picked at random from its
 * allowed list, flagged as guest or crew. The list is built from a config: every inventory ball
 * that is not blacklisted and whose guest flag matches the capsule's, falling back to DEFAULT for
 * crew or DRILL for guest when none qualify. Destruction plays a lucky or normal sound and picks
 * one of three effect prefabs.
 */
using System.Collections.Generic;
using UnityEngine;


public class CrewCapsule : SpecialBlock
{
    public bool isGuest = false;
    public List<PlayerThrowable.BallType> Allowedballs = new List<PlayerThrowable.BallType>();

    /// <summary>
    /// Does nothing without a manager or with an empty list; the integer Random.Range excludes its
    /// upper bound, so any index from 0 to Count-1 can be chosen.
    /// </summary>
    protected override void RewardSpecial(bool luckyFind)
    {
        if (Manager.Instance && Allowedballs.Count > 0)
        {
            Manager.Instance.CrewCapsuleDestroyed(Allowedballs[Random.Range(0, Allowedballs.Count)], isGuest, luckyFind);
        }
    }

    protected override void PlayDestroyEffect(bool luckyFind)
    {
        if (luckyFind)
        {
            AudioManager.Instance.PlaySound(GameMaterialTypesLookup.Instance.crewCapsuleMat.luckyDestroySfx, 0);
        }
        else
        {
            AudioManager.Instance.PlaySound(GameMaterialTypesLookup.Instance.crewCapsuleMat.destroySfx, 0);
        }

        // A lucky find takes priority over the guest effect; only a non-lucky kill chooses between
        // the crew and guest prefabs by isGuest.
        if (!luckyFind && !isGuest)
            Instantiate(GameMaterialTypesLookup.Instance.crewCapsuleMat.destroyEffectPrefab, transform.position, Quaternion.identity);
        else if (!luckyFind && isGuest)
            Instantiate(GameMaterialTypesLookup.Instance.crewCapsuleMat.destroyGuestEffectPrefab, transform.position, Quaternion.identity);
        else
            Instantiate(GameMaterialTypesLookup.Instance.crewCapsuleMat.destroyLuckyEffectPrefab, transform.position, Quaternion.identity);
    }

    public void SetAllowedTypes (CrewCapsuleConfig config)
    {
        isGuest = config.IsGuestCapsule();

        List<PlayerThrowable> allBalls = PlayerInventory.Instance.FindItemsByType<PlayerThrowable>();
        for (int i = 0; i < allBalls.Count; i++)
        {
            if (!config.blackList.Contains(allBalls[i].type))
            {
                if (allBalls[i].isGuestBall == isGuest)
                    Allowedballs.Add(allBalls[i].type);
            }
        }

        if (Allowedballs.Count == 0 && !isGuest)
        {
            Allowedballs.Add(PlayerThrowable.BallType.DEFAULT);
        }
        else if (Allowedballs.Count == 0 && isGuest)
        {
            Allowedballs.Add(PlayerThrowable.BallType.DRILL);
        }
    }

    // only used on tutorial blocks
    public void SetAllowedTypes(CrewCapsule fromCopy)
    {
        // Assigns the other capsule's list reference, so both capsules share one list; isGuest is
        // left unchanged.
        Allowedballs = fromCopy.Allowedballs;
    }

    public override void CopyFrom(SpecialBlock go)
    {
        CrewCapsuleMat crewCapsuleMat = GameMaterialTypesLookup.Instance.crewCapsuleMat;
        SetAllowedTypes(go as CrewCapsule);
    }

    public override void SetFromConfig(SpecialBlockConfig config)
    {
        CrewCapsuleMat crewCapsuleMat = GameMaterialTypesLookup.Instance.crewCapsuleMat;
        SetAllowedTypes(config as CrewCapsuleConfig);
    }
}
