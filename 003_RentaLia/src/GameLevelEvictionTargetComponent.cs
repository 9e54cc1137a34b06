using UnityEngine;

/// <summary>
/// One eviction robot: the character (with its collider and body), the pivot it sits up around
/// and the barrier. It is evicted once, when hit hard enough (GameLevelEvictionCharacter), hit by
/// a ball that may destroy it, blown up, or dropped out of the level; onEvicted then tells the
/// eviction mode and the robot is removed.
/// </summary>
public class GameLevelEvictionTarget : MonoBehaviour
{
    public delegate void OnEvicted(GameLevelEvictionTarget target);
    public static event OnEvicted onEvicted;

    public EvictionTargetCollider characterColl;
    public Transform characterPivot;
    public AudioClip bounceSound;
    /// <summary>
    /// Impact force above which the character is evicted.
    /// </summary>
    public float forceToBreak = 10f;
    /// <summary>
    /// A ball touching the character evicts it.
    /// </summary>
    public bool canBallDestroy;

    private bool evicted;
    private DestructibleObject[] destructibles;

    void Start()
    {
        if (characterColl)
        {
            characterColl.onCollision += OnCharacterCollision;
        }
        destructibles = GetComponentsInChildren<DestructibleObject>();
        foreach (DestructibleObject d in destructibles)
        {
            d.onForceRecieve += OnDestructiveForce;
        }
    }

    void OnDestroy()
    {
        if (characterColl)
        {
            characterColl.onCollision -= OnCharacterCollision;
        }
        if (destructibles != null)
        {
            foreach (DestructibleObject d in destructibles)
            {
                if (d)
                {
                    d.onForceRecieve -= OnDestructiveForce;
                }
            }
        }
    }

    void OnCharacterCollision(Collision collision)
    {
        if (Manager.Instance.IsWarmingUp)
        {
            return;
        }
        if (canBallDestroy && collision.gameObject && ComponentCacher.HasPlayerBall(ComponentCacher.UnityObj2ID(collision.gameObject)))
        {
            registerScoreForDestruction();
        }
    }

    /// <summary>
    /// Explosions that spare eviction bots (destroyEvictionBots off) leave it.
    /// </summary>
    void OnDestructiveForce(DestructibleObject.DestructionSource source, ExplosionSpawner.ExplosionParameters explosionParams)
    {
        if (source == DestructibleObject.DestructionSource.EXPLOSION && explosionParams != null && !explosionParams.destroyEvictionBots)
        {
            return;
        }
        registerScoreForDestruction();
    }

    public void registerScoreForDestruction()
    {
        if (evicted)
        {
            return;
        }
        evicted = true;
        if (onEvicted != null)
        {
            onEvicted(this);
        }
        Destroy(gameObject);
    }
}
