using UnityEngine;
using DestructibleStructure;

/// <summary>
/// The trigger below the level: a block that falls into it scores once and is removed (the
/// level controller's scoreArea). An eviction robot falling in counts as evicted.
/// </summary>
public class ScoreArea : MonoBehaviour
{
    /// <summary>
    /// Passed as the source when blocks are removed here, so they count as zone-destroyed.
    /// Defaults to this object.
    /// </summary>
    public GameObject destroyZone;

    void Awake()
    {
        if (!destroyZone)
        {
            destroyZone = gameObject;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        Block block;
        if (ComponentCacher.GetBlock(ComponentCacher.UnityObj2ID(other.gameObject), out block))
        {
            block.ScoreBlockForFalling();
            block.DestroyBlock(destroyZone, false);
            return;
        }

        GameLevelEvictionCharacter character = other.GetComponentInParent<GameLevelEvictionCharacter>();
        if (character && character.evictT)
        {
            character.evictT.registerScoreForDestruction();
        }
    }
}
