/*
 * Handles a reward box placed in the level. Awake registers its destruction callback and its
 * rigidbody. Init applies the currency tier's model, scale and particles. The first destruction
 * asks GameLevelModeBreakBox for this box's rewards, shows the particles and destroys the box.
 */
using UnityEngine;
using DestructibleStructure;

public class GameLevelBreakBoxReward : MonoBehaviour
{
    public BreakBoxRewardsConfig rewardsConfig;

    public BreakBoxCurrency.RarityTier rarity;

    private DestructibleObject destCallback;

    private GameObject spawnedParticles;

    public bool rewarded = false;

    void Awake()
    {
        destCallback = GetComponent<DestructibleObject>();
        destCallback.onForceRecieve += RewardBreakBox;

        RigidBodyManager.Instance.AddRigidbody(GetComponent<Rigidbody>());
    }

    void OnDestroy()
    {
        if (destCallback != null)
        { 
            destCallback.onForceRecieve -= RewardBreakBox;
        }
    }

    public void Init(BreakBoxCurrency.RarityTier rarity)
    { 
        this.rarity = rarity;
        BoxCollider collider = GetComponent<BoxCollider>();

        // initialize the model
        GameLevelBreakBoxModel model = GetComponent<GameLevelBreakBoxModel>();
        model.Init(rarity.modelPrefab, rarity.hiLightPrefab);

        // Example: a sizeScale of 2 on unit scale gives a localScale.y of 2, and the box is raised
        // by (2 - 1) / 2 = 0.5, half of the added height.
        transform.localScale = rarity.sizeScale * transform.localScale;
        transform.position = transform.position + (Vector3.up * (transform.localScale.y - 1) / 2);

        // spawn in level effects
        if (rarity.InBreakBoxLevelImpact != null)
        { 
            spawnedParticles = Instantiate(rarity.InBreakBoxLevelImpact, transform.position + new Vector3(0, model.modelHeight / 2, 0), Quaternion.identity);
            spawnedParticles.SetActive(false);
        }
    }

    void RewardBreakBox(DestructibleObject.DestructionSource source, ExplosionSpawner.ExplosionParameters explosionParams)
    { 
        // Guards against a second reward. The callback can fire again before the deferred Destroy
        // completes, and AcuireAllRewardsInLevel sets this flag itself.
        if(rewarded)
        {
            return;
        }

        // The active game mode must be GameLevelModeBreakBox for this call to work.
        GameLevelModeBreakBox mode = Manager.Instance.gameMode as GameLevelModeBreakBox;
        mode.AcuireRewardsForBox(this);

        rewarded = true;

        // explode in particles
        if(spawnedParticles != null)
        {
            spawnedParticles.transform.position = transform.position;
            spawnedParticles.SetActive(true);
        }

        Destroy(gameObject);
    }
}
