/*
 * Turns an explosion request into a coroutine that, after an optional delay, plays a sound and
 * finds colliders on the Default and TowerBlock layers within a sphere. Each one is pushed away
 * from a point offset below the centre, and for ball explosions ahead of it, with force falling
 * off by distance through the ball or non-ball curve. Tower blocks take the force through their
 * destructible tower block and have their loosened piece flung, plain blocks may be destroyed
 * through their material, and other gravity rigidbodies are pushed. A camera shake and a pooled
 * particle effect finish the explosion.
 */
using System.Collections;

using UnityEngine;
using DestructibleStructure;

using System.Collections.Generic;


public class ExplosionSpawner : MonoBehaviour
{
    /// <summary>
    /// Bundles every input of one explosion so both SpawnExplosion overloads feed the same
    /// coroutine.
    /// </summary>
    public class ExplosionParameters
    {
        public ExplosionParameters(float delay, Vector3 pos, float radius, float explosionPower, GameObject ParticleEffectExplode, bool onBall, float specialDestructionRadius, GameObject src, bool DoCameraShake, float looseBlockForceMult = 1f, bool ignoreMass = false, bool destroyEvictionBots = true)
        {
            this.delay = delay;
            this.radius = radius;
            this.explosionPower = explosionPower;
            this.specialDestructionRadius = specialDestructionRadius;
            this.looseBlockForceMult = looseBlockForceMult;
            this.pos = pos;
            this.src = src;
            this.ParticleEffectExplode = ParticleEffectExplode;
            this.onBall = onBall;
            this.DoCameraShake = DoCameraShake;
            this.ignoreMass = ignoreMass;
            this.destroyEvictionBots = destroyEvictionBots;
        }

        public float delay;
        public float radius;
        public float explosionPower;
        public float specialDestructionRadius;
        public float looseBlockForceMult;
        public Vector3 pos;
        public GameObject src;
        public GameObject ParticleEffectExplode;
        public bool onBall;
        public bool DoCameraShake;
        public bool ignoreMass;
        public bool destroyEvictionBots;
    }

    /// <summary>
    /// Static hit buffer shared by every spawner; the overlap reports at most 500 colliders, and
    /// the loop that reads them never yields.
    /// </summary>
    static Collider[] colliderResultsCache = new Collider[500];
    public AnimationCurve fallOffCurveBall;
    public AnimationCurve fallOffCurve;
    public float explosionChainDelay = 0.0f;
    /// <summary>
    /// Pushes start this far below the centre, so nearby objects get an upward component.
    /// </summary>
    private float explosionOffset = 0.4f;

    [UniqueIDRefFilter (typeof (PhysSfx))]
    public UniqueIDRef explosionSound;
    int layerMask;

    void Start()
    {
        layerMask = LayerMask.GetMask("Default", "TowerBlock"); 
    }

    public void SpawnExplosion(float delay, Explodable explosionScript)
    {
        var myParams = new ExplosionParameters(
            delay,
            explosionScript.transform.position,
            explosionScript.radius,
            explosionScript.explosionPower,
            explosionScript.ParticleEffectExplode,
            explosionScript.onBall,
            explosionScript.specialDestructionRadius,
            explosionScript.gameObject,
            true,
            explosionScript.LooseBlockForceMult,
            explosionScript.ignoreMass,
            explosionScript.destroyEvictionBots);
        StartCoroutine(DoExplosion(myParams));
    }

    /// <summary>
    /// Overload for callers without an Explodable; the loose-block multiplier, ignoreMass and
    /// destroyEvictionBots take their defaults of 1, false and true.
    /// </summary>
    public void SpawnExplosion(float delay, Vector3 pos, float radius, float specialDestructionRadius, float explosionPower, GameObject ParticleEffectExplode, bool DoCameraShake, bool fromBall, GameObject source)
    {
        var myParams = new ExplosionParameters(delay, pos, radius, explosionPower, ParticleEffectExplode, fromBall, specialDestructionRadius, source, DoCameraShake);
        StartCoroutine(DoExplosion(myParams));
    }

    IEnumerator DoExplosion(ExplosionParameters explosionParams)
    {
        // Push directions come from this offset point, not the true centre; for a ball explosion
        // the point also moves 1.25 units along the source's last PhysicsPlayback velocity,
        // tilting pushes along the ball's travel.
        Vector3 fakeSourcePos = explosionParams.pos + Vector3.down * explosionOffset;
        if (explosionParams.onBall)
        {
            Vector3 dir = explosionParams.src.GetComponent<PhysicsPlayback>().lastVelocity;
            fakeSourcePos = fakeSourcePos + dir.normalized * 1.25f;
        }

        if (explosionParams.delay > 0f)
        {
            yield return new WaitForSeconds(explosionParams.delay);
        }

        Manager.Instance.physEffectMan.HandleAudioForCollision (explosionParams.src, explosionSound, PhysSfx.SfxType.DESTROY, false, 0);

        // Hits are gathered after the delay, so they reflect the scene at detonation; the source
        // object itself is skipped.
        int numHits = Physics.OverlapSphereNonAlloc(explosionParams.pos, explosionParams.radius, colliderResultsCache, layerMask);
        for (int i = 0; i < numHits; i++)
        {
            if (colliderResultsCache[i].gameObject == explosionParams.src)
                continue;
            
            var collider = colliderResultsCache[i];

            Vector3 lineDir = (collider.gameObject.transform.position - fakeSourcePos).normalized;

            float dist = Vector3.Distance(collider.gameObject.transform.position, explosionParams.pos);
            // Distance over radius is the curve input: an object 2 units away in a 4 unit radius
            // evaluates the curve at 0.5.
            float normalized = dist / explosionParams.radius;

            Vector3 pushForce = lineDir;
            float multiplier = explosionParams.onBall ? (explosionParams.explosionPower *fallOffCurveBall.Evaluate(normalized)) : explosionParams.explosionPower*fallOffCurve.Evaluate(normalized);

            // Ball explosions fling pieces by the curve value times the loose-block multiplier,
            // leaving explosionPower out; other explosions use the full push force.
            Vector3 VFX_pushForce = (explosionParams.onBall) ? lineDir * fallOffCurveBall.Evaluate(normalized) * explosionParams.looseBlockForceMult : pushForce * multiplier;

            pushForce = pushForce * multiplier;
            
            //lets grab the destructible blocks this game object is associated with
            DestructibleTowerBlock destructibleTowerBlock;
            // Only ball explosions can force destruction, and only for objects nearer than
            // specialDestructionRadius.
            bool isRequired = explosionParams.onBall && dist < explosionParams.specialDestructionRadius;
            if (ComponentCacher.GetDestructibleTowerBlock(collider.gameObject.GetInstanceID(), out destructibleTowerBlock))
            {
                if (destructibleTowerBlock.brokeAway || destructibleTowerBlock.looseBlock == null)   //if the tower block broke away, then well skip the next few steps and move on to the next collider
                    continue;

                // A non-null result is the piece to fling; tower blocks never reach the generic
                // handling below, whatever the result.
                GameObject same = destructibleTowerBlock.ReceiveExplosiveForce(pushForce, explosionParams.src, isRequired, explosionChainDelay);
                if (same != null)
                {
                    Rigidbody looseRigidBody = same.GetComponent<Rigidbody>();

                    // With ignoreMass the velocity is set outright, so pieces move at the same
                    // speed whatever their mass; otherwise an impulse moves heavier pieces less.
                    if (!explosionParams.ignoreMass)
                    {
                        looseRigidBody.AddForce(VFX_pushForce, ForceMode.Impulse);
                    }
                    else
                    {
                        looseRigidBody.velocity = VFX_pushForce;
                    }
                    // Integer Random.Range excludes the maximum, so each torque component is 0 to
                    // 3.
                    looseRigidBody.AddRelativeTorque(new Vector3(Random.Range(0, 4), Random.Range(0, 4), Random.Range(0, 4)));
                }
                continue;
            }

            Block block;
            bool foundBlock = ComponentCacher.GetBlock(collider.gameObject.GetInstanceID(), out block);
            // If the material says the force breaks the block, it is destroyed and skips the push;
            // otherwise it still falls through to be pushed.
            if (foundBlock && block.blockMat.HandleForce(multiplier, explosionParams.src, isRequired, explosionChainDelay, false))
            {
                block.DestroyBlock(explosionParams.src, false);
                continue;
            }

            // either your a structure block, or you don't even have oen...you ahd better still receive that force!

            // generic destructible objects
            DestructibleObject obj = collider.attachedRigidbody ? collider.attachedRigidbody.GetComponent<DestructibleObject>() : null;
            if (obj)
                obj.ReceiveExplosion(explosionParams);

            //if not destructible tower block, see if it has a rigid body and update that!
            var rigid = collider.attachedRigidbody;
            if (rigid && rigid.useGravity)
            {
                // when destroying an eviction bot we steal it in awake, which causes a force exception seome frame later
                if (collider.GetComponent<GameLevelEvictionTarget>() == null || !explosionParams.onBall)
                {
                    if (!explosionParams.ignoreMass)
                    {
                        rigid.AddForce(VFX_pushForce, ForceMode.Impulse);
                    }
                    else
                    {
                        rigid.velocity = VFX_pushForce;
                    }
                    rigid.AddRelativeTorque(new Vector3(Random.Range(0, 4), Random.Range(0, 4), Random.Range(0, 4)));
                }
            }
        }


        if (explosionParams.DoCameraShake)
        {
            Camera.main.GetComponent<CamShaker>().DoShake();
        }

        if (explosionParams.ParticleEffectExplode)
        {
            ParticlePooler.Instance.Spawn(explosionParams.ParticleEffectExplode, explosionParams.pos, Quaternion.identity);
        }

    }

}
