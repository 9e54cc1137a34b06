using UnityEngine;


/// <summary>
/// Block script that triggers an explosion once an impact force exceeds triggerThreshold.
/// </summary>
public class Explodable : BlockMaterialScript 
{

    [SerializeField]
    public GameObject ParticleEffectExplode = null;
    public bool ignoreMass = false;
    public bool onBall = false;

	private bool hasExploded = false;
	
	public float triggerThreshold = 1f;
	public float radius = 4f;
	public float explosionPower = 15f;

    public float specialDestructionRadius = 1f;

	public float LooseBlockForceMult = 1f; // lets loose blocks pop off, it's strange for a structure to be so dense that all
                                            // the blocks get stuck, even if they are being destroyed

    public bool destroyEvictionBots = true; // used to guarantee the player does not kill themselves with this ball type

    protected override void Start()
    {
        base.Start();
        PlayerBall ball = GetComponent<PlayerBall>();
        // onBall is recomputed here from a PlayerBall component, so any inspector value is
        // replaced.
        onBall = ball != null;
    }

    /***
     * Method to determine if we need to do something .. well blow up.
     */
    public override bool HandleForce (float forceBeingApplied, float effectDelay, bool testOnly)
	{
        // An explodable fires at most once; later forces return false.
        if (hasExploded || !this.enabled)
            return false;

		if (forceBeingApplied > triggerThreshold)
		{			
			// Only a real impact uses up the single explosion; a test call leaves it.
			if (!testOnly)
			{
				hasExploded = true;
				Manager.Instance.explosionSpawn.SpawnExplosion(effectDelay, this);
			}

			return true;
		}

		return false;
	}

}
