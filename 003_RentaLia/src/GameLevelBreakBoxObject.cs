/*
 * Sets up a box placed in the level. Init rolls whether the box survives at all and then picks its
 * currency tier by weighted roll. It builds the model and prepares hidden impact particles. When
 * the level starts, the box snaps to the floor and bonds to what it lands on. A hit from any
 * source other than cleanup reports the box to the game mode once and destroys it.
 */
using UnityEngine;
using DestructibleStructure;

public class GameLevelBreakBoxObject : MonoBehaviour 
{
    [HideInInspector()]
    public BreakBoxCurrency breakBox;

    [HideInInspector()]
    public bool isActive;

    private DestructibleObject destCallback;

    private GameObject spawnedParticles;

    void Awake()
    {
        destCallback = GetComponent<DestructibleObject>();
        destCallback.onForceRecieve += DestroyMessageRecieved;

        // Subscribes to the static level-start event. OnLevelInit removes the subscription when it
        // fires.
        Manager.onLevelStart += OnLevelInit;
    }

    void OnDestroy()
    {
        if(destCallback != null)
        {
            destCallback.onForceRecieve -= DestroyMessageRecieved;
        }
    }

    public void Init(float spawnChance, BreakBoxCurrency[] rarityTiers)
    {
        // The roll runs from 0 to 1, so a spawnChance of 0.3 keeps the box about 30% of the time.
        // A box that fails the roll destroys itself.
        isActive = Random.Range(0.0f, 1.0f) <= spawnChance;
        if(!isActive)
        {
            Destroy(gameObject);
            return;
        }

        // Defaults to the last tier in case no running total reaches the roll.
        breakBox = rarityTiers[rarityTiers.Length - 1];

        float totalChance = 0.00f;
        for(int i = 0; i < rarityTiers.Length; i++ )
        {
            totalChance += rarityTiers[i].rarity.percentageToSpawn;
        }

        // Example: with percentages 60, 30 and 10 (total 100), a roll of 75 passes the running
        // totals 60 and 90 and selects the second tier.
        float getRoll = Random.Range(0.0f, totalChance);
        float runningTotalChance = 0.0f;
        for (int i = 0; i < rarityTiers.Length; i++)
        {
            runningTotalChance += rarityTiers[i].rarity.percentageToSpawn;
            if (getRoll <= runningTotalChance)
            {
                breakBox = rarityTiers[i];
                break;
            }
        }

        // initialize the model
        GameLevelBreakBoxModel model = GetComponent<GameLevelBreakBoxModel>();
        model.Init(breakBox.rarity.modelPrefab, breakBox.rarity.hiLightPrefab);

        if(breakBox.rarity.InLevelImpact != null)
        {
            // Placed at half the model's height and kept inactive until the box is rewarded.
            spawnedParticles = Instantiate(breakBox.rarity.InLevelImpact, transform.position + new Vector3(0, model.modelHeight / 2, 0), Quaternion.identity);
            spawnedParticles.SetActive(false);
        }
    }

    void DestroyMessageRecieved(DestructibleObject.DestructionSource source, ExplosionSpawner.ExplosionParameters explosionParams)
    {
        // CLEANUP removes the box and its particles without a reward. Every other source grants
        // the reward.
        if (source != DestructibleObject.DestructionSource.CLEANUP)
        {
            RewardBreakBoxCurrency();
        }
        else
        {
            Destroy(gameObject);
            if(spawnedParticles)
            {
                Destroy(spawnedParticles.gameObject);
            }
        }
    }

    void OnLevelInit()
    {
        Manager.onLevelStart -= OnLevelInit;

        // cant call this in the Init because we need all blocks to be initili
        if(!isActive)
        {
            return;
        }

        // Runs at level start rather than in Init, per the note above. When the snap returns a
        // parent, a bond attaches the box to it.
        GameObject snapParent = GameObjectSnapToFloor.Snap(gameObject, GetComponent<BoxCollider>());
        if(snapParent)
        { 
            DestructibleStructure.DestructibleBond bond = gameObject.AddComponent<DestructibleStructure.DestructibleBond>();
            bond.Init(snapParent, gameObject.GetComponent<Rigidbody>(), 0.25f, 5.0f);
        }
    }

    public void RewardBreakBoxCurrency()
    {
        // isActive is cleared before the deferred Destroy, so any further hit in the same frame
        // returns here without reporting the box again.
        if(!isActive) {
            return;
        }

        if(spawnedParticles)
        {
            // Moves the particles to the box's current position, which may differ from where they
            // were spawned.
            spawnedParticles.transform.position = transform.position;
            spawnedParticles.SetActive(true);
        }
         
        Manager.Instance.gameMode.BreakBoxDestroyed(this);
        isActive = false;
        Destroy(gameObject);
    }
}
