/*
 * A ball that pushes through destructible tower blocks instead of bouncing off them. Each physics
 * step stores its velocity and angular velocity. When it hits a tower, it first checks that no
 * block overlapping the ball refuses the impact, then loosens blocks along its stored direction of
 * travel. If any block came loose, it replays the last frame with scaled-down velocity so it keeps
 * moving through the tower. It can also start a looping camera shake, which FixedUpdate stops
 * after 0.4 seconds without another loosening hit. Init sets the dampen factor from upgrade ticks
 * and turns ticks beyond the table into extra power.
 */
using UnityEngine;
using DG.Tweening;
using DestructibleStructure;

public class PushThroughBall : PlayerBall
{
    [Tooltip("1 means the ball looses all velocity after impact, 0 means it looses no velocity")]
    public float dampenEffect = 1;

    /// <summary>
    /// Multiplies CollisionRadius for the second, wider sweep; for example a radius of 0.5 with the
    /// default 2 sweeps with radius 1.
    /// </summary>
    public float loosenRadius = 2;

	public BlockDestrEffect destroyParticles;
    
	public bool useScreenShake;
	private Vector3 lastVelocity;
	private Vector3 lastPos;
    private Vector3 lastAngularVelcoity;
	private bool appliedScreenShake;
	private bool hasImpactParticles;
	private Tweener shakeTweener;
	private float timeSinceLastCollision;
	private int towerBlockLayerMask;

    private bool applyImpact = true;

	protected override void Start()
	{
		base.Start();
		// Restricts the overlap test and the first sweep to colliders on the TowerBlock layer.
		towerBlockLayerMask = LayerMask.GetMask("TowerBlock");
		hasImpactParticles = destroyParticles != null;
	}

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (shakeTweener != null)
        {
            // Passing true completes the tween before killing it, so the shake is not left
            // half-applied.
            shakeTweener.Kill(true);
        }
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        // Stored every step so the motion from the last step is still available to
        // OnCollisionEnter for the sweep direction and the playback.
        lastVelocity = body.velocity;
        lastPos = body.transform.position;
        lastAngularVelcoity = body.angularVelocity;
		timeSinceLastCollision += Time.fixedDeltaTime;
		// The shake loop ends once 0.4 seconds of fixed steps pass without a loosening collision
		// resetting the timer.
		if (shakeTweener != null && timeSinceLastCollision > 0.4f)
		{
			shakeTweener.Kill(true);
			shakeTweener = null;
		}
	}

    protected override void OnCollisionEnter(Collision collision)
    {
        base.OnCollisionEnter(collision);
        DestructibleTower t = collision.gameObject.GetComponent<DestructibleTower>();
        if (t == null) return;
        int loosenedBlocks = 0;
        // Loosening is attempted only when no overlapping block rejected the impact.
        if (ShouldPerformLoosen(collision))
        {
		    loosenedBlocks = LoosenBlocksInTrajectory(collision, t);
        }
		if (loosenedBlocks > 0)
		{
			timeSinceLastCollision = 0;
			// Keeps a share of 1 - dampenEffect of the stored motion; a velocity of (0,0,20) with
			// dampenEffect 0.25 replays as (0,0,15), and 1 replays as zero.
			playBack.lastVelocity = lastVelocity * (1 - dampenEffect);
			playBack.lastAngularVelocity = lastAngularVelcoity * (1 - dampenEffect);
			playBack.PlaybackLastFrame();
			// Shake starts only for more than 5 loosened blocks and never while one is already
			// running.
			if (useScreenShake && shakeTweener == null && loosenedBlocks > 5)
			{
				appliedScreenShake = true;
				shakeTweener = Camera.main.GetComponent<CamShaker>().DoShakeLoop();
			}
		}
	}

    private bool ShouldPerformLoosen(Collision collision)
    {
        bool ignoredAnySolids = false;
        GameObject destroyedBlock;
        Collider[] colliders = Physics.OverlapSphere(body.transform.position, CollisionRadius, towerBlockLayerMask);
        float impactForce = RigidBodyManager.ComputeImpactForce(body, collision);
        for (int i = 0; i < colliders.Length; i++)
        {
            Collider hitCollider = colliders[i];
            DestructibleTowerBlock block;
            // Colliders with no cached block are skipped and do not count as refusals.
            if (!ComponentCacher.GetDestructibleTowerBlock(hitCollider.gameObject.GetInstanceID(), out block)) continue;
            if (block.structure == null) continue;
            else
            if (!block.structure.handleCollisionOnBlock(block, true, impactForce, myCollider, out destroyedBlock, true))
            {
                ignoredAnySolids = true;
            }
        }

        // True when no block refused, which includes an empty overlap.
        return !ignoredAnySolids;
    }

    /// <summary>
    /// Returns the number of blocks that got loosened
    /// </summary>
    private int LoosenBlocksInTrajectory(Collision collision, DestructibleTower towerHit)
    {
        // Sweeps 3 units ahead along the stored direction; only blocks belonging to the struck
        // tower are handled.
        RaycastHit[] hits = Physics.SphereCastAll(body.transform.position, CollisionRadius, lastVelocity.normalized, 3, towerBlockLayerMask);
        int loosenedBlocks = 0;
        float impactForce = RigidBodyManager.ComputeImpactForce(body, collision);
        GameObject destroyedBlock;
        for (int i = 0; i < hits.Length; i++)
        {
            RaycastHit hitInfo = hits[i];
            DestructibleTowerBlock block;
            if (!ComponentCacher.GetDestructibleTowerBlock(hitInfo.collider.gameObject.GetInstanceID(), out block)) continue;
            if (block.structure != towerHit) continue;
            else
            if (block.structure.handleCollisionOnBlock(block, true, impactForce, myCollider, out destroyedBlock, false))
            {
                loosenedBlocks++;
                if (destroyedBlock)
                {
                    // Pushes the freed block along the ball's travel with an impulse of 10.
                    Vector3 fAmount = lastVelocity.normalized * 10;
                    destroyedBlock.GetComponent<Rigidbody>().AddForce(fAmount, ForceMode.Impulse);

                    GameObject lastSpawnedGo;
                    // Particles face against the travel direction and both systems are tinted with
                    // the block material's color.
                    if (hasImpactParticles && ParticlePooler.Instance.Spawn(destroyParticles.gameObject, body.transform.position, Quaternion.LookRotation(lastVelocity.normalized * -1), out lastSpawnedGo))
                    {
                        var e1 = lastSpawnedGo.GetComponent<BlockDestrEffect>();
                        var main1 = e1.p1.main;
                        main1.startColor = new ParticleSystem.MinMaxGradient(block.blockMat.materialObject.GeneralColor);
                        var main2 = e1.p2.main;
                        main2.startColor = new ParticleSystem.MinMaxGradient(block.blockMat.materialObject.GeneralColor);
                    }
                }
            }
        }

        // This wider sweep has no layer mask and looks the block up directly. A block caught by
        // both sweeps is passed to handleCollisionOnBlock again and may be counted twice.
        hits = Physics.SphereCastAll(body.transform.position, CollisionRadius * loosenRadius, lastVelocity.normalized, 3);
        for (int i = 0; i < hits.Length; i++)
        {
            RaycastHit hitInfo = hits[i];
            DestructibleTowerBlock block = hitInfo.collider.GetComponent<DestructibleTowerBlock>();
            if (block)
            {
                if (block.structure != towerHit) continue;
                else
                if (block.structure.handleCollisionOnBlock(block, true, impactForce, myCollider, out destroyedBlock, false))
                {
                    loosenedBlocks ++;
                }
            }
        }
        return loosenedBlocks;
    }

    public override void Init(PlayerThrowable throwable, bool isUsingPowerups)
    {
        base.Init(throwable, isUsingPowerups);
        var dampenS = throwable.GetComponent<BallDampenStat>();
        var upgardeTicks = throwable.GetUpgardeTicks(isUsingPowerups, PlayerThrowable.StatType.POWER);
        // Ticks are clamped into the table's range; with 4 values and 6 ticks, index 3 is used.
        dampenEffect = dampenS.upgradeValues[Mathf.Clamp(upgardeTicks, 0, dampenS.upgradeValues.Length - 1)];
        // Ticks past the last table entry, for example 6 - 4 + 1 = 3; with 3 ticks this gives 0
        // and power is unchanged.
        var extraTicks = upgardeTicks - dampenS.upgradeValues.Length + 1;
        if (extraTicks > 0)
        {
            Power += extraTicks * dampenS.massIncrementBeyondMax;
            // Called after Power is raised so the mass follows the new power.
            SetMass();
        }
    }

}
