using UnityEngine;
using DestructibleStructure;

/// <summary>
/// Base for block scripts that decide, from an impact force, whether the block is destroyed.
/// Subclasses supply the threshold test in HandleForce.
/// </summary>
public abstract class BlockMaterialScript: MonoBehaviour 
{
	private DestructibleTower.ImpactPoint tmpImpactForce;

    private Rigidbody rBody;
    private BlockMaterial blockMat;
    protected Block block;

	protected virtual void Start ()
	{
		rBody = GetComponent<Rigidbody>();
		blockMat = GetComponent<BlockMaterial>();
		block = GetComponent<Block>();
	}
	
	private void OnCollisionEnter(Collision collision)
	{
		// Start may not have run yet, so the components are fetched here on demand.
		if(!rBody)
		{
			rBody = GetComponent<Rigidbody>();
			blockMat = GetComponent<BlockMaterial>();
			block = GetComponent<Block>();
		}

		float rigidBodyMass = rBody.mass;
		
		DestructibleTower.CalculateImpactDamage(collision, rigidBodyMass, true, ref tmpImpactForce);
		
		float impactForceAppliedFromCollision = tmpImpactForce.force;
		
		// Collisions always pass zero delay and testOnly false, so the subclass may spawn its
		// effects immediately.
		if(HandleForce(impactForceAppliedFromCollision, 0f, false))
		{
			Manager.Instance.physEffectMan.HandleAudioForCollision (this.gameObject, blockMat.materialObject.materialSound, PhysSfx.SfxType.DESTROY, false, impactForceAppliedFromCollision);
			
			//Lets not allow the flipbook to animate its next frame, it will make the demolition too agressive
			PhysicsPlayback physBack = collision.gameObject.GetComponent<PhysicsPlayback>();
			if (physBack)
			{
				//Doth playth the final fraime!... oveerride the lag of the physbacks agression
				physBack.PlaybackLastFrame();
			}

			// Blocks without a Block component remove their whole GameObject instead.
			if (block)
			{
				block.DestroyBlock(collision.gameObject);
			}
			else
			{
				// for tutorial
				Destroy(gameObject);
			}
		}
	}

	/***
	 * Method to determine if the script needs to destroy this block from the impact given
	 * 
	 * @param forceBeingApplied
	 *            the amount of Force being applied to the block
	 * @param effectDelay
	 *            the delay before any resulting effect is played
	 * @param testOnly
	 *            when true, no effects are spawned
	 * @return true will destroy the object, false will not
	 */
	public abstract bool HandleForce(float forceBeingApplied, float effectDelay, bool testOnly);

}
